// Stand-in for the SensorPulse companion on a watched PC, which can't be had here: serves the
// companion's HTTP API (health, quicklook, sensors, alerts, snapshot) from a sensors file so the Hub
// can be run and tested on this machine. Usage: --port 8765 --token T --sensors FILE
using System.Net;
using System.Text.Json;

namespace CompanionStub;

public static class Program
{
    public static void Main(string[] args)
    {
        string Arg(string name, string fallback)
        {
            var i = Array.IndexOf(args, name);
            return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
        }

        var port = int.Parse(Arg("--port", "8765"));
        using var server = new CompanionStubServer(port, Arg("--token", ""), Arg("--sensors", "sensors.json"));
        server.Start();
        Console.WriteLine($"Companion stand-in on http://127.0.0.1:{port}/api/ (Ctrl+C stops it)");
        Thread.Sleep(Timeout.Infinite);
    }
}

/// <summary>One sensor of the sensors file, with the thresholds that raise its alerts.</summary>
public sealed class StubSensor
{
    public string Name { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
    public double Value { get; set; }
    public string Unit { get; set; } = string.Empty;
    public double? Warning { get; set; }
    public double? Critical { get; set; }
}

public sealed class StubSensorsFile
{
    public string HostName { get; set; } = string.Empty;
    public List<StubSensor> Sensors { get; set; } = [];
}

/// <summary>HttpListener on 127.0.0.1; the sensors file is read again for every request.</summary>
public sealed class CompanionStubServer : IDisposable
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private readonly HttpListener _listener = new();
    private readonly string _token;
    private readonly string _sensorsFile;

    public CompanionStubServer(int port, string token, string sensorsFile)
    {
        _token = token;
        _sensorsFile = sensorsFile;
        _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
    }

    public void Start()
    {
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    public void Dispose() => _listener.Close();

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception ex) when (ex is HttpListenerException or ObjectDisposedException)
            {
                return;
            }

            _ = Task.Run(() => Answer(context));
        }
    }

    private void Answer(HttpListenerContext context)
    {
        using var response = context.Response;
        if (_token.Length > 0 && context.Request.Headers["Authorization"] != $"Bearer {_token}")
        {
            response.StatusCode = 401;
            return;
        }

        var payload = Payload(context.Request.Url!.AbsolutePath);
        if (payload is null)
        {
            response.StatusCode = 404;
            return;
        }

        response.ContentType = "application/json";
        JsonSerializer.Serialize(response.OutputStream, payload, Json);
    }

    private object? Payload(string path)
    {
        var file = JsonSerializer.Deserialize<StubSensorsFile>(File.ReadAllText(_sensorsFile), Json) ?? new();
        // value >= critical is Critical, else value >= warning is Warning.
        var alerts = new List<object>();
        foreach (var sensor in file.Sensors)
        {
            (string? severity, double? limit) = sensor.Value >= sensor.Critical ? ("Critical", sensor.Critical)
                : sensor.Value >= sensor.Warning ? ("Warning", sensor.Warning)
                : (null, null);
            if (severity is not null)
                alerts.Add(new { severity, name = sensor.Name, message = $"{sensor.Value} {sensor.Unit} ≥ {limit}" });
        }

        double? Find(string type, string prefix) => file.Sensors.FirstOrDefault(s =>
            s.Type.Equals(type, StringComparison.OrdinalIgnoreCase)
            && s.Name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))?.Value;

        var quicklook = new
        {
            cpuLoad = Find("Load", "CPU"),
            gpuLoad = Find("Load", "GPU"),
            memoryLoad = Find("Load", "Memory"),
            cpuTemp = Find("Temperature", "CPU"),
            gpuTemp = Find("Temperature", "GPU"),
            activeAlerts = alerts.Count,
        };

        return path switch
        {
            "/api/health" => new { status = "ok" },
            "/api/quicklook" => quicklook,
            "/api/sensors" => file.Sensors,
            "/api/alerts" => alerts,
            "/api/snapshot" => new { hostName = file.HostName, quicklook, sensors = file.Sensors, alerts },
            _ => null,
        };
    }
}
