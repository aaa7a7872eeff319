namespace AlnoTra.Common2100Stimulator
{
    using NorneMex.Core.Instruments.Accessories;
    using System.Xml.Serialization;
    using System.Xaml;
    using NorneMex.Core;
    using JaldeVia;

    /// <summary>
    /// The prototype 2100 stimulator settings.
    /// </summary>
    public abstract class M2100StimulatorSettings : DeviceInstrumentSettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="M2100StimulatorSettings"/> class.
        /// </summary>
        protected M2100StimulatorSettings()
        {
        }

        /// <summary>
        /// enumerates the available stimulation modes.
        /// </summary>
        public enum enStgMode
        { 
            /// <summary>
            /// Voltage stimulation mode
            /// </summary>
            Voltage,
            /// <summary>
            /// Current stimulation mode
            /// </summary>
            Current
        };
    }
}
