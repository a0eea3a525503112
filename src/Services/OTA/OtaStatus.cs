namespace HWiNFO_Monitor.Services.OTA
{
    /// <summary>
    /// States of a firmware upgrade; Waring is used as it stands.
    /// </summary>
    public enum OtaStatus
    {
        Idle,               // 空闲状态
        Ready,              // 准备就绪
        Upgrading,          // 升级中
        Completed,          // 升级完成
        Error,              // 错误状态
        Waring
    }
}
