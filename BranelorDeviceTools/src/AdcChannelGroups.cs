/*
 * Keeps eleven AdcChannelGroup instances, one per signal kind, and gives them consecutive hardware
 * channel ID ranges. Ten of them can also be reached through an EnChannelGroup-keyed dictionary,
 * which the Init and Get methods use. The Peltavik quality group is reached through its property
 * and SetHwChannelIDs instead. SetHwChannelIDs and InitAllGroups both lay the ranges out in the
 * same fixed order, with each group starting where the previous group's count ends. The Get
 * methods read the per-group states that EnableChannel on a group changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.DeviceTools
{
    /// <summary>
    /// Class that stores the state of all available ADC channel groups
    /// </summary>
    public class AdcChannelGroups
    {
        /// <summary>
        /// Holds the same instances as the group properties, so a change made through an enum-keyed
        /// method shows through the matching property. Looking up a value that is not in the map
        /// throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<EnChannelGroup, AdcChannelGroup> channelGroups;

        /// <summary>
        /// Includes the Peltavik group, which has no EnChannelGroup value and so cannot be reached
        /// through the group-keyed methods.
        /// </summary>
        public int TotalNumberOfChannels =>
            ElectrodeChannelGroup.NumberOfChannels + 
            AnalogChannelGroup.NumberOfChannels +
            DigitalChannelGroup.NumberOfChannels +
            FeedbackChannelGroup.NumberOfChannels +
            StgChannelGroup.NumberOfChannels +
            ScuStgChannelGroup.NumberOfChannels +
            QualityChannelGroup.NumberOfChannels +
            GyroChannelGroup.NumberOfChannels +
            AccChannelGroup.NumberOfChannels +
            OptoStimChannelGroup.NumberOfChannels +
            PeltavikQualityChannelGroup.NumberOfChannels; 
         
        /// <summary>
        /// These are the keys for channelGroups, and the member order matches the order in which
        /// SetHwChannelIDs and InitAllGroups lay out ID ranges. No member stands for the Peltavik
        /// group.
        /// </summary>
        public enum EnChannelGroup
        {
            Electrode, 
            Analog,
            Digital,
            Feedback,
            StgSideband,
            ScuStgSideband,
            Quality,
            Gyro,
            Acc,
            OptoStim,
        }

        /// <summary>
        /// Get-only, so this stays fixed to the instance created in the constructor. The other
        /// group properties have private setters, but the shown code assigns them only in the
        /// constructor too.
        /// </summary>
        public AdcChannelGroup ElectrodeChannelGroup { get; }
        public AdcChannelGroup AnalogChannelGroup { get; private set; }
        public AdcChannelGroup DigitalChannelGroup { get; private set; }
        public AdcChannelGroup FeedbackChannelGroup { get; private set; }
        public AdcChannelGroup StgChannelGroup { get; private set; }
        public AdcChannelGroup ScuStgChannelGroup { get; private set; }
        public AdcChannelGroup QualityChannelGroup { get; private set; }
        public AdcChannelGroup GyroChannelGroup { get; private set; }
        public AdcChannelGroup AccChannelGroup { get; private set; }
        public AdcChannelGroup OptoStimChannelGroup { get; private set; }
        
        public AdcChannelGroup PeltavikQualityChannelGroup { get; private set; }

        /// <summary>
        /// Creates all channel groups and maps the group types to them.
        /// </summary>
        public AdcChannelGroups()
        {
            ElectrodeChannelGroup = new AdcChannelGroup();
            AnalogChannelGroup = new AdcChannelGroup();
            DigitalChannelGroup = new AdcChannelGroup();
            FeedbackChannelGroup = new AdcChannelGroup();
            StgChannelGroup = new AdcChannelGroup();
            ScuStgChannelGroup = new AdcChannelGroup();
            QualityChannelGroup = new AdcChannelGroup();
            GyroChannelGroup = new AdcChannelGroup();
            AccChannelGroup = new AdcChannelGroup();
            OptoStimChannelGroup = new AdcChannelGroup();
            PeltavikQualityChannelGroup = new AdcChannelGroup();

            // Built after every property is assigned, so each entry refers to a constructed group
            // rather than null.
            channelGroups = new Dictionary<EnChannelGroup, AdcChannelGroup>
            {
                { EnChannelGroup.Electrode, ElectrodeChannelGroup },
                { EnChannelGroup.Analog, AnalogChannelGroup },
                { EnChannelGroup.Digital, DigitalChannelGroup },
                { EnChannelGroup.Feedback, FeedbackChannelGroup },
                { EnChannelGroup.StgSideband, StgChannelGroup },
                { EnChannelGroup.ScuStgSideband, ScuStgChannelGroup },
                { EnChannelGroup.Quality, QualityChannelGroup },
                { EnChannelGroup.Gyro, GyroChannelGroup },
                { EnChannelGroup.Acc, AccChannelGroup },
                { EnChannelGroup.OptoStim, OptoStimChannelGroup },
            };
        }

        /// <summary>
        /// Sets the number of channels-per-group and initializes all available channel IDs for each group.
        /// </summary>
        public void SetHwChannelIDs(int analogChannels, int channelCountIf, int digitalChannels, int feedbackChannels, int stgSidebandChannels, int me2100ScuStgSideBandChannels, int w2100QualityChannels, int w2100GyroChannels, int w2100AccChannels, int w2100OptoStimChannels, int peltavikChannels = 0)
        {
            // Electrode IDs start at 0 and take analogChannels minus channelCountIf, and the
            // channelCountIf channels go to the Analog group right after them. For example,
            // analogChannels 64 and channelCountIf 4 give electrodes 0..59 and analog 60..63, so a
            // single digital channel would then get ID 64.
            ElectrodeChannelGroup.NumberOfChannels = analogChannels - channelCountIf;
            ElectrodeChannelGroup.Init(0);
            
            AnalogChannelGroup.NumberOfChannels = channelCountIf;
            AnalogChannelGroup.Init(ElectrodeChannelGroup.NumberOfChannels);
            
            // Each later group starts at the sum of all earlier group counts, so the order of
            // these statements fixes the ID layout. Moving one group shifts every ID that follows
            // it.
            DigitalChannelGroup.NumberOfChannels = digitalChannels;
            DigitalChannelGroup.Init(ElectrodeChannelGroup.NumberOfChannels + AnalogChannelGroup.NumberOfChannels);
            
            FeedbackChannelGroup.NumberOfChannels = feedbackChannels;
            FeedbackChannelGroup.Init(ElectrodeChannelGroup.NumberOfChannels + AnalogChannelGroup.NumberOfChannels + DigitalChannelGroup.NumberOfChannels);

            StgChannelGroup.NumberOfChannels = stgSidebandChannels;
            StgChannelGroup.Init(ElectrodeChannelGroup.NumberOfChannels + AnalogChannelGroup.NumberOfChannels + DigitalChannelGroup.NumberOfChannels + FeedbackChannelGroup.NumberOfChannels);
            
            ScuStgChannelGroup.NumberOfChannels = me2100ScuStgSideBandChannels;
            ScuStgChannelGroup.Init(ElectrodeChannelGroup.NumberOfChannels + AnalogChannelGroup.NumberOfChannels + DigitalChannelGroup.NumberOfChannels + FeedbackChannelGroup.NumberOfChannels + StgChannelGroup.NumberOfChannels);
            
            QualityChannelGroup.NumberOfChannels = w2100QualityChannels;
            QualityChannelGroup.Init(ElectrodeChannelGroup.NumberOfChannels + AnalogChannelGroup.NumberOfChannels + DigitalChannelGroup.NumberOfChannels + FeedbackChannelGroup.NumberOfChannels + StgChannelGroup.NumberOfChannels + ScuStgChannelGroup.NumberOfChannels);

            GyroChannelGroup.NumberOfChannels = w2100GyroChannels;
            GyroChannelGroup.Init(ElectrodeChannelGroup.NumberOfChannels + AnalogChannelGroup.NumberOfChannels + DigitalChannelGroup.NumberOfChannels + FeedbackChannelGroup.NumberOfChannels + StgChannelGroup.NumberOfChannels + ScuStgChannelGroup.NumberOfChannels + QualityChannelGroup.NumberOfChannels);

            AccChannelGroup.NumberOfChannels = w2100AccChannels;
            AccChannelGroup.Init(ElectrodeChannelGroup.NumberOfChannels + AnalogChannelGroup.NumberOfChannels + DigitalChannelGroup.NumberOfChannels + FeedbackChannelGroup.NumberOfChannels + StgChannelGroup.NumberOfChannels + ScuStgChannelGroup.NumberOfChannels + QualityChannelGroup.NumberOfChannels + GyroChannelGroup.NumberOfChannels);
            
            OptoStimChannelGroup.NumberOfChannels = w2100OptoStimChannels;
            OptoStimChannelGroup.Init(ElectrodeChannelGroup.NumberOfChannels + AnalogChannelGroup.NumberOfChannels + DigitalChannelGroup.NumberOfChannels + FeedbackChannelGroup.NumberOfChannels + StgChannelGroup.NumberOfChannels + ScuStgChannelGroup.NumberOfChannels + QualityChannelGroup.NumberOfChannels + GyroChannelGroup.NumberOfChannels + AccChannelGroup.NumberOfChannels);
            
            PeltavikQualityChannelGroup.NumberOfChannels = peltavikChannels;
            // Peltavik IDs follow OptoStim, and peltavikChannels defaults to 0, leaving this group empty.
            PeltavikQualityChannelGroup.Init(ElectrodeChannelGroup.NumberOfChannels + AnalogChannelGroup.NumberOfChannels + DigitalChannelGroup.NumberOfChannels + FeedbackChannelGroup.NumberOfChannels + StgChannelGroup.NumberOfChannels + ScuStgChannelGroup.NumberOfChannels + QualityChannelGroup.NumberOfChannels + GyroChannelGroup.NumberOfChannels + AccChannelGroup.NumberOfChannels + OptoStimChannelGroup.NumberOfChannels);

        }

        /// <summary>
        /// Initialize the available channel IDs for a group.
        /// </summary>
        public void InitGroupHwChannelIds(EnChannelGroup group, IEnumerable<int> hardwareIds)
        {
            // Replaces the group's IDs with the given ones, all enabled, and sets NumberOfChannels
            // to how many were stored.
            SetGroupHwChannelIds(channelGroups[group], hardwareIds);
        }

        public void InitGroupHwChannelIds(EnChannelGroup group, Dictionary<int, bool> channelStates)
        {
            // Unlike the ID overload, this keeps the given on/off states; NumberOfChannels
            // follows the number of states given.
            SetGroupHwChannelStates(channelGroups[group], channelStates);
        }
        

        /// <summary>
        /// Lays out consecutive ID ranges from the counts in cgd, in enum order, and returns the
        /// first ID past the last range, which is the sum of the counts used. Feedback is filled
        /// only when IsFeedback is true; otherwise the Feedback group keeps whatever state it had.
        /// The Peltavik group is not touched here.
        /// </summary>
        public static int InitAllGroups(AdcChannelGroups cgGroups, ChannelGroupData cgd)
        {
            // initialize electrode groups
            int hwId = 0;
            // hwId is passed through each call: SetTableRange returns its start plus the range,
            // and that becomes the next group's start. For example, Electrodes 32 and IfbAnalog 2
            // give electrodes 0..31 and analog 32..33, and Digital then starts at 34.
            hwId = SetTableRange(hwId, cgd.Electrodes, cgGroups, EnChannelGroup.Electrode);
            hwId = SetTableRange(hwId, cgd.IfbAnalog, cgGroups, EnChannelGroup.Analog);
            hwId = SetTableRange(hwId, cgd.Digital, cgGroups, EnChannelGroup.Digital);

            // For FB devices
            if ( cgd.IsFeedback)
            {
                // When IsFeedback is false the feedback count is not added, so StgSideband starts
                // directly after Digital.
                hwId = SetTableRange(hwId, cgd.Feedback, cgGroups, EnChannelGroup.Feedback);
            }

            hwId = SetTableRange(hwId, cgd.StgSideband, cgGroups, EnChannelGroup.StgSideband);
            hwId = SetTableRange(hwId, cgd.ScuStgSideband, cgGroups, EnChannelGroup.ScuStgSideband);
            hwId = SetTableRange(hwId, cgd.Quality, cgGroups, EnChannelGroup.Quality);
            hwId = SetTableRange(hwId, cgd.Gyro, cgGroups, EnChannelGroup.Gyro);
            hwId = SetTableRange(hwId, cgd.Acc, cgGroups, EnChannelGroup.Acc);
            hwId = SetTableRange(hwId, cgd.OptoStim, cgGroups, EnChannelGroup.OptoStim);
            return hwId;
        }

        /// <summary>
        /// Assigns startId through startId+range-1 to the group, all enabled, and returns
        /// startId+range. A range of 0 empties the group and returns startId unchanged.
        /// </summary>
        private static int SetTableRange(int startId, int range, AdcChannelGroups cgGroups, EnChannelGroup groupType)
        {
            // Enumerable.Range throws ArgumentOutOfRangeException for a negative range, and that
            // happens before the group is changed.
            List<int> ids = Enumerable.Range(startId, range).ToList();
            cgGroups.InitGroupHwChannelIds(groupType, ids);
            startId += range;
            return startId;
        }

        /// <summary>
        /// Returns the list of available hardware channel ids for a group.
        /// </summary>
        public List<int> GetAvailableHardwareIds(EnChannelGroup group)
        {
            // Returns every ID in the group as a new list, whether it is enabled or not. The
            // Selected variant below keeps only the enabled ones.
            return GetAvailableHardwareIDs(channelGroups[group]);
        }
        
        /// <summary>
        /// Only IDs whose state is true are returned, so EnableChannel on the group changes the
        /// result.
        /// </summary>
        public List<int> GetSelectedHardwareIds(EnChannelGroup group)
        {
            return GetSelectedHardwareIDs(channelGroups[group]);
        }
        /// <summary>
        /// The group is cleared before IDs are added. If hardwareIDs holds a duplicate, Add throws
        /// partway through, leaving the IDs added so far and NumberOfChannels still at its old
        /// value.
        /// </summary>
        private static void SetGroupHwChannelIds(AdcChannelGroup group, IEnumerable<int> hardwareIDs)
        {
            group.HardwareChannelStates.Clear();
            foreach (var hardwareID in hardwareIDs)
            {
                group.HardwareChannelStates.Add(hardwareID, true);
            }
            // Taking the stored count means that, after a successful call, NumberOfChannels equals
            // the number of IDs actually held.
            group.NumberOfChannels = group.HardwareChannelStates.Count;
        }
        
        /// <summary>
        /// Copies the entries into the group's own dictionary, so later changes to the passed
        /// dictionary do not reach the group.
        /// </summary>
        private static void SetGroupHwChannelStates(AdcChannelGroup group, Dictionary<int, bool> channelStates)
        {
            group.HardwareChannelStates.Clear();
            foreach (var channelState in channelStates)
            {
                group.HardwareChannelStates.Add(channelState.Key, channelState.Value);
            }
            group.NumberOfChannels = group.HardwareChannelStates.Count;
        }

        /// <summary>
        /// Static wrappers over the group's own methods, used by the enum-keyed getters above.
        /// </summary>
        internal static List<int> GetAvailableHardwareIDs(AdcChannelGroup adcChannelGroup)
        {
            return adcChannelGroup.GetAvailableHardwareIDs();
        }

        internal static List<int> GetSelectedHardwareIDs(AdcChannelGroup adcChannelGroup)
        {
            return adcChannelGroup.GetSelectedHardwareIDs();
        }
    }
}
