using Branelor.DeviceTools;

namespace GalteLio.IPC
{
    /// <summary>
    /// What one running program instance tells the others through the shared memory: the data
    /// acquisition device it holds and the state of its acquisition.
    /// </summary>
    public class SharedMemoryInfo
    {
        public SharedMemoryInfo()
        {
            DeviceInfoPartial = new DeviceID();
        }

        /// <summary>
        /// Vendor, product, serial number and virtual device of the device; the other parts of
        /// the DeviceID are not shared.
        /// </summary>
        public DeviceID DeviceInfoPartial { get; set; }

        /// <summary>
        /// False while the instance uses the device, so other instances may not.
        /// </summary>
        public bool Enabled { get; set; }

        public bool IsDataAcquisitionStarted { get; set; }

        public decimal SampleRate { get; set; }
    }
}
