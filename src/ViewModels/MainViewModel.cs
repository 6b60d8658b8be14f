/*
 * The main window's state: the configuration being edited, the option lists that its combo boxes
 * offer, the select-all flags of the four editable grids, the commands that add rows, the gateways
 * found on the network with the commands that talk to the selected one, and the window's texts in
 * the selected language. A gateway that cannot be reached never throws out of a command: its
 * error becomes an unavailable status. The indexer gives a key's text from one static table;
 * a language change raises PropertyChanged for SelectedLanguage and "Item[]" so that every bound
 * text and column header is drawn again. No WPF type is used here.
 */
using Pn2MbConfigurator.Commands;
using Pn2MbConfigurator.Models;
using Pn2MbConfigurator.Services;
using System.Collections.ObjectModel;

namespace Pn2MbConfigurator.ViewModels;

public sealed class MainViewModel : ObservableObject
{
    /// <summary>
    /// Each key's texts stand in the order of Languages: English, then Chinese.
    /// </summary>
    private static readonly Dictionary<string, string[]> Texts = new()
    {
        ["id"] = ["No.", "序号"],
        ["address"] = ["Address", "地址"],
        ["station_name"] = ["Station name", "站名"],
        ["model"] = ["Model", "型号"],
        ["dhcp"] = ["DHCP", "DHCP"],
        ["ip"] = ["IP address", "IP 地址"],
        ["mask"] = ["Subnet mask", "子网掩码"],
        ["gateway"] = ["Gateway", "网关"],
        ["dev"] = ["Device", "设备"],
        ["baud"] = ["Baud rate", "波特率"],
        ["data"] = ["Data bits", "数据位"],
        ["parity"] = ["Parity", "校验"],
        ["stop"] = ["Stop bits", "停止位"],
        ["timeout"] = ["Timeout (ms)", "超时 (ms)"],
        ["port"] = ["Port", "端口"],
        ["reconnect"] = ["Reconnect (ms)", "重连 (ms)"],
        ["type"] = ["Type", "类型"],
        ["addr"] = ["Slave address", "从站地址"],
        ["cycle"] = ["Cycle (ms)", "周期 (ms)"],
        ["serial_index"] = ["Serial port", "串口"],
        ["tcp_index"] = ["TCP slave", "TCP 从站"],
        ["pn_offset"] = ["PN offset", "PN 偏移"],
        ["pn_len"] = ["PN length", "PN 长度"],
        ["dir"] = ["Direction", "方向"],
        ["slave_index"] = ["Slave", "从站"],
        ["mb_addr"] = ["Modbus address", "Modbus 地址"],
        ["mb_count"] = ["Count", "数量"],
        ["func"] = ["Function", "功能码"],
        ["dtype"] = ["Data type", "数据类型"],
        ["scale"] = ["Scale", "比例"],
        ["language"] = ["Language", "语言"],
        ["gateways"] = ["Gateways", "网关"],
        ["profinet_ports"] = ["PROFINET IO ports", "PROFINET IO 端口"],
        ["serial_ports"] = ["Serial ports", "串口"],
        ["tcp_slaves"] = ["Modbus TCP slaves", "Modbus TCP 从站"],
        ["slaves"] = ["Modbus slaves", "Modbus 从站"],
        ["mappings"] = ["Mappings", "映射"],
        ["security"] = ["Security", "安全"],
        ["add"] = ["Add", "添加"],
        ["remove"] = ["Remove selected", "删除所选"],
        ["run_as_user"] = ["Run as user", "运行用户"],
        ["bind_if"] = ["Bind interface", "绑定接口"],
        ["discover"] = ["Discover", "搜索"],
        ["discovery_address"] = ["Discovery address", "搜索地址"],
        ["refresh_status"] = ["Refresh status", "刷新状态"],
        ["load_config"] = ["Load", "读取配置"],
        ["save_config"] = ["Save", "保存配置"],
        ["ok"] = ["OK", "正常"],
        ["message"] = ["Message", "消息"],
        ["service_state"] = ["Service state", "服务状态"],
        ["uptime"] = ["Uptime", "运行时间"],
        ["last_update"] = ["Last update", "最后更新"],
        ["config_path"] = ["Config path", "配置路径"],
        ["config_exists"] = ["Config exists", "配置存在"],
        ["version"] = ["Version", "版本"],
        ["bind_ip"] = ["Bind IP", "绑定 IP"],
        ["serial_port_count"] = ["Serial ports", "串口数"],
        ["tcp_slave_count"] = ["TCP slaves", "TCP 从站数"],
        ["slave_count"] = ["Slaves", "从站数"],
        ["mapping_count"] = ["Mappings", "映射数"],
        ["serial_number"] = ["Serial number", "序列号"],
        ["network_dhcp"] = ["DHCP", "DHCP"],
        ["network_ip"] = ["IP address", "IP 地址"],
        ["network_mask"] = ["Subnet mask", "子网掩码"],
        ["network_gateway"] = ["Gateway", "网关"],
        ["identity_source"] = ["Identity source", "标识来源"],
        ["network_source"] = ["Network source", "网络来源"],
        ["persistent_path"] = ["Persistent path", "持久化路径"],
    };

