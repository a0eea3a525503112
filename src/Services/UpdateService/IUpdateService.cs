/*
 * Checks for updates, visibly or silently, and reports the current version and AutoUpdater.NET's
 * latest update info.
 */
using AutoUpdaterDotNET;
using System.Threading.Tasks;

namespace HWiNFO_Monitor.Services.UpdateService
{
    public interface IUpdateService
    {
        Task CheckForUpdatesAsync();
        Task CheckForUpdatesSilentlyAsync();
        string GetCurrentVersion();
        UpdateInfoEventArgs GetLatestUpdateInfo();
    }
}
