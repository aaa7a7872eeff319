using System.Collections.Generic;
using System.Collections.ObjectModel;
using GalteLio.Parameter;
using WpfTools.MVVM;

namespace BranelorDisplayControls.DigitalOutGeneratorDisplay
{
    /// <summary>
    /// The preview of the digital out generator: for each bit that the generator drives, the level
    /// over time that its stimulus makes (pulse lines in order, groups of lines repeated), in µs.
    /// </summary>
    public class DigitalOutGeneratorDisplayViewModel : ViewModelBase
    {
        private readonly int virtualVirtualDevice;
        private List<BitInfo> bitInfos;
        private readonly List<StimulusInfo> stimulusInfos;

        public DigitalOutGeneratorDisplayViewModel(int virtualVirtualDevice, List<BitInfo> bitInfos, List<StimulusInfo> stimulusInfos,
            DigitalOutGeneratorDisplaySettings settings, bool isIfb)
        {
            this.virtualVirtualDevice = virtualVirtualDevice;
            this.bitInfos = bitInfos;
            this.stimulusInfos = stimulusInfos;
            Settings = settings;
            IsIfb = isIfb;
        }

        public DigitalOutGeneratorDisplaySettings Settings { get; }

        public bool IsIfb { get; private set; }

        /// <summary>
        /// A trace per shown bit, labelled with the bit, at the index of the bit's info.
        /// </summary>
        public ObservableCollection<TraceViewModel> Traces { get; } = new ObservableCollection<TraceViewModel>();

        private readonly Dictionary<int, TraceViewModel> tracePerInfoIndex = new Dictionary<int, TraceViewModel>();

        /// <summary>
        /// Makes the traces of the bits of this device that the generator drives.
        /// </summary>
        public void CreateVMs(List<BitInfo> bitInfos)
        {
            this.bitInfos = bitInfos;
            Traces.Clear();
            tracePerInfoIndex.Clear();
            for (int i = 0; i < bitInfos.Count; i++)
            {
                if (bitInfos[i].VirtualVirtualDevice == virtualVirtualDevice && bitInfos[i].DigitalOutInstrument == EnDigitalOutInstrument.DigitalOutStimulator)
                {
                    var trace = new TraceViewModel(bitInfos[i].Bit, "Bit " + bitInfos[i].Bit, new[] { "Level" });
                    tracePerInfoIndex[i] = trace;
                    Traces.Add(trace);
                    CreateVM(i);
                }
            }
        }

        /// <summary>
        /// Draws the trace of the bit at <paramref name="index"/> anew from its stimulus.
        /// </summary>
        public void CreateVM(int index)
        {
            if (!tracePerInfoIndex.TryGetValue(index, out var trace) || index >= stimulusInfos.Count)
            {
                return;
            }

            DataSeries series = trace.RenderableSeriesViewModels[0].DataSeries;
            series.Clear();
            List<DigitalOutPulseLine> lines = stimulusInfos[index].DigitalOutPulseLines ?? new List<DigitalOutPulseLine>();
            double time = 0;
            for (int line = 0; line < lines.Count; line++)
            {
                GroupInfo group = stimulusInfos[index].Groups?.Find(g => g.Begin == line && g.End.HasValue);
                int lastLine = group?.End ?? line;
                int repeats = group?.Repeat ?? 1;
                for (int repeat = 0; repeat < repeats; repeat++)
                {
                    for (int l = line; l <= lastLine && l < lines.Count; l++)
                    {
                        for (int rowRepeat = 0; rowRepeat < (lines[l].RowRepeat ?? 1); rowRepeat++)
                        {
                            foreach (DigitalOutPulse pulse in lines[l].DigitalOutPulses)
                            {
                                if (pulse.Value.HasValue && pulse.Duration.HasValue)
                                {
                                    series.Append(time, pulse.Value.Value);
                                    time += pulse.Duration.Value * (double)pulse.UnitFactor;
                                    series.Append(time, pulse.Value.Value);
                                }
                            }
                        }
                    }
                }

                line = lastLine;
            }
        }

        public void SetOutputMode(bool isIfb)
        {
            IsIfb = isIfb;
            OnChanged(nameof(IsIfb));
        }

        /// <summary>
        /// Draws all traces anew.
        /// </summary>
        public void Update()
        {
            foreach (int index in tracePerInfoIndex.Keys)
            {
                CreateVM(index);
            }
        }
    }
}
