/*
 * Abstract main-window view model that hosts instrument user interfaces in a Syncfusion
 * DockingManager, builds the connection ports drawn on diagram nodes, and stores rack setups.
 * Opening a node's UI names its window from the node's display name and instance, places it in the
 * docking manager and marks the instrument's window as open. Data and trigger ports are laid out
 * in rows on a node's top and bottom edges, and sync ports at the middle of its left and right
 * edges. Saving goes through a file-name dialog and an overwrite check, then writes the setup XML,
 * a PNG of the diagram and, separately, the docking layout as XML. Subclasses must assign the
 * docking manager, diagram view, node handler, instrument control and persistence fields before
 * these methods run, and IsDataAcquisitionRunning blocks deleting and connecting while true.
 */
#region Using directives
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using System.Windows.Controls;
using System.Diagnostics;

using Branelor.Tools;
using NorneMex.Core.Instruments.Accessories.VisualAppearance;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Streams;
using Syncfusion.Windows.Diagram;
using Syncfusion.Windows.Tools.Controls;

using WpfTools;
using WpfTools.MVVM;
using ActionCommand = WpfTools.MVVM.ActionCommand;
using Port = Syncfusion.Windows.Diagram.ConnectionPort;

using GalteLio.InstrumentManagement;
using GalteLio.Persistance;
#endregion Using directives


namespace CommonGui
{
    /// <summary>
    /// MainWindowViewModelBase is a viewmodel class defining the common behaviours of the BRANELOR Mainwindows.
    /// </summary>
    public abstract class MainWindowViewModelBase : ViewModelBase
    {
        #region Constants
        /// <summary>
        /// Extensions are stored without a dot; the dot is added at each use, so a rack named
        /// "Rack" is saved as "Rack.mse" or "Rack.msa".
        /// </summary>
        protected const string ExperimentSetupFileExtension = "mse";
        protected const string AnalyzerSetupFileExtension = "msa";
        #endregion Constants

        #region Fields
        /// <summary>
        /// False only from the moment a UI is opened with fromSerialize until that UI raises
        /// Loaded; OnInstrumentUiLoaded sets it back to true.
        /// </summary>
        protected bool loaded = true;
        // Stores directory where rack setup files are located:
        protected string rackFilePath;
        /// <summary>
        /// Base name of the rack without extension. An empty value means the rack has not been
        /// saved yet, and CheckDoSaveExperiment then shows the save dialog.
        /// </summary>
        protected string currentRackFileName;
        /// <summary>
        /// Passed to the save dialog as the preset description when the rack already has a name.
        /// </summary>
        protected string currentRackFileDescription;
        /// <summary>
        /// Null-checked in the CurrentTheme setter, so a theme can be set before it is assigned,
        /// but OnInstrumentUiLoaded and WriteSetupXmlFile use it without a check.
        /// </summary>
        protected InstrumentControl instrumentControl;
        protected ExperimentSetupPersistance experimentSetupPersistence;
        /// <summary>
        /// The handler and the docking and diagram fields that follow are never assigned in this
        /// class; subclasses must set them before ports are built, UIs are opened or a setup is
        /// saved.
        /// </summary>
        protected DiagramNodeHandlerBase diagramNodeHandler;
        protected DiagramView diagramView;
        protected DiagramModel diagramModel;
        protected DockingManager dockingManager;
        protected Theme currentTheme;
        /// <summary>
        /// Client size of the floating window for the node whose UniqueName is
        /// "TormeraVideoPlayer". ConfigInstrumentUiForDocking adds 20 to the width and 40 to the
        /// height.
        /// </summary>
        protected int TormeraVideoWidth;
        protected int TormeraVideoHeight;
        #endregion Fields

        #region Overrides
        /// <summary>
        /// While true, the delete commands cannot execute and hovering a port does not enable
        /// drawing connections.
        /// </summary>
        public abstract bool IsDataAcquisitionRunning { get; set; }
        #endregion Overrides

        #region Methods
        /// <summary>
        /// Its result becomes the header text of the instrument's docking window; it gets both the
        /// node's display name and its unique name.
        /// </summary>
        protected abstract string GetDockingManagerHeaderString(InstrumentNodeContentBase cnt, string displayName, string uniqueInstrumentName, InstrumentBase instrument);

        /// <summary>
        /// Sets the current title of rack
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="fileDescription"></param>
        public abstract void SetTitle(string fileName, string fileDescription);
        #endregion Methods

