using Microsoft.Extensions.DependencyInjection;
using SensorPulse.Hub.Core.Services;
using SensorPulse.Linux.Companion.Api;

namespace SensorPulse.Hub.Core;

public static class HubCoreServiceCollectionExtensions
{
    /// <summary>Database, HTTP client and companion client, one of each.</summary>
    public static IServiceCollection AddSensorPulseHubCore(this IServiceCollection services)
    {
        services.AddSingleton(_ => new HubDatabaseService(HubPaths.DatabasePath));
        // A short timeout, so an unreachable PC shows as offline soon.
        services.AddSingleton(_ => new HttpClient { Timeout = TimeSpan.FromSeconds(5) });
        services.AddSingleton<CompanionClient>();
        return services;
    }
}
