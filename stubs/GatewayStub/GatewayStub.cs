/*
 * A stand-in for the gateway device, so that the configurator can be run and tested on one
 * machine without one. It keeps the configuration as a JSON document in one file and works on
 * that document itself, as a real peer would, not on the configurator's model classes. On port
 * 50200 it answers the UDP datagram PN2MB_DISCOVER with its identity, and over HTTP GET /config
 * (the stored file, or the device's default while there is none), PUT /config (stores the body)
 * and GET /status (computed from what it holds). The identity values below are its own.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;

namespace Pn2MbConfigurator.Stubs;

/// <summary>
/// Answers the configurator's discovery, status and configuration requests on one port, keeping the
/// configuration in a single JSON file. Start opens the UDP socket and the HTTP listener and leaves
/// two loops running in the background; Dispose closes both, which ends each loop by making its
/// pending wait throw. Datagrams other than PN2MB_DISCOVER get no answer. GET /config returns the
/// file, or a built-in default while there is none. PUT /config writes the parsed body to the file
/// and answers with the status. The status counts the file's collections and reads the first
/// PROFINET port's settings. Other routes get 404, and thrown errors get 500 with ok false.
/// </summary>
public sealed class GatewayStub : IDisposable
{
    public const int Port = 50200;
    public const string Mac = "02:50:20:00:00:01";
    public const string StationName = "pn2mb-stub";
    public const string Model = "PN2MB Stand-in";
    public const string Version = "0.0-stub";
    public const string SerialNumber = "STUB-0001";
    private const string DefaultConfig =
        """{"profinet_ports":[{"dhcp":true},{"dhcp":true}],"serial_ports":[],"tcp_slaves":[],"slaves":[],"mapping":[]}""";

    private readonly string _configPath;
    private readonly HttpListener _http = new();
    private UdpClient? _udp;
    private DateTime _started;

    public GatewayStub(string configPath)
    {
        _configPath = Path.GetFullPath(configPath);
        _http.Prefixes.Add($"http://*:{Port}/");
    }

    public void Start()
    {
        _started = DateTime.UtcNow;
        _udp = new UdpClient(new IPEndPoint(IPAddress.Any, Port));
        _http.Start();
        _ = AnswerDiscoveryAsync(_udp);
        _ = AnswerHttpAsync();
    }

    public void Dispose()
    {
        _udp?.Dispose();
        _http.Close();
    }

    private static async Task AnswerDiscoveryAsync(UdpClient udp)
    {
        try
        {
            while (true)
            {
                var request = await udp.ReceiveAsync();
                if (Encoding.UTF8.GetString(request.Buffer) != "PN2MB_DISCOVER")
                    continue;

                var answer = new JsonObject { ["mac"] = Mac, ["station_name"] = StationName, ["model"] = Model };
                await udp.SendAsync(Encoding.UTF8.GetBytes(answer.ToJsonString()), request.RemoteEndPoint);
            }
        }
        catch (Exception error) when (error is ObjectDisposedException or SocketException)
        {
            // Dispose closed the socket.
        }
    }

    private async Task AnswerHttpAsync()
    {
        try
        {
            while (true)
                Answer(await _http.GetContextAsync());
        }
        catch (Exception error) when (error is ObjectDisposedException or HttpListenerException)
        {
            // Dispose closed the listener.
        }
    }

    private void Answer(HttpListenerContext context)
    {
        var request = context.Request;
        JsonNode? answer;
        try
        {
            answer = (request.HttpMethod, request.Url!.AbsolutePath) switch
            {
                ("GET", "/status") => Status(request, string.Empty),
                ("GET", "/config") => ReadConfig(),
                ("PUT", "/config") => StoreConfig(request),
                _ => null,
            };
            context.Response.StatusCode = answer == null ? 404 : 200;
        }
        catch (Exception error)
        {
            answer = new JsonObject { ["ok"] = false, ["message"] = error.Message, ["service_state"] = "error" };
            context.Response.StatusCode = 500;
        }

        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(answer?.ToJsonString() ?? string.Empty));
        context.Response.Close();
    }

    private JsonNode ReadConfig()
    {
        return JsonNode.Parse(File.Exists(_configPath) ? File.ReadAllText(_configPath) : DefaultConfig)!;
    }

    private JsonObject StoreConfig(HttpListenerRequest request)
    {
        using var reader = new StreamReader(request.InputStream);
        var document = JsonNode.Parse(reader.ReadToEnd()) ?? throw new InvalidDataException("The configuration is empty.");
        File.WriteAllText(_configPath, document.ToJsonString());
        return Status(request, "Configuration stored.");
    }

    private JsonObject Status(HttpListenerRequest request, string message)
    {
        var config = ReadConfig();
        var exists = File.Exists(_configPath);
        var network = config["profinet_ports"]?.AsArray().FirstOrDefault();
        var dhcp = network?["dhcp"]?.GetValue<bool>() == true;
        return new JsonObject
        {
            ["ok"] = true,
            ["message"] = message,
            ["service_state"] = "running",
            ["uptime"] = (DateTime.UtcNow - _started).ToString(@"d\.hh\:mm\:ss"),
            ["last_update"] = exists ? File.GetLastWriteTime(_configPath).ToString("yyyy-MM-dd HH:mm:ss") : string.Empty,
            ["config_path"] = _configPath,
            ["config_exists"] = exists,
            ["model"] = Model,
            ["version"] = Version,
            ["serial_number"] = SerialNumber,
            ["station_name"] = StationName,
            ["bind_if"] = config["security"]?["bind_if"]?.ToString() ?? string.Empty,
            ["bind_ip"] = request.LocalEndPoint.Address.ToString(),
            ["serial_port_count"] = Count(config, "serial_ports"),
            ["tcp_slave_count"] = Count(config, "tcp_slaves"),
            ["slave_count"] = Count(config, "slaves"),
            ["mapping_count"] = Count(config, "mapping"),
            ["network_dhcp"] = dhcp ? 1 : 0,
            ["network_ip"] = network?["ip"]?.ToString() ?? string.Empty,
            ["network_mask"] = network?["mask"]?.ToString() ?? string.Empty,
            ["network_gateway"] = network?["gateway"]?.ToString() ?? string.Empty,
            ["identity_source"] = "built-in",
            ["network_source"] = dhcp ? "dhcp" : "config",
            ["persistent_path"] = Path.GetDirectoryName(_configPath),
        };
    }

    private static int Count(JsonNode config, string name)
    {
        return config[name]?.AsArray().Count ?? 0;
    }
}
