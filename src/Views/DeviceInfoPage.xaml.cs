/*
 * Code-behind that only loads the XAML of the device information page.
 */
using System.Windows.Controls;

namespace HWiNFO_Monitor.Views;

public partial class DeviceInfoPage : UserControl
{
    public DeviceInfoPage()
    {
        InitializeComponent();
    }
}
