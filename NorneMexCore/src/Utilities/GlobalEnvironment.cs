using System;
using System.Diagnostics;
using System.Reflection;
using NorneMex.Core.Instruments.Accessories.VisualAppearance;

namespace NorneMex.Utilities
{
    /// <summary>
    /// What the program tells every instrument about how it runs: its name and version, its
    /// instance, its modes (test, debug, simulation, ...) and its theme.
    /// </summary>
    public class GlobalEnvironment
    {
        public GlobalEnvironment(string programName, Version programVersion, ProcessorArchitecture processorArchitecture)
        {
            ProgramName = programName;
            ProgramVersion = programVersion;
            ProcessorArchitecture = processorArchitecture;
            ThirdPartyVendor = new ThirdPartyVendor();
            MaxInstanceCount = 1;
        }

        public string ProgramName { get; private set; }

        public Version ProgramVersion { get; private set; }

        public ProcessorArchitecture ProcessorArchitecture { get; private set; }

        /// <summary>
        /// The index of this program instance when several run side by side, 0 for the first.
        /// </summary>
        public int InstanceIndex { get; set; }

        public int MaxInstanceCount { get; set; }

        public bool DebugMode { get; set; }

        public bool TestMode { get; set; }

        public bool ExperimentalMode { get; set; }

        public bool SimulationMode { get; set; }

        public bool ReplayUntilStop { get; set; }

        public bool GrapheneOffsetCorrection { get; set; }

        public bool MultipleStimulationElectrodes { get; set; }

        public Theme Theme { get; set; }

        public TraceLevel TraceLevel { get; set; }

        public ThirdPartyVendor ThirdPartyVendor { get; private set; }
    }
}
