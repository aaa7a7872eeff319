/*
 * Backs a WPF view for setting up two stimulation channels and an input-output curve, turning
 * bound screen values into the nanosecond and nanoamp numbers kept in NeuroStimulatorProperty and
 * IoCurveProperty. Each channel property reads or writes Pattern[0] or Pattern[1], and each setter
 * that changes the waveform raises StimulusData1 or StimulusData2 so the chart pulls a freshly
 * built series from GetDataFromNeuroStimulus. Times entered with a selectable unit go through a
 * Units wrapper and are snapped to the device time resolution by GetValidTimeStep before they are
 * stored in the pattern. The I-O curve part keeps string lists of selectable amplitudes beside the
 * model's integer lists and keeps the chosen minimum below the chosen maximum. Assigning
 * NeuroStimulatorProperty re-seeds the wrappers, clamps amplitudes with CheckLimits and then
 * raises the bound names.
 */
using Branelor.DeviceTools;
using GalteLio.UserInteraction;
using SciChart.Charting.Model.DataSeries;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using WpfTools.MVVM;

namespace AlnoTra.DraneDor
{
    /// <summary>
    /// The digit at the end of a property name picks the channel: 1 maps to index 0 and 2 to index
    /// 1 of the Pattern, StartTrigger and StopTrigger arrays.
    /// </summary>
    internal class NeuroStimulatorCtrlViewModel : ViewModelBase
    {
        #region Fields
        
        /// <summary>
        /// Shared model for both channels; most getters read it directly, so its values are what
        /// the rest of the program sees, while the Units fields below hold a second copy of some
        /// times for display.
        /// </summary>
        private NeuroStimulatorProperty neuroStimulatorProperty;
        private EnW2100StimulationType stimulationType;
        /// <summary>
        /// Units wrappers for the times that have a selectable unit; the getters for these times
        /// read the wrapper and not the pattern, so every setter has to copy TimeInNanoSeconds back
        /// into the matching Pattern entry to keep the two in step.
        /// </summary>
        private readonly Units durationPulsePause1;
        private readonly Units durationPulsePause2;
        private readonly Units durationPause1;
        private readonly Units durationPause2;
        /// <summary>
        /// Static, so all instances share one list and each new instance replaces it; the
        /// NeuroStimulatorProperty setter finds items by their PulseForm value, not by reference,
        /// so it still finds a match after a replacement.
        /// </summary>
        private static List<PulseFormGuiItem> availablePulseForms;
        private PulseFormGuiItem selectedPulseForm1;
        private PulseFormGuiItem selectedPulseForm2;
        private readonly Units startDelay1;
        private bool displayStartDelay1;
        private readonly Units startDelay2;
        private bool displayStartDelay2;
        /// <summary>
        /// String copies of the I-O curve amplitude choices for the views;
        /// UpdateIoCurveAvailablePulseAmplitudes can add entries here that the integer lists in
        /// IoCurveProperty do not have.
        /// </summary>
        private ObservableCollection<string> ioCurveAvailableMinPulseAmplitudes;
        private ObservableCollection<string> ioCurveAvailableMaxPulseAmplitudes;
        private IoCurveProperty ioCurveProperty;
        private PulseFormGuiItem selectedPulseFormIoCurve;
        private int currentTabIndex;
        /// <summary>
        /// Starts at zero and is changed only through DisplaySampleRate; DisplaySampleRateWarning
        /// divides by it.
        /// </summary>
        private decimal displaySampleRate;
        /// <summary>
        /// Passed to GetAvailableTriggerAS for both the start mode list and the stop mode list.
        /// </summary>
        private bool isFeedbackAsStartModeEnabled;
        #endregion Fields

        #region Properties

        public NeuroStimulatorProperty NeuroStimulatorProperty
        {
            get
            {
                return neuroStimulatorProperty;
            }

            // Replacing the whole property object, for example when loaded from a file, has to
            // re-seed every Units wrapper from the new pattern. Those wrappers keep their own copy
            // of each time, and the getters read the wrapper rather than the pattern. CheckLimits
            // runs before the notifications, so the clamped amplitudes are the ones the bindings
            // read back. The selected pulse forms are taken from the new pattern as well.
            set
            {
                if (neuroStimulatorProperty != value)
                {
                    neuroStimulatorProperty = value;

                    // update all the dependent properties
                    this.durationPulsePause1.TimeInNanoSeconds = neuroStimulatorProperty.Pattern[0].DurationPulsePause;
                    this.durationPulsePause2.TimeInNanoSeconds = neuroStimulatorProperty.Pattern[1].DurationPulsePause;
                    this.durationPause1.TimeInNanoSeconds = neuroStimulatorProperty.Pattern[0].DurationPause;
                    this.durationPause2.TimeInNanoSeconds = neuroStimulatorProperty.Pattern[1].DurationPause;
                    this.startDelay1.TimeInNanoSeconds = neuroStimulatorProperty.Pattern[0].StartDelay;
                    this.startDelay2.TimeInNanoSeconds = neuroStimulatorProperty.Pattern[1].StartDelay;
                    this.selectedPulseForm1 = availablePulseForms.First(item => item.PulseForm == neuroStimulatorProperty.Pattern[0].GetPulseForm());
                    this.selectedPulseForm2 = availablePulseForms.First(item => item.PulseForm == neuroStimulatorProperty.Pattern[1].GetPulseForm());
                    CheckLimits();

                    OnChanged("AmplitudePulse1");
                    OnChanged("AmplitudePulse2");
                    OnChanged("DurationPulse1");
                    OnChanged("DurationPulse2");
                    OnChanged("DurationPulsePause1");
                    OnChanged("DurationPulsePause2");
                    OnChanged("DurationPulsePause1Unit");
                    OnChanged("DurationPulsePause2Unit");
                    OnChanged("StartDelay1");
                    OnChanged("StartDelay2");
                    OnChanged("AvailableStartDelayUnits1");
                    OnChanged("AvailableStartDelayUnits2");
                    OnChanged("SelectedStartDelayUnit1");
                    OnChanged("SelectedStartDelayUnit2");
                    OnChanged("RepeatPulse1");
                    OnChanged("RepeatPulse2");
                    OnChanged("DurationPause1");
                    OnChanged("DurationPause2");
                    OnChanged("DurationPause1Unit");
                    OnChanged("DurationPause2Unit");
                    OnChanged("Repeat1");
                    OnChanged("Repeat2");
                    OnChanged("StopImmediatelyAfterLastPulse1");
                    OnChanged("StopImmediatelyAfterLastPulse2");
                    OnChanged("ShowDownloadChannel1");
                    OnChanged("ShowDownloadChannel2");
                    OnChanged("AvailablePulseFormsItems");
                    OnChanged("SelectedPulseFormItem1");
                    OnChanged("SelectedPulseFormItem2");
                    OnChanged("PulseForm1");
                    OnChanged("PulseForm2");
                    OnChanged("StimulusData1");
                    OnChanged("StimulusData2");
                    OnChanged("AvailableStartModes");
                    OnChanged("StartMode1");
                    OnChanged("StartMode2");
                    OnChanged("AvailableStopModes");
                    OnChanged("StopMode1");
                    OnChanged("StopMode2");
                    OnChanged("MaxAmplitude");
                }
            }
        }

