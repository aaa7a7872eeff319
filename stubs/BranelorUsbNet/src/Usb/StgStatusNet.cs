// Stand-in for the device library's status report of a stimulator: the state of each trigger and
// the triggers whose state changed.
namespace Branelor.Usb
{
    using System.Collections.Generic;

    public class StgStatusNet
    {
        public Stg200xTriggerStatusEnumNet[] TiggerStatus { get; set; } = new Stg200xTriggerStatusEnumNet[0];

        public List<uint> ListOfChangedTriggers { get; set; } = new List<uint>();
    }
}
