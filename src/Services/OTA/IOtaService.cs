using HWiNFO_Monitor.Services.CommProtocol;
using System;
using System.Threading.Tasks;

namespace HWiNFO_Monitor.Services.OTA
{
    /// <summary>
    /// Firmware upgrade flow: load a binary file first, then start the upgrade, which may be
    /// cancelled.
    /// </summary>
    public interface IOtaService
    {
        /// <summary>
        /// 加载二进制文件
        /// </summary>
        Task<bool> LoadBinFileAsync(string filePath);

        /// <summary>
        /// 开始OTA升级流程
        /// </summary>
        Task<bool> StartOtaUpgradeAsync();

        /// <summary>
        /// 取消升级
        /// </summary>
        void CancelUpgrade();

        /// <summary>
        /// 升级进度事件
        /// </summary>
        event EventHandler<OtaProgressEventArgs> ProgressChanged;

        /// <summary>
        /// 升级状态变化事件
        /// </summary>
        event EventHandler<OtaStatusEventArgs> StatusChanged;

        /// <summary>
        /// 当前包信息
        /// </summary>
        OtaPackageInfo PackageInfo { get; }
    }
}
