/*
 * Holds one serial port of the gateway: device path, baud rate, data bits, parity, stop bits and
 * the reply timeout in milliseconds, stored under snake_case JSON names. IsSelected only marks the
 * row for removal in the editing view and is never stored.
 */
using System.Text.Json.Serialization;

namespace Pn2MbConfigurator.Models;

public sealed class SerialPortConfig : ObservableObject
{
    private bool _isSelected;
    private string _dev = string.Empty;
    private int _baud = 9600;
    private int _dataBits = 8;
    private string _parity = "N";
    private int _stopBits = 1;
    private int _timeout = 1000;

    [JsonIgnore]
    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    [JsonPropertyName("dev")]
    public string Dev
    {
        get => _dev;
        set => SetProperty(ref _dev, value);
    }

    [JsonPropertyName("baud")]
    public int Baud
    {
        get => _baud;
        set => SetProperty(ref _baud, value);
    }

    [JsonPropertyName("data_bits")]
    public int DataBits
    {
        get => _dataBits;
        set => SetProperty(ref _dataBits, value);
    }

    [JsonPropertyName("parity")]
    public string Parity
    {
        get => _parity;
        set => SetProperty(ref _parity, value);
    }

    [JsonPropertyName("stop_bits")]
    public int StopBits
    {
        get => _stopBits;
        set => SetProperty(ref _stopBits, value);
    }

    [JsonPropertyName("timeout")]
    public int Timeout
    {
        get => _timeout;
        set => SetProperty(ref _timeout, value);
    }
}
