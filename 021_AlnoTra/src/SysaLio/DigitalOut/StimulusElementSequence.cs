namespace AlnoTra.SysaLio.DigitalOut
{
    /// <summary>
    /// The parameters of the elements of a digital out stimulus that the generator's grid shows,
    /// one column each.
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
