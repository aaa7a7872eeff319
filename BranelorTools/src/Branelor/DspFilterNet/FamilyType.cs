namespace Branelor.DspFilterNet
{
    /// <summary>
    /// The filter families the factory designs.
    /// </summary>
    public enum FamilyType
    {
        Bessel,
        Butterworth,
        ChebyshevTypeI,
        Notch
    }
}
