using UnityEngine;

namespace Core.Utils
{
    public static class SlowDeviceCheck
    {
        private const int SLOW_DEVICE_MEMORY_MB = 2048;

        /// <summary>
        /// A device with less than 2 GB of memory counts as slow.
        /// </summary>
        public static bool IsSlowDevice()
        {
            return SystemInfo.systemMemorySize < SLOW_DEVICE_MEMORY_MB;
        }
    }
}
