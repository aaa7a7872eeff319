namespace AlnoTra.SysaLio.DigitalOut
{
    using System.ComponentModel.DataAnnotations;
    using System.Xml.Serialization;
    using NorneMex.Core.Instruments.Accessories;

    /// <summary>
    /// Enumerates the digital output
    /// </summary>
    public enum EnOutputMode
    {
        /// <summary>
        /// The Branelor Ifb extension hardware option
        /// </summary>
        Ifb,
        /// <summary>
        /// The hardware option IO-Box
        /// </summary>
        IoBox
    }
}