        #region Properties
        /// <summary>
        /// Both delete commands are built with the same handlers, so deleting a line connector and
        /// deleting a node run the same diagram Delete command.
        /// </summary>
        public ICommand CmdLineConnectorContextMenuDelete { get; set; }
        public ICommand CmdNodeContextMenuDelete { get; set; }

        /// <summary>
        /// Setting the same value does nothing. A change raises notification only for
        /// CurrentThemeUri, because bindings read the resource file name from it, and then passes
        /// the old and new theme to the instrument control.
        /// </summary>
        public Theme CurrentTheme
        {
            get { return currentTheme; }
            set
            {
                if (currentTheme != value)
                {
                    var oldTheme = currentTheme;
                    currentTheme = value;
                    OnChanged("CurrentThemeUri");
                    instrumentControl?.ThemeChanged(oldTheme, value);
                }
            }
        }

        /// <summary>
        /// Maps the theme to a resource dictionary file name. Any theme other than the two listed
        /// gives an empty string.
        /// </summary>
        public string CurrentThemeUri
        {
            get
            {
                switch (currentTheme)
                {
                    case Theme.StandardDark:
                        return "RedLightTheme.xaml";

                    case Theme.Standard:
                        return "StandardTheme.xaml";

                    default:
                        return string.Empty;
                }
            }
        }
        #endregion Properties

        public MainWindowViewModelBase()
        {
            this.rackFilePath = string.Empty;
            this.currentRackFileName = string.Empty;
            // Both commands are disabled while data acquisition runs, through
            // OnNodeDeleteCanExecute.
            this.CmdNodeContextMenuDelete =
                new ActionCommand
                    (
                        OnNodeContextMenuDelete,
                        OnNodeDeleteCanExecute
                    );
            this.CmdLineConnectorContextMenuDelete =
                new ActionCommand
                    (
                        OnNodeContextMenuDelete,
                        OnNodeDeleteCanExecute
                    );
        }

        /// <summary>
        /// Item1 is the node content and Item2 makes the window float at 1000 x 800. If the node
        /// has no UI, nothing happens and the wait cursor is not cleared. When restoring
        /// (fromSerialize), the cursor is cleared only once the UI raises Loaded; otherwise it is
        /// cleared at once.
        /// </summary>
        public void OpenInstrumentGui(Tuple<InstrumentNodeContentBase, bool> contentTuple, bool fromSerialize)
        {
            InstrumentNodeContentBase content = contentTuple.Item1;
            FrameworkElement fw = this.GetUIForNode( content );
            if ( fw != null )
            {
                if (fromSerialize)
                {
                    this.loaded = false;
                    fw.Loaded += OnInstrumentUiLoaded;
                }
                else
                    Mouse.OverrideCursor = null;

                // This name plus the node's instance becomes the window name, and
                // ActivateInstrumentGui rebuilds the same string to find the window, so both must
                // keep the same format.
                string displayName = this.diagramNodeHandler.GetNameForNode(content);
                this.ConfigInstrumentUiForDocking(fw, displayName, content, this.diagramNodeHandler.GetInstrumentForNode(content), contentTuple.Item2, content.InstrumentImage, fromSerialize);
                content.Instrument.OpenUI();
            }
        }

        /// <summary>
        /// Runs when a UI restored from a setup finishes loading. If any instrument reports its
        /// window as open, the handler detaches itself from that UI. In every case it clears the
        /// cursor override and sets loaded back to true.
        /// </summary>
        private void OnInstrumentUiLoaded(object sender, RoutedEventArgs e)
        {
            if (!this.loaded)
            {
                foreach(var i in this.instrumentControl.GetInstruments())
                {
                    if(i.Item2.Settings.IsInstrumentWindowOpen)
                        ((FrameworkElement)sender).Loaded -= OnInstrumentUiLoaded;
                }
            }
            Mouse.OverrideCursor = null;
            this.loaded = true;
        }

