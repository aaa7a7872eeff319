// Stand-in for the device library's state of the W2100 headstage in one time slot; an ID of 65535
// marks an empty slot.
namespace Branelor.Usb
{
    public class HeadStageIDTypeState
    {
        public HeadStageIDType IdType { get; set; } = new HeadStageIDType { ID = 65535, SN = string.Empty };

        public bool ControlState { get; set; }

        public bool DataState { get; set; }
    }
}
