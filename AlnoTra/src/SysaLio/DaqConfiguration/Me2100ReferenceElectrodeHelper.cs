/*
 * Maps a reference-electrode switch position for one headstage array to a hardware ID, counted
 * from the lowest hardware ID the layout gives that array.
 */
using System.Linq;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;

namespace AlnoTra.SysaLio.DaqConfiguration
{
    public class Me2100ReferenceElectrodeHelper
    {
        public static int GetHwIDFromMe2100ReferenceElectrodeSwitchPosition(int hsIndex, EnMe2100ReferenceElectrodeSwitchPosition me2100ReferenceElectrodeSwitchPosition, MeaLayout meaLayout)
        {
            // Example: if the array's IDs run from 64 to 95, the base is 64, so Electrode16 maps
            // to 64 + 15 = 79. ElectrodeN always adds N − 1 to the base.
            int firstHardwareID = meaLayout.GetHardwareIDsForArray(hsIndex).Min();

            switch (me2100ReferenceElectrodeSwitchPosition)
            {
                case EnMe2100ReferenceElectrodeSwitchPosition.Off:
                    // -1 means no electrode is chosen. Unknown enum values fall through to the
                    // same result.
                    return -1;
                case EnMe2100ReferenceElectrodeSwitchPosition.Electrode8:
                    return firstHardwareID + 7;
                case EnMe2100ReferenceElectrodeSwitchPosition.Electrode16:
                    return firstHardwareID + 15;
                case EnMe2100ReferenceElectrodeSwitchPosition.Electrode24:
                    return firstHardwareID + 23;
                case EnMe2100ReferenceElectrodeSwitchPosition.Electrode32:
                    return firstHardwareID + 31;
                default:
                    return -1;
            }
        }
    }
}
