/*
 * Maps between normalized channel IDs and hardware channel IDs for a receiver with four
 * headstages, each carrying 32 electrodes and 10 side channels. The constants set the
 * per-headstage layout: 42 hardware channels per headstage, 168 for all four, then 8 analog
 * channels, one digital channel and an optional feedback channel from 168 upward. OffsetNormalized
 * chains each group's normalized start onto the one before it, and every start from the stimulator
 * side band onward moves up by one when realtime feedback is available. CreateAdcChannelGroups
 * walks each channel group with these offsets to build both the hardware-to-normalized map and the
 * hardware-keyed ADC groups, and the per-time-slot getters return normalized IDs from the same
 * offsets.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DeviceTools;


namespace JaldeVia
{
	public class W2100ChannelConfiguration
	{

        // channel offsets within one headstage
        public class OffsetPerHS
        {
            /// <summary>
            /// Side channels follow the 32 electrodes, so one headstage spans 0 to 41: side band at
            /// 32, quality at 33, gyroscope at 34 to 36, accelerometer at 37 to 39 and opto current
            /// at 40 to 41.
            /// </summary>
            public const int StimulatorSideBandChannel     = 32;
            public const int QualityChannel				   = 33;
			public const int GyroscopeChannel			   = 34;
			public const int AccelerometerChannel		   = 37;
			public const int OptoStimCurrentChannel		   = 40;
		}

        // normalized
        public class OffsetNormalized
        {
            public static int GetAnalogChannel()
            {
                // 128 is where the normalized IDs of the four headstages' 32 electrodes each end,
                // so the analog channels follow them directly.
                return 128;
            }

            public static int GetDigitialChannel()
            {
                // 128 + 8 = 136.
                return GetAnalogChannel () + AnalogChannelsIFB;
            }

            public static int GetFeedbackChannel()
            {
                // 136 + 1 = 137, so the feedback channel, when present, is normalized ID 137.
                return GetDigitialChannel () + DigitialChannelNumber;
            }

            public static int GetStimulatorSidebandChannel(bool isRealtimeFeedbackAvailable)
            {
                // Yields 138 with realtime feedback and 137 without, since only feedback set A
                // adds a channel.
                return GetFeedbackChannel () + (isRealtimeFeedbackAvailable ? FeedbackChannelsA : FeedbackChannelsB);
            }

			public static int GetQualityChannel(bool isRealtimeFeedbackAvailable)
			{
                // One side band channel per headstage comes first, so this is 142 with feedback
                // and 141 without.
                return GetStimulatorSidebandChannel(isRealtimeFeedbackAvailable) + HSperRE;
            }

			public static int GetGyroscopeChannel(bool isRealtimeFeedbackAvailable)
			{
                // One quality channel per headstage comes first, so this is 146 with feedback and
                // 145 without.
                return GetQualityChannel(isRealtimeFeedbackAvailable) + HSperRE;
            }

            public static int GetAccelerometerChannel(bool isRealtimeFeedbackAvailable)
            {
                // Three gyroscope axes for each of four headstages come first, so this is 158 with
                // feedback and 157 without.
                return GetGyroscopeChannel(isRealtimeFeedbackAvailable) + GyroscopeChannelsPerHS * HSperRE;
            }

			public static int GetOptoStimCurrentChannel(bool isRealtimeFeedbackAvailable)
			{
                // Three accelerometer axes for each of four headstages come first, so this is 170
                // with feedback and 169 without; the eight opto channels end at 177 or 176.
                return GetAccelerometerChannel(isRealtimeFeedbackAvailable) + AccelerometerChannelsPerHS * HSperRE;
            }
        }


		// some available channel sets
		public const int    ElectrodeChannelsPerHS = 32;
		/// <summary>
		/// The five side channel counts below add up to AllSideChannelsPerHS = 10, which matches
		/// the OffsetPerHS layout from 32 to 41.
		/// </summary>
		public const int    StimulatorSideBandChannelsPerHS = 1;
        public const int    QualityChannelsPerHS            = 1;
		public const int    GyroscopeChannelsPerHS          = 3;
		public const int    AccelerometerChannelsPerHS      = 3;
		public const int    OptoStimCurrentChannelsPerHS	= 2;

        public const int    AnalogChannelsIFB              = 8;
        public const int    DigitialChannelNumber          = 1;
        public const int    FeedbackChannelsA              = 1;
        public const int    FeedbackChannelsB              = 0;
		/// <summary>
		/// Four headstages per receiver; together with AllChannelsPerHS = 42 this puts the first
		/// hardware ID after the headstages at 168.
		/// </summary>
		public const int 	HSperRE 					   = 4;
        public const int    AllSideChannelsPerHS           = 
				StimulatorSideBandChannelsPerHS +
				QualityChannelsPerHS +
				GyroscopeChannelsPerHS +
				AccelerometerChannelsPerHS +
				OptoStimCurrentChannelsPerHS;

        /// <summary>
        /// 32 + 10 = 42 hardware channels per headstage, the stride used for every per-headstage
        /// hardware ID.
        /// </summary>
        public const int AllChannelsPerHS = ElectrodeChannelsPerHS + AllSideChannelsPerHS;




        // return a selection parameter masks for the 168 electrode and side band acquisition channels
        public static bool[] GetAnalogChannelSelection(bool[] selection, bool isRealtimeFeedbackAvailable)
        {
            bool[] selection168 = new bool[selection.Length];

            // 4 timeslots a 32 channels and 10 sideband channels
            for (int hs = 0; hs < HSperRE; hs++)
            {
                // Normalized electrode hs*32+ch moves to hardware position hs*42+ch, so electrode
                // 33 (headstage 1, channel 1) lands at 43.
                int cnt = 0;
                for (int ch = 0; ch < ElectrodeChannelsPerHS; ch++)
                {
                    selection168[hs * AllChannelsPerHS + ch] = selection[hs * ElectrodeChannelsPerHS + ch];
                    cnt++;
                }
                for (int ch = 0; ch < AllSideChannelsPerHS; ch++) // 10 channel left for side band info
                {
                    selection168[hs * AllChannelsPerHS + cnt] = false;
                    cnt++;
                }
            }
            // and 8 analog channels
            for (int ch = OffsetNormalized.GetAnalogChannel(); ch < OffsetNormalized.GetAnalogChannel() + AnalogChannelsIFB; ch++)
            {
                // Analog selections at normalized 128 to 135 move to hardware positions 168 to
                // 175. The input needs at least 176 entries; the result has the input's length and
                // leaves any position beyond 175 false.
                selection168[HSperRE * AllChannelsPerHS + ch - OffsetNormalized.GetAnalogChannel()] = selection[ch];
            }

            return selection168;
        }


        /// <summary>
        /// Builds a 168-entry mask with true at each given hardware ID; duplicate IDs are harmless,
        /// while an ID below 0 or above 167 throws.
        /// </summary>
        private static bool[] ReadSelections(IEnumerable<int> hardwareIds)
        {
            var listIDs = hardwareIds.ToList();

            bool[] result = new bool[HSperRE * AllChannelsPerHS];
            foreach (var idx in listIDs)
            {
                result[idx] = true;
            }

            return result;
        }

        /// <summary>
        /// Expects hardware IDs, not normalized IDs, because ReadSelections indexes the mask with
        /// them directly.
        /// </summary>
        public static bool[] GetStimulatorSidebandChannelSelection(IEnumerable<int> hardwareIds)
        {
            return ReadSelections(hardwareIds);
        }


        public static bool[] GetQualityChannelSelection(IEnumerable<int> hardwareIds)
        {
            return ReadSelections(hardwareIds);
        }


		/// <summary>
		/// Same mapping as the other selection getters: the IDs must be hardware IDs within the 168
		/// headstage channels.
		/// </summary>
		public static bool[] GetGyroChannelSelection(IEnumerable<int> hardwareIds)
		{
			return ReadSelections(hardwareIds);
		}


		public static bool[] GetAccChannelSelection(IEnumerable<int> hardwareIds)
		{
			return ReadSelections(hardwareIds);
		}


		public static bool[] GetOptoStimCurrentChannelSelection(IEnumerable<int> hardwareIds)
		{
			return ReadSelections(hardwareIds);
		}



        /// <summary>
        /// Returns a map from hardware ID to normalized ID together with ADC groups keyed by
        /// hardware ID. Each group reads enabled flags from the input by normalized ID; a group
        /// with more channels than the layout has can produce a duplicate hardware ID, and the
        /// map's Add then throws.
        /// </summary>
        internal static Tuple<Dictionary<int, int>, AdcChannelGroups> CreateAdcChannelGroups(AdcChannelGroups groups, bool isRealtimeFeedbackAvailable)
        {
            var IdToSingleHardwareIDMap = new Dictionary<int, int>();


            // Create adc channel groups
            var adcGroups = new AdcChannelGroups();


            #region electrodes

            Dictionary<int, bool> electrodeEnabled = new Dictionary<int, bool>();


            // Normalized electrode IDs skip the side channels of the headstages before them:
            // normalized 70 is on headstage 2, gets offset 2*10 = 20 and becomes hardware 90,
            // which is 2*42+6.
            for (int normalizedID = 0; normalizedID < groups.ElectrodeChannelGroup.NumberOfChannels; ++normalizedID)
            {
                var stimulatorOffset = normalizedID / ElectrodeChannelsPerHS * AllSideChannelsPerHS;
                int hardwareId = normalizedID + stimulatorOffset;
                var isEnabled = groups.ElectrodeChannelGroup.IsChannelEnabled(normalizedID);

                IdToSingleHardwareIDMap.Add(hardwareId, normalizedID);
                electrodeEnabled.Add(hardwareId, isEnabled);
            }

            // Create electrode group
            adcGroups.InitGroupHwChannelIds(AdcChannelGroups.EnChannelGroup.Electrode, electrodeEnabled);
            // The same dictionary is cleared after each group is set up, so the next group starts
            // empty.
            electrodeEnabled.Clear();
            #endregion



            #region analog
            // analog channels
            for (int iAn = 0; iAn < groups.AnalogChannelGroup.NumberOfChannels; iAn++)
            {
                // Analog input iAn has normalized ID 128+iAn and hardware ID 168+iAn.
                int normalizedID = OffsetNormalized.GetAnalogChannel() + iAn;
                int hwId = HSperRE * AllChannelsPerHS + iAn;  // 168
                electrodeEnabled.Add(hwId, groups.AnalogChannelGroup.IsChannelEnabled(normalizedID));
                IdToSingleHardwareIDMap.Add(hwId, normalizedID);
            }

            // Create analog group
            adcGroups.InitGroupHwChannelIds(AdcChannelGroups.EnChannelGroup.Analog, electrodeEnabled);
            electrodeEnabled.Clear();
            #endregion



            #region digital

            // digital channel 
            for (int iDg = 0; iDg < groups.DigitalChannelGroup.NumberOfChannels; ++iDg)
            {
                // The digital channel follows the 8 analog ones: normalized 136, hardware 176.
                int normalizedID = OffsetNormalized.GetDigitialChannel() + iDg;
                int hwId = HSperRE * AllChannelsPerHS + iDg + AnalogChannelsIFB; // 176
                electrodeEnabled.Add(hwId, groups.DigitalChannelGroup.IsChannelEnabled(normalizedID));
                IdToSingleHardwareIDMap.Add(hwId, normalizedID);
            }

            // Create digital group
            adcGroups.InitGroupHwChannelIds(AdcChannelGroups.EnChannelGroup.Digital, electrodeEnabled);
            electrodeEnabled.Clear();
            #endregion


            #region realtime feedback
            for (int iFeedback = 0; iFeedback < groups.FeedbackChannelGroup.NumberOfChannels; ++iFeedback)
            {
                int normalizedID = OffsetNormalized.GetFeedbackChannel() + iFeedback;
                // The feedback channel follows the digital one: normalized 137, hardware 168+8+1 =
                // 177.
                int hwId = HSperRE * AllChannelsPerHS + iFeedback + AnalogChannelsIFB + DigitialChannelNumber;
                electrodeEnabled.Add(hwId, groups.FeedbackChannelGroup.IsChannelEnabled(normalizedID));
                IdToSingleHardwareIDMap.Add(hwId, normalizedID);
                
            }

            // Create feedback group
            adcGroups.InitGroupHwChannelIds(AdcChannelGroups.EnChannelGroup.Feedback, electrodeEnabled);
            electrodeEnabled.Clear();
            #endregion

            #region stg sidebands

            // stimulator sideband channel
            for (int iStgSb = 0; iStgSb < groups.StgChannelGroup.NumberOfChannels; iStgSb++)
            {
                // There is one side band channel per headstage, so the loop index is the
                // headstage: index 3 gives hardware 3*42+32 = 158.
                int normalizedID = OffsetNormalized.GetStimulatorSidebandChannel(isRealtimeFeedbackAvailable) + iStgSb;
                int hwId = iStgSb * AllChannelsPerHS + ElectrodeChannelsPerHS;
                IdToSingleHardwareIDMap.Add(hwId, normalizedID);
                electrodeEnabled.Add(hwId, groups.StgChannelGroup.IsChannelEnabled(normalizedID));
            }

            // Create stimulator sideband channel group
            adcGroups.InitGroupHwChannelIds(AdcChannelGroups.EnChannelGroup.StgSideband, electrodeEnabled);
            electrodeEnabled.Clear();
            #endregion


            #region Quality

            // quality channel
            for (int iQ = 0; iQ < groups.QualityChannelGroup.NumberOfChannels; iQ++)
            {
                int normalizedID = OffsetNormalized.GetQualityChannel(isRealtimeFeedbackAvailable) + iQ;
                // The quality channel sits one after the side band in each headstage: index 2
                // gives hardware 2*42+33 = 117.
                int hwId = iQ * AllChannelsPerHS + ElectrodeChannelsPerHS + 1;
                IdToSingleHardwareIDMap.Add(hwId, normalizedID);
                electrodeEnabled.Add(hwId, groups.QualityChannelGroup.IsChannelEnabled(normalizedID));
            }

            // Create quality group
            adcGroups.InitGroupHwChannelIds(AdcChannelGroups.EnChannelGroup.Quality, electrodeEnabled);
            electrodeEnabled.Clear();
            #endregion


            #region gyroscope

			for (int iGyro = 0; iGyro < groups.GyroChannelGroup.NumberOfChannels; iGyro++) 
			{
                // Axis indexes run three per headstage: iGyro 7 is headstage 2, axis 1, giving
                // hardware 84+34+1 = 119, while its normalized ID is the gyroscope start plus 7.
                int headStageIdx = iGyro / GyroscopeChannelsPerHS;
                int chIdxInHS = iGyro % GyroscopeChannelsPerHS;
                int normalizedID = OffsetNormalized.GetGyroscopeChannel(isRealtimeFeedbackAvailable) + iGyro;
                int hwId = headStageIdx * AllChannelsPerHS + OffsetPerHS.GyroscopeChannel + chIdxInHS;
                IdToSingleHardwareIDMap.Add(hwId, normalizedID);
                electrodeEnabled.Add(hwId, groups.GyroChannelGroup.IsChannelEnabled(normalizedID));
			}

            // Create gyro group
            adcGroups.InitGroupHwChannelIds(AdcChannelGroups.EnChannelGroup.Gyro, electrodeEnabled);
            electrodeEnabled.Clear();
            #endregion



            #region acceleremoter

			for (int iAcc = 0; iAcc < groups.AccChannelGroup.NumberOfChannels; iAcc++) 
			{

                // iAcc 4 is headstage 1, axis 1, giving hardware 42+37+1 = 80.
                int headStageIdx = iAcc / AccelerometerChannelsPerHS;
                int chIdxInHS = iAcc % AccelerometerChannelsPerHS;
                int normalizedID = OffsetNormalized.GetAccelerometerChannel(isRealtimeFeedbackAvailable) + iAcc;
                int hwId = headStageIdx * AllChannelsPerHS + OffsetPerHS.AccelerometerChannel + chIdxInHS;
                IdToSingleHardwareIDMap.Add(hwId, normalizedID);
                electrodeEnabled.Add(hwId, groups.AccChannelGroup.IsChannelEnabled(normalizedID));
                
			}

            // Create accelerometer group
            adcGroups.InitGroupHwChannelIds(AdcChannelGroups.EnChannelGroup.Acc, electrodeEnabled);
            electrodeEnabled.Clear();

            #endregion


			#region opto

			for (int iOpto = 0; iOpto < groups.OptoStimChannelGroup.NumberOfChannels; iOpto++) 
			{
                // Two opto current channels per headstage: iOpto 5 is headstage 2, channel 1,
                // giving hardware 84+40+1 = 125.
                int headStageIdx = iOpto / OptoStimCurrentChannelsPerHS;
                int chIdxInHS = iOpto % OptoStimCurrentChannelsPerHS;
                int normalizedID = OffsetNormalized.GetOptoStimCurrentChannel(isRealtimeFeedbackAvailable) + iOpto;
                int hwId = headStageIdx * AllChannelsPerHS + OffsetPerHS.OptoStimCurrentChannel + chIdxInHS;
                IdToSingleHardwareIDMap.Add(hwId, normalizedID);
                electrodeEnabled.Add(hwId, groups.OptoStimChannelGroup.IsChannelEnabled(normalizedID));
            }

            // Create opto stim group
            adcGroups.InitGroupHwChannelIds(AdcChannelGroups.EnChannelGroup.OptoStim, electrodeEnabled);
			#endregion

            
            return new Tuple<Dictionary<int,int>,AdcChannelGroups>(IdToSingleHardwareIDMap, adcGroups);
        }



		/// <summary>
		/// Returns a normalized ID: time slot 2 gives 140 with realtime feedback and 139 without.
		/// </summary>
		public static int GetStimulatorSideBandChannelIDForTimeSlot (int timeSlotNumber, bool isRealtimeFeedbackAvailable)
		{
            return OffsetNormalized.GetStimulatorSidebandChannel(isRealtimeFeedbackAvailable) + timeSlotNumber;
		}

        /// <summary>
        /// Returns a normalized ID: time slot 1 gives 143 with realtime feedback and 142 without.
        /// </summary>
        public static int GetQualityChannelIDForTimeSlot(int timeSlotNumber, bool isRealtimeFeedbackAvailable)
        {
            return OffsetNormalized.GetQualityChannel(isRealtimeFeedbackAvailable) + timeSlotNumber;
        }

		public static Tuple<int, int, int> GetGyroscopeChannelIDsForTimeSlot(int timeSlotNumber, bool isRealtimeFeedbackAvailable)
		{
            // Three consecutive IDs per time slot: time slot 2 without feedback starts at 145+6 =
            // 151 and returns 151, 152 and 153.
            int idxX = OffsetNormalized.GetGyroscopeChannel(isRealtimeFeedbackAvailable) + GyroscopeChannelsPerHS * timeSlotNumber;
			return new Tuple<int, int, int>(idxX, idxX + 1, idxX + 2); 
		}



		public static Tuple<int, int, int> GetAccelerometerChannelIDsForTimeSlot(int timeSlotNumber, bool isRealtimeFeedbackAvailable)
		{
            // Three consecutive IDs per time slot: time slot 1 with feedback starts at 158+3 = 161
            // and returns 161, 162 and 163.
            int idxX = OffsetNormalized.GetAccelerometerChannel(isRealtimeFeedbackAvailable) + AccelerometerChannelsPerHS * timeSlotNumber;
			return new Tuple<int, int, int>(idxX, idxX + 1, idxX + 2); 
		}

		public static Tuple<int, int> GetOptoStimChannelIDsForTimeSlot(int timeSlotNumber, bool isRealtimeFeedbackAvailable)
		{
            // Two consecutive IDs per time slot: time slot 1 with feedback starts at 170+2 = 172
            // and returns 172 and 173.
            int idxX = OffsetNormalized.GetOptoStimCurrentChannel(isRealtimeFeedbackAvailable) + OptoStimCurrentChannelsPerHS * timeSlotNumber;
			return new Tuple<int, int>(idxX, idxX + 1); 
		}
	}
}
