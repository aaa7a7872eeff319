/*
 * Holds the persisted settings of a sweep analyzer and converts them to and from XML through
 * YAXLib, whose attributes give defaults for elements missing from older files. Both the
 * constructor and FromXmlString leave the two dictionaries non-null, so later code can iterate
 * them without checks. AddOrRemoveRois keeps every per-channel ROI list in RoiDictionary at
 * NumberOfRois entries. It trims or extends those lists first and then stores the new count, so
 * NumberOfRois must match the list lengths before each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.Tools;
using BranelorDisplayControls.SweepAnalyzerDisplay;
using BranelorDisplayControls.SweepAnalyzerParameterDisplay;
using GalteLio.Parameter;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Utilities;
using YAXLib;

namespace CommonInstruments.CommonSweepAnalyzer
{
    public class SweepAnalyzerSettings : InstrumentSettings
    {
        public SweepAnalyzerSettings()
        {
            // Starts with one ROI per channel and empty dictionaries, which is the same state a
            // file without these elements produces after FromXmlString.
            SweepAnalyzerDisplaySettings = new SweepAnalyzerDisplaySettings();
            SweepAnalyzerParameterDisplaySettings = new SweepAnalyzerParameterDisplaySettings();
            NumberOfRois = 1;
            RoiDictionary = new Dictionary<string, RoiMap>();
            HeadstageOffsetDictionary= new Dictionary<string, int>();
            SetDefaultAnalyzerParameters();
        }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool IsMultiLinearLayout { get; set; }
        
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool IsMultiWellLayout { get; set; }
        
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        [YAXDictionary(EachPairName = "Array", KeyName = "Name",  ValueName = "Offset", SerializeKeyAs = YAXNodeTypes.Attribute, SerializeValueAs = YAXNodeTypes.Element)]
        public Dictionary<string, int> HeadstageOffsetDictionary { get; set;}
        
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = 1)]
        public int NumberOfRois { get; set; }

        /// <summary>
        /// Stored under the element name RoisPerArray; each pair is written as an Array element
        /// with the key in its Name attribute.
        /// </summary>
        [YAXSerializeAs("RoisPerArray")]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        [YAXDictionary(EachPairName = "Array", KeyName = "Name",  ValueName = "RoisPerChannel", SerializeKeyAs = YAXNodeTypes.Attribute, SerializeValueAs = YAXNodeTypes.Element)]
        public Dictionary<string, RoiMap> RoiDictionary { get; set; }

        public SweepAnalyzerDisplaySettings SweepAnalyzerDisplaySettings { get; set; }

        public SweepAnalyzerParameterDisplaySettings SweepAnalyzerParameterDisplaySettings { get; set; }

        public List<EnSweepAnalyzerParameter> AnalyzerParameters { get; set; }
        
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool IsOnlineExportEnabled { get; set; }
        
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = "")]
        public string BaseFileName { get; set; }

        public static long defaultPreTrigger = 50;
        public static long defaultPostTrigger = 1000;

        public override string GetXmlString()
        {
            // The serializer is built from the type on every call, and the YAX attributes on the
            // properties control element names and missing-element handling.
            var serializer = new YAXSerializer(typeof(SweepAnalyzerSettings));
            return serializer.Serialize(this);
        }

        public static ResultTuple FromXmlString(string xmlSettingsNodeString, out SweepAnalyzerSettings settings)
        {
            var ret = xmlSettingsNodeString.FromXmlString(out settings);
            
            if (ret.IsOK())
            {
                // When an element is missing from the XML, its DefaultValue of null is assigned,
                // so both dictionaries are replaced with empty ones and callers never see null.
                if (settings.RoiDictionary == null)
                        settings.RoiDictionary = new Dictionary<string, RoiMap>();
                if (settings.HeadstageOffsetDictionary == null)
                        settings.HeadstageOffsetDictionary = new Dictionary<string, int>();
            }

            return ret;
        }

        public void SetDefaultAnalyzerParameters()
        {
            // PeakPeak and Minimum are the defaults, used by the constructor and by any caller
            // that resets the selection.
            AnalyzerParameters = new List<EnSweepAnalyzerParameter>{ EnSweepAnalyzerParameter.PeakPeak, EnSweepAnalyzerParameter.Minimum };
        }

        public void AddOrRemoveRois(int newNumberOfRois)
        {
            // remove entries
            if (newNumberOfRois < NumberOfRois)
            {
                // Shrinking removes the last entries of every per-channel list in every array. For
                // example, going from 3 to 1 runs the loop for j = 3 and j = 2, removing two
                // items. Each list must hold at least that many items, because Last() throws
                // InvalidOperationException on an empty sequence.
                foreach (var rois in RoiDictionary.Values
                                                   .SelectMany(rois => rois.RoisPerChannel.Values))
                {
                    for (var j = NumberOfRois; j > newNumberOfRois; rois.Remove(rois.Last()), --j);
                }
            }

            // add entries
            if (newNumberOfRois <= NumberOfRois)
            {
                // Covers both shrinking and an unchanged count; a count that is equal or lower
                // never reaches the adding loop.
                NumberOfRois = newNumberOfRois;
                return;
            }

            foreach (var rois in RoiDictionary.Values
                                               .SelectMany(rois => rois.RoisPerChannel.Values))
            {
                // New ROIs are numbered by their position. For example, growing from 1 to 3 adds
                // Roi.MakeRoi(1) and Roi.MakeRoi(2) to each list.
                for (var i = NumberOfRois; i < newNumberOfRois; ++i)
                    rois.Add(Roi.MakeRoi(i));
            }

            NumberOfRois = newNumberOfRois;
        }
    }
}
