using System.Collections.Generic;
using GalteLio.Parameter;

namespace BranelorDisplayControls.Common
{
    /// <summary>
    /// An entry of a parameter display's choice of parameters: its name and the analyzer
    /// parameters it stands for.
    /// </summary>
    public class ParameterInfo
    {
        public ParameterInfo(string name, List<EnSweepAnalyzerParameter> parameters)
        {
            Name = name;
            Parameters = parameters;
        }

        public string Name { get; }

        public List<EnSweepAnalyzerParameter> Parameters { get; }

        public override string ToString()
        {
            return Name;
        }
    }
}
