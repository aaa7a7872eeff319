using System.Collections.Generic;
using GalteLio.Parameter;
using BranelorDisplayControls.PsthDisplay;
using YAXLib;

namespace CommonInstruments.CommonPSTH
{
    /// <summary>
    /// Settings of the PSTH analyzer, consisting of the ROI assignment and the analyzer type
    /// </summary>
    public class PsthAnalyzerSettings
    {
        /// <summary>
        /// Per-array offset keyed by array name. If the node is missing on load it stays at the
        /// default and no error is raised.
        /// </summary>
        [YAXDictionary(
             EachPairName = "Array",
             KeyName = "Name",
             ValueName = "Offset",
             SerializeKeyAs = YAXNodeTypes.Attribute,
             SerializeValueAs = YAXNodeTypes.Element
         )]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = default)]
        public Dictionary<string, int> HeadstageOffsetDictionary { get; private set; }

        /// <summary>
        /// Number of ROI which can be assigned.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = 1)]
        public int NumberOfRois { get; private set; }

        /// <summary>
        /// Defines per signal array the channel and the ROI number it is assigned to. 
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = default)]
        [YAXSerializeAs("RoisPerArray")]
        [YAXDictionary(
            EachPairName = "Array",
            KeyName = "Name",
            // Channel ID as key, to for the serialization order of the ROIs 
            // (the ROI number for a channel will then be determined by the 
            // vector index of the assigned channel ID)
            ValueName = "RoisPerChannel", 
            SerializeKeyAs = YAXNodeTypes.Attribute, 
            SerializeValueAs = YAXNodeTypes.Element
        )]
        public Dictionary<string, RoiMap> RoiDictionary { get; set; }

        /// <summary>
        /// Setting of the analysis, if the analyzer is active and the type of the calculation (normal PSTH, high resolution ...)
        /// </summary>
        public List<EnPsthAnalyzerParameter> AnalyzerParameters { get; private set; }

        /// <summary>
        /// Setting if analysis export should be executed 
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool IsOnlineExportEnabled { get; set; } = false;

        /// <summary>
        /// Setting of the base file for export
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = "")]
        public string BaseFileName { get; set; }

        /// <summary>
        /// Settings of the PSTH analyzer display
        /// </summary>
        public PsthAnalyzerDisplaySettings PsthAnalyzerDisplaySettings { get; private set; }


        /// <summary>
        /// Sets every collection up front so that a freshly built instance never holds null
        /// dictionaries or lists.
        /// </summary>
        public PsthAnalyzerSettings()
        {
            // At least one ROI can be assigned by default, matching the value used when the node
            // is missing on load.
            NumberOfRois = 1;
            RoiDictionary = new Dictionary<string, RoiMap>();
            HeadstageOffsetDictionary = new Dictionary<string, int>();
            PsthAnalyzerDisplaySettings = new PsthAnalyzerDisplaySettings();
            // The analyzer starts as a normal PSTH unless loaded settings replace the list.
            SetAnalyzerDefaultParameters();
        }

        /// <summary>
        /// Initializes the default "normal PSTH" analyzer without setting the key value pair
        /// </summary>
        private void SetAnalyzerDefaultParameters()
        {
            // Replaces the list rather than adding to it, so calling this again never leaves a
            // duplicate entry.
            AnalyzerParameters = new List<EnPsthAnalyzerParameter>()
            {
                EnPsthAnalyzerParameter.NumberOfSpikes
            };
        }
    }
}
