namespace BranelorDisplayControls.SweepsDisplay
{
    /// <summary>
    /// The settings of a sweeps display: how many sweeps it overlays.
    /// </summary>
    public class SweepsDisplaySettings
    {
        public const int DefaultOverlayNumber = 10;

        public SweepsDisplaySettings()
        {
            OverlayNumber = DefaultOverlayNumber;
        }

        public int OverlayNumber { get; set; }

        /// <summary>
        /// Gives settings that were read without a value their default.
        /// </summary>
        public void SetDefaultValuesIfNull()
        {
            if (OverlayNumber <= 0)
            {
                OverlayNumber = DefaultOverlayNumber;
            }
        }
    }
}
