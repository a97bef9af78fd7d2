/*
 * Holds the hub-side view state for one monitored machine reached through a companion connection,
 * and refreshes it by polling the companion API. RefreshAsync lets only one refresh run at a time.
 * It checks health, fetches quicklook, sensors, alerts and host info in parallel, sorts them into
 * a PcRefreshSnapshot, and hands that to the UI thread, where ApplySnapshot copies it into
 * bindable properties and collections. Failures other than cancellation become an offline state
 * that shows the exception message. The formatted quicklook texts are computed properties, so they
 * are raised by hand after each snapshot.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using SensorPulse.Hub.Converters;
using SensorPulse.Hub.Core.Localization;
using SensorPulse.Linux.Companion.Api;
using SensorPulse.Linux.Companion.Api.Models;
using System.Collections.ObjectModel;
using System.Globalization;

namespace SensorPulse.Hub.ViewModels;

/// <summary>
/// Carries one refresh result out of RefreshAsync. Its sensor and alert lists are already sorted
/// for display.
/// </summary>
public sealed class PcRefreshSnapshot
{
    public QuicklookSnapshot Quicklook { get; set; } = new();
    public List<SensorSnapshot> Sensors { get; set; } = new();
    public List<AlertSnapshot> Alerts { get; set; } = new();
    public string HostName { get; set; } = string.Empty;
}

public sealed partial class MonitoredPcViewModel : ObservableObject
{
    private readonly CompanionClient _client;

    [ObservableProperty]
    private string _statusText = HubLoc.Get("Pc.Status.NotYet");

    [ObservableProperty]
    private IBrush _statusBrush = Brushes.Gray;

    [ObservableProperty]
    private bool _isRefreshing;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasError))]
    private string _errorMessage = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(LastUpdatedText))]
    private DateTime? _lastUpdatedLocal;

    [ObservableProperty]
    private string _remoteHostName = string.Empty;

    [ObservableProperty]
    private QuicklookSnapshot _quicklook = new();

    /// <summary>
    /// Allows one refresh at a time. A second caller waits here until the first one releases in its
    /// finally block.
    /// </summary>
    private readonly SemaphoreSlim _refreshLock = new(1, 1);

    public MonitoredPcViewModel(CompanionConnection connection, CompanionClient client)
    {
        Connection = connection;
        _client = client;
        Sensors = new ObservableCollection<SensorSnapshot>();
        Alerts = new ObservableCollection<AlertSnapshot>();
    }

    public CompanionConnection Connection { get; }

    public ObservableCollection<SensorSnapshot> Sensors { get; }

    public ObservableCollection<AlertSnapshot> Alerts { get; }

    /// <summary>
    /// Falls back to the host when the configured display name is null, empty or whitespace.
    /// </summary>
    public string DisplayName
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(Connection.DisplayName))
                return Connection.DisplayName!;
            return Connection.Host;
        }
    }

    public string EndpointLabel => $"{Connection.Host}:{Connection.Port}";

    public bool HasError => !string.IsNullOrWhiteSpace(ErrorMessage);

    /// <summary>
    /// The "G" format gives a short date and long time in the current culture. An em dash means no
    /// successful refresh yet.
    /// </summary>
    public string LastUpdatedText
    {
        get
        {
            if (LastUpdatedLocal is null)
                return "—";
            return LastUpdatedLocal.Value.ToString("G", CultureInfo.CurrentCulture);
        }
    }

    public string CpuLoadText => FormatPercent(Quicklook.CpuLoad);

    public string GpuLoadText => FormatPercent(Quicklook.GpuLoad);

    public string MemoryLoadText => FormatPercent(Quicklook.MemoryLoad);

    public string CpuTempText => FormatTemp(Quicklook.CpuTemp);

    public string GpuTempText => FormatTemp(Quicklook.GpuTemp);

    public string ActiveAlertsText => Quicklook.ActiveAlerts.ToString(CultureInfo.CurrentCulture);

    /// <summary>
    /// Returns the snapshot on success, but null despite the non-nullable type when the health
    /// check fails or any non-cancellation exception occurs, so callers must check. Cancellation,
    /// whether while waiting for the lock or during a fetch, propagates to the caller.
    /// </summary>
    public async Task<PcRefreshSnapshot> RefreshAsync(CancellationToken cancellationToken)
    {
        await _refreshLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Bound properties are changed on the UI thread. ConfigureAwait(false) means the code
            // in between may run on a pool thread.
            await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
            {
                IsRefreshing = true;
                ErrorMessage = string.Empty;
                StatusText = HubLoc.Get("Pc.Status.Refreshing");
                StatusBrush = Brushes.Gray;
            });

            // When the host reports unhealthy, the four data requests below are skipped entirely.
            var healthy = await _client.CheckHealthAsync(Connection, cancellationToken).ConfigureAwait(false);
            if (!healthy)
            {
                await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                    ApplyOffline(HubLoc.Get("Pc.Error.Health")));
                return null!;
            }

            var quicklookTask = _client.GetQuicklookAsync(Connection, cancellationToken);
            var sensorsTask = _client.GetSensorsAsync(Connection, cancellationToken);
            var alertsTask = _client.GetAlertsAsync(Connection, cancellationToken);
            var infoTask = _client.GetSnapshotAsync(Connection, cancellationToken);

            // Awaiting WhenAll means the .Result reads below do not block. If any request faults,
            // its exception reaches the general catch.
            await Task.WhenAll(quicklookTask, sensorsTask, alertsTask, infoTask).ConfigureAwait(false);

            // Sensors are ordered by type, then by name, ignoring case. Alerts go Critical (rank
            // 2), then Warning (1), then all others (0), with ties by name. For example, Warning
            // "b", Info "a" and Critical "c" come out as c, b, a.
            var snapshot = new PcRefreshSnapshot
            {
                Quicklook = quicklookTask.Result,
                Sensors = sensorsTask.Result
                    .OrderBy(s => s.Type, StringComparer.OrdinalIgnoreCase)
                    .ThenBy(s => s.Name, StringComparer.OrdinalIgnoreCase)
                    .ToList(),
                Alerts = alertsTask.Result
                    .OrderByDescending(a => SeverityRank(a.Severity))
                    .ThenBy(a => a.Name, StringComparer.OrdinalIgnoreCase)
                    .ToList(),
                HostName = infoTask.Result.HostName ?? string.Empty,
            };

            await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                ApplySnapshot(snapshot));
            return snapshot;
        }
        catch (OperationCanceledException)
        {
            // Rethrown so that a cancelled refresh is not shown as offline. The finally block
            // still clears the flag and releases the lock.
            throw;
        }
        catch (Exception ex)
        {
            await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                ApplyOffline(ex.Message));
            return null!;
        }
        finally
        {
            // The flag is cleared before the lock is released, so a waiting refresh starts only
            // after this one's UI state is settled.
            await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() => IsRefreshing = false);
            _refreshLock.Release();
        }
    }

    /// <summary>
    /// Must run on the UI thread because it changes ObservableCollections bound to views. The
    /// collections are cleared and refilled rather than replaced because those properties are
    /// get-only.
    /// </summary>
    private void ApplySnapshot(PcRefreshSnapshot snapshot)
    {
        Quicklook = snapshot.Quicklook;
        RemoteHostName = snapshot.HostName;
        // Records the local time the data arrived, not a timestamp from the remote machine.
        LastUpdatedLocal = DateTime.Now;
        ErrorMessage = string.Empty;

        Sensors.Clear();
        foreach (var s in snapshot.Sensors)
            Sensors.Add(s);

        Alerts.Clear();
        foreach (var a in snapshot.Alerts)
            Alerts.Add(a);

        ApplyOnlineState();
        NotifyQuicklookProperties();
    }

    /// <summary>
    /// Critical outranks warning. For example, 1 critical and 3 warning alerts produce the critical
    /// status with the count 1.
    /// </summary>
    private void ApplyOnlineState()
    {
        var critical = Alerts.Count(a => IsSeverity(a.Severity, "Critical"));
        var warning = Alerts.Count(a => IsSeverity(a.Severity, "Warning"));

        if (critical > 0)
        {
            StatusText = HubLoc.Format("Pc.Status.Critical", critical);
            StatusBrush = GetThemeBrush("CriticalBrush");
        }
        else if (warning > 0)
        {
            StatusText = HubLoc.Format("Pc.Status.Warning", warning);
            StatusBrush = GetThemeBrush("WarningBrush");
        }
        else
        {
            StatusText = HubLoc.Get("Pc.Status.Online");
            StatusBrush = GetThemeBrush("NormalBrush");
        }
    }

    /// <summary>
    /// Sensors, alerts and quicklook keep their last values; only the status and error text change.
    /// </summary>
    private void ApplyOffline(string message)
    {
        ErrorMessage = message;
        StatusText = HubLoc.Get("Pc.Status.Offline");
        StatusBrush = GetThemeBrush("CriticalBrush");
        IsRefreshing = false;
    }

    /// <summary>
    /// These texts are computed from Quicklook, and the notification raised for Quicklook does not
    /// name them.
    /// </summary>
    private void NotifyQuicklookProperties()
    {
        OnPropertyChanged(nameof(CpuLoadText));
        OnPropertyChanged(nameof(GpuLoadText));
        OnPropertyChanged(nameof(MemoryLoadText));
        OnPropertyChanged(nameof(CpuTempText));
        OnPropertyChanged(nameof(GpuTempText));
        OnPropertyChanged(nameof(ActiveAlertsText));
    }

    /// <summary>
    /// "0.#" keeps at most one decimal: 42.37 gives "42.4 %", 50.0 gives "50 %".
    /// </summary>
    private static string FormatPercent(double? value)
    {
        if (value is null) return "—";
        return $"{value.Value:0.#} %";
    }

    private static string FormatTemp(double? value)
    {
        if (value is null) return "—";
        return $"{value.Value:0.#} °C";
    }

    /// <summary>
    /// Null or unrecognised severities rank 0 and sort last.
    /// </summary>
    private static int SeverityRank(string? severity)
    {
        if (IsSeverity(severity, "Critical")) return 2;
        if (IsSeverity(severity, "Warning")) return 1;
        return 0;
    }

    /// <summary>
    /// Matching ignores case, so "critical" counts as Critical.
    /// </summary>
    private static bool IsSeverity(string? severity, string expected) =>
        string.Equals(severity, expected, StringComparison.OrdinalIgnoreCase);

    private static IBrush GetThemeBrush(string key) => HubThemeBrushes.Get(key);
}
