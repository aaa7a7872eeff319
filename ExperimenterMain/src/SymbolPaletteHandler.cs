/*
 * Builds and maintains the diagram's symbol palette, with groups for data acquisition, event
 * detection and stimulation, and keeps the device items in step with connected hardware, other
 * running instances and the nodes placed on the scene. Device items are made by
 * CreateDevicePaletteItem, which stores the DeviceID in the item's Tag and a PaletteItemContent in
 * both Content and DataContext. Most lookups match on that content's NameWithDeviceID, and a
 * non-null Tag is what marks an item as a device item. Scene events (node drop, addition, removal)
 * flip enabled flags and add or remove the stimulator items linked to a recording device.
 * DeviceManager must be assigned before the AddAvailable… methods run, since they read it straight
 * away.
 */
using CommonGui;
using ExperimenterMain.DlgChangeMeDeviceLayout;
using ExperimenterMain.DlgChangeW2100HeadstageMode;
using ExperimenterMain.DlgChangeWirelessDevice;
using GalteLio.InstrumentManagement;
using GalteLio.IPC;
using GalteLio.PluginManagement;
using static GalteLio.Tools.GeneralTools;
using NorneMex.Core.ExtensionDefinitions;
using JaldeVia;
using Branelor.DeviceTools;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Syncfusion.Windows.Diagram;
using WpfTools;

namespace ExperimenterMain
{
    /// <summary>
    /// Palette controller for this application. The base class supplies the diagram control, image
    /// paths and name-based lookup (FindPaletteItem), and this class adds the device-specific
    /// rules.
    /// </summary>
    public class SymbolPaletteHandler : SymbolPaletteHandlerBase
    {
        /// <summary>
        /// Read for the edition (which groups and devices are shown), the SCU and Mea2100-256
        /// headstage options, the W2100 multi-well flag and the per-device USB-ME layout setting.
        /// </summary>
        private readonly ApplicationSettings appSettings;
        /// <summary>
        /// In test mode, stimulator metadata marked "TestMode" is also added, Mea2100-256 items are
        /// always enabled, and serial numbers are shown for more device families.
        /// </summary>
        private readonly bool isTestMode;

        /// <summary>
        /// Holds one item per data source, plus any item added through AddReplayerToPalette.
        /// DisableDevicePaletteItems, GetAvailableDacqDevices and the node add/remove handlers all
        /// scan this group.
        /// </summary>
        private SymbolPaletteGroup dataAcqGroup;
        /// <summary>
        /// Always created but only shown outside the Edu edition. Items can still be added to it
        /// while it is hidden.
        /// </summary>
        private SymbolPaletteGroup stgDevicesGroup;

        /// <summary>
        /// Raised with the clicked item's content through HandlePaletteItemDoubleClick; there are
        /// no subscribers when it is null.
        /// </summary>
        public event Action<PaletteItemContent> EvtPaletteDoubleClick;

        /// <summary>
        /// Write-only for callers. It stays null until assigned, and
        /// AddAvailableDataSourcesToPalette and AddAvailableStimulatorsToPalette dereference it
        /// without a check.
        /// </summary>
        public DeviceManager DeviceManager { private get; set; }

        public SymbolPaletteHandler(DiagramControl diagramControl, string defaultInstrumentImagePath, string defaultInstrumentImagePathNotFound, string pluginPath, ApplicationSettings appSettings,
                bool isTestMode)
            : base(diagramControl, defaultInstrumentImagePath, defaultInstrumentImagePathNotFound, pluginPath)
        {
            this.appSettings = appSettings;
            this.isTestMode = isTestMode;

            // Runs after both fields are set, because building the groups reads
            // appSettings.ExperimenterEdition.
            InitializeSymbolPalette();
        }

        /// <summary>
        /// Used for plugin items that are not tied to hardware. With no DeviceID and both
        /// connection flags forced to true, these items never appear as disconnected.
        /// </summary>
        protected override PaletteItemContentBase CreateNewPaletteItemContent(IBranelorExtensionMetadata metaData)
        {
            //the Value is irrelevant here, because we send a virtual DeviceID
            var content = new PaletteItemContent(metaData, null, this) { IsDacqConnected = true, IsHeadstageConnected = true };
            return content;
        }

        private void InitializeSymbolPalette()
        {
            // Clearing the groups and filters first means a repeated initialisation does not stack
            // duplicate groups or filters.
            diagramControl.SymbolPalette.SymbolGroups.Clear();

            diagramControl.SymbolPalette.SymbolFilters.Clear();

            // The groups are created in this order: data acquisition, event detection, then
            // stimulation if it is shown.
            dataAcqGroup = new SymbolPaletteGroup();
            AddSymbolPaletteGroup(dataAcqGroup, ExtensionEnumerations.GetPaletteCategoryDisplayString(ExtensionEnumerations.PaletteCategory.DataAcquisition));

            // The event detection group is kept only in this local, so this class never adds items
            // to it directly after setup.
            var recorderGroup = new SymbolPaletteGroup();
            // The two values are indexes into SymbolFilters. This method adds only the "All"
            // filter, at index 0.
            SymbolPalette.SetFilterIndexes(recorderGroup, new Int32Collection(new int[] { 0, 1 }));
            AddSymbolPaletteGroup(recorderGroup, ExtensionEnumerations.GetPaletteCategoryDisplayString(ExtensionEnumerations.PaletteCategory.EventDetection));

            stgDevicesGroup = new SymbolPaletteGroup();
            // Edu edition hides stimulation entirely: the group object exists but is never
            // attached to the palette.
            if (this.appSettings.ExperimenterEdition != EnEdition.Edu)
            {
                AddSymbolPaletteGroup(stgDevicesGroup, ExtensionEnumerations.GetPaletteCategoryDisplayString(ExtensionEnumerations.PaletteCategory.Stimulation));
            }

            SymbolPaletteFilter allFilter = new SymbolPaletteFilter { Label = "All" };
            diagramControl.SymbolPalette.SymbolFilters.Add(allFilter);
        }

        /// <summary>
        /// Reflects another running instance's claim on a device. For every data acquisition item,
        /// each shared-memory entry except this instance's own (instanceIndex) is applied. A match
        /// on an enabled entry re-enables the item, and a match on a disabled entry greys it out.
        /// The work grows as items × entries.
        /// </summary>
        public void DisableDevicePaletteItems(SharedMemoryEventArgs sharedMemoryEventArgs, int instanceIndex)
        {
            foreach (SymbolPaletteItem item in dataAcqGroup.Items)
            {
                for (var i = 0; i < sharedMemoryEventArgs.SharedMemoryInfos.Length; i++)
                {
                    // Skipping this instance's own entry keeps it from disabling the devices it
                    // holds itself.
                    if (i == instanceIndex)
                    {
                        continue;
                    }

                    // Both checks run for every pair. The first matches the exact device and
                    // virtual device. The second matches W2100 serials ignoring their last two
                    // characters, so it also catches a W2100 opened in a different headstage mode.
                    DisablePaletteItem(item, sharedMemoryEventArgs.SharedMemoryInfos[i]);
                    DisableW2100HeadstageUsbDeviceWithHeadstagePaletteItem(item, sharedMemoryEventArgs.SharedMemoryInfos[i]);
                }
            }
        }

        /// <summary>
        /// Every available data source gets the same data acquisition metadata. The edition filter
        /// is applied later, inside AddDataSourceToPalette.
        /// </summary>
        public void AddAvailableDataSourcesToPalette()
        {
            IBranelorExtensionMetadata branelorExtensionMetadata = DeviceManager.DataAcquisitionMetaData;

            foreach ((DeviceID deviceID, bool firmwareUpdateAvailable) in DeviceManager.AvailableDataSourceIDs)
            {
                AddDataSourceToPalette(deviceID, branelorExtensionMetadata, firmwareUpdateAvailable);
            }
        }

        /// <summary>
        /// Adds missing Stimulators to palette, that are needed for plotting the STG data in Trace Recorder.
        /// These are Stimulators that are no DataSource nodes, which are meanwhile not automatically added to palette.
        /// Added in order to give the user a hint, that he may want to add these Stimulators to the Scene.
        /// </summary>
        public void AddAvailableStimulatorsToPalette()
        {
            // One shared stimulator metadata describes every stimulator ID the device manager
            // reports.
            IBranelorExtensionMetadata branelorExtensionMetadata = DeviceManager.StimulatorMetaData;

            foreach ((DeviceID deviceId, bool firmwareUpdateAvailable) in DeviceManager.AvailableStimulatorIDs)
            {
                // These families are skipped here because their stimulators are added per
                // recording device by AddStimulatorsForSingleHeadstage, which ties the stimulator
                // to its data acquisition item.
                if (deviceId.IsMea21Device() || deviceId.IsMea21LiteDevice() || deviceId.IsW2100Device() || deviceId.IsScuDevice() || deviceId.IsMea21_256Device())
                {
                    // Mea2100 (Sic2) is not a separate device. It is only a DataSource that should be plotted in the Trace Recorder.
                    continue;
                }

                AddStimulatorToPalette(deviceId, branelorExtensionMetadata);
            }
        }

