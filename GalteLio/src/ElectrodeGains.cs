using System.Collections.Generic;

namespace GalteLio
{
    /// <summary>
    /// The calibration of the channels a display shows, by channel ID.
    /// </summary>
    public class ElectrodeGains
    {
        public Dictionary<int, ChannelCalibrationData> CalibrationData { get; } = new Dictionary<int, ChannelCalibrationData>();

        /// <summary>
        /// True when the channel offsets are subtracted before scaling.
        /// </summary>
        public bool Ge2100OffsetCorrection { get; set; }

        /// <summary>
        /// The operating point of a graphene headstage, null for other headstages.
        /// </summary>
        public GrapheneHeadstageData GrapheneHeadstageData { get; set; }
    }
}
