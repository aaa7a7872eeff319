/*
 * BitInfo is a mutable, settable holder for a bit, a VirtualVirtualDevice number and an output
 * instrument. GetStruct copies these into StructBitInfo, whose sequential layout keeps its fields
 * in declaration order. StructBitInfo is read-only from outside, because its setters are private.
 */
using System;
using System.Runtime.InteropServices;

using GalteLio.InstrumentManagement;

namespace GalteLio.Parameter
{
  public class BitInfo
  {
    public BitInfo() {}

    public BitInfo(int bit, int virtualVirtualDevice, EnDigitalOutInstrument digitalOutInstrument)
    {
      this.Bit = bit;
      this.VirtualVirtualDevice = virtualVirtualDevice;
      this.DigitalOutInstrument = digitalOutInstrument;
    }

    public int Bit { get; set; }

    public int VirtualVirtualDevice { get; set; }

    public EnDigitalOutInstrument DigitalOutInstrument { get; set; }

    /// <summary>
    /// Returns a value copy; later edits to this BitInfo do not reach the returned struct.
    /// </summary>
    public StructBitInfo GetStruct()
    {
      return new StructBitInfo(this.Bit, this.VirtualVirtualDevice, this.DigitalOutInstrument);
    }
  }


  [Serializable]
  [StructLayout(LayoutKind.Sequential)]
  public struct StructBitInfo
  {
    public StructBitInfo(int bit, int virtualVirtualDevice, EnDigitalOutInstrument digitalOutInstrument)
      :this()
    {
      this.Bit                    = bit;
      this.VirtualVirtualDevice   = virtualVirtualDevice;
      this.DigtialOutInstrument   = digitalOutInstrument;
    }

    public int Bit { get; private set; }

    public int VirtualVirtualDevice { get; private set; }

    public EnDigitalOutInstrument DigtialOutInstrument { get; private set; }
  }
}
