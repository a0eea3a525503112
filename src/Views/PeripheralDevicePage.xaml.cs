using System.Windows.Controls;

namespace HWiNFO_Monitor.Views;

public partial class PeripheralDevicePage : UserControl
{
    /// <summary>
    /// Only loads the XAML; its bindings read the DataContext set by navigation.
    /// </summary>
    public PeripheralDevicePage()
    {
        InitializeComponent();
    }
}
