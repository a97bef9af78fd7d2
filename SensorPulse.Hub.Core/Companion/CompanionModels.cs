/*
 * Plain data types for watched PCs and what their companions report. A pairing export becomes a
 * connection through ToConnection.
 */
namespace SensorPulse.Linux.Companion.Api.Models;

/// <summary>A watched PC: where its companion answers and the token it wants.</summary>
public sealed class CompanionConnection
{
    /// <summary>
    /// The "N" format gives 32 hex digits with no dashes, and each new instance gets its own value.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Host { get; set; } = string.Empty;
    /// <summary>
    /// Shares the pairing's default, so a connection made without a port matches one made from a
    /// pairing that named none.
    /// </summary>
    public int Port { get; set; } = CompanionPairing.DefaultPort;
    public string? DisplayName { get; set; }
    public string? Token { get; set; }
}

/// <summary>Pairing JSON as the companion exports it.</summary>
public sealed class CompanionPairing
{
    public const int DefaultPort = 8765;

    public string Host { get; set; } = string.Empty;
    public int Port { get; set; } = DefaultPort;
    public string? Token { get; set; }
    public string? Name { get; set; }

    /// <summary>
    /// Copies host, port and token, and maps Name to DisplayName. Id is not copied, so the
    /// connection keeps its own freshly generated one.
    /// </summary>
    public CompanionConnection ToConnection() =>
        new() { Host = Host, Port = Port, Token = Token, DisplayName = Name };
}

public sealed class QuicklookSnapshot
{
    /// <summary>
    /// Nullable, so a missing reading stays null rather than reading as 0.
    /// </summary>
    public double? CpuLoad { get; set; }
    public double? GpuLoad { get; set; }
    public double? MemoryLoad { get; set; }
    public double? CpuTemp { get; set; }
    public double? GpuTemp { get; set; }
    public int ActiveAlerts { get; set; }
}

public sealed class SensorSnapshot
{
    public string Type { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public double? Value { get; set; }
    public string? Unit { get; set; }
}

public sealed class AlertSnapshot
{
    public string? Severity { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Message { get; set; }
}

/// <summary>The companion's whole state; the Hub reads only the host name from it.</summary>
public sealed class CompanionSnapshot
{
    public string? HostName { get; set; }
}
