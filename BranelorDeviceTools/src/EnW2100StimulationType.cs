namespace Branelor.DeviceTools
{
    /// <summary>
    /// What a stimulating headstage can do. None, the default, marks a slot without a stimulator;
    /// the ST_ names are the device library's names for the same types. A voltage or current
    /// stimulation headstage is an electrical (Neuro) stimulator, an LED one an Opto stimulator.
    /// </summary>
    public enum EnW2100StimulationType
    {
        None = 0,
        Neuro,
        Opto,
        Audio,
        CurrentStimulation,
        WithoutCurrentStim,
        Extended,
        AnimalCage,
        NoneConnected,
        Voltage = Neuro,
        Current = Neuro,
        NeuroOnly = Neuro,
        LedOnly = Opto,
        ST_NONE = None,
        ST_VOLT = Voltage,
        ST_CURRENT = Current,
        ST_OPTO = Opto
    }
}
