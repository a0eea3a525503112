/*
 * Starts the application as a single instance guarded by a named mutex. It registers services and
 * navigation pages in the Prism container, and builds the main window by hand instead of through a
 * Prism shell. OnStartup claims the mutex first, and a second instance tries to bring a main
 * window forward and then shuts down. OnInitialized shows a splash window while a background task
 * starts the USB link and initializes the HWiNFO service; either way the main window and its
 * regions are then set up on the UI thread. OnExit releases the mutex, stops the service and
 * cancels the shared token.
 */
using Prism.DryIoc;
using Prism.Ioc;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Prism.Navigation.Regions;
using HWiNFO_Monitor.Services;
using HWiNFO_Monitor.Services.CommProtocol;
using HWiNFO_Monitor.Services.DeviceINFO;
using HWiNFO_Monitor.Services.HWiNFO;
using HWiNFO_Monitor.Services.OTA;
using HWiNFO_Monitor.Services.UpdateService;
using HWiNFO_Monitor.Services.USB;
using HWiNFO_Monitor.Views;
using System.Linq;

namespace HWiNFO_Monitor;

public partial class App
{
    /// <summary>
    /// Its token is handed to StartDataRefreshAsync and cancelled in OnExit, after the service has
    /// been stopped.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();

    // 启动的Main窗体
    protected override Window? CreateShell()
    {
        // 不使用Prism的Shell机制，直接返回null
        // 我们将在OnInitialized中手动设置窗口
        return null;
    }

    /// <summary>
    /// Every service is a singleton, so the startup task, the main window and the pages all share
    /// one instance of each.
    /// </summary>
    protected override void RegisterTypes(IContainerRegistry containerRegistry)
    {
        containerRegistry.RegisterSingleton<IHWiNfoService, HWiNfoService>();
        containerRegistry.RegisterSingleton<ISensorDataService, SensorDataService>();
        containerRegistry.RegisterSingleton<ISettingService, SettingService>();
        containerRegistry.RegisterSingleton<IUpdateService, UpdateService>();
        containerRegistry.RegisterSingleton<IUsbService, CdcSerialService>();
        containerRegistry.RegisterSingleton<ICommProtocolService, CommProtocolService>();
        containerRegistry.RegisterSingleton<IDeviceInfoService, DeviceInfoService>();
        containerRegistry.RegisterSingleton<IOtaService, OtaService>();

        // The three data pages bind to ISensorDataService itself.
        containerRegistry.RegisterForNavigation<MainMonitorPage, ISensorDataService>("MonitorView");
        containerRegistry.RegisterForNavigation<PCInfoPage, ISensorDataService>("PCInfoView");
        containerRegistry.RegisterForNavigation<DeviceInfoPage, ISensorDataService>("DeviceInfoView");
        // These two pages are registered without a view model type here.
        containerRegistry.RegisterForNavigation<PeripheralDevicePage>("PeripheralDeviceView");
        containerRegistry.RegisterForNavigation<SettingPage>("SettingView");
    }

    /// <summary>
    /// Created and shown in OnInitialized, then closed on the UI thread by whichever startup path
    /// finishes.
    /// </summary>
    private Window? _splashWindow;
    /// <summary>
    /// Assigned inside the background startup task, so it is still null if exit comes before that
    /// task resolves it; OnExit checks for that.
    /// </summary>
    private IHWiNfoService? _hwiNfoService;
    
    // 单实例互斥体名称
    private const string AppMutexName = "HWiNFO_Monitor_SingleInstance_Mutex";
    
    // 全局互斥体
    private static Mutex? _appMutex;
    /// <summary>
    /// Filled by the out argument of the Mutex constructor: true only when this process created the
    /// named mutex. OnInitialized and OnExit read it again.
    /// </summary>
    private static bool _isFirstInstance = false;

    protected override void OnStartup(StartupEventArgs e)
    {
        // 检查是否已有实例运行
        CheckSingleInstance();
        
        // A second instance never calls base.OnStartup, so it does not go on into Prism's startup.
        if (!_isFirstInstance)
        {
            // 已有实例运行，激活现有窗口并退出
            ActivateExistingInstance();
            Shutdown();
            return;
        }
        
        base.OnStartup(e);
    }
    
