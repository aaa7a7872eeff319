using System;
using System.Collections.Generic;
using Branelor.DeviceTools;
using AlnoTra.DraneDor;
using YAXLib;

namespace AlnoTra.DraneDor
{
    /// <summary>
    /// Transports the parameters for a single stimulation channel
    /// of the W2100(A) stimulation unit.
    /// </summary>
    // Caution: do not rename the public properties of this class
    // because Yaxlib is only able to persist their private names!
    public class NeuroStimulatorProperty
    {

        private EnW2100StimulationType mStimulationType;
        /// <summary>
        /// Gets or sets the active stimulation type.
        /// </summary>
        public EnW2100StimulationType StimulationType
        {
            get { return this.mStimulationType; }
            set { this.mStimulationType = value; }
        }

        private EnStgMode mStgMode;

        public EnStgMode StgMode
        {
            get { return this.mStgMode; }
            set { this.mStgMode = value; }
        }


        private int mCurrentRangeInNanoAmp;
        /// <summary>
        /// Gets or sets the stimulation current range in nano amperes.
        /// </summary>
        public int CurrentRangeInNanoAmp
        {
            get { return this.mCurrentRangeInNanoAmp; }
            set { this.mCurrentRangeInNanoAmp = value; }
        }

        private int mCurrentResolutionInNanoAmp;
        /// <summary>
        /// Gets or sets the stimulation current resolution in nano amperes.
        /// </summary>
        public int CurrentResolutionInNanoAmp
        {
            get { return this.mCurrentResolutionInNanoAmp; }
            set { this.mCurrentResolutionInNanoAmp = value; }
        }

        private int mVoltageRangeInMicroVolt;
        /// <summary>
        /// Gets or sets the stimulation voltage range in micro volt.
        /// </summary>
        public int VoltageRangeInMicroVolt
        {
            get { return this.mVoltageRangeInMicroVolt; }
            set { this.mVoltageRangeInMicroVolt = value; }
        }

        private int mVoltageResolutionInMicroVolt;
        /// <summary>
        /// Gets or sets the stimulation voltage resolution in micro volt.
        /// </summary>
        public int VoltageResolutionInMicroVolt
        {
            get { return this.mVoltageResolutionInMicroVolt; }
            set { this.mVoltageResolutionInMicroVolt = value; }
        }

        /// <summary>
        /// Gets or sets the time resolution in nano seconds.
        /// </summary>
        private int mTimeResolutionInNanoSeconds;

        public int TimeResolutionInNanoSeconds
        {
            get { return this.mTimeResolutionInNanoSeconds; }
            set { this.mTimeResolutionInNanoSeconds = value; }
        }


        private bool mDownloadChannel1;
        /// <summary>
        /// Gets or sets the option whether to download pattern data to stimulator stack for channel 1, or not.
        /// </summary>
        public bool DownloadChannel1
        {
            get { return this.mDownloadChannel1; }
            set { this.mDownloadChannel1 = value; }
        }

        private bool mDownloadChannel2;
        /// <summary>
        /// Gets or sets the option whether to download pattern data to stimulator stack for channel 2, or not.
        /// </summary>
        public bool DownloadChannel2
        {
            get { return this.mDownloadChannel2; }
            set { this.mDownloadChannel2 = value; }
        }

        private List<NeuroStimulatorPattern> mPattern;
        /// <summary>
        /// Gets the stimulation pattern list.
        /// </summary>
        public List<NeuroStimulatorPattern> Pattern
        {
            get { return this.mPattern; }
            // The setter is private, so code outside this class can change the list contents but
            // cannot replace the list.
            private set { this.mPattern = value; }
        }

        /// <summary>
        /// Gets or sets the collection of start trigger lists.
        /// </summary>
        /// <remarks>
        /// Must stay at index 3 of all collections which are read with YaXLib.
        /// </remarks>
        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public List<Trigger> StartTrigger { get; set; }

