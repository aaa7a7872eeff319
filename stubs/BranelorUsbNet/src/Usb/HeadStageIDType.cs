// Stand-in for the device library's identification of a W2100 headstage: its ID, type, serial
// number and stimulation properties.
namespace Branelor.Usb
{
    public class HeadStageIDType
    {
        public enum HeadstageTypeEnum
        {
            HeadstageType_EA1X32_Poly2_Standard = 1,
            HeadstageType_3BR_StimOhne_Flex,
            HS_TSNrOf4TypeID,
            VOLTAGE_STIMULATION_HS,
            CURRENT_STIMULATION_HS,
            OPTO_WITH_CURRENT_HS
        }

        public int ID { get; set; }

        public string SN { get; set; }

        public uint Entry { get; set; }

        public HeadstageTypeEnum HeadstageType { get; set; }

        public int NumberOfAnalogChannels { get; set; }

        public int NumberOfStimulationChannels { get; set; }

        public bool HasIMU { get; set; }

        public bool HasOptoCurrentMessurement { get; set; }

        public bool W16IsW14 { get; set; }

        public StimulusParametersNet StimulusParameters { get; set; } = new StimulusParametersNet();
    }
}
