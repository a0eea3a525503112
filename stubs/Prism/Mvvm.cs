// Stand-in for the Prism library (not the real package): bindable base class and the
// AutoWireViewModel attached property.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Prism.Ioc;

namespace Prism.Mvvm;

public abstract class BindableBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
        storage = value;
        RaisePropertyChanged(propertyName);
        return true;
    }

    protected void RaisePropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

public static class ViewModelLocator
{
    internal static PrismContainer? Container { get; set; }

    public static readonly DependencyProperty AutoWireViewModelProperty =
        DependencyProperty.RegisterAttached("AutoWireViewModel", typeof(bool), typeof(ViewModelLocator),
            new PropertyMetadata(false, (d, e) =>
            {
                if (e.NewValue is true && d is FrameworkElement view) WireViewModel(view);
            }));

    public static bool GetAutoWireViewModel(DependencyObject obj) => (bool)obj.GetValue(AutoWireViewModelProperty);

    public static void SetAutoWireViewModel(DependencyObject obj, bool value) => obj.SetValue(AutoWireViewModelProperty, value);

    /// <summary>
    /// Sets DataContext to the view model mapped in RegisterForNavigation, else to
    /// ViewModels.XViewModel for Views.X in the view's assembly. A view with no such type keeps its
    /// DataContext.
    /// </summary>
    internal static void WireViewModel(FrameworkElement view)
    {
        if (Container == null) return;
        var viewType = view.GetType();
        if (!Container.ViewModelTypes.TryGetValue(viewType, out var viewModelType))
        {
            var name = viewType.FullName!.Replace(".Views.", ".ViewModels.") + "ViewModel";
            viewModelType = viewType.Assembly.GetType(name);
        }
        if (viewModelType != null)
            view.DataContext = Container.Resolve(viewModelType);
    }
}