        /// <summary>
        /// The replayer goes into the data acquisition group as a standard item built by the base
        /// class, not as a device item.
        /// </summary>
        public void AddReplayerToPalette(IBranelorExtensionMetadata branelorExtensionMetadata)
        {
            SymbolPaletteItem paletteItem = CreateStandardPaletteItem(branelorExtensionMetadata);

            dataAcqGroup.Items.Add(paletteItem);
        }

        /// <summary>
        /// This is the only place the edition filter is applied to data sources. Items rejected
        /// here are dropped silently and the method returns without error.
        /// </summary>
        public void AddDataSourceToPalette(DeviceID deviceID, IBranelorExtensionMetadata metaData, bool firmwareUpdateAvailable = false)
        {
            if (!CanAddDevice(deviceID, appSettings.ExperimenterEdition))
            {
                return;
            }

            SymbolPaletteItem paletteItem = CreateDevicePaletteItem(metaData, deviceID, firmwareUpdateAvailable);

            dataAcqGroup.Items.Add(paletteItem);
        }

        /// <summary>
        /// Outside Edu, every device passes. In Edu, only the listed families pass, and a Mea2100
        /// passes only with adapter A or B. For example, a Mea2100 reporting ADPTC in Edu returns
        /// false, while the same device in any other edition returns true.
        /// </summary>
        private bool CanAddDevice(DeviceID deviceID, EnEdition edition)
        {
            switch (edition)
            {
                case EnEdition.Edu:
                    if (deviceID.IsBetaScreenDevice() || (deviceID.IsMea21Device() && (deviceID.PropDeviceConfig.AdapterType == DeviceID.EnAdapterType.ADPTA ||
                        deviceID.PropDeviceConfig.AdapterType == DeviceID.EnAdapterType.ADPTB)) || deviceID.IsMea21LiteDevice() || deviceID.IsMea2100LpDevice() || deviceID.IsMcCardDevice() ||
                        deviceID.IsUsbMe64Device() ||
                        deviceID.IsUsbMe128Device() || deviceID.IsUsbMe256Device())
                    {
                        return true;
                    }

                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Adds a data source only when no data acquisition item already has the same name, so
        /// calling this again for a known device adds no duplicate. It can then also create that
        /// device's stimulator items, passing along the stimulators already found in the scene so
        /// those can be shown disabled.
        /// </summary>
        public void AddDataSourceToPaletteWithCheck(DeviceID deviceID, IBranelorExtensionMetadata metaData, bool addStimulator, List<InstrumentNodeContent> stimulatorsFound)
        {
            // The name uses the "DataAcquisition" prefix, and the same string is later used to
            // find the item again, so it must match the NameWithDeviceID format that
            // CreateDevicePaletteItem builds.
            string dacqInstrumentName = InstrumentControl.GetInstrumentNameWithDeviceID(deviceID, "DataAcquisition", null);

            if (!IsDacqDeviceAvailable(dacqInstrumentName))
            {
                AddDataSourceToPalette(deviceID, metaData);
            }

            if (addStimulator)
            {
                // An SCU in multi-instance mode has one stimulator per headstage, so the selected
                // headstage serial travels along. Every other device passes null.
                if (deviceID.IsScuMultiInstance())
                {
                    AddStimulatorsForSingleHeadstage(dacqInstrumentName, deviceID.Me2100Settings?.SelectedMultiInstanceSerialNumber, stimulatorsFound);
                }
                else
                {
                    AddStimulatorsForSingleHeadstage(dacqInstrumentName, null, stimulatorsFound);
                }
            }
        }

        /// <summary>
        /// Returns the new item so callers such as AddStimulatorToPaletteHelper can disable it
        /// straight away.
        /// </summary>
        public SymbolPaletteItem AddStimulatorToPalette(DeviceID deviceID, IBranelorExtensionMetadata metaData)
        {
            SymbolPaletteItem paletteItem = CreateDevicePaletteItem(metaData, deviceID);

            stgDevicesGroup.Items.Add(paletteItem);

            return paletteItem;
        }

        public void RemoveDataSourceFromPalette(DeviceID deviceID)
        {
            RemovePaletteItem(deviceID, dataAcqGroup);
        }

        public void RemoveStimulatorFromPalette(DeviceID deviceID)
        {
            RemovePaletteItem(deviceID, stgDevicesGroup);
        }

        /// <summary>
        /// Items are collected first and removed afterwards, because removing from group.Items
        /// while it is being enumerated would invalidate the enumeration. Items without a Tag are
        /// skipped. The match ignores the virtual-device part, so every virtual instance of one
        /// physical device is removed together.
        /// </summary>
        private void RemovePaletteItem(DeviceID deviceID, SymbolPaletteGroup group)
        {
            List<SymbolPaletteItem> itemsToRemove = new List<SymbolPaletteItem>();

            foreach (SymbolPaletteItem item in group.Items)
            {
                DeviceID deviceIdInTag = (DeviceID)item.Tag;
                if (deviceIdInTag == null)
                {
                    continue;
                }

                if (deviceIdInTag.EqualsWithoutVirtualDevice(deviceID))
                {
                    itemsToRemove.Add(item);
                }
            }

            foreach (SymbolPaletteItem item in itemsToRemove)
            {
                group.Items.Remove(item);
            }
        }

        /// <summary>
        /// Reports whether the named item is a Mea2100-family data acquisition item, excluding
        /// Ge2100. On success it hands back, through the ref parameter, a new DeviceID constructed
        /// from the item's one, so later edits such as the selected serial do not go through the
        /// item's own ID object. The ref value is left unchanged when it returns false.
        /// </summary>
        private bool IsMea2100DacqDeviceInPalette(string nameWithDeviceIdFromNode, ref DeviceID palettedMea2100DevId, string selectedMultiInstanceSerialNumber)
        {
            SymbolPaletteItem existentW2100 = FindPaletteItem(nameWithDeviceIdFromNode);
            if (existentW2100 != null && GetIfTagIsSet(existentW2100))
            {
                PaletteItemContent itemContent = (PaletteItemContent)existentW2100.Content;
                if (itemContent.MetadataDeviceCategory == ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.DataAcquisition))
                {
                    DeviceID devIDA = itemContent.DeviceID;
                    if ((devIDA.IsMea21Device() || devIDA.IsMea21LiteDevice() || devIDA.IsScuDevice() || devIDA.IsMea21_256Device()) && !devIDA.IsGe2100Device())
                    {
                        palettedMea2100DevId = new DeviceID(devIDA);

                        // ScuMultiInstance can only have one stimulator per headstage
                        if (palettedMea2100DevId.IsScuMultiInstance())
                        {
                            palettedMea2100DevId.Me2100Settings.SelectedMultiInstanceSerialNumber = selectedMultiInstanceSerialNumber;
                        }

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// This is the W2100 counterpart of IsMea2100DacqDeviceInPalette. It needs the item to
        /// exist, have a Tag, be in the data acquisition category and be a W2100 device.
        /// </summary>
        private bool IsW2100DacqDeviceInPalette(string nameWithDeviceIdFromNode, ref DeviceID palettedW2100DevId)
        {
            SymbolPaletteItem existentW2100UsbDevice = FindPaletteItem(nameWithDeviceIdFromNode);
            if (existentW2100UsbDevice != null && GetIfTagIsSet(existentW2100UsbDevice))
            {
                PaletteItemContent itemContent = (PaletteItemContent)existentW2100UsbDevice.Content;
                if (itemContent.MetadataDeviceCategory == ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.DataAcquisition))
                {
                    DeviceID devIDA = itemContent.DeviceID;

                    if (devIDA.IsW2100Device())
                    {
                        palettedW2100DevId = new DeviceID(devIDA);

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True only for tagged items whose metadata category is one of the three stimulation
        /// kinds. Unknown names and untagged items return false.
        /// </summary>
        public bool IsStgDevice(string instrumentName)
        {
            SymbolPaletteItem paletteItem = FindPaletteItem(instrumentName);
            if (paletteItem == null)
            {
                return false;
            }

            if (!GetIfTagIsSet(paletteItem))
            {
                return false;
            }

            var itemContent = (PaletteItemContent)paletteItem.Content;
            if (itemContent.MetadataDeviceCategory == ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.Stimulation) ||
                itemContent.MetadataDeviceCategory == ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.ScuStimulation) ||
                itemContent.MetadataDeviceCategory == ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.W2100Stimulation))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns a new DeviceID built from the item's content rather than the one held by the
        /// item. Returns null for an unknown name or an untagged item.
        /// </summary>
        public DeviceID GetDeviceID(string instrumentName)
        {
            SymbolPaletteItem paletteItem = FindPaletteItem(instrumentName);
            if (paletteItem != null)
            {
                if (GetIfTagIsSet(paletteItem))
                {
                    var itemContent = (PaletteItemContent)paletteItem.Content;
                    return new DeviceID(itemContent.DeviceID);
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the same category test as IsStgDevice but returns the device. An item that exists
        /// and is tagged but is not a stimulator also yields null.
        /// </summary>
        public DeviceID GetStgDeviceID(string instrumentName)
        {
            SymbolPaletteItem paletteItem = FindPaletteItem(instrumentName);
            if (paletteItem == null)
            {
                return null;
            }

            if (!GetIfTagIsSet(paletteItem))
            {
                return null;
            }

            var itemContent = (PaletteItemContent)paletteItem.Content;
            if (itemContent.MetadataDeviceCategory == ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.Stimulation) ||
                itemContent.MetadataDeviceCategory == ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.ScuStimulation) ||
                itemContent.MetadataDeviceCategory == ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.W2100Stimulation))
            {
                return new DeviceID(itemContent.DeviceID);
            }


            return null;
        }

        /// <summary>
        /// Outside test mode, metadata whose StatusTag is "TestMode" is skipped. An item is added
        /// disabled when its stimulator is already in the scene. The whole data acquisition group
        /// is disabled at the end in every case, including when no item was added.
        /// </summary>
        private void AddStimulatorToPaletteHelper(IBranelorExtensionMetadata branelorExtensionMetadata, DeviceID deviceId, bool stimulatorConnected)
        {
            if (isTestMode)
            {
                SymbolPaletteItem newSymbolPaletteItem = AddStimulatorToPalette(deviceId, branelorExtensionMetadata);
                if (stimulatorConnected)
                {
                    newSymbolPaletteItem.IsEnabled = false;
                }
            }
            else
            {
                if (branelorExtensionMetadata.StatusTag != "TestMode")
                {
                    SymbolPaletteItem newSymbolPaletteItem = AddStimulatorToPalette(deviceId, branelorExtensionMetadata);
                    if (stimulatorConnected)
                    {
                        newSymbolPaletteItem.IsEnabled = false;
                    }
                }
            }

            dataAcqGroup.IsEnabled = false;
        }

        /// <summary>
        /// Disables the stimulator.
        /// </summary>
        private void DisableOnlyStimulator(string nameWithoutDeviceId)
        {
            // The item is looked up by the full name passed in; the result is used directly with
            // no null check.
            SymbolPaletteItem existentSymbolPaletteItem = FindPaletteItem(nameWithoutDeviceId);

            existentSymbolPaletteItem.IsEnabled = false;
        }

        /// <summary>
        /// Builds one device item and decides, per device family, whether it is enabled, whether it
        /// shows an error, and which labels, serials, image and lookup name it carries. The
        /// DeviceID becomes the item's Tag, and for some families its adapter type is rewritten
        /// here, which changes the caller's object too.
        /// </summary>
        private SymbolPaletteItem CreateDevicePaletteItem(IBranelorExtensionMetadata branelorExtensionMetadata,
                DeviceID deviceId, bool firmwareUpdateAvailable = false)
        {
            var newSymbolPaletteItem = new SymbolPaletteItem();
            // Setting Name throws ArgumentException for a string that is not a valid element name,
            // so in that case a fixed fallback name is used and a warning is traced.
            try
            {
                newSymbolPaletteItem.Name = branelorExtensionMetadata.UniqueName;
            }
            catch (ArgumentException)
            {
                Trace.TraceWarning("UniqueName not correct: " + branelorExtensionMetadata.UniqueName);
                newSymbolPaletteItem.Name = "Instrument";
            }

            var paletteItemContent = new PaletteItemContent(branelorExtensionMetadata, deviceId, this);
            // Mea2100 and Mea2100-Lite: adapters A, B and C give an enabled item. Any other
            // adapter disables it with an error. For example, adapter "None" shows "Headstage: Not
            // Found".
            if (deviceId.IsMea21Device() || deviceId.IsMea21LiteDevice())
            {
                paletteItemContent.IsDacqConnected = true;
                if (deviceId.PropDeviceConfig.AdapterType == DeviceID.EnAdapterType.ADPTC ||
                    deviceId.PropDeviceConfig.AdapterType == DeviceID.EnAdapterType.ADPTB ||
                    deviceId.PropDeviceConfig.AdapterType == DeviceID.EnAdapterType.ADPTA)
                {
                    paletteItemContent.IsHeadstageConnected = deviceId.IsHeadstageConnected();
                    newSymbolPaletteItem.IsEnabled = true;
                    paletteItemContent.HasError = false;
                }
                else
                {
                    string headstageType = deviceId.PropDeviceConfig.GetAdapterTypeString();
                    if (headstageType == "None")
                    {
                        headstageType = "Not Found";
                    }

                    paletteItemContent.ErrorText = "Headstage: " + headstageType;
                    newSymbolPaletteItem.IsEnabled = false;
                    paletteItemContent.IsHeadstageConnected = false;
                    paletteItemContent.HasError = true;
                }
            }
            else if (deviceId.IsMea21_256Device())
            {
                if (isTestMode)
                {
                    paletteItemContent.IsHeadstageConnected = deviceId.IsHeadstageConnected();
                    newSymbolPaletteItem.IsEnabled = true;
                    if (deviceId.PropDeviceConfig.AdapterType == DeviceID.EnAdapterType.Unknown)
                    {
                        deviceId.PropDeviceConfig.AdapterType = DeviceID.EnAdapterType.ADPT2B;
                    }

                    var adapterType = deviceId.PropDeviceConfig.GetAdapterTypeString();
                    paletteItemContent.ErrorText = adapterType;
                    paletteItemContent.HasError = false;
                    paletteItemContent.SerialNumber = deviceId.SerialNumber;
                }
                else
                {
                    // Outside test mode, the four recognised adapters give an enabled item with
                    // the adapter as information. "None" is disabled as an error. Any other
                    // adapter value except Unknown leaves the item's enabled state and error flags
                    // untouched.
                    if (deviceId.PropDeviceConfig.AdapterType == DeviceID.EnAdapterType.ADPT12 ||
                        deviceId.PropDeviceConfig.AdapterType == DeviceID.EnAdapterType.ADPT2A ||
                        deviceId.PropDeviceConfig.AdapterType == DeviceID.EnAdapterType.ADPT2B ||
                        deviceId.PropDeviceConfig.AdapterType == DeviceID.EnAdapterType.ADPT2C)
                    {
                        paletteItemContent.IsHeadstageConnected = deviceId.IsHeadstageConnected();
                        newSymbolPaletteItem.IsEnabled = true;
                        var adapterType = GetSicAdapterType(deviceId);
                        paletteItemContent.ErrorText = adapterType;
                        paletteItemContent.HasError = false;
                        paletteItemContent.SerialNumber = deviceId.SerialNumber;
                    }
                    else if (deviceId.PropDeviceConfig.AdapterType == DeviceID.EnAdapterType.None)
                    {
                        newSymbolPaletteItem.IsEnabled = false;
                        var adapterType = GetSicAdapterType(deviceId);
                        paletteItemContent.ErrorText = adapterType;
                        paletteItemContent.HasError = true;
                        paletteItemContent.SerialNumber = deviceId.SerialNumber;
                    }
                    else if (deviceId.PropDeviceConfig.AdapterType == DeviceID.EnAdapterType.Unknown)
                    {
                        // With the option set, an Unknown adapter is treated as ADPT2B and
                        // enabled. Without it, the item is disabled with an "Unknown" error.
                        if (appSettings.IgnoreMea2100_256_HeadstageType)
                        {
                            deviceId.PropDeviceConfig.AdapterType = DeviceID.EnAdapterType.ADPT2B;
                            paletteItemContent.IsHeadstageConnected = deviceId.IsHeadstageConnected();
                            newSymbolPaletteItem.IsEnabled = true;
                            var adapterType = GetSicAdapterType(deviceId);
                            paletteItemContent.ErrorText = adapterType;
                            paletteItemContent.HasError = false;
                            paletteItemContent.SerialNumber = deviceId.SerialNumber;
                        }
                        else
                        {
                            newSymbolPaletteItem.IsEnabled = false;
                            var adapterType = GetSicAdapterType(deviceId);
                            paletteItemContent.ErrorText = adapterType;
                            paletteItemContent.HasError = true;
                            paletteItemContent.SerialNumber = deviceId.SerialNumber;
                        }
                    }
                }
            }
            else if (deviceId.IsScuDevice())
            {
                // An SCU is usable only with an SCU or ME2100-256 headstage id. If settings exist
                // but list no headstages, it shows "No headstage found". Null settings take the
                // enabled branch.
                paletteItemContent.IsDacqConnected = true;
                if (deviceId.PropDeviceConfig.HeadstageId == DeviceID.EnHeadstageId.SCU || deviceId.PropDeviceConfig.HeadstageId == DeviceID.EnHeadstageId.ME2100_256_HS)
                {
                    if (deviceId.Me2100Settings != null && deviceId.Me2100Settings.HeadstageSettings.Count == 0)
                    {
                        paletteItemContent.ErrorText = "No headstage found";
                        newSymbolPaletteItem.IsEnabled = false;
                        paletteItemContent.IsHeadstageConnected = false;
                        paletteItemContent.HasError = true;
                    }
                    else
                    {
                        paletteItemContent.IsHeadstageConnected = true;
                        newSymbolPaletteItem.IsEnabled = true;
                        paletteItemContent.HasError = false;
                    }
                }
                else
                {
                    paletteItemContent.ErrorText = "SCU not found";
                    newSymbolPaletteItem.IsEnabled = false;
                    paletteItemContent.IsHeadstageConnected = false;
                    paletteItemContent.HasError = true;
                }
            }
            else
            {
                paletteItemContent.IsDacqConnected = true;
                paletteItemContent.IsHeadstageConnected = true;
                newSymbolPaletteItem.IsEnabled = true;
            }

            paletteItemContent.LabelTag = branelorExtensionMetadata.UniqueName;

            paletteItemContent.PaletteCategory = ExtensionEnumerations.ParsePaletteCategoryString(branelorExtensionMetadata.PaletteCategory);
            paletteItemContent.DeviceCategory = ExtensionEnumerations.ParseDeviceCategoryString(branelorExtensionMetadata.DeviceCategory);

            // A missing or malformed Guid string in the metadata becomes Guid.Empty instead of
            // throwing.
            if (Guid.TryParse(branelorExtensionMetadata.Guid, out Guid guid))
            {
                paletteItemContent.Guid = guid;
            }
            else
            {
                paletteItemContent.Guid = Guid.Empty;
            }

            // A device whose string form is empty is treated like a plain instrument, with the
            // metadata name and instrument image. The family checks above have already used
            // deviceId, so it must not be null at all.
            if (!string.IsNullOrEmpty(deviceId.ToString()))
            {
                // Stimulator items of Mea2100-family, SCU and W2100 devices show the stimulator's
                // display name. Data sources show the device name instead.
                if ((deviceId.IsMea21Device() || deviceId.IsMea21LiteDevice() || deviceId.IsMea21_256Device()) && paletteItemContent.DeviceCategory ==
                        ExtensionEnumerations.DeviceCategory.Stimulation ||
                        (deviceId.IsScuDevice() &&
                                (paletteItemContent.DeviceCategory == ExtensionEnumerations.DeviceCategory.Stimulation ||
                                        paletteItemContent.DeviceCategory == ExtensionEnumerations.DeviceCategory.ScuStimulation)) || deviceId.IsW2100Device() &&
                        paletteItemContent.DeviceCategory == ExtensionEnumerations.DeviceCategory.W2100Stimulation)
                {
                    paletteItemContent.InstrumentDisplayName = branelorExtensionMetadata.DisplayName;
                }
                else
                {
                    paletteItemContent.InstrumentDisplayName = deviceId.DeviceName;
                }

                paletteItemContent.Headstage = deviceId.GetHeadstageName();
                // Wireless devices show their serial number in place of a headstage name.
                if (deviceId.IsWirelessDevice())
                {
                    paletteItemContent.Headstage = deviceId.SerialNumber;
                }

                if (deviceId.IsScuDevice())
                {
                    paletteItemContent.SerialNumber = deviceId.SerialNumber;
                    // Only a multi-instance SCU with at least one headstage gets a headstage
                    // serial. That serial also feeds NameWithDeviceID below, which separates the
                    // instances of one SCU.
                    if (deviceId.IsScuMultiInstance() && deviceId.Me2100Settings.HeadstageSettings.Count > 0)
                    {
                        paletteItemContent.HeadstageSerialNumber = deviceId.GetScuMultiInstanceHeadstageSerialNumberForVirtualDevice();

                        string sn = deviceId.GetScuMultiInstanceHeadstageSerialNumberForVirtualDevice();
                        string headstageConnectorIndex = string.Empty;

                        if (deviceId.Me2100Settings.HeadstageSettings != null && deviceId.Me2100Settings.HeadstageSettings.Count > 0 && deviceId.Me2100Settings.HeadstageSettings.ContainsKey(sn))
                        {
                            // The stored connector index is zero-based and shown one-based. For
                            // example, index 0 with serial sn displays "1: sn". An unknown serial
                            // shows without a prefix.
                            headstageConnectorIndex = (deviceId.Me2100Settings.HeadstageSettings[sn].HeadstageConnectorIndex + 1).ToString();
                        }

                        if (headstageConnectorIndex != string.Empty)
                        {
                            paletteItemContent.SerialNumberOfHeadstage = headstageConnectorIndex + ": " + sn;
                        }
                        else
                        {
                            paletteItemContent.SerialNumberOfHeadstage = sn;
                        }

                    }
                }

                if (isTestMode)
                {
                    if (deviceId.IsMea21Device() || deviceId.IsW2100Device() || deviceId.IsDeviceWithUserDefinedGain() || deviceId.IsMea21LiteDevice() || deviceId.IsScuDevice() ||
                            deviceId.IsMea21_256Device())
                    {
                        paletteItemContent.SerialNumber = deviceId.SerialNumber;
                    }
                }

                // "MEA" is removed from the front of the adapter label. For example, "MEA60"
                // becomes "60", while labels without that prefix stay unchanged.
                if (deviceId.PropDeviceConfig.AdapterType != DeviceID.EnAdapterType.None &&
                        deviceId.PropDeviceConfig.AdapterType != DeviceID.EnAdapterType.NoneEntryExists)
                {
                    var headstageType = deviceId.PropDeviceConfig.GetAdapterTypeString();
                    if (headstageType.StartsWith("MEA"))
                    {
                        headstageType = headstageType.Remove(0, 3);
                    }

                    paletteItemContent.HeadstageType = headstageType;
                }

                // W2100 derives the index from its headstage name; every other device uses its own
                // index name.
                if (deviceId.IsW2100Device())
                {
                    paletteItemContent.MeaIndex = deviceId.GetW2100HNameOfMeaIndex(deviceId.GetHeadstageName());
                    paletteItemContent.SerialNumber = deviceId.SerialNumber;
                }
                else
                {
                    paletteItemContent.MeaIndex = deviceId.GetNameOfMeaIndex();
                }

                // A non-null Tag is the marker that GetIfTagIsSet and the removal, disable and
                // lookup methods rely on to treat an item as a device item.
                newSymbolPaletteItem.Tag = deviceId;

                // This name is the key for FindPaletteItem and the NameWithDeviceID comparisons
                // throughout the class.
                paletteItemContent.NameWithDeviceID = InstrumentControl.GetInstrumentNameWithDeviceID(deviceId, branelorExtensionMetadata.UniqueName, paletteItemContent.HeadstageSerialNumber);
                paletteItemContent.ImageUri = GetDacqInstrumentImageUri(deviceId, paletteItemContent.DeviceCategory);

                // For an SCU whose serial has no '-' at index 5, including one with no dash at
                // all, the error text is replaced. HasError and the enabled state are left as they
                // were.
                if (deviceId.IsScuDevice() && deviceId.SerialNumber.IndexOf('-') != 5)
                {
                    paletteItemContent.ErrorText = "Serial number is not correct";
                }
            }
            else
            {
                paletteItemContent.InstrumentDisplayName = branelorExtensionMetadata.DisplayName;
                paletteItemContent.NameWithDeviceID = branelorExtensionMetadata.UniqueName;
                paletteItemContent.ImageUri = GetInstrumentImageUri(branelorExtensionMetadata);
            }

            // A pending firmware update is added to any existing text on a new line and always
            // sets HasError, even on an otherwise enabled item.
            if (firmwareUpdateAvailable)
            {
                if (string.IsNullOrEmpty(paletteItemContent.ErrorText))
                {
                    paletteItemContent.ErrorText = "Firmware Update available";
                }
                else
                {
                    paletteItemContent.ErrorText += "\nFirmware Update available";
                }

                paletteItemContent.HasError = true;
            }

            // The same object serves as both binding source and Content. The other methods read it
            // back by casting Content to PaletteItemContent.
            newSymbolPaletteItem.DataContext = paletteItemContent;
            newSymbolPaletteItem.Content = paletteItemContent;

            return newSymbolPaletteItem;
        }

        /// <summary>
        /// Turns the adapter type into a display label. Most values use the config's own string.
        /// ADPT2A, ADPT2B and ADPT2C shorten to "ADPTA", "ADPTB" and "ADPTC". NoneEntryExists
        /// becomes "N/A", and Unknown or any unlisted value becomes "Unknown".
        /// </summary>
        private static string GetSicAdapterType(DeviceID deviceId)
        {
            string adapterType;
            switch (deviceId.PropDeviceConfig.AdapterType)
            {
                case DeviceID.EnAdapterType.None:
                case DeviceID.EnAdapterType.ADPT:
                case DeviceID.EnAdapterType.ADPT2:
                case DeviceID.EnAdapterType.ADPTA:
                case DeviceID.EnAdapterType.ADPTB:
                case DeviceID.EnAdapterType.ADPTC:
                    adapterType = deviceId.PropDeviceConfig.GetAdapterTypeString();
                    break;
                case DeviceID.EnAdapterType.ADPT10:
                    adapterType = deviceId.PropDeviceConfig.GetAdapterTypeString();
                    break;
                case DeviceID.EnAdapterType.ADPT11:
                    adapterType = deviceId.PropDeviceConfig.GetAdapterTypeString();
                    break;
                case DeviceID.EnAdapterType.ADPT12:
                    adapterType = deviceId.PropDeviceConfig.GetAdapterTypeString();
                    break;
                case DeviceID.EnAdapterType.ADPT2A:
                    adapterType = "ADPTA";
                    break;
                case DeviceID.EnAdapterType.ADPT2B:
                    adapterType = "ADPTB";
                    break;
                case DeviceID.EnAdapterType.ADPT2C:
                    adapterType = "ADPTC";
                    break;
                case DeviceID.EnAdapterType.TEST:
                    adapterType = "TEST";
                    break;
                case DeviceID.EnAdapterType.BioMEA:
                case DeviceID.EnAdapterType.MEA:
                case DeviceID.EnAdapterType.MEA16:
                case DeviceID.EnAdapterType.MEA60:
                case DeviceID.EnAdapterType.MEA120:
                case DeviceID.EnAdapterType.MEA256:
                case DeviceID.EnAdapterType.MEA1024:
                    adapterType = deviceId.PropDeviceConfig.GetAdapterTypeString();
                    break;
                case DeviceID.EnAdapterType.Unknown:
                    adapterType = "Unknown";
                    break;
                case DeviceID.EnAdapterType.NoneEntryExists:
                    adapterType = "N/A";
                    break;
                default:
                    adapterType = "Unknown";
                    break;
            }

            return adapterType;
        }

        /// <summary>
        /// Picks one settings dialog by device family, checking wireless first and then W2100, so a
        /// device matching both gets the wireless dialog. A device matching none of the families
        /// does nothing.
        /// </summary>
        public void HandlePaletteSettingsCommand(DeviceID deviceID)
        {
            if (deviceID.IsWirelessDevice())
            {
                ChangeWirelessDeviceSettings(deviceID);

                return;
            }

            if (deviceID.IsW2100Device())
            {
                HandlePaletteSettingsCommandForW2100(deviceID);

                return;
            }

            if (deviceID.IsUsbMe64Device() || deviceID.IsUsbMe128Device() || deviceID.IsUsbMe256Device())
            {
                ChangeMeDeviceLayout(deviceID);
            }
        }

        /// <summary>
        /// Opens a temporary device connection, shows the dialog, applies the change only when the
        /// user confirms, and then disposes the device. The name defaults to "W4" when the opened
        /// DataSource has no wireless DeviceID.
        /// </summary>
        private static void ChangeWirelessDeviceSettings(DeviceID deviceID)
        {
            DlgChangeWirelessDevice.DlgChangeWirelessDevice dlgChangeWirelessDevice = new DlgChangeWirelessDevice.DlgChangeWirelessDevice();

            DataSource dataSource = new DataSource(deviceID);
            // The bus is set before CreateDevice because the device is created from these
            // properties.
            dataSource.Property.DeviceDataSourceBus = EnDataSourceBus.Unknown;

            dataSource.CreateDevice();

            DlgChangeWirelessDeviceViewModel dlgChangeWirelessDeviceViewModel = new DlgChangeWirelessDeviceViewModel(dataSource);

            DeviceID dID = dataSource.DeviceID;
            if (dID != null && dataSource.DeviceID.IsWirelessDevice())
            {
                dlgChangeWirelessDeviceViewModel.WirelessDeviceName = dataSource.DeviceID.DeviceName;
            }
            else
            {
                dlgChangeWirelessDeviceViewModel.WirelessDeviceName = "W4";
            }

            dlgChangeWirelessDevice.DataContext = dlgChangeWirelessDeviceViewModel;

            bool? dialogResult = dlgChangeWirelessDevice.ShowDialog();
            if (dialogResult == true)
            {
                dlgChangeWirelessDeviceViewModel.SetWirelessDevice();
            }

            dataSource.DisposeDevice();
        }

        /// <summary>
        /// Reads the W2100 headstage mode from the hardware. On failure it shows the error and
        /// disposes the device before returning. On confirmation it writes the new mode and copies
        /// it to the other palette devices of the same product with a different serial.
        /// </summary>
        private void HandlePaletteSettingsCommandForW2100(DeviceID deviceID)
        {
            DataSource dataSource = new DataSource(deviceID);
            dataSource.Property.DeviceDataSourceBus = EnDataSourceBus.Unknown;

            dataSource.CreateDevice();

            DeviceResult deviceResult = dataSource.GetW2100HeadstageMode(out bool isMultiHeadstageMode);

            if (!deviceResult.IsOK())
            {
                StandardMessageBoxes.DisplayStandardErrorMessage(deviceResult.Message);
                dataSource.DisposeDevice();
                return;
            }

            bool isMultiWellMode = appSettings.IsW2100MultiWellMode;
            DlgChangeW2100HeadstageModeViewModel dlgChangeW2100HeadstageModeViewModel = new DlgChangeW2100HeadstageModeViewModel(isMultiHeadstageMode, isMultiWellMode);

            DlgChangeW2100HeadstageMode.DlgChangeW2100HeadstageMode dlgChangeW2100HeadstageMode = new DlgChangeW2100HeadstageMode.DlgChangeW2100HeadstageMode()
            {
                DataContext = dlgChangeW2100HeadstageModeViewModel
            };
            bool? dialogResult = dlgChangeW2100HeadstageMode.ShowDialog();
            if (dialogResult == true)
            {
                dataSource.SetW2100HeadstageMode(dlgChangeW2100HeadstageModeViewModel.IsMultiHeadstageMode);

                // The list holds the very DeviceID objects stored in the palette contents, so
                // setting the flag here updates those items.
                List<DeviceID> availableDacqDevices = GetAvailableDacqDevices();
                foreach (DeviceID dacqDevice in availableDacqDevices)
                {
                    if (dacqDevice.IsSameProduct(deviceID) && dacqDevice.SerialNumber != deviceID.SerialNumber)
                    {
                        dacqDevice.W2100MultiHeadstageMode = dlgChangeW2100HeadstageModeViewModel.IsMultiHeadstageMode;
                    }
                }
            }

            dataSource.DisposeDevice();
        }

        /// <summary>
        /// The layout is stored per device in the application settings and only written when the
        /// dialog is confirmed.
        /// </summary>
        private void ChangeMeDeviceLayout(DeviceID deviceID)
        {
            DlgChangeDeviceLayout dlgChangeMeDeviceLayout = new DlgChangeDeviceLayout();

            DlgChangeDeviceLayoutViewModel dlgChangeMeDeviceLayoutViewModel = new DlgChangeDeviceLayoutViewModel();
            dlgChangeMeDeviceLayout.DataContext = dlgChangeMeDeviceLayoutViewModel;
            // Get current stored device layout.
            dlgChangeMeDeviceLayoutViewModel.IsLinearLayout = appSettings.IsUsbMeLinearLayout(deviceID);

            bool? dialogResult = dlgChangeMeDeviceLayout.ShowDialog();
            if (dialogResult == true)
            {
                // Store new device layout in settings
                appSettings.SetUsbMeLinearLayout(deviceID, dlgChangeMeDeviceLayoutViewModel.IsLinearLayout);
            }
        }

        /// <summary>
        /// The three stimulation categories use a fixed icon per category, and data acquisition
        /// uses the device's own image name. GetResourceStream is called only to test whether the
        /// resource exists. A missing file (IOException) falls back to the generic icon in the same
        /// folder, and any other failure falls back to the not-found icon. The fallback URIs are
        /// not probed.
        /// </summary>
        public Uri GetDacqInstrumentImageUri(DeviceID deviceID, ExtensionEnumerations.DeviceCategory deviceCategory)
        {
            string imageName = deviceID.GetImageFileNameWithoutExtension();

            string parentFolder;
            if (deviceCategory == ExtensionEnumerations.DeviceCategory.Stimulation)
            {
                parentFolder = "pack://application:,,,/AlnoTra;component/PellaRa/Resources/Images/";
                imageName = "PellaRaIcon";
            }
            else if (deviceCategory == ExtensionEnumerations.DeviceCategory.ScuStimulation)
            {
                parentFolder = "pack://application:,,,/AlnoTra;component/FenriDex/Resources/Images/";
                imageName = "FenriDexIcon";
            }
            else if (deviceCategory == ExtensionEnumerations.DeviceCategory.W2100Stimulation)
            {
                parentFolder = "pack://application:,,,/AlnoTra;component/DraneDor/Resources/Images/";
                imageName = "DraneDorIcon";
            }
            else
            { // Data acquisition
                parentFolder = "pack://application:,,,/AlnoTra;component/SysaLio/Resources/Images/";
            }

            Uri uri;
            try
            {
                uri = new Uri(parentFolder + imageName + ".png");
                Application.GetResourceStream(uri);
            }
            catch (IOException)
            {
                uri = new Uri(parentFolder + "BranelorDacqGenericIcon.png");
            }
            catch (TargetInvocationException)
            {
                uri = new Uri(parentFolder + "DefaultDataAcquisitionIconNotFound.png");
            }
            catch (Exception)
            {
                uri = new Uri(parentFolder + "DefaultDataAcquisitionIconNotFound.png");
            }

            return uri;
        }

        /// <summary>
        /// Matches an item to a shared-memory entry by vendor, product, serial and virtual-device
        /// config. The item's enabled state then follows the entry, and "used by other instance" is
        /// its inverse. For a multi-instance SCU, the headstage keyed by the item's headstage
        /// serial is also marked connected or not.
        /// </summary>
        private void DisablePaletteItem(SymbolPaletteItem item, SharedMemoryInfo sharedMemoryInfo)
        {
            DeviceID deviceIdInTag = (DeviceID)item.Tag;
            if (deviceIdInTag != null)
            {
                if (deviceIdInTag.VendorID == sharedMemoryInfo.DeviceInfoPartial.VendorID)
                {
                    if (deviceIdInTag.ProductID == sharedMemoryInfo.DeviceInfoPartial.ProductID)
                    {
                        if (deviceIdInTag.SerialNumber == sharedMemoryInfo.DeviceInfoPartial.SerialNumber &&
                                deviceIdInTag.GetDeviceConfigVirtualDevice() ==
                                sharedMemoryInfo.DeviceInfoPartial.GetDeviceConfigVirtualDevice())
                        {
                            var itemContent = (PaletteItemContent)item.Content;
                            itemContent.IsDataSourceUsedByOtherInstance = !sharedMemoryInfo.Enabled;
                            item.IsEnabled = sharedMemoryInfo.Enabled;

                            if (deviceIdInTag.IsScuMultiInstance())
                            {
                                deviceIdInTag.Me2100Settings.HeadstageSettings[itemContent.HeadstageSerialNumber].Connected = sharedMemoryInfo.Enabled;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For W2100 only, hides the headstage-mode settings icon while another instance holds the
        /// device disabled. Serials are compared without their mode suffix.
        /// </summary>
        private void DisableW2100HeadstageUsbDeviceWithHeadstagePaletteItem(SymbolPaletteItem item, SharedMemoryInfo sharedMemoryInfo)
        {
            var deviceIdInTag = (DeviceID)item.Tag;
            if (deviceIdInTag != null)
            {
                if (deviceIdInTag.IsW2100Device())
                {
                    if (deviceIdInTag.VendorID == sharedMemoryInfo.DeviceInfoPartial.VendorID)
                    {
                        if (deviceIdInTag.ProductID == sharedMemoryInfo.DeviceInfoPartial.ProductID)
                        {
                            if (IsW2100HeadstageSerialNumbersEqual(deviceIdInTag.SerialNumber, sharedMemoryInfo.DeviceInfoPartial.SerialNumber))
                            {
                                var itemContent = (PaletteItemContent)item.Content;
                                itemContent.HideW2100HeadstageModeSettingsIcon = !sharedMemoryInfo.Enabled;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drops the last two characters before comparing. For example, "12345M1" and "12345M2"
        /// both become "12345" and compare equal. A device serial shorter than two characters makes
        /// Substring throw.
        /// </summary>
        private static bool IsW2100HeadstageSerialNumbersEqual(string fromDeviceId, string fromIpc)
        {
            var deviceIdSerialWithoutMode = fromDeviceId.Substring(0, fromDeviceId.Length - 2);
            var ipcSerialWithoutMode = fromIpc.Substring(0, fromDeviceId.Length - 2);

            return deviceIdSerialWithoutMode == ipcSerialWithoutMode;
        }

        /// <summary>
        /// The order of case labels has no effect in C#, so the leading default only handles names
        /// not listed. Analysis plugins and core plugins resolve to icons in two different resource
        /// assemblies, and anything else uses the base class default.
        /// </summary>
        public override Uri GetInstrumentImageUri(IBranelorExtensionMetadata metaData)
        {
            string instrumentName = metaData.UniqueName;

            switch (instrumentName)
            {
                default:
                    break;

                case "DigitalEventDetector":
                case "Sweeps":
                case "PSTH":
                case "SpikeSorter":
                case "SweepAnalyzer":
                case "BurstAnalyzer":
                case "SpikeAnalyzer":
                case "LongtermDisplay":
                case "CrossChannelInstrument":
                case "SpikeDetector":
                case "TriggerGenerator":
                case "FilterInstrument":
                    return GetImageUriForPluginInstrumentInformationObject(metaData);

                case "BetaScreenRecorder":
                case "Recorder":
                case "Replayer":
                case "Stimulator":
                    return GetImageUriForCorePluginInstrumentInformationObject(metaData);
            }

            return base.GetDefaultInstrumentImageUri(metaData);
        }

        /// <summary>
        /// The icon path is built from UniqueName inserted twice, so a plugin's folder and file
        /// must follow that naming.
        /// </summary>
        private Uri GetImageUriForPluginInstrumentInformationObject(IBranelorExtensionMetadata metaData)
        {
            string instrumentName = metaData.UniqueName;

            return new Uri($"pack://application:,,,/LorreNia;component/Branelor{instrumentName}/Resources/Images/Branelor{instrumentName}Icon.png");
        }

        private Uri GetImageUriForCorePluginInstrumentInformationObject(IBranelorExtensionMetadata metaData)
        {
            string instrumentName = metaData.UniqueName;

            return new Uri($"pack://application:,,,/AlnoTra;component/Branelor{instrumentName}/Resources/Images/Branelor{instrumentName}Icon.png");
        }

        /// <summary>
        /// Device items carry their DeviceID in Tag, so a null Tag identifies a non-device item.
        /// </summary>
        private bool GetIfTagIsSet(SymbolPaletteItem item)
        {
            return item.Tag != null;
        }

        /// <summary>
        /// Returns the DeviceID references held by the data acquisition items, skipping items
        /// without one. Every item's Content must be a PaletteItemContent, or the cast throws.
        /// </summary>
        public List<DeviceID> GetAvailableDacqDevices()
        {
            List<DeviceID> availableDaqDevices = new List<DeviceID>();

            foreach (object itemObject in dataAcqGroup.Items)
            {
                PaletteItemContent paletteItemContent = (PaletteItemContent)((SymbolPaletteItem)itemObject).Content;

                if (paletteItemContent.DeviceID == null)
                {
                    continue;
                }

                availableDaqDevices.Add(paletteItemContent.DeviceID);
            }

            return availableDaqDevices;
        }

        /// <summary>
        /// Parses the device from a stored name after removing the "DataAcquisition" prefix. The
        /// first palette device with the same vendor, product and adapter type counts as the same
        /// product. For example, a scene saved with serial A and a palette holding serial B of that
        /// product returns true with serialChanged set to true.
        /// </summary>
        public bool IsDeviceProductAvailable(string nameWithDeviceID, out DeviceID sameProduct, out bool serialChanged, out bool isSameIfb)
        {
            serialChanged = false;

            List<DeviceID> availableDacqDevices = GetAvailableDacqDevices();

            DeviceID devID = DeviceID.FromNameConformingString(InstrumentControl.GetRawNameWithDeviceID(nameWithDeviceID, "DataAcquisition"));

            foreach (DeviceID availableDevice in availableDacqDevices)
            {
                if (availableDevice.VendorID != devID.VendorID ||
                    availableDevice.ProductID != devID.ProductID ||
                    availableDevice.PropDeviceConfig.AdapterType != devID.PropDeviceConfig.AdapterType)
                {
                    continue;
                }

                sameProduct = availableDevice;
                isSameIfb = availableDevice.IsSameIFB(devID);
                if (availableDevice.SerialNumber != devID.SerialNumber)
                {
                    serialChanged = true;
                }

                return true;
            }

            sameProduct = null;
            isSameIfb = false;
            return false;
        }

        /// <summary>
        /// Unlike IsDeviceProductAvailable, this requires full DeviceID equality, so a changed
        /// serial does not count as available.
        /// </summary>
        public bool IsDeviceAvailable(string nameWithDeviceID, out DeviceID sameProduct)
        {
            List<DeviceID> availableDacqDevices = GetAvailableDacqDevices();

            DeviceID devID = DeviceID.FromNameConformingString(InstrumentControl.GetRawNameWithDeviceID(nameWithDeviceID, "DataAcquisition"));

            foreach (DeviceID availableDevice in availableDacqDevices)
            {
                if (!availableDevice.Equals(devID))
                {
                    continue;
                }

                sameProduct = availableDevice;
                return true;
            }

            sameProduct = null;
            return false;
        }

        /// <summary>
        /// The name is rebuilt with the "DataAcquisition" prefix. Only whether the item exists
        /// matters; its current enabled flag is ignored.
        /// </summary>
        public void EnableDacqPaletteItem(DeviceID devID)
        {
            string nameWithoutDeviceId = devID.ToNameConformingString();

            // The item is enabled only when an item with that name already exists.
            if (IsDacqDeviceAvailableWithEnableCheck("DataAcquisition" + nameWithoutDeviceId).exists)
            {
                SymbolPaletteItem dacq = FindPaletteItem("DataAcquisition" + nameWithoutDeviceId);
                if (dacq != null)
                {
                    dacq.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Exact, case-sensitive string match against each data acquisition item's lookup name.
        /// </summary>
        public bool IsDacqDeviceAvailable(string nameWithDeviceID)
        {
            foreach (object itemObject in dataAcqGroup.Items)
            {
                var item = (SymbolPaletteItem)itemObject;
                var existentItemContent = (PaletteItemContent)item.Content;
                if (existentItemContent.NameWithDeviceID == nameWithDeviceID)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Also returns the first match's enabled state, and (false, false) when there is no match.
        /// </summary>
        public (bool exists, bool enabled) IsDacqDeviceAvailableWithEnableCheck(string nameWithDeviceID)
        {
            foreach (SymbolPaletteItem item in dataAcqGroup.Items)
            {
                if (((PaletteItemContent)item.Content).NameWithDeviceID == nameWithDeviceID)
                {
                    return (true, item.IsEnabled);
                }
            }

            return (false, false);
        }

        /// <summary>
        /// When a recording node leaves the scene, the matching item's connection and enabled state
        /// are set to isDacqConnected, and for Mea2100, W2100 and SCU devices their stimulator
        /// items are removed. The "used as node" flag is reset on every data acquisition item, not
        /// only the matching one.
        /// </summary>
        public void HandleDataAcquisitionNodeRemoval(DeviceID deviceID, bool isDacqConnected)
        {
            foreach (SymbolPaletteItem item in dataAcqGroup.Items)
            {
                var itemContent = (PaletteItemContent)item.Content;
                if (!GetIfTagIsSet(item))
                {
                    continue;
                }

                // The static Equals is null-safe, and the removal below only changes the
                // stimulation group, so the group being enumerated here is not modified.
                if (Equals((DeviceID)item.Tag, deviceID))
                {
                    itemContent.IsDacqConnected = isDacqConnected;
                    item.IsEnabled = isDacqConnected;
                    if (deviceID.IsMea21Device() || deviceID.IsMea21LiteDevice() || deviceID.IsW2100Device() || deviceID.IsScuDevice() || deviceID.IsMea21_256Device())
                    {
                        RemoveStimulatorHelper(deviceID);
                    }
                }

                itemContent.IsDataSourceUsedAsNode = false;
            }
        }

        /// <summary>
        /// Re-enables the stimulator item disabled when its node was dropped, so it can be placed
        /// again.
        /// </summary>
        public void HandleStgNodeRemoval(DeviceID deviceID)
        {
            foreach (SymbolPaletteItem item in stgDevicesGroup.Items)
            {
                if (!GetIfTagIsSet(item))
                {
                    continue;
                }

                if (Equals((DeviceID)item.Tag, deviceID))
                {
                    item.IsEnabled = true;
                }
            }
        }

        private void RemoveStimulatorHelper(DeviceID deviceID)
        {
            RemoveStimulatorFromPalette(deviceID);
        }

        /// <summary>
        /// Dropping a stimulator disables its palette item, which allows only one instance of it in
        /// the scene. Data source items are not disabled here. Returns null for an unknown or
        /// untagged name.
        /// </summary>
        public DeviceID HandleNodeDrop(string instrumentNameWithDeviceID)
        {
            bool isStgDevice = IsStgDevice(instrumentNameWithDeviceID);

            DeviceID deviceId;
            if (isStgDevice)
            {
                deviceId = GetStgDeviceID(instrumentNameWithDeviceID);
                DisableOnlyStimulator(instrumentNameWithDeviceID);
            }
            else
            {
                deviceId = GetDeviceID(instrumentNameWithDeviceID);
            }

            return deviceId;
        }

        public void EnableDataAcquisitionPalette(bool enable)
        {
            dataAcqGroup.IsEnabled = enable;
        }

        /// <summary>
        /// Finds the item for a recording node that was added. It tries the normal lookup, or one
        /// that ignores the selected-serial part, and then, if nothing is found, one that ignores
        /// the IFB serial. It then marks the item as used and can add its stimulators. The round
        /// trip through the name-conforming string gives a normalised DeviceID for these lookups.
        /// </summary>
        public void HandleDataAcquisitionNodeAddition(string instrumentNameWithDeviceID, string selectedMultiInstanceSerialNumber, bool addStimulator, bool withoutSelectedSerialNumberCheck, DeviceID devID)
        {
            SymbolPaletteItem existentDataAcquisition;
            if (withoutSelectedSerialNumberCheck)
            {
                // Get Sic HBOX has headstages or # with multi serial number, because after this we have no # anymore.
                DeviceID devIDTemp = DeviceID.FromNameConformingString(devID.ToNameConformingString());

                existentDataAcquisition = FindPaletteItemWithoutSelectedSerialNumberCheck(instrumentNameWithDeviceID, devIDTemp);
            }
            else
            {
                existentDataAcquisition = FindPaletteItem(instrumentNameWithDeviceID);
            }

            if (existentDataAcquisition == null)
            {
                DeviceID devIDTemp = DeviceID.FromNameConformingString(devID.ToNameConformingString());
                existentDataAcquisition = FindPaletteItemWithoutIFBSerialNumberCheck(instrumentNameWithDeviceID, devIDTemp);
            }

            ((PaletteItemContent)existentDataAcquisition.Content).IsDataSourceUsedAsNode = true;

            if (addStimulator)
            {
                AddStimulatorsForSingleHeadstage(instrumentNameWithDeviceID, selectedMultiInstanceSerialNumber, null);
            }
        }

        /// <summary>
        /// Finds the Mea2100 stimulator in the palette. Used for checking if the Mea2100 is already in the palette.
        /// </summary>
        /// <param name="nameWithDeviceID">The ID of the recording device. nameWithDeviceID - must contain the prefix, but the prefix is often removed.</param>
        /// <param name="prefix">The prefix. For example, usually it is "Stimulator".</param>
        /// <returns>The palette item of the stimulator or null if not found.</returns>
        public SymbolPaletteItem FindMea21StimulatorInPalette(string nameWithDeviceID, string prefix)
        {
            SymbolPaletteItem sameStgItem = null;
            foreach (SymbolPaletteItem item in stgDevicesGroup.Items)
            {
                var itemContent = (PaletteItemContent)item.Content;
                var itemPrefix = InstrumentControl.GetPrefixFromNameWithDeviceID(itemContent.NameWithDeviceID);
                // Only items whose name prefix equals the requested prefix are compared. The
                // device part is compared without the virtual device, and the first match ends the
                // search.
                if (itemPrefix == prefix)
                {
                    var itemRawName = InstrumentControl.GetRawNameWithDeviceID(itemContent.NameWithDeviceID, itemPrefix);
                    var requestedRawName = InstrumentControl.GetRawNameWithDeviceID(nameWithDeviceID, prefix);
                    if (DeviceID.NameConformingStringEqualsWithoutVirtualDevice(itemRawName, requestedRawName))
                    {
                        sameStgItem = item;
                        break;
                    }
                }
            }

            return sameStgItem;
        }

        /// <summary>
        /// Finds the Stimulator in the palette that exists already in the Trace Recorder.
        /// </summary>
        /// <param name="stimulatorNameWithDeviceID">The ID of the stimulator that shall be plotted in the Trace Recorder.</param>
        /// <returns>The PaletteItem of the stimulator.</returns>
        private SymbolPaletteItem FindW2100StgInPalette(string stimulatorNameWithDeviceID)
        {
            SymbolPaletteItem sameStgItem = null;
            foreach (SymbolPaletteItem item in stgDevicesGroup.Items)
            {
                var itemContent = (PaletteItemContent)item.Content;
                string itemRawName = InstrumentControl.GetRawNameWithDeviceID(itemContent.NameWithDeviceID, "W2100Stimulator");
                string requestedRawName = InstrumentControl.GetRawNameWithDeviceID(stimulatorNameWithDeviceID, "W2100Stimulator");
                if (DeviceID.NameConformingStringEqualsWithoutVirtualDevice(itemRawName, requestedRawName))
                {
                    sameStgItem = item;
                }
            }

            return sameStgItem;
        }

        /// <summary>
        /// Creates the stimulator items for one recording node. Mea2100-family devices are handled
        /// first, and for them W2100 is never checked. Stimulator names are formed by replacing
        /// "DataAcquisition" in the node name with the stimulator's unique name, and a stimulator
        /// already in the palette is skipped. Stimulators already in the scene are added disabled.
        /// </summary>
        private void AddStimulatorsForSingleHeadstage(string trGuiNodeNameWithDeviceID, string selectedMultiInstanceSerialNumber, List<InstrumentNodeContent> stimulatorsFoundInTrScene)
        {
            DeviceID devID = null;
            if (IsMea2100DacqDeviceInPalette(trGuiNodeNameWithDeviceID, ref devID, selectedMultiInstanceSerialNumber))
            {
                Tuple<List<Tuple<string, IBranelorExtensionMetadata>>, List<IBranelorExtensionMetadata>> descriptionsWhere;
                // With first-instance mode on, a multi-instance SCU whose selected headstage has a
                // virtual index above 0 is offered only the plain Stimulation category. Every
                // other case also gets the SCU stimulation category.
                if (devID.IsScuMultiInstance() && appSettings.IsScuStimulatorFirstInstanceMode && selectedMultiInstanceSerialNumber != null &&
                    devID.GetVirtualVirtualDevice(selectedMultiInstanceSerialNumber) > 0)
                {
                    descriptionsWhere = InstrumentFactory.GetAllInstrumentDescriptionsWhere(x => x.DeviceCategory == ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.Stimulation), true);
                }
                else
                {
                    descriptionsWhere = InstrumentFactory.GetAllInstrumentDescriptionsWhere(x => x.DeviceCategory == ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.Stimulation) ||
                        x.DeviceCategory == ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.ScuStimulation), true);
                }

                if (devID.IsScuDevice())
                {
                    bool isMe2100_256Headstage = false;
                    // Decides whether the headstage is ME2100-256 from the valid headstages. The
                    // loop does not stop early, so the last valid headstage decides.
                    foreach (KeyValuePair<string, Me2100HeadstageSetting> headstageSetting in devID.Me2100Settings.HeadstageSettings)
                    {
                        if (Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(headstageSetting.Value.SerialNumber))
                        {
                            isMe2100_256Headstage = headstageSetting.Value.ScuHeadstageId == DeviceID.EnScuHeadstageId.ME2100_256_HS;
                        }
                    }

                    foreach (IBranelorExtensionMetadata branelorExtensionMetadata in descriptionsWhere.Item2)
                    {
                        string stgTrGuiNodeNameWithDeviceId = trGuiNodeNameWithDeviceID.Replace("DataAcquisition", branelorExtensionMetadata.UniqueName);
                        // The plain "Stimulator" is left out for ME2100-256 headstages, so only
                        // the other matching stimulators are offered.
                        if (isMe2100_256Headstage && branelorExtensionMetadata.UniqueName == "Stimulator")
                        {
                            continue;
                        }

                        if (FindMea21StimulatorInPalette(stgTrGuiNodeNameWithDeviceId, branelorExtensionMetadata.UniqueName) == null)
                        {
                            var stimulatorConnected = stimulatorsFoundInTrScene != null && stimulatorsFoundInTrScene.Exists(e => e.UniqueName == branelorExtensionMetadata.UniqueName);
                            AddStimulatorToPaletteHelper(branelorExtensionMetadata, devID, stimulatorConnected);
                        }
                    }

                    return;
                }

                // Non-SCU Mea2100 devices get only the metadata named "Stimulator".
                foreach (IBranelorExtensionMetadata branelorExtensionMetadata in descriptionsWhere.Item2)
                {
                    string stgTrGuiNodeNameWithDeviceId = trGuiNodeNameWithDeviceID.Replace("DataAcquisition", branelorExtensionMetadata.UniqueName);
                    if (branelorExtensionMetadata.UniqueName == "Stimulator" && FindMea21StimulatorInPalette(stgTrGuiNodeNameWithDeviceId, branelorExtensionMetadata.UniqueName) == null)
                    {
                        var stimulatorConnected = stimulatorsFoundInTrScene != null && stimulatorsFoundInTrScene.Exists(e => e.UniqueName == branelorExtensionMetadata.UniqueName);
                        AddStimulatorToPaletteHelper(branelorExtensionMetadata, devID, stimulatorConnected);
                    }
                }

                return;
            }

            if (!IsW2100DacqDeviceInPalette(trGuiNodeNameWithDeviceID, ref devID))
            {
                return;
            }

            Tuple<List<Tuple<string, IBranelorExtensionMetadata>>, List<IBranelorExtensionMetadata>> w2100DescriptionsWhere =
                InstrumentFactory.GetAllInstrumentDescriptionsWhere(x => x.DeviceCategory == ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.W2100Stimulation), true);

            string w2100StgNameWithDeviceId = trGuiNodeNameWithDeviceID.Replace("DataAcquisition", "W2100Stimulator");
            // W2100 needs exactly one W2100 stimulator description. Zero or several add nothing,
            // and so does an existing W2100 stimulator item.
            if (w2100DescriptionsWhere.Item2.Count != 1 || FindW2100StgInPalette(w2100StgNameWithDeviceId) != null)
            {
                return;
            }

            List<IBranelorExtensionMetadata> w2100StgMetaData = w2100DescriptionsWhere.Item2;
            bool w2100StimulatorFound = stimulatorsFoundInTrScene != null && stimulatorsFoundInTrScene.Exists(e => e.UniqueName == w2100DescriptionsWhere.Item2.First().UniqueName);

            AddStimulatorToPaletteHelper(w2100StgMetaData[0], devID, w2100StimulatorFound);
        }

        /// <summary>
        /// Walks every group looking for an item whose unique name is "DataAcquisition". The break
        /// leaves only the current group, so a match in a later group replaces an earlier one, and
        /// null is returned when there is none.
        /// </summary>
        public SymbolPaletteItem GetFirstAvailableDacqDevicePaletteItem()
        {
            SymbolPaletteItem availableDacq = null;

            foreach (object symbolGroup in diagramControl.SymbolPalette.Items) // loop over Symbol Groups
            {
                foreach (SymbolPaletteItem symbolPaletteItem in ((SymbolPaletteGroup)symbolGroup).Items) // loop over Symbol Group items
                {
                    if (((PaletteItemContentBase)symbolPaletteItem.Content).UniqueName == "DataAcquisition")
                    {
                        availableDacq = symbolPaletteItem;
                        break;
                    }
                }
            }

            return availableDacq;
        }

        /// <summary>
        /// Forwards a double-click from an item to EvtPaletteDoubleClick subscribers.
        /// </summary>
        public void HandlePaletteItemDoubleClick(PaletteItemContent paletteItemContent)
        {
            OnEvtPaletteDoubleClick(paletteItemContent);
        }

        /// <summary>
        /// Virtual so that derived handlers can change or extend how the event is raised.
        /// </summary>
        protected virtual void OnEvtPaletteDoubleClick(PaletteItemContent obj)
        {
            EvtPaletteDoubleClick?.Invoke(obj);
        }
    }
}
