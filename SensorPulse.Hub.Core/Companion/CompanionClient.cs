/*
 * Talks to a watched PC's companion over plain HTTP GET. Every call builds a fresh request from
 * the CompanionConnection (host, port, optional token) and sends it through the one HttpClient it
 * was given, so timeouts and other client settings come from whoever created that client. The
 * typed getters all go through GetAsync, which turns a non-success status into an exception and a
 * JSON null body into an empty object. CheckHealthAsync instead reports the status as a bool.
 * ParsePairingJson needs no connection and only reads pairing text with the same JSON options.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using SensorPulse.Linux.Companion.Api.Models;

namespace SensorPulse.Linux.Companion.Api;

/// <summary>HTTP client for the companion API (GET /api/..., camelCase JSON, optional bearer token).</summary>
public sealed class CompanionClient
{
    /// <summary>
    /// Web defaults use camelCase names, match property names regardless of case (so "HOST" fills
    /// Host), and also read numbers written as JSON strings.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
    private readonly HttpClient _http;

    public CompanionClient(HttpClient http) => _http = http;

    /// <summary>False when the companion answers with an error status; a connection failure throws.</summary>
    public async Task<bool> CheckHealthAsync(CompanionConnection connection, CancellationToken cancellationToken)
    {
        using var request = CreateRequest(connection, "health");
        // Only the received status decides the result: any 2xx counts as healthy, and the body is
        // never read.
        using var response = await _http.SendAsync(request, cancellationToken).ConfigureAwait(false);
        return response.IsSuccessStatusCode;
    }

    public Task<QuicklookSnapshot> GetQuicklookAsync(CompanionConnection connection, CancellationToken cancellationToken) =>
        GetAsync<QuicklookSnapshot>(connection, "quicklook", cancellationToken);

    public Task<List<SensorSnapshot>> GetSensorsAsync(CompanionConnection connection, CancellationToken cancellationToken) =>
        GetAsync<List<SensorSnapshot>>(connection, "sensors", cancellationToken);

    public Task<List<AlertSnapshot>> GetAlertsAsync(CompanionConnection connection, CancellationToken cancellationToken) =>
        GetAsync<List<AlertSnapshot>>(connection, "alerts", cancellationToken);

    public Task<CompanionSnapshot> GetSnapshotAsync(CompanionConnection connection, CancellationToken cancellationToken) =>
        GetAsync<CompanionSnapshot>(connection, "snapshot", cancellationToken);

    /// <summary>Null for text that is not a pairing JSON object.</summary>
    public static CompanionPairing? ParsePairingJson(string json)
    {
        try
        {
            // JSON text "null" gives null without an exception; a null string throws
            // ArgumentNullException, which is not caught here.
            return JsonSerializer.Deserialize<CompanionPairing>(json, JsonOptions);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private async Task<T> GetAsync<T>(CompanionConnection connection, string endpoint, CancellationToken cancellationToken)
        where T : new()
    {
        using var request = CreateRequest(connection, endpoint);
        using var response = await _http.SendAsync(request, cancellationToken).ConfigureAwait(false);
        // A refused token (401) or an unknown endpoint (404) becomes an HttpRequestException here,
        // before the body is read.
        response.EnsureSuccessStatusCode();
        // A body of JSON null yields a new T, for example an empty list for the sensors, so
        // callers never receive null.
        return await response.Content.ReadFromJsonAsync<T>(JsonOptions, cancellationToken).ConfigureAwait(false) ?? new T();
    }

    private static HttpRequestMessage CreateRequest(CompanionConnection connection, string endpoint)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, $"http://{connection.Host}:{connection.Port}/api/{endpoint}");
        // Without a token no Authorization header is sent at all; with token "T" the header reads
        // "Bearer T".
        if (!string.IsNullOrEmpty(connection.Token))
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", connection.Token);
        return request;
    }
}
