using Avalonia;
using Avalonia.Media;

namespace SensorPulse.Hub.Converters;

/// <summary>Brushes from the App resources, for view models that pick a colour by state.</summary>
public static class HubThemeBrushes
{
    public static IBrush Get(string key) =>
        Application.Current?.TryGetResource(key, Application.Current.ActualThemeVariant, out var value) == true
        && value is IBrush brush
            ? brush
            : Brushes.Gray;
}
