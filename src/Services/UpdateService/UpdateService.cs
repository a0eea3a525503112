/*
 * Drives update checks through AutoUpdater.NET. The constructor sets the static title, appcast
 * address and user agent and subscribes to its check-result and application-exit events. Both
 * public checks start AutoUpdater on the UI dispatcher and differ only in _isSilentMode, which
 * OnCheckForUpdateEvent reads to decide whether to show UpdateDialog or an error box. The latest
 * result is kept for GetLatestUpdateInfo, and the exit event saves settings before shutting the
 * WPF application down.
 */
using AutoUpdaterDotNET;
using System;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace HWiNFO_Monitor.Services.UpdateService
{
    public class UpdateService : IUpdateService
    {
        private readonly ISettingService _settingService;
        private UpdateInfoEventArgs? _latestUpdateInfo;
        /// <summary>
        /// Drops repeated check requests while one is starting. It is reset in finally once the
        /// dispatcher call to AutoUpdater.Start returns.
        /// </summary>
        private bool _isChecking = false;
        /// <summary>
        /// Read by OnCheckForUpdateEvent when a result arrives, so it reflects whichever check was
        /// started last.
        /// </summary>
        private bool _isSilentMode = false;

        public UpdateService(ISettingService settingService)
        {
            _settingService = settingService;
            ConfigureAutoUpdater();
        }

        private void ConfigureAutoUpdater()
        {
            // These settings and handlers are static on AutoUpdater, so they apply process-wide
            // and each UpdateService instance adds another pair of subscriptions.
            AutoUpdater.AppTitle = "HWiNFO Monitor";
            AutoUpdater.AppCastURL = "https://updates.example/updates/update.xml";
            AutoUpdater.HttpUserAgent = "HWiNFO-Monitor-Updater";

            // 订阅事件
            AutoUpdater.CheckForUpdateEvent += OnCheckForUpdateEvent;
            // Because CheckForUpdateEvent is handled, AutoUpdater.NET passes its results to
            // OnCheckForUpdateEvent instead of showing its own dialogs.
            AutoUpdater.ApplicationExitEvent += OnApplicationExitEvent;
        }

        public async Task CheckForUpdatesAsync()
        {
            if (_isChecking) return;

            try
            {
                _isChecking = true;
                _isSilentMode = false; // 用户手动检查，显示对话框

                // 异步启动检查
                await Task.Run(() =>
                {
                    // AutoUpdater.Start runs on the WPF UI thread. The outer Task.Run keeps the
                    // caller's thread free while Dispatcher.Invoke waits.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        AutoUpdater.Start(AutoUpdater.AppCastURL);
                    });
                });
            }
            catch (Exception ex)
            {
                // Exceptions thrown while starting the check are shown here; errors from the check
                // itself arrive as args.Error in OnCheckForUpdateEvent.
                MessageBox.Show($"检查更新失败: {ex.Message}", "更新错误",
                              MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                _isChecking = false;
            }
        }

        /// <summary>
        /// Same flow as CheckForUpdatesAsync, except that a start failure goes only to debug output
        /// and the result shows no UI.
        /// </summary>
        public async Task CheckForUpdatesSilentlyAsync()
        {
            if (_isChecking) return;

            try
            {
                _isChecking = true;
                _isSilentMode = true; // 后台静默检查

                await Task.Run(() =>
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        AutoUpdater.Start(AutoUpdater.AppCastURL);
                    });
                });
            }
            catch (Exception ex)
            {
                // 静默模式下不显示错误对话框
                Debug.WriteLine($"静默检查更新失败: {ex.Message}");
            }
            finally
            {
                _isChecking = false;
            }
        }

        private void OnCheckForUpdateEvent(UpdateInfoEventArgs args)
        {
            // Stored before any branching, so GetLatestUpdateInfo also returns results that carry
            // an error.
            _latestUpdateInfo = args;

            if (args.Error == null)
            {
                // In interactive mode, both available and not-available results open UpdateDialog,
                // with args deciding what it shows; silent mode shows nothing for either.
                if (args.IsUpdateAvailable)
                {
                    // 如果不是静默模式，显示对话框
                    if (!_isSilentMode)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // ShowDialog blocks until the dialog closes; Dispatcher.Invoke runs it
                            // on the UI thread.
                            new Views.UpdateDialog(args).ShowDialog();
                        });
                    }
                }
                else
                {
                    // 没有可用更新
                    if (!_isSilentMode)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            new Views.UpdateDialog(args).ShowDialog();
                        });
                    }
                }
            }
            else
            {
                // 发生错误
                if (!_isSilentMode)
                {
                    // A WebException gets a fixed message about reaching the update server; any
                    // other error shows its own Message.
                    string errorMessage = args.Error is WebException
                        ? "无法连接到更新服务器。请检查网络连接后重试。"
                        : $"检查更新失败: {args.Error.Message}";

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        MessageBox.Show(errorMessage, "更新错误",
                                      MessageBoxButton.OK, MessageBoxImage.Error);
                    });
                }
            }
        }

        private void OnApplicationExitEvent()
        {
            // 保存设置并退出应用程序
            _settingService.SaveSettings();
            // Settings are written first, and then Shutdown runs on the UI thread through the
            // dispatcher.
            Application.Current.Dispatcher.Invoke(() => Application.Current.Shutdown());
        }

        public string GetCurrentVersion()
        {
            try
            {
                return Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "1.0.0.0";
            }
            catch
            {
                return "1.0.0.0";
            }
        }

        public UpdateInfoEventArgs? GetLatestUpdateInfo()
        {
            return _latestUpdateInfo;
        }

        public void ChangeUpdateServer(string url)
        {
            // Replaces the static AppCastURL, which both check methods pass to AutoUpdater.Start
            // from then on.
            AutoUpdater.AppCastURL = url;
        }
    }
}
