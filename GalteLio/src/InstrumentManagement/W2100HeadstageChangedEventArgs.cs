/*
 * Event data holding the W2100 stimulator infos for a headstage change. The given list reference
 * is stored as is, not copied.
 */
using Branelor.DeviceTools;
using System;
using System.Collections.Generic;

namespace GalteLio.InstrumentManagement
{
    public class W2100HeadstageChangedEventArgs : EventArgs
    {
        public List<W2100StgInfo> W2100StgInfo { get; set; }

        public W2100HeadstageChangedEventArgs(List<W2100StgInfo> w2100StgInfo)
        {
            this.W2100StgInfo = w2100StgInfo;
        }
    }
}
