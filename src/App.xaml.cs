/*
 * Runs Velopack's startup hooks before normal WPF startup, then starts a background update check
 * that startup does not wait for. The check takes its feed URL from machine policy, or the
 * built-in default, and stops if the app isn't installed or nothing newer exists. Otherwise it
 * downloads the release and asks the user on the UI thread whether to apply it and restart.
 */
using System.Threading.Tasks;
using System.Windows;

namespace SecureDesk.Desktop;

public partial class App : Application
{
    private const string DefaultUpdateUrl = "https://releases.example/securedesk/win";

    protected override void OnStartup(StartupEventArgs e)
    {
        // Velopack's hooks must run first, and UpdateManager needs the locator this sets.
        Velopack.VelopackApp.Build().Run();
        base.OnStartup(e);
        // The discarded task can't fault unobserved, because its whole body catches every
        // exception.
        _ = CheckForUpdatesAsync();
    }

    private static async Task CheckForUpdatesAsync()
    {
        try
        {
            var gpoUrl = ReadGpoUpdateUrl();
            var feedUrl = string.IsNullOrEmpty(gpoUrl) ? DefaultUpdateUrl : gpoUrl;

            var mgr = new Velopack.UpdateManager(feedUrl);
            // Safety gate: only run inside an installed Velopack app
            if (!mgr.IsInstalled) return;
            var newVersion = await mgr.CheckForUpdatesAsync();
            if (newVersion == null) return;
            await mgr.DownloadUpdatesAsync(newVersion);
            // Code after the awaits may run off the UI thread, so the prompt goes through the
            // dispatcher.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (MessageBox.Show(
                    $"Nueva versión disponible: {newVersion.TargetFullRelease.Version}\n\n¿Deseas aplicar la actualización ahora? La aplicación se reiniciará.",
                    "Actualización disponible — SecureDesk",
                    MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                    mgr.ApplyUpdatesAndRestart(newVersion);
            });
        }
        catch { /* silent — never surface update errors to the user */ }
    }

    private static string ReadGpoUpdateUrl()
    {
        try
        {
            using var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Policies\SecureDesk");
            // A missing key, a missing value or a non-string value gives an empty string, which
            // selects the default feed.
            return key?.GetValue("UpdateUrl") as string ?? "";
        }
        catch { return ""; }
    }
}
