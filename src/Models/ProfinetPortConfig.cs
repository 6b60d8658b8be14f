/*
 * Holds the network settings of one PROFINET IO port, stored under snake_case JSON names. While
 * Dhcp is on, the address, mask and gateway come from the network and the editing view disables
 * them.
 */
using System.Text.Json.Serialization;

namespace Pn2MbConfigurator.Models;

public sealed class ProfinetPortConfig : ObservableObject
{
    private bool _dhcp;
    private string _ip = string.Empty;
    private string _mask = string.Empty;
    private string _gateway = string.Empty;

    [JsonPropertyName("dhcp")]
    public bool Dhcp
    {
        get => _dhcp;
        set => SetProperty(ref _dhcp, value);
    }

    [JsonPropertyName("ip")]
    public string Ip
    {
        get => _ip;
        set => SetProperty(ref _ip, value);
    }

    [JsonPropertyName("mask")]
    public string Mask
    {
        get => _mask;
        set => SetProperty(ref _mask, value);
    }

    [JsonPropertyName("gateway")]
    public string Gateway
    {
        get => _gateway;
        set => SetProperty(ref _gateway, value);
    }
}
