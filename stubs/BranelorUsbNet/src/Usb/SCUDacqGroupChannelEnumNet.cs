// Stand-in for the device library's enum of the channel groups of the signal collector unit's data
// acquisition.
namespace Branelor.Usb
{
    public enum SCUDacqGroupChannelEnumNet
    {
        CHANNELS_NCK,
        CHANNELS_NICK,
        CHANNELS_NICK_A_GROUND,
        CHANNELS_NICK_D_GROUND,
        CHANNELS_NCK32R_CURRENT,
        CHANNELS_NICK32R_CURRENT_D,
        CHANNELS_NCK32R_CURRENT_IPSG,
        CHANNELS_NICK32R_CURRENT_IPS_DG,
        SCU_DACQ_GROUP_CHANNEL_AI,
        SCU_DACQ_GROUP_CHANNEL_PrsAnalog,
        SCU_DACQ_GROUP_CHANNEL_OiImpedanceAnalog,
        SCU_DACQ_GROUP_CHANNEL_PiAnalog,
        SCU_DACQ_GROUP_CHANNEL_AIS,
        SCU_DACQ_GROUP_CHANNEL_PrsStim,
        SCU_DACQ_GROUP_CHANNEL_OiOptOiStim,
        SCU_DACQ_GROUP_CHANNEL_Feedback,
        Group_TypeA_Int_Impedance,
        Group_TypeB_Int_Impedance,
        Group_TypeC_Int_Impedance,
        Group_TypeF_Int_Impedance,
        Group_TypeA_Ext_Impedance,
        Group_TypeB_Ext_Impedance,
        Group_TypeC_Ext_Impedance,
        Group_TypeF_Ext_Impedance,
        Group_IOEU_VCMD_IF
    }
}
