/*
 * The main window's state: the configuration being edited, the option lists that its combo boxes
 * offer, the select-all flags of the four editable grids, the commands that add rows, and the
 * window's texts in the selected language. The indexer gives a key's text from one static table;
 * a language change raises PropertyChanged for SelectedLanguage and "Item[]" so that every bound
 * text and column header is drawn again. No WPF type is used here.
 */
using Pn2MbConfigurator.Commands;
using Pn2MbConfigurator.Models;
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
    };

    private string _selectedLanguage = "en";
    private GatewayConfig _config = new();
    private bool _selectAllSerialPorts;
    private bool _selectAllTcpSlaves;
    private bool _selectAllSlaves;
    private bool _selectAllMappings;
    private IReadOnlyList<IntOptionItem> _serialPortOptions = [];
    private IReadOnlyList<IntOptionItem> _tcpSlaveOptions = [];
    private IReadOnlyList<IntOptionItem> _slaveOptions = [];

    public MainViewModel()
    {
        AddSerialPortCommand = AddRowCommand(() => Config.SerialPorts);
        AddTcpSlaveCommand = AddRowCommand(() => Config.TcpSlaves);
        AddSlaveCommand = AddRowCommand(() => Config.Slaves);
        AddMappingCommand = AddRowCommand(() => Config.Mapping);
        RefreshDerivedOptions();
    }

    public IReadOnlyList<OptionItem> Languages { get; } = [new("en", "English"), new("zh", "中文")];

    public string SelectedLanguage
    {
        get => _selectedLanguage;
        set
        {
            if (SetProperty(ref _selectedLanguage, value))
                RaisePropertyChanged("Item[]");
        }
    }

    public string this[string key]
    {
        get => Texts.TryGetValue(key, out var texts) ? texts[SelectedLanguage == "zh" ? 1 : 0] : key;
    }

    public GatewayConfig Config
    {
        get => _config;
        set => SetProperty(ref _config, value);
    }

    public bool SelectAllSerialPorts
    {
        get => _selectAllSerialPorts;
        set
        {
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

    public IReadOnlyList<OptionItem> DataTypeOptions { get; } =
        new[] { "uint16", "int16", "uint32", "int32", "float" }.Select(type => new OptionItem(type, type)).ToList();

    public AsyncRelayCommand AddSerialPortCommand { get; }
    public AsyncRelayCommand AddTcpSlaveCommand { get; }
    public AsyncRelayCommand AddSlaveCommand { get; }
    public AsyncRelayCommand AddMappingCommand { get; }

    /// <summary>
    /// Rebuilds the lists that the slave and mapping rows pick their serial port, TCP slave and
    /// slave from: one item per row, valued by zero-based position and labelled by row number.
    /// </summary>
    public void RefreshDerivedOptions()
    {
        SerialPortOptions = RowOptions(Config.SerialPorts.Count);
        TcpSlaveOptions = RowOptions(Config.TcpSlaves.Count);
        SlaveOptions = RowOptions(Config.Slaves.Count);
    }

    private static List<IntOptionItem> RowOptions(int count)
    {
        return Enumerable.Range(0, count).Select(index => new IntOptionItem(index, (index + 1).ToString())).ToList();
    }

    private AsyncRelayCommand AddRowCommand<T>(Func<ObservableCollection<T>> rows) where T : new()
    {
        return new AsyncRelayCommand(() =>
        {
            rows().Add(new T());
            RefreshDerivedOptions();
            return Task.CompletedTask;
        });
    }
}