    private readonly GatewayClient _gateway = new();
    private string _selectedLanguage = "en";
    private GatewayConfig _config = new();
    private bool _selectAllSerialPorts;
    private bool _selectAllTcpSlaves;
    private bool _selectAllSlaves;
    private bool _selectAllMappings;
    private IReadOnlyList<IntOptionItem> _serialPortOptions = [];
    private IReadOnlyList<IntOptionItem> _tcpSlaveOptions = [];
    private IReadOnlyList<IntOptionItem> _slaveOptions = [];
    private string _discoveryAddress = "255.255.255.255";
    private DiscoveredGateway? _selectedGateway;
    private GatewayStatus _status = new();

    public MainViewModel()
    {
        // The add commands get a delegate rather than the collection itself. LoadConfigAsync
        // replaces Config with a new object, so a collection captured here would still point at
        // the old configuration. The lambda looks up Config.SerialPorts afresh each time the
        // command runs.
        AddSerialPortCommand = AddRowCommand(() => Config.SerialPorts);
        AddTcpSlaveCommand = AddRowCommand(() => Config.TcpSlaves);
        AddSlaveCommand = AddRowCommand(() => Config.Slaves);
        AddMappingCommand = AddRowCommand(() => Config.Mapping);
        // Discover has no can-execute check and can run with no gateway selected. The three
        // commands below take IsGatewaySelected as their check, and the SelectedGateway setter
        // asks them to re-evaluate it.
        DiscoverCommand = new AsyncRelayCommand(() => CallGatewayAsync(DiscoverAsync));
        RefreshStatusCommand = new AsyncRelayCommand(() => CallGatewayAsync(RefreshStatusAsync), IsGatewaySelected);
        LoadConfigCommand = new AsyncRelayCommand(() => CallGatewayAsync(LoadConfigAsync), IsGatewaySelected);
        SaveConfigCommand = new AsyncRelayCommand(() => CallGatewayAsync(SaveConfigAsync), IsGatewaySelected);
        // With the empty starting configuration this yields three empty lists. It keeps the option
        // lists derived from Config from the start.
        RefreshDerivedOptions();
    }

    /// <summary>
    /// The indexer only tests for "zh", so any other SelectedLanguage value shows the English
    /// texts.
    /// </summary>
    public IReadOnlyList<OptionItem> Languages { get; } = [new("en", "English"), new("zh", "中文")];

    public string SelectedLanguage
    {
        get => _selectedLanguage;
        set
        {
            // "Item[]" is raised only when SetProperty returns true, so setting the same language
            // again redraws nothing.
            if (SetProperty(ref _selectedLanguage, value))
                RaisePropertyChanged("Item[]");
        }
    }

    public string this[string key]
    {
        // An unknown key gives the key itself back. For example, this["add"] gives "Add" under
        // "en" and "添加" under "zh", while this["foo"] gives "foo" in either language.
        get => Texts.TryGetValue(key, out var texts) ? texts[SelectedLanguage == "zh" ? 1 : 0] : key;
    }

    public GatewayConfig Config
    {
        get => _config;
        // Replacing Config does not rebuild the option lists or reset the select-all flags.
        // LoadConfigAsync does both itself right after assigning it.
        set => SetProperty(ref _config, value);
    }

