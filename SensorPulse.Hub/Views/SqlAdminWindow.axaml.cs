/*
 * Shows a SqlAdminViewModel's query results in a DataGrid whose columns are rebuilt in code,
 * because the column set differs for each statement. The window listens for changes of Result and
 * redraws the grid each time.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using SensorPulse.Hub.ViewModels;

namespace SensorPulse.Hub.Views;

public partial class SqlAdminWindow : Window
{
    public SqlAdminWindow(SqlAdminViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        viewModel.PropertyChanged += (_, e) =>
        {
            // Only Result is handled; a failed statement leaves Result unchanged, so the grid
            // keeps the last good result.
            if (e.PropertyName == nameof(SqlAdminViewModel.Result))
                ShowResult(viewModel);
        };
    }

    /// <summary>The grid's columns come from the result; each row is an array of texts.</summary>
    private void ShowResult(SqlAdminViewModel viewModel)
    {
        ResultGrid.Columns.Clear();
        var columns = viewModel.Result?.Columns ?? [];
        for (var i = 0; i < columns.Count; i++)
            ResultGrid.Columns.Add(new DataGridTextColumn { Header = columns[i], Binding = new Binding($"[{i}]") });
        // With no result yet, the grid gets no columns and no rows.
        ResultGrid.ItemsSource = viewModel.Result?.Rows;
    }

    private void Close_Click(object? sender, RoutedEventArgs e) => Close();
}
