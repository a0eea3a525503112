/*
 * Code-behind for the borderless main window. Once loaded, it hands itself to its view model and
 * lets a drag area move the window through the Win32 caption-drag message. The close button either
 * hides the window to the tray or closes it, depending on the CloseAction setting, and closing
 * ends the whole application.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using HWiNFO_Monitor.ViewModels;
using HWiNFO_Monitor.Models.Enums;

namespace HWiNFO_Monitor.Views;

public partial class MainWindow
{
    internal static class NativeMethods
    {
        /// <summary>
        /// Sending WM_NCLBUTTONDOWN with HT_CAPTION makes Windows treat the press as one on the
        /// title bar and start its own move loop.
        /// </summary>
        public const int WM_NCLBUTTONDOWN = 0xA1;
        public const int HT_CAPTION = 0x2;

        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();
    }

    /// <summary>
    /// A plain cast, so a DataContext of any other type throws InvalidCastException.
    /// </summary>
    public MainWindowViewModel ViewModel => (MainWindowViewModel)DataContext;

    public MainWindow()
    {
        InitializeComponent();
        Loaded += OnLoaded;
    }
    
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // 在 Loaded 事件触发时，设置窗口引用到ViewModel
        // 这保证了所有系统参数（包括 ActualWidth、ActualHeight）都已确定
        ViewModel.InitializeWindow(this);
    }
    
    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);
        
        // 关闭窗口时退出整个Application
        Application.Current.Shutdown();
    }

    private void DragArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Left)
        {
            // Mouse capture is released first so that the system move loop receives the mouse
            // input.
            NativeMethods.ReleaseCapture();
            NativeMethods.SendMessage(new System.Windows.Interop.WindowInteropHelper(this).Handle, 
                NativeMethods.WM_NCLBUTTONDOWN, 
                NativeMethods.HT_CAPTION, 
                0);
        }
    }

    private void MinimizeButton_Click(object sender, RoutedEventArgs e)
    {
        WindowState = WindowState.Minimized;
    }

    /// <summary>
    /// Hiding leaves the window open, so OnClosed and the application shutdown are not reached.
    /// </summary>
    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        // 根据用户设置决定关闭时的行为
        if (ViewModel._settingService.CloseAction == CloseAction.MinimizeToTray)
        {
            // 最小化到托盘
            ViewModel.IsMinimizedToTray = true;
            Hide(); // 隐藏而不是关闭
        }
        else
        {
            // 直接关闭应用
            Close();
        }
    }
}
