using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using AutoUpdaterDotNET;

namespace HWiNFO_Monitor.Views;

public partial class UpdateDialog : Window
{
    private readonly UpdateInfoEventArgs _args;

    /// <summary>
    /// Shows the installed and the new version with an update button when an update is
    /// available, else a line saying the version is current.
    /// </summary>
    public UpdateDialog(UpdateInfoEventArgs args)
    {
        InitializeComponent();
        _args = args;
        DataContext = args;
        UpdatePanel.Visibility = args.IsUpdateAvailable ? Visibility.Visible : Visibility.Collapsed;
        NoUpdateText.Visibility = args.IsUpdateAvailable ? Visibility.Collapsed : Visibility.Visible;
    }

    private void Changelog_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
    }

    private void UpdateButton_Click(object sender, RoutedEventArgs e)
    {
        // On success the updater raises ApplicationExitEvent, which saves settings and shuts the
        // application down, this dialog with it; on failure the dialog stays open.
        AutoUpdater.DownloadUpdate(_args);
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
