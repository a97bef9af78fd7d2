/*
 * Headless Avalonia tests that drive the Hub's settings through its real services and windows:
 * language choice, history recording, text lookup fallback, the SQL admin window opened from the
 * settings dialog, and F1 help. Each test builds a service provider over a data folder through
 * TestHub. Where a folder is reused, the first provider is disposed before the second is built, so
 * the second reads back what the first saved, as on a restart. The UI language is process-wide, so
 * tests set or check it explicitly.
 */
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using SensorPulse.Hub.Core.Localization;
using SensorPulse.Hub.ViewModels;
using SensorPulse.Hub.Views;
using SensorPulse.Linux.Companion.Api.Models;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace SensorPulse.Hub.Tests;

public class SettingsTests
{
    [AvaloniaFact]
    public void LanguageChoiceSwitchesTextsAtOnceAndIsAppliedAtNextStart()
    {
        // Both service scopes share this folder, so the second scope acts as the next start.
        var dataDirectory = TestHub.NewDataDirectory();
        using (var services = TestHub.Services(dataDirectory))
        {
            var vm = services.MainViewModel();
            Assert.Equal("de", HubLoc.CurrentLanguage);
            var raised = new List<string?>();
            vm.PropertyChanged += (_, e) => raised.Add(e.PropertyName);

            vm.SelectedLanguageOption = vm.LanguageOptions.Single(o => o.Code == "en");

            Assert.Equal("Hub settings", vm.SettingsTitle);
            // An empty property name is a change notification for all properties, which lets every
            // bound text refresh at once.
            Assert.Contains(string.Empty, raised);
            // Option labels follow the UI language, so the German option is now labelled in
            // English.
            Assert.Equal("German", vm.LanguageOptions[0].Label);
        }

        // Resetting to German first shows that the second scope takes "en" from the saved setting,
        // not from the state the first scope left behind.
        HubLoc.SetLanguage("de");
        using (var services = TestHub.Services(dataDirectory))
        {
            var vm = services.MainViewModel();
            Assert.Equal("en", HubLoc.CurrentLanguage);
            Assert.Equal("en", vm.SelectedLanguageOption.Code);
        }
    }

    [AvaloniaFact]
    public async Task HistoryStoresReadingsOnlyWhenOnAndOnlyFromReachedPcs()
    {
        var (server, port) = TestHub.StartCompanion();
        using var _ = server;
        var dataDirectory = TestHub.NewDataDirectory();
        using (var services = TestHub.Services(dataDirectory))
        {
            var vm = services.MainViewModel();
            // Three connections: the stub's token "T", a wrong token, and port 1, where nothing is
            // expected to answer.
            await vm.AddConnectionAsync(new CompanionConnection { Host = "127.0.0.1", Port = port, Token = "T" });
            await vm.AddConnectionAsync(new CompanionConnection { Host = "127.0.0.1", Port = port, Token = "wrong", DisplayName = "x" });
            await vm.AddConnectionAsync(new CompanionConnection { Host = "localhost", Port = 1 });
            // "0:" means no rows and no client ids, because history is still off.
            Assert.Equal("0:", HistoryRows(services));

            vm.HistoryEnabled = true;
            await vm.RefreshAllCommand.ExecuteAsync(null);
            await vm.RefreshAllCommand.ExecuteAsync(null);
            // Ten rows over two refreshes, all with the first connection's id; the wrong-token and
            // unreachable connections store nothing.
            Assert.Equal($"10:{vm.Pcs[0].Connection.Id}", HistoryRows(services));
        }

        // HistoryEnabled is saved, so a new provider over the same folder reads it as on.
        using (var services = TestHub.Services(dataDirectory))
            Assert.True(services.MainViewModel().HistoryEnabled);
    }

    // On the UI thread, as the handlers of earlier tests' view models update bound windows.
    [AvaloniaFact]
    public void HubLocFallsBackToGermanAndToTheKeyAndRaisesOnlyOnChange()
    {
        // The language code is normalised, so "EN" becomes "en".
        HubLoc.SetLanguage("EN");
        Assert.Equal("en", HubLoc.CurrentLanguage);
        var changes = 0;
        Action count = () => changes++;
        HubLoc.LanguageChanged += count;
        try
        {
            HubLoc.SetLanguage("en");
            // Setting the current language again raises no event.
            Assert.Equal(0, changes);
            HubLoc.SetLanguage("xx");
            // An unknown code falls back to German and counts as one change.
            Assert.Equal(("de", 1), (HubLoc.CurrentLanguage, changes));
            // A missing key is returned as the lookup result itself.
            Assert.Equal("No.Such.Key", HubLoc.Get("No.Such.Key"));
        }
        finally
        {
            HubLoc.LanguageChanged -= count;
        }
    }

    [AvaloniaFact]
    public void SqlAdminFromTheSettingsDialogShowsResultsAndErrors()
    {
        using var services = TestHub.Services();
        var vm = services.MainViewModel();
        // A client row saved straight to the database gives the SELECT below something to return.
        services.Database().SaveClient(new CompanionConnection { Host = "10.0.0.7", Port = 8765 });
        var owner = new Window();
        owner.Show();
        var settings = new HubSettingsWindow(vm);
        settings.ShowDialog(owner);
        // The button is found by the view model's label, so the lookup works in whichever language
        // is current.
        settings.GetVisualDescendants().OfType<Button>().Single(b => Equals(b.Content, vm.OpenSqlAdminLabel))
            .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        var admin = settings.OwnedWindows.OfType<SqlAdminWindow>().Single();
        var sql = (SqlAdminViewModel)admin.DataContext!;
        Assert.Equal(["clients", "sensor_history", "settings"], sql.Tables);

        sql.SqlText = "SELECT host, port FROM clients";
        sql.ExecuteCommand.Execute(null);
        // Grid columns are built from the result's column names.
        Assert.Equal(["host", "port"], admin.FindControl<DataGrid>("ResultGrid")!.Columns.Select(c => c.Header));
        Assert.Equal(["10.0.0.7", "8765"], Assert.Single(sql.Result!.Rows));

        sql.SqlText = "UPDATE clients SET port = 9000";
        sql.ExecuteCommand.Execute(null);
        // Exactly one row was in the clients table, so one row is affected.
        Assert.Equal(HubLoc.Format("SqlAdmin.RowsAffected", 1), sql.StatusText);

        sql.SqlText = "SELEC host FROM clients";
        sql.ExecuteCommand.Execute(null);
        // SQL errors show up in the status text, and the window stays open.
        Assert.Contains("syntax error", sql.StatusText);
        Assert.True(admin.IsVisible);
        admin.Close();
        settings.Close();
    }

    [AvaloniaFact]
    public void F1OpensHelpTitledInTheUiLanguage()
    {
        using var services = TestHub.Services();
        var window = new MainWindow(services.MainViewModel());
        window.Show();
        window.KeyPressQwerty(PhysicalKey.F1, RawInputModifiers.None);
        var help = window.OwnedWindows.OfType<HelpWindow>().Single();
        // The title is German because German is the current UI language at this point.
        Assert.Equal("SensorPulse Hub – Hilfe", help.Title);
        help.Close();
    }

    /// <summary>
    /// Returns "count:distinct client ids". IFNULL turns the null group_concat of an empty table
    /// into "", which gives "0:".
    /// </summary>
    private static string HistoryRows(ServiceProvider services) => services.Database()
        .ExecuteSql("SELECT COUNT(*) || ':' || IFNULL(group_concat(DISTINCT client_id), '') FROM sensor_history").Rows[0][0];
}
