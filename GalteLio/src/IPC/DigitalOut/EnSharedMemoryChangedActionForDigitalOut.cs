/*
 * Lists the shared-memory change kinds used for digital-out handling.
 */
namespace GalteLio.IPC.DigitalOut
{
    public enum EnSharedMemoryChangedActionForDigitalOut
    {
        DigitalOutSelectionChanged,

        DeviceRemove,
    }
}
