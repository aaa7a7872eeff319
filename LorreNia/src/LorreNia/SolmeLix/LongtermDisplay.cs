/*
 * Hosts a long-term display of raw electrode data inside the instrument framework, passing each
 * incoming data packet to a view model that feeds an overview display and a zoom display.
 * Stream-change events on the single electrode in-port are first copied into the port's own stream
 * settings. The display is then rebuilt from those settings: the layout, the sample rate and the
 * per-channel calibration gains. Start resets the stored data and the timestamp limit. Each packet
 * is appended, and the limit is moved to the next 100000 ns boundary past the packet's end.
 */
using System;
using System.Windows;
using System.Xml.Linq;
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using Branelor.Tools;
using BranelorDisplayControls.LongtermDisplayDisplay;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;

namespace LorreNia.SolmeLix
{
    [BranelorExtensionMetadata(UniqueName = "LongtermDisplay", Description = "Longterm Display for electrode raw data", DisplayName = "Longterm Display", DeviceCategory = "None", PaletteCategory = "General", Guid = "CED564B3-1309-4E68-B41E-95FF483FC4BB", OperationMode = "Experimenter", VersionMajor = 1, VersionMinor = 0, VersionPatchLevel = 0, VersionBuild = "0", ReleaseTag = "Public", StatusTag = "Standard", Cardinality = "Single", BundleName = "LorreNia", Author = "Example Instruments GmbH", Copyright = "(c) 2017 Example Instruments GmbH. All rights reserved.", Url = "http://www.instruments.example", IconImagePath = "Resources/FilterIcon.png")]
    public class LongtermDisplay : DataProcessingInstrument
    {
        #region MEMBERS
        private readonly LongtermDisplayViewModel m_ViewModel;
        #endregion

        #region CONSTRUCTION
        public LongtermDisplay()
        {
            // Settings must be assigned before anything else, because the typed
            // LongtermDisplaySettings property casts Settings on every read.
            Settings = new LongtermDisplaySettings();
            m_ViewModel = new LongtermDisplayViewModel(LongtermDisplaySettings.LongtermDisplayDisplaySettings);
            // The nested display view model receives the display settings again here, in addition
            // to what the view model constructor was given.
            LongtermDisplayViewModel.LongtermDisplayDisplayViewModel.SetDisplaySettings(LongtermDisplaySettings.LongtermDisplayDisplaySettings);
            // Accepts only raw electrode data; the analog info stream is filled in when a source
            // stream is connected.
            StreamSettings streamSettings = new StreamSettings(EnStreamType.Electrode, EnStreamSpecificType.ElectrodeRaw, "e2f0f7ba-41d7-4c42-ba6e-510c6f969247", true)
            {
                InfoStream = new InfoStreamAnalog()
            };
            // The in-port is registered for the electrode stream type; every later lookup in this
            // class goes through Ports.GetDataInPort(EnStreamType.Electrode).
            AddDataInPort(streamSettings);
        }
        #endregion

        #region PROPERTIES
        private LongtermDisplayViewModel LongtermDisplayViewModel { get { return m_ViewModel; } }
        /// <summary>
        /// The getter throws InvalidCastException if Settings has been replaced by an object of
        /// another type.
        /// </summary>
        private LongtermDisplaySettings LongtermDisplaySettings { get => (LongtermDisplaySettings)Settings; set => Settings = value; }
        #endregion

        #region METHODS
        protected override FrameworkElement LoadUI()
        {
            // The outer UI binds to the instrument view model, while its embedded display control
            // binds to the nested display view model.
            var ui = new LongtermDisplayUI { DataContext = LongtermDisplayViewModel };
            ui.LongtermDisplayDisplay.DataContext = LongtermDisplayViewModel.LongtermDisplayDisplayViewModel;
            return ui;
        }

        /// <summary>
        /// Expects the root element to have a child node; that child's XML text is what gets
        /// deserialized. The settings are replaced with the out value whatever the returned result
        /// is, and the user-defined name is then taken from them.
        /// </summary>
        public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles, string pathToCustomLayouts)
        {
            var xmlDoc = XElement.Parse(xmlSettingsNodeString);
            var node = xmlDoc.FirstNode.ToString();
            LongtermDisplaySettings newSettings;
            var result = LongtermDisplaySettings.FromXmlString(node, out newSettings);
            LongtermDisplaySettings = newSettings;

            UserDefinedInstrumentName = LongtermDisplaySettings.UserDefinedName;
            return result;
        }

