using System;
using Syncfusion.Windows.Diagram;

namespace CommonGui
{
    /// <summary>
    /// Asks for an instrument behind a node that was just put into the diagram: the node, the
    /// plug-in's unique name and Guid, the instrument's name with its device and the serial number
    /// of the headstage.
    /// </summary>
    public class AddInstrumentNodeEventArgs : EventArgs
    {
        public AddInstrumentNodeEventArgs(Node node, string labelTag, Guid guid, string instrumentNameWithDeviceID, string headstageSerialNumber)
        {
            Node = node;
            LabelTag = labelTag;
            Guid = guid;
            InstrumentNameWithDeviceID = instrumentNameWithDeviceID;
            HeadstageSerialNumber = headstageSerialNumber;
        }

        public Node Node { get; }

        public string LabelTag { get; }

        public Guid Guid { get; }

        public string InstrumentNameWithDeviceID { get; }

        public string HeadstageSerialNumber { get; }
    }
}
