/*
 * Holds one Modbus slave that the gateway polls: its type ("rtu" over a serial port or "tcp" over
 * a TCP slave connection), its unit address, the poll cycle in milliseconds, and the positions of
 * the serial port and TCP slave it uses, stored under snake_case JSON names. IsSelected only marks
 * the row for removal in the editing view and is never stored.
 */
using System.Text.Json.Serialization;

namespace Pn2MbConfigurator.Models;

public sealed class SlaveConfig : ObservableObject
{
    private bool _isSelected;
    private string _type = "rtu";
    private int _addr = 1;
    private int _cycle = 1000;
    private int _serialIndex;
    private int _tcpIndex;

    [JsonIgnore]
    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    [JsonPropertyName("type")]
    public string Type
    {
        get => _type;
        set => SetProperty(ref _type, value);
    }

    [JsonPropertyName("addr")]
    public int Addr
    {
        get => _addr;
        set => SetProperty(ref _addr, value);
    }

    [JsonPropertyName("cycle")]
    public int Cycle
    {
        get => _cycle;
        set => SetProperty(ref _cycle, value);
    }

    [JsonPropertyName("serial_index")]
    public int SerialIndex
    {
        get => _serialIndex;
        set => SetProperty(ref _serialIndex, value);
    }

    [JsonPropertyName("tcp_index")]
    public int TcpIndex
    {
        get => _tcpIndex;
        set => SetProperty(ref _tcpIndex, value);
    }
}
