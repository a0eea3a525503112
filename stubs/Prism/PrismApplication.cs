// Stand-in for the Prism library (not the real package): the application base class. OnStartup
// builds the container, calls RegisterTypes, CreateShell, then OnInitialized.
using System.Windows;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation.Regions;

namespace Prism.DryIoc;

public abstract class PrismApplication : Application
{
    public IContainerProvider Container { get; private set; } = null!;

    protected abstract Window? CreateShell();

    protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

    protected virtual void OnInitialized()
    {
        MainWindow?.Show();
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        var container = new PrismContainer();
        container.RegisterInstance<IRegionManager>(new RegionManager(container));
        Container = container;
        ViewModelLocator.Container = container;
        RegisterTypes(container);
        var shell = CreateShell();
        if (shell != null)
            MainWindow = shell;
        OnInitialized();
    }
}
