/*
 * Exposes application settings and an update check to the settings page. AutoStart and CloseAction
 * read through to the setting service and save on every write. The current version is read once in
 * the constructor. The update command runs the service's check, and IsCheckingUpdate blocks a
 * second check while one is running.
 */
using HWiNFO_Monitor.Models.Enums;
using HWiNFO_Monitor.Services;
using HWiNFO_Monitor.Services.UpdateService;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace HWiNFO_Monitor.ViewModels
{
    public class SettingPageViewModel : BindableBase
    {
        private readonly ISettingService _settingService;
        private readonly IUpdateService _updateService;
        private string _currentVersion;
        private bool _isCheckingUpdate;
        public string CurrentVersion
        {
            get => _currentVersion;
            set => SetProperty(ref _currentVersion, value);
        }
        public bool IsCheckingUpdate
        {
            get => _isCheckingUpdate;
            set => SetProperty(ref _isCheckingUpdate, value);
        }
        public ICommand CheckUpdateCommand { get; }
        public SettingPageViewModel(ISettingService settingService, IUpdateService updateService)
        {
            _settingService = settingService;
            _updateService = updateService;
            
            CheckUpdateCommand = new DelegateCommand(async () => await CheckForUpdatesAsync());
            CurrentVersion = _updateService.GetCurrentVersion();
        }
        private async Task CheckForUpdatesAsync()
        {
            // A second click while a check is still awaited returns here at once.
            if (IsCheckingUpdate) return;

            try
            {
                IsCheckingUpdate = true;
                await _updateService.CheckForUpdatesAsync();
            }
            finally
            {
                // Runs even if the check throws, so the flag never stays stuck at true.
                IsCheckingUpdate = false;
            }
        }
        public bool AutoStart
        {
            get => _settingService.AutoStart;
            set
            {
                // There is no equality check, so writing the same value still saves the settings.
                _settingService.AutoStart = value;
                _settingService.SaveSettings();
                // With no argument, the caller's name "AutoStart" is raised, telling bindings to
                // re-read the value from the service.
                RaisePropertyChanged();
            }
        }
        public CloseAction CloseAction
        {
            get => _settingService.CloseAction;
            set
            {
                _settingService.CloseAction = value;
                _settingService.SaveSettings();
                // Same write-then-save-then-notify order as AutoStart, raising "CloseAction".
                RaisePropertyChanged();
            }
        }
    }
}