    public bool SelectAllSerialPorts
    {
        get => _selectAllSerialPorts;
        set
        {
            // The loop runs even when SetProperty finds no change, so setting false again still
            // clears IsSelected on every current row. Rows added afterwards keep their own
            // IsSelected and do not follow the flag.
            SetProperty(ref _selectAllSerialPorts, value);
            foreach (var row in Config.SerialPorts)
                row.IsSelected = value;
        }
    }

    public bool SelectAllTcpSlaves
    {
        get => _selectAllTcpSlaves;
        set
        {
            SetProperty(ref _selectAllTcpSlaves, value);
            foreach (var row in Config.TcpSlaves)
                row.IsSelected = value;
        }
    }

    public bool SelectAllSlaves
    {
        get => _selectAllSlaves;
        set
        {
            SetProperty(ref _selectAllSlaves, value);
            foreach (var row in Config.Slaves)
                row.IsSelected = value;
        }
    }

    public bool SelectAllMappings
    {
        get => _selectAllMappings;
        set
        {
            SetProperty(ref _selectAllMappings, value);
            foreach (var row in Config.Mapping)
                row.IsSelected = value;
        }
    }

    public IReadOnlyList<IntOptionItem> SerialPortOptions
    {
        get => _serialPortOptions;
        private set => SetProperty(ref _serialPortOptions, value);
    }

    public IReadOnlyList<IntOptionItem> TcpSlaveOptions
    {
        get => _tcpSlaveOptions;
        private set => SetProperty(ref _tcpSlaveOptions, value);
    }

    public IReadOnlyList<IntOptionItem> SlaveOptions
    {
        get => _slaveOptions;
        private set => SetProperty(ref _slaveOptions, value);
    }

    /// <summary>
    /// The value is the Modbus function code a mapping stores, and the label puts the code before
    /// its name.
    /// </summary>
    public IReadOnlyList<IntOptionItem> FunctionOptions { get; } =
    [
        new(1, "1 Read Coils"),
        new(2, "2 Read Discrete Inputs"),
        new(3, "3 Read Holding Registers"),
        new(4, "4 Read Input Registers"),
        new(5, "5 Write Single Coil"),
        new(6, "6 Write Single Register"),
        new(15, "15 Write Multiple Coils"),
        new(16, "16 Write Multiple Registers"),
    ];

    /// <summary>
    /// Value and label are the same string, so the stored data type is exactly the text shown.
    /// </summary>
    public IReadOnlyList<OptionItem> DataTypeOptions { get; } =
        new[] { "uint16", "int16", "uint32", "int32", "float" }.Select(type => new OptionItem(type, type)).ToList();

    public AsyncRelayCommand AddSerialPortCommand { get; }
    public AsyncRelayCommand AddTcpSlaveCommand { get; }
    public AsyncRelayCommand AddSlaveCommand { get; }
    public AsyncRelayCommand AddMappingCommand { get; }
    public AsyncRelayCommand DiscoverCommand { get; }
    public AsyncRelayCommand RefreshStatusCommand { get; }
    public AsyncRelayCommand LoadConfigCommand { get; }
    public AsyncRelayCommand SaveConfigCommand { get; }

    /// <summary>
    /// Where the discovery datagram goes: the broadcast address, or 127.0.0.1 for a gateway
    /// stand-in on this machine.
    /// </summary>
    public string DiscoveryAddress
    {
        get => _discoveryAddress;
        set => SetProperty(ref _discoveryAddress, value);
    }

    /// <summary>
    /// Cleared and refilled by each successful discovery. A failed discovery leaves it as it was.
    /// </summary>
    public ObservableCollection<DiscoveredGateway> DiscoveredGateways { get; } = new();

    public DiscoveredGateway? SelectedGateway
    {
        get => _selectedGateway;
        set
        {
            // Only a real change re-evaluates the three gateway commands. The re-evaluation
            // enables them once a gateway is picked and disables them when SelectedGateway goes
            // back to null.
            if (!SetProperty(ref _selectedGateway, value))
                return;

            RefreshStatusCommand.RaiseCanExecuteChanged();
            LoadConfigCommand.RaiseCanExecuteChanged();
            SaveConfigCommand.RaiseCanExecuteChanged();
        }
    }

