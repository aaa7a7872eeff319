// Stand-in for the device library's enum of the adapter or headstage type that a device reports.
namespace Branelor.Usb
{
    public enum AdapterTypeEnumNet
    {
        NoHeadstage,
        Usb4ChMe60,
        Usb8ChMe128,
        Usb8ChMe256,
        W2100FsScu8x125,
        W2100FsScu32x125,
        W2100FsScu1x1000,
        W2100FsScu2x1000,
        W2100FsScu4x1000,
        Usb16ChMcPci,
        Usb32ChMcPci,
        Usb16ChMcPcie,
        EncUsbGeyser,
        Peltavik45ChAmpBestTime,
        Peltavik45Ch,
        Peltavik64ChAmp,
        Peltavik64Ch,
        Peltavik128Ch,
        Usb32ChPeltavik,
        NoRecoveryH32Hs,
        Ci4600Vdi,
        Unrecognized,
        Unknown
    }
}
