namespace Branelor.DeviceTools
{
    /// <summary>
    /// The electrode of an ME2100 headstage that its reference electrode switch connects, or the
    /// reference input.
    /// </summary>
    public enum EnMe2100ReferenceElectrodeSwitchPosition
    {
        Off,
        Electrode8,
        Electrode16,
        Electrode24,
        Electrode32,
        Reference
    }
}