        /// <summary>
        /// Places an instrument UI in the docking manager. Windows are matched by instrument ID
        /// through their Tag, so a second open of the same instrument only updates its docking
        /// settings and does not add another child.
        /// </summary>
        private void ConfigInstrumentUiForDocking(FrameworkElement fw, string displayName, InstrumentNodeContentBase contentNode, InstrumentBase instrument, bool enablePing, ImageSource imgSrc, bool fromSerialize)
        {
            if (fw != null)
            {
                // The name is plain concatenation: display name "Filter" with instance 2 gives
                // "Filter2".
                fw.Name = displayName + contentNode.InstrumentIdentifier.Instance;
                // The Tag carries the instrument so the duplicate check below, and later calls,
                // can find the window again by instrument ID.
                fw.Tag = instrument;

                //Find all enabled sides
                DockingManager.SetDockAbility(fw, DockAbility.All);

                // Compares every existing child's Tag by instrument ID; children whose Tag is not
                // an InstrumentBase are skipped.
                var alreadyExists = false;
                foreach (var window in this.dockingManager.Children)
                {
                    if ((window as FrameworkElement)?.Tag is InstrumentBase instrumentBase && instrumentBase.ID.Equals(instrument.ID))
                    {
                        alreadyExists = true;
                        break;
                    }
                }

                //Find suitable dock parent.
                if (this.dockingManager.Children.Count == 1)
                {
                    if (!alreadyExists)
                    {
                        // With exactly one child, the new window docks to the right of it. With
                        // two or more, it is tabbed together with the child at index 1. With none,
                        // no target is set.
                        DockingManager.SetTargetNameInDockedMode(fw, this.dockingManager.Children[0].Name);
                        DockingManager.SetSideInDockedMode(fw, DockSide.Right);
                    }
                }
                else
                if (this.dockingManager.Children.Count > 1 && !alreadyExists)
                {
                    DockingManager.SetTargetNameInDockedMode(fw, this.dockingManager.Children[1].Name);
                    DockingManager.SetSideInDockedMode(fw, DockSide.Tabbed);
                }
                //Handle separate instrument UIs
                if (contentNode.UniqueName == "TormeraVideoPlayer")
                {
                    // This UI always floats, sized from the video dimensions, for example 640 x
                    // 480 gives a width of 660 and a client height of 520, and it is kept in
                    // front.
                    DockingManager.SetState(fw, DockState.Float);
                    DockingManager.SetDesiredWidthInFloatingMode(fw, this.TormeraVideoWidth + 20);
                    DockingManager.SetDesiredClientHeightInFloatMode(fw, this.TormeraVideoHeight + 40);
                    DockingManager.SetZorderInFloatMode(fw, 1);
                    DockingManager.SetEnableInteropCompatibility(fw, true);
                }
                else
                if (enablePing)
                {
                    // Floating windows requested by Item2 open at 1000 x 800.
                    DockingManager.SetDesiredWidthInFloatingMode(fw, 1000);
                    DockingManager.SetDesiredHeightInFloatingMode(fw, 800);
                    DockingManager.SetState(fw, DockState.Float);

                    //If window has more virtual than primary screens the float over to the next on creation.
                    if (SystemParameters.VirtualScreenWidth > SystemParameters.PrimaryScreenWidth)
                        DockingManager.SetFloatingWindowRect(fw, new Rect(SystemParameters.PrimaryScreenWidth, 0, 1000, 800));
                }
                else
                {
                    DockingManager.SetState(fw, DockState.Dock);
                }

                // Maximize button in Floating window header is disabled by default in Syncfusion DockingManager
                // Therefore we need to enable it explicitly here
                DockingManager.SetCanFloatMaximize(fw, true);

                //Set content for the dockable header
                var headerString = this.GetDockingManagerHeaderString(contentNode, contentNode.DisplayName, contentNode.UniqueName, instrument);
                // The header comes from the subclass's GetDockingManagerHeaderString.
                DockingManager.SetHeader(fw, headerString);

                //Set width of docked floating gui.
                if (Application.Current.MainWindow.Name == "AnalyzerMainWindow")
                    DockingManager.SetDesiredWidthInDockedMode(fw, Application.Current.MainWindow.ActualWidth / 5.0);
                else
                    DockingManager.SetDesiredWidthInDockedMode(fw, Application.Current.MainWindow.ActualWidth / 10.0);

                // Only new windows are added. Windows restored from a setup are added and then set
                // hidden instead of being shown.
                if (!alreadyExists)
                {
                    try
                    {
                        this.dockingManager.Children.Add(fw);

                        if (fromSerialize)
                            DockingManager.SetState(fw, DockState.Hidden);
                    }
                    catch (InvalidOperationException e)
                    {
                        // A failed add is only traced; the instrument is still marked as having
                        // its window open below.
                        Trace.TraceWarning("Could not load UI into docking manager:" + e.Message);
                    }
                }

                // once it's been opened then this changes after it is closed
                instrument.Settings.IsInstrumentWindowOpen = true;
            }
        }

        /// <summary>
        /// Returns the instrument gui (UserControl) content for the node
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        protected FrameworkElement GetUIForNode(InstrumentNodeContentBase content)
        {
            // A null result makes OpenInstrumentGui skip the node entirely.
            return content.InstrumentUI;
        }

