namespace AlnoTra.SysaLio.RealtimeFeedback
{
    using NorneMex.Core.Instruments.Accessories;
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Xml.Serialization;

    /// <summary>
    /// Mode in which the rate threshold is defined
    /// </summary>
    public enum EnRateMode
    {
        /// <summary>
        /// Overall rate threshold
        /// </summary>
        OverallRate,

        /// <summary>
        /// Rate per channel threshold
        /// </summary>
        SingleRates
    }

    /// <summary>
    /// Combination of the two rate thresholds: And/Or
    /// </summary>
    public enum EnRateCombination
    {
        /// <summary>
        /// The to rate thresholds are compared via Boolean AND
        /// </summary>
        And = 0,
        /// <summary>
        /// The to rate thresholds are compared via Boolean OR
        /// </summary>
        Or = 1
    }

}
