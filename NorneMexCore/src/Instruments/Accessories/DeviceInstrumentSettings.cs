namespace NorneMex.Core.Instruments.Accessories
{
    /// <summary>
    /// Base of the settings of the instruments that drive a device.
    /// </summary>
    public class DeviceInstrumentSettings : InstrumentSettings
    {
    }
}
