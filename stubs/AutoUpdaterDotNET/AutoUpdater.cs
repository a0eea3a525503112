// Stand-in for the AutoUpdater.NET update client (not the real package): the members UpdateService
// and UpdateDialog call. Start fetches the app-cast XML (<item><version/><url/><changelog/></item>)
// off the UI thread, compares its version with the entry assembly's and raises CheckForUpdateEvent;
// a network failure arrives as a WebException in Error. DownloadUpdate downloads the installer to the
// temp folder, starts it and raises ApplicationExitEvent.
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Xml.Linq;

namespace AutoUpdaterDotNET;

public class UpdateInfoEventArgs : EventArgs
{
    public Exception? Error { get; init; }

    public bool IsUpdateAvailable { get; init; }

    /// <summary>The version the app-cast offers.</summary>
    public string CurrentVersion { get; init; } = string.Empty;

    public Version? InstalledVersion { get; init; }

    public string DownloadURL { get; init; } = string.Empty;

    public string ChangelogURL { get; init; } = string.Empty;
}

public static class AutoUpdater
{
    public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

    public delegate void ApplicationExitEventHandler();

    public static string AppTitle { get; set; } = string.Empty;

    public static string AppCastURL { get; set; } = string.Empty;

    public static string HttpUserAgent { get; set; } = string.Empty;

    public static event CheckForUpdateEventHandler? CheckForUpdateEvent;

    public static event ApplicationExitEventHandler? ApplicationExitEvent;

    private static HttpClient CreateClient()
    {
        var client = new HttpClient();
        client.DefaultRequestHeaders.UserAgent.ParseAdd(HttpUserAgent);
        return client;
    }

    public static void Start(string appCast)
    {
        Task.Run(async () =>
        {
            var installed = Assembly.GetEntryAssembly()?.GetName().Version;
            UpdateInfoEventArgs args;
            try
            {
                using var client = CreateClient();
                var item = XDocument.Parse(await client.GetStringAsync(appCast)).Descendants("item").First();
                var version = item.Element("version")?.Value ?? string.Empty;
                args = new UpdateInfoEventArgs
                {
                    CurrentVersion = version,
                    InstalledVersion = installed,
                    DownloadURL = item.Element("url")?.Value ?? string.Empty,
                    ChangelogURL = item.Element("changelog")?.Value ?? string.Empty,
                    IsUpdateAvailable = installed != null && Version.Parse(version) > installed
                };
            }
            catch (HttpRequestException ex)
            {
                args = new UpdateInfoEventArgs { Error = new WebException(ex.Message, ex), InstalledVersion = installed };
            }
            catch (Exception ex)
            {
                args = new UpdateInfoEventArgs { Error = ex, InstalledVersion = installed };
            }
            // With no handler attached, nothing further happens in this stub, whereas
            // AutoUpdater.NET then shows its own update window.
            CheckForUpdateEvent?.Invoke(args);
        });
    }

    public static bool DownloadUpdate(UpdateInfoEventArgs args)
    {
        try
        {
            var uri = new Uri(args.DownloadURL);
            var path = Path.Combine(Path.GetTempPath(), Path.GetFileName(uri.LocalPath));
            // The download blocks the calling thread and shows no window, whereas AutoUpdater.NET
            // shows a download progress dialog.
            using (var client = CreateClient())
                File.WriteAllBytes(path, client.GetByteArrayAsync(uri).GetAwaiter().GetResult());
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            ApplicationExitEvent?.Invoke();
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
