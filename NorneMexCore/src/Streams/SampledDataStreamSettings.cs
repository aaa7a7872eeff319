using Branelor.DeviceTools;

namespace NorneMex.Core.Streams
{
    /// <summary>
    /// Settings of a sampled stream: besides the stream settings, its sample rate and the
    /// conversion of its samples into physical units.
    /// </summary>
    public class SampledDataStreamSettings : StreamSettings
    {
        private SampledDataStreamSettings()
        {
        }

        public SampledDataStreamSettings(EnStreamType enStreamType, EnStreamSpecificType enStreamSpecificType, string userDefinedName, bool isDataSource = true)
            : base(enStreamType, enStreamSpecificType, userDefinedName, isDataSource)
        {
            PhysicalUnitInfoHandler = new PhysicalUnitInfoHandler();
        }

        public PhysicalUnitInfoHandler PhysicalUnitInfoHandler { get; set; }

        /// <summary>
        /// True if the offset of the GE2100 graphene electrodes is corrected in the samples.
        /// </summary>
        public bool Ge2100OffsetCorrection { get; set; }

        public override StreamSettings Copy()
        {
            var copy = (SampledDataStreamSettings)base.Copy();
            copy.PhysicalUnitInfoHandler = PhysicalUnitInfoHandler == null ? null : PhysicalUnitInfoHandler.Copy(PhysicalUnitInfoHandler);
            return copy;
        }
    }
}
