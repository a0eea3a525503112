using System.Windows.Controls;

namespace HWiNFO_Monitor.Views;

public partial class SettingPage : UserControl
{
    /// <summary>
    /// Only loads the XAML; the view is an empty Grid.
    /// </summary>
    public SettingPage()
    {
        InitializeComponent();
    }
}
