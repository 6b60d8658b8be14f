/*
 * Talks to gateways over one port number. Discovery sends the datagram PN2MB_DISCOVER over UDP,
 * broadcast allowed, and gathers every answer that comes within two seconds; the address an answer
 * came from is that gateway's address. Status and configuration travel as JSON over HTTP: GET
 * /status, GET /config, and PUT /config, which the gateway answers with its status after storing.
 */
using Pn2MbConfigurator.Models;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace Pn2MbConfigurator.Services;

public sealed class GatewayClient
{
    public const int Port = 50200;
    private static readonly TimeSpan DiscoveryTime = TimeSpan.FromSeconds(2);
    private readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(5) };

    public async Task<List<DiscoveredGateway>> DiscoverAsync(string discoveryAddress)
    {
        using var udp = new UdpClient { EnableBroadcast = true };
        await udp.SendAsync(Encoding.UTF8.GetBytes("PN2MB_DISCOVER"), new IPEndPoint(IPAddress.Parse(discoveryAddress), Port));

        var gateways = new List<DiscoveredGateway>();
        using var listening = new CancellationTokenSource(DiscoveryTime);
        try
        {
            while (true)
            {
                var answer = await udp.ReceiveAsync(listening.Token);
                var gateway = JsonSerializer.Deserialize<DiscoveredGateway>(answer.Buffer)!;
                gateway.Address = answer.RemoteEndPoint.Address.ToString();
                gateways.Add(gateway);
            }
        }
        catch (OperationCanceledException)
        {
            // The listening time is over.
        }

        return gateways;
    }

    public async Task<GatewayStatus> GetStatusAsync(string address)
    {
        return (await _http.GetFromJsonAsync<GatewayStatus>(Url(address, "status")))!;
    }

    public async Task<GatewayConfig> GetConfigAsync(string address)
    {
        return (await _http.GetFromJsonAsync<GatewayConfig>(Url(address, "config")))!;
    }

    /// <summary>
    /// The answer is read whatever its HTTP code, because the gateway tells a failed store through
    /// the ok and message of the status it sends back.
    /// </summary>
    public async Task<GatewayStatus> SaveConfigAsync(string address, GatewayConfig config)
    {
        using var response = await _http.PutAsJsonAsync(Url(address, "config"), config);
        return (await response.Content.ReadFromJsonAsync<GatewayStatus>())!;
    }

    private static string Url(string address, string path)
    {
        return $"http://{address}:{Port}/{path}";
    }
}
