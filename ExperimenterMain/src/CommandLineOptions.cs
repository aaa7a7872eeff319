/*
 * Registers the program's command-line switches and parameters on a CmdLineParser, parses the
 * arguments once in the constructor and keeps each resulting option object as a property. The Is
 * and Enable properties only report whether a flag was present. The helper methods turn parameter
 * values into a DAQ plugin name, a replay-only flag, a simulation file path and a trace level.
 * Parse failures are caught and kept in ParseErrorMessage rather than thrown, so callers learn of
 * bad arguments only by checking that string.
 */
using System;
using System.Diagnostics;
using Branelor.Tools;

namespace ExperimenterMain
{
    //
    // *******************************
    // * Class CommandLineOptions    *
    // *******************************
    internal class CommandLineOptions
    {
        //
        public CmdLineParser.Option DebugOption
        {
            get;
            set;
        }
        public CmdLineParser.Option TraceLevelOption
        {
            get;
            set;
        }
        public CmdLineParser.Option PluginTraceLevelOption
        {
            get;
            set;
        }
        public CmdLineParser.Option DaqOption
        {
            get;
            set;
        }
        public CmdLineParser.Option SimulationFileOption
        {
            get;
            set;
        }
        public CmdLineParser.Option TestModeOption
        {
            get;
            set;
        }
        public CmdLineParser.Option SimulationOption
        {
            get;
            set;
        }
        /// <summary>
        /// These get-only options are assigned once in the constructor and cannot be replaced
        /// afterwards, unlike the settable ones around them.
        /// </summary>
        public CmdLineParser.Option ReplayUntilStopOption
        {
            get;
        }
        public CmdLineParser.Option GrapheneOffsetCorrection
        {
            get;
        }

        public CmdLineParser.Option MultipleStimulationElectrodes
        {
            get;
        }
        public CmdLineParser.Option ExperimentSetupOption
        {
            get;
        }
        public CmdLineParser.Option VisualXcceleratorOption
        {
            get;
            set;
        }
        public CmdLineParser.Option ImpossibleModeOption
        {
            get;
            set;
        }
        public CmdLineParser.Option HighQualityOption
        {
            get;
            set;
        }
        public CmdLineParser.Option InstrumentOption
        {
            get;
            set;
        }

        /// <summary>
        /// Empty after a successful parse; holds the exception message when parsing failed.
        /// </summary>
        public string ParseErrorMessage
        {
            get;
            set;
        }
        //
        //
        //
        public bool IsDebugMode
        {
            get
            {
                // True only when -d appeared; every flag property below reads IsMatched of its
                // option in the same way.
                return DebugOption.IsMatched;
            }
        }
        public bool IsTestMode
        {
            get
            {
                return TestModeOption.IsMatched;
            }
        }
        public bool IsSimulationMode
        {
            get
            {
                return SimulationOption.IsMatched;
            }
        }
        public bool IsReplayUntilStop
        {
            get
            {
                return ReplayUntilStopOption.IsMatched;
            }
        }
        public bool IsGrapheneOffsetCorrection
        {
            get
            {
                return GrapheneOffsetCorrection.IsMatched;
            }
        }
        public bool IsMultipleStimulationElectrodes
        {
            get
            {
                return MultipleStimulationElectrodes.IsMatched;
            }
        }
        public bool EnableAccelerator
        {
            get
            {
                return VisualXcceleratorOption.IsMatched;
            }
        }
        public bool EnableImpossibleMode
        {
            get
            {
                return ImpossibleModeOption.IsMatched;
            }
        }
        public bool EnableHighQuality
        {
            get
            {
                return HighQualityOption.IsMatched;
            }
        }
        //
        public CommandLineOptions(string[] commandLineArgs)
        {
            CmdLineParser parser = new CmdLineParser();

            parser.ThrowInvalidOptionsException = false;

            // Each Add call registers one flag and returns the option object that later reports
            // IsMatched and Value; string and int parameters carry a value, while bool switches
            // report only presence.
            InstrumentOption = parser.AddStringParameter("-i", "Instruments", false);
            DaqOption = parser.AddStringParameter("-daq", "DAQ", false);
            DebugOption = parser.AddBoolSwitch("-d", "DebugMode");
            TestModeOption = parser.AddBoolSwitch("-t", "TestMode");
            SimulationOption = parser.AddBoolSwitch("-m", "SimulationMode");
            ReplayUntilStopOption = parser.AddBoolSwitch("-rus", "ReplayUntilStop");
            TraceLevelOption = parser.AddIntParameter("-l", "TraceLevel", false);
            PluginTraceLevelOption = parser.AddIntParameter("-p", "PluginTraceLevel", false);
            SimulationFileOption = parser.AddStringParameter("-s", "SimulationFile", false);
            ExperimentSetupOption = parser.AddStringParameter("-exp", "Experiment Setup File", false);
            GrapheneOffsetCorrection = parser.AddBoolSwitch("-goc", "GrapheneOffsetCorrection");
            MultipleStimulationElectrodes = parser.AddBoolSwitch("-mse", "MultipleStimulationElectrodes");
            VisualXcceleratorOption = parser.AddBoolSwitch("-acc", "Visual Xccelerator");
            ImpossibleModeOption = parser.AddBoolSwitch("-np", "Impossible Mode");
            HighQualityOption = parser.AddBoolSwitch("-hq", "High Quality Fallback");

            // Reset before parsing, so an empty string means no error.
            ParseErrorMessage = string.Empty;

            // An InvalidOptionsException from Parse is caught so construction still completes, and
            // its message is kept for the caller to report.
            try
            {
                parser.Parse(commandLineArgs);
            }
            catch (CmdLineParser.InvalidOptionsException e)
            {
                ParseErrorMessage = e.Message;
            }
        }

        public string GetDaqPlugin()
        {
            // Returns null when -daq is absent, unlike GetSimulationFile, which returns an empty
            // string.
            if (DaqOption.IsMatched)
            {
                return (string)DaqOption.Value;
            }
            else
            {
                return null;
            }
        }

        public bool IsReplayOnly()
        {
            if (InstrumentOption.IsMatched)
            {
                string instruments = (string)InstrumentOption.Value;

                // Matches the letter r anywhere in the -i value and is case-sensitive, e.g. -i r
                // and -i rs give true, while -i s and -i R give false.
                if (instruments.Contains("r"))
                {
                    return true;
                }
            }
            return false;
        }


        public string GetSimulationFile()
        {
            if (SimulationFileOption.IsMatched)
            {
                return (string)SimulationFileOption.Value;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Static so it can convert either TraceLevelOption or PluginTraceLevelOption; the cast
        /// unboxes Value as an int, so it relies on the option holding a boxed int.
        /// </summary>
        public static TraceLevel GetTraceLevel(CmdLineParser.Option option)
        {
            // An absent option yields Off.
            TraceLevel result = TraceLevel.Off;

            if (option.IsMatched)
            {
                switch ((int)option.Value)
                {
                    case 0:
                        result = TraceLevel.Off;
                        break;
                    case 1:
                        result = TraceLevel.Error;
                        break;
                    case 2:
                        result = TraceLevel.Warning;
                        break;
                    case 3:
                        result = TraceLevel.Info;
                        break;
                    case 4:
                        result = TraceLevel.Verbose;
                        break;
                    // Values 0 to 4 map to Off, Error, Warning, Info and Verbose; out-of-range
                    // numbers such as 5 or -1 fall back to Error, not Off.
                    default:
                        result = TraceLevel.Error;
                        break;
                }
            }
            return result;
        }
    }
}
