/*
 * Code-behind that only loads the XAML of the main monitor page.
 */
using System.Windows.Controls;

namespace HWiNFO_Monitor.Views;

public partial class MainMonitorPage : UserControl
{
    public MainMonitorPage()
    {
        InitializeComponent();
    }
}
