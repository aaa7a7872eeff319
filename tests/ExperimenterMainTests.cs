/*
 * Tests the main program's start-up pieces. Command-line arguments are parsed into start options.
 * Application settings are saved to ini files and loaded again, with values kept per instance and
 * per device and an edition chosen by a special ini. The options and headstage dialogs' view
 * models apply their mode rules. A predefined spike detection rack is built through
 * InstrumentControl, and unreadable free disk space is checked. xUnit builds a new instance of
 * each test class per test, so every test of the first class gets its own constructor and Dispose
 * pair around it.
 */
using System;
using System.Diagnostics;
using System.IO;
using Branelor.DeviceTools;
using ExperimenterMain;
using ExperimenterMain.DlgChangeW2100HeadstageMode;
using ExperimenterMain.OptionsDialog;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The program's start-up options and settings, through the classes the main window hands them
    /// to. The user's ini files go to a folder of the test's own; the common ini (below
    /// CommonApplicationData) and its folder are put back as they were.
    /// </summary>
    public class ExperimenterMainTests : IDisposable
    {
        /// <summary>
        /// The ini shared by all instances; it lies in a program folder below commonFolder.
        /// </summary>
        private const string CommonIniName = "Multi Channel Experimenter Global.ini";
        /// <summary>
        /// A unique folder per test instance. The N format gives 32 hex digits without dashes, so
        /// separate runs do not share it.
        /// </summary>
        private readonly string configHome = Path.Combine(Path.GetTempPath(), "experimenter-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured before the constructor changes it, so Dispose can put it back. A null restores
        /// the variable's absence, since SetEnvironmentVariable with null removes it.
        /// </summary>
        private readonly string previousConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private readonly string commonFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Branelor");
        /// <summary>
        /// Recorded before any test writes, so Dispose removes the whole common folder only when
        /// the test created it.
        /// </summary>
        private readonly bool commonFolderExisted;
        private readonly string commonIni;
        /// <summary>
        /// Null when no common ini existed; Dispose uses this to choose between rewriting and
        /// deleting the ini.
        /// </summary>
        private readonly string commonIniBefore;

        public ExperimenterMainTests()
        {
            // Set before any test body builds an ApplicationSettings.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
            commonFolderExisted = Directory.Exists(commonFolder);
            commonIni = Path.Combine(commonFolder, "Multi Channel Experimenter", CommonIniName);
            commonIniBefore = File.Exists(commonIni) ? File.ReadAllText(commonIni) : null;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previousConfigHome);
            // An earlier ini is written back. Otherwise a common folder the test created is
            // removed whole. Otherwise only an ini the test added is deleted, and the folder that
            // was already there stays.
            if (commonIniBefore != null)
            {
                File.WriteAllText(commonIni, commonIniBefore);
            }
            else if (!commonFolderExisted && Directory.Exists(commonFolder))
            {
                Directory.Delete(commonFolder, true);
            }
            else if (File.Exists(commonIni))
            {
                File.Delete(commonIni);
            }

            // A test that wrote nothing to this folder may never have created it, hence the check.
            if (Directory.Exists(configHome))
            {
                Directory.Delete(configHome, true);
            }
        }

        [Fact]
        public void CommandLineGivesTheStartOptions()
        {
            // The program passes its whole command line, the program file first.
            var options = new CommandLineOptions(new[] { "ExperimenterMain.exe", "-d", "-exp", "setup.mse", "-daq", "W2100", "-s", "rec.msrd", "-i", "r", "-p", "3", "-acc" });

            // Each flag that takes a value reads the next argument: -exp setup.mse, -daq the
            // plug-in name, -s rec.msrd, -i r and -p 3. The flags -d and -acc stand alone.
            Assert.True(options.IsDebugMode);
            Assert.Equal("setup.mse", options.ExperimentSetupOption.Value);
            Assert.Equal("W2100", options.GetDaqPlugin());
            Assert.Equal("rec.msrd", options.GetSimulationFile());
            Assert.True(options.IsReplayOnly());
            // -p sets the plug-in trace level, and 3 maps to TraceLevel.Info in the Off 0, Error
            // 1, Warning 2, Info 3, Verbose 4 order of the enum.
            Assert.Equal(TraceLevel.Info, CommandLineOptions.GetTraceLevel(options.PluginTraceLevelOption));
            Assert.True(options.EnableAccelerator);
            // No test-mode flag was passed, so IsTestMode stays false.
            Assert.False(options.IsTestMode);
        }

        [Fact]
        public void CommandLineOptionsThatAreMissingOrOutOfRange()
        {
            // Not even the program file is passed here. With no arguments, the missing plug-in is
            // null but the missing simulation file is an empty string.
            var none = new CommandLineOptions(new string[0]);
            Assert.Null(none.GetDaqPlugin());
            Assert.Equal(string.Empty, none.GetSimulationFile());
            Assert.False(none.IsReplayOnly());
            Assert.Equal(TraceLevel.Off, CommandLineOptions.GetTraceLevel(none.TraceLevelOption));

            // A trace level beyond Verbose is Error; only a lower-case r in -i means replay only.
            var odd = new CommandLineOptions(new[] { "-l", "7", "-i", "R" });
            Assert.Equal(TraceLevel.Error, CommandLineOptions.GetTraceLevel(odd.TraceLevelOption));
            Assert.False(odd.IsReplayOnly());
            // The lower-case r may sit anywhere in the -i value, so xr also means replay only.
            Assert.True(new CommandLineOptions(new[] { "-i", "xr" }).IsReplayOnly());
        }

        [Fact]
        public void SettingsAreSavedAndLoadedAgain()
        {
            var settings = new ApplicationSettings();
            // The index is set before the values are assigned; the next test shows the window
            // place is kept per instance.
            settings.SetInstanceIndex(1);
            settings.WindowWidth = 1234;
            settings.WindowLeft = 56;
            settings.GuiTheme = "Red Light";
            settings.PathToRackFiles = Path.Combine(configHome, "racks");
            settings.KnownVideoSyncServerHostnames.Add("videohost");
            settings.LastVideoSyncServerHostname = "videohost";
            // GUI values, paths and known video hosts are each written by their own save method,
            // so all three are called.
            settings.SaveGuiToIni();
            settings.SavePathsToIni();
            settings.SaveKnownVideoHostsToIni();

            var loaded = new ApplicationSettings();
            // A new object given the same index reads back the values the three saves wrote.
            loaded.SetInstanceIndex(1);
            Assert.Equal(1234, loaded.WindowWidth);
            Assert.Equal(56, loaded.WindowLeft);
            Assert.Equal("Red Light", loaded.GuiTheme);
            Assert.Equal(Path.Combine(configHome, "racks"), loaded.PathToRackFiles);
            Assert.Equal(new[] { "videohost" }, loaded.KnownVideoSyncServerHostnames);
            Assert.Equal("videohost", loaded.LastVideoSyncServerHostname);
        }

        [Fact]
        public void WindowPlaceIsKeptForEachInstance()
        {
            var settings = new ApplicationSettings();
            settings.SetInstanceIndex(1);
            settings.WindowWidth = 1234;
            settings.GuiTheme = "Red Light";
            settings.SaveGuiToIni();

            var other = new ApplicationSettings();
            other.SetInstanceIndex(2);
            // Instance 2 reads a width of 900, not the 1234 saved under instance 1, while the
            // theme saved by instance 1 is shared.
            Assert.Equal(900, other.WindowWidth);
            Assert.Equal("Red Light", other.GuiTheme);
        }

        [Fact]
        public void ScuStimulatorModeFollowsTheMultiInstanceMode()
        {
            var settings = new ApplicationSettings { IsMe2100MultiInstanceMode = true, ScuStimulatorMode = EnScuStimulatorMode.SingleInstance };
            settings.SaveCommonOptionsToIni();
            var multi = new ApplicationSettings();
            // With multi-instance mode on, the saved SingleInstance comes back as MultiInstance.
            Assert.Equal(EnScuStimulatorMode.MultiInstance, multi.ScuStimulatorMode);
            Assert.True(multi.IsScuStimulatorMultiInstanceMode);

            new ApplicationSettings { IsMe2100MultiInstanceMode = false, ScuStimulatorMode = EnScuStimulatorMode.MultiInstance }.SaveCommonOptionsToIni();
            // With multi-instance mode off, a saved MultiInstance comes back as SingleInstance,
            // while a saved FirstInstance is kept, as the next lines show.
            Assert.Equal(EnScuStimulatorMode.SingleInstance, new ApplicationSettings().ScuStimulatorMode);

            new ApplicationSettings { IsMe2100MultiInstanceMode = false, ScuStimulatorMode = EnScuStimulatorMode.FirstInstance }.SaveCommonOptionsToIni();
            Assert.True(new ApplicationSettings().IsScuStimulatorFirstInstanceMode);
        }

        [Fact]
        public void UsbMeLayoutIsKeptForEachDevice()
        {
            // The two devices differ only in serial number, and the test shows the stored layout
            // tells them apart.
            var device = new DeviceID { VendorID = 0x1A2B, ProductID = 0x10, SerialNumber = "42" };
            var otherDevice = new DeviceID { VendorID = 0x1A2B, ProductID = 0x10, SerialNumber = "43" };
            var settings = new ApplicationSettings();
            // A device with nothing stored reads as a linear layout.
            Assert.True(settings.IsUsbMeLinearLayout(device));

            // No save call follows, yet a new object reads false, so SetUsbMeLinearLayout stores
            // the layout itself.
            settings.SetUsbMeLinearLayout(device, false);

            var loaded = new ApplicationSettings();
            Assert.False(loaded.IsUsbMeLinearLayout(device));
            Assert.True(loaded.IsUsbMeLinearLayout(otherDevice));
        }

        [Fact]
        public void SpecialApplicationIniChoosesTheEdition()
        {
            // The Application key of this ini picks the edition. Edu adds the Edu suffix to
            // ProgramName, and an unknown value such as Deluxe makes the constructor throw
            // ArgumentException.
            string specialIni = Path.Combine(ApplicationSettings.ConfigurationFilePath, "SpecialApplication.ini");
            Directory.CreateDirectory(ApplicationSettings.ConfigurationFilePath);
            try
            {
                File.WriteAllText(specialIni, "[SpecialApplication]\nApplication=Edu\n");
                Assert.Equal("Multi Channel Experimenter Edu", new ApplicationSettings().ProgramName);

                File.WriteAllText(specialIni, "[SpecialApplication]\nApplication=Deluxe\n");
                Assert.Throws<ArgumentException>(() => new ApplicationSettings());
            }
            finally
            {
                // Deleted in finally, whether or not the asserts pass, so no later
                // ApplicationSettings in this run picks up the edition.
                File.Delete(specialIni);
            }
        }

        [Fact]
        public void GlobalOptionsStoreAnScuModeOnlyInMultiInstanceMode()
        {
            var options = new DlgGlobalOptionsViewModel(false, EnScuStimulatorMode.SingleInstance, false);

            // Chosen in single instance mode, the SCU mode is only remembered.
            options.IsScuFirstInstanceMode = true;
            // While single instance mode is on, the effective mode stays SingleInstance even
            // though FirstInstance was chosen.
            Assert.Equal(EnScuStimulatorMode.SingleInstance, options.EffectiveScuStimulatorMode);

            options.IsMultiInstanceMode = true;
            // Turning multi-instance mode on brings back the FirstInstance choice that was
            // remembered.
            Assert.Equal(EnScuStimulatorMode.FirstInstance, options.EffectiveScuStimulatorMode);

            // Switching back to single instance mode hides it again.
            options.IsSingleInstanceMode = true;
            Assert.Equal(EnScuStimulatorMode.SingleInstance, options.EffectiveScuStimulatorMode);
        }

        [Fact]
        public void W2100MultiWellModeNeedsMultiHeadstageMode()
        {
            var mode = new DlgChangeW2100HeadstageModeViewModel(true, true);

            mode.IsMultiHeadstageMode = false;

            // Clearing multi-headstage mode clears multi-well mode as well.
            Assert.False(mode.IsMultiWellMode);
        }

        /// <summary>Each binding of the main window's dialogs names a public member of its view model.</summary>
        [Theory]
        [InlineData("ExperimenterMain/src/OptionsDialog/DlgOptions.xaml", "ExperimenterMain.OptionsDialog.DlgOptionsViewModel, ExperimenterMain", null)]
        [InlineData("ExperimenterMain/src/LoadSaveExperiment/DlgSaveExperiment.xaml", "CommonGui.DlgSaveExperimentViewModel, CommonGui", null)]
        [InlineData("ExperimenterMain/src/AboutDialog/DlgAbout.xaml", "ExperimenterMain.AboutDialog.DlgAboutViewModel, ExperimenterMain", null)]
        [InlineData("ExperimenterMain/src/DlgShowInstrumentInfo.xaml", "ExperimenterMain.DlgShowInstrumentInfoViewModel, ExperimenterMain", null)]
        [InlineData("ExperimenterMain/src/DlgChangeMeDeviceLayout/DlgChangeDeviceLayout.xaml", "ExperimenterMain.DlgChangeMeDeviceLayout.DlgChangeDeviceLayoutViewModel, ExperimenterMain", null)]
        [InlineData("ExperimenterMain/src/DlgChangeW2100HeadstageMode/DlgChangeW2100HeadstageMode.xaml", "ExperimenterMain.DlgChangeW2100HeadstageMode.DlgChangeW2100HeadstageModeViewModel, ExperimenterMain", null)]
        [InlineData("ExperimenterMain/src/DlgChangeWirelessDevice/DlgChangeWirelessDevice.xaml", "ExperimenterMain.DlgChangeWirelessDevice.DlgChangeWirelessDeviceViewModel, ExperimenterMain", null)]
        public void DialogBindingsNamePublicMembersOfTheirViewModels(string xaml, string viewModel, string itemType)
        {
            // The same check as for the data analyzer's display, run over each dialog's XAML with
            // its view model and a null item type.
            AlnoTraTests.AssertBindingsNameMembers(xaml, viewModel, itemType);
        }
    }
}