        /// <summary>
        /// Gets or sets the collection of stop trigger lists.
        /// </summary>
        /// <remarks>
        /// Must stay at index 4 of all collections which are read with YaXLib.
        /// </remarks>
        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public List<Trigger> StopTrigger { get; set; }

        /// <summary>
        /// Gets or sets the option use continuous stimulation mode.
        /// </summary>
        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool ContinuousMode { get; set; }
        


        /// <summary>
        /// Initializes an instance of <see cref="NeuroStimulatorProperty"/> with default parameter values.
        /// </summary>
        public NeuroStimulatorProperty() :
            this(10000000, 311, 0, 0, 40000)
        { }

        /// <summary>
        /// Initializes a new instance of <see cref="NeuroStimulatorProperty"/>.
        /// </summary>
        /// <param name="currentRangeInNanoAmp">Total current.</param>
        /// <param name="currentResolutionInNanoAmp">Minimal current steps.</param>
        /// <param name="voltageRangeInMicroVolt">Total voltage. Set zero for current stimulation.</param>
        /// <param name="voltageResolutionInMicroVolt">Minimal voltage step. Set zero for current stimulation.</param>
        /// <param name="timeResolutionInNanoSeconds">Time step: should be 4 for all ranges but 220 for 1µA and 200 for 10µA.</param>
        public NeuroStimulatorProperty(int currentRangeInNanoAmp, int currentResolutionInNanoAmp, int voltageRangeInMicroVolt, int voltageResolutionInMicroVolt, int timeResolutionInNanoSeconds)
        {
            // Voltage range and resolution default to 0, which matches current stimulation as the
            // parameter notes require.
            this.StimulationType = EnW2100StimulationType.CurrentStimulation;
            this.StgMode = EnStgMode.Current;
            this.CurrentRangeInNanoAmp = currentRangeInNanoAmp;
            this.CurrentResolutionInNanoAmp = currentResolutionInNanoAmp;
            this.VoltageRangeInMicroVolt = voltageRangeInMicroVolt;
            this.VoltageResolutionInMicroVolt = voltageResolutionInMicroVolt;
            this.TimeResolutionInNanoSeconds = timeResolutionInNanoSeconds;
            this.DownloadChannel1 = true;
            this.DownloadChannel2 = false;
            this.Pattern = new List<NeuroStimulatorPattern>();
            this.ContinuousMode = false;
            // Fill the lists with default values, used in previous versions of the stimulator.
            // This is needed, since some collections are saved by their index within the
            // settings file. Does not work, if some collections are empty.
            InitTriggerLists();
        }

        /// <summary>
        /// Initializes the pattern and trigger lists. Calling this is recommended after deserialization.
        /// </summary>
        public void InitTriggerLists()
        {
            // Only missing lists and entries are filled in. Existing patterns and triggers are
            // kept, so repeated calls add nothing.
            if (this.StartTrigger == null) this.StartTrigger = new List<Trigger>();
            if (this.StopTrigger == null) this.StopTrigger = new List<Trigger>();
            // This ensures one pattern, start trigger and stop trigger per channel, for two
            // channels. Generators index Pattern by channel, so ch must be 0 or 1 after
            // construction.
            for (int i = 0; i < 2; i++)
            {
                if (Pattern.Count <= i)
                Pattern.Add(new NeuroStimulatorPattern(
                    100000,     // 100 µA
                    200000,     // 200µs
                    10000000,   // 10ms
                    1,          // repeat pulse 1x
                    10000000000,// 10s
                    1,          // repeat pattern 1x
                    false,      // do not stop immediately
                    0,          // zero start delay
                    false,      // no pulse inversion
                    false));    // no mono phasic

                if (StartTrigger.Count <= i) StartTrigger.Add(new Trigger());
                if (StopTrigger.Count <= i) StopTrigger.Add(new Trigger());
            }
        }

