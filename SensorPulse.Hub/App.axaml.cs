/*
 * Builds the service provider and the main window once Avalonia has finished starting up. Only the
 * classic desktop lifetime gets a window; any other lifetime skips the service setup entirely.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Microsoft.Extensions.DependencyInjection;
using SensorPulse.Hub.ViewModels;

namespace SensorPulse.Hub;

public partial class App : Application
{
    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var services = new ServiceCollection().AddSensorPulseHubApp().BuildServiceProvider();
            // The window's view model, together with its database and companion client, is
            // resolved from the container.
            desktop.MainWindow = new MainWindow(services.GetRequiredService<MainViewModel>());
        }

        base.OnFrameworkInitializationCompleted();
    }
}
