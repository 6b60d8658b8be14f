/*
 * Holds one Modbus TCP slave that the gateway connects to: address, port, the reply timeout and
 * the wait before a reconnect, both in milliseconds, stored under snake_case JSON names.
 * IsSelected only marks the row for removal in the editing view and is never stored.
 */
using System.Text.Json.Serialization;

namespace Pn2MbConfigurator.Models;

public sealed class TcpSlaveConfig : ObservableObject
{
    private bool _isSelected;
    private string _ip = string.Empty;
    private int _port = 502;
    private int _timeout = 1000;
    private int _reconnect = 5000;

    [JsonIgnore]
    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    [JsonPropertyName("ip")]
    public string Ip
    {
        get => _ip;
        set => SetProperty(ref _ip, value);
    }

    [JsonPropertyName("port")]
    public int Port
    {
        get => _port;
        set => SetProperty(ref _port, value);
    }

    [JsonPropertyName("timeout")]
    public int Timeout
    {
        get => _timeout;
        set => SetProperty(ref _timeout, value);
    }

    [JsonPropertyName("reconnect")]
    public int Reconnect
    {
        get => _reconnect;
        set => SetProperty(ref _reconnect, value);
    }
}