        /// <summary>
        /// Write-only; the stored value is used only to decide IsNeuroStimulationVisible.
        /// </summary>
        public EnW2100StimulationType StimulationType
        {
            set
            {
                stimulationType = value;
                OnChanged("IsNeuroStimulationVisible");
            }
        }

        public Visibility IsNeuroStimulationVisible
        {
            get
            {
                return this.stimulationType == EnW2100StimulationType.Neuro ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool AllowUserEditSettings
        {
            get
            {
                return allowUserEditSettings;
            }

            set
            {
                allowUserEditSettings = value;
                OnChanged("AllowUserEditSettings");
            }
        }

        /// <summary>
        /// Flag to allow the user to edit the settings or only view them (e.g. stimulating).
        /// </summary>
        private bool allowUserEditSettings = true;
        #endregion Properties

        public NeuroStimulatorCtrlViewModel()
        {
            // The field is assigned directly instead of through the property, because the property
            // setter writes into the Units wrappers, which are still null at this point and would
            // throw.
            neuroStimulatorProperty = new NeuroStimulatorProperty();
            // IniAvailableMaxMinPulseAmplitudes on the next line reads this object, so it has to
            // be assigned first.
            this.IoCurveProperty = new IoCurveProperty();
            IniAvailableMaxMinPulseAmplitudes();

            // Initialize standard properties
            availablePulseForms = CreateAvailablePulseForms();
            selectedPulseForm1 = availablePulseForms[0];
            selectedPulseForm2 = availablePulseForms[0];
            // Starts the curve on the first list entry, whatever pulse form the new
            // IoCurveProperty holds.
            selectedPulseFormIoCurve = AvailablePulseFormsItems[0];

            // Initialize form properties
            this.durationPulsePause1 = CreateUnitsTimeLow();
            this.durationPulsePause2 = CreateUnitsTimeLow();
            this.durationPause1 = CreateUnitsTimeHigh();
            this.durationPause2 = CreateUnitsTimeHigh();
            this.startDelay1 = CreateUnitsTimeOffset();
            this.startDelay2 = CreateUnitsTimeOffset();
            this.durationPulsePause1.TimeInNanoSeconds = neuroStimulatorProperty.Pattern[0].DurationPulsePause;
            this.durationPulsePause2.TimeInNanoSeconds = neuroStimulatorProperty.Pattern[1].DurationPulsePause;
            this.durationPause1.TimeInNanoSeconds = neuroStimulatorProperty.Pattern[0].DurationPause;
            this.durationPause2.TimeInNanoSeconds = neuroStimulatorProperty.Pattern[1].DurationPause;
            this.startDelay1.TimeInNanoSeconds = neuroStimulatorProperty.Pattern[0].StartDelay;
            this.startDelay2.TimeInNanoSeconds = neuroStimulatorProperty.Pattern[1].StartDelay;

            CurrentTabIndex = 0;

            // Going through the properties rather than the fields also raises StimulusData1 and
            // StimulusData2.
            DisplayStartDelay1 = true;
            DisplayStartDelay2 = true;
            // Set on the field, so no change is raised; the trigger lists read it when they are
            // next requested.
            isFeedbackAsStartModeEnabled = true;
        }

        #region Methods

        /// <summary>
        /// Each factor is the number of nanoseconds in one unit, so 2 in ms stands for 2 ×
        /// 1,000,000 = 2,000,000 ns.
        /// </summary>
        private Units CreateUnitsTimeLow()
        {
            Units availableTimeUnits = new Units();
            availableTimeUnits.Add(new Unit("s", 1000000000));
            availableTimeUnits.Add(new Unit("ms", 1000000));
            availableTimeUnits.Add(new Unit("µs", 1000));
            return availableTimeUnits;
        }

        /// <summary>
        /// Builds the same s, ms and µs list as CreateUnitsTimeLow; it is used for DurationPause1
        /// and DurationPause2.
        /// </summary>
        private Units CreateUnitsTimeHigh()
        {
            Units availableTimeUnits = new Units();
            availableTimeUnits.Add(new Unit("s", 1000000000));
            availableTimeUnits.Add(new Unit("ms", 1000000));
            availableTimeUnits.Add(new Unit("µs", 1000));
            return availableTimeUnits;
        }

        /// <summary>
        /// Puts minutes (60 × 1,000,000,000 ns) ahead of the other units for the start delays; that
        /// factor does not fit in an int, so the literal is a long.
        /// </summary>
        private Units CreateUnitsTimeOffset()
        {
            Units availableTimeUnits = new Units();
            availableTimeUnits.Add(new Unit("min", 60000000000));
            availableTimeUnits.Add(new Unit("s", 1000000000));
            availableTimeUnits.Add(new Unit("ms", 1000000));
            availableTimeUnits.Add(new Unit("µs", 1000));
            return availableTimeUnits;
        }

        /// <summary>
        /// Returns new items on every call; the order fixes what index 0 is, and the constructor
        /// uses index 0 as the default for both channels and the curve.
        /// </summary>
        private List<PulseFormGuiItem> CreateAvailablePulseForms()
        {
            return new List<PulseFormGuiItem>()
            {
                new PulseFormGuiItem(enPulseForm.BiphasicNegPos),
                new PulseFormGuiItem(enPulseForm.BiphasicPosNeg),
                new PulseFormGuiItem(enPulseForm.MonophasicNeg),
                new PulseFormGuiItem(enPulseForm.MonophasicPos)
            };
        }

        #region Stimulus

        /// <summary>
        /// When false, StimulusData1 returns an empty series and the chart for channel 1 is blank;
        /// the flag itself is stored in the model.
        /// </summary>
        public bool ShowDownloadChannel1
        {
            get
            {
                return this.NeuroStimulatorProperty.DownloadChannel1;
            }

            set
            {
                if (this.NeuroStimulatorProperty.DownloadChannel1 != value)
                {
                    this.NeuroStimulatorProperty.DownloadChannel1 = value;
                    OnChanged("StimulusData1");
                }
            }
        }

        public bool ShowDownloadChannel2
        {
            get
            {
                return this.NeuroStimulatorProperty.DownloadChannel2;
            }

            set
            {
                if (this.NeuroStimulatorProperty.DownloadChannel2 != value)
                {
                    this.NeuroStimulatorProperty.DownloadChannel2 = value;
                    OnChanged("StimulusData2");
                }
            }
        }

        /// <summary>
        /// Always 0; it is the lower bound that goes with MaxAmplitude.
        /// </summary>
        public long MinAmplitude
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Integer division to microamps, so 1,500,900 nA gives 1500; within this class only the
        /// NeuroStimulatorProperty setter raises a change for it.
        /// </summary>
        public long MaxAmplitude
        {
            get
            {
                return this.neuroStimulatorProperty.CurrentRangeInNanoAmp / 1000;
            }
        }

        /// <summary>
        /// Turns a stimulus, given as segment durations in Item1 and amplitudes in Item2, into
        /// chart points. Each point sits at the running start time of its segment with that
        /// segment's amplitude divided by 1000, and the time is the running sum of durations
        /// divided by timeConversionFactor. When downloadChannel is false the series is returned
        /// empty.
        /// </summary>
        private IDataSeries<double, double> GetDataFromNeuroStimulus(bool downloadChannel, Tuple<List<long>, List<int>> stimulus, long timeConversionFactor)
        {
            IDataSeries<double, double> data = new XyDataSeries<double, double>();
            if (downloadChannel)
            {
                // A zero point just before time 0, so the drawn line starts from zero even when
                // the first amplitude is not zero.
                data.Append(-0.000001, new double[] { 0 });

                List<double> xpointer = new List<double>();
                List<double> ypointer = new List<double>();
                double xvalue = 0;
                // Example with durations [100, 200], amplitudes [0, 5000] and factor 1000: the
                // points become (0, 0) and (0.1, 5), and xvalue ends at 0.3. Item2 needs at least
                // as many entries as Item1.
                for (int i = 0; i < stimulus.Item1.Count; i++)
                {
                    xpointer.Add(xvalue);
                    ypointer.Add(stimulus.Item2[i] / 1000.0);
                    xvalue += stimulus.Item1[i] / (double)timeConversionFactor;
                }

                // add a last cooridinate to the xpointer
                xpointer.Add(xvalue);
                // Closes the last segment at its end time with its own amplitude, which gives
                // (0.3, 5) in the example; Item2 must hold at least one value, since Last() is
                // taken.
                ypointer.Add(stimulus.Item2.Last() / 1000.0);
                data.Append(xpointer, new IEnumerable<double>[] { ypointer });

                // A zero point just after the end, so the line falls back to zero, giving
                // (0.300001, 0) in the example.
                data.Append(xvalue + 0.000001, new double[] { 0 });
            }

            return data;
        }

        public IDataSeries<double, double> StimulusData1
        {
            get
            {
                // Built anew on every read, so each OnChanged("StimulusData1") makes the chart
                // fetch a whole new series; DisplayStartDelay1 decides whether
                // GenerateUnrolledStimulus includes the start delay, and the factor 1000 is the
                // same scale that DurationPulse1 uses between the model and the screen.
                return GetDataFromNeuroStimulus(this.NeuroStimulatorProperty.DownloadChannel1, this.NeuroStimulatorProperty.GenerateUnrolledStimulus(0, this.DisplayStartDelay1), 1000);
            }
        }

        public IDataSeries<double, double> StimulusData2
        {
            get
            {
                return GetDataFromNeuroStimulus(this.NeuroStimulatorProperty.DownloadChannel2, this.NeuroStimulatorProperty.GenerateUnrolledStimulus(1, this.DisplayStartDelay2), 1000);
            }
        }

        /// <summary>
        /// Shown in microamps and stored in nanoamps, the same scale CheckLimits uses against
        /// CurrentRangeInNanoAmp; the getter truncates, so 2,999 nA shows as 2.
        /// </summary>
        public int AmplitudePulse1
        {
            get
            {
                return this.NeuroStimulatorProperty.Pattern[0].AmplitudePulse / 1000;
            }

            set
            {
                // This setter does not compare the value with MaxAmplitude; the range check in
                // CheckLimits runs only when a whole NeuroStimulatorProperty is assigned.
                this.NeuroStimulatorProperty.Pattern[0].AmplitudePulse = value * 1000;
                OnChanged("AmplitudePulse1");

                OnChanged("StimulusData1");
            }
        }

        public int AmplitudePulse2
        {
            get
            {
                return this.NeuroStimulatorProperty.Pattern[1].AmplitudePulse / 1000;
            }

            set
            {
                this.NeuroStimulatorProperty.Pattern[1].AmplitudePulse = value * 1000;
                OnChanged("AmplitudePulse2");

                OnChanged("StimulusData2");
            }
        }

        /// <summary>
        /// Shown in microseconds and stored in nanoseconds; the getter truncates, so 1,500 ns shows
        /// as 1.
        /// </summary>
        public long DurationPulse1
        {
            get
            {
                return this.NeuroStimulatorProperty.Pattern[0].DurationPulse / 1000;
            }

            set
            {
                // Snapped to the time resolution and never left at zero: with a resolution of
                // 20,000 ns an input of 0 is stored as 20,000 ns and reads back as 20, and an
                // input of 25 gives 25,000 ns, which rounds to 20,000.
                this.NeuroStimulatorProperty.Pattern[0].DurationPulse = GetValidTimeStep((value) * 1000, true);
                OnChanged("StimulusData1");
            }
        }

        public long DurationPulse2
        {
            get
            {
                return this.NeuroStimulatorProperty.Pattern[1].DurationPulse / 1000;
            }

            set
            {
                this.NeuroStimulatorProperty.Pattern[1].DurationPulse = GetValidTimeStep((value) * 1000, true);
                OnChanged("StimulusData2");
            }
        }

        public long DurationPulsePause1
        {
            get
            {
                return this.durationPulsePause1.Time;
            }

            set
            {
                // The value is taken in the currently selected unit, so the wrapper supplies the
                // nanosecond figure that gets snapped on the next line.
                this.durationPulsePause1.Time = value;
                // Snapping goes through the wrapper, so the shown Time and the stored pattern
                // value both come from the snapped nanoseconds.
                this.durationPulsePause1.TimeInNanoSeconds = GetValidTimeStep(this.durationPulsePause1.TimeInNanoSeconds);
                // The pattern receives the snapped nanoseconds from the wrapper, not the raw
                // input.
                this.NeuroStimulatorProperty.Pattern[0].DurationPulsePause = this.durationPulsePause1.TimeInNanoSeconds;
                OnChanged("DurationPulsePause1Unit");

                OnChanged("StimulusData1");
            }
        }

        public string DurationPulsePause1Unit
        {
            get
            {
                return this.durationPulsePause1.Unit;
            }

            set
            {
                // The unit changes first, so the Time used below is read in the new unit.
                this.durationPulsePause1.SelectedUnit = value;
                // Only the µs choice is snapped here: Time × 1000 gives nanoseconds, which are
                // rounded and divided back. With a resolution of 10,000 ns, 25 µs becomes 25,000
                // ns, rounds to 30,000 ns and is stored back as 30.
                if (value == "µs")
                {
                    this.durationPulsePause1.Time = GetValidTimeStep(this.durationPulsePause1.Time * 1000) / 1000;
                }
                else
                {
                    // Writes the number shown back through the Time setter under the newly
                    // selected unit before TimeInNanoSeconds is copied into the pattern.
                    this.durationPulsePause1.Time = this.durationPulsePause1.Time;
                }

                this.NeuroStimulatorProperty.Pattern[0].DurationPulsePause = this.durationPulsePause1.TimeInNanoSeconds;
                // The number shown can differ after a unit change, so it is raised again along
                // with the chart.
                OnChanged("DurationPulsePause1");

                OnChanged("StimulusData1");
            }
        }

        public List<string> AvailableDurationPulsePause1Units
        {
            get
            {
                return this.durationPulsePause1.UnitNames;
            }
        }

        public long DurationPulsePause2
        {
            get
            {
                return this.durationPulsePause2.Time;
            }

            set
            {
                this.durationPulsePause2.Time = value;
                this.durationPulsePause2.TimeInNanoSeconds = GetValidTimeStep(this.durationPulsePause2.TimeInNanoSeconds);
                this.NeuroStimulatorProperty.Pattern[1].DurationPulsePause = this.durationPulsePause2.TimeInNanoSeconds;
                OnChanged("DurationPulsePause2Unit");

                OnChanged("StimulusData2");
            }
        }

        public string DurationPulsePause2Unit
        {
            get
            {
                return this.durationPulsePause2.Unit;
            }

            set
            {
                this.durationPulsePause2.SelectedUnit = value;
                if (value == "µs")
                {
                    this.durationPulsePause2.Time = GetValidTimeStep(this.durationPulsePause2.Time * 1000) / 1000;
                }
                else
                {
                    this.durationPulsePause2.Time = this.durationPulsePause2.Time;
                }

                this.NeuroStimulatorProperty.Pattern[1].DurationPulsePause = this.durationPulsePause2.TimeInNanoSeconds;
                OnChanged("DurationPulsePause2");

                OnChanged("StimulusData2");
            }
        }

        public List<string> AvailableDurationPulsePause2Units
        {
            get
            {
                return this.durationPulsePause2.UnitNames;
            }
        }

        /// <summary>
        /// Guarded by an equality check, and only the chart is refreshed; the other count, flag and
        /// trigger setters for both channels follow the same pattern.
        /// </summary>
        public int RepeatPulse1
        {
            get
            {
                return this.NeuroStimulatorProperty.Pattern[0].RepeatPulse;
            }

            set
            {
                if (value != this.NeuroStimulatorProperty.Pattern[0].RepeatPulse)
                {
                    this.NeuroStimulatorProperty.Pattern[0].RepeatPulse = value;
                    OnChanged("StimulusData1");
                }
            }
        }

        public int RepeatPulse2
        {
            get
            {
                return this.NeuroStimulatorProperty.Pattern[1].RepeatPulse;
            }

            set
            {
                if (value != this.NeuroStimulatorProperty.Pattern[1].RepeatPulse)
                {
                    this.NeuroStimulatorProperty.Pattern[1].RepeatPulse = value;
                    OnChanged("StimulusData2");
                }
            }
        }

        public long DurationPause1
        {
            get
            {
                return this.durationPause1.Time;
            }

            set
            {
                this.durationPause1.Time = value;
                this.durationPause1.TimeInNanoSeconds = GetValidTimeStep(this.durationPause1.TimeInNanoSeconds);
                this.NeuroStimulatorProperty.Pattern[0].DurationPause = this.durationPause1.TimeInNanoSeconds;
                OnChanged("DurationPause1Unit");

                OnChanged("StimulusData1");
            }
        }

        public string DurationPause1Unit
        {
            get
            {
                return this.durationPause1.Unit;
            }

            set
            {
                this.durationPause1.SelectedUnit = value;
                if (value == "µs")
                {
                    this.durationPause1.Time = GetValidTimeStep(this.durationPause1.Time * 1000) / 1000;
                }
                else
                {
                    this.durationPause1.Time = this.durationPause1.Time;
                }

                this.NeuroStimulatorProperty.Pattern[0].DurationPause = this.durationPause1.TimeInNanoSeconds;
                OnChanged("DurationPause1");

                OnChanged("StimulusData1");
            }
        }

        public List<string> AvailableDurationPause1Units
        {
            get
            {
                return this.durationPause1.UnitNames;
            }
        }

        public long DurationPause2
        {
            get
            {
                return this.durationPause2.Time;
            }

            set
            {
                this.durationPause2.Time = value;
                this.durationPause2.TimeInNanoSeconds = GetValidTimeStep(this.durationPause2.TimeInNanoSeconds);
                this.NeuroStimulatorProperty.Pattern[1].DurationPause = this.durationPause2.TimeInNanoSeconds;
                OnChanged("DurationPause2Unit");

                OnChanged("StimulusData2");
            }
        }

        public string DurationPause2Unit
        {
            get
            {
                return this.durationPause2.Unit;
            }

            set
            {
                this.durationPause2.SelectedUnit = value;
                if (value == "µs")
                {
                    this.durationPause2.Time = GetValidTimeStep(this.durationPause2.Time * 1000) / 1000;
                }
                else
                {
                    this.durationPause2.Time = this.durationPause2.Time;
                }

                this.NeuroStimulatorProperty.Pattern[1].DurationPause = this.durationPause2.TimeInNanoSeconds;
                OnChanged("DurationPause2");

                OnChanged("StimulusData2");
            }
        }

        public List<string> AvailableDurationPause2Units
        {
            get
            {
                return this.durationPause2.UnitNames;
            }
        }

        /// <summary>
        /// Stored unchanged, with no snapping or range check, like RepeatPulse1.
        /// </summary>
        public int Repeat1
        {
            get
            {
                return this.NeuroStimulatorProperty.Pattern[0].Repeat;
            }

            set
            {
                if (value != this.NeuroStimulatorProperty.Pattern[0].Repeat)
                {
                    this.NeuroStimulatorProperty.Pattern[0].Repeat = value;
                    OnChanged("StimulusData1");
                }
            }
        }

        public int Repeat2
        {
            get
            {
                return this.NeuroStimulatorProperty.Pattern[1].Repeat;
            }

            set
            {
                if (value != this.NeuroStimulatorProperty.Pattern[1].Repeat)
                {
                    this.NeuroStimulatorProperty.Pattern[1].Repeat = value;
                    OnChanged("StimulusData2");
                }
            }
        }

        /// <summary>
        /// Affects only the generated stimulus, so only StimulusData1 is raised.
        /// </summary>
        public bool StopImmediatelyAfterLastPulse1
        {
            get
            {
                return neuroStimulatorProperty.Pattern[0].StopImmediatelyAfterLastPulse;
            }

            set
            {
                if (value != neuroStimulatorProperty.Pattern[0].StopImmediatelyAfterLastPulse)
                {
                    neuroStimulatorProperty.Pattern[0].StopImmediatelyAfterLastPulse = value;
                    OnChanged("StimulusData1");
                }
            }
        }

        public bool StopImmediatelyAfterLastPulse2
        {
            get
            {
                return neuroStimulatorProperty.Pattern[1].StopImmediatelyAfterLastPulse;
            }

            set
            {
                if (value != neuroStimulatorProperty.Pattern[1].StopImmediatelyAfterLastPulse)
                {
                    neuroStimulatorProperty.Pattern[1].StopImmediatelyAfterLastPulse = value;
                    OnChanged("StimulusData2");
                }
            }
        }

        /// <summary>
        /// Returns the shared static list, so both channel selectors and the curve selector offer
        /// the same item objects.
        /// </summary>
        public List<PulseFormGuiItem> AvailablePulseFormsItems
        {
            get
            {
                return availablePulseForms;
            }
        }

        /// <summary>
        /// Derived from the selected item; SelectedPulseFormItem1 raises this name when the
        /// selection changes.
        /// </summary>
        public enPulseForm PulseForm1
        {
            get
            {
                return this.SelectedPulseFormItem1.PulseForm;
            }
        }

        public PulseFormGuiItem SelectedPulseFormItem1
        {
            get
            {
                return selectedPulseForm1;
            }

            set
            {
                // There is no equality check here, unlike SelectedPulseFormItem2, so picking the
                // same item again still calls SetPulseForm and redraws the chart.
                selectedPulseForm1 = value;
                this.neuroStimulatorProperty.Pattern[0].SetPulseForm(selectedPulseForm1.PulseForm);
                OnChanged("PulseForm1");

                OnChanged("StimulusData1");
            }
        }

        public enPulseForm PulseForm2
        {
            get
            {
                return this.SelectedPulseFormItem2.PulseForm;
            }
        }

        public PulseFormGuiItem SelectedPulseFormItem2
        {
            get
            {
                return selectedPulseForm2;
            }

            set
            {
                // Uses Equals on the current item, which the constructor always sets, so
                // selectedPulseForm2 is not null at this point.
                if (!selectedPulseForm2.Equals(value))
                {
                    selectedPulseForm2 = value;
                    this.neuroStimulatorProperty.Pattern[1].SetPulseForm(selectedPulseForm2.PulseForm);
                    OnChanged("PulseForm2");
                    OnChanged("StimulusData2");
                }
            }
        }

        public long StartDelay1
        {
            get
            {
                return this.startDelay1.Time;
            }

            set
            {
                // Works like DurationPulsePause1: the value is set in the selected unit, snapped
                // in nanoseconds and copied into the pattern, but without the non-zero rule, so a
                // start delay of 0 stays 0.
                this.startDelay1.Time = value;
                this.startDelay1.TimeInNanoSeconds = GetValidTimeStep(this.startDelay1.TimeInNanoSeconds);
                this.NeuroStimulatorProperty.Pattern[0].StartDelay = this.startDelay1.TimeInNanoSeconds;
                OnChanged("SelectedStartDelayUnit1");

                OnChanged("StimulusData1");
            }
        }

        public List<string> AvailableStartDelayUnits1
        {
            get
            {
                return this.startDelay1.UnitNames;
            }
        }

        public string SelectedStartDelayUnit1
        {
            get
            {
                return this.startDelay1.Unit;
            }

            set
            {
                // Same unit switch as DurationPulsePause1Unit; only the µs choice is snapped, and
                // with minutes offered a large delay can be shown in any of four units.
                this.startDelay1.SelectedUnit = value;
                if (value == "µs")
                {
                    this.startDelay1.Time = GetValidTimeStep(this.startDelay1.Time * 1000) / 1000;
                }
                else
                {
                    this.startDelay1.Time = this.startDelay1.Time;
                }

                this.NeuroStimulatorProperty.Pattern[0].StartDelay = this.startDelay1.TimeInNanoSeconds;
                OnChanged("StartDelay1");

                OnChanged("StimulusData1");
            }
        }

        /// <summary>
        /// Changes only how StimulusData1 is drawn, through GenerateUnrolledStimulus, and not the
        /// stored pattern.
        /// </summary>
        public bool DisplayStartDelay1
        {
            get
            {
                return displayStartDelay1;
            }

            set
            {
                displayStartDelay1 = value;
                OnChanged("StimulusData1");
            }
        }

        public long StartDelay2
        {
            get
            {
                return this.startDelay2.Time;
            }

            set
            {
                this.startDelay2.Time = value;
                this.startDelay2.TimeInNanoSeconds = GetValidTimeStep(this.startDelay2.TimeInNanoSeconds);
                this.NeuroStimulatorProperty.Pattern[1].StartDelay = this.startDelay2.TimeInNanoSeconds;
                OnChanged("SelectedStartDelayUnit2");

                OnChanged("StimulusData2");
            }
        }

        public List<string> AvailableStartDelayUnits2
        {
            get
            {
                return this.startDelay2.UnitNames;
            }
        }

        public string SelectedStartDelayUnit2
        {
            get
            {
                return this.startDelay2.Unit;
            }

            set
            {
                this.startDelay2.SelectedUnit = value;
                if (value == "µs")
                {
                    this.startDelay2.Time = GetValidTimeStep(this.startDelay2.Time * 1000) / 1000;
                }
                else
                {
                    this.startDelay2.Time = this.startDelay2.Time;
                }

                this.NeuroStimulatorProperty.Pattern[1].StartDelay = this.startDelay2.TimeInNanoSeconds;
                OnChanged("StartDelay2");

                OnChanged("StimulusData2");
            }
        }

        public bool DisplayStartDelay2
        {
            get
            {
                return displayStartDelay2;
            }

            set
            {
                displayStartDelay2 = value;
                OnChanged("StimulusData2");
            }
        }

        #region Trigger

        public List<string> AvailableStartModes
        {
            get
            {
                // Both channels use StartTrigger[0] to list their choices, so the list depends on
                // channel 1's trigger object and on isFeedbackAsStartModeEnabled.
                return this.NeuroStimulatorProperty.StartTrigger[0].GetAvailableTriggerAS(isFeedbackAsStartModeEnabled);
            }
        }

        public string StartMode1
        {
            get
            {
                return this.NeuroStimulatorProperty.StartTrigger[0].GetSelectedTriggerAS();
            }

            set
            {
                // The text is handed to SetTriggerFromString without raising any change, so the
                // displayed value comes from what GetSelectedTriggerAS returns when it is next
                // read.
                this.NeuroStimulatorProperty.StartTrigger[0].SetTriggerFromString(value);
            }
        }

        public string StartMode2
        {
            get
            {
                return this.NeuroStimulatorProperty.StartTrigger[1].GetSelectedTriggerAS();
            }

            set
            {
                this.NeuroStimulatorProperty.StartTrigger[1].SetTriggerFromString(value);
            }
        }


        public List<string> AvailableStopModes
        {
            get
            {
                // The stop list is also built with isFeedbackAsStartModeEnabled and, like the
                // start list, from index 0 for both channels.
                return this.NeuroStimulatorProperty.StopTrigger[0].GetAvailableTriggerAS(isFeedbackAsStartModeEnabled);
            }
        }

        public string StopMode1
        {
            get
            {
                return this.NeuroStimulatorProperty.StopTrigger[0].GetSelectedTriggerAS();
            }

            set
            {
                this.NeuroStimulatorProperty.StopTrigger[0].SetTriggerFromString(value);
            }
        }

        public string StopMode2
        {
            get
            {
                return this.NeuroStimulatorProperty.StopTrigger[1].GetSelectedTriggerAS();
            }

            set
            {
                this.NeuroStimulatorProperty.StopTrigger[1].SetTriggerFromString(value);
            }
        }
        #endregion Trigger

        #region Io Curve

        public IDataSeries<double, double> IoCurveData
        {
            get
            {
                // Always drawn, since true is passed for the download flag; the factor
                // 1,000,000,000 is the same scale IoCurveDurationPulsePause uses between the model
                // and the screen.
                return GetDataFromNeuroStimulus(true, IoCurveProperty.GenerateIoCurve(),1000000000);
            }
        }

        public ObservableCollection<string> IoCurveAvailableMinPulseAmplitudes
        {
            get
            {
                return ioCurveAvailableMinPulseAmplitudes;
            }

            private set
            {
                ioCurveAvailableMinPulseAmplitudes = value;
            }
        }

        public ObservableCollection<string> IoCurveAvailableMaxPulseAmplitudes
        {
            get
            {
                return ioCurveAvailableMaxPulseAmplitudes;
            }

            private set
            {
                ioCurveAvailableMaxPulseAmplitudes = value;
            }
        }

        public IoCurveProperty IoCurveProperty
        {
            get
            {
                return ioCurveProperty;
            }

            set
            {
                if (ioCurveProperty != value)
                {
                    ioCurveProperty = value;
                    // The selected pulse form for the curve is taken from the new object. The
                    // constructor sets this property before the pulse form list exists.
                    selectedPulseFormIoCurve = availablePulseForms?.First(item => item.PulseForm == ioCurveProperty.PulseForm);

                    // update all the dependent properties
                    OnChanged("SelectedPulseFormItemIoCurve");
                    OnChanged("IoCurveMinPulseAmplitude");
                    OnChanged("IoCurveMaxPulseAmplitude");
                    OnChanged("IoCurvePulseAmplitudes");
                    OnChanged("IoCurveShuffleAmplitudes");
                    OnChanged("IoCurveDurationPulse");
                    OnChanged("IoCurveDurationPulsePause");
                    OnChanged("IoCurveRepeat");
                    OnChanged("IoCurveData");
                }
            }
        }

        public PulseFormGuiItem SelectedPulseFormItemIoCurve
        {
            get
            {
                return selectedPulseFormIoCurve;
            }

            set
            {
                // The new item's PulseForm is written into the curve object, and only the chart is
                // raised.
                selectedPulseFormIoCurve = value;
                this.ioCurveProperty.PulseForm = selectedPulseFormIoCurve.PulseForm;

                OnChanged("IoCurveData");
            }
        }

        public string IoCurveMinPulseAmplitude
        {
            get
            {
                return this.IoCurveProperty.MinPulseAmplitude.ToString();
            }

            set
            {
                // A null value, which the combo box can pass while its list is being rebuilt, is
                // ignored; text that is not a whole number makes int.Parse throw.
                if (value != null)
                {
                    this.IoCurveProperty.MinPulseAmplitude = int.Parse(value);
                    // Keeps the minimum below the maximum by raising the maximum to the first
                    // entry larger than the new minimum in the model's integer list. With that
                    // list [100, 200, 500] and a minimum of 200, it gives 500. If no entry is
                    // larger, the maximum stays as it is.
                    if (this.IoCurveProperty.MinPulseAmplitude >= this.IoCurveProperty.MaxPulseAmplitude)
                    {
                        // go through the available maximum amplitudes and select the next one bigger than the current minimum
                        foreach (int amplitude in this.IoCurveProperty.AvailableMaxPulseAmplitudes)
                        {
                            if (amplitude > this.IoCurveProperty.MinPulseAmplitude)
                            {
                                this.IoCurveProperty.MaxPulseAmplitude = amplitude;
                                OnChanged("IoCurveMaxPulseAmplitude");
                                break;
                            }
                        }
                    }
                    OnChanged("IoCurveMinPulseAmplitude");
                    OnChanged("IoCurvePulseAmplitudes");
                    OnChanged("IoCurveData");
                }
            }
        }

        public string IoCurveMaxPulseAmplitude
        {
            get
            {
                return this.IoCurveProperty.MaxPulseAmplitude.ToString();
            }

            set
            {
                if (value != null)
                {
                    // Mirrors the minimum setter in the other direction.
                    this.IoCurveProperty.MaxPulseAmplitude = int.Parse(value);
                    if (this.IoCurveProperty.MinPulseAmplitude >= this.IoCurveProperty.MaxPulseAmplitude)
                    {
                        // go through the available minimum amplitudes from big to small and select the next one smaller than the current maximum
                        for (int i = this.IoCurveProperty.AvailableMinPulseAmplitudes.Count - 1; i >= 0; i--)
                        {
                            // Takes the largest minimum below the new maximum: with the minimum
                            // list [0, 50, 100], a minimum of 100 and a new maximum of 50, the
                            // scan skips 100 and 50 and picks 0.
                            if (this.IoCurveProperty.MaxPulseAmplitude > this.IoCurveProperty.AvailableMinPulseAmplitudes[i])
                            {
                                this.IoCurveProperty.MinPulseAmplitude = this.IoCurveProperty.AvailableMinPulseAmplitudes[i];
                                OnChanged("IoCurveMinPulseAmplitude");
                                break;
                            }
                        }
                    }
                    OnChanged("IoCurveMaxPulseAmplitude");
                    OnChanged("IoCurvePulseAmplitudes");
                    OnChanged("IoCurveData");
                }
            }
        }

        public string IoCurvePulseAmplitudes
        {
            get
            {
                // Joins the amplitudes produced by GenerateStimulationAmplitudes with a space
                // after each, so [100, 200] gives "100 200 " and an empty result gives an empty
                // string.
                string pulseAmplitudes = string.Empty;
                foreach (int pulseAmplitude in this.IoCurveProperty.GenerateStimulationAmplitudes())
                {
                    pulseAmplitudes += pulseAmplitude.ToString() + " ";
                }
                return pulseAmplitudes;
            }
        }

        public long IoCurveDurationPulse
        {
            get
            {
                return this.IoCurveProperty.DurationPulse / 1000;
            }

            set
            {
                // Same microsecond-to-nanosecond scaling and non-zero snapping as DurationPulse1.
                this.IoCurveProperty.DurationPulse = GetValidTimeStep((value) * 1000, true);
                OnChanged("IoCurveData");
            }
        }

        public long IoCurveDurationPulsePause
        {
            get
            {
                // Shown in units of 1,000,000,000 of the stored value; the getter truncates, so
                // 1,500,000,000 shows as 1.
                return this.IoCurveProperty.DurationPulsePause / 1000000000;
            }

            set
            {
                if (value != this.IoCurveProperty.DurationPulsePause)
                {
                    // The product stays in long arithmetic, since value is a long, so large inputs
                    // are scaled without passing through int.
                    this.IoCurveProperty.DurationPulsePause = value * 1000000 * 1000;
                    OnChanged("IoCurveData");
                }
            }
        }

        public int IoCurveRepeat
        {
            get
            {
                return this.IoCurveProperty.Repeat;
            }

            set
            {
                if (value != this.IoCurveProperty.Repeat)
                {
                    this.IoCurveProperty.Repeat = value;
                    OnChanged("IoCurveData");
                }
            }
        }

        /// <summary>
        /// The amplitude text is raised together with the chart, so both are read again after the
        /// setting changes.
        /// </summary>
        public bool IoCurveShuffleAmplitudes
        {
            get
            {
                return this.ioCurveProperty.ShuffleAmplitudes;
            }

            set
            {
                if (value != this.ioCurveProperty.ShuffleAmplitudes)
                {
                    this.ioCurveProperty.ShuffleAmplitudes = value;
                    OnChanged("IoCurvePulseAmplitudes");
                    OnChanged("IoCurveData");
                }
            }
        }
        #endregion Io Curve

        public int CurrentTabIndex
        {
            get
            {
                return currentTabIndex;
            }

            // Raises a change only when the index really differs.
            set
            {
                if (this.currentTabIndex != value)
                {
                    this.currentTabIndex = value;

                    OnChanged("CurrentTabIndex");
                }
            }
        }

        public decimal DisplaySampleRate
        {
            get
            {
                return this.displaySampleRate;
            }

            set
            {
                displaySampleRate = value;
                OnChanged("DisplaySampleRate");
                // The warning text is computed from this rate, so it is raised together with it.
                OnChanged("DisplaySampleRateWarning");
            }
        }

        public string DisplaySampleRateWarning
        {
            get
            {
                // 1000 divided by the rate gives the length of one sample in ms when the rate is
                // per second, so a rate of 500 shows 2. Reading this while the rate is still 0
                // throws, because decimal division by zero throws.
                return string.Format("If you use the Stimulator events, make sure that the pulse length is longer than {0} ms (the time of one sample), otherwise events may be missed.", 1000 / (DisplaySampleRate));
            }
        }

        /// <summary>
        /// Fills both string collections from the model's integer lists in the same order; the
        /// constructor calls it after IoCurveProperty is set.
        /// </summary>
        private void IniAvailableMaxMinPulseAmplitudes()
        {
            // create the observable lists
            IoCurveAvailableMinPulseAmplitudes = new ObservableCollection<string>();
            foreach (int amplitude in this.IoCurveProperty.AvailableMinPulseAmplitudes)
            {
                IoCurveAvailableMinPulseAmplitudes.Add(amplitude.ToString());
            }

            IoCurveAvailableMaxPulseAmplitudes = new ObservableCollection<string>();
            foreach (int amplitude in this.IoCurveProperty.AvailableMaxPulseAmplitudes)
            {
                IoCurveAvailableMaxPulseAmplitudes.Add(amplitude.ToString());
            }
        }

        #endregion Stimulus

        /// <summary>
        /// Rounds a nanosecond time to the nearest multiple of TimeResolutionInNanoSeconds, with
        /// halves rounding up. With a resolution of 10, 24 gives 20 and 25 gives 30. A resolution
        /// of 0 turns snapping off.
        /// </summary>
        private long GetValidTimeStep(long time, bool mustNotBeZero = false)
        {
            if (this.neuroStimulatorProperty.TimeResolutionInNanoSeconds == 0)
            {
                return time;
            }

            long remainder = time % this.neuroStimulatorProperty.TimeResolutionInNanoSeconds;

            // A non-zero exact multiple is returned as is; zero falls through to the rounding
            // branch so that mustNotBeZero can apply to it.
            if (remainder == 0 && time != 0)
            {
                return time;
            }
            else
            {
                // Adding half the resolution before the integer division rounds to the nearest
                // multiple: (25 + 5) / 10 × 10 = 30.
                long goodResult = (time + (this.neuroStimulatorProperty.TimeResolutionInNanoSeconds / 2)) / this.neuroStimulatorProperty.TimeResolutionInNanoSeconds * this.neuroStimulatorProperty.TimeResolutionInNanoSeconds;
                // With mustNotBeZero set, any result that rounded to zero becomes one resolution
                // step, for example 0 or 4 with a resolution of 10 both give 10.
                if (goodResult == 0 && mustNotBeZero)
                {
                    goodResult = this.neuroStimulatorProperty.TimeResolutionInNanoSeconds;
                }

                return goodResult;
            }
        }

        /// <summary>
        /// No change is raised here, so call it before NeuroStimulatorProperty is assigned, since
        /// that setter raises AvailableStartModes and AvailableStopModes.
        /// </summary>
        public void EnableFeedbackAsStartMode(bool feedbackAsStartModeEnabled)
        {
            isFeedbackAsStartModeEnabled = feedbackAsStartModeEnabled;
        }

        /// <summary>
        /// Rebuilds both amplitude choice lists for a current range given in nanoamps, adding
        /// values beyond the model's largest maximum when the range allows more. It then checks
        /// that the chosen minimum and maximum are still in the lists. The added values go only to
        /// the string collections, not to IoCurveProperty's integer lists, which the min and max
        /// setters search.
        /// </summary>
        public void UpdateIoCurveAvailablePulseAmplitudes(int currentRangeInNanoAmp)
        {
            // Update the list of available pulse amplitudes for the I-O curve
            // First clear the list and re-create it
            ObservableCollection<string> availableMinPulseAmplitudes = IoCurveAvailableMinPulseAmplitudes;
            availableMinPulseAmplitudes.Clear();

            foreach (int amplitude in this.IoCurveProperty.AvailableMinPulseAmplitudes)
            {
                IoCurveAvailableMinPulseAmplitudes.Add(amplitude.ToString());
            }

            // Integer division to microamps, the same scale as the amplitude lists.
            int currentValue = currentRangeInNanoAmp / 1000;

            // adds the available amplitudes depending on the given limit
            int maxAvailableValue = this.IoCurveProperty.AvailableMaxPulseAmplitudes.Last();
            if (currentValue > maxAvailableValue)
            {
                // Example: with a last model maximum of 500 and a range of 1,200,000 nA (1200 µA),
                // the minimum list gets 500, 550 up to 950 in steps of 50, then 1000 and 1100;
                // 1200 is left out because minimums must stay strictly below the range.
                for (int j = maxAvailableValue; j < 1000; j += 50)
                {
                    if (currentValue > j)
                    {
                        IoCurveAvailableMinPulseAmplitudes.Add(j.ToString());
                    }
                }

                for (int j = 1000; j < currentValue; j += 100)
                {
                    if (currentValue > j)
                    {
                        IoCurveAvailableMinPulseAmplitudes.Add(j.ToString());
                    }
                }
            }

            // Update max amplitudes list
            IoCurveAvailableMaxPulseAmplitudes.Clear();
            foreach (int amplitude in this.IoCurveProperty.AvailableMaxPulseAmplitudes)
            {
                IoCurveAvailableMaxPulseAmplitudes.Add(amplitude.ToString());
            }

            // Uses >= where the minimum list uses >, so the maximum list can reach the range
            // itself: in the same example it also gets 1200.
            if (currentValue > maxAvailableValue)
            {
                for (int j = maxAvailableValue; j < 1000; j += 50)
                {
                    if (currentValue >= j)
                    {
                        IoCurveAvailableMaxPulseAmplitudes.Add(j.ToString());
                    }
                }

                for (int j = 1000; j <= currentValue; j += 100)
                {
                    if (currentValue >= j)
                    {
                        IoCurveAvailableMaxPulseAmplitudes.Add(j.ToString());
                    }
                }
            }

            // The collections were changed in place, but the names are raised as well for bindings
            // that read the properties again.
            OnChanged("IoCurveAvailableMinPulseAmplitudes");
            OnChanged("IoCurveAvailableMaxPulseAmplitudes");

            // check if the current value is available
            if (int.Parse(IoCurveMinPulseAmplitude) > int.Parse(availableMinPulseAmplitudes.Last()))
            {
                IoCurveMinPulseAmplitude = this.IoCurveProperty.DefaultMinPulseAmplitude.ToString();
            }
            else
            {
                OnChanged("IoCurveMinPulseAmplitude");
            }

            // Same check for the maximum against the rebuilt maximum list.
            if (int.Parse(IoCurveMaxPulseAmplitude) > int.Parse(IoCurveAvailableMaxPulseAmplitudes.Last()))
            {
                IoCurveMaxPulseAmplitude = this.IoCurveProperty.DefaultMaxPulseAmplitude.ToString();
            }
            else
            {
                OnChanged("IoCurveMaxPulseAmplitude");
            }
        }

        /// <summary>
        /// Clamps each channel's amplitude to CurrentRangeInNanoAmp and reports the change to the
        /// user in microamps. It runs from the NeuroStimulatorProperty setter, after the wrappers
        /// are re-seeded and before any change is raised.
        /// </summary>
        private void CheckLimits()
        {
            int newValue1 = this.NeuroStimulatorProperty.Pattern[0].AmplitudePulse / 1000;
            int newValue2 = this.NeuroStimulatorProperty.Pattern[1].AmplitudePulse / 1000;
            long newValueLim = this.NeuroStimulatorProperty.CurrentRangeInNanoAmp / 1000;
            bool newValue1changed = false;
            bool newValue2changed = false;

            // The comparison is done in truncated microamps: with a range of 1,000,000 nA,
            // 1,500,000 nA (1500 µA) is clamped to 1,000,000, while 1,000,900 nA becomes 1000 µA
            // and is left as it is.
            if (newValue1 > newValueLim)
            {
                this.NeuroStimulatorProperty.Pattern[0].AmplitudePulse = this.NeuroStimulatorProperty.CurrentRangeInNanoAmp;
                newValue1changed = true;
            }

            if (newValue2 > newValueLim)
            {
                this.NeuroStimulatorProperty.Pattern[1].AmplitudePulse = this.NeuroStimulatorProperty.CurrentRangeInNanoAmp;
                newValue2changed = true;
            }

            // Exactly one of the three texts is chosen, so the user sees a single message even
            // when both channels were clamped.
            string warningMessage = string.Empty;
            if (newValue1changed && !newValue2changed)
            {
                warningMessage = string.Format("Warning: The value of the pulse amplitude ({0} µA) in the file is higher than the maximum allowed for this headstage ({1} µA). The amplitude was changed to the maximum value", newValue1, newValueLim);
            }

            if (!newValue1changed && newValue2changed)
            {
                warningMessage = string.Format("Warning: The value of the pulse amplitude ({0} µA) in the file is higher than the maximum allowed for this headstage ({1} µA). The amplitude was changed to the maximum value", newValue2, newValueLim);
            }

            if (newValue1changed && newValue2changed)
            {
                warningMessage = string.Format("Warning: The values of the pulse amplitude ({0}, {1} µA) in the file are higher than the maximum allowed for this headstage ({2} µA). The amplitudes were changed to the maximum value", newValue1, newValue2, newValueLim);
            }

            if (newValue1changed || newValue2changed)
            {
                // The box is modal, so the setter waits until it is closed before raising any of
                // its notifications.
                MessageBox.Show(warningMessage);
            }
        }
        #endregion Methods
    }
}
