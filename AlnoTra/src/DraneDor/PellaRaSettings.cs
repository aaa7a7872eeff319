/*
 * Declares the pulse-form choices and a top-level Voltage/Current stimulation-mode enum for this
 * namespace.
 */
namespace AlnoTra.DraneDor
{
    using System.Xml.Serialization;
    using JaldeVia;
    using NorneMex.Core.Instruments.Accessories;
    using AlnoTra.Common2100Stimulator;
    using System.Xaml;
    using NorneMex.Core;

    /// <summary>
    /// The pulse form enumeration
    /// </summary>
    public enum enPulseForm
    {
        BiphasicNegPos,
        BiphasicPosNeg,
        MonophasicNeg,
        MonophasicPos
    }



    /// <summary>
    /// Default numbering gives Voltage 0 and Current 1, the same values as
    /// M2100StimulatorSettings.enStgMode, so an integer cast maps each mode to its same-named
    /// member.
    /// </summary>
    public enum EnStgMode : int
    {
        Voltage,
        Current
    };
}
