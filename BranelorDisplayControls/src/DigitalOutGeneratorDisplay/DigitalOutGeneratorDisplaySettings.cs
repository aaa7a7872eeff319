namespace BranelorDisplayControls.DigitalOutGeneratorDisplay
{
    /// <summary>
    /// The settings of the digital out generator's preview, kept with the digital out settings.
    /// </summary>
    public class DigitalOutGeneratorDisplaySettings
    {
    }
}
