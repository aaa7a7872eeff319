using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Branelor.DataStream;
using ExampleUserControls.Utilities;
using GalteLio;
using WelraTra.Helper;
using WpfTools.MVVM;

namespace BranelorDisplayControls
{
    /// <summary>
    /// A display of sampled electrode data: an overview with a trace per slot of the channel layout
    /// and a zoom of the focused channel. Each trace holds the newest data of its channel in µV,
    /// at its time in s. The display control draws the traces; this holds them.
    /// </summary>
    public class OverviewZoomDisplayViewModel : ViewModelBase
    {
        private int? focusedChannel;

        public IChannelLayoutDescription ChannelLayoutDescription { get; private set; } = new ChannelLayoutDescription();

        /// <summary>
        /// The traces of the overview, row by row.
        /// </summary>
        public ObservableCollection<ChannelTraceViewModel> DisplayItems { get; } = new ObservableCollection<ChannelTraceViewModel>();

        /// <summary>
        /// The channel the zoom shows.
        /// </summary>
        public int? FocusedChannel
        {
            get => focusedChannel;
            set
            {
                focusedChannel = value;
                OnChanged();
            }
        }

        public ElectrodeGains GainValues { get; set; } = new ElectrodeGains();

        /// <summary>
        /// µV per ADC step of channels without calibration data.
        /// </summary>
        public decimal ElectrodeAdcStepFactor { get; set; }

        public decimal ElectrodeSampleRate { get; set; }

        public bool IsDataAcquisitionRunning { get; set; }

        /// <summary>
        /// Whether the zoom shows data the user stopped at rather than the newest data.
        /// </summary>
        public bool ZoomOffline { get; set; }

        /// <summary>
        /// Makes a trace for every slot of <paramref name="layout"/>.
        /// </summary>
        protected void SetChannelLayout(IChannelLayoutDescription layout)
        {
            ChannelLayoutDescription = layout;
            DisplayItems.Clear();
            for (int row = 0; row < layout.Rows; row++)
            {
                for (int column = 0; column < layout.Cols; column++)
                {
                    int? channel = layout.GetChannelForSlot(row, column);
                    DisplayItems.Add(new ChannelTraceViewModel(new DisplayIdent(row, column, channel ?? -1),
                        channel.HasValue ? layout.GetDisplayNameOfChannel(channel.Value) : string.Empty));
                }
            }

            OnChanged(nameof(ChannelLayoutDescription));
        }

        /// <summary>
        /// Focuses the first channel of the layout, none if it has none.
        /// </summary>
        public void ResetFocusedChannel()
        {
            FocusedChannel = DisplayItems.Where(item => item.ID != -1).Select(item => (int?)item.ID).FirstOrDefault();
        }

        /// <summary>
        /// The channel of <paramref name="newLayout"/> in the slot that <paramref
        /// name="oldChannel"/>
        /// had in <paramref name="oldLayout"/>; else the first channel of the new layout; null if
        /// it
        /// has none.
        /// </summary>
        public static int? GetNewChannelForOldSlotOrValidChannel(IChannelLayoutDescription oldLayout, int oldChannel, IChannelLayoutDescription newLayout)
        {
            if (oldLayout != null && oldLayout.Rows > 0)
            {
                foreach (var slot in oldLayout.GetSlotOfChannel(oldChannel))
                {
                    if (slot.Item1 < newLayout.Rows && slot.Item2 < newLayout.Cols && newLayout.GetChannelForSlot(slot.Item1, slot.Item2) is int channel)
                    {
                        return channel;
                    }
                }
            }

            for (int row = 0; row < newLayout.Rows; row++)
            {
                for (int column = 0; column < newLayout.Cols; column++)
                {
                    if (newLayout.GetChannelForSlot(row, column) is int channel)
                    {
                        return channel;
                    }
                }
            }

            return null;
        }

        public virtual void Clear()
        {
            foreach (var item in DisplayItems)
            {
                item.Clear();
            }
        }

        /// <summary>
        /// Shows the data of <paramref name="packet"/> on the traces of its channels.
        /// </summary>
        public void AddElectrodeData(RawDataPacket<int> packet)
        {
            foreach (var item in DisplayItems)
            {
                if (packet.Data.TryGetValue(item.ID, out var chunk))
                {
                    Show(item.Data, item.ID, packet.From, chunk.Data, ElectrodeSampleRate);
                }
            }
        }

        /// <summary>
        /// Replaces the points of <paramref name="series"/> by the samples of a channel, the first
        /// at <paramref name="from"/> µs.
        /// </summary>
        protected void Show(DataSeries series, int hardwareID, long from, int[] samples, decimal sampleRate)
        {
            series.Clear();
            for (int i = 0; i < samples.Length; i++)
            {
                double seconds = from / 1e6 + (sampleRate > 0 ? i / (double)sampleRate : 0);
                series.Append(seconds, ToMicroVolt(hardwareID, samples[i]));
            }
        }

        public double ToMicroVolt(int hardwareID, int value)
        {
            return ToMicroVolt(GainValues, ElectrodeAdcStepFactor, hardwareID, value);
        }

        /// <summary>
        /// The value of an ADC sample of a channel in µV: by the channel's calibration, else by
        /// <paramref name="adcStepFactor"/> µV per step.
        /// </summary>
        public static double ToMicroVolt(ElectrodeGains gains, decimal adcStepFactor, int hardwareID, int value)
        {
            if (gains != null && gains.CalibrationData.TryGetValue(hardwareID, out var calibration))
            {
                double offset = gains.Ge2100OffsetCorrection ? calibration.Offset : 0;
                return (value - offset) * calibration.ConversionFactor;
            }

            return value * (double)adcStepFactor;
        }
    }
}
