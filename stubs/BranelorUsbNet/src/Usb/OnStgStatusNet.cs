// Stand-in for the device library's handler of a stimulator's status reports.
namespace Branelor.Usb
{
    public delegate void OnStgStatusNet(uint resultType, StgStatusNet status, int[] additionalDataTag);
}
