/*
 * The editing jobs through MainViewModel as the window joins them: the language switch, adding
 * rows and the option lists that follow them, the select-all flags, and the mapping rules that
 * MappingEntry enforces on a row added by the view model.
 */
using Pn2MbConfigurator.ViewModels;
using Xunit;

namespace Pn2MbConfigurator.Tests;

/// <summary>
/// Each test builds its own MainViewModel, so no state carries over from one test to another.
/// </summary>
public sealed class MainViewModelTests
{
    [Fact]
    public void LanguageChangeRedrawsTextsAndUnknownKeysGiveThemselves()
    {
        var vm = new MainViewModel();
        var raised = new List<string?>();
        // Every raised property name is recorded so the test can check that the indexer change
        // notice ("Item[]") fires, which makes bindings to translated texts read them again.
        vm.PropertyChanged += (_, e) => raised.Add(e.PropertyName);

        vm.SelectedLanguage = "zh";

        Assert.Equal("序号", vm["id"]);
        Assert.Contains("Item[]", raised);
        // A key with no translation comes back as the key itself instead of failing.
        Assert.Equal("no_such_key", vm["no_such_key"]);
    }

    [Fact]
    public void AddCommandsAddDefaultRowsAndOptionsFollowThem()
    {
        var vm = new MainViewModel();

        vm.AddSerialPortCommand.Execute(null);
        vm.AddSerialPortCommand.Execute(null);
        vm.AddTcpSlaveCommand.Execute(null);
        vm.AddSlaveCommand.Execute(null);

        var port = vm.Config.SerialPorts[0];
        Assert.Equal((9600, 8, "N", 1, 1000), (port.Baud, port.DataBits, port.Parity, port.StopBits, port.Timeout));
        var tcpSlave = vm.Config.TcpSlaves[0];
        Assert.Equal((502, 1000, 5000), (tcpSlave.Port, tcpSlave.Timeout, tcpSlave.Reconnect));
        var slave = vm.Config.Slaves[0];
        Assert.Equal(("rtu", 1, 1000), (slave.Type, slave.Addr, slave.Cycle));
        // Option labels count from 1 while the values are 0-based indexes into the serial port
        // list.
        Assert.Equal(["1", "2"], vm.SerialPortOptions.Select(option => option.Label));
        Assert.Equal([0, 1], vm.SerialPortOptions.Select(option => option.Value));
        Assert.Single(vm.TcpSlaveOptions);
        Assert.Single(vm.SlaveOptions);
    }

    [Fact]
    public void SelectAllSetsAndClearsEveryRow()
    {
        var vm = new MainViewModel();
        vm.AddMappingCommand.Execute(null);
        vm.AddMappingCommand.Execute(null);

        // Setting the flag pushes the value to every mapping row, and clearing it does the same.
        vm.SelectAllMappings = true;
        Assert.All(vm.Config.Mapping, row => Assert.True(row.IsSelected));

        vm.SelectAllMappings = false;
        Assert.All(vm.Config.Mapping, row => Assert.False(row.IsSelected));
    }

    [Fact]
    public void MappingRowsKeepTheModbusRules()
    {
        var vm = new MainViewModel();
        vm.AddMappingCommand.Execute(null);
        var mapping = vm.Config.Mapping[0];

        mapping.Func = 3;
        mapping.DType = "float";
        // Function 3 reads 16-bit registers and a float takes two, so a count of 3 is raised to 4
        // and the length becomes 4 × 2 = 8 bytes.
        mapping.MbCount = 3;
        Assert.Equal(4, mapping.MbCount);
        Assert.Equal(8, mapping.PnioLen);

        mapping.Func = 1;
        mapping.MbCount = 10;
        // Under function 1 (coils) the type falls back to uint16, and 10 coils pack into ceil(10 /
        // 8) = 2 bytes.
        Assert.Equal("uint16", mapping.DType);
        Assert.Equal(2, mapping.PnioLen);

        mapping.Func = 3;
        mapping.MbCount = 3;
        // Three uint16 registers need 6 bytes, so a requested length of 10 is cut down to 6.
        mapping.PnioLen = 10;
        Assert.Equal(6, mapping.PnioLen);

        // Functions 6 and 5 write a single register or coil, so the count is held at 1, and one
        // coil fits in 1 byte.
        mapping.Func = 6;
        Assert.Equal(1, mapping.MbCount);
        mapping.Func = 5;
        mapping.MbCount = 8;
        Assert.Equal(1, mapping.MbCount);
        Assert.Equal(1, mapping.PnioLen);
    }
}
