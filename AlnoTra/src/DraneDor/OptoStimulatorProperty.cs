/*
 * Holds the settings of a two-channel stimulator and turns one channel's pattern into two parallel
 * lists: step durations and step values. Both list builders share the private helpers AddPulse,
 * Pause, PulsePause and AddSinglePulse, which always append to both lists together, so the lists
 * stay equal in length and index-aligned. GenerateUnrolledStimulus writes every repetition out
 * step by step. GenerateStimulus instead writes each repeated block once, between zero-duration
 * entries that carry the repeat count. Both builders index Pattern by channel, and
 * InitTriggerLists fills Pattern to at least two entries.
 */
using static JaldeVia.StimulatorW2100;
using Branelor.DeviceTools;
using System;
using System.Collections.Generic;

namespace AlnoTra.DraneDor
{
    public class OptoStimulatorProperty
    {
        private EnW2100StimulationType mStimulationType;
        public EnW2100StimulationType StimulationType
        {
            get { return mStimulationType; }
            set { mStimulationType = value; }
        }

        private EnStgMode mStgMode;
        public EnStgMode StgMode
        {
            get { return mStgMode; }
            set { mStgMode = value; }
        }

        private int mCurrentRangeInNanoAmp;
        public int CurrentRangeInNanoAmp
        {
            get { return mCurrentRangeInNanoAmp; }
            set { mCurrentRangeInNanoAmp = value; }
        }

        private int mCurrentResolutionInNanoAmp;
        public int CurrentResolutionInNanoAmp
        {
            get { return mCurrentResolutionInNanoAmp; }
            set { mCurrentResolutionInNanoAmp = value; }
        }

        private int mVoltageRangeInMicroVolt;
        public int VoltageRangeInMicroVolt
        {
            get { return mVoltageRangeInMicroVolt; }
            set { mVoltageRangeInMicroVolt = value; }
        }

        private int mVoltageResolutionInMicroVolt;
        public int VoltageResolutionInMicroVolt
        {
            get { return mVoltageResolutionInMicroVolt; }
            set { mVoltageResolutionInMicroVolt = value; }
        }

        private int mTimeResolutionInNanoSeconds;
        public int TimeResolutionInNanoSeconds
        {
            get { return mTimeResolutionInNanoSeconds; }
            set { mTimeResolutionInNanoSeconds = value; }
        }

        private bool mDownloadChannel1;
        public bool DownloadChannel1
        {
            get { return mDownloadChannel1; }
            set { mDownloadChannel1 = value; }
        }

        private bool mDownloadChannel2;
        public bool DownloadChannel2
        {
            get { return mDownloadChannel2; }
            set { mDownloadChannel2 = value; }
        }

        /// <summary>
        /// One pattern per channel, read by index in every builder method.
        /// </summary>
        private List<OptoStimulatorPattern> mPattern;
        public List<OptoStimulatorPattern> Pattern
        {
            get { return mPattern; }
            private set { mPattern = value; }
        }

        private List<Trigger> mStartTrigger;
        /// <summary>
        /// If serialized data lacks this element, YAXLib leaves the list null instead of failing,
        /// and InitTriggerLists later replaces the null with a filled list.
        /// </summary>
        [YAXLib.YAXErrorIfMissed(YAXLib.YAXExceptionTypes.Ignore, DefaultValue = null)]
        public List<Trigger> StartTrigger
        {
            get { return mStartTrigger; }
            private set { mStartTrigger = value; }
        }

        private List<Trigger> mStopTrigger;
        [YAXLib.YAXErrorIfMissed(YAXLib.YAXExceptionTypes.Ignore, DefaultValue = null)]
        public List<Trigger> StopTrigger
        {
            get { return mStopTrigger; }
            private set { mStopTrigger = value; }
        }
        
