using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.MeaConfigurations;

namespace BranelorDisplayControls.DaqDisplay
{
    /// <summary>
    /// The auxiliary (analog input) channels of the data acquisition's display: a trace per
    /// channel of the auxiliary layout, in the unit given by the ADC step factor.
    /// </summary>
    public class AnalogDisplayViewModel : ChannelGroupDisplayViewModel
    {
        public decimal AuxSampleRate
        {
            get => SampleRate;
            set => SampleRate = value;
        }

        /// <summary>
        /// Physical unit per ADC step of the auxiliary channels.
        /// </summary>
        public decimal AuxAdcStepFactor { get; set; } = 1;

        public MeaLayout Layout { get; private set; }

        /// <summary>
        /// Shows the channels of <paramref name="layout"/> (the auxiliary channels), a trace each.
        /// </summary>
        public void SetLayout(MeaLayout layout)
        {
            Layout = layout;
            SetChannels(layout?.GetElectrodeHardwareIDs() ?? new List<int>());
        }

        /// <summary>
        /// Shows the samples of the channels in <paramref name="data"/>, scaled by the step factor.
        /// </summary>
        public void AddData(Dictionary<int, DataChunk<int>> data)
        {
            foreach (var item in DisplayItems.Where(item => data.ContainsKey(item.ID)))
            {
                int[] samples = data[item.ID].Data;
                item.Data.Clear();
                for (int i = 0; i < samples.Length; i++)
                {
                    item.Data.Append(AuxSampleRate > 0 ? i / (double)AuxSampleRate : i, samples[i] * (double)AuxAdcStepFactor);
                }
            }
        }
    }
}
