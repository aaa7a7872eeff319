/*
 * Event data for an MEA layout change: the source device, the new layout and the selected array
 * index. All three are get-only and fixed at construction.
 */
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using System;

namespace GalteLio.InstrumentManagement
{
    public class MeaLayoutChangedEventArgs : EventArgs
    {
        public DeviceID DeviceID { get; }

        public MeaLayout Layout { get; }

        public int SelectedArrayIndex { get; }

        public MeaLayoutChangedEventArgs(DeviceID deviceID, MeaLayout layout, int arrayIndex)
        {
            this.DeviceID = deviceID;
            this.Layout = layout;
            this.SelectedArrayIndex = arrayIndex;
        }
    }
}
