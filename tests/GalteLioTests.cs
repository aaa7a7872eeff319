/*
 * Tests the plug-in loader, the checks on plug-in metadata, the wiring of instruments into an
 * experiment, and saving and loading experiments. GalteLioPluginFixture emits an assembly whose
 * public classes derive from the internal test instruments below, each class carrying
 * BranelorExtensionMetadataAttribute, and loads that assembly through a bootstrapper once per test
 * class. The tests then create instruments through the static InstrumentFactory, connect them in
 * InstrumentControl, and save and reload them with ExperimentSetupPersistance.
 * GalteLioTestInstrument records the order of start and stop calls in Calls, and the experiment
 * tests compare those lists. Each test also gets an empty temporary folder of its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Branelor.DeviceTools;
using Branelor.Tools;
using GalteLio.InstrumentManagement;
using GalteLio.Persistance;
using GalteLio.PluginManagement;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using Xunit;

// The test plug-in derives its instruments from the internal test instruments below.
[assembly: InternalsVisibleTo(Tests.GalteLioPluginFixture.PluginName)]

namespace Tests
{
    /// <summary>
    /// Settings of the test instruments: the user defined name, saved as an attribute.
    /// </summary>
    internal class GalteLioTestSettings : InstrumentSettings
    {
        public override string GetXmlString()
        {
            // XAttribute throws on a null value, so this needs UserDefinedName to be set first.
            // SetSettingsFromXmlString reads TestSettings as a child of the parsed root, so it
            // reads this output only when the output is wrapped in an outer element.
            return new XElement("TestSettings", new XAttribute("UserDefinedName", UserDefinedName)).ToString();
        }
    }

    /// <summary>
    /// A small processing instrument with one data in port (one connection) and one data out port
    /// of raw electrode data. The plug-ins' own instruments need WPF, so the tests use this one;
    /// it records the calls the experiment makes. Internal, so that the test runner does not
    /// read its members that name WPF types.
    /// </summary>
    internal class GalteLioTestInstrument : DataProcessingInstrument
    {
        /// <summary>
        /// The out port accepts any number of links, but the in port accepts only one. The test
        /// that refuses a second link into one instrument depends on the Single in port.
        /// </summary>
        public GalteLioTestInstrument()
        {
            Settings = new GalteLioTestSettings();
            Ports.AddDataOutPort(this, EnPortMultiplicity.Unlimited, new StreamSettings(EnStreamType.Analog, EnStreamSpecificType.ElectrodeRaw, "Electrode Raw Data"));
            Ports.AddDataInPort(this, EnPortMultiplicity.Single, new StreamSettings(EnStreamType.Analog, EnStreamSpecificType.ElectrodeRaw, "Electrode Raw Data"));
        }

        /// <summary>
        /// The tests compare the whole list in order, so recording any other call here would break
        /// their expected sequences.
        /// </summary>
        public List<string> Calls { get; } = new List<string>();

        public override ResultTuple SetSettingsFromXmlString(string xmlString, string pathToConfigFiles, string pathToUserConfig)
        {
            // If the TestSettings child is absent, Element returns null and the Attribute call
            // throws a NullReferenceException. If only the attribute is absent, the cast gives
            // null.
            Settings.UserDefinedName = (string)XElement.Parse(xmlString).Element("TestSettings").Attribute("UserDefinedName");
            return ResultTuple.CreateOkTuple();
        }

        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs streamSettingsChangedEventArgs, EnStreamSettingsChangedAction changedAction,
            out bool notifyOutPort, bool isFromDeserialize, DeviceID deviceID)
        {
            // The out parameter must be assigned. False means a change on the in port is never
            // passed on to the out port.
            notifyOutPort = false;
        }

        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            // Recorded so the experiment test can check that processing starts before acquisition
            // on the source.
            Calls.Add("StartDataProcessing");
            return ResultTuple.CreateOkTuple();
        }

        protected override ResultTuple DoStopDataProcessing(bool miniRecordingFinished)
        {
            // Recorded so the experiment test can check that processing stops only after
            // acquisition has stopped.
            Calls.Add("StopDataProcessing");
            return ResultTuple.CreateOkTuple();
        }

        protected override ResultTuple DoSuspendDataProcessing()
        {
            return ResultTuple.CreateOkTuple();
        }

        protected override ResultTuple DoResumeDataProcessing(long currentTimeStampInNanoSeconds)
        {
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Data passing through is not examined. The tests check only the order of calls and the
        /// links.
        /// </summary>
        protected override void DoContinuousWork(DataEventArgs dataArgs)
        {
        }
    }

    /// <summary>
    /// The data source of the test experiments.
    /// </summary>
    internal class GalteLioTestDataSource : GalteLioTestInstrument, IDataAcquisition
    {
        public ResultTuple StartDataAcquisition()
        {
            // Adds to the same Calls list as the processing overrides, so one list shows the
            // interleaving of processing and acquisition.
            Calls.Add("StartDataAcquisition");
            return ResultTuple.CreateOkTuple();
        }

        public void StopDataAcquisition()
        {
            Calls.Add("StopDataAcquisition");
        }

        public void HandleShutdown()
        {
        }
    }

    /// <summary>
    /// Builds a plug-in assembly of test instruments in a folder of its own and loads it through
    /// InstrumentBootstrapper, as the main window loads the program's plug-ins.
    /// </summary>
    public class GalteLioPluginFixture : IDisposable
    {
        /// <summary>
        /// Used three ways: as the name of the emitted assembly, as its file name with ".dll"
        /// appended, and as the InternalsVisibleTo target.
        /// </summary>
        public const string PluginName = "GalteLioTestPlugin";
        /// <summary>
        /// The tests ask the factory for the two valid instruments by these GUIDs. A valid unique
        /// name paired with the other instrument's GUID yields null.
        /// </summary>
        public const string SourceGuid = "6A1F0C52-3B7E-4C0B-9E47-1D2C3B4A5F60";
        public const string ProcessorGuid = "0E9D8C7B-6A59-4837-A625-14F3E2D1C0B9";

        public GalteLioPluginFixture()
        {
            Directory.CreateDirectory(Dir);
            // Nine entries. The first two are valid, and each of the other seven breaks exactly
            // one metadata rule by overriding one default of Metadata. The NoName entry passes an
            // explicit display name because its unique name is null. The metadata test keys its
            // dictionary by DisplayName, and ToDictionary throws on a null key.
            PluginFile = BuildPlugin(Dir,
                (typeof(GalteLioTestDataSource), Metadata("TestSource", SourceGuid)),
                (typeof(GalteLioTestInstrument), Metadata("TestProcessor", ProcessorGuid)),
                (typeof(GalteLioTestInstrument), Metadata(null, "0C1D2E3F-4A5B-4C6D-8E7F-901A2B3C4D5E", display: "NoName")),
                (typeof(GalteLioTestInstrument), Metadata("Bad Name", "1C1D2E3F-4A5B-4C6D-8E7F-901A2B3C4D5E")),
                (typeof(GalteLioTestInstrument), Metadata("NoGuid", null)),
                (typeof(GalteLioTestInstrument), Metadata("NoVersion", "2C1D2E3F-4A5B-4C6D-8E7F-901A2B3C4D5E", major: 0)),
                (typeof(GalteLioTestInstrument), Metadata("NoCategory", "3C1D2E3F-4A5B-4C6D-8E7F-901A2B3C4D5E", category: "NONE")),
                (typeof(GalteLioTestInstrument), Metadata("NoCardinality", "4C1D2E3F-4A5B-4C6D-8E7F-901A2B3C4D5E", cardinality: null)),
                (typeof(GalteLioTestInstrument), Metadata("BadCardinality", "5C1D2E3F-4A5B-4C6D-8E7F-901A2B3C4D5E", cardinality: "Some")));
            // Only the plug-in file is required here. Start checks that the required files exist,
            // as the missing-file test shows.
            Bootstrapper = NewBootstrapper(Dir, new List<string> { PluginFile });
            // Start runs once for the whole test class. Its result and warning are kept rather
            // than asserted here, so that a failure is reported by the test that checks it.
            StartResult = Bootstrapper.Start(out string warning);
            Warning = warning;
        }

        /// <summary>
        /// The initializer runs before the constructor body, so Dir is set when the constructor
        /// creates it. The "N" format gives 32 hex digits without hyphens, which makes the folder
        /// name unique for each fixture.
        /// </summary>
        public string Dir { get; } = Path.Combine(Path.GetTempPath(), "galtelio-" + Guid.NewGuid().ToString("N"));

        public string PluginFile { get; }

        public InstrumentBootstrapper Bootstrapper { get; }

        public ResultTuple StartResult { get; }

        public string Warning { get; }

        public void Dispose()
        {
            // Close is called only when Start succeeded.
            if (StartResult.IsOK())
            {
                Bootstrapper.Close();
            }

            try
            {
                Directory.Delete(Dir, true);
            }
            catch (Exception)
            {
                // The loaded plug-in may still be locked.
            }
        }

        /// <summary>
        /// A bootstrapper of its own for the folder; GetInstance would keep the first one made.
        /// </summary>
        public static InstrumentBootstrapper NewBootstrapper(string dir, List<string> requiredFiles)
        {
            // Activator with NonPublic binding flags reaches the bootstrapper's non-public
            // constructor. It takes the path of an Experimenter.exe inside the folder and the
            // required file names. The load test checks that PluginPath then equals this folder.
            return (InstrumentBootstrapper)Activator.CreateInstance(typeof(InstrumentBootstrapper), BindingFlags.Instance | BindingFlags.NonPublic, null,
                new object[] { Path.Combine(dir, "Experimenter.exe"), requiredFiles }, null);
        }

        /// <summary>
        /// The defaults make valid metadata: VersionMajor 1, DeviceCategory "None" and Cardinality
        /// "Multiple". DisplayName falls back to the unique name. "NONE" is passed to be rejected
        /// while "None" is accepted, so the test expects the category check to tell the two apart
        /// by case.
        /// </summary>
        private static Dictionary<string, object> Metadata(string uniqueName, string guid, string display = null, int major = 1, string category = "None", string cardinality = "Multiple")
        {
            return new Dictionary<string, object>
            {
                { "UniqueName", uniqueName }, { "DisplayName", display ?? uniqueName }, { "Guid", guid }, { "DeviceCategory", category },
                { "PaletteCategory", "General" }, { "OperationMode", "Experimenter" }, { "VersionMajor", major }, { "Cardinality", cardinality },
            };
        }

        /// <summary>
        /// Writes an assembly with one class per entry, derived from the given instrument class and
        /// carrying the given metadata, and returns its file name.
        /// </summary>
        private static string BuildPlugin(string dir, params (Type baseType, Dictionary<string, object> metadata)[] instruments)
        {
            var name = new AssemblyName(PluginName);
            // AssemblyBuilderAccess.Save, together with the directory argument, lets the dynamic
            // assembly be written to disk into dir by the Save call below.
            AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, dir);
            ModuleBuilder module = assembly.DefineDynamicModule(name.Name, name.Name + ".dll");
            Type attribute = typeof(BranelorExtensionMetadataAttribute);
            for (int i = 0; i < instruments.Length; i++)
            {
                // Public classes named Plugin.Instrument0, Plugin.Instrument1 and so on, each
                // deriving directly from the given internal test instrument.
                TypeBuilder type = module.DefineType("Plugin.Instrument" + i, TypeAttributes.Public | TypeAttributes.Class, instruments[i].baseType);
                // The default constructor calls the base class's parameterless constructor, so
                // every emitted instrument gets the ports and settings of GalteLioTestInstrument.
                type.DefineDefaultConstructor(MethodAttributes.Public);
                // The attribute is built with its parameterless constructor and then gets one
                // named property per dictionary key. A Dictionary enumerates Keys and Values in
                // the same order, so the property at position i receives the value at position i.
                // A key that names no property makes GetProperty return null, and the builder
                // throws.
                type.SetCustomAttribute(new CustomAttributeBuilder(attribute.GetConstructor(Type.EmptyTypes), new object[0],
                    instruments[i].metadata.Keys.Select(attribute.GetProperty).ToArray(), instruments[i].metadata.Values.ToArray()));
                // Every type must be created before the assembly is saved.
                type.CreateType();
            }
            assembly.Save(name.Name + ".dll");
            // Only the file name is returned. Callers combine it with Dir to get a path.
            return name.Name + ".dll";
        }
    }

    /// <summary>
    /// xUnit runs the tests of one named collection one after another. Every class in the
    /// "InstrumentFactory" collection therefore uses the static factory without overlapping with
    /// the others.
    /// </summary>
    [Collection("InstrumentFactory")]
    public class GalteLioTests : IClassFixture<GalteLioPluginFixture>, IDisposable
    {
        private readonly GalteLioPluginFixture plugin;
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so each test gets a fresh,
        /// unique folder for its files.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "galtelio-" + Guid.NewGuid().ToString("N"));

        public GalteLioTests(GalteLioPluginFixture plugin)
        {
            this.plugin = plugin;
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // The delete is recursive and, unlike the fixture's, lets any failure surface.
            Directory.Delete(dir, true);
        }

        private static Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> New(string uniqueName, string guid)
        {
            // Returns the metadata together with a new instance, or null when the name and GUID do
            // not match the same loaded description.
            return InstrumentFactory.GetInstrumentInstanceOf(uniqueName, new Guid(guid));
        }

        [Fact]
        public void PluginsLoadIntoTheFactory()
        {
            // The start message is shown if the assertion fails.
            Assert.True(plugin.StartResult.IsOK(), plugin.StartResult.Message);
            Assert.Null(plugin.Warning);
            Assert.Equal(plugin.Dir, plugin.Bootstrapper.PluginPath);

            var descriptions = InstrumentFactory.GetAllInstrumentDescriptions(true);
            // Only the two valid entries are described. Sorting makes the check independent of the
            // order in which the classes were loaded.
            Assert.Equal(new[] { "TestProcessor", "TestSource" }, descriptions.Item2.Select(m => m.UniqueName).OrderBy(n => n));
            // Every emitted class has PaletteCategory "General", and the filter leaves only
            // TestSource in that group.
            var palette = InstrumentFactory.GetAllInstrumentDescriptionsGroupedByPaletteCategory(m => m.UniqueName == "TestSource");
            Assert.Equal("TestSource", palette.Item2["General"].Single().UniqueName);

            var first = New("TestSource", GalteLioPluginFixture.SourceGuid);
            var second = New("TestSource", GalteLioPluginFixture.SourceGuid);
            Assert.IsAssignableFrom<GalteLioTestDataSource>(first.Item2);
            // Each factory call creates a new instance.
            Assert.NotSame(first.Item2, second.Item2);
            Assert.Null(New("TestSource", GalteLioPluginFixture.ProcessorGuid));
        }

        [Fact]
        public void CheckMetadataRejectsEachKindOfBadMetadata()
        {
            // Item1 holds the rejected entries as pairs of a message and the metadata. They are
            // keyed here by display name.
            var failed = InstrumentFactory.GetAllInstrumentDescriptions(true).Item1.ToDictionary(f => f.Item2.DisplayName, f => f.Item1);

            // Seven is the number of bad entries that BuildPlugin emits.
            Assert.Equal(7, failed.Count);
            Assert.Contains("UniqueName not found", failed["NoName"]);
            Assert.Contains("UniqueName contains invalid characters", failed["Bad Name"]);
            Assert.Contains("Guid not found or invalid", failed["NoGuid"]);
            Assert.Contains("Invalid or missing plugin version", failed["NoVersion"]);
            Assert.Contains("Invalid device category", failed["NoCategory"]);
            Assert.Contains("Empty or missing cardinality", failed["NoCardinality"]);
            Assert.Contains("Invalid cardinality", failed["BadCardinality"]);
            // Each message begins with the display name followed by ": ", for example "NoName: "
            // for the first bad entry.
            Assert.All(failed, f => Assert.StartsWith(f.Key + ": ", f.Value));
            // Rejected entries do not appear among the descriptions, even with a predicate that
            // accepts everything.
            Assert.DoesNotContain(InstrumentFactory.GetAllInstrumentDescriptionsWhere(m => true, true).Item2, m => failed.ContainsKey(m.DisplayName));
        }

        [Fact]
        public void StartFailsWhenARequiredPluginFileIsMissing()
        {
            // The plug-in is copied so that AlnoTra.dll is the only required file that is missing.
            File.Copy(Path.Combine(plugin.Dir, plugin.PluginFile), Path.Combine(dir, plugin.PluginFile));
            var bootstrapper = GalteLioPluginFixture.NewBootstrapper(dir, new List<string> { plugin.PluginFile, "AlnoTra.dll" });

            ResultTuple result = bootstrapper.Start(out _);

            Assert.False(result.IsOK());
            Assert.Contains("AlnoTra.dll", result.Message);
            // The message names only the missing file, not the one that is present.
            Assert.DoesNotContain(plugin.PluginFile, result.Message);
        }

        [Fact]
        public void AnExperimentRunsThroughInstrumentControl()
        {
            var control = new InstrumentControl();
            var source = New("TestSource", GalteLioPluginFixture.SourceGuid);
            var processor = New("TestProcessor", GalteLioPluginFixture.ProcessorGuid);
            Assert.True(control.AddInstrument(source, false, null).IsOK());
            Assert.True(control.AddInstrument(processor, false, null).IsOK());
            // Joins the source's analog electrode-raw out port with the processor's Single in
            // port.
            Assert.True(control.ConnectDataProcessingInstruments(source.Item2, EnStreamType.Analog, EnStreamSpecificType.ElectrodeRaw, processor.Item2, null, out _).IsOK());

            Assert.True(control.StartDataAcquisition(false, false).IsOK());
            Assert.True(control.StopDataAcquisition(false).IsOK());

            var sourceCalls = ((GalteLioTestInstrument)source.Item2).Calls;
            // On the source, processing starts before acquisition, and acquisition stops before
            // processing does.
            Assert.Equal(new[] { "StartDataProcessing", "StartDataAcquisition", "StopDataAcquisition", "StopDataProcessing" }, sourceCalls);
            Assert.Equal(new[] { "StartDataProcessing", "StopDataProcessing" }, ((GalteLioTestInstrument)processor.Item2).Calls);
            // Nothing in the test sets a name, so this is the user defined name the instrument has
            // after creation and adding: its unique name.
            Assert.Equal("TestProcessor", processor.Item2.Settings.UserDefinedName);
            Assert.Equal(1, control.GetNumberOfConnections());
        }

        [Fact]
        public void ASavedExperimentLoadsWithItsInstrumentsAndConnections()
        {
            var control = new InstrumentControl();
            var source = New("TestSource", GalteLioPluginFixture.SourceGuid);
            var processor = New("TestProcessor", GalteLioPluginFixture.ProcessorGuid);
            control.AddInstrument(source, false, null);
            control.AddInstrument(processor, false, null);
            // The rename is made after AddInstrument, so the saved file must carry "Filter A" and
            // the loaded copy must show it.
            processor.Item2.SetUserDefinedName("Filter A");
            control.ConnectDataProcessingInstruments(source.Item2, EnStreamType.Analog, EnStreamSpecificType.ElectrodeRaw, processor.Item2, null, out _);
            var persistance = new ExperimentSetupPersistance("Tests", "1.0");
            string file = Path.Combine(dir, "setup.mcs");
            // "two instruments" is stored as the description in the file and is read back by
            // LoadExperimentDescription.
            ExperimentSetupPersistance.WriteXmlToFile(persistance.CreateXDocumentFromExperiment(file, "two instruments", control, new ExperimentDiagramSettings()), file);

            LoadResult loaded = persistance.LoadFromXmlFile(file, dir, dir);

            Assert.False(loaded.LoadFailed);
            Assert.Empty(loaded.FailedInstruments);
            Assert.Empty(loaded.FailedConnections);
            Assert.Equal("two instruments", ExperimentSetupPersistance.LoadExperimentDescription(file, dir));
            var loadedSource = loaded.LoadedInstruments.Single(i => i.Item1.UniqueName == "TestSource");
            var loadedProcessor = loaded.LoadedInstruments.Single(i => i.Item1.UniqueName == "TestProcessor");
            // The loaded processor is a new object but keeps the saved ID.
            Assert.NotSame(processor.Item2, loadedProcessor.Item2);
            Assert.Equal(processor.Item2.ID, loadedProcessor.Item2.ID);
            Assert.Equal("Filter A", loadedProcessor.Item2.Settings.UserDefinedName);
            // VersionMajor 1 from Metadata gives the version string "1.0.0".
            Assert.Equal("1.0.0", loadedProcessor.Item2.ID.GetStandardVersionString());
            Connection connection = loaded.LoadedConnections.Single();
            Assert.Equal(source.Item2.ID, connection.OutInstrument);
            Assert.Equal(processor.Item2.ID, connection.InInstrument);
            Assert.Equal(EnStreamType.Analog, connection.OutPortID.StreamType);

            var loadedControl = new InstrumentControl();
            // The loaded instruments are added before they are connected, because the connection
            // refers to them by ID.
            loadedControl.AddInstrument(loadedSource, true, null);
            loadedControl.AddInstrument(loadedProcessor, true, null);
            // Connecting from the loaded Connection rebinds its out port to the newly loaded
            // source, as the next assertions check. AddConnection then counts it in the control.
            Assert.True(loadedControl.ConnectDataProcessingInstrumentsFromConnection(connection).IsOK());
            loadedControl.AddConnection(connection);
            Assert.Same(loadedSource.Item2, connection.OutPortID.ParentInstrument);
            Assert.Equal(1, loadedProcessor.Item2.Ports.GetDataInPort(EnStreamType.Analog).NumberOfConnections);
            // Disconnecting brings the count back to zero.
            Assert.True(loadedControl.DisconnectInstruments(connection).IsOK());
            Assert.Equal(0, loadedControl.GetNumberOfConnections());
        }

        [Fact]
        public void AnInstrumentSavedWithoutItsDataElementStillLoadsWithTheRestOfTheExperiment()
        {
            var control = new InstrumentControl();
            var source = New("TestSource", GalteLioPluginFixture.SourceGuid);
            var processor = New("TestProcessor", GalteLioPluginFixture.ProcessorGuid);
            control.AddInstrument(source, false, null);
            control.AddInstrument(processor, false, null);
            control.ConnectDataProcessingInstruments(source.Item2, EnStreamType.Analog, EnStreamSpecificType.ElectrodeRaw, processor.Item2, null, out _);
            var persistance = new ExperimentSetupPersistance("Tests", "1.0");
            XDocument doc = persistance.CreateXDocumentFromExperiment("setup.mcs", "", control, new ExperimentDiagramSettings());
            // Removes the data element of one instrument only. Loading must still yield both
            // instruments and the link between them.
            doc.Descendants("InstrumentData").First().Remove();
            string file = Path.Combine(dir, "setup.mcs");
            ExperimentSetupPersistance.WriteXmlToFile(doc, file);

            LoadResult loaded = persistance.LoadFromXmlFile(file, dir, dir);

            Assert.Empty(loaded.FailedInstruments);
            Assert.Equal(2, loaded.LoadedInstruments.Count);
            Assert.Single(loaded.LoadedConnections);
        }

        [Fact]
        public void AFileOfAnotherFormatFailsToLoadWithItsReason()
        {
            string file = Path.Combine(dir, "other.mcs");
            // Well-formed XML with a root other than the expected one.
            File.WriteAllText(file, "<Other />");

            LoadResult loaded = new ExperimentSetupPersistance("Tests", "1.0").LoadFromXmlFile(file, dir, dir);

            Assert.True(loaded.LoadFailed);
            // The exact reason string is part of what LoadFromXmlFile reports.
            Assert.Equal("wrong root, wrong file format", loaded.FailReason);
        }

        [Fact]
        public void InstrumentControlRefusesLoopsAndASecondLinkIntoASinglePort()
        {
            var control = new InstrumentControl();
            var source = New("TestSource", GalteLioPluginFixture.SourceGuid);
            var first = New("TestProcessor", GalteLioPluginFixture.ProcessorGuid);
            var second = New("TestProcessor", GalteLioPluginFixture.ProcessorGuid);
            foreach (var instrument in new[] { source, first, second })
            {
                control.AddInstrument(instrument, false, null);
            }
            // Two instances of the same description get distinct IDs, so both can sit in one
            // experiment.
            Assert.NotEqual(first.Item2.ID, second.Item2.ID);
            Assert.True(control.ConnectDataProcessingInstruments(source.Item2, EnStreamType.Analog, EnStreamSpecificType.ElectrodeRaw, first.Item2, null, out _).IsOK());
            Assert.True(control.ConnectDataProcessingInstruments(first.Item2, EnStreamType.Analog, EnStreamSpecificType.ElectrodeRaw, second.Item2, null, out _).IsOK());

            // source to first to second already exists, so second to source would close a loop.
            ResultTuple loop = control.ConnectDataProcessingInstruments(second.Item2, EnStreamType.Analog, EnStreamSpecificType.ElectrodeRaw, source.Item2, null, out _);
            ResultTuple toItself = control.ConnectDataProcessingInstruments(second.Item2, EnStreamType.Analog, EnStreamSpecificType.ElectrodeRaw, second.Item2, null, out _);
            // second's Single in port already holds the link from first.
            ResultTuple secondIntoSingle = control.ConnectDataProcessingInstruments(source.Item2, EnStreamType.Analog, EnStreamSpecificType.ElectrodeRaw, second.Item2, null, out _);

            Assert.False(loop.IsOK());
            Assert.Equal("A loop in the connections is not allowed", loop.Message);
            Assert.False(toItself.IsOK());
            Assert.False(secondIntoSingle.IsOK());
            // None of the three refused links was counted.
            Assert.Equal(2, control.GetNumberOfConnections());
        }

        /// <summary>
        /// The hidden clock links that AddInstrument makes from the acquisition name a stream no
        /// instrument holds a port of: each joins the in port the other instrument holds with the out
        /// port of its stream, and fails without a throw where the two hold none.
        /// </summary>
        [Fact]
        public void HiddenLinksJoinThePortsTheInstrumentsHoldOrFail()
        {
            var control = new InstrumentControl();
            var source = New("TestSource", GalteLioPluginFixture.SourceGuid);
            var stimulator = New("TestProcessor", GalteLioPluginFixture.ProcessorGuid);
            var withoutOutPort = New("TestProcessor", GalteLioPluginFixture.ProcessorGuid);
            foreach (var instrument in new[] { source, stimulator, withoutOutPort })
            {
                control.AddInstrument(instrument, false, null);
            }
            // Removes the analog out port, so this processor has no out port for a hidden link to
            // use.
            withoutOutPort.Item2.Ports.RemoveDataOutPort(withoutOutPort.Item2.Ports.GetDataOutPort(EnStreamType.Analog));

            // TimedTrigger with a clock type is a stream neither instrument has a port for. The
            // hidden flag reports that the link made instead is a hidden one.
            ResultTuple joined = control.ConnectDataProcessingInstruments(source.Item2, EnStreamType.TimedTrigger, EnStreamSpecificType.StatusMea2100ClockAnaOnly, stimulator.Item2, null, out bool hidden);
            ResultTuple none = control.ConnectDataProcessingInstruments(withoutOutPort.Item2, EnStreamType.TimedTrigger, EnStreamSpecificType.StatusMea2100ClockDigOnly, source.Item2, null, out _);

            Assert.True(joined.IsOK(), joined.Message);
            Assert.True(hidden);
            Connection link = control.GetConnections().Single();
            Assert.True(link.IsHidden);
            // The hidden link uses the source's analog electrode-raw out port, not the clock
            // stream that was asked for.
            Assert.Equal((EnStreamType.Analog, EnStreamSpecificType.ElectrodeRaw), (link.OutPortID.StreamType, link.OutPortID.StreamSpecificType));
            Assert.Equal(1, stimulator.Item2.Ports.GetDataInPort(EnStreamType.Analog).NumberOfConnections);
            Assert.False(none.IsOK());
        }
    }
}
