namespace ExperimenterMain
{
    using CommonGui;
    using Branelor.Tools;
    using JaldeVia;
    using GalteLio.InstrumentManagement;
    using GalteLio.IPC;
    using GalteLio.PluginManagement;
    using NorneMex.Core.ExtensionDefinitions;
    using NorneMex.Core.Instruments.Contracts;
    using NorneMex.Core.Ports;
    using NorneMex.Core.Streams;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using Syncfusion.Windows.Diagram;
    using static NorneMex.Core.ExtensionDefinitions.ExtensionEnumerations;
    using DataAcquisition = AlnoTra.SysaLio.DataAcquisition;

    /// <summary>
    /// ViewModel for the Experimenter main window.
    /// </summary>
    internal partial class MainWindowViewModel : MainWindowViewModelBase
    {
        #region public functions

        /// <summary>
        /// Sets the start parameters.
        /// </summary>
        /// <param name="debugOption">debug flag.</param>
        /// <param name="isReplayerInstrumentInOption">true to add replayer instrument to the diagram.</param>
        /// <param name="reservedOption">not evaluated.</param>
        /// <param name="tradeFairMode">set it if the program is used on trade fairs.</param>
        /// <param name="simulationFilename">the file path and name the replayer is to open.</param>
        /// <param name="enableAccelerator">set it to open in accelerator mode.</param>
        /// <param name="enableImpossibleMode">set it to open in impossible mode.</param>
        /// <param name="enableHighQuality">set it to open with high quality UI.</param>
        public void SetParameters(bool debugOption, bool isReplayerInstrumentInOption, bool reservedOption, bool tradeFairMode, string simulationFilename, bool enableAccelerator, bool enableImpossibleMode, bool enableHighQuality)
        {
            this.debugOption = debugOption;
            this.isReplayerInInstrumentOption = isReplayerInstrumentInOption;
            this.simulationFilename = simulationFilename;
            this.tradeFairMode = tradeFairMode;
            this.enableAccelerator = enableAccelerator;
            this.enableImpossibleMode = enableImpossibleMode;
            this.enableHighQuality = enableHighQuality;
        }

        #endregion public functions

        #region private functions

        /// <summary>
        /// Returns the direction of the Help menu option's flyout.
        /// </summary>
        /// <param name="obj">cs-binding</param>
        /// <returns>true</returns>
        private bool GetHelpFlyout(object obj)
        {
            return true;
        }

        /// <summary>
        /// The code piece to open the help menu.
        /// </summary>
        /// <param name="obj">cs-binding</param>
        private void HelpOpen(object obj)
        {
        }

        /// <summary>
        /// Remove activity indicator and remove instrument from instrument control object. Remove instrument UI as well.
        /// </summary>
        /// <param name="instrumentNode">the node of the instrument to remove.</param>
        public void RemoveInstrument(InstrumentNodeContent instrumentNode)
        {
            // The category-specific cleanup runs before the instrument is removed, so that palette
            // items and status displays are released for the device that is going away.
            if (instrumentNode.DeviceCategory == DeviceCategory.DataAcquisition)
            {
                // This reports the device to the program instance handler as enabled again, so it
                // can be chosen once more after its node is gone.
                this.programInstanceHandler.NotifyDeviceEnabledChange(this.InstanceIndex, instrumentNode.DeviceID, true);
                this.HandleDataAquisitionRemoval(instrumentNode.DeviceID, instrumentNode.IsDacqConnected);
                this.symbolPaletteHandler.EnableDataAcquisitionPalette(true);

                // While a data acquisition node exists this palette item stays disabled. It is
                // enabled again only when data acquisition is removed.
                this.symbolPaletteHandler.EnableSingleInstrument("CrossChannelInstrument", true);
            }
            else if (instrumentNode.DeviceCategory == DeviceCategory.Stimulator)
            {
                symbolPaletteHandler.HandleStgNodeRemoval(instrumentNode.DeviceID);
            }
            else if (instrumentNode.DeviceCategory == DeviceCategory.Stimulator2 || instrumentNode.DeviceCategory == DeviceCategory.W2100Stimulator || instrumentNode.DeviceCategory == DeviceCategory.ScuStimulator)
            {
                symbolPaletteHandler.HandleStgNodeRemoval(instrumentNode.DeviceID);
            }
            else if (instrumentNode.PaletteCategory == PaletteCategory.Recorder)
            {
                symbolPaletteHandler.EnableRecorderPalette(true);
            }
            else if (instrumentNode.DeviceCategory == DeviceCategory.Replayer)
            {
                symbolPaletteHandler.EnableDataAcquisitionPalette(true);
                // Clearing this flag means a new replayer has to open a file again.
                this.replayerHasFileOpened = false;
            }
            else if (instrumentNode.UniqueName == "DigitalEventDetector")
            {
                this.EvGenLedViewModel.RemoveLedForInstance(instrumentNode.InstrumentIdentifier.Instance);
            }
            else if (instrumentNode.UniqueName == "Sweeps")
            {
                this.SweepNotificationViewModel.RemoveNotificationCounterForInstance(instrumentNode.InstrumentIdentifier.Instance);
            }
            else if (instrumentNode.UniqueName == "BetaScreenInstrumentExperimenter")
            {
                this.symbolPaletteHandler.EnableSingleInstrument(instrumentNode.UniqueName, true);
            }

            // The instrument is removed from the instrument control before the stimulator-specific
            // cleanup runs. That cleanup still reads the instrument reference from the node, so
            // the node must keep it.
            this.instrumentControl.RemoveInstrument(instrumentNode.Instrument);

            this.RemoveStateStgSpecific(instrumentNode);

            // The IsUsbDevice property is raised only after the instrument has left the instrument
            // control, so bindings read the state after removal.
            if (instrumentNode.DeviceCategory == DeviceCategory.DataAcquisition)
            {
                this.OnChanged("IsUsbDevice");
            }

            // The instrument window is only removed when it is still docked. It may already have
            // been closed.
            if (this.dockingManager.Children.Contains(instrumentNode.InstrumentUI))
            {
                this.dockingManager.Children.Remove(instrumentNode.InstrumentUI);
            }
        }
        
