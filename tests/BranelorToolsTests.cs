using System;
using System.IO;
using Branelor.Tools;
using Xunit;

namespace Tests
{
    public class BranelorToolsTests
    {
        [Fact]
        public void IniValuesSetAndSavedAreReadBackAndMissingOnesGiveTheDefault()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
            try
            {
                var ini = new IniFileHandler(file, false);
                ini["Gui"].SetInt("WindowHeight", 640);
                ini["Gui"].SetBool("RestoreMainWindow", true);
                ini["Config"].SetString("PathToRackFiles", @"C:\Data\Racks");
                ini.Save();

                var reread = new IniFileHandler(file, false);
                Assert.Equal(640, reread["Gui"].GetInt("WindowHeight", 600));
                Assert.True(reread["Gui"].GetBoolean("RestoreMainWindow", false));
                Assert.Equal(@"C:\Data\Racks", reread["Config"].GetValue<string>("PathToRackFiles", null));
                Assert.Equal(900, reread["Gui"].GetInt("WindowWidth", 900));
                Assert.False(reread.HasSection("Remote"));
                Assert.False(reread["Config"].HasKey("PathToStimulusFiles"));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void TheCommandLineParserMatchesOptionsAndReportsInvalidOnes()
        {
            var parser = new CmdLineParser();
            CmdLineParser.Option debug = parser.AddBoolSwitch("-d", "DebugMode");
            CmdLineParser.Option test = parser.AddBoolSwitch("-t", "TestMode");
            CmdLineParser.Option level = parser.AddIntParameter("-l", "TraceLevel", false);
            CmdLineParser.Option daq = parser.AddStringParameter("-daq", "DAQ", false);

            parser.Parse(new[] { "-daq", "MEA2100", "-d", "-l", "3" });
            Assert.True(debug.IsMatched);
            Assert.False(test.IsMatched);
            Assert.Equal(3, (int)level.Value);
            Assert.Equal("MEA2100", (string)daq.Value);

            Assert.Throws<CmdLineParser.InvalidOptionsException>(() => new CmdLineParser().Parse(new[] { "-x" }));
            var lenient = new CmdLineParser { ThrowInvalidOptionsException = false };
            CmdLineParser.Option lenientLevel = lenient.AddIntParameter("-l", "TraceLevel", false);
            lenient.Parse(new[] { "-l", "high", "-x" });
            Assert.False(lenientLevel.IsMatched);
        }

        [Fact]
        public void ADecimalSplitsIntoMantissaAndPowerOfTenAndTextTimesBecomeMicroseconds()
        {
            Assert.Equal(Tuple.Create(59605L, -6), Branelor.Tools.Convert.DecimalFractionToLongExp(0.059605m, int.MinValue));
            Assert.Equal(Tuple.Create(12345678901L, -3), Branelor.Tools.Convert.DecimalFractionToLongExp(12345678.9012345m, 3));
            Assert.Equal(50000, Branelor.Tools.Convert.Time("50 ms"));
            Assert.Equal(2000000, Branelor.Tools.Convert.Time("2 s"));
        }
    }
}
