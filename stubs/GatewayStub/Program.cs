/*
 * Starts the stand-in for the gateway device over the given configuration file:
 * dotnet run --project stubs/GatewayStub -- <config.json>. It answers until Enter or Ctrl+C.
 */
using Pn2MbConfigurator.Stubs;

using var stub = new GatewayStub(args.FirstOrDefault() ?? "gateway-config.json");
stub.Start();
Console.WriteLine($"Gateway stand-in listening on UDP and HTTP port {GatewayStub.Port}; press Enter or Ctrl+C to stop.");

// With no console to read, as in the background, it runs until Ctrl+C or the process ends.
if (Console.ReadLine() == null)
    Thread.Sleep(Timeout.Infinite);
