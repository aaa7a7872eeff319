/*
 * Checks how the stimulation tool turns primitives into the signals sent to a stimulator.
 * Primitives added to a SettingsStimulator are produced as stimulus, marker and blank point lists.
 * Points prints these lists as "time:value" strings so whole signals can be compared at once.
 * Other tests check each primitive's step and ramp forms, loops and repeated cycles, the sinus
 * output restriction, arbitrary waveform import, stimulus file reading, list-mode electrode
 * selection, copying and XML round trips of the settings, and the output mode button on the tool's
 * settings view.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Branelor.InstrumentBase;
using Branelor.StimulationTool;
using Xunit;

namespace Tests
{
    public class BranelorStimulationToolTests
    {
        /// <summary>
        /// Each DataPoint's Time is how long its value lasts, not an absolute time; the sums of
        /// Time in later tests add these durations up.
        /// </summary>
        private static string Points(IEnumerable<DataPoint> points)
        {
            return string.Join(" ", points.Select(p => p.Time + ":" + p.Value));
        }

        /// <summary>
        /// Stimulator 1 with a tick of 20 and a range of 2,000,000 unless a test passes other
        /// values.
        /// </summary>
        private static SettingsStimulator Stimulator(long tick = 20, int range = 2000000)
        {
            return new SettingsStimulator(1) { Tick = tick, Range = range };
        }

        /// <summary>
        /// The handler is attached before UpdateStimulus and the signals are read as soon as it
        /// returns, so this relies on EvtStimulus being raised during that call; if it is not
        /// raised, the result is null.
        /// </summary>
        private static StgSignals Signals(SettingsStimulator stimulator)
        {
            StgSignals signals = null;
            stimulator.EvtStimulus += e => signals = e.StgSignals;
            stimulator.UpdateStimulus();
            return signals;
        }

        [Fact]
        public void StimulusDefinedInTheToolGoesToTheStimulatorAsStgSignals()
        {
            var tool = new StimulationTool(new ConfigStimulationTool());
            var sent = new List<SettingsStimulator.StimulusEventArgs>();
            // Every stimulus the tool raises is kept, so the last entry holds the state after the
            // last primitive was added.
            tool.EvtStimulus += sent.Add;
            tool.SetStimulator(1, 20, 2000000, 571);

            var stimulator = tool.Settings.Stimulators[1];
            // AddPrimitive is called with a position; the pulse goes first and the constant after
            // it, and each addition sends the stimulus again.
            stimulator.AddPrimitive(0, enPrimitiveType.BiPhasicPulse);
            stimulator.AddPrimitive(1, enPrimitiveType.Constant);

            var last = sent.Last();
            Assert.Equal(1, last.StimulusID);
            // The default biphasic pulse at this range is 200 at -1,000,000 and 200 at +1,000,000,
            // followed by the default constant of 10000 at 0.
            Assert.Equal("200:-1000000 200:1000000 10000:0", Points(last.StgSignals.Stimulus));
            // The marker is zero throughout, one point per primitive covering its 400 and 10000.
            Assert.Equal("400:0 10000:0", Points(last.StgSignals.Marker));
            Assert.True(tool.GetDownloadState(1));
        }

        [Fact]
        public void OutputModeOfLoadedSettingsIsTheHighlightedButton()
        {
            var tool = new StimulationTool(new ConfigStimulationTool());
            tool.SetStimulator(1, 20, 2000000, 571);
            var loaded = new SettingsStimulationTool();
            loaded.CopySettingsFrom(tool.Settings);
            // The radio button is found by control name anywhere in the settings view; renaming it
            // in the view breaks this lookup.
            var voltage = (System.Windows.Forms.RadioButton)tool.SettingsView.Controls.Find("radioButtonVoltage", true)[0];

            // Both modes are tried in turn, so a button that stayed green from the previous mode
            // would also fail the check.
            foreach (var mode in new[] { enOutputMode.Current, enOutputMode.Voltage })
            {
                loaded.Stimulators[1].OutputMode = mode;
                // Settings are copied into the tool's live settings, which is what must refresh
                // the view.
                tool.Settings.CopySettingsFrom(loaded);
                Assert.Equal(mode == enOutputMode.Voltage, voltage.BackColor == System.Drawing.Color.LightGreen);
            }
        }

        [Fact]
        public void GainAndOffsetAreAddedToEverySampleAndTheResultIsClampedToTheRange()
        {
            // The range of 1200 is set low so the first phase goes beyond it.
            var stimulator = Stimulator(range: 1200);
            var pulse = (PrimitiveBiPhasicPulse)stimulator.AddPrimitive(0, enPrimitiveType.BiPhasicPulse)[0];
            pulse.AmplitudePulse1 = 1000;
            pulse.AmplitudePulse2 = -500;
            stimulator.AmplitudeFactor = 20;
            stimulator.Offset = 50;

            // The expected values fit a 20 % gain followed by the offset: 1000 × 1.2 + 50 = 1250,
            // clamped to 1200, and -500 × 1.2 + 50 = -550.
            Assert.Equal("200:1200 200:-550", Points(Signals(stimulator).Stimulus));
            // The range limit itself counts as outside the range.
            Assert.False(stimulator.IsWithinRange(1200));
        }

        [Fact]
        public void LoopIsSentAsStartAndCycleCountPointsAndRepeatsTheMarkerOfItsBody()
        {
            var stimulator = Stimulator();
            // The loop marker goes at position 0 and the constant after it at position 1 becomes
            // its body; AddPrimitive returns a list whose first item is the new primitive.
            var loop = stimulator.AddPrimitive(0, enPrimitiveType.Loop);
            var constant = (PrimitiveConstant)stimulator.AddPrimitive(1, enPrimitiveType.Constant)[0];
            ((PrimitiveLoopMarker)loop[0]).Cycles = 3;
            constant.Amplitude = 100;
            constant.Length = 1000;
            constant.DataAcquisitionTick = 50;
            constant.MarkerSignalDuration = 200;
            constant.MarkerSignal = true;

            var signals = Signals(stimulator);
            // The loop is sent as a zero-length start point, then the body (1000 at 100), then a
            // zero-length point whose value is the cycle count, 3. The body is sent once, but its
            // marker is produced for every cycle and its blank covers 3 × 1000 = 3000.
            Assert.Equal("0:0 1000:100 0:3", Points(signals.Stimulus));
            Assert.Equal(3, signals.Marker.Count(p => p.Value == 1));
            Assert.Equal(3000, signals.Blank.Sum(p => p.Time));
        }

        [Fact]
        public void MarkerOfASingleCycleEndsWithThePrimitive()
        {
            var constant = new PrimitiveConstant { Tick = 20, Amplitude = 100, Length = 1000, ISI = 500 };
            constant.DataAcquisitionTick = 50;
            constant.MarkerSignalDuration = 200;
            constant.MarkerSignal = true;

            // With a single cycle, the marker and the blank each cover only the 1000 of the
            // constant, not the ISI of 500 after it.
            Assert.Equal(1000, constant.GetMarker().Sum(p => p.Time));
            Assert.Equal(1000, constant.GetBlank().Sum(p => p.Time));
        }

        [Fact]
        public void BiPhasicPulseHoldsEachPhaseAsAStepAndAddsTickEdgesAsARamp()
        {
            var pulse = new PrimitiveBiPhasicPulse
            {
                Tick = 20, AmplitudePulse1 = -1000, DurationPulse1 = 200, DurationPause = 100,
                AmplitudePulse2 = 1000, DurationPulse2 = 300
            };

            // As steps, each phase and the pause is one point. As a ramp, each phase starts with a
            // one-tick edge of 20, holds for its duration minus two ticks (200 → 160, 300 → 260),
            // then falls to 0 in one more tick. The total stays 600.
            Assert.Equal("200:-1000 100:0 300:1000", Points(pulse.GetAsStep()));
            Assert.Equal("20:-1000 160:-1000 20:0 100:0 20:1000 260:1000 20:0", Points(pulse.GetAsRamp()));
            Assert.Equal(600, pulse.Duration());
        }

        [Fact]
        public void IdenticalCyclesAreSentOnceBetweenRepeatPoints()
        {
            var pulse = new PrimitivePositivePulse { Tick = 20, AmplitudePulse1 = 500, DurationPulse1 = 100, Cycles = 4 };

            // Four identical cycles are sent as one cycle between a zero-length start point and a
            // point holding the count 4.
            Assert.Equal("0:0 100:500 0:4", Points(pulse.GetAsStep()));
        }

        [Fact]
        public void CyclesThatChangeOrPauseAreWrittenOutOneByOne()
        {
            var pulse = new PrimitivePositivePulse
            {
                Tick = 20, AmplitudePulse1 = 500, DurationPulse1 = 100, Cycles = 3, ISI = 50,
                DeltaAmplitudePulse1 = 100, DeltaDurationPulse1 = 20
            };

            // With deltas, each cycle is 100 higher and 20 longer than the one before (500/100,
            // 600/120, 700/140), with the ISI of 50 only between cycles. That gives 100 + 50 + 120
            // + 50 + 140 = 460.
            Assert.Equal("100:500 50:0 120:600 50:0 140:700", Points(pulse.GetAsStep()));
            Assert.Equal(460, pulse.Duration());
        }

        [Fact]
        public void BiPhasicRampRisesAndFallsInTickStepsAroundTheHold()
        {
            var ramp = new PrimitiveBiPhasicRamp
            {
                Tick = 10, Amplitude = 400, DurationRamp1 = 40, DurationPause = 30, DurationRamp2 = 20
            };

            // Ramp 1 climbs 400 / 4 = 100 per tick of 10 over its 40 (0, 100, 200, 300). Then it
            // holds 400 for the pause of 30 and falls over ramp 2's two ticks (400, 200). The ramp
            // form gives the same shape as three straight segments.
            Assert.Equal("10:0 10:100 10:200 10:300 30:400 10:400 10:200", Points(ramp.GetAsStep()));
            Assert.Equal("40:400 30:400 20:0", Points(ramp.GetAsRamp()));
        }

        [Fact]
        public void SinusGivesOneSamplePerTickOfHalfTheAmplitudeAroundTheShift()
        {
            var sinus = new PrimitiveSinus { Tick = 250, Amplitude = 1000, Periode = 1000, Shift = 100 };

            // A period of 1000 at a tick of 250 gives four samples, at quarter periods. With half
            // of the amplitude (500) around the shift of 100, these are 100, 600, 100 and -400.
            Assert.Equal("250:100 250:600 250:100 250:-400", Points(sinus.GetAsStep()));
            Assert.Equal(1000, sinus.Duration());
        }

        [Fact]
        public void ConstantIsOneLevelAndJumpsWithinTheFirstTickAsARamp()
        {
            var constant = new PrimitiveConstant { Tick = 20, Amplitude = 300, Length = 1000 };

            // As a step, the constant is a single level. As a ramp, it reaches that level in the
            // first tick of 20 and holds it for the remaining 980.
            Assert.Equal("1000:300", Points(constant.GetAsStep()));
            Assert.Equal("20:300 980:300", Points(constant.GetAsRamp()));
        }

        [Fact]
        public void ArbitraryWaveformIsImportedScaledByItsAmplitudeAndHoldsItsLastValueForATick()
        {
            var file = Path.GetTempFileName();
            // The prototype is time,value pairs: 0 at time 0, 500 from 100, and -500 at 300.
            File.WriteAllText(file, "0,0\n100,500\n300,-500\n");
            var arbitrary = new PrimitiveArbitrary { Tick = 20, Amplitude = 20 };
            arbitrary.ImportPrototype(file);
            File.Delete(file);

            // Each value holds until the next point's time (0 for 100, then 500 for 200), and the
            // last value holds for one tick of 20. The values are scaled by the amplitude, so 500
            // becomes 600 and -500 becomes -600. The duration, 300, ends at the last point and
            // does not count the held tick.
            Assert.Equal("100:0 200:600 20:-600", Points(arbitrary.GetAsStep()));
            Assert.Equal(300, arbitrary.Duration());
        }

        [Fact]
        public void RestrictedSinusRefusesPhaseAndShiftAndCentresOnHalfItsAmplitude()
        {
            var sinus = new PrimitiveSinus { Amplitude = 1000, OutputRestriction = enOutputRestriciton.PositiveRange };
            sinus.Phase = 45;
            sinus.Shift = 10;

            // With PositiveRange, the phase and shift that were set are replaced by 270 and half
            // the amplitude, 1000 / 2 = 500.
            Assert.Equal(270, sinus.Phase);
            Assert.Equal(500, sinus.Shift);
            sinus.OutputRestriction = enOutputRestriciton.None;
            // Turning the restriction off sets phase and shift back to 0.
            Assert.Equal(0, sinus.Phase);
            Assert.Equal(0, sinus.Shift);
        }

        [Fact]
        public void RestrictedSinusStepsStayAtOrAboveZero()
        {
            var sinus = new PrimitiveSinus { Tick = 250, Amplitude = 1000, Periode = 1000, OutputRestriction = enOutputRestriciton.PositiveRange };

            // Starting at 270° with a shift of 500, the four samples run 0, 500, 1000, 500 and
            // never go below zero. In the second cycle the amplitude grows by 1000 to 2000, so the
            // shift becomes 1000 and the samples become 0, 1000, 2000, 1000.
            Assert.Equal("250:0 250:500 250:1000 250:500", Points(sinus.GetAsStep()));
            sinus.Cycles = 2;
            sinus.DeltaAmplitude = 1000;
            Assert.Equal("250:0 250:500 250:1000 250:500 250:0 250:1000 250:2000 250:1000", Points(sinus.GetAsStep()));
        }

        [Fact]
        public void SinusPanelOpensForAStoredPeriodBelowItsMinimum()
        {
            // With DeltaPeriode -20 over 3 cycles, the period shrinks from 100 to 60; opening the
            // panel must not change the stored 100.
            var sinus = new PrimitiveSinus { Tick = 20, Amplitude = 1000, Periode = 100, DeltaPeriode = -20, Cycles = 3, Range = 2000000 };

            using (var panel = new PrimitiveUISinus(sinus, enOutputMode.Voltage, enStimulatorProtocol.Ramp))
                Assert.Equal(100, sinus.Periode);
        }


        [Fact]
        public void FileThatIsNoStimulusDefinitionIsRefused()
        {
            var file = Path.GetTempFileName();
            // An XML file whose root is list-mode data, not a stimulus definition, must make
            // ReadStimulus throw FieldAccessException.
            File.WriteAllText(file, "<ListModeData Version=\"2\" />");
            var stimulator = Stimulator();

            Assert.Throws<FieldAccessException>(() => stimulator.ReadStimulus(file, false, false));
            File.Delete(file);
        }

        [Fact]
        public void ImportingAStimulusWithoutPrimitivesClearsTheChannel()
        {
            var file = Path.GetTempFileName();
            // Writes the definition of a stimulator that has no primitives.
            Stimulator().WriteStimulus(file);
            var stimulator = Stimulator();
            stimulator.AddPrimitive(0, enPrimitiveType.BiPhasicPulse);

            // Reading the empty definition replaces the pulse that was there, so the channel ends
            // up with no primitives.
            stimulator.ReadStimulus(file, false, false);
            File.Delete(file);

            Assert.Equal(0, stimulator.GetPrimitiveCount());
        }

        /// <summary>
        /// Builds one named pattern selecting the given electrodes per stimulator, with a 4-wide
        /// grid position: for example, electrode 9 gets GridX 1 and GridY 2.
        /// </summary>
        private static ListModePattern Pattern(params (int stimulator, int[] electrodes)[] selection)
        {
            var sites = new ElectrodeSelection();
            foreach (var (stimulator, electrodes) in selection)
                sites.Selection[stimulator] = electrodes.Select(id => new InfoSite { ID = id, Name = "E" + id, GridX = id % 4, GridY = id / 4 }).ToList();
            return new ListModePattern { Name = "P", Sites = sites };
        }

        [Fact]
        public void ListModeSendsTheElectrodesOfEveryPatternPerStimulatorOfTheFirstPattern()
        {
            var data = new ListModeData();
            data.ElectrodePatterns.Add(Pattern((1, new[] { 3, 4 }), (2, new int[0])));
            // The second pattern also selects stimulator 3, which the first pattern does not have.
            data.ElectrodePatterns.Add(Pattern((1, new[] { 7 }), (2, new[] { 9 }), (3, new[] { 11 })));

            var ids = data.GetSelectedElectrodeIDs();

            // The result has one dictionary per pattern, keyed only by the stimulators of the
            // first pattern (1 and 2), so stimulator 3 of the second pattern is dropped.
            // Stimulator 2's empty selection in the first pattern is kept as an empty list.
            Assert.Equal(2, ids.Count);
            Assert.Equal(new[] { 1, 2 }, ids[1].Keys);
            Assert.Equal(new[] { 3, 4 }, ids[0][1]);
            Assert.Empty(ids[0][2]);
            Assert.Equal(new[] { 9 }, ids[1][2]);
        }

        [Fact]
        public void CopiedSettingsKeepTheListModeLoop()
        {
            var settings = new SettingsStimulationTool();
            settings.ListModeData.Loop = true;
            settings.ListModeData.LoopCount = 5;

            var copy = new SettingsStimulationTool();
            // The loop flag and count are list-mode settings that the copy must keep.
            copy.CopySettingsFrom(settings);

            Assert.True(copy.ListModeData.Loop);
            Assert.Equal(5, copy.ListModeData.LoopCount);
        }

        [Fact]
        public void SavedSettingsComeBackWithStimuliSitesAndListModePatterns()
        {
            // ListModeEnabled is set so the round trip can show it is kept.
            var settings = new SettingsStimulationTool { ListModeEnabled = true };
            var stimulator = Stimulator();
            stimulator.AddPrimitive(0, enPrimitiveType.BiPhasicPulse);
            // One site is added to the stimulator; the second argument is left false.
            stimulator.AddSites(new List<InfoSite> { new InfoSite { ID = 12, Name = "E12", GridX = 1, GridY = 2 } }, false);
            settings.Stimulators.Add(1, stimulator);
            settings.ListModeData.ElectrodePatterns.Add(Pattern((1, new[] { 3, 4 })));
            settings.ListModeData.ElectrodePatterns.Add(Pattern((1, new[] { 5 })));

            var xml = new StringBuilder();
            // The writer is disposed before the StringBuilder is read, so everything written is
            // flushed into it.
            using (var writer = XmlWriter.Create(xml, new XmlWriterSettings { Indent = true }))
                settings.Write(writer);
            var read = new SettingsStimulationTool();
            using (var reader = XmlReader.Create(new StringReader(xml.ToString())))
                read.Read(reader);

            var readStimulator = read.Stimulators[1];
            // Stimuli are compared by the signals they produce, not by their primitive objects.
            Assert.Equal(Points(Signals(stimulator).Stimulus), Points(Signals(readStimulator).Stimulus));
            Assert.Equal("E12", readStimulator.Sites.Single().Name);
            Assert.True(read.ListModeEnabled);
            // The second pattern's selection for stimulator 1 is what must come back from the
            // read.
            Assert.Equal(new[] { 5 }, read.ListModeData.GetSelectedElectrodeIDs()[1][1]);
        }
    }
}
