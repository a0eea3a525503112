using HWiNFO_Monitor.Models.Enums;

namespace HWiNFO_Monitor.Services
{
    /// <summary>
    /// Startup and close behaviour; changes to the properties are persisted only when SaveSettings
    /// is called.
    /// </summary>
    public interface ISettingService
    {
        /// <summary>
        /// 开机自启动
        /// </summary>
        bool AutoStart { get; set; }

        /// <summary>
        /// 关闭时的操作
        /// </summary>
        CloseAction CloseAction { get; set; }

        /// <summary>
        /// 保存设置
        /// </summary>
        void SaveSettings();
    }
}
