/*
 * Drives the main window. At start it loads the watched PCs from the database and wraps each in a
 * MonitoredPcViewModel that shares the one CompanionClient. After every add or remove it writes
 * the list back through HubConnectionStore. Refreshes go through RefreshPcAsync, which also
 * appends sensor history when that setting is on. The language and history switches are stored as
 * settings rows. All UI texts are computed from HubLoc on each read, and a LanguageChanged event
 * makes the bindings read them again.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SensorPulse.Hub.Core.Localization;
using SensorPulse.Hub.Core.Services;
using SensorPulse.Linux.Companion.Api;
using SensorPulse.Linux.Companion.Api.Models;

namespace SensorPulse.Hub.ViewModels;

/// <summary>A UI language as offered in the settings, named in the current UI language.</summary>
public sealed class LanguageOption(string code) : ObservableObject
{
    public string Code => code;

    /// <summary>
    /// Builds the key from the code with its first letter upper-cased, for example "de" gives
    /// "Language.De"; an empty code throws.
    /// </summary>
    public string Label => HubLoc.Get("Language." + char.ToUpperInvariant(code[0]) + code[1..]);

    public void RefreshLabel() => OnPropertyChanged(nameof(Label));
}

public sealed partial class MainViewModel : ObservableObject
{
    private const string LanguageSetting = "language";
    private const string HistorySetting = "history";

    private readonly HubDatabaseService _database;
    private readonly CompanionClient _client;

    [ObservableProperty]
    private MonitoredPcViewModel? _selectedPc;

    [ObservableProperty]
    private string _statusMessage = HubLoc.Get("Status.Ready");

    [ObservableProperty]
    private bool _historyEnabled;

    public MainViewModel(HubDatabaseService database, CompanionClient client)
    {
        _database = database;
        _client = client;
        // The stored language applies before any text is read; none stored selects German.
        HubLoc.SetLanguage(database.GetSetting(LanguageSetting));
        // Set through the field rather than the property, so loading does not trigger
        // OnHistoryEnabledChanged and write the setting back; the stored text is "True" or "False"
        // from bool.ToString.
        _historyEnabled = database.GetSetting(HistorySetting) == bool.TrueString;
        Pcs = new ObservableCollection<MonitoredPcViewModel>(
            HubConnectionStore.Load(database).Select(c => new MonitoredPcViewModel(c, client)));
        HubLoc.LanguageChanged += OnLanguageChanged;
    }

    public ObservableCollection<MonitoredPcViewModel> Pcs { get; }

    /// <summary>
    /// Labels are read lazily, so these options work even though they are created before the
    /// constructor sets the language.
    /// </summary>
    public IReadOnlyList<LanguageOption> LanguageOptions { get; } =
        HubLoc.SupportedLanguages.Select(code => new LanguageOption(code)).ToList();

    /// <summary>The current UI language; choosing one switches and stores it.</summary>
    public LanguageOption SelectedLanguageOption
    {
        // Throws if the current language is not one of the supported codes.
        get => LanguageOptions.First(o => o.Code == HubLoc.CurrentLanguage);
        set
        {
            // No field keeps the choice: it is stored, then applied, and the getter reads it back
            // from HubLoc.
            _database.SetSetting(LanguageSetting, value.Code);
            HubLoc.SetLanguage(value.Code);
        }
    }

    public string MainDatabasePath => _database.DatabasePath;

    public string AppTitle => HubLoc.Get("App.Title");
    public string AppSubtitle => HubLoc.Get("App.Subtitle");
    public string ComputersTitle => HubLoc.Get("Section.Computers");
    public string DetailTitle => HubLoc.Get("Section.Detail");
    public string ImportJsonLabel => HubLoc.Get("Pc.ImportJson");
    public string RemoveLabel => HubLoc.Get("Pc.Remove");
    public string RefreshLabel => HubLoc.Get("Pc.Refresh");
    public string RefreshAllLabel => HubLoc.Get("Pc.RefreshAll");
    public string OpenSettingsLabel => HubLoc.Get("Settings.Open");
    public string WelcomeTitle => HubLoc.Get("Detail.Welcome.Title");
    public string WelcomeText => HubLoc.Get("Detail.Welcome.Text");
    public string UpdatedLabel => HubLoc.Get("Detail.Updated");
    public string AlertsLabel => HubLoc.Get("Detail.Alerts");
    public string SensorsLabel => HubLoc.Get("Detail.Sensors");
    public string CpuLabel => HubLoc.Get("Hub.Metric.Cpu");
    public string GpuLabel => HubLoc.Get("Hub.Metric.Gpu");
    public string RamLabel => HubLoc.Get("Hub.Metric.Ram");
    public string CpuTempLabel => HubLoc.Get("Hub.Metric.CpuTemp");
    public string GpuTempLabel => HubLoc.Get("Hub.Metric.GpuTemp");
    public string MetricAlertsLabel => HubLoc.Get("Hub.Metric.Alerts");
    public string GridNameHeader => HubLoc.Get("Grid.Name");
    public string GridTypeHeader => HubLoc.Get("Grid.Type");
    public string GridValueHeader => HubLoc.Get("Grid.Value");
    public string GridUnitHeader => HubLoc.Get("Grid.Unit");
    public string GridStatusHeader => HubLoc.Get("Grid.Status");
    public string SettingsTitle => HubLoc.Get("Settings.Title");
    public string SettingsGeneralTitle => HubLoc.Get("Settings.General");
    public string HistoryEnabledLabel => HubLoc.Get("History.Enabled");
    public string SettingsLanguageLabel => HubLoc.Get("Settings.Language");
    public string LanguagePackNote => HubLoc.Get("Settings.LanguagePackNote");
    public string SettingsDatabaseTitle => HubLoc.Get("Settings.Database");
    public string OpenSqlAdminLabel => HubLoc.Get("OpenSqlAdmin");
    public string SettingsCloseLabel => HubLoc.Get("Settings.Close");

    /// <summary>
    /// Adds the PC unless its host:port is listed already, stores the list and queries the new PC.
    /// </summary>
    public async Task AddConnectionAsync(CompanionConnection connection)
    {
        // Matches by endpoint text only, ignoring case, so "PC1:8765" and "pc1:8765" count as the
        // same PC whatever their ids or tokens.
        if (Pcs.Any(p => string.Equals(p.EndpointLabel, $"{connection.Host}:{connection.Port}", StringComparison.OrdinalIgnoreCase)))
        {
            StatusMessage = HubLoc.Get("Dialog.AlreadyListed");
            return;
        }

        var pc = new MonitoredPcViewModel(connection, _client);
        Pcs.Add(pc);
        // Saved before the refresh, so a PC that is offline at import still stays listed.
        SaveConnections();
        SelectedPc = pc;
        // Selected before the query, so the detail view shows the PC while its first refresh is
        // still running.
        await RefreshPcAsync(pc);
    }

    /// <summary>Stores the PC's sensor readings when history is on and the refresh reached it.</summary>
    public async Task RefreshPcAsync(MonitoredPcViewModel pc)
    {
        // No cancellation is passed in, so a refresh runs until it finishes or hits the
        // HttpClient's own timeout.
        var snapshot = await pc.RefreshAsync(CancellationToken.None);
        // RefreshAsync gives null while the PC is offline.
        if (snapshot is not null && HistoryEnabled)
            _database.AddSensorHistory(pc.Connection.Id, snapshot.Sensors);
    }

    public SqlAdminViewModel CreateSqlAdminViewModel() => new(_database);

    [RelayCommand]
    private void RemoveSelected()
    {
        if (SelectedPc is null)
            return;
        Pcs.Remove(SelectedPc);
        // Cleared because the removed PC is no longer in the list it was selected from.
        SelectedPc = null;
        SaveConnections();
    }

    [RelayCommand]
    private Task RefreshSelectedAsync() => SelectedPc is null ? Task.CompletedTask : RefreshPcAsync(SelectedPc);

    [RelayCommand]
    private Task RefreshAllAsync() => Task.WhenAll(Pcs.ToList().Select(RefreshPcAsync));

    /// <summary>
    /// The generated setter calls this only when the value actually changes; the text written
    /// matches the bool.TrueString check in the constructor.
    /// </summary>
    partial void OnHistoryEnabledChanged(bool value) => _database.SetSetting(HistorySetting, value.ToString());

    private void OnLanguageChanged()
    {
        // Language option labels are refreshed first, so the settings list shows the language
        // names in the new language.
        foreach (var option in LanguageOptions)
            option.RefreshLabel();
        // An empty name tells the bindings that every text changed.
        OnPropertyChanged(string.Empty);
    }

    private void SaveConnections() => HubConnectionStore.Save(_database, Pcs.Select(p => p.Connection));
}
