using Avalonia.Controls;
using Avalonia.Input;

namespace SensorPulse.Hub.Services;

public static class HubHelpService
{
    /// <summary>F1 in the window opens the help as its dialog.</summary>
    public static void Install(Window window)
    {
        window.KeyDown += async (_, e) =>
        {
            if (e.Key != Key.F1)
                return;
            e.Handled = true;
            await new HelpWindow().ShowDialog(window);
        };
    }
}