        /// <summary>
        /// Generate an unrolled stimulation sequence.
        /// </summary>
        /// <param name="ch">Channel index.</param>
        /// <param name="includeStartDelay">Include the start delay in pattern calculation.</param>
        /// <returns></returns>
        public Tuple<List<long>, List<int>> GenerateUnrolledStimulus(int ch, bool includeStartDelay)
        {
            List<long> duration = new List<long>();
            List<int> pulse = new List<int>();
            if (includeStartDelay)
            {
                // The loop body always ends with break, so at most one delay entry with amplitude
                // 0 is added.
                while (Pattern[ch].StartDelay > 0)
                {
                    duration.Add(Pattern[ch].StartDelay);
                    pulse.Add(0);
                    break;
                }
            }

            // overall repetitions
            for (int j = 0; j < Pattern[ch].Repeat; j++)
            {
                // pulse train
                for (int i = 0; i < Pattern[ch].RepeatPulse; i++)
                {
                    AddPulse(ch, duration, pulse);
                    // Only the pause after the last pulse of a train is suppressed, and only when
                    // the stop flag is set.
                    if (!Pattern[ch].StopImmediatelyAfterLastPulse || (i != Pattern[ch].RepeatPulse - 1))
                    {
                        AddPausePulse(ch, duration, pulse);
                    }
                }
                // pause between stimulation cycles
                if (Pattern[ch].StopImmediatelyAfterLastPulse && j == Pattern[ch].Repeat - 1)
                    continue;
                AddPause(ch, duration, pulse);
            }
            // Both lists always have equal length, since each step adds one duration and one
            // amplitude together.
            return Tuple.Create(duration, pulse);
        }

        /// <summary>
        /// Generate a compressed stimulation sequence.
        /// </summary>
        /// <param name="ch">Channel index</param>
        /// <returns></returns>
        public Tuple<List<long>, List<int>> GenerateStimulus(int ch)
        {
            List<long> duration = new List<long>();
            List<int> pulse = new List<int>();

            // A delay of 0 or less adds nothing, so the sequence starts directly with the pattern.
            if (Pattern[ch].StartDelay > 0)
            {
                duration.Add(Pattern[ch].StartDelay);

                // enforce new start loop by setting the current to 0
                pulse.Add(0);
            }

            // Loops use zero-duration marker entries. An entry with duration 0 and pulse 0 opens a
            // loop, and an entry with duration 0 whose pulse value is a count closes it with that
            // repeat count.
            if (Pattern[ch].StopImmediatelyAfterLastPulse)
            {
                // The outer loop runs Repeat - 1 times with the group pause included. The last
                // group follows outside the loop with no trailing pause. For example, Repeat = 3
                // gives two looped groups plus one bare group.
                if (Pattern[ch].Repeat > 1)
                {
                    duration.Add(0);
                    pulse.Add(0);
                    // defines repeats
                    AddPulseTrain(ch, duration, pulse);
                    AddPause(ch, duration, pulse);
                    // defines a pause with zero amplitude that separates the start triggers 
                    duration.Add(0);
                    // The count is Repeat - 1 because the final group is appended separately
                    // below.
                    pulse.Add(Pattern[ch].Repeat - 1);
                }
                // pulse train
                AddPulseTrain(ch, duration, pulse);
            }
            else
            {
                // defines repeats
                if (Pattern[ch].Repeat > 1)
                {
                    duration.Add(0);
                    pulse.Add(0);
                    // defines repeats
                    AddPulseTrain(ch, duration, pulse);
                    AddPause(ch, duration, pulse);
                    // defines a pause with zero amplitude that separates the start triggers 
                    duration.Add(0);
                    // Every group here keeps its pause, so the loop covers all Repeat groups.
                    pulse.Add(Pattern[ch].Repeat);
                }
                else
                {
                    // pulse train
                    AddPulseTrain(ch, duration, pulse);
                    // pause after the end
                    AddPause(ch, duration, pulse);
                }
            }
            return Tuple.Create(duration, pulse);
        }

