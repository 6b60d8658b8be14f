/*
 * The gateway jobs through MainViewModel's commands as the window runs them, against the gateway
 * stand-in on this machine over a temporary configuration file. One class, because the stand-in
 * holds the port.
 */
using Pn2MbConfigurator.Commands;
using Pn2MbConfigurator.Models;
using Pn2MbConfigurator.Stubs;
using Pn2MbConfigurator.ViewModels;
using System.Text.Json.Nodes;
using Xunit;

namespace Pn2MbConfigurator.Tests;

public sealed class GatewayTests : IDisposable
{
    /// <summary>
    /// Each serial and TCP value here differs from its model default: baud 19200 against 9600, data
    /// bits 7 against 8, parity E against N, stop bits 2 against 1, timeout 500 against 1000, and
    /// port 1502 against 502. A passing assert on these therefore shows the value came from this
    /// file.
    /// </summary>
    private const string StoredConfig = """
        {"profinet_ports":[{"dhcp":false,"ip":"192.0.2.10","mask":"255.255.255.0","gateway":"192.0.2.1"},{"dhcp":true}],
         "serial_ports":[{"dev":"/dev/ttyS1","baud":19200,"data_bits":7,"parity":"E","stop_bits":2,"timeout":500}],
         "tcp_slaves":[{"ip":"192.0.2.20","port":1502,"timeout":800,"reconnect":3000}],
         "slaves":[{"type":"tcp","addr":7,"cycle":250,"serial_index":0,"tcp_index":0}],
         "mapping":[{"pnio_offset":4,"pnio_len":8,"dir":"out","slave_index":0,"mb_addr":100,"mb_count":4,"func":16,"dtype":"float","scale":0.5}],
         "security":{"run_as_user":"gateway","bind_if":"eth1"}}
        """;

    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own file name, and Dispose
    /// removes it. File.Delete does not throw for a file that was never written, as in the
    /// discovery and unreachable tests.
    /// </summary>
    private readonly string _configPath = Path.Combine(Path.GetTempPath(), $"pn2mb-{Guid.NewGuid():N}.json");

    public void Dispose()
    {
        File.Delete(_configPath);
    }

    [Fact]
    public async Task DiscoverFindsTheGateway()
    {
        using var stub = StartStub();
        var vm = new MainViewModel { DiscoveryAddress = "127.0.0.1" };

        await RunAsync(vm.DiscoverCommand);

        var gateway = Assert.Single(vm.DiscoveredGateways);
        Assert.Equal(("127.0.0.1", GatewayStub.Mac, GatewayStub.StationName, GatewayStub.Model),
            (gateway.Address, gateway.Mac, gateway.StationName, gateway.Model));
        // DiscoverAsync selects the first gateway that answered.
        Assert.Same(gateway, vm.SelectedGateway);
    }

    [Fact]
    public async Task LoadThenSaveCarriesTheConfigurationBothWays()
    {
        // The GatewayStub reads this file on every request, so it only has to exist before the
        // first command runs.
        File.WriteAllText(_configPath, StoredConfig);
        using var stub = StartStub();
        var vm = SelectLocalGateway();

        await RunAsync(vm.LoadConfigCommand);

        Assert.Equal((false, "192.0.2.10"), (vm.Config.ProfinetPorts[0].Dhcp, vm.Config.ProfinetPorts[0].Ip));
        var port = vm.Config.SerialPorts[0];
        Assert.Equal(("/dev/ttyS1", 19200, 7, "E", 2, 500), (port.Dev, port.Baud, port.DataBits, port.Parity, port.StopBits, port.Timeout));
        Assert.Equal(1502, vm.Config.TcpSlaves[0].Port);
        Assert.Equal(("tcp", 7, 250), (vm.Config.Slaves[0].Type, vm.Config.Slaves[0].Addr, vm.Config.Slaves[0].Cycle));
        var mapping = vm.Config.Mapping[0];
        Assert.Equal((4, 8, "out", 100, 4, 16, "float", 0.5),
            (mapping.PnioOffset, mapping.PnioLen, mapping.Dir, mapping.MbAddr, mapping.MbCount, mapping.Func, mapping.DType, mapping.Scale));
        Assert.Equal(("gateway", "eth1"), (vm.Config.Security.RunAsUser, vm.Config.Security.BindIf));
        // StoredConfig has one slave row, which gives one slave option.
        Assert.Single(vm.SlaveOptions);

        // This is not awaited, because the add command's body completes without awaiting. The new
        // row carries the default port 502, which the check on tcp_slaves[1] below relies on.
        vm.AddTcpSlaveCommand.Execute(null);
        port.Baud = 38400;
        // This marks the row so the save can show that IsSelected is left out of the stored JSON.
        port.IsSelected = true;
        await RunAsync(vm.SaveConfigCommand);

        var stored = JsonNode.Parse(File.ReadAllText(_configPath))!;
        Assert.Equal(38400, (int)stored["serial_ports"]![0]!["baud"]!);
        Assert.Null(stored["serial_ports"]![0]!["IsSelected"]);
        Assert.Equal(502, (int)stored["tcp_slaves"]![1]!["port"]!);
        Assert.Equal("float", (string)stored["mapping"]![0]!["dtype"]!);
        Assert.True(vm.Status.Ok);
        // The count comes from the GatewayStub reading back the file it just stored: the one
        // loaded TCP slave plus the added one.
        Assert.Equal(2, vm.Status.TcpSlaveCount);
    }

