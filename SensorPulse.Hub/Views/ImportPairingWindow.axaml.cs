/*
 * Dialog that parses pasted pairing JSON into a companion connection; it closes with true and sets
 * ResultConnection on success, or closes with false on cancel.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using SensorPulse.Hub.Core.Localization;
using SensorPulse.Linux.Companion.Api;
using SensorPulse.Linux.Companion.Api.Models;

namespace SensorPulse.Hub.Views;

public partial class ImportPairingWindow : Window
{
    public ImportPairingWindow()
    {
        InitializeComponent();
        Title = HubLoc.Get("Import.Title");
        LeadText.Text = HubLoc.Get("Import.Lead");
        ImportButton.Content = HubLoc.Get("Import.Button");
        CancelButton.Content = HubLoc.Get("Import.Cancel");
    }

    /// <summary>
    /// Stays null unless Import succeeded, so read it only after the dialog closes with true.
    /// </summary>
    public CompanionConnection? ResultConnection { get; private set; }

    private void Import_Click(object? sender, RoutedEventArgs e)
    {
        var pairing = CompanionClient.ParsePairingJson(PairingTextBox.Text ?? string.Empty);
        // Rejects text that fails to parse or has a blank host, keeping the window open with an
        // error message.
        if (pairing is null || string.IsNullOrWhiteSpace(pairing.Host))
        {
            StatusText.Text = HubLoc.Get("Import.Invalid");
            return;
        }

        ResultConnection = pairing.ToConnection();
        Close(true);
    }

    private void Cancel_Click(object? sender, RoutedEventArgs e) => Close(false);
}
