/*
 * Keeps companion connections in a HubDatabaseService and imports a legacy JSON file into it once.
 * Load returns the stored clients. If there are none and the migration flag is unset, it reads the
 * legacy file, saves each entry and sets the flag. Save stores every given connection, then
 * deletes stored clients whose ids were not passed.
 */
using System.Text.Json;
using SensorPulse.Linux.Companion.Api.Models;

namespace SensorPulse.Hub.Core.Services;

public static class HubConnectionStore
{
    private const string LegacyMigratedSetting = "legacy_migrated";
    /// <summary>
    /// JSON property names may differ in case from the model's.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

    public static List<CompanionConnection> Load(HubDatabaseService database)
    {
        ArgumentNullException.ThrowIfNull(database);
        var connections = database.LoadClients();
        // Legacy JSON is read only while the database holds no clients and was never migrated, so it
        // is migrated once and then ignored.
        if (connections.Count > 0 || database.GetSetting(LegacyMigratedSetting) is not null)
        {
            return connections;
        }

        var legacy = LoadLegacyJson();
        foreach (var connection in legacy)
        {
            database.SaveClient(connection);
        }

        // The flag is set even when the legacy file was missing or empty, so later empty loads
        // return nothing rather than rereading it.
        database.SetSetting(LegacyMigratedSetting, bool.TrueString);
        return legacy;
    }

    public static void Save(HubDatabaseService database, IEnumerable<CompanionConnection> connections)
    {
        if (database is null)
        {
            return;
        }

        // Ids match ignoring case, so a stored "AB" survives when "ab" is passed.
        var activeIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // A null sequence saves nothing, so the loop below deletes every stored client.
        foreach (var connection in connections ?? Array.Empty<CompanionConnection>())
        {
            database.SaveClient(connection);
            activeIds.Add(connection.Id);
        }

        foreach (var stored in database.LoadClients())
        {
            if (!activeIds.Contains(stored.Id))
            {
                database.DeleteClient(stored.Id);
            }
        }
    }

    private static List<CompanionConnection> LoadLegacyJson()
    {
        try
        {
            if (!File.Exists(HubPaths.LegacyConnectionsJsonPath))
            {
                return [];
            }

            var json = File.ReadAllText(HubPaths.LegacyConnectionsJsonPath);
            return string.IsNullOrWhiteSpace(json)
                ? []
                : JsonSerializer.Deserialize<List<CompanionConnection>>(json, JsonOptions) ?? [];
        }
        catch
        {
            // Any read or parse failure yields an empty list, and Load still marks migration done.
            return [];
        }
    }
}
