using System.Xml.Serialization;
using System.Xml;
using YAXLib;

using Branelor.Tools;
using Branelor.DspFilterNet;

namespace LorreNia.MineRix
{
    //================================================================================================================
    /// <summary>
    /// This class is used for all filter related functions.
    /// </summary>
    public class FilterParameter
    {
		//--------------------------------------
		// Constructor and Destructor Handling
		public FilterParameter()
        {
            // Defaults for a new instance: second-order Butterworth highpass at 200 with 0.5 dB
            // ripple, 10 bandwidth and 50 resonance frequency.
            this.FilterFamilyType        = FamilyType.Butterworth;
            this.FilterPassType          = FilterType.High_Pass;
            this.Order                   = 2;
            this.RippleDb                = 0.5m;
            this.Frequency               = 200m;
            this.Bandwidth               = 10m;
            this.ResonanceFrequency      = 50m;
        }
        //-----------------------------------------
        public FilterParameter(FilterParameter filterParameterTemplate)
        {
            // Copy constructor; every property is taken over from the template, so the two
            // instances start out equal but are set independently afterwards.
            this.SetAllParametersTo(filterParameterTemplate);
        }
		//--------------------------------------------
        /// <summary>
        /// Method to initialize the filter parameters to the same values as the template provides.
        /// </summary>
        public void SetAllParametersTo(FilterParameter filterParameterTemplate)
        {
            // The template must not be null, or the first access throws a NullReferenceException
            // before any field is changed.
            this.FilterFamilyType        = filterParameterTemplate.FilterFamilyType;       
            this.FilterPassType          = filterParameterTemplate.FilterPassType;       
            this.Order                   = filterParameterTemplate.Order;              
            this.RippleDb                = filterParameterTemplate.RippleDb;       
            this.Frequency               = filterParameterTemplate.Frequency;              
            this.Bandwidth               = filterParameterTemplate.Bandwidth;              
            this.ResonanceFrequency      = filterParameterTemplate.ResonanceFrequency;
        }
		//----------------------------------------
        /// <summary>
        ///     Retrieves an xml string that represents this object.
        /// </summary>
        /// <returns>Xml node string</returns>
        public string GetXmlString()
        {
            return string.Empty;
        }
		//--------------------------------------
        /// <summary>
        ///     Loads a node based xml string that represents this object.
        /// </summary>
        /// <param name="xmlSettingsNodeString">Xml node string</param>
        /// <returns></returns>
        public ResultTuple LoadFromXmlString(string xmlSettingsNodeString)
        {
            return ResultTuple.CreateOkTuple();
        }
        //=====================================================================
        #region Public Properties
        
        public Branelor.DspFilterNet.FamilyType FilterFamilyType { get; set; }

        public Branelor.DspFilterNet.FilterType FilterPassType { get; set; }

        public int Order { get; set; }

        public decimal Frequency { get; set; }

        /// <summary>
        /// If an older settings file has no Bandwidth element, loading gives only a warning instead
        /// of failing.
        /// </summary>
        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Warning)] // needed due to substantial name change!
        public decimal Bandwidth { get; set; }

        public decimal ResonanceFrequency { get; set; }
     
        public decimal RippleDb { get; set; }

        #endregion
        //=====================================================================
    }
}
