/*
 * Sensor kinds grouped by hardware: CPU, GPU, motherboard, memory, disk and network. Each name
 * carries a shared prefix such as DEVICE_TYPE_GPU_.
 */
namespace HWiNFO_Monitor.Services
{
    public enum EDEVICE_TYPE
    {
        // 未知
        DEVICE_TYPE_UNKNOWN = 0,

        // CPU - 保持名字前缀一致，便于检索
        DEVICE_TYPE_CPU_POWER,
        /// <summary>
        /// Only UNKNOWN has an explicit value, and each later member counts up by one. That makes
        /// this member 2 and DEVICE_TYPE_NET_CUR_UP 24, so inserting a member renumbers everything
        /// after it.
        /// </summary>
        DEVICE_TYPE_CPU_TOTAL_USAGE,
        DEVICE_TYPE_CPU_TEMP,
        DEVICE_TYPE_CPU_FAN,
        DEVICE_TYPE_CPU_AIOPUMP,

        // GPU
        DEVICE_TYPE_GPU_POWER,
        DEVICE_TYPE_GPU_VOLTAGE,
        DEVICE_TYPE_GPU_CORE_USAGE,
        DEVICE_TYPE_GPU_MEM_USAGE,
        DEVICE_TYPE_GPU_D3D_USAGE,
        DEVICE_TYPE_GPU_TEMP,
        DEVICE_TYPE_GPU_FAN,
        DEVICE_TYPE_GPU_CORE_CLK,
        DEVICE_TYPE_GPU_MEM_CLK,

        // 主板
        DEVICE_TYPE_MOBO_TEMP,

        // 内存
        DEVICE_TYPE_MEM_USAGE,

        // 磁盘
        DEVICE_TYPE_DISK_TOTAL_ACTIVE,
        DEVICE_TYPE_DISK_CUR_READ,
        DEVICE_TYPE_DISK_CUR_WRITE,
        DEVICE_TYPE_DISK_TEMP,

        // 网络
        DEVICE_TYPE_NET_TOTAL_DL,
        DEVICE_TYPE_NET_TOTAL_UP,
        DEVICE_TYPE_NET_CUR_DL,
        DEVICE_TYPE_NET_CUR_UP
    }
}
