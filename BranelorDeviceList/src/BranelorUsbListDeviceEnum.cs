namespace Branelor.DeviceList
{
    /// <summary>
    /// This enum lists all USB devices, which are known by the BRANELOR network device discovery.
    /// </summary>
    public enum BranelorUsbListDeviceEnum
    {
        /// <summary>
        /// Unknown device (used for list all)
        /// </summary>
        JALDEVIA_ANY = 0,
        /// <summary>
        /// BRANELOR_GENERIC_DEVELOPMENT_DEVICE
        /// </summary>
        BRANELOR_GENERIC_DEVELOPMENT_DEVICE = 1,
        /// <summary>
        /// JALDEVIA_USB
        /// </summary>
        JALDEVIA_USB = 2,
        /// <summary>
        /// BRANELOR_MCCARD_DEVICE
        /// </summary>
        BRANELOR_MCCARD_DEVICE = 3,
        /// <summary>
        /// BRANELOR_STG_DEVICE
        /// </summary>
        BRANELOR_STG_DEVICE = 4,
        /// <summary>
        /// BRANELOR_MEAUSB_DEVICE
        /// </summary>
        BRANELOR_MEAUSB_DEVICE = 5,
        /// <summary>
        /// BRANELOR_MEA_DEVICE
        /// </summary>
        BRANELOR_MEA_DEVICE = 6,
        /// <summary>
        /// BRANELOR_OCTOPOT_DEVICE
        /// </summary>
        BRANELOR_OCTOPOT_DEVICE = 7,
        /// <summary>
        /// BRANELOR_TERSENS_DEVICE
        /// </summary>
        BRANELOR_TERSENS_DEVICE = 8,
        /// <summary>
        /// BRANELOR_PGA_DEVICE
        /// </summary>
        BRANELOR_PGA_DEVICE = 9,
        /// <summary>
        /// BRANELOR_PCX_DEVICE
        /// </summary>
        BRANELOR_PCX_DEVICE = 10,
        /// <summary>
        /// BRANELOR_TCX_DEVICE
        /// </summary>
        BRANELOR_TCX_DEVICE = 11,
        /// <summary>
        /// BRANELOR_FCX_DEVICE
        /// </summary>
        BRANELOR_FCX_DEVICE = 12,
        /// <summary>
        /// BRANELOR_RETINA_LED_DEVICE
        /// </summary>
        BRANELOR_RETINA_LED_DEVICE = 13,
        /// <summary>
        /// BRANELOR_MEA_SWITCH_DEVICE
        /// </summary>
        BRANELOR_MEA_SWITCH_DEVICE = 14,
        /// <summary>
        /// BRANELOR_MEA_IMPEDANCE_DEVICE
        /// </summary>
        BRANELOR_MEA_IMPEDANCE_DEVICE = 15,
        /// <summary>
        /// BRANELOR_CHANNELTEST_DEVICE
        /// </summary>
        BRANELOR_CHANNELTEST_DEVICE = 16,
        /// <summary>
        /// BRANELOR_SW2TO64_DEVICE
        /// </summary>
        BRANELOR_SW2TO64_DEVICE = 17,
        /// <summary>
        /// BRANELOR_RETINA_AMS_DONGLE
        /// </summary>
        BRANELOR_RETINA_AMS_DONGLE = 18,
        /// <summary>
        /// BRANELOR_PATHIDENT_DEVICE
        /// </summary>
        BRANELOR_PATHIDENT_DEVICE = 19,
        /// <summary>
        /// BRANELOR_ROBO_DEVICE
        /// </summary>
        BRANELOR_ROBO_DEVICE = 20,
        /// <summary>
        /// BRANELOR_ROBOOCYTE2_DEVICE
        /// </summary>
        BRANELOR_ROBOOCYTE2_DEVICE = 21,
        /// <summary>
        /// BRANELOR_ROBOINJECT_DEVICE
        /// </summary>
        BRANELOR_ROBOINJECT_DEVICE = 22,
        /// <summary>
        /// BRANELOR_HICLAMP_DEVICE
        /// </summary>
        BRANELOR_HICLAMP_DEVICE = 23,
        /// <summary>
        /// BRANELOR_PATCHSERVER_DEVICE
        /// </summary>
        BRANELOR_PATCHSERVER_DEVICE = 24,
        /// <summary>
        /// BRANELOR_ENCAPSULATOR_DEVICE
        /// </summary>
        BRANELOR_ENCAPSULATOR_DEVICE = 25,
        /// <summary>
        /// BRANELOR_MEASURETABLE_DEVICE
        /// </summary>
        BRANELOR_MEASURETABLE_DEVICE = 26,
        /// <summary>
        /// BRANELOR_FYI_DEVICE
        /// </summary>
        BRANELOR_FYI_DEVICE = 27,
        /// <summary>
        /// BRANELOR_HLA_DEVICE
        /// </summary>
        BRANELOR_HLA_DEVICE = 28,
        /// <summary>
        /// BRANELOR_PPS_DEVICE
        /// </summary>
        BRANELOR_PPS_DEVICE = 29,
        /// <summary>
        /// BRANELOR_PPS5_DEVICE
        /// </summary>
        BRANELOR_PPS5_DEVICE = 30,
        /// <summary>
        /// BRANELOR_OKUVISION_STIMULATOR_DEVICE
        /// </summary>
        BRANELOR_OKUVISION_STIMULATOR_DEVICE = 31,
        /// <summary>
        /// BRANELOR_NF_GEN_DEVICE
        /// </summary>
        BRANELOR_NF_GEN_DEVICE = 32,
        /// <summary>
        /// BRANELOR_SAFEIS_DEVICE
        /// </summary>
        BRANELOR_SAFEIS_DEVICE = 33,
        /// <summary>
        /// BRANELOR_PERISTALTIC_PUMP_DEVICE
        /// </summary>
        BRANELOR_PERISTALTIC_PUMP_DEVICE = 34,

        /// <summary>
        /// BRANELOR_EXTERN_BC_TESTER_DEVICE
        /// </summary>
        BRANELOR_EXTERN_BC_TESTER_DEVICE = 35,

        /// <summary>
        /// BRANELOR_EXTERN_D_TESTER_DEVICE
        /// </summary>
        BRANELOR_EXTERN_D_TESTER_DEVICE = 36,

        /// <summary>
        /// BRANELOR_SOFTWARE_DONGLE_DEVICE
        /// </summary>
        BRANELOR_SOFTWARE_DONGLE_DEVICE = 37,

        /// <summary>
        /// BRANELOR_MEA_CLEAN_DEVICE
        /// </summary>
        BRANELOR_MEA_CLEAN_DEVICE = 38,

        /// <summary>
        /// BRANELOR_MEA_COAT_DEVICE
        /// </summary>
        BRANELOR_MEA_COAT_DEVICE = 39,

        /// <summary>
        /// BRANELOR_SMARTIMPLANT_DEVICE
        /// </summary>
        BRANELOR_SMARTIMPLANT_DEVICE = 40,

        /// <summary>
        /// BRANELOR_MBC08_DEVICE
        /// </summary>
        BRANELOR_MBC08_DEVICE = 41,

        /// <summary>
        /// BRANELOR_PEDOTER_DEVICE
        /// </summary>
        BRANELOR_PEDOTER_DEVICE = 42,

        /// <summary>
        /// BRANELOR_PPC_DEVICE
        /// </summary>
        BRANELOR_PPC_DEVICE = 43,

        /// <summary>
        /// WARNER_VALVE_CONTROL_DEVICE
        /// </summary>
        WARNER_VALVE_CONTROL_DEVICE = 7000,

        /// <summary>
        /// HEKA_LIH3_DEVICE
        /// </summary>
        HEKA_LIH3_DEVICE = 8000,

        /// <summary>
        /// ALA_VC3_DEVICE
        /// </summary>
        ALA_VC3_DEVICE = 9990,

        /// <summary>
        /// CYPRESS CONTROLLER BASED USB DEVICE
        /// </summary>
        JALDEVIA_USB_CYPRESS = 9991,

        /// <summary>
        /// The MEA system (data acquisition)
        /// </summary>
        BranelorMeaSystem = BRANELOR_MEA_DEVICE,

        /// <summary>
        /// The stimulator of the MEA system
        /// </summary>
        PellaRa = BRANELOR_STG_DEVICE,
    }
}