namespace Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Branelor.Tools;
    using GalteLio.InstrumentManagement;
    using NorneMex.Core.ExtensionDefinitions;
    using NorneMex.Core.Instruments.Contracts;
    using NorneMex.Core.Ports;
    using NorneMex.Core.Streams;
    using Xunit;

    /// <summary>
    /// The main window's predefined racks, built through InstrumentControl as the window builds
    /// them, with instruments whose ports carry the streams the program's instruments carry (the
    /// plug-ins' own instruments need WPF); and the free disk space its recorder checks.
    /// </summary>
    public class ExperimenterMainRackTests
    {
        /// <summary>
        /// Pairs a test instrument with the metadata AddInstrument takes. A new Guid per call keeps
        /// the instruments apart, and addPorts runs first, so the ports exist before the instrument
        /// is added.
        /// </summary>
        private static Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> Instrument(string uniqueName, Action<GalteLioTestInstrument> addPorts)
        {
            var instrument = new GalteLioTestInstrument();
            addPorts(instrument);
            var metadata = new BranelorExtensionMetadataAttribute { UniqueName = uniqueName, DisplayName = uniqueName, Guid = Guid.NewGuid().ToString(), DeviceCategory = "None", VersionMajor = 1 };
            return Tuple.Create((IBranelorExtensionMetadata)metadata, (IMultichannelSuiteInstrument)instrument);
        }

        /// <summary>
        /// Adds an output port that takes unlimited connections; the stream is named after the
        /// specific type's enum name.
        /// </summary>
        private static void Out(GalteLioTestInstrument instrument, EnStreamType type, EnStreamSpecificType specificType)
        {
            instrument.Ports.AddDataOutPort(instrument, EnPortMultiplicity.Unlimited, new StreamSettings(type, specificType, specificType.ToString()));
        }

        [Fact]
        public void SpikeDetectionRackConnectsItsInstruments()
        {
            var daq = Instrument("DataAcquisition", i =>
            {
                Out(i, EnStreamType.Electrode, EnStreamSpecificType.ElectrodeRaw);
                Out(i, EnStreamType.AnalogAux4Mc, EnStreamSpecificType.AnalogAux4Mc);
                Out(i, EnStreamType.DigitalAux4Mc, EnStreamSpecificType.DigitalAux4Mc);
                Out(i, EnStreamType.Event, EnStreamSpecificType.DigitalEventMe2100Feedback);
            });
            var filter = Instrument("FilterInstrument", i =>
            {
                // This input port is declared eAnalog, yet the ElectrodeRaw connection from the
                // acquisition to it succeeds below.
                i.Ports.AddDataInPort(i, EnPortMultiplicity.Single, new StreamSettings(EnStreamType.Electrode, EnStreamSpecificType.eAnalog, "Raw Data"));
                Out(i, EnStreamType.Electrode, EnStreamSpecificType.eFilteredAnalog);
            });
            var spikeDetector = Instrument("SpikeDetector", i =>
            {
                Out(i, EnStreamType.Segment, EnStreamSpecificType.Segment);
                i.Ports.AddDataInPort(i, EnPortMultiplicity.Single, new StreamSettings(EnStreamType.Electrode, EnStreamSpecificType.Raw, "Raw Data"));
                Out(i, EnStreamType.TimeStamp, EnStreamSpecificType.TimeStamp);
            });
            // The recorder's one continuous input port receives three of the five connections
            // below: raw data, segments and time stamps.
            var recorder = Instrument("Recorder", i => i.Ports.AddContinuousDataInPort(i, EnPortMultiplicity.RequiredWritableSingle,
                new List<StreamSettings> { new StreamSettings(EnStreamType.Electrode, EnStreamSpecificType.ElectrodeRaw, "Raw Data") }));
            var control = new InstrumentControl();
            foreach (var instrument in new[] { daq, filter, spikeDetector, recorder })
            {
                // All four instruments are added to the control before any connection is made
                // between them.
                Assert.True(control.AddInstrument(instrument, false, null).IsOK());
            }

            // The connections of the spike detection rack (MainWindowViewModel.OpenSpikeSorterExperiment).
            var rack = new[]
            {
                (daq, EnStreamType.Electrode, EnStreamSpecificType.ElectrodeRaw, recorder),
                (daq, EnStreamType.Electrode, EnStreamSpecificType.ElectrodeRaw, filter),
                (filter, EnStreamType.Electrode, EnStreamSpecificType.eFilteredAnalog, spikeDetector),
                (spikeDetector, EnStreamType.Segment, EnStreamSpecificType.Segment, recorder),
                (spikeDetector, EnStreamType.TimeStamp, EnStreamSpecificType.TimeStamp, recorder),
            };
            foreach (var (from, type, specificType, to) in rack)
            {
                // Only the result is checked, and its message is shown if the assert fails; the
                // out value is discarded.
                ResultTuple result = control.ConnectDataProcessingInstruments(from.Item2, type, specificType, to.Item2, null, out _);
                Assert.True(result.IsOK(), result.Message);
                // The diagram then draws the connection between these two ports.
                Assert.NotNull(from.Item2.Ports.GetDataOutPort(type));
                Assert.NotNull(to.Item2.Ports.GetDataInPort(type));
            }

            // Five rack entries give five connections, and three of them end at the recorder's
            // single continuous port, as the next line checks.
            Assert.Equal(5, control.GetNumberOfConnections());
            Assert.Equal(3, recorder.Item2.Ports.GetDataInPorts().OfType<ContinuousDataInPort>().Single().NumberOfConnections);
            // A stream that no instrument sends is refused.
            Assert.False(control.ConnectDataProcessingInstruments(daq.Item2, EnStreamType.AnalogData, EnStreamSpecificType.AnalogData, recorder.Item2, null, out _).IsOK());
        }

        [Fact]
        public void FreeSpaceThatCannotBeReadIsNegative()
        {
            // The embedded null character makes the path unreadable. The failure comes back as a
            // negative byte count, not as an exception.
            long unreadable = DiskFreeSpace.GetAvailableFreeBytes("no\0path");

            // The callers scale it to megabytes or gigabytes and take a negative value as no value.
            Assert.True(unreadable / 1024 / 1024 / 1024 < 0);
            // A readable folder gives zero or more bytes.
            Assert.True(DiskFreeSpace.GetAvailableFreeBytes(Path.GetTempPath()) >= 0);
        }
    }
}