        /// <summary>
        /// Defines the behaviour for the instrument node context menu Delete option
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        protected virtual bool OnNodeDeleteCanExecute(object arg)
        {
            // Delete is allowed only while no data acquisition runs; subclasses may override this
            // to add conditions.
            return !IsDataAcquisitionRunning;
        }

        private void OnNodeContextMenuDelete(object obj)
        {
            // The command argument is ignored; what gets removed is decided by the diagram's
            // Delete command for the current page.
            DiagramCommandManager.Delete.Execute(diagramView.Page, diagramView);
        }

        public void SaveDockingManager(string fileNameWithPath)
        {
            // If no directory can be taken from the path, nothing is saved.
            var directory = Path.GetDirectoryName(fileNameWithPath);
            if (directory != null)
            {
                // Path.Combine returns fileNameWithPath unchanged when it is rooted, so the state
                // file is the given path plus "_dm.xml". The caller passes the setup path without
                // extension: "C:\Racks\A" gives "C:\Racks\A_dm.xml".
                var dockStateFile = Path.Combine(directory, fileNameWithPath + "_dm") + ".xml";
                // Any exception is discarded, so a layout that cannot be written produces no
                // message.
                try
                {
                    var xmlWriter = XmlWriter.Create(dockStateFile);
                    this.dockingManager.SaveDockState(xmlWriter);
                    xmlWriter.Close();
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Does nothing when doLoad is false or when no layout file exists; exceptions from reading
        /// or applying the layout are not caught here.
        /// </summary>
        public void LoadDockingManager(string fileNameWithPath, bool doLoad)
        {
            if (doLoad)
            {
                // Loading drops the extension before adding "_dm", so "C:\Racks\A.mse" is looked
                // up as "C:\Racks\A_dm.xml", the name SaveDockingManager writes for that setup.
                var fileName = Path.GetFileNameWithoutExtension(fileNameWithPath);
                var directory = Path.GetDirectoryName(fileNameWithPath);
                fileName += "_dm";
                if (directory != null)
                {
                    var dockStateFile = Path.Combine(directory, fileName) + ".xml";
                    if (File.Exists(dockStateFile))
                    {
                        var xmlReader = XmlReader.Create(dockStateFile);
                        this.dockingManager.LoadDockState(xmlReader);
                        xmlReader.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Writes the setup XML, then a PNG of the diagram, both into rackFilePath under
        /// currentRackFileName. For "Rack" with "mse" it writes "Rack.mse" and "Rack.png". Any
        /// exception shows an error message and returns false; the XML may already be written when
        /// the image save fails.
        /// </summary>
        protected bool WriteSetupXmlFile(string description, string fileExtension)
        {
            try
            {
                var setupFileName = this.currentRackFileName + "." + fileExtension;
                var diagramName = this.currentRackFileName + ".png";
                // The XML is built from the instrument control and the node diagram settings, and
                // records only the file name, without directory.
                var doc = this.experimentSetupPersistence.CreateXDocumentFromExperiment
                (
                    Path.GetFileName(setupFileName),
                    description,
                    this.instrumentControl,
                    this.diagramNodeHandler.ExperimentDiagramSettingsFromNodes()
                );
                var setupPath = Path.Combine(this.rackFilePath, setupFileName);
                ExperimentSetupPersistance.WriteXmlToFile(doc, setupPath);

                var diagramPath = Path.Combine(this.rackFilePath, diagramName);
                // Avoid to have an empty picture
                var width = Math.Max(this.diagramView.Page.ActualWidth, 800);
                var height = Math.Max(this.diagramView.Page.ActualHeight, 800);
                var bounds = new Rect(0, 0, width, height);
                this.diagramView.Save(diagramPath, bounds);
                return true;
            }
            catch (Exception e)
            {
                StandardMessageBoxes.DisplayStandardErrorMessage(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Clears every port on the node, sync ports included, so CreateSyncPorts must run after
        /// this. Inputs run along the top edge from x = 15 in steps of 24, and the trigger input
        /// follows them: two data inputs sit at 15 and 39, and the trigger at 63.
        /// </summary>
        protected void CreateDataPorts(Node node, NorneMex.Core.Instruments.Contracts.IMultichannelSuiteInstrument instrument)
        {
            node.Ports.Clear();

            var x = 15.0;
            var curTop = 0.0;
            var verticalDistance = 24.0;

            x = AddPortsForDataIn(node, instrument, x, curTop, verticalDistance);
            AddPortForTriggerIn(node, instrument, x, curTop, verticalDistance);

            // Outputs start their own row at x = 15 on the bottom edge; the position returned by
            // the trigger step is not used.
            x = 15.0;
            AddPortsForDataOut(node, instrument, x, curTop, verticalDistance);
        }

        /// <summary>
        /// Adds the trigger input port of the instrument to the node.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="instrument"></param>
        /// <param name="x"></param>
        /// <param name="curTop"></param>
        /// <param name="verticalDistance"></param>
        /// <returns>next x position</returns>
        private double AddPortForTriggerIn(Node node, IMultichannelSuiteInstrument instrument, double x, double curTop, double verticalDistance)
        {
            // The trigger port is added only when the instrument has one and it is a
            // TriggerInPort. Otherwise x is returned unchanged.
            if (instrument.Ports.GetTriggerInPort() is NorneMex.Core.Ports.TriggerInPort trigInPort)
            {
                // Create Input Port
                var inPort = this.CreateInPortForPort(trigInPort);

                inPort.Left = x;
                inPort.Top = curTop;
                inPort.Node = node;
                inPort.Style = Application.Current.FindResource("InputPortTrigger") as Style;

                // Add to gui
                node.Ports.Add(inPort);

                x += verticalDistance;
            }

            return x;
        }

        /// <summary>
        /// Branches are tested in order and the first match wins, so the specific Auxiliary
        /// subtypes must stay ahead of the plain Auxiliary branch. Output ports get their
        /// description as tooltip.
        /// </summary>
        private void AddPortsForDataOut(Node node, IMultichannelSuiteInstrument instrument, double x, double curTop, double verticalDistance)
        {
            // Create Output Port
            foreach (var port in instrument.Ports.GetDataOutPorts())
            {
                //Create Output Port
                var outPort = this.CreateInPortForPort(port);
                // Left is taken before any collapsed branch lowers x, so a hidden output sits at
                // its own slot, and the next port reuses that slot.
                outPort.Left = x;
                // With curTop at 0, outputs sit on the node's bottom edge.
                outPort.Top = node.Height - curTop;
                outPort.Node = node;
                outPort.ToolTip = port.Description;

                if (port.ID.StreamType == EnStreamType.Digital && port.ID.StreamSpecificType == EnStreamSpecificType.StimOut)
                    outPort.Style = Application.Current.FindResource("OutputPortDigital") as Style;
                else
                if (port.ID.StreamType == EnStreamType.Digital && port.ID.StreamSpecificType == EnStreamSpecificType.StimOut2)
                    outPort.Style = Application.Current.FindResource("OutputPortDigital") as Style;
                else
                if (port.ID.StreamType == EnStreamType.Auxiliary && port.ID.StreamSpecificType == EnStreamSpecificType.Accelerometer)
                    outPort.Style = Application.Current.FindResource("OutputPortAccelerometer") as Style;
                else
                if (port.ID.StreamType == EnStreamType.Auxiliary && port.ID.StreamSpecificType == EnStreamSpecificType.Gyroscope)
                    outPort.Style = Application.Current.FindResource("OutputPortGyroscope") as Style;
                else
                if (port.ID.StreamType == EnStreamType.Auxiliary && port.ID.StreamSpecificType == EnStreamSpecificType.OptoStim)
                {
                    outPort.Style = Application.Current.FindResource("OutputPortOptoStim") as Style;
                    outPort.Visibility = Visibility.Collapsed;
                    // Collapsed outputs step x back by one slot, which cancels the advance at the
                    // end of the loop. For example, a quality port placed at 39 takes x to 15 and
                    // back to 39, so the next visible output also lands at 39.
                    x -= verticalDistance;
                }
                else
                if (port.ID.StreamType == EnStreamType.Auxiliary)
                    outPort.Style = Application.Current.FindResource("OutputPortAuxiliary") as Style;
                else
                if (port.ID.StreamType == EnStreamType.Digital && port.ID.StreamSpecificType == EnStreamSpecificType.SignalQualityIndicator)
                {
                    outPort.Style = Application.Current.FindResource("OutputPortDigital") as Style;
                    outPort.Visibility = Visibility.Collapsed;
                    x -= verticalDistance;
                }
                else
                if (port.ID.StreamType == EnStreamType.Digital && port.ID.StreamSpecificType == EnStreamSpecificType.PumpSignalQualityIndicator)
                {
                    outPort.Style = Application.Current.FindResource("OutputPortDigital") as Style;
                    outPort.Visibility = Visibility.Collapsed;
                    x -= verticalDistance;
                }
                else
                if (port.ID.StreamType == EnStreamType.Digital && port.ID.StreamSpecificType == EnStreamSpecificType.Quality)
                {
                    outPort.Style = Application.Current.FindResource("OutputPortQuality") as Style;
                    outPort.Visibility = Visibility.Collapsed;
                    x -= verticalDistance;
                }
                else
                if (port.ID.StreamType == EnStreamType.Digital && port.ID.StreamSpecificType == EnStreamSpecificType.PeltavikSignalQualityIndicator)
                {
                    outPort.Style = Application.Current.FindResource("OutputPortPeltavikQuality") as Style;
                    outPort.Visibility = Visibility.Collapsed;
                    x -= verticalDistance;
                }
                else
                if (port.ID.StreamType == EnStreamType.TriggerEvents)
                    outPort.Style = Application.Current.FindResource("OutputPortTriggerEvents") as Style;
                else
                if (port.ID.StreamType == EnStreamType.SpikeTimestamps )
                    outPort.Style = Application.Current.FindResource("OutputPortSpikeTimestamps") as Style;
                else
                if (port.ID.StreamType == EnStreamType.SpikeCutouts)
                    outPort.Style = Application.Current.FindResource("OutputPortSpikeCutouts") as Style;
                else
                if (port.ID.StreamType == EnStreamType.Sweeps)
                    outPort.Style = Application.Current.FindResource("OutputPortSweeps") as Style;
                else
                if (port.ID.StreamType == EnStreamType.Averages)
                    outPort.Style = Application.Current.FindResource("OutputPortAverages") as Style;
                else
                    outPort.Style = Application.Current.FindResource("OutputPort") as Style;

                // Add to gui
                node.Ports.Add(outPort);

                x = x + verticalDistance;
            }
        }

        /// <summary>
        /// Unlike outputs, hidden inputs use Hidden and do not step x back, so each one still takes
        /// a slot in the top row. Digital subtypes not listed and other unlisted stream types get
        /// the default "InputPort" style.
        /// </summary>
        private double AddPortsForDataIn(Node parent, IMultichannelSuiteInstrument instrument, double x, double curTop, double verticalDistance)
        {
            // Create In Port
            foreach (var port in instrument.Ports.GetDataInPorts())
            {
                //Create Input Port
                var inPort = this.CreateInPortForPort(port);
                inPort.Left = x;
                inPort.Top = curTop;
                inPort.Node = parent;

                if (port.ID.StreamType == EnStreamType.Digital && port.ID.StreamSpecificType == EnStreamSpecificType.StimOut)
                    inPort.Style = Application.Current.FindResource("InputPortDigital") as Style;
                else
                if (port.ID.StreamType == EnStreamType.Auxiliary)
                    inPort.Style = Application.Current.FindResource("InputPortAuxiliary") as Style;
                else
                if (port.ID.StreamType == EnStreamType.Digital && port.ID.StreamSpecificType == EnStreamSpecificType.SignalQualityIndicator)
                {
                    inPort.Style = Application.Current.FindResource("InputPortDigital") as Style;
                    inPort.Visibility = Visibility.Hidden;
                }
                else
                if (port.ID.StreamType == EnStreamType.Digital && port.ID.StreamSpecificType == EnStreamSpecificType.Quality)
                {
                    inPort.Style = Application.Current.FindResource("InputPortDigital") as Style;
                    inPort.Visibility = Visibility.Hidden;
                }
                else
                if (port.ID.StreamType == EnStreamType.SpikeTimestamps)
                    inPort.Style = Application.Current.FindResource("InputPortSpikeTimestamps") as Style;
                else
                if (port.ID.StreamType == EnStreamType.SpikeCutouts)
                    inPort.Style = Application.Current.FindResource("InputPortSpikeCutouts") as Style;
                else
                if (port.ID.StreamType == EnStreamType.Sweeps)
                    inPort.Style = Application.Current.FindResource("InputPortSweeps") as Style;
                else
                if (port.ID.StreamType == EnStreamType.Averages)
                    inPort.Style = Application.Current.FindResource("InputPortAverages") as Style;
                else
                if (port.ID.StreamType == EnStreamType.Generic)
                {
                    // Generic inputs are centred on the node, overriding x: a node 120 wide puts
                    // them at 60. x still advances for the next port.
                    var refCenter = parent.Width / 2;

                    inPort.Left = refCenter;

                    inPort.Style = Application.Current.FindResource("InputPortGeneric") as Style;
                }
                else
                    inPort.Style = Application.Current.FindResource("InputPort") as Style;

                // Add to gui
                parent.Ports.Add(inPort);

                x = x + verticalDistance;
            }

            return x;
        }

        /// <summary>
        /// Adds sync ports without clearing existing ones. Every sync input sits at the middle of
        /// the left edge and every output at the middle of the right edge, so several ports of one
        /// kind overlap.
        /// </summary>
        protected void CreateSyncPorts(Node node, NorneMex.Core.Instruments.Contracts.IMultichannelSuiteInstrument instrument)
        {
            foreach (var port in instrument.SyncPorts.GetSyncInPorts())
            {
                // Create Input Port
                var inPort = this.CreateSyncPortForSyncPortID( port.SyncPortID );
                inPort.Left = 0.0;
                inPort.Top = node.Height / 2;
                inPort.Node = node;
                inPort.Style = Application.Current.FindResource("SyncInputPort") as Style;

                // For the instrument with UniqueName "OfflineSweepAnalyzer" the sync input is
                // collapsed; for "SweepExplorer" the sync output is collapsed.
                if (instrument.ID.UniqueName.Equals("OfflineSweepAnalyzer"))
                {
                    inPort.Visibility = Visibility.Collapsed;
                }
                // Add to gui
                node.Ports.Add(inPort);
            }

            // Create Output Port
            foreach (var port in instrument.SyncPorts.GetSyncOutPorts())
            {
                var outPort = this.CreateSyncPortForSyncPortID( port.SyncPortID );

                outPort.Left = node.Width;
                outPort.Top = node.Height / 2;
                outPort.Node = node;
                outPort.Style = Application.Current.FindResource("SyncOutputPort") as Style;

                if (instrument.ID.UniqueName.Equals("SweepExplorer"))
                {
                    outPort.Visibility = Visibility.Collapsed;
                }

                // Add to gui
                node.Ports.Add(outPort);
            }
        }

        /// <summary>
        /// Instantiates a port label and configures DataTemplate and event callback for the given port struct.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private Port CreateSyncPortForSyncPortID( NorneMex.Core.Ports.SyncPortID id)
        {
            // Sync ports carry their SyncPortID in Tag, while data ports carry the port's ID.
            // AllowDelete is off, so a port cannot be deleted separately from its node.
            var portInstance =
                new Port
                {
                    AllowDelete = false
                };
            portInstance.MouseEnter += OnPortMouseEnter;
            portInstance.MouseLeave += this.OnPortMouseLeave;
            portInstance.Tag = id;

            return portInstance;
        }

        /// <summary>
        /// Instantiates a port label and configures DataTemplate and event callback for the given port struct.
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        private Port CreateInPortForPort(NorneMex.Core.Ports.Port port)
        {
            // Used for data inputs, data outputs and the trigger input alike; it registers the
            // same hover handlers as sync ports.
            var portInstance =
                new Port
                {
                    AllowDelete = false
                };
            portInstance.MouseEnter += OnPortMouseEnter;
            portInstance.MouseLeave += this.OnPortMouseLeave;
            portInstance.Tag = port.ID;

            return portInstance;
        }

        /// <summary>
        /// Leaving a port turns off both connection drawing and the drawing tools, so a connection
        /// can only be started while the pointer is over a port.
        /// </summary>
        private void OnPortMouseLeave(object sender, MouseEventArgs e)
        {
            diagramView.EnableConnection = false;
            diagramView.EnableDrawingTools = false;
        }

        protected virtual void OnPortMouseEnter(object sender, MouseEventArgs e)
        {
            // During acquisition the event is marked handled and connection drawing stays off.
            if (IsDataAcquisitionRunning)
            {
                e.Handled = true;
                return;
            }
            diagramView.EnableConnection = true;
        }

        /// <summary>
        /// Removes all data ports of a node.
        /// </summary>
        public void ClearDataPorts(Node node)
        {
            // Clears all ports of the node, sync ports included.
            node.Ports.Clear();
        }

        /// <summary>
        /// Shows the save dialog and returns the chosen base name and description, or two empty
        /// strings on cancel. If the setup directory is missing it is created. If that fails with
        /// DirectoryNotFoundException, the dialog falls back to a folder under the user's documents
        /// named after the assembly; other exceptions propagate.
        /// </summary>
        protected static (string fileName, string description) GetFilenameFromSaveDialog(string setupFilesDir, string currentName, string description, string fileExtension, Window dlg)
        {
            var dlgVM = new DlgSaveExperimentViewModel();
            dlgVM.ExpSetupDirectory = setupFilesDir;
            if (!Directory.Exists(setupFilesDir))
            {
                try
                {
                    Directory.CreateDirectory(setupFilesDir);
                }
                catch (DirectoryNotFoundException)
                {
                   dlgVM.ExpSetupDirectory = ConfigFileHelper.GetSpecialFolderCompanyProductPath(Environment.SpecialFolder.Personal, Assembly.GetExecutingAssembly().GetName().Name);
                }
            }

            dlgVM.SetupFileExtension = fileExtension;
            // Without a current name the dialog suggests "Rack" and no description; only a named
            // rack gets its description preset.
            if (currentName == string.Empty)
                dlgVM.BaseFileName = "Rack";
            else
            {
                dlgVM.BaseFileName = currentName;
                dlgVM.Description = description ?? string.Empty;
            }

            dlg.DataContext = dlgVM;
            // ShowDialog returns a nullable bool, so both false and null count as cancel.
            if (!(dlg.ShowDialog() == true))
            {
                return (string.Empty, string.Empty);
            }
            // A null description from the dialog becomes an empty string.
            var fileDescription = dlgVM.Description != null ? dlgVM.Description : string.Empty;
            return (dlgVM.BaseFileName, fileDescription);
        }


        /// <summary>
        /// For an unnamed rack, shows the dialog, replaces invalid file characters with '_', then
        /// runs the overwrite check. Cancelling the dialog leaves the name empty and still returns
        /// true with an empty description. Declining the overwrite returns false and a null
        /// description. A named rack instead reads its description back from the existing setup
        /// file.
        /// </summary>
        protected (bool abortOnError, string description) CheckDoSaveExperiment(Window dlg, string configFilePath, string fileExtension)
        {
            var currentFilenameDescription = (fileName: string.Empty, fileDescription: string.Empty);
            string description = currentFilenameDescription.fileDescription;
            var newFileName = this.currentRackFileName == string.Empty;

            if (newFileName)
            {
                // Get filename
                currentFilenameDescription = GetFilenameFromSaveDialog(this.rackFilePath, this.currentRackFileName, this.currentRackFileDescription, fileExtension, dlg);

                if (currentFilenameDescription.fileName != string.Empty)
                {
                    if (StringTools.ContainsInvalidFileChars(currentFilenameDescription.fileName))
                    {
                        StandardMessageBoxes.DisplayStandardWarningMessage("The given file name contains invalid characters. They are replaced by an '_'");
                        currentFilenameDescription = (fileName: StringTools.ReplaceInvalidFileChars(currentFilenameDescription.fileName, '_'),
                                                      currentFilenameDescription.fileDescription);
                    }
                    // Set new filename
                    if (this.SetNewFilename(currentFilenameDescription, fileExtension))
                    {
                        // The description is read from the field after SetNewFilename has run
                        // SetTitle with the dialog's values.
                        description = this.currentRackFileDescription;
                    }
                    else
                    {
                        return (abortOnError: false, description: null);
                    }
                }
            }
            // If the rack already has a file name,
            // we have to read the existing stored description
            else
            {
                var file = this.currentRackFileName + "." + fileExtension;
                file = Path.Combine(this.rackFilePath, file);
                description = ExperimentSetupPersistance.LoadExperimentDescription(file, configFilePath);
            }
            return (true, description);
        }

        /// <summary>
        /// The target is rackFilePath joined with the name plus the extension. A new file, or an
        /// existing file the user agrees to overwrite, passes the name and description to SetTitle
        /// and returns true. Declining the overwrite returns false and leaves the title unchanged.
        /// </summary>
        protected bool SetNewFilename((string fileName, string description) filenameFromDialog, string extensionString)
        {
            // Check whether file already exists in specified dir
            if (File.Exists(Path.Combine(this.rackFilePath, filenameFromDialog.fileName) + "." + extensionString)
                && MessageBox.Show("File already exists. Do you want to overwrite the file?", "Save File", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                this.SetTitle(filenameFromDialog.fileName, filenameFromDialog.description);
                return true;
            }
            else if (!File.Exists(Path.Combine(this.rackFilePath, filenameFromDialog.fileName) + "." + extensionString))
            {
                this.SetTitle(filenameFromDialog.fileName, filenameFromDialog.description);
                return true;
            }
            return false;
        }

        public void ActivateLastInstrumentGui()
        {
            // Activates the most recently added docked child and expects at least one child to
            // exist.
            this.dockingManager.ActivateWindow(this.dockingManager.Children[this.dockingManager.Children.Count - 1].Name);
        }

        public void ActivateInstrumentGui(InstrumentNodeContentBase nodeContent)
        {
            // Builds the window name the same way ConfigInstrumentUiForDocking sets it, display
            // name followed by the instance.
            var windowName = this.diagramNodeHandler.GetNameForNode (nodeContent ) + nodeContent.InstrumentIdentifier.Instance;
            this.dockingManager.ActivateWindow(windowName);
        }
    }
}
