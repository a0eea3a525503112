// Stand-in for the Prism library (not the real package): the container, whose work is handed to
// Microsoft.Extensions.DependencyInjection. A type that is not registered is constructed with its
// dependencies.
using Microsoft.Extensions.DependencyInjection;

namespace Prism.Ioc;

public interface IContainerProvider
{
    T Resolve<T>();

    object Resolve(Type type);
}

public interface IContainerRegistry
{
    void RegisterSingleton<TFrom, TTo>() where TFrom : class where TTo : class, TFrom;

    void RegisterForNavigation<TView>(string name);

    void RegisterForNavigation<TView, TViewModel>(string name);
}

public class PrismContainer : IContainerProvider, IContainerRegistry
{
    private readonly ServiceCollection _services = new();
    private ServiceProvider? _provider;

    /// <summary>Navigation name to view type.</summary>
    internal Dictionary<string, Type> NavigationTargets { get; } = new();

    /// <summary>View type to the view model type given in RegisterForNavigation.</summary>
    internal Dictionary<Type, Type> ViewModelTypes { get; } = new();

    private ServiceProvider Provider => _provider ??= _services.BuildServiceProvider();

    public void RegisterInstance<T>(T instance) where T : class => _services.AddSingleton(instance);

    public void RegisterSingleton<TFrom, TTo>() where TFrom : class where TTo : class, TFrom =>
        _services.AddSingleton<TFrom, TTo>();

    public void RegisterForNavigation<TView>(string name) => NavigationTargets[name] = typeof(TView);

    public void RegisterForNavigation<TView, TViewModel>(string name)
    {
        RegisterForNavigation<TView>(name);
        ViewModelTypes[typeof(TView)] = typeof(TViewModel);
    }

    public T Resolve<T>() => (T)Resolve(typeof(T));

    public object Resolve(Type type) =>
        Provider.GetService(type) ?? ActivatorUtilities.CreateInstance(Provider, type);
}
