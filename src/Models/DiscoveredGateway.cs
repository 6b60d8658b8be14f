/*
 * One gateway that answered discovery: the address its answer came from, and the MAC, station
 * name and model that the answer named under snake_case JSON names.
 */
using System.Text.Json.Serialization;

namespace Pn2MbConfigurator.Models;

public sealed class DiscoveredGateway
{
    [JsonIgnore]
    public string Address { get; set; } = string.Empty;

    [JsonPropertyName("mac")]
    public string Mac { get; set; } = string.Empty;

    [JsonPropertyName("station_name")]
    public string StationName { get; set; } = string.Empty;

    [JsonPropertyName("model")]
    public string Model { get; set; } = string.Empty;
}
