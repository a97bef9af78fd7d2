namespace SensorPulse.Hub.Core;

/// <summary>
/// The Hub's files in SensorPulseHub under the application-data folder ($XDG_CONFIG_HOME or ~/.config
/// on Linux), which need not exist yet. Computed on every read, so a changed XDG_CONFIG_HOME takes effect.
/// </summary>
public static class HubPaths
{
    public static string DataDirectory =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData,
            Environment.SpecialFolderOption.DoNotVerify), "SensorPulseHub");

    public static string DatabasePath => Path.Combine(DataDirectory, "hub.db");

    public static string LegacyConnectionsJsonPath => Path.Combine(DataDirectory, "connections.json");
}
