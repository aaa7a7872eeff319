// Stand-in for the device library's handler of the W2100 stimulators' poll reports.
namespace Branelor.Usb
{
    public delegate void OnPollStatusNet(uint pollStatus, StgStatusNet status, int[] noise);
}
