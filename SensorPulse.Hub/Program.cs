/*
 * Entry point: checks for a graphical display, then starts Avalonia with the App class and the
 * classic desktop lifetime, whose exit code becomes the process's exit code.
 */
using Avalonia;
using SensorPulse.Hub.Core.Localization;

namespace SensorPulse.Hub;

internal static class Program
{
    [STAThread]
    public static int Main(string[] args)
    {
        // Without an X11 or Wayland display there is nowhere to open the window.
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"))
            && string.IsNullOrEmpty(Environment.GetEnvironmentVariable("WAYLAND_DISPLAY")))
        {
            Console.Error.WriteLine(HubLoc.Get("Display.Required"));
            // Exit code 1 marks the missing display; the text goes to standard error because no
            // window can show it.
            return 1;
        }

        return BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    /// <summary>
    /// UsePlatformDetect picks the platform backend at run time; LogToTrace sends Avalonia's log
    /// output to Trace.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>().UsePlatformDetect().LogToTrace();
}