    private void CheckSingleInstance()
    {
        // With initiallyOwned set to true, this thread owns the mutex only when it was newly
        // created; an existing mutex is opened without ownership.
        try
        {
            // 尝试创建或获取互斥体
            _appMutex = new Mutex(true, AppMutexName, out _isFirstInstance);
            
            if (!_isFirstInstance)
            {
                // 互斥体已存在，说明有实例在运行
                Debug.WriteLine("检测到应用程序已经在运行中");
            }
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"检查单实例时发生错误: {ex.Message}");
            _isFirstInstance = true; // 出错时假设是第一个实例，避免阻止启动
        }
    }
    
    /// <summary>
    /// Looks for a MainWindow among this application's open windows. If none is found, or the
    /// lookup throws, a message box only says the program is already running.
    /// </summary>
    private void ActivateExistingInstance()
    {
        try
        {
            // 尝试查找已存在的MainWindow并激活
            var mainWindow = Application.Current.Windows
                .OfType<MainWindow>()
                .FirstOrDefault();
            
            if (mainWindow != null)
            {
                // 如果窗口最小化到托盘，恢复显示
                if (mainWindow.WindowState == WindowState.Minimized)
                {
                    mainWindow.WindowState = WindowState.Normal;
                }
                
                // 激活窗口到前台
                mainWindow.Activate();
                // Switching Topmost on and straight off again raises the window above the others
                // without leaving it always on top.
                mainWindow.Topmost = true;
                mainWindow.Topmost = false;
                mainWindow.Focus();
            }
            else
            {
                // 找不到窗口，显示消息
                System.Windows.MessageBox.Show(
                    "应用程序已经在运行中", 
                    "提示", 
                    MessageBoxButton.OK, 
                    MessageBoxImage.Information);
            }
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"激活窗口时发生错误: {ex.Message}");
            System.Windows.MessageBox.Show(
                "应用程序已经在运行中", 
                "提示", 
                MessageBoxButton.OK, 
                MessageBoxImage.Information);
        }
    }

    protected override void OnInitialized()
    {
        // 如果不是第一个实例，不执行后续初始化
        if (!_isFirstInstance)
            return;
            
        // 先显示启动窗口
        _splashWindow = new SplashWindow();
        _splashWindow.Show();
        
        // Startup work runs on a thread-pool thread so the splash window keeps painting; every
        // window operation inside is marshalled back with Dispatcher.Invoke.
        _ = Task.Run(async () =>
        {
            _hwiNfoService = Container.Resolve<IHWiNfoService>();

            // The link to the display starts once, whether or not the SDK initializes; the
            // protocol service subscribes to the transport before it connects.
            Container.Resolve<ICommProtocolService>();
            // The returned task is discarded, so the USB link connects alongside HWiNFO
            // initialization and a failure there does not fault this task.
            _ = Container.Resolve<IUsbService>().InitializeAsync();

            // On failure the main window still opens, then a warning explains that hardware
            // monitoring is unavailable; the return skips starting the data refresh.
            if (!await _hwiNfoService.InitializeAsync())
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    var mainWindow = Container.Resolve<MainWindow>();
                    Application.Current.MainWindow = mainWindow;
                    
                    var regionManager = Container.Resolve<IRegionManager>();
                    // The region manager is attached before InitializeRegions, so the regions
                    // declared in MainWindow.xaml belong to this manager.
                    RegionManager.SetRegionManager(mainWindow, regionManager);
                    InitializeRegions(mainWindow);
                    
                    _splashWindow.Close();
                    mainWindow.Show();
                    
                    // Called after Show, so regions whose host controls were only just created in
                    // the visual tree are processed.
                    RegionManager.UpdateRegions();
                    
                    System.Windows.MessageBox.Show(
                        "HWiNFO 初始化失败\n\n可能原因：\nHWiNFO 驱动未安装或未运行（需在管理员权限下运行程序）", 
                        "硬件监控不可用", 
                        MessageBoxButton.OK, 
                        MessageBoxImage.Warning);
                });
                return;
            }

            // Not awaited: the refresh runs in the background with the shared token while startup
            // continues.
            _hwiNfoService.StartDataRefreshAsync(_cts.Token);
            
            // The splash stays up until the service completes its first data update, so the pages
            // open with readings already in place.
            await _hwiNfoService.FirstDataUpdateTask;

            Application.Current.Dispatcher.Invoke(() =>
            {
                var mainWindow = Container.Resolve<MainWindow>();
                Application.Current.MainWindow = mainWindow;
                
                var regionManager = Container.Resolve<IRegionManager>();
                RegionManager.SetRegionManager(mainWindow, regionManager);
                InitializeRegions(mainWindow);
                
                _splashWindow.Close();
                mainWindow.Show();
                
                RegionManager.UpdateRegions();
            });
        }).ContinueWith(t => Application.Current.Dispatcher.Invoke(() =>
        {
            // A start that throws says why and exits, instead of leaving the splash open.
            System.Windows.MessageBox.Show(
                $"启动失败: {t.Exception!.GetBaseException().Message}",
                "错误",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            // Shutdown leads into OnExit, which releases the mutex and stops the service.
            Shutdown();
        }), TaskContinuationOptions.OnlyOnFaulted);
    }
    
    /// <summary>
    /// Region names must match RegionName in MainWindow.xaml. An exception is logged and leaves the
    /// regions empty.
    /// </summary>
    private void InitializeRegions(MainWindow shell)
    {
        try
        {
            var regionManager = RegionManager.GetRegionManager(shell);
            // Both callers have already attached a manager; this fallback attaches the container's
            // manager if none is found.
            if (regionManager is null)
            {
                regionManager = Container.Resolve<IRegionManager>();
                RegionManager.SetRegionManager(shell, regionManager);
            }

            // MenuControl is placed into MenuRegion when that region is created, and the content
            // region starts on the page registered as MonitorView in RegisterTypes.
            regionManager.RegisterViewWithRegion("MenuRegion", typeof(MenuControl));
            regionManager.RequestNavigate("ContentRegion", "MonitorView");
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"初始化区域时发生错误: {ex}");
        }
    }

    /// <summary>
    /// async void, so the service can be awaited while stopping; base.OnExit runs in finally after
    /// those awaits, or at once if one of them throws.
    /// </summary>
    protected override async void OnExit(ExitEventArgs e)
    {
        try
        {
            // 释放互斥体
            if (_isFirstInstance && _appMutex != null)
            {
                // Released before the first await, so it runs on the UI thread that took ownership
                // in OnStartup; ReleaseMutex called from any other thread throws.
                _appMutex.ReleaseMutex();
                _appMutex.Close();
                _appMutex = null;
            }
            
            if (_hwiNfoService != null)
            {
                await _hwiNfoService.StopAsyncTask();
            }
            await _cts.CancelAsync();
        }
        finally
        {
            base.OnExit(e);
        }
    }
}
