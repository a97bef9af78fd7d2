/*
 * Exercises the Hub end to end with Avalonia's headless xUnit support. TestHub supplies data
 * directories, service providers and a companion to query. Most tests drive MainViewModel or
 * MainWindow, then check the view model, the database, or a new provider built on the same
 * directory. Reopening with a new provider is how the tests prove that PCs and their tokens were
 * stored, migrated or deleted. Localised texts are compared through HubLoc, so the assertions hold
 * in any UI language.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using SensorPulse.Hub.Converters;
using SensorPulse.Hub.Core;
using SensorPulse.Hub.Core.Localization;
using SensorPulse.Hub.Views;
using SensorPulse.Linux.Companion.Api;
using SensorPulse.Linux.Companion.Api.Models;
using Xunit;

namespace SensorPulse.Hub.Tests;

public class PcTests
{
    [AvaloniaFact]
    public void StartMigratesLegacyConnectionsOnceAndListsThem()
    {
        var dataDirectory = TestHub.NewDataDirectory();
        using (var services = TestHub.Services(dataDirectory))
        {
            // Confirms the Hub's paths point into the fresh directory before the legacy file is
            // written there.
            Assert.StartsWith(dataDirectory, services.Database().DatabasePath);
            // Written after the first provider created the database but before any view model
            // loaded clients, so the next start finds an empty clients table and this legacy file.
            File.WriteAllText(HubPaths.LegacyConnectionsJsonPath, """[{"id":"a","host":"127.0.0.1","port":1},{"id":"b","host":"127.0.0.1","port":2}]""");
        }

        using (var services = TestHub.Services(dataDirectory))
        {
            var window = new MainWindow(services.MainViewModel());
            window.Show();
            // Both legacy entries appear in the window's list and are now database rows, in file
            // order.
            Assert.Equal(2, window.FindControl<ListBox>("PcList")!.ItemCount);
            Assert.Equal(["a", "b"], services.Database().LoadClients().Select(c => c.Id));
        }

        // Once the database holds clients, connections.json is not read again.
        File.WriteAllText(HubPaths.LegacyConnectionsJsonPath, """[{"id":"c","host":"127.0.0.1","port":3}]""");
        using (var services = TestHub.Services(dataDirectory))
        {
            var vm = services.MainViewModel();
            Assert.Equal(["a", "b"], vm.Pcs.Select(p => p.Connection.Id));
            // Removes every PC through the command, so the next start sees an empty clients table
            // again.
            while (vm.Pcs.Count > 0)
            {
                vm.SelectedPc = vm.Pcs[0];
                vm.RemoveSelectedCommand.Execute(null);
            }
        }

        // Nor after every PC was removed.
        using (var services = TestHub.Services(dataDirectory))
            Assert.Empty(services.MainViewModel().Pcs);
    }

    [AvaloniaFact]
    public async Task ImportFromTheMainWindowAddsThePcOnceAndStoresIt()
    {
        var (server, port) = TestHub.StartCompanion();
        using var _ = server;
        var dataDirectory = TestHub.NewDataDirectory();
        using (var services = TestHub.Services(dataDirectory))
        {
            var vm = services.MainViewModel();
            var window = new MainWindow(vm);
            window.Show();

            ImportPairingWindow OpenImport()
            {
                window.FindControl<Button>("ImportJsonButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                return window.OwnedWindows.OfType<ImportPairingWindow>().Single();
            }

            void Import(ImportPairingWindow dialog, string json)
            {
                dialog.FindControl<TextBox>("PairingTextBox")!.Text = json;
                dialog.FindControl<Button>("ImportButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }

            var dialog = OpenImport();
            // Invalid JSON must leave the dialog open and show the invalid-import message.
            Import(dialog, "{ not json");
            Assert.Equal(HubLoc.Get("Import.Invalid"), dialog.FindControl<TextBlock>("StatusText")!.Text);
            Assert.True(dialog.IsVisible);

            // "Host" is capitalised on purpose: pairing property names are matched regardless of
            // case.
            var pairing = $$"""{"Host":"127.0.0.1","port":{{port}},"token":"T","name":"Office"}""";
            Import(dialog, pairing);
            // The click handlers are async, so the test polls until the PC appears and its first
            // refresh has returned the companion's host name.
            await TestHub.WaitUntil(() => vm.Pcs.Count == 1 && vm.Pcs[0].RemoteHostName == "office-pc");
            Assert.False(dialog.IsVisible);

            // A second import of the same host and port reaches AddConnectionAsync, which then
            // only sets a status message.
            Import(OpenImport(), pairing);
            await TestHub.WaitUntil(() => vm.StatusMessage == HubLoc.Get("Dialog.AlreadyListed"));
            Assert.Single(vm.Pcs);
        }

        using (var services = TestHub.Services(dataDirectory))
        {
            // A new provider reads the connection back, showing that the token and the "name"
            // field were stored.
            var stored = Assert.Single(services.MainViewModel().Pcs).Connection;
            Assert.Equal(("127.0.0.1", port, "T", "Office"), (stored.Host, stored.Port, stored.Token, stored.DisplayName));
        }
    }

    [AvaloniaFact]
    public async Task RemovingThePcDeletesItFromTheDatabase()
    {
        var dataDirectory = TestHub.NewDataDirectory();
        using (var services = TestHub.Services(dataDirectory))
        {
            var vm = services.MainViewModel();
            await vm.AddConnectionAsync(new CompanionConnection { Host = "127.0.0.1", Port = 1 });
            await vm.AddConnectionAsync(new CompanionConnection { Host = "127.0.0.1", Port = 2 });
            vm.SelectedPc = vm.Pcs[0];
            vm.RemoveSelectedCommand.Execute(null);
            // Removing the first PC leaves the second, and the shortened list is stored.
            Assert.Equal(["127.0.0.1:2"], vm.Pcs.Select(p => p.EndpointLabel));
        }

        using (var services = TestHub.Services(dataDirectory))
            Assert.Equal([2], services.Database().LoadClients().Select(c => c.Port));
    }

    [AvaloniaFact]
    public async Task RefreshShowsStatusQuicklookAndOrderedSensorsAndAlerts()
    {
        var (server, port) = TestHub.StartCompanion();
        using var _ = server;
        using var services = TestHub.Services();
        var vm = services.MainViewModel();
        await vm.AddConnectionAsync(new CompanionConnection { Host = "127.0.0.1", Port = port, Token = "T" });
        var pc = vm.Pcs[0];
        var raised = new List<string?>();
        // Subscribed after the first refresh inside AddConnectionAsync, so only what the second
        // refresh raises is recorded.
        pc.PropertyChanged += (_, e) => raised.Add(e.PropertyName);

        await vm.RefreshPcAsync(pc);

        Assert.Equal(HubLoc.Format("Pc.Status.Critical", 1), pc.StatusText);
        // Assert.Same requires HubThemeBrushes to return the very resource instance, not merely an
        // equal brush.
        Assert.Same(HubThemeBrushes.Get("CriticalBrush"), pc.StatusBrush);
        Assert.Equal("office-pc", pc.RemoteHostName);
        Assert.Equal((57.36, 42, 92.5, 2), (pc.Quicklook.CpuLoad, pc.Quicklook.MemoryLoad, pc.Quicklook.CpuTemp, pc.Quicklook.ActiveAlerts));
        // Sensors are expected sorted by type, then by name, and alerts with Critical ahead of
        // Warning.
        Assert.Equal(["Load/CPU Total", "Load/GPU Core", "Load/Memory", "Temperature/CPU Package", "Temperature/GPU Core"],
            pc.Sensors.Select(s => $"{s.Type}/{s.Name}"));
        Assert.Equal(["Critical/CPU Package", "Warning/GPU Core"], pc.Alerts.Select(a => $"{a.Severity}/{a.Name}"));
        Assert.Contains(nameof(pc.LastUpdatedText), raised);
    }

    [AvaloniaFact]
    public async Task RefreshShowsOfflineWhenTheTokenIsRefusedOrTheCompanionIsDown()
    {
        var (server, port) = TestHub.StartCompanion();
        using var services = TestHub.Services();
        var vm = services.MainViewModel();
        // With a wrong token, the first refresh inside AddConnectionAsync already fails, and the
        // test expects the health error and the offline status.
        await vm.AddConnectionAsync(new CompanionConnection { Host = "127.0.0.1", Port = port, Token = "wrong" });
        var pc = vm.Pcs[0];
        Assert.Equal(HubLoc.Get("Pc.Error.Health"), pc.ErrorMessage);
        Assert.Equal(HubLoc.Get("Pc.Status.Offline"), pc.StatusText);

        // The token is changed on the same connection object the PC view model holds, so the next
        // refresh sends it.
        pc.Connection.Token = "T";
        await vm.RefreshPcAsync(pc);
        Assert.False(pc.HasError);

        // Disposed explicitly rather than by using, so the last refresh meets a closed port and
        // must report an error, with HasError raised as a change.
        server.Dispose();
        var raised = new List<string?>();
        pc.PropertyChanged += (_, e) => raised.Add(e.PropertyName);
        await vm.RefreshPcAsync(pc);
        Assert.True(pc.HasError);
        Assert.Contains(nameof(pc.HasError), raised);
        Assert.Equal(HubLoc.Get("Pc.Status.Offline"), pc.StatusText);
        Assert.Same(HubThemeBrushes.Get("CriticalBrush"), pc.StatusBrush);
    }

    [Fact]
    public void ParsePairingJsonAcceptsPairingObjectsOnly()
    {
        var pairing = CompanionClient.ParsePairingJson("""{"HOST":"10.0.0.5","Token":"t","name":"Den"}""")!;
        var connection = pairing.ToConnection();
        // A pairing without a port is expected to give 8765 after ToConnection.
        Assert.Equal(("10.0.0.5", 8765, "t", "Den"), (connection.Host, connection.Port, connection.Token, connection.DisplayName));

        Assert.Null(CompanionClient.ParsePairingJson("host=10.0.0.5"));
        Assert.Null(CompanionClient.ParsePairingJson("""["10.0.0.5"]"""));
        // Web defaults read numbers from strings, but "x" is not a number, so this JSON also gives
        // null.
        Assert.Null(CompanionClient.ParsePairingJson("""{"host":"10.0.0.5","port":"x"}"""));
    }
}
