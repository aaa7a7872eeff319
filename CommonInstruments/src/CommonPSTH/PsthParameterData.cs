using System.Collections.Generic;

namespace CommonInstruments.CommonPSTH
{
    /// <summary>
    /// The PSTH analyzer results of one electrode: the trigger times (s) and the values of each
    /// parameter per trigger. Timestamps is null when the electrode has no results.
    /// </summary>
    public class PsthParameterData
    {
        public List<double> Timestamps { get; set; }

        public List<PsthParameterValues> Parameter { get; set; } = new List<PsthParameterValues>();
    }
}
