/*
 * Code-behind for the splash window that App shows during startup; it only loads its XAML.
 */
using System.Windows;

namespace HWiNFO_Monitor.Views;

public partial class SplashWindow : Window
{
    public SplashWindow()
    {
        InitializeComponent();
    }
}
