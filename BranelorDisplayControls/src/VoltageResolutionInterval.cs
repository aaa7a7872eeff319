namespace BranelorDisplayControls
{
    /// <summary>
    /// The voltage a display shows above and below zero.
    /// </summary>
    public class VoltageResolutionInterval
    {
        public double ActualValueInMicroVolt { get; set; }
    }
}
