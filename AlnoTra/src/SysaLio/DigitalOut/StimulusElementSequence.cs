namespace AlnoTra.SysaLio.DigitalOut
{
    /// <summary>
    /// The parameters of a digital out stimulus's pulse lines that head the generator's grid
    /// columns: the level of a pulse (Amplitude), the widths of the line's three pulses
    /// (PhaseWidth1, PhaseWidth2, PhaseDistance) and how often the line repeats (Frequency).
    /// </summary>
    public enum StimulusElementSequence
    {
        Amplitude,
        PhaseWidth1,
        PhaseWidth2,
        PhaseDistance,
        Frequency
    }
}
