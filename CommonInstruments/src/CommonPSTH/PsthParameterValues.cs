using System.Collections.Generic;

namespace CommonInstruments.CommonPSTH
{
    /// <summary>
    /// The values of one PSTH analyzer parameter, one per trigger.
    /// </summary>
    public class PsthParameterValues
    {
        public PsthParameterValues(PsthParameterDescription description, List<double> data)
        {
            Description = description;
            Data = data;
        }

        public PsthParameterDescription Description { get; }

        public List<double> Data { get; }
    }
}
