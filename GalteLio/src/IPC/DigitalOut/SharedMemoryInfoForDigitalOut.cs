using System.Collections.Generic;
using GalteLio.Parameter;

namespace GalteLio.IPC.DigitalOut
{
    /// <summary>
    /// The digital out setup that all program instances share: the bits in use and the virtual
    /// device of the instance that configures the digital outs.
    /// </summary>
    public class SharedMemoryInfoForDigitalOut
    {
        public SharedMemoryInfoForDigitalOut(int virtualVirtualDeviceOfDigitalOutMaster, List<BitInfo> bitInfos)
        {
            VirtualVirtualDeviceOfDigitalOutMaster = virtualVirtualDeviceOfDigitalOutMaster;
            BitInfos = bitInfos;
        }

        public int VirtualVirtualDeviceOfDigitalOutMaster { get; }

        public List<BitInfo> BitInfos { get; }
    }
}