        /// <summary>
        /// Stored data is cleared and MaxTimestamp is reset to 0, so the first packet whose end
        /// time is above 0 sets a new limit in DoContinuousWork.
        /// </summary>
        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            var viewModel = LongtermDisplayViewModel;
            viewModel.ClearData();

            LongtermDisplayViewModel.LongtermDisplayDisplayViewModel.MaxTimestamp = 0;
            LongtermDisplayViewModel.LongtermDisplayDisplayViewModel.IsDataAcquisitionRunning = true;
            return ResultTuple.CreateOkTuple();
        }

        protected override ResultTuple DoStopDataProcessing(bool fromRecordingFinished)
        {
            // The running flag is cleared only when the user stops; when the recording finishes on
            // its own, IsDataAcquisitionRunning stays true.
            bool userStop = !fromRecordingFinished;
            if (userStop)
            {
                LongtermDisplayViewModel.LongtermDisplayDisplayViewModel.IsDataAcquisitionRunning = false;
            }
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
        /// Every packet is appended, even when the timestamp limit does not move.
        /// </summary>
        protected override void DoContinuousWork(DataEventArgs dataArgs)
        {
            var args = (DataPacketEventArgs)dataArgs;
            var viewModel = LongtermDisplayViewModel;
            viewModel.AddData(args.DataPacket);
            // The limit is left alone while the packet's end still falls inside the current
            // window.
            if (LongtermDisplayViewModel.LongtermDisplayDisplayViewModel.MaxTimestamp >= args.DataPacket.To)
            {
                return;
            }
            const long lengthOfTimeWindowInNanoSeconds = 100000;
            // Integer division rounds down to a window boundary, and one more window is added. For
            // example, To = 1,234,567 gives 12 × 100000 + 100000 = 1,300,000. A To of exactly
            // 1,200,000 also gives 1,300,000, so the limit always lies strictly above To.
            LongtermDisplayViewModel.LongtermDisplayDisplayViewModel.MaxTimestamp = args.DataPacket.To / lengthOfTimeWindowInNanoSeconds * lengthOfTimeWindowInNanoSeconds + lengthOfTimeWindowInNanoSeconds;
        }

        /// <summary>
        /// Chooses one action for each change kind and runs it at once on the calling thread.
        /// notifyOutPort is always false, so no change is passed on to an out-port.
        /// </summary>
        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize, DeviceID deviceID)
        {
            Action DoAction;
            switch (changedAction)
            {
                case EnStreamSettingsChangedAction.ConnectionAdded:
                case EnStreamSettingsChangedAction.SourceStreamAdded:
                    {
                        DoAction = () =>
                        {
                            var streamSettings = args.StreamSettings as SampledDataStreamSettings;
                            // The channel map has to be stored before SetDisplaySettings, because
                            // SetupGainsAndDisplaySettings stops early when the port settings have
                            // no ChannelStateMap.
                            SetChannelStateMap(args);
                            SetDisplaySettings(true, streamSettings.SelectedArrayIndex);
                            // Sample rate and gains are rebuilt only when both a layout and a
                            // physical-unit handler are present.
                            if (args.StreamSettings.MeaLayout != null && streamSettings.PhysicalUnitInfoHandler != null)
                            {
                                AdaptLayoutAndStreamIndexing(args);
                            }
                            progressHandler.AddStream(args.StreamSettings);
                        };
                    }
                    break;
                case EnStreamSettingsChangedAction.SourceStreamRemoved:
                    {
                        DoAction = () =>
                        {
                            // The incoming handler, selection, info stream and offset correction
                            // are copied into the port settings first, because the calls that
                            // follow read from the port settings rather than from args.
                            UpdateCurrentStreamSettings(args);
                            SetDisplaySettings(true, args.StreamSettings.SelectedArrayIndex);
                            AdaptLayoutAndStreamIndexing(args);
                            progressHandler.UpdateDoesNotSendProgress(args.StreamSettings.StreamID, args.StreamSettings.DoesNotSendProgress);
                        };
                    }
                    break;
                case EnStreamSettingsChangedAction.ConnectionRemoved:
                case EnStreamSettingsChangedAction.SourceStreamSubscriptionCancelled:
                    {
                        DoAction = () => { progressHandler.RemoveStream(args.StreamSettings.StreamID); };
                    }
                    break;
                case EnStreamSettingsChangedAction.SourceStreamSelectionChanged:
                    {
                        DoAction = () =>
                        {
                            UpdateCurrentStreamSettings(args);
                            AdaptLayoutAndStreamIndexing(args);
                        };
                    }
                    break;
                case EnStreamSettingsChangedAction.SourceStreamChangedGe2100Offset:
                    {
                        DoAction = () =>
                        {
                            ((SampledDataStreamSettings)GetUpdatedDataInPortStreamSettings()).Ge2100OffsetCorrection = ((SampledDataStreamSettings)args.StreamSettings).Ge2100OffsetCorrection;

                            AdaptLayoutAndStreamIndexing(args); // needed for OverView Display
                        };
                    }
                    break;
                case EnStreamSettingsChangedAction.ApplySettingsGe2100Offset:
                    {
                        DoAction = () =>
                        {
                            // Unlike the changed-offset case, this updates the correction on the
                            // existing GainValues without rebuilding the per-channel calibration.
                            var settings = (SampledDataStreamSettings)args.StreamSettings;
                            ((SampledDataStreamSettings)GetUpdatedDataInPortStreamSettings()).Ge2100OffsetCorrection = settings.Ge2100OffsetCorrection;
                            LongtermDisplayViewModel.LongtermDisplayDisplayViewModel.LongtermDisplayOverviewDisplayViewModel.GainValues.Ge2100OffsetCorrection = settings.Ge2100OffsetCorrection;
                        };
                    }
                    break;
                case EnStreamSettingsChangedAction.UserRequestStreamReconfiguration:
                    {
                        DoAction = () =>
                        {
                            // The only case that passes reinitialize as false to the layout.
                            SetDisplaySettings(false, args.StreamSettings.SelectedArrayIndex);
                        };
                    }
                    break;
                case EnStreamSettingsChangedAction.SourceStreamSettingsChanged:
                    {
                        DoAction = () =>
                        {
                            UpdateCurrentStreamSettings(args);
                            SetDisplaySettings(true, args.StreamSettings.SelectedArrayIndex);
                            AdaptLayoutAndStreamIndexing(args);
                        };
                    }
                    break;
                default:
                    {
                        DoAction = () => { };
                    }
                    break;
            }

            DoAction();
            notifyOutPort = false;
        }

        /// <summary>
        /// Requires that at least one in-port stream setting has the same stream Guid; otherwise
        /// indexing [0] throws ArgumentOutOfRangeException. Only the first match is updated.
        /// </summary>
        private void UpdateCurrentStreamSettings(StreamSettingsChangedEventArgs args)
        {
            var settingsList = Ports.GetDataInPort(EnStreamType.Electrode).InPortStreamSettings.FindAll(s => s.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
            ((SampledDataStreamSettings)settingsList[0]).PhysicalUnitInfoHandler = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler;
            settingsList[0].SelectedArrayIndex = args.StreamSettings.SelectedArrayIndex;
            settingsList[0].InfoStream = args.StreamSettings.InfoStream.Copy();
            ((SampledDataStreamSettings)settingsList[0]).Ge2100OffsetCorrection = ((SampledDataStreamSettings)args.StreamSettings).Ge2100OffsetCorrection;
        }

        /// <summary>
        /// The frequency is written only when it differs, since each write goes to both the
        /// overview and the zoom view model. The gains are always rebuilt, so handler must not be
        /// null.
        /// </summary>
        private void AdaptLayoutAndStreamIndexing(StreamSettingsChangedEventArgs args)
        {
            var handler = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler;
            if (handler.GetSampleRate() != LongtermDisplayViewModel.ElectrodeSampleFrequency)
            {
                LongtermDisplayViewModel.ElectrodeSampleFrequency = handler.GetSampleRate();
            }
            SetupGainsAndDisplaySettings();
        }

        /// <summary>
        /// A null incoming map clears the stored map. Otherwise the first call stores a copy of the
        /// incoming map, and every call then runs GenerateMapWithSelection against the incoming
        /// map.
        /// </summary>
        private void SetChannelStateMap(StreamSettingsChangedEventArgs args)
        {
            var settingsList = Ports.GetDataInPort(EnStreamType.Electrode).InPortStreamSettings.FindAll(s => s.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
            if (args.StreamSettings.ChannelStateMap == null)
            {
                settingsList[0].ChannelStateMap = null;

                return;
            }

            if (settingsList[0].ChannelStateMap == null)
            {
                settingsList[0].ChannelStateMap = args.StreamSettings.ChannelStateMap.Copy();
            }

            settingsList[0].ChannelStateMap.GenerateMapWithSelection(args.StreamSettings.ChannelStateMap);
        }

        /// <summary>
        /// The outer loop runs at most once, and only when a stream is connected. The layout is
        /// applied only when a MeaLayout exists. The display settings get default values and are
        /// pushed to the display view model even when there is no layout.
        /// </summary>
        private void SetDisplaySettings(bool reinitialize, int arrayIndex)
        {
            StreamSettings settings = GetUpdatedDataInPortStreamSettings();
            while (settings != null)
            {
                var meaLayout = GetUpdatedDataInPortStreamSettings().MeaLayout;
                while (meaLayout != null)
                {
                    SetLayout(reinitialize, arrayIndex);
                    break;
                }

                LongtermDisplaySettings.LongtermDisplayDisplaySettings.SetDefaultValuesIfNull();

                LongtermDisplayViewModel.LongtermDisplayDisplayViewModel.SetDisplaySettings(LongtermDisplaySettings.LongtermDisplayDisplaySettings);
                break;
            }
        }

        /// <summary>
        /// Returns the first in-port stream settings, or null when none are connected. All callers
        /// treat this entry as the current electrode stream.
        /// </summary>
        private StreamSettings GetUpdatedDataInPortStreamSettings()
        {
            var inPort = Ports.GetDataInPort(EnStreamType.Electrode);
            if (inPort.InPortStreamSettings.Count > 0)
            {
                return inPort.InPortStreamSettings[0];
            }

            return null;
        }

        private void SetLayout(bool reinitialize, int arrayIndex)
        {
            var updatedSettings = GetUpdatedDataInPortStreamSettings();
            while (updatedSettings != null)
            {
                // With more than one array, the name combines the MEA name with the name of the
                // selected array, for example "<mea> <array>". With one array it is just the MEA
                // name. The name is derived from the stored SelectedArrayIndex, while the
                // arrayIndex parameter is what gets passed on.
                string arrayName = updatedSettings.MeaLayout.GetNumberOfArrays() > 1 ? updatedSettings.MeaLayout.MeaName + " " + updatedSettings.MeaLayout.GetArrayNameFromArrayIndex(updatedSettings.SelectedArrayIndex) : updatedSettings.MeaLayout.MeaName;
                SetLayout(reinitialize, arrayIndex, arrayName, updatedSettings.MeaLayout);
                break;
            }
        }

        private void SetLayout(bool reinitialize, int arrayIndex, string arrayName, MeaLayout meaLayout)
        {
            // Gains are rebuilt before the layout reaches the view model.
            SetupGainsAndDisplaySettings();
            LongtermDisplayViewModel.SetLayout(reinitialize, arrayIndex, arrayName, meaLayout);
        }

        /// <summary>
        /// Leaves the current GainValues untouched unless the port holds sampled settings with both
        /// a physical-unit handler and a channel map. The loop body runs at most once, and each
        /// break acts as an early exit.
        /// </summary>
        private void SetupGainsAndDisplaySettings()
        {
            var sampledDataStreamSettings = GetUpdatedDataInPortStreamSettings() as SampledDataStreamSettings;
            while (sampledDataStreamSettings != null)
            {
                var streamSettings = sampledDataStreamSettings;
                if (streamSettings == null)
                {
                    break;
                }

                if (streamSettings.PhysicalUnitInfoHandler == null)
                {
                    break;
                }
                if (streamSettings.ChannelStateMap == null)
                {
                    break;
                }

                if (streamSettings.PhysicalUnitInfoHandler != null)
                {
                    var physicalUnitInfoHandler = streamSettings.PhysicalUnitInfoHandler;

                    // A fresh gains object is built each time, so calibration entries for channels
                    // that are no longer selected do not carry over.
                    LongtermDisplayViewModel.LongtermDisplayDisplayViewModel.LongtermDisplayOverviewDisplayViewModel.GainValues = new GalteLio.ElectrodeGains();
                    foreach (var channel in streamSettings.ChannelStateMap.ChannelIDs)
                    {
                        if (channel.Value == ChannelStateMap.EnChannelState.Selected)
                        {
                            var infoStreamAnalog = streamSettings.InfoStream as InfoStreamAnalog;
                            // Only selected channels get calibration, taken from the info-stream
                            // entity with the same key. The conversion factor is divided by 1e6,
                            // so 59604.6 becomes 0.0596046; the offset is used as is.
                            LongtermDisplayViewModel.LongtermDisplayDisplayViewModel.LongtermDisplayOverviewDisplayViewModel.GainValues.CalibrationData[channel.Key] = new GalteLio.ChannelCalibrationData(infoStreamAnalog.Entities[channel.Key].ConversionFactor / 1e6, infoStreamAnalog.Entities[channel.Key].Offset);
                        }
                    }
                }

                LongtermDisplayViewModel.LongtermDisplayDisplayViewModel.LongtermDisplayOverviewDisplayViewModel.GainValues.Ge2100OffsetCorrection = streamSettings.Ge2100OffsetCorrection;

                break;
            }
        }
        #endregion
    }
}