    [Fact]
    public async Task RefreshShowsWhatTheGatewayHolds()
    {
        File.WriteAllText(_configPath, StoredConfig);
        using var stub = StartStub();
        var vm = SelectLocalGateway();

        await RunAsync(vm.RefreshStatusCommand);

        var status = vm.Status;
        Assert.Equal((true, "running", true), (status.Ok, status.ServiceState, status.ConfigExists));
        // Each collection in StoredConfig holds exactly one entry.
        Assert.Equal((1, 1, 1, 1), (status.SerialPortCount, status.TcpSlaveCount, status.SlaveCount, status.MappingCount));
        // These come from the first PROFINET port, whose dhcp false reports as 0.
        Assert.Equal((0, "192.0.2.10", "255.255.255.0", "192.0.2.1"),
            (status.NetworkDhcp, status.NetworkIp, status.NetworkMask, status.NetworkGateway));
        Assert.Equal(("eth1", "127.0.0.1"), (status.BindIf, status.BindIp));
    }

    [Fact]
    public async Task UnreachableGatewayGivesAnUnavailableStatusAndKeepsTheConfiguration()
    {
        // No GatewayStub is started here, so each gateway command fails to connect. Before a
        // gateway is selected, the commands cannot execute.
        var vm = new MainViewModel();
        Assert.False(vm.LoadConfigCommand.CanExecute(null));
        vm.SelectedGateway = new DiscoveredGateway { Address = "127.0.0.1" };
        vm.AddSerialPortCommand.Execute(null);
        // The reference is kept to show that the failed load does not replace the configuration.
        var config = vm.Config;

        foreach (var command in new[] { vm.RefreshStatusCommand, vm.LoadConfigCommand, vm.SaveConfigCommand })
        {
            var before = vm.Status;
            await RunAsync(command);

            // NotSame requires each failure to install its own status object. A status left from
            // the previous command would not pass.
            Assert.NotSame(before, vm.Status);
            Assert.Equal((false, "Unknown"), (vm.Status.Ok, vm.Status.ServiceState));
            Assert.NotEmpty(vm.Status.Message);
        }

        Assert.Same(config, vm.Config);
        Assert.Single(vm.Config.SerialPorts);
    }

    private GatewayStub StartStub()
    {
        var stub = new GatewayStub(_configPath);
        stub.Start();
        return stub;
    }

    private static MainViewModel SelectLocalGateway()
    {
        // The selection is made directly, skipping discovery, so these tests do not wait out the
        // two-second listening window.
        return new MainViewModel { SelectedGateway = new DiscoveredGateway { Address = "127.0.0.1" } };
    }

    private static async Task RunAsync(AsyncRelayCommand command)
    {
        // Execute returns nothing to await, so completion is observed by polling IsRunning every
        // 20 ms.
        command.Execute(null);
        while (command.IsRunning)
            await Task.Delay(20);
    }
}
