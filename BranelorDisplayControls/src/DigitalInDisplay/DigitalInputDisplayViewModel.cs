using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using WpfTools.MVVM;

namespace BranelorDisplayControls.DigitalInDisplay
{
    /// <summary>
    /// The display of the digital inputs: per input bit its level (0 or 1) over the newest data, at
    /// the times of the samples in s.
    /// </summary>
    public class DigitalInputDisplayViewModel : ViewModelBase
    {
        private bool enableControls;
        private object digitalDisplayView;


        public DigitalInputDisplayViewModel(int numberOfBits, DigitalInDisplaySettings displaySettings)
        {
            DisplaySettings = displaySettings;
            Bits = Enumerable.Range(0, numberOfBits).Select(bit => new DataSeries()).ToList();
        }

        public DigitalInDisplaySettings DisplaySettings { get; private set; }

        /// <summary>
        /// The control that draws the display (kept as object, so that the view model loads where
        /// WPF is missing).
        /// </summary>
        public DigitalInputDisplay DigitalDisplayView
        {
            get => (DigitalInputDisplay)digitalDisplayView;
            set => digitalDisplayView = value;
        }

        public decimal SampleRate { get; private set; }

        /// <summary>
        /// The levels of each bit, bit 0 first.
        /// </summary>
        public List<DataSeries> Bits { get; }

        public bool EnableControls
        {
            get => enableControls;
            set
            {
                enableControls = value;
                OnChanged();
            }
        }

        public void SetDigitalInDisplaySettings(DigitalInDisplaySettings displaySettings)
        {
            DisplaySettings = displaySettings;
        }

        public void SetSampleRate(decimal sampleRate)
        {
            SampleRate = sampleRate;
        }

        /// <summary>
        /// Shows the samples of the first channel of <paramref name="dataPacket"/>.
        /// </summary>
        public void AddDigitalData(RawDataPacket<int> dataPacket)
        {
            ClearDigitalData();
            var chunk = dataPacket.Data.Values.FirstOrDefault();
            if (chunk == null)
            {
                return;
            }

            for (int i = 0; i < chunk.Data.Length; i++)
            {
                double seconds = dataPacket.From / 1e6 + (SampleRate > 0 ? i / (double)SampleRate : 0);
                for (int bit = 0; bit < Bits.Count; bit++)
                {
                    Bits[bit].Append(seconds, (chunk.Data[i] >> bit) & 1);
                }
            }

            OnChanged(nameof(Bits));
        }

        public void ClearDigitalData()
        {
            foreach (var bit in Bits)
            {
                bit.Clear();
            }
        }
    }
}
