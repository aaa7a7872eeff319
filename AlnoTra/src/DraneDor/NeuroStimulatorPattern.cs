using YAXLib;

namespace AlnoTra.DraneDor
{
    /// <summary>
    /// Describes a single pattern loop for one channel
    /// of the W2100 stimulation unit.
    /// </summary>
    public class NeuroStimulatorPattern
    {
        // Caution: do not rename the public properties of this class
        // because Yaxlib is only able to persist their private names!
        #region Properties

        private int mAmplitudePulse;
        /// <summary>
        /// Gets or sets the amplitude of a stimulation pulse in current range.
        /// </summary>
        public int AmplitudePulse
        {
            get { return this.mAmplitudePulse; }
            set { this.mAmplitudePulse = value; }
        }

        /// <summary>
        /// A biphasic pulse outputs this duration twice, once per phase. For example, 200000 ns
        /// becomes 400 µs of output.
        /// </summary>
        private long mDurationPulse;
        /// <summary>
        /// Gets or sets the duration of a stimulation pulse in nano seconds.
        /// </summary>
        public long DurationPulse
        {
            get { return this.mDurationPulse; }
            set { this.mDurationPulse = value; }
        }

        private long mDurationPulsePause;
        /// <summary>
        /// Gets or sets the duration of the pause after a stimulation pulse in nano seconds.
        /// </summary>
        public long DurationPulsePause
        {
            get { return this.mDurationPulsePause; }
            set { this.mDurationPulsePause = value; }
        }

        /// <summary>
        /// Each repetition adds one pulse, followed by a DurationPulsePause entry when that
        /// duration is above 0. A value of 0 or less yields no pulses.
        /// </summary>
        private int mRepeatPulse;
        /// <summary>
        /// Gets or sets the number of times that each stimulation pulse is output.
        /// </summary>
        public int RepeatPulse
        {
            get { return this.mRepeatPulse; }
            set { this.mRepeatPulse = value; }
        }

        private long mDurationPause;
        /// <summary>
        /// Gets or sets the duration of a pause that succeeds a pulse group.
        /// </summary>
        public long DurationPause
        {
            get { return this.mDurationPause; }
            set { this.mDurationPause = value; }
        }

        private int mRepeat;
        /// <summary>
        /// Gets or sets the number of times that a pulse group will be output.
        /// </summary>
        public int Repeat
        {
            get { return this.mRepeat; }
            set { this.mRepeat = value; }
        }

        /// <summary>
        /// Gets or sets the option whether the last pause of a pulse group twill be omitted or not.
        /// Using this option, biphasic pulses with short time distance between two repetitions are possible.
        /// </summary>
        private bool mStopImmediatelyAfterLastPulse;
        /// <summary>
        /// Both generators read this flag. When set, the pause after the last pulse of each train
        /// is dropped, and so is the group pause after the final repetition.
        /// </summary>
        public bool StopImmediatelyAfterLastPulse
        {
            get { return this.mStopImmediatelyAfterLastPulse; }
            set { this.mStopImmediatelyAfterLastPulse = value; }
        }

        /// <summary>
        /// Files written before this property existed still load, and the ignored missing element
        /// leaves it false.
        /// </summary>
        private bool mInvertPulse;
        /// <summary>
        /// Gets or sets the option whether the stimulation pulse form is inverted or not.
        /// </summary>
        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool InvertPulse
        {
            get { return this.mInvertPulse; }
            set { this.mInvertPulse = value; }
        }

        private bool mMonoPhasicPulse;
        /// <summary>
        /// Gets or sets the option whether the stimulation pulse form is monophasic or not.
        /// </summary>
        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool MonoPhasicPulse
        {
            get { return this.mMonoPhasicPulse; }
            set { this.mMonoPhasicPulse = value; }
        }
        #endregion

        /// <summary>
        /// A value of 0 or less adds no delay entry in either generator. Older files without this
        /// element load with 0.
        /// </summary>
        private long mStartDelay;
        /// <summary>
        /// Gets or sets the duration delay before the first pulse is given in nano seconds.
        /// </summary>
        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        public long StartDelay
        {
            get { return this.mStartDelay; }
            set { this.mStartDelay = value; }
        }

        /// <summary>
        /// Initializes an instance of <see cref="NeuroStimulatorPattern"/>.
        /// </summary>
        public NeuroStimulatorPattern()
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="NeuroStimulatorPattern"/>.
        /// </summary>
        public NeuroStimulatorPattern(int amplitudePulse, long durationPulse, long durationPulsePause, int repeatPulse, long durationPause, int repeat, bool stopImmediatelyAfterLastPulse, long startDelay, bool invertPulse, bool monoPhasicPulse)
        {
            this.AmplitudePulse = amplitudePulse;
            this.DurationPulse = durationPulse;
            this.DurationPulsePause = durationPulsePause;
            this.RepeatPulse = repeatPulse;
            this.DurationPause = durationPause;
            this.Repeat = repeat;
            this.StopImmediatelyAfterLastPulse = stopImmediatelyAfterLastPulse;
            this.StartDelay = startDelay;
            this.InvertPulse = invertPulse;
            this.MonoPhasicPulse = monoPhasicPulse;
        }

        /// <summary>
        /// Sets the pulse forms <see cref="InvertPulse"/> (amplitude polarity) and <see cref="MonoPhasicPulse"/> (bipolar phases) by the <see cref="enPulseForm"/> parameter.
        /// </summary>
        /// <param name="pulseForm"></param>
        public void SetPulseForm(enPulseForm pulseForm)
        {
            // The two flags encode four pulse forms: InvertPulse puts the positive phase first,
            // and MonoPhasicPulse drops the second phase. GetPulseForm reverses this mapping, so a
            // form set here reads back unchanged.
            this.InvertPulse = pulseForm == enPulseForm.BiphasicPosNeg || pulseForm == enPulseForm.MonophasicPos;
            this.MonoPhasicPulse = pulseForm == enPulseForm.MonophasicNeg || pulseForm == enPulseForm.MonophasicPos;
        }

        /// <summary>
        /// Returns the pulse form based on the settings of <see cref="InvertPulse"/> (amplitude polarity) and <see cref="MonoPhasicPulse"/> (bipolar phases) as an <see cref="enPulseForm"/> enum.
        /// </summary>
        /// <returns></returns>
        public enPulseForm GetPulseForm()
        {
            // InvertPulse decides polarity, then MonoPhasicPulse decides the phase count. Together
            // they give BiphasicPosNeg, MonophasicPos, BiphasicNegPos or MonophasicNeg.
            if (this.InvertPulse)
            {
                if (this.MonoPhasicPulse)
                    return enPulseForm.MonophasicPos;
                else
                    return enPulseForm.BiphasicPosNeg;
            }
            if (this.MonoPhasicPulse)
                return enPulseForm.MonophasicNeg;
            else
                return enPulseForm.BiphasicNegPos;
        }

    }

}
