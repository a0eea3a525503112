/*
 * Code-behind that only loads the XAML of the menu, which App places into MenuRegion.
 */
using System.Windows.Controls;

namespace HWiNFO_Monitor.Views;

public partial class MenuControl : UserControl
{
    public MenuControl()
    {
        InitializeComponent();
    }
}
