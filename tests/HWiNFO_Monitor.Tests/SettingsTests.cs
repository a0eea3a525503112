using HWiNFO_Monitor.Models.Enums;
using HWiNFO_Monitor.Services;

namespace HWiNFO_Monitor.Tests;

/// <summary>
/// SettingService keeps setting.json next to the executable, here the test folder; each test
/// removes it. The registry part is Windows-only and its failure is swallowed.
/// </summary>
public class SettingsTests : IDisposable
{
    private readonly string _settingsFile = Path.Combine(AppContext.BaseDirectory, "setting.json");
    private readonly string _previousDirectory = Directory.GetCurrentDirectory();

    public void Dispose()
    {
        Directory.SetCurrentDirectory(_previousDirectory);
        File.Delete(_settingsFile);
    }

    [Fact]
    public void SavedSettings_AreLoadedByANewService_FromAnyCurrentDirectory()
    {
        var service = new SettingService { AutoStart = true, CloseAction = CloseAction.MinimizeToTray };
        service.SaveSettings();
        // A start from the Run entry has another current directory.
        Directory.SetCurrentDirectory(Path.GetTempPath());

        var loaded = new SettingService();

        Assert.Equal((true, CloseAction.MinimizeToTray), (loaded.AutoStart, loaded.CloseAction));
    }

    [Fact]
    public void UnreadableFile_GivesDefaults()
    {
        File.WriteAllText(_settingsFile, "{ not json");

        var loaded = new SettingService();

        Assert.Equal((false, CloseAction.Exit), (loaded.AutoStart, loaded.CloseAction));
    }
}