        /// <summary>
        /// Adds a pulse train.
        /// Last pause is omitted if <see cref="NeuroStimulatorPattern.StopImmediatelyAfterLastPulse"/> is set.
        /// </summary>
        private void AddPulseTrain(int ch, List<long> duration, List<int> pulse)
        {
            // With the stop flag set, the loop covers RepeatPulse - 1 pulse-plus-pause pairs and a
            // final lone pulse follows. For example, RepeatPulse = 3 yields three pulses but only
            // two pauses.
            if (Pattern[ch].StopImmediatelyAfterLastPulse)
            {
                if (Pattern[ch].RepeatPulse > 1)
                {
                    duration.Add(0);
                    pulse.Add(0);
                    AddPulse(ch, duration, pulse);
                    AddPausePulse(ch, duration, pulse);
                    duration.Add(0);
                    // This closes the inner loop. AddPulse writes no zero-duration entries, so
                    // markers nest correctly inside an outer loop.
                    pulse.Add(Pattern[ch].RepeatPulse - 1);
                    AddPulse(ch, duration, pulse);
                }
                else
                {
                    AddPulse(ch, duration, pulse);
                }
            }
            else
            {
                if (Pattern[ch].RepeatPulse > 1)
                {
                    duration.Add(0);
                    pulse.Add(0);
                    AddPulse(ch, duration, pulse);
                    AddPausePulse(ch, duration, pulse);
                    duration.Add(0);
                    pulse.Add(Pattern[ch].RepeatPulse);
                }
                else
                {
                    AddPulse(ch, duration, pulse);
                    AddPausePulse(ch, duration, pulse);
                }
            }
        }
        /// <summary>
        /// Adds a pause after the pulse train.
        /// </summary>
        private void AddPause(int ch, List<long> duration, List<int> pulse)
        {
            long d = Pattern[ch].DurationPause;
            // A pause of 0 or less adds no entry. A zero-length entry with pulse 0 would have the
            // same form as a loop-start marker.
            if (d > 0)
            {
                duration.Add(d);
                pulse.Add(0);
            }    
        }
        /// <summary>
        /// Adds a pause after each individual pulse.
        /// </summary>
        private void AddPausePulse(int ch, List<long> duration, List<int> pulse)
        {
            long d = Pattern[ch].DurationPulsePause;
            // A pulse pause of 0 or less is skipped for the same reason, so a pulse can be
            // followed directly by the next one.
            if (d > 0)
            {
                duration.Add(d);
                pulse.Add(0);
            }
        }
        /// <summary>
        /// Adds a single pulse.
        /// </summary>
        private void AddPulse(int ch, List<long> duration, List<int> pulse)
        {
            // Inverted pulses start with the positive phase. Otherwise the negative phase comes
            // first. Biphasic pulses append the mirrored phase with equal duration.
            if (Pattern[ch].InvertPulse)
            {
                // first semi-period depends on MonoPhasic parameter
                duration.Add(Pattern[ch].DurationPulse);
                pulse.Add(Pattern[ch].AmplitudePulse);
                if (Pattern[ch].MonoPhasicPulse)
                {
                    // if mono phasic then return here
                    return;
                }
                // second semi-period with opposite polarity
                duration.Add(Pattern[ch].DurationPulse);
                pulse.Add(-Pattern[ch].AmplitudePulse);
            }
            else
            {
                // first semi-period depends on MonoPhasic parameter
                duration.Add(Pattern[ch].DurationPulse);
                pulse.Add(-Pattern[ch].AmplitudePulse);
                if (Pattern[ch].MonoPhasicPulse)
                {
                    // if mono phasic then return here
                    return;
                }
                // second semi-period with opposite polarity
                duration.Add(Pattern[ch].DurationPulse);
                pulse.Add(Pattern[ch].AmplitudePulse);
            }
        }
    }

}
