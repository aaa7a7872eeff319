namespace LorreNia.SolmeLix
{
    using Branelor.Tools;
    using BranelorDisplayControls.LongtermDisplayDisplay;
    using NorneMex.Core.Instruments.Accessories;
    using NorneMex.Utilities;
    using YAXLib;

    /// <summary>
    /// Instrument settings for the Longterm Display.
    /// </summary>
    public class LongtermDisplaySettings : InstrumentSettings
    {
        #region Fields

        /// <summary>
        /// Longterm display setting.
        /// </summary>
        private LongtermDisplayDisplaySettings longtermDisplayDisplaySettings;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LongtermDisplaySettings"/> class.
        /// </summary>
        public LongtermDisplaySettings()
        {
            // Created up front so serialization and callers never meet a null nested settings
            // object.
            this.LongtermDisplayDisplaySettings = new LongtermDisplayDisplaySettings();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the longterm display settings.
        /// </summary>
        public LongtermDisplayDisplaySettings LongtermDisplayDisplaySettings
        {
            get
            {
                return this.longtermDisplayDisplaySettings;
            }

            set
            {
                this.longtermDisplayDisplaySettings = value;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Serializes these settings into a string.
        /// </summary>
        /// <returns>
        /// String containing XML data describing these settings.
        /// </returns>
        public override string GetXmlString()
        {
            // Serializes the whole object graph, including the nested display settings, with
            // YAXLib.
            var serializer = new YAXSerializer(typeof(LongtermDisplaySettings));
            var result = serializer.Serialize(this);
            return result;
        }

        /// <summary>
        /// Parse an XML string into settings. 
        /// </summary>
        /// <param name="xmlSettingsNodeString">
        /// The XML settings node string.
        /// </param>
        /// <param name="settings">
        /// The resulting settings.
        /// </param>
        /// <returns>
        /// A result tuple watching the conversion.
        /// </returns>
        public ResultTuple FromXmlString(string xmlSettingsNodeString, out LongtermDisplaySettings settings)
        {
            // Delegates to the shared helper; the returned tuple reports success or failure and
            // the out value carries the parsed settings.
            return YaxSerialization.FromXmlString(
                xmlSettingsNodeString,
                out settings);
        }

        #endregion
    }
}