        private bool mContinuousMode;
        /// <summary>
        /// A missing element deserializes as false rather than raising an error.
        /// </summary>
        [YAXLib.YAXErrorIfMissed(YAXLib.YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool ContinuousMode
        {
            get { return mContinuousMode; }
            set { mContinuousMode = value; }
        }

        /// <summary>
        /// Defaults to current mode with a range of 1,000,000,000 nA (1 A) in 2,500 nA steps, a
        /// voltage range and resolution of zero, and a time resolution of 1,000,000 ns (1 ms).
        /// </summary>
        public OptoStimulatorProperty() : this(1000000000, 2500, 0, 0, 1000000)
        {
            
        }

        public OptoStimulatorProperty(int currentRangeInNanoAmp, int currentResolutionInNanoAmp, 
            int voltageRangeInMicroVolt, int voltageResolutionInMicroVolt, int timeResolutionInNanoSeconds)
        {
            StimulationType = EnW2100StimulationType.Extended;
            StgMode = EnStgMode.Current;

            CurrentRangeInNanoAmp = currentRangeInNanoAmp;
            CurrentResolutionInNanoAmp = currentResolutionInNanoAmp;
            VoltageRangeInMicroVolt = voltageRangeInMicroVolt;
            VoltageResolutionInMicroVolt = voltageResolutionInMicroVolt;
            TimeResolutionInNanoSeconds = timeResolutionInNanoSeconds;

            DownloadChannel1 = true;
            DownloadChannel2 = false;

            Pattern = new List<OptoStimulatorPattern>();

            ContinuousMode = false;

            // The empty Pattern list must exist before this call, because the call adds the two
            // default channel patterns to it.
            InitTriggerLists();
        }

        /// <summary>
        /// Fills in only missing lists and entries. Existing patterns and triggers are kept, so
        /// repeated calls add nothing.
        /// </summary>
        public void InitTriggerLists()
        {
            if (StartTrigger == null) StartTrigger = new List<Trigger>();
            if (StopTrigger == null) StopTrigger = new List<Trigger>();

            for (int ch = 0; ch < 2; ch++)
            {
                // Count <= ch means channel ch has no entry yet. A list with one pattern gets only
                // a second one, and a list with two or more is left as it is.
                if (Pattern.Count <= ch)
                Pattern.Add(new OptoStimulatorPattern(10000000, 
                    100000000L, 
                    1000000000L, 1,
                    5000000000L, 1,
                    false, 0L));
                if (StartTrigger.Count <= ch) StartTrigger.Add(new Trigger());
                if (StopTrigger.Count <= ch) StopTrigger.Add(new Trigger());
            }
        }

        /// <summary>
        /// Expands every repetition literally, so the list length grows with Repeat times
        /// RepeatPulse. The start delay is added only when requested and positive.
        /// </summary>
        public Tuple<List<long>, List<int>> GenerateUnrolledStimulus(int ch, bool includeStartDelay)
        {
            var duration = new List<long>();
            var pulse = new List<int>();

            if (includeStartDelay)
            {
                long sum = Pattern[ch].StartDelay;
                if (sum > 0)
                {
                    duration.Add(Pattern[ch].StartDelay);
                    pulse.Add(0);
                }
            }

            // A Repeat or RepeatPulse of zero or less skips these loops, leaving at most the start
            // delay.
            for (int i = 0; i < Pattern[ch].Repeat; i++)
            {
                for (int j = 0; j < Pattern[ch].RepeatPulse; j++)
                {
                    AddSinglePulse(ch, duration, pulse);
                    // With StopImmediatelyAfterLastPulse set, the pulse pause after the last pulse
                    // of every burst is dropped, but the pause between bursts is dropped only
                    // after the final burst. For example, Repeat 2 and RepeatPulse 3 give P pp P
                    // pp P Pause P pp P pp P.
                    if (!Pattern[ch].StopImmediatelyAfterLastPulse || j != Pattern[ch].RepeatPulse - 1)
                    {
                        PulsePause(ch, duration, pulse);
                    }
                }
                if (!Pattern[ch].StopImmediatelyAfterLastPulse || i != Pattern[ch].Repeat - 1)
                {
                    Pause(ch, duration, pulse);
                }
            }
            return Tuple.Create(duration, pulse);
        }
        
        /// <summary>
        /// Writes the same sequence as the unrolled form with the start delay included, but
        /// compactly. A repeated block appears once, opened by a (0, 0) entry and closed by (0, n),
        /// where n is its repeat count.
        /// </summary>
        public Tuple<List<long>, List<int>> GenerateStimulus(int ch)
        {
            var duration = new List<long>();
            var pulse = new List<int>();

            long sum = Pattern[ch].StartDelay;
            if (sum > 0)
            {
                duration.Add(Pattern[ch].StartDelay);
                pulse.Add(0);
            }
            if (!Pattern[ch].StopImmediatelyAfterLastPulse)
            {
                if (Pattern[ch].Repeat > 1)
                {
                    // For example, Repeat 3 writes (0, 0), then one burst and its pause, then (0,
                    // 3).
                    duration.Add(0);
                    pulse.Add(0);
                    AddPulse(ch, duration, pulse);
                    Pause(ch, duration, pulse);
                    duration.Add(0);
                    pulse.Add(Pattern[ch].Repeat);
                }
                else
                {
                    AddPulse(ch, duration, pulse);
                    Pause(ch, duration, pulse);
                }
            }
            else
            {
                // The bracketed block runs Repeat - 1 times, and one last burst follows with no
                // pause after it. This matches the unrolled form, where only the final burst lacks
                // its trailing pause.
                if (Pattern[ch].Repeat > 1)
                {
                    duration.Add(0);
                    pulse.Add(0);
                    AddPulse(ch, duration, pulse);
                    Pause(ch, duration, pulse);
                    duration.Add(0);
                    pulse.Add(Pattern[ch].Repeat-1);
                }
                AddPulse(ch, duration, pulse);
            }
            return Tuple.Create(duration, pulse);
        }
        
        /// <summary>
        /// Writes one burst of RepeatPulse pulses using the same markers, which nest inside the
        /// outer block's markers. With the stop flag set and RepeatPulse 3, it writes (0, 0), a
        /// pulse, a pulse pause, (0, 2), and then a last pulse with no pause.
        /// </summary>
        private void AddPulse(int ch, List<long> duration, List<int> pulse)
        {
            if (Pattern[ch].StopImmediatelyAfterLastPulse)
            {
                if (Pattern[ch].RepeatPulse > 1)
                {
                    duration.Add(0);
                    pulse.Add(0);
                    AddSinglePulse(ch, duration, pulse);
                    PulsePause(ch, duration, pulse);
                    duration.Add(0);
                    pulse.Add(Pattern[ch].RepeatPulse - 1);
                }
                AddSinglePulse(ch, duration, pulse);
            }
            else
            {
                // Without the stop flag, every pulse, including the last, is followed by its pulse
                // pause, so the full RepeatPulse is the count.
                if (Pattern[ch].RepeatPulse > 1)
                {
                    duration.Add(0);
                    pulse.Add(0);
                    AddSinglePulse(ch, duration, pulse);
                    PulsePause(ch, duration, pulse);
                    duration.Add(0);
                    pulse.Add(Pattern[ch].RepeatPulse);
                }
                else
                {
                    AddSinglePulse(ch, duration, pulse);
                    PulsePause(ch, duration, pulse);
                }
            }
        }
        
        /// <summary>
        /// Pause entries carry the value 0. A DurationPause of zero or less adds nothing, so no
        /// zero-length step is written.
        /// </summary>
        private void Pause(int ch, List<long> duration, List<int> pulse)
        {
            long pause = Pattern[ch].DurationPause;
            if (pause > 0)
            {
                duration.Add(pause);
                pulse.Add(0);
            }
        }
		
		/// <summary>
		/// Follows the same rule as Pause, for the gap between pulses within a burst.
		/// </summary>
		private void PulsePause(int ch, List<long> duration, List<int> pulse)
        {
            long pause = Pattern[ch].DurationPulsePause;
            if (pause > 0)
            {
                duration.Add(pause);
                pulse.Add(0);
            }
        }
        
        /// <summary>
        /// The amplitude goes into the value list at the same index as the pulse duration.
        /// </summary>
        private void AddSinglePulse(int ch, List<long> duration, List<int> pulse)
        {
            duration.Add(Pattern[ch].DurationPulse);
            pulse.Add(Pattern[ch].AmplitudePulse);
        }
    }
}
