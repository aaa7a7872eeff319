// Stand-in for the device library's exception for failed device calls.
namespace Branelor.Usb
{
    using System;

    public class CUsbExceptionNet : Exception
    {
        public CUsbExceptionNet(uint status, string message)
            : base(message)
        {
            Status = status;
        }

        public uint Status { get; }
    }
}
