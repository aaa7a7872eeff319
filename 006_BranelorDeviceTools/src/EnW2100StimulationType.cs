namespace Branelor.DeviceTools
{
    /// <summary>
    /// What a stimulating headstage can do. None, the default, marks a slot without a stimulator;
    /// the ST_ names are the device library's names for the same types.
    /// </summary>
    public enum EnW2100StimulationType
    {
        None = 0,
        Neuro,
        Opto,
        Audio,
        Voltage,
        Current,
        CurrentStimulation,
        WithoutCurrentStim,
        Extended,
        LedOnly,
        NeuroOnly,
        AnimalCage,
        NoneConnected,
        ST_NONE = None,
        ST_VOLT = Voltage,
        ST_CURRENT = Current,
        ST_OPTO = Opto
    }
}
