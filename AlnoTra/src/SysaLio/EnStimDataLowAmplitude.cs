namespace AlnoTra.SysaLio
{
    /// <summary>
    /// Values of the stimulator sideband of a W2100 headstage that tell that the stimulation
    /// current of its channel 1 or 2 stayed below the requested amplitude.
    /// </summary>
    public enum EnStimDataLowAmplitude
    {
        Channel1 = 0x40,
        Channel2 = 0x80
    }
}
