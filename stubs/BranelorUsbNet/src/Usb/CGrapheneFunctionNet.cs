// Stand-in for the device library's functions of the graphene headstages of the GE2100 (the
// device side, not rebuilt): keeps the drain-source and gate-source voltages set per chip.
namespace Branelor.Usb
{
    using System.Collections.Generic;

    public class CGrapheneFunctionNet
    {
        private readonly CBranelorUsbNet device;

        public CGrapheneFunctionNet(CBranelorUsbNet device)
        {
            this.device = device;
        }

        public int GetCur2VolResistance(uint chip)
        {
            device.CheckConnected();
            return 0;
        }

        public void GetVdVs(uint chip, out int vd, out int vs)
        {
            device.CheckConnected();
            vd = 0;
            vs = 0;
        }

        public void SetVdsVgs(uint chip, int vds, int vgs)
        {
            device.CheckConnected().GrapheneVoltages[chip] = (vds, vgs);
        }

        public void GetVdsVgs(uint chip, ref int vds, ref int vgs)
        {
            device.CheckConnected().GrapheneVoltages.TryGetValue(chip, out (int Vds, int Vgs) set);
            (vds, vgs) = set;
        }
    }
}
