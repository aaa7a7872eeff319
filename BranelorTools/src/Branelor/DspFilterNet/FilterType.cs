namespace Branelor.DspFilterNet
{
    /// <summary>
    /// Which band a filter passes.
    /// </summary>
    public enum FilterType
    {
        None,
        Low_Pass,
        High_Pass,
        Band_Pass
    }
}
