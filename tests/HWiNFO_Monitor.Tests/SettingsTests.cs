using HWiNFO_Monitor.Models.Enums;
using HWiNFO_Monitor.Services;

namespace HWiNFO_Monitor.Tests;

/// <summary>
/// SettingService keeps setting.json in the current directory; each test runs in a fresh one. The
/// registry part is Windows-only and its failure is swallowed.
/// </summary>
public class SettingsTests : IDisposable
{
    private readonly string _previousDirectory = Directory.GetCurrentDirectory();
    private readonly string _directory = Directory.CreateTempSubdirectory("settings-").FullName;

    public SettingsTests() => Directory.SetCurrentDirectory(_directory);

    public void Dispose()
    {
        Directory.SetCurrentDirectory(_previousDirectory);
        Directory.Delete(_directory, true);
    }

    [Fact]
    public void SavedSettings_AreLoadedByANewService()
    {
        var service = new SettingService { AutoStart = true, CloseAction = CloseAction.MinimizeToTray };
        service.SaveSettings();

        var loaded = new SettingService();

        Assert.Equal((true, CloseAction.MinimizeToTray), (loaded.AutoStart, loaded.CloseAction));
    }

    [Fact]
    public void UnreadableFile_GivesDefaults()
    {
        File.WriteAllText("setting.json", "{ not json");

        var loaded = new SettingService();

        Assert.Equal((false, CloseAction.Exit), (loaded.AutoStart, loaded.CloseAction));
    }
}
