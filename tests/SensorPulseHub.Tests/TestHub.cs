using System.Net;
using System.Net.Sockets;
using Avalonia;
using Avalonia.Headless;
using Avalonia.Threading;
using CompanionStub;
using Microsoft.Extensions.DependencyInjection;
using SensorPulse.Hub;
using SensorPulse.Hub.Core.Services;
using SensorPulse.Hub.ViewModels;
using SensorPulse.Hub.Tests;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(TestHub))]
// HubLoc's language and XDG_CONFIG_HOME are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SensorPulse.Hub.Tests;

/// <summary>The real App headless, the Hub's services as the App builds them, and the companion stand-in.</summary>
public static class TestHub
{
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    /// <summary>A data folder that does not exist yet, as on a first start.</summary>
    public static string NewDataDirectory() => Path.Combine(Directory.CreateTempSubdirectory("sphub").FullName, "config");

    /// <summary>The Hub's services over the data folder given (a new one by default).</summary>
    public static ServiceProvider Services(string? dataDirectory = null)
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dataDirectory ?? NewDataDirectory());
        return new ServiceCollection().AddSensorPulseHubApp().BuildServiceProvider();
    }

    public static MainViewModel MainViewModel(this ServiceProvider services) => services.GetRequiredService<MainViewModel>();

    public static HubDatabaseService Database(this ServiceProvider services) => services.GetRequiredService<HubDatabaseService>();

    /// <summary>The stand-in on a free port with the sample sensors file and token "T".</summary>
    public static (CompanionStubServer Server, int Port) StartCompanion()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var server = new CompanionStubServer(port, "T", Path.Combine(AppContext.BaseDirectory, "sensors.sample.json"));
        server.Start();
        return (server, port);
    }

    public static async Task WaitUntil(Func<bool> condition)
    {
        for (var i = 0; i < 250 && !condition(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }

        Assert.True(condition());
    }
}
