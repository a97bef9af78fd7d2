/*
 * Builds the help window from its markup, localizes its title and closes it when the button is
 * clicked.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using SensorPulse.Hub.Core.Localization;

namespace SensorPulse.Hub;

/// <summary>Minimales Hilfefenster (Handbuch als HTML im Browser: F1).</summary>
public partial class HelpWindow : Window
{
    public HelpWindow()
    {
        InitializeComponent();
        Title = HubLoc.Get("Help.Title");
        // Reads the already localized Title, so the heading and the title bar show the same text.
        TitleBlock.Text = Title;
    }

    private void Close_Click(object? sender, RoutedEventArgs e) => Close();
}