    public GatewayStatus Status
    {
        get => _status;
        private set => SetProperty(ref _status, value);
    }

    /// <summary>
    /// Rebuilds the lists that the slave and mapping rows pick their serial port, TCP slave and
    /// slave from: one item per row, valued by zero-based position and labelled by row number.
    /// </summary>
    public void RefreshDerivedOptions()
    {
        // For example, two serial ports, one TCP slave and no slaves give SerialPortOptions
        // (0,"1"),(1,"2"), TcpSlaveOptions (0,"1") and an empty SlaveOptions.
        SerialPortOptions = RowOptions(Config.SerialPorts.Count);
        TcpSlaveOptions = RowOptions(Config.TcpSlaves.Count);
        SlaveOptions = RowOptions(Config.Slaves.Count);
    }

    private static List<IntOptionItem> RowOptions(int count)
    {
        // A count of zero gives an empty list, so nothing can be picked until a row of that kind
        // exists.
        return Enumerable.Range(0, count).Select(index => new IntOptionItem(index, (index + 1).ToString())).ToList();
    }

    private bool IsGatewaySelected()
    {
        return SelectedGateway != null;
    }

    /// <summary>
    /// Every gateway command runs through here, so any exception ends as a replaced Status. That
    /// covers a malformed discovery address from IPAddress.Parse, a refused connection, the
    /// HttpClient's five-second timeout or an unreadable JSON answer. Everything the failed call
    /// had not yet changed stays as it was.
    /// </summary>
    private async Task CallGatewayAsync(Func<Task> call)
    {
        try
        {
            await call();
        }
        catch (Exception error)
        {
            Status = GatewayStatus.CreateUnavailable(error.Message);
        }
    }

    private async Task DiscoverAsync()
    {
        // This waits out the whole two-second listening window before touching the list. If
        // sending throws, the previous list and selection stay.
        var gateways = await _gateway.DiscoverAsync(DiscoveryAddress);
        DiscoveredGateways.Clear();
        foreach (var gateway in gateways)
            DiscoveredGateways.Add(gateway);

        // The first gateway that answered becomes selected, or null when none answered. Null
        // disables refresh, load and save through the setter above.
        SelectedGateway = DiscoveredGateways.FirstOrDefault();
    }

    private async Task RefreshStatusAsync()
    {
        // The ! leans on the command's can-execute check, IsGatewaySelected.
        Status = await _gateway.GetStatusAsync(SelectedGateway!.Address);
    }

    private async Task LoadConfigAsync()
    {
        // Config is assigned only after the fetch and parse succeed. A failed load therefore keeps
        // the configuration being edited, with its rows and selections.
        Config = await _gateway.GetConfigAsync(SelectedGateway!.Address);
        // The new configuration can have a different number of rows, so the pick lists are
        // rebuilt. The four flags are then reset, which also runs their loops over the new rows.
        RefreshDerivedOptions();
        SelectAllSerialPorts = false;
        SelectAllTcpSlaves = false;
        SelectAllSlaves = false;
        SelectAllMappings = false;
    }

    private async Task SaveConfigAsync()
    {
        // Status becomes the gateway's answer, whose ok and message tell whether storing worked.
        // Config is not reloaded, so it keeps what was sent.
        Status = await _gateway.SaveConfigAsync(SelectedGateway!.Address, Config);
    }

    /// <summary>
    /// The new() constraint lets each row start with its model's defaults. A TcpSlaveConfig, for
    /// instance, starts with port 502, timeout 1000 and reconnect 5000. The body does no awaiting
    /// and returns a completed task.
    /// </summary>
    private AsyncRelayCommand AddRowCommand<T>(Func<ObservableCollection<T>> rows) where T : new()
    {
        return new AsyncRelayCommand(() =>
        {
            rows().Add(new T());
            // The options are rebuilt so the new row's position can be picked at once. For
            // example, adding a third serial port adds the item (2,"3") to SerialPortOptions.
            RefreshDerivedOptions();
            return Task.CompletedTask;
        });
    }
}
