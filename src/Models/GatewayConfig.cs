/*
 * The gateway's whole configuration document under snake_case JSON names: its PROFINET IO ports,
 * serial ports, Modbus TCP slave connections, Modbus slaves, the mapping table and the security
 * settings. Slaves refer to serial ports and TCP slaves, and mappings to slaves, by zero-based
 * position. Every collection starts empty.
 */
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;

namespace Pn2MbConfigurator.Models;

public sealed class GatewayConfig
{
    [JsonPropertyName("profinet_ports")]
    public ObservableCollection<ProfinetPortConfig> ProfinetPorts { get; set; } = new();

    [JsonPropertyName("serial_ports")]
    public ObservableCollection<SerialPortConfig> SerialPorts { get; set; } = new();

    [JsonPropertyName("tcp_slaves")]
    public ObservableCollection<TcpSlaveConfig> TcpSlaves { get; set; } = new();

    [JsonPropertyName("slaves")]
    public ObservableCollection<SlaveConfig> Slaves { get; set; } = new();

    [JsonPropertyName("mapping")]
    public ObservableCollection<MappingEntry> Mapping { get; set; } = new();

    [JsonPropertyName("security")]
    public SecurityConfig Security { get; set; } = new();
}
