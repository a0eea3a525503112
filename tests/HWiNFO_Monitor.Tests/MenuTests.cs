/*
 * Checks that MenuControlViewModel's NavigateCommand turns its parameter into one navigation of
 * ContentRegion, using a region manager that only records calls, so no WPF controls are built.
 */
using HWiNFO_Monitor.ViewModels;
using Prism.Navigation.Regions;

namespace HWiNFO_Monitor.Tests;

public class MenuTests
{
    [Fact]
    public void MenuButton_NavigatesTheContentRegion()
    {
        var regions = new RecordingRegionManager();
        var menu = new MenuControlViewModel(regions);

        menu.NavigateCommand.Execute("SettingView");

        Assert.Equal(("ContentRegion", "SettingView"), Assert.Single(regions.Navigations));
    }

    /// <summary>The real region manager needs WPF controls; this one records the requests.</summary>
    private sealed class RecordingRegionManager : IRegionManager
    {
        public List<(string Region, string Target)> Navigations { get; } = new();

        /// <summary>
        /// Does nothing; the test counts only navigations.
        /// </summary>
        public void RegisterViewWithRegion(string regionName, Type viewType) { }

        public void RequestNavigate(string regionName, string target) => Navigations.Add((regionName, target));
    }
}
