using System.Windows.Controls;

namespace HWiNFO_Monitor.Views;

public partial class PCInfoPage : UserControl
{
    /// <summary>
    /// Only loads the XAML; its bindings read the DataContext set by navigation.
    /// </summary>
    public PCInfoPage()
    {
        InitializeComponent();
    }
}
