/*
 * Keeps the Hub's data in one SQLite file. The constructor creates the folder and the three tables
 * if they are missing. Each public method then opens its own connection through Open, builds a
 * parameterised command through Command, and disposes both before returning, so no connection
 * outlives a call. Clients and settings are written with upserts keyed on id and key, and history
 * rows are only appended. ExecuteSql serves both the schema setup and the SQL admin screen, and it
 * returns every value as invariant-culture text.
 */
using System.Globalization;
using Microsoft.Data.Sqlite;
using SensorPulse.Linux.Companion.Api.Models;

namespace SensorPulse.Hub.Core.Services;

/// <summary>Columns and rows of a query as text, or the rows a statement changed.</summary>
public sealed record SqlQueryResult(IReadOnlyList<string> Columns, IReadOnlyList<string[]> Rows, int RecordsAffected);

/// <summary>The Hub's SQLite database: watched PCs, settings and optional sensor history.</summary>
public sealed class HubDatabaseService
{
    private readonly string _connectionString;

    public HubDatabaseService(string databasePath)
    {
        DatabasePath = databasePath;
        // A bare name such as "hub.db" has an empty directory part, which CreateDirectory rejects;
        // resolving the full path first gives the current folder instead.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(databasePath))!);
        // The builder quotes the path, so a path containing ';' or '=' stays a single data source.
        _connectionString = new SqliteConnectionStringBuilder { DataSource = databasePath }.ToString();
        // Every statement uses IF NOT EXISTS, so opening an existing database leaves its tables
        // and rows untouched.
        ExecuteSql("""
            CREATE TABLE IF NOT EXISTS clients (id TEXT PRIMARY KEY, host TEXT NOT NULL, port INTEGER NOT NULL,
                display_name TEXT, token TEXT);
            CREATE TABLE IF NOT EXISTS settings (key TEXT PRIMARY KEY, value TEXT);
            CREATE TABLE IF NOT EXISTS sensor_history (client_id TEXT NOT NULL, recorded_at TEXT NOT NULL,
                sensor_type TEXT, sensor_name TEXT, value REAL, unit TEXT);
            """);
    }

    public string DatabasePath { get; }

    /// <summary>Clients in the order they were first saved.</summary>
    public List<CompanionConnection> LoadClients()
    {
        using var connection = Open();
        // The upsert in SaveClient updates a row in place and keeps its rowid, so editing a client
        // does not move it; a client that is deleted and saved again goes to the end.
        using var command = Command(connection, "SELECT id, host, port, display_name, token FROM clients ORDER BY rowid");
        using var reader = command.ExecuteReader();
        var clients = new List<CompanionConnection>();
        while (reader.Read())
        {
            // display_name and token may be NULL and are read back as null; host and port are NOT
            // NULL columns.
            clients.Add(new CompanionConnection
            {
                Id = reader.GetString(0),
                Host = reader.GetString(1),
                Port = reader.GetInt32(2),
                DisplayName = reader.IsDBNull(3) ? null : reader.GetString(3),
                Token = reader.IsDBNull(4) ? null : reader.GetString(4),
            });
        }

        return clients;
    }

    /// <summary>Inserts the client, or updates the stored one with the same id.</summary>
    public void SaveClient(CompanionConnection client)
    {
        using var connection = Open();
        // $host, $port, $name and $token each appear twice, in VALUES and in DO UPDATE, and one
        // parameter of each name serves both places.
        using var command = Command(connection, """
            INSERT INTO clients (id, host, port, display_name, token) VALUES ($id, $host, $port, $name, $token)
            ON CONFLICT(id) DO UPDATE SET host = $host, port = $port, display_name = $name, token = $token
            """, ("$id", client.Id), ("$host", client.Host), ("$port", client.Port), ("$name", client.DisplayName),
            ("$token", client.Token));
        command.ExecuteNonQuery();
    }

    public void DeleteClient(string id)
    {
        using var connection = Open();
        // An id that is not stored deletes nothing and raises no error.
        using var command = Command(connection, "DELETE FROM clients WHERE id = $id", ("$id", id));
        command.ExecuteNonQuery();
    }

    public string? GetSetting(string key)
    {
        using var connection = Open();
        using var command = Command(connection, "SELECT value FROM settings WHERE key = $key", ("$key", key));
        // ExecuteScalar gives null when no row has the key and DBNull when the stored value is
        // NULL; "as string" turns both into null.
        return command.ExecuteScalar() as string;
    }

    public void SetSetting(string key, string value)
    {
        using var connection = Open();
        using var command = Command(connection,
            "INSERT INTO settings (key, value) VALUES ($key, $value) ON CONFLICT(key) DO UPDATE SET value = $value",
            ("$key", key), ("$value", value));
        command.ExecuteNonQuery();
    }

    /// <summary>Stores one reading per sensor, all with the same time (UTC, round-trip format).</summary>
    public void AddSensorHistory(string clientId, IEnumerable<SensorSnapshot> sensors)
    {
        // Taken once, so all rows of one call share a timestamp; round-trip UTC text has a fixed
        // layout, so sorting it as text sorts it by time.
        var recordedAt = DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture);
        using var connection = Open();
        // Commands from CreateCommand pick up the connection's open transaction, so the rows are
        // written together on Commit. If an exception occurs before Commit, the transaction is
        // disposed uncommitted and none of the rows remain.
        using var transaction = connection.BeginTransaction();
        foreach (var sensor in sensors)
        {
            using var command = Command(connection, """
                INSERT INTO sensor_history (client_id, recorded_at, sensor_type, sensor_name, value, unit)
                VALUES ($client, $time, $type, $name, $value, $unit)
                """, ("$client", clientId), ("$time", recordedAt), ("$type", sensor.Type), ("$name", sensor.Name),
                ("$value", sensor.Value), ("$unit", sensor.Unit));
            command.ExecuteNonQuery();
        }

        transaction.Commit();
    }

    public List<string> GetTableNames()
    {
        // Sorted by name; tables created through the SQL admin screen are listed too.
        var result = ExecuteSql("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name");
        return result.Rows.Select(row => row[0]).ToList();
    }

    /// <summary>Runs the SQL as given; SqliteException tells what SQLite refused.</summary>
    public SqlQueryResult ExecuteSql(string sql)
    {
        using var connection = Open();
        using var command = Command(connection, sql);
        using var reader = command.ExecuteReader();
        // Statements that return no rows, such as INSERT or CREATE, have no columns, so Columns is
        // empty and callers show RecordsAffected instead.
        var columns = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList();
        var rows = new List<string[]>();
        while (reader.Read())
        {
            // Convert.ToString writes a REAL 1.5 as "1.5" in every culture, a NULL as "", and a
            // BLOB as its type name "System.Byte[]".
            rows.Add(Enumerable.Range(0, reader.FieldCount)
                .Select(i => Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture) ?? string.Empty)
                .ToArray());
        }

        return new SqlQueryResult(columns, rows, reader.RecordsAffected);
    }

    private SqliteConnection Open()
    {
        // The caller owns the returned open connection and must dispose it.
        var connection = new SqliteConnection(_connectionString);
        connection.Open();
        return connection;
    }

    private static SqliteCommand Command(SqliteConnection connection, string sql, params (string Name, object? Value)[] parameters)
    {
        var command = connection.CreateCommand();
        command.CommandText = sql;
        foreach (var (name, value) in parameters)
            command.Parameters.AddWithValue(name, value ?? DBNull.Value);
        return command;
    }
}
