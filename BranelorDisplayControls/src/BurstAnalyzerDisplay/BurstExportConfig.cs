using System.Collections.Generic;
using GalteLio.Parameter;

namespace BranelorDisplayControls.BurstAnalyzerDisplay
{
    /// <summary>
    /// What the export of single bursts writes: whether it is on, the time stamp column, and the
    /// burst parameters.
    /// </summary>
    public class BurstExportConfig
    {
        public BurstExportConfig()
        {
            Enabled = true;
            TimeStamp = true;
            Parameters = new List<EnBurstAnalyzerParameter>((EnBurstAnalyzerParameter[])System.Enum.GetValues(typeof(EnBurstAnalyzerParameter)));
        }

        public bool Enabled { get; set; }

        public bool TimeStamp { get; set; }

        public List<EnBurstAnalyzerParameter> Parameters { get; }

        public bool IsParameterActive(EnBurstAnalyzerParameter parameter)
        {
            return Parameters.Contains(parameter);
        }
    }
}
