/*
 * Carries one status report read from snake_case JSON: service state, uptime, config file location
 * and presence, model and version, bind interface and address, counts of serial ports, slaves and
 * mappings, and the network identity with where it came from. Every property raises
 * PropertyChanged only on a real change through SetProperty, so a view bound to one instance
 * refreshes field by field as values are assigned. String fields start empty rather than null, so
 * bindings show blanks before any report is applied. CreateUnavailable builds a failed report that
 * carries only a message.
 */
using System.Text.Json.Serialization;

namespace Pn2MbConfigurator.Models;

public sealed class GatewayStatus : ObservableObject
{
    /// <summary>
    /// Starts false, so a newly constructed status reads as not ok until a report sets it.
    /// </summary>
    private bool _ok;
    private string _message = string.Empty;
    private string _stationName = string.Empty;
    private string _serviceState = string.Empty;
    private string _uptime = string.Empty;
    private string _lastUpdate = string.Empty;
    private string _configPath = string.Empty;
    private bool _configExists;
    private string _model = string.Empty;
    private string _version = string.Empty;
    private string _bindIf = string.Empty;
    private string _bindIp = string.Empty;
    /// <summary>
    /// The counts default to 0 when a report omits them, so zero cannot be told apart from absent.
    /// </summary>
    private int _serialPortCount;
    private int _tcpSlaveCount;
    private int _slaveCount;
    private int _mappingCount;
    private string _serialNumber = string.Empty;
    /// <summary>
    /// Nullable, so a report that omits this key or sends null leaves it null rather than 0. A
    /// consumer can therefore tell a missing DHCP flag from an explicit zero.
    /// </summary>
    private int? _networkDhcp;
    private string _networkIp = string.Empty;
    private string _networkMask = string.Empty;
    private string _networkGateway = string.Empty;
    private string _identitySource = string.Empty;
    private string _networkSource = string.Empty;
    private string _persistentPath = string.Empty;

    /// <summary>
    /// The JSON names must match the keys of the status document. Renaming a C# property is
    /// harmless, but changing an attribute stops that field from being read.
    /// </summary>
    [JsonPropertyName("ok")]
    public bool Ok
    {
        get => _ok;
        set => SetProperty(ref _ok, value);
    }

    [JsonPropertyName("message")]
    public string Message
    {
        get => _message;
        set => SetProperty(ref _message, value);
    }

    [JsonPropertyName("station_name")]
    public string StationName
    {
        get => _stationName;
        set => SetProperty(ref _stationName, value);
    }

    [JsonPropertyName("service_state")]
    public string ServiceState
    {
        get => _serviceState;
        set => SetProperty(ref _serviceState, value);
    }

    [JsonPropertyName("uptime")]
    public string Uptime
    {
        get => _uptime;
        set => SetProperty(ref _uptime, value);
    }

    [JsonPropertyName("last_update")]
    public string LastUpdate
    {
        get => _lastUpdate;
        set => SetProperty(ref _lastUpdate, value);
    }

    [JsonPropertyName("config_path")]
    public string ConfigPath
    {
        get => _configPath;
        set => SetProperty(ref _configPath, value);
    }

    [JsonPropertyName("config_exists")]
    public bool ConfigExists
    {
        get => _configExists;
        set => SetProperty(ref _configExists, value);
    }

    [JsonPropertyName("model")]
    public string Model
    {
        get => _model;
        set => SetProperty(ref _model, value);
    }

    [JsonPropertyName("version")]
    public string Version
    {
        get => _version;
        set => SetProperty(ref _version, value);
    }

    [JsonPropertyName("bind_if")]
    public string BindIf
    {
        get => _bindIf;
        set => SetProperty(ref _bindIf, value);
    }

    [JsonPropertyName("bind_ip")]
    public string BindIp
    {
        get => _bindIp;
        set => SetProperty(ref _bindIp, value);
    }

    [JsonPropertyName("serial_port_count")]
    public int SerialPortCount
    {
        get => _serialPortCount;
        set => SetProperty(ref _serialPortCount, value);
    }

    [JsonPropertyName("tcp_slave_count")]
    public int TcpSlaveCount
    {
        get => _tcpSlaveCount;
        set => SetProperty(ref _tcpSlaveCount, value);
    }

    [JsonPropertyName("slave_count")]
    public int SlaveCount
    {
        get => _slaveCount;
        set => SetProperty(ref _slaveCount, value);
    }

    [JsonPropertyName("mapping_count")]
    public int MappingCount
    {
        get => _mappingCount;
        set => SetProperty(ref _mappingCount, value);
    }

    [JsonPropertyName("serial_number")]
    public string SerialNumber
    {
        get => _serialNumber;
        set => SetProperty(ref _serialNumber, value);
    }

    [JsonPropertyName("network_dhcp")]
    public int? NetworkDhcp
    {
        get => _networkDhcp;
        set => SetProperty(ref _networkDhcp, value);
    }

    [JsonPropertyName("network_ip")]
    public string NetworkIp
    {
        get => _networkIp;
        set => SetProperty(ref _networkIp, value);
    }

    [JsonPropertyName("network_mask")]
    public string NetworkMask
    {
        get => _networkMask;
        set => SetProperty(ref _networkMask, value);
    }

    [JsonPropertyName("network_gateway")]
    public string NetworkGateway
    {
        get => _networkGateway;
        set => SetProperty(ref _networkGateway, value);
    }

    [JsonPropertyName("identity_source")]
    public string IdentitySource
    {
        get => _identitySource;
        set => SetProperty(ref _identitySource, value);
    }

    [JsonPropertyName("network_source")]
    public string NetworkSource
    {
        get => _networkSource;
        set => SetProperty(ref _networkSource, value);
    }

    [JsonPropertyName("persistent_path")]
    public string PersistentPath
    {
        get => _persistentPath;
        set => SetProperty(ref _persistentPath, value);
    }

    /// <summary>
    /// Ok is false, the message is kept and ServiceState reads "Unknown". Every other string stays
    /// empty, the counts stay 0 and NetworkDhcp stays null, so bound views show no stale identity.
    /// </summary>
    public static GatewayStatus CreateUnavailable(string message)
    {
        return new GatewayStatus
        {
            Ok = false,
            Message = message,
            ServiceState = "Unknown"
        };
    }
}
