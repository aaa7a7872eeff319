namespace BranelorDisplayControls.DigitalInDisplay
{
    /// <summary>
    /// The settings of the digital input display: whether it shows each bit or the whole word.
    /// </summary>
    public class DigitalInDisplaySettings
    {
        public bool ShowBits { get; set; } = true;
    }
}
