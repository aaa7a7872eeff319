using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Branelor.DataStream;
using ExampleUserControls.Utilities;
using WpfTools.MVVM;

namespace BranelorDisplayControls.DaqDisplay
{
    /// <summary>
    /// A part of the data acquisition's display that shows a fixed group of channels (sensor axes,
    /// stimulation currents): a trace per channel with its newest data.
    /// </summary>
    public class ChannelGroupDisplayViewModel : ViewModelBase
    {
        private readonly string[] labels;

        public ChannelGroupDisplayViewModel(params string[] labels)
        {
            this.labels = labels;
        }

        public ObservableCollection<ChannelTraceViewModel> DisplayItems { get; } = new ObservableCollection<ChannelTraceViewModel>();

        public decimal SampleRate { get; set; }

        /// <summary>
        /// Shows the channels <paramref name="hardwareIDs"/>, one trace each, labelled in order.
        /// </summary>
        public void SetChannels(IEnumerable<int> hardwareIDs)
        {
            DisplayItems.Clear();
            int index = 0;
            foreach (int id in hardwareIDs)
            {
                DisplayItems.Add(new ChannelTraceViewModel(new DisplayIdent(0, index, id), index < labels.Length ? labels[index] : id.ToString()));
                index++;
            }
        }

        public void SetChannels(System.Tuple<int, int, int> hardwareIDs)
        {
            SetChannels(new[] { hardwareIDs.Item1, hardwareIDs.Item2, hardwareIDs.Item3 });
        }

        public void SetChannels(System.Tuple<int, int> hardwareIDs)
        {
            SetChannels(new[] { hardwareIDs.Item1, hardwareIDs.Item2 });
        }

        public IEnumerable<int> HardwareIDs => DisplayItems.Select(item => item.ID);

        /// <summary>
        /// Shows the samples of <paramref name="packet"/> on the traces of its channels.
        /// </summary>
        public void AddData(RawDataPacket<int> packet)
        {
            foreach (var item in DisplayItems)
            {
                if (packet.Data.TryGetValue(item.ID, out var chunk))
                {
                    item.Data.Clear();
                    for (int i = 0; i < chunk.Data.Length; i++)
                    {
                        item.Data.Append(packet.From / 1e6 + (SampleRate > 0 ? i / (double)SampleRate : 0), chunk.Data[i]);
                    }
                }
            }
        }

        public void Clear()
        {
            foreach (var item in DisplayItems)
            {
                item.Clear();
            }
        }
    }
}
