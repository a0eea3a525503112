using HWiNFO_Monitor.Models.Hardware;
using HWiNFO_Monitor.Models.Sensors;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace HWiNFO_Monitor.Services.HWiNFO
{
    /// <summary>
    /// Reads hardware data; static info is gathered once, sensor data is refreshed repeatedly until
    /// stopped.
    /// </summary>
    public interface IHWiNfoService : IDisposable
    {
        /// <summary>
        /// 硬件静态信息
        /// </summary>
        StaticHardwareInfo StaticInfo { get; }

        /// <summary>
        /// 传感器动态数据
        /// </summary>
        DynamicSensorData SensorData { get; }

        /// <summary>
        /// 静态信息是否已初始化
        /// </summary>
        bool IsStaticInfoInitialized { get; }

        /// <summary>
        /// 如果静态信息已初始化，则通知订阅者
        /// </summary>
        void NotifyExistingStaticInfo();

        /// <summary>
        /// 监听静态信息更新事件
        /// </summary>
        event Action<StaticHardwareInfo>? StaticInfoUpdated;

        /// <summary>
        /// 监听传感器数据更新事件
        /// </summary>
        event Action<DynamicSensorData>? SensorDataUpdated;

        /// <summary>
        /// 初始化HWiNFO服务
        /// </summary>
        Task<bool> InitializeAsync();

        /// <summary>
        /// 停止数据刷新任务
        /// </summary>
        Task StopAsyncTask();

        /// <summary>
        /// 开始数据刷新任务
        /// </summary>
        Task StartDataRefreshAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Completes after the first sensor refresh, so consumers can wait for real values instead
        /// of empty ones.
        /// </summary>
        Task FirstDataUpdateTask { get; }
    }
}
