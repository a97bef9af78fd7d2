/*
 * Shows settings bound to the caller's MainViewModel, with a localized title and help hooks, and
 * opens a SQL admin dialog built from that same view model.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using SensorPulse.Hub.Services;
using SensorPulse.Hub.ViewModels;
using SensorPulse.Hub.Core.Localization;

namespace SensorPulse.Hub;

public partial class HubSettingsWindow : Window
{
    public HubSettingsWindow(MainViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        Title = HubLoc.Get("Settings.Title");
        HubHelpService.Install(this);
    }

    private async void OpenSqlAdmin_Click(object? sender, RoutedEventArgs e)
    {
        // Does nothing if the DataContext is no longer a MainViewModel.
        if (DataContext is not MainViewModel vm)
            return;

        var sqlVm = vm.CreateSqlAdminViewModel();
        var sqlWin = new Views.SqlAdminWindow(sqlVm)
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner
        };
        // This window owns the modal dialog, so settings stays blocked until the dialog closes.
        await sqlWin.ShowDialog(this);
    }

    private void Close_Click(object? sender, RoutedEventArgs e) => Close();
}
