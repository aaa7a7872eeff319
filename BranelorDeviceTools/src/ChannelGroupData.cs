/*
 * Carries the per-group channel counts and the feedback flag that AdcChannelGroups.InitAllGroups
 * turns into consecutive hardware ID ranges; the setters are private or absent, so the values are
 * fixed once constructed.
 */
namespace Branelor.DeviceTools
{
    public class ChannelGroupData 
    {
        /// <summary>
        /// isFeedback comes before feedback here, unlike the property order. The counts from
        /// scuStgSideband onward default to 0, which gives those groups no IDs.
        /// </summary>
        public ChannelGroupData(int electrodes, int analog, int digital, bool isFeedback, int feedback, int stgSideband, int scuStgSideband=0, int quality=0, int gyro=0, int acc=0, int optoStim=0)
        {
            Electrodes = electrodes;
            IfbAnalog = analog;
            Digital = digital;
            Feedback = feedback;
            StgSideband = stgSideband;
            ScuStgSideband = scuStgSideband;
            Quality = quality;
            Gyro = gyro;
            Acc = acc;
            OptoStim = optoStim;
            IsFeedback = isFeedback;
        }

        public int Electrodes { get; }
        public int IfbAnalog { get; }
        public int Digital { get; private set; }
        public int Feedback { get; private set; }
        public int StgSideband { get; private set; }
        public int ScuStgSideband { get; private set; }
        public int Quality { get; private set; }
        public int Gyro { get; private set; }
        public int Acc { get; private set; }
        public int OptoStim { get; private set; }
        public bool IsFeedback { get; private set; }
    }
}
