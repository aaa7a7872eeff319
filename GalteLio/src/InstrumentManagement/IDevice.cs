using Branelor.DeviceTools;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// interface for all devices
    /// </summary>
    public interface IDevice
    {
        /// <summary>
        /// gets the device ID for the device
        /// </summary>
        DeviceID GetDeviceID();

        /// <summary>
        /// checks, if the device is connected
        /// </summary>
        bool IsConnected();

        /// <summary>
        /// handles the device remove event
        /// </summary>
        void HandleRemove();
    }
}
