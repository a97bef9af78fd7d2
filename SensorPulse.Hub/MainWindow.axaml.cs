/*
 * Main window bound to a MainViewModel. It installs the F1 help, refreshes every PC once when it
 * opens, and opens the import and settings dialogs from its click handlers, handing their results
 * back to the view model.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using SensorPulse.Hub.Services;
using SensorPulse.Hub.ViewModels;
using SensorPulse.Hub.Views;

namespace SensorPulse.Hub;

public partial class MainWindow : Window
{
    public MainWindow(MainViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        HubHelpService.Install(this);
        // Every PC is queried once when the window opens.
        Opened += (_, _) => viewModel.RefreshAllCommand.Execute(null);
    }

    /// <summary>
    /// This cast holds only while DataContext stays the view model passed to the constructor.
    /// </summary>
    private MainViewModel ViewModel => (MainViewModel)DataContext!;

    private async void ImportJson_Click(object? sender, RoutedEventArgs e)
    {
        var dialog = new ImportPairingWindow();
        // A dialog closed without a result gives false, and a true result without a connection
        // adds nothing.
        if (await dialog.ShowDialog<bool>(this) && dialog.ResultConnection is { } connection)
            await ViewModel.AddConnectionAsync(connection);
    }

    private async void OpenSettings_Click(object? sender, RoutedEventArgs e) =>
        await new HubSettingsWindow(ViewModel).ShowDialog(this);
}
