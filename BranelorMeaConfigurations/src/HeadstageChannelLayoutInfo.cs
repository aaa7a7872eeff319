using System.Collections.Generic;

namespace Branelor.MeaConfigurations
{
    /// <summary>
    /// The channels of one headstage: its serial number, its position in hardware order and the
    /// hardware ID and type of each electrode.
    /// </summary>
    public class HeadstageChannelLayoutInfo
    {
        public HeadstageChannelLayoutInfo(string serialNumber, int numberOfChannels, int headstageIndexInHwOrder)
        {
            this.SerialNumber = serialNumber;
            this.NumberOfChannels = numberOfChannels;
            this.HeadstageIndexInHwOrder = headstageIndexInHwOrder;
            this.HeadstageElectrodeInfos = new List<HeadstageElectrodeInfo>();
        }

        public string SerialNumber { get; }

        public int NumberOfChannels { get; }

        public int HeadstageIndexInHwOrder { get; }

        public List<HeadstageElectrodeInfo> HeadstageElectrodeInfos { get; }

        /// <summary>
        /// A headstage slot without channels.
        /// </summary>
        public bool IsEmpty => this.NumberOfChannels == 0;
    }
}
