namespace HWiNFO_Monitor.Services.OTA
{
    /// <summary>
    /// Header fields of a loaded OTA file. PackageCount and PackageBodies are set only after the
    /// header CRC, body hash, password frame and body size all pass. Each body is exactly 499
    /// bytes, and the last one is padded with 0xFF.
    /// </summary>
    public class OtaPackageInfo
    {
        /// <summary>
        /// 文件路径
        /// </summary>
        public string FilePath { get; set; } = string.Empty;
        
        /// <summary>
        /// 文件大小（包含包头）
        /// </summary>
        public long FileSize { get; set; }
        
        /// <summary>
        /// 设备名称
        /// </summary>
        public string DeviceName { get; set; } = string.Empty;
        
        /// <summary>
        /// 构建日期
        /// </summary>
        public string BuildDate { get; set; } = string.Empty;
        
        /// <summary>
        /// 软件版本
        /// </summary>
        public uint Version { get; set; }
        
        /// <summary>
        /// 原始固件大小
        /// </summary>
        public uint OriginalFileSize { get; set; }

        /// <summary>
        /// 原始固件SHA256哈希
        /// </summary>
        public byte[] OriginalHash { get; set; } = System.Array.Empty<byte>();

        /// <summary>
        /// 密码帧
        /// </summary>
        public uint PasswordFrame { get; set; }

        /// <summary>
        /// 包总数
        /// </summary>
        public ushort PackageCount { get; set; }
        
        /// <summary>
        /// 预加载的包体数据列表，每个包体499字节
        /// </summary>
        public System.Collections.Generic.List<byte[]> PackageBodies { get; set; } = new();
    }
}
