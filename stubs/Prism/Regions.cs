// Stand-in for the Prism library (not the real package): regions and navigation. RegionName marks
// a ContentControl; UpdateRegions registers marked hosts with the region manager set on their
// window, then applies the views registered and the navigations requested before the region
// existed.
using System.Windows;
using System.Windows.Controls;
using Prism.Ioc;
using Prism.Mvvm;

namespace Prism.Navigation.Regions;

public interface IRegionManager
{
    void RegisterViewWithRegion(string regionName, Type viewType);

    void RequestNavigate(string regionName, string target);
}

public interface INavigationAware
{
    void OnNavigatedTo(NavigationContext navigationContext);

    bool IsNavigationTarget(NavigationContext navigationContext);

    void OnNavigatedFrom(NavigationContext navigationContext);
}

/// <summary>
/// Empty here; Prism's NavigationContext carries the navigation service, the target Uri and the
/// navigation parameters.
/// </summary>
public class NavigationContext
{
}

public class RegionManager : IRegionManager
{
    private static readonly List<ContentControl> MarkedHosts = new();

    private readonly PrismContainer _container;
    private readonly Dictionary<string, ContentControl> _regions = new();
    private readonly Dictionary<ContentControl, List<FrameworkElement>> _regionViews = new();
    private readonly List<(string Region, Type View)> _pendingViews = new();
    private readonly Dictionary<string, string> _pendingNavigation = new();

    public RegionManager(PrismContainer container) => _container = container;

    public static readonly DependencyProperty RegionNameProperty =
        DependencyProperty.RegisterAttached("RegionName", typeof(string), typeof(RegionManager),
            new PropertyMetadata(null, (d, _) =>
            {
                if (d is ContentControl host) MarkedHosts.Add(host);
            }));

    public static string? GetRegionName(DependencyObject obj) => (string?)obj.GetValue(RegionNameProperty);

    public static void SetRegionName(DependencyObject obj, string value) => obj.SetValue(RegionNameProperty, value);

    /// <summary>Inherited, so a region host finds the manager set on its window.</summary>
    public static readonly DependencyProperty RegionManagerProperty =
        DependencyProperty.RegisterAttached("RegionManager", typeof(IRegionManager), typeof(RegionManager),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

    public static IRegionManager? GetRegionManager(DependencyObject obj) => (IRegionManager?)obj.GetValue(RegionManagerProperty);

    public static void SetRegionManager(DependencyObject obj, IRegionManager value) => obj.SetValue(RegionManagerProperty, value);

    public static void UpdateRegions()
    {
        foreach (var host in MarkedHosts.ToList())
        {
            if (GetRegionManager(host) is not RegionManager manager) continue;
            MarkedHosts.Remove(host);
            manager.AddRegion(GetRegionName(host)!, host);
        }
    }

    private void AddRegion(string name, ContentControl host)
    {
        _regions[name] = host;
        _regionViews[host] = new List<FrameworkElement>();
        foreach (var pending in _pendingViews.Where(p => p.Region == name).ToList())
        {
            _pendingViews.Remove(pending);
            RegisterViewWithRegion(name, pending.View);
        }
        if (_pendingNavigation.Remove(name, out var target))
            RequestNavigate(name, target);
    }

    public void RegisterViewWithRegion(string regionName, Type viewType)
    {
        if (!_regions.TryGetValue(regionName, out var host))
        {
            _pendingViews.Add((regionName, viewType));
            return;
        }
        var view = CreateView(viewType);
        _regionViews[host].Add(view);
        host.Content ??= view;
    }

    /// <summary>
    /// Reuses the region's view of the target type unless its view model declines through
    /// IsNavigationTarget; otherwise the view is created through the container.
    /// </summary>
    public void RequestNavigate(string regionName, string target)
    {
        if (!_regions.TryGetValue(regionName, out var host))
        {
            // A region not yet created queues the request here; Prism's RegionManager instead
            // reports a failed navigation result to the callback.
            _pendingNavigation[regionName] = target;
            return;
        }
        if (!_container.NavigationTargets.TryGetValue(target, out var viewType)) return;
        var context = new NavigationContext();
        var views = _regionViews[host];
        // Only the view's DataContext is consulted here; Prism also asks a view that itself
        // implements INavigationAware, for IsNavigationTarget and for the navigated-to and
        // navigated-from calls.
        var view = views.FirstOrDefault(v => v.GetType() == viewType &&
            (v.DataContext is not INavigationAware aware || aware.IsNavigationTarget(context)));
        if ((host.Content as FrameworkElement)?.DataContext is INavigationAware previous)
            previous.OnNavigatedFrom(context);
        if (view == null)
        {
            view = CreateView(viewType);
            views.Add(view);
        }
        host.Content = view;
        (view.DataContext as INavigationAware)?.OnNavigatedTo(context);
    }

    private FrameworkElement CreateView(Type viewType)
    {
        var view = (FrameworkElement)_container.Resolve(viewType);
        if (view.DataContext == null)
            ViewModelLocator.WireViewModel(view);
        return view;
    }
}