        /// <summary>
        /// Removes LEDs.
        /// </summary>
        /// <param name="instrumentNode">the node of the removed instrument.</param>
        private void RemoveStateStgSpecific(InstrumentNodeContent instrumentNode)
        {
            // The stimulator types are handled in a fixed order. A plain Stimulator is tested
            // first, then W2100, then ME2100 SCU, and only the first match is cleaned up.
            AlnoTra.PellaRa.Stimulator inst = instrumentNode.Instrument as AlnoTra.PellaRa.Stimulator;

            if (inst != null)
            {
                inst.EvtListModeActivated -= this.OnM2100StimulatorListModeActivatedChanged;

                // For SCU devices only Stimulator2 hides the headstage LEDs. Other SCU categories
                // only unsubscribe from events here.
                if (instrumentNode.DeviceID.IsScuDevice())
                {
                    inst.EvtStatusChanged -= this.DaqMe2100StatusChanged;
                    inst.EvtGuiStateChanged -= this.StgBoxWpaOrMe2100StateChanged;

                    if (instrumentNode.DeviceCategory == DeviceCategory.Stimulator2)
                    {
                        this.StgLedsMe2100Hs1Visibility = Visibility.Collapsed;
                        this.StgLedsMe2100Hs2Visibility = Visibility.Collapsed;
                        this.StgLedsMe2100Hs3Visibility = Visibility.Collapsed;
                        this.StgLedsMe2100Hs4Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    inst.EvtStatusChanged -= this.DaqMe2100StatusChanged;
                    inst.EvtGuiStateChanged -= this.StgBoxWpaOrMe2100StateChanged;

                    this.StgLedsMea2100Visibility = Visibility.Collapsed;
                    this.StgLedsMea2100Led3Visibility = Visibility.Collapsed;
                }

                // The stimulation tool colors on the hardware data acquisition are cleared for
                // every Stimulator, and this assumes such an acquisition is present.
                IHardwareDataAcquisition hwda = instrumentControl.GetHardwareDataAcquisition() as IHardwareDataAcquisition;
                hwda.ClearStimulationToolColors();
            }
            else if (instrumentNode.Instrument is AlnoTra.DraneDor.W2100Stimulator stgW2100)
            {
                /* W2100*************************************************************************************/
                stgW2100.EvtStatusChanged -= this.StgW2100StatusChanged;
                stgW2100.EvtGuiStateChanged -= this.StgBoxWpaOrMe2100StateChanged;

                // The data acquisition is told that no W2100 stimulator is attached, but only when
                // it is the DataAcquisition plugin type.
                var dataAcqPlugin = instrumentControl.GetDataAcquisition() as DataAcquisition;
                if (dataAcqPlugin != null)
                {
                    dataAcqPlugin.SetW2100StimulatorAdded(false);
                }
                
                this.StgLedsW2100Hs1Visibility = Visibility.Collapsed;
                this.StgLedsW2100Hs2Visibility = Visibility.Collapsed;
                this.StgLedsW2100Hs3Visibility = Visibility.Collapsed;
                this.StgLedsW2100Hs4Visibility = Visibility.Collapsed;
            }
            else if (instrumentNode.Instrument is AlnoTra.FenriDex.ME2100ScuStimulator stgMe2100)
            {
                /* ME2100 SCU*************************************************************************************/
                stgMe2100.EvtStatusChanged -= this.StgME2100StatusChanged;
                stgMe2100.EvtGuiStateChanged -= this.HandleGuiState;
                
                this.StgLedsMe2100Scu1Visibility = Visibility.Collapsed;
                this.StgLedsMe2100Scu2Visibility = Visibility.Collapsed;
                this.StgLedsMe2100Scu3Visibility = Visibility.Collapsed;
                this.StgLedsMe2100Scu4Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Adds an instrument to the instrumentControl object
        /// </summary>
        /// <param name="e">arguments for the adding process</param>
        /// <returns>summarized success status</returns>
        public ResultTuple AddInstrument(AddInstrumentNodeEventArgs e)
        {
            Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> instrument = InstrumentFactory.GetInstrumentInstanceOf(e.LabelTag, e.Guid);

            if (instrument == null)
            {
                return ResultTuple.CreateFailTuple("Error creating instrument object for " + e.InstrumentNameWithDeviceID);
            }

            // Get rid of the prefix so the device ID can be constructed
            Branelor.DeviceTools.DeviceID deviceID = null;
            // The prefix is stripped so that a device ID can be built from the rest of the name.
            // Instrument names with other prefixes keep a null device ID.
            if (e.InstrumentNameWithDeviceID.StartsWith("DataAcquisition"))
            {
                deviceID = Branelor.DeviceTools.DeviceID.FromNameConformingString(InstrumentControl.GetRawNameWithDeviceID(e.InstrumentNameWithDeviceID, "DataAcquisition"));
            }
            else if (e.InstrumentNameWithDeviceID.StartsWith("Stimulator"))
            {
                deviceID = Branelor.DeviceTools.DeviceID.FromNameConformingString(InstrumentControl.GetRawNameWithDeviceID(e.InstrumentNameWithDeviceID, "Stimulator"));
            }
            else if (e.InstrumentNameWithDeviceID.StartsWith("ME2100ScuStimulator"))
            {
                deviceID = Branelor.DeviceTools.DeviceID.FromNameConformingString(InstrumentControl.GetRawNameWithDeviceID(e.InstrumentNameWithDeviceID, "ME2100ScuStimulator"));
            }

            // Node creation and the USB notifications run only when adding the instrument
            // succeeded. Otherwise the failed add result is returned unchanged.
            ResultTuple result = this.instrumentControl.AddInstrument(instrument, false, deviceID);

            if (result.IsOK())
            {
                result = this.HandleNodeReplaceAndSelection(e.Node, null, e.InstrumentNameWithDeviceID, e.HeadstageSerialNumber, instrument, false).Item1;

                // A device category is compared as a string, so a data acquisition device is
                // matched by its category string.
                if (instrument.Item1.DeviceCategory == ExtensionEnumerations.GetDeviceCategoryString(DeviceCategory.DataAcquisition))
                {
                    this.NotifyUsbReplayChange();
                }
            }

            return result;
        }
        
        /// <summary>
        /// Notify the run-time environment to update notification functions for devices..
        /// </summary>
        public void NotifyUsbReplayChange()
        {
            // Adding or replacing a data source starts the data loss count at zero again, and the
            // change is raised so displays show the reset value.
            this.numberOfUsbDataLosses = 0;
            this.OnChanged("NumberOfUsbDataLosses");

            // notify the property UsbReplay changed
            this.OnChanged("IsUsbDevice");
        }

        /// <summary>
        /// Creates the instrument of the given palette item, adds it to the diagram and opens its window.
        /// </summary>
        /// <param name="palleteItemName">the name of the palette item, or "DataAcquisition" for the first available data acquisition device.</param>
        /// <returns>the created instrument, or null if it could not be created.</returns>
        internal Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> CreateInstrumentFromPaletteItem(string palleteItemName)
        {
            // The special name "DataAcquisition" selects the first data acquisition device
            // available in the palette, not an item with that name.
            bool isFirstDacqInPalette = palleteItemName == "DataAcquisition";
            SymbolPaletteItem paletteItem = isFirstDacqInPalette ? this.symbolPaletteHandler.GetFirstAvailableDacqDevicePaletteItem() : this.symbolPaletteHandler.FindPaletteItem(palleteItemName);
            if (paletteItem == null)
            {
                // When no palette item is found the wait cursor is cleared before returning null,
                // so callers are not left with the busy cursor.
                Mouse.OverrideCursor = null;
                return null;
            }

            PaletteItemContent paletteItemContent = (PaletteItemContent)paletteItem.Content;
            Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> instrument = InstrumentFactory.GetInstrumentInstanceOf(paletteItemContent.UniqueName, paletteItemContent.Guid);

            if (this.instrumentControl.AddInstrument(instrument, false, paletteItemContent.DeviceID).IsOK())
            {
                string instrumentNameWithDeviceIdAndInstance = paletteItemContent.NameWithDeviceID;

                // creates a new node for instrument. NodeMode.OnlyInstrumentGui is also set in OnShapeMouseDropped.
                Node newNode = this.diagramNodeHandler.CreateNode();

                // node intialization && node and connection adding.
                Tuple<ResultTuple, bool> update = this.HandleNodeReplaceAndSelection(newNode, paletteItemContent.DeviceID, instrumentNameWithDeviceIdAndInstance, paletteItemContent.HeadstageSerialNumber, instrument, false);

                // The palette drop handling runs even when node creation fails. A null return then
                // means the instrument was added to the control without a usable node.
                this.symbolPaletteHandler.HandleNodeDrop(instrumentNameWithDeviceIdAndInstance);

                if (update.Item1.IsOK())
                {
                    this.OpenInstrumentGui(Tuple.Create((InstrumentNodeContentBase)newNode.Content, false), false);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }

            return instrument;
        }

        /// <summary>
        /// Connects two instruments and adds the connection to the diagram.
        /// </summary>
        /// <param name="dataAcqInstrument">the instrument the data shall come from.</param>
        /// <param name="recorderInstrument">the instrument the data shall go to.</param>
        /// <param name="streamDataType">the data type of the connection to use.</param>
        /// <param name="streamSpecificDataType">the specific data type of the connection to use.</param>
        private void InitializeConnection(Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> dataAcqInstrument,
            Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> recorderInstrument,
            EnStreamType streamDataType,
            EnStreamSpecificType streamSpecificDataType)
        {
            // Template experiments pass whatever CreateInstrumentFromPaletteItem returned. A null
            // from a missing palette item skips this connection without an error.
            if (dataAcqInstrument == null || recorderInstrument == null)
            {
                return;
            }

            bool createandaddedbyextension;
            // The connect result is not checked. The ports are looked up and the diagram
            // connection is added even when connecting failed.
            this.instrumentControl.ConnectDataProcessingInstruments(dataAcqInstrument.Item2, streamDataType, streamSpecificDataType, recorderInstrument.Item2, null, out createandaddedbyextension);

            // Get the out port of dataAcq
            DataOutPort dataOutPort = dataAcqInstrument.Item2.Ports.GetDataOutPort(streamDataType);

            // Get the input port of recorder
            DataInPort dataInPort = recorderInstrument.Item2.Ports.GetDataInPort(streamDataType);

            // Create graphical representation of the connection
            Connection newConneciton = new Connection(
                dataAcqInstrument.Item2.ID,
                dataOutPort.ID,
                recorderInstrument.Item2.ID,
                dataInPort.ID,
                createandaddedbyextension);

            LineConnector newLineConnector = this.CreateDiagramConnection(newConneciton);

            // The connection line is drawn after the instruments are connected, and
            // createandaddedbyextension is passed into the diagram connection.
            this.diagramModel.Connections.Add(newLineConnector);
        }

        /// <summary>
        /// Enables the Exit menu item.
        /// </summary>
        /// <param name="obj">cs-binding</param>
        /// <returns>true</returns>
        private bool GetExitMenuItem(object obj)
        {
            return true;
        }

        /// <summary>
        /// Placeholder handler for the Exit menu item; does nothing.
        /// </summary>
        /// <param name="obj">cs-binding</param>
        private void CloseExperimenter(object obj)
        {
        }

        /// <summary>
        /// Adds experiment instruments to the diagram and connects them
        /// </summary>
        /// <param name="obj">cs-binding</param>
        private void OpenScaffoldExperiment(object obj)
        {
            // Template experiments need the device manager, so without it the current diagram is
            // kept and nothing is cleared.
            if (this.deviceManager == null)
            {
                return;
            }

            // The diagram is cleared first so that the template instruments get fresh nodes and
            // palette items are freed.
            this.ClearExperimentDiagram();

            Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> dataAcqInstrument = this.CreateInstrumentFromPaletteItem("DataAcquisition");
            Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> recorderInstrument = this.CreateInstrumentFromPaletteItem("Recorder");


            this.InitializeConnection(dataAcqInstrument, recorderInstrument,    
                EnStreamType.Electrode, 
                EnStreamSpecificType.ElectrodeRaw);
            
            this.InitializeConnection(dataAcqInstrument, recorderInstrument, 
                EnStreamType.DigitalAux4Mc,
                EnStreamSpecificType.DigitalAux4Mc);

            this.InitializeConnection(dataAcqInstrument, recorderInstrument, 
                EnStreamType.Event, 
                EnStreamSpecificType.DigitalEventMe2100Feedback);
        }

        /// <summary>
        /// Opens sorter experiment.
        /// </summary>
        /// <param name="obj">cs-binding</param>
        private void OpenSorterExperiment(object obj)
        {
            if (this.deviceManager == null)
            {
                return;
            }

            this.ClearExperimentDiagram();

            Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> dataAcqInstrument = this.CreateInstrumentFromPaletteItem("DataAcquisition");
            Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> digDetInst = this.CreateInstrumentFromPaletteItem("DigitalEventDetector");

            this.InitializeConnection(dataAcqInstrument, digDetInst, 
                EnStreamType.DigitalAux4Mc,
                EnStreamSpecificType.DigitalAux4Mc);
        }

        /// <summary>
        /// Adds sorter experiment instruments to the diagram and connects them.
        /// </summary>
        /// <param name="obj">cs-binding</param>
        private void OpenSpikeSorterExperiment(object obj)
        {
            if (this.deviceManager == null)
            {
                return;
            }

            this.ClearExperimentDiagram();

            Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> dataAcqInstrument = this.CreateInstrumentFromPaletteItem("DataAcquisition");

            Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> filterInst = this.CreateInstrumentFromPaletteItem("FilterInstrument");
            Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> spikeDetectInst = this.CreateInstrumentFromPaletteItem("SpikeDetector");
            // The recorder is created last so that all three data sources exist before the streams
            // are connected.
            Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> recorderInstrument = this.CreateInstrumentFromPaletteItem("Recorder");

            // Analog
            this.InitializeConnection(dataAcqInstrument, recorderInstrument, 
                EnStreamType.Electrode, 
                EnStreamSpecificType.ElectrodeRaw);
            this.InitializeConnection(dataAcqInstrument, filterInst, 
                EnStreamType.Electrode,
                EnStreamSpecificType.ElectrodeRaw);
            // The filter to spike detector link carries the filtered electrode data, not the
            // raw data.
            this.InitializeConnection(filterInst, spikeDetectInst, 
                EnStreamType.Electrode, 
                EnStreamSpecificType.eFilteredAnalog);

            // Spike cutouts
            this.InitializeConnection(spikeDetectInst, recorderInstrument,
                EnStreamType.Segment,
                EnStreamSpecificType.Segment);

            // Spike timestamps
            this.InitializeConnection(spikeDetectInst, recorderInstrument, 
                EnStreamType.TimeStamp, 
                EnStreamSpecificType.TimeStamp);
        }

        /// <summary>
        /// Placeholder command handler; does nothing.
        /// </summary>
        /// <param name="obj">cs-binding</param>
        private void ReservedCommand1(object obj)
        {
        }

        /// <summary>
        /// Placeholder command handler; does nothing.
        /// </summary>
        /// <param name="obj">cs-binding</param>
        private void ReservedCommand2(object obj)
        {
        }

        /// <summary>
        /// Placeholder command handler; does nothing.
        /// </summary>
        /// <param name="obj">cs-binding</param>
        private void ReservedCommand3(object obj)
        {
        }

        /// <summary>
        /// Loads and initializes an ongoing experiment. All instruments are uniquely
        /// identified with the unique name and an instance number.
        /// </summary>
        /// <param name="isLastCoordinates">true to skip reconnecting the data processing instruments.</param>
        /// <returns>a result tuple about the successful reconstruction of the stored experiment.</returns>
        private ResultTuple LoadExperiment(bool isLastCoordinates)
        {
            Tuple<ResultTuple, bool> restoreResult = this.AddInstrumentsFromRestoredExperiment();
            // Connections are only rebuilt when loading was not aborted. The result of the node
            // creation is returned in both cases.
            if (!restoreResult.Item2)
            {
                // With isLastCoordinates set, the stored connections are not reconnected in the
                // instrument control, but the diagram connections are still redrawn.
                if (!isLastCoordinates)
                {
                    foreach (Connection connection in this.instrumentControl.GetConnections())
                    {
                        this.instrumentControl.ConnectDataProcessingInstrumentsFromConnection(connection);
                    }
                }

                this.RedrawDiagramConnections();
            }

            return restoreResult.Item1;
        }

        /// <summary>
        /// Redraws the diagram connections in a separate thread.
        /// </summary>
        private void RedrawDiagramConnections()
        {
            // Redrawing runs on a new thread that is started and not awaited, so the caller
            // returns before the diagram connections are drawn again.
            new Thread(new ThreadStart(this.WaitForGuiLoadedThenOutputConnections)).Start();
        }

        /// <summary>
        /// Creates a connection between instruments in the diagram.
        /// </summary>
        /// <param name="connection">Representation of the connection to create.</param>
        /// <returns>If successful, the created connection between the instruments. Otherwise null.</returns>
        private LineConnector CreateDiagramConnection(Connection connection)
        {
            return this.diagramNodeHandler.CreateDiagramConnection(connection);
        }

        /// <summary>
        /// Creates the diagram nodes for the instruments of the restored experiment and opens their windows.
        /// </summary>
        /// <returns>Returns as tuple the result of the construction and whether loading was aborted</returns>
        private Tuple<ResultTuple, bool> AddInstrumentsFromRestoredExperiment()
        {
            ResultTuple resultTuple = null;

            // true if the loading of the experiment was aborted
            bool isLoadingAborted = false;

            foreach (var instrument in this.instrumentControl.GetInstruments())
            {
                Tuple<ResultTuple, bool> nodeResult;
                this.CreateNodeForRestoredInstrument(instrument, out nodeResult);

                // An instrument whose node could not be created must not reopen its window later,
                // so its saved open-window flag is cleared here as well.
                if (!nodeResult.Item1.IsOK() || !instrument.Item2.Settings.IsInstrumentWindowOpen)
                {
                    instrument.Item2.Settings.IsInstrumentWindowOpen = false;
                }

                // Item2 of the node result marks an abort. The loop stops at once, and the abort
                // message replaces any fail messages collected so far.
                if (nodeResult.Item2)
                {
                    resultTuple = ResultTuple.CreateFailTuple(nodeResult.Item1.Message);
                    isLoadingAborted = true;
                    break;
                }

                if (!nodeResult.Item1.IsOK())
                {
                    if (resultTuple == null)
                    {
                        resultTuple = ResultTuple.CreateFailTuple(nodeResult.Item1.Message);
                    }
                    else
                    {
                        resultTuple.AddFailMessage(nodeResult.Item1.Message);
                    }
                }
            }

            // The loading indicator is hidden whether or not loading succeeded.
            this.LoadingExperimentVisible = false;

            // Windows are reopened only when every node was created without a fail message, and
            // the result is then turned into an OK tuple.
            if (resultTuple == null)
            {
                // This is taken before any window is reopened, so it reflects the saved flags
                // after failed nodes were cleared in the loop above.
                var lastOpenInstrument = this.instrumentControl.GetInstruments().LastOrDefault(x => x.Item2.Settings.IsInstrumentWindowOpen);

                foreach (var instrument in this.instrumentControl.GetInstruments())
                {
                    if (instrument.Item2.Settings.IsInstrumentWindowOpen)
                    {
                        Node node = this.diagramNodeHandler.GetNodeForInstrument(instrument.Item2.ID);
                        this.OpenInstrumentGui(Tuple.Create((InstrumentNodeContentBase)node.Content, false), true);
                    }
                }

                // Every docking child is forced to the docked state after the windows are
                // reopened, whatever state it was restored with.
                foreach (object child in this.dockingManager.Children)
                {
                    Syncfusion.Windows.Tools.Controls.DockingManager.SetState((FrameworkElement)child, Syncfusion.Windows.Tools.Controls.DockState.Dock);
                }

                if (lastOpenInstrument != null)
                {
                    this.diagramNodeHandler.GetNodeForInstrument(lastOpenInstrument.Item2.ID);
                }
                else
                {
                    Mouse.OverrideCursor = null;
                }

                resultTuple = ResultTuple.CreateOkTuple();
            }

            // The wait cursor is cleared on every path, including after an abort or a failed load.
            Mouse.OverrideCursor = null;

            return Tuple.Create(resultTuple, isLoadingAborted);
        }

        /// <summary>
        /// Creates the diagram node for an instrument of the restored experiment.
        /// </summary>
        /// <param name="instrument">the restored instrument.</param>
        /// <param name="result">the result of the node creation.</param>
        /// <returns>the created node.</returns>
        private Node CreateNodeForRestoredInstrument(Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> instrument, out Tuple<ResultTuple, bool> result)
        {
            Node newNode = this.diagramNodeHandler.CreateNode();

            IDevice device = instrument.Item2 as IDevice;

            // A null device ID gives the name without a device part for instruments that are not
            // devices.
            string instrumentNameWithDeviceIdAndInstance = InstrumentControl.GetInstrumentNameWithDeviceID(device != null ? device.GetDeviceID() : null, instrument.Item1.UniqueName);

            // identify the device ID
            Branelor.DeviceTools.DeviceID deviceID = null;
            if (device != null)
            {
                deviceID = device.GetDeviceID();
            }

            string multiInstanceSerial = "";
            // Only SCU multi-instance devices carry a headstage serial. All others pass an empty
            // string.
            if (deviceID != null && deviceID.IsScuMultiInstance())
            {
                multiInstanceSerial = deviceID.Me2100Settings.SelectedMultiInstanceSerialNumber;
            }

            result = this.HandleNodeReplaceAndSelection(newNode, 
                                                    deviceID, 
                                                    instrumentNameWithDeviceIdAndInstance, 
                                                    multiInstanceSerial,
                                                    instrument, 
                                                    true);

            // The palette item is marked as used only when the node was created, so a failed
            // restore leaves it available.
            if (result.Item1.IsOK())
            {
                this.symbolPaletteHandler.HandleNodeDrop(instrumentNameWithDeviceIdAndInstance);
            }

            return newNode;
        }

        /// <summary>
        /// Updates the confocal display name when the delegate is called.
        /// </summary>
        /// <param name="cnt">The content to get the instrument from, to generate the new name from.</param>
        /// <param name="displayName">The display name to use.</param>
        /// <param name="uniqueInstrumentName">The unique instrument name.</param>
        /// <param name="instrument">the instrument</param>
        protected override string GetDockingManagerHeaderString(InstrumentNodeContentBase cnt, string displayName, string uniqueInstrumentName, InstrumentBase instrument)
        {
            InstrumentNodeContent content = (InstrumentNodeContent)cnt;
            if (!string.IsNullOrEmpty(instrument.UserDefinedInstrumentName))
            {
                string retVal = instrument.UserDefinedInstrumentName; 
                // A user-defined name that already ends in ")" is used unchanged. Otherwise the
                // instance number is appended, for example "Left (2)".
                if (!retVal.EndsWith(")"))
                {
                    retVal += " (";
                    retVal += instrument.ID.Instance.ToString();
                    retVal += ")";
                }
                return retVal;
            }

            // These device families and recorders show the plain display name without an instance
            // suffix. A null display name becomes an empty string.
            if (content.DeviceID != null && (
            content.DeviceID.IsMea21Device() ||
            content.DeviceID.IsMea21LiteDevice() ||
            content.DeviceID.IsMea21_256Device() ||
            content.DeviceID.IsWirelessDevice() ||
            content.DeviceID.IsW2100Device() ||
            content.DeviceID.IsMcCardDevice() ||
            content.DeviceID.IsUsbMe256Device() ||
            content.DeviceID.IsUsbMeDevice() ||
            uniqueInstrumentName.EndsWith("Recorder")))
            {
                return displayName ?? "";
            }

            // All other instruments show the instance number after the name, for example "Filter
            // (1)".
            return string.Format("{0} ({1})", displayName, instrument.ID.Instance);
        }
        #endregion public functions
    }
}
