using Branelor.MeaConfigurations;
using System;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// Reports a change of the selected MEA array inside a layout.
    /// </summary>
    public class MeaArrayChangedEventArgs : EventArgs
    {
        /// <summary>
        /// in MultiInstance Mode (e.g. ME2100) all subsequent Instances cannot and must not provide MeaArray Feedback
        /// </summary>
        public bool IsMe2100MultiInstance { get; private set; }

        /// <summary>
        /// mea layout
        /// </summary>
        public MeaLayout Layout { get; set; }

        /// <summary>
        /// the mea array of layout
        /// </summary>
        public int ArrayIndex { get; set; }

        /// <summary>
        /// the header box connector index for the selected array
        /// </summary>
        public int ConnectorIndex { get; private set; }

        /// <summary>
        /// create a new eventargs instance
        /// </summary>
        public MeaArrayChangedEventArgs(bool isMe2100MultiInstance, MeaLayout layout, int arrayIndex, int connectorIndex)
        {
            // Layout and ArrayIndex keep public setters, so a handler can change them after the
            // event is raised; the other two values stay fixed.
            this.Layout = layout;
            this.ArrayIndex = arrayIndex;
            this.IsMe2100MultiInstance = isMe2100MultiInstance;
            this.ConnectorIndex = connectorIndex;
        }
    }
}
