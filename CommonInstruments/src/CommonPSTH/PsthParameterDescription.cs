using GalteLio.Parameter;

namespace CommonInstruments.CommonPSTH
{
    /// <summary>
    /// A PSTH analyzer parameter with its export description.
    /// </summary>
    public class PsthParameterDescription
    {
        public PsthParameterDescription(EnPsthAnalyzerParameter parameter)
        {
            Parameter = parameter;
            OriginalData = ParameterHelper.GetDescription(parameter);
        }

        public EnPsthAnalyzerParameter Parameter { get; }

        public ParameterDescription OriginalData { get; }
    }
}
