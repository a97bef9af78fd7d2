/*
 * Adds the core hub services and the desktop main view model to a service collection, and returns
 * the collection so calls can be chained.
 */
using Microsoft.Extensions.DependencyInjection;
using SensorPulse.Hub.Core;
using SensorPulse.Hub.ViewModels;

namespace SensorPulse.Hub;

public static class HubAppServiceCollectionExtensions
{
    /// <summary>Core-Dienste plus Desktop-UI (<see cref="MainViewModel"/>).</summary>
    public static IServiceCollection AddSensorPulseHubApp(this IServiceCollection services)
    {
        services.AddSensorPulseHubCore();
        // Registered as a singleton, so every resolve from this container returns the same view
        // model instance.
        services.AddSingleton<MainViewModel>();
        return services;
    }
}
