using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Branelor.DeviceTools;

namespace Branelor.MeaConfigurations
{
    /// <summary>
    /// The MEA layouts a data source offers: a linear layout for each channel count the device
    /// provides, the layout files of the configuration folder and the custom layouts that suit
    /// the device.
    /// </summary>
    public class DataSourceMeaConfiguration
    {
        /// <summary>
        /// Which layouts are offered; a layout is registered with the usage it is meant for.
        /// </summary>
        public enum EnLayoutUsage
        {
            Unknown,
            Release,
            TestMode,
            Experimental,
            Custom,
            CustomNMI,
            Custom1,
            Custom2,
            Custom3,
            Daq,
            Recording,
            DisplayLayoutOnly,
            DisplayLayoutInRepository,
            AllLayoutsFromFiles
        }

        /// <summary>
        /// Rows of a generated linear layout before it wraps to the next column.
        /// </summary>
        private const int LinearLayoutRows = 16;

        /// <summary>
        /// Channel count used when the device states none.
        /// </summary>
        private const int DefaultNumberOfChannels = 60;

        private readonly Layouts layouts = new Layouts();

        private DeviceID.EnAdapterType adapterType;

        /// <summary>
        /// Registers the generated linear layouts of the device and every readable layout file in
        /// <paramref name="configFilePath"/> (files that are no layout, such as routing files, are
        /// skipped). A missing folder only leaves the generated layouts.
        /// </summary>
        public DeviceResult Load(DeviceID deviceID, string configFilePath)
        {
            this.adapterType = deviceID.PropDeviceConfig.AdapterType;
            foreach (int numberOfChannels in GetChannelCounts(deviceID))
            {
                AddLinearLayout(numberOfChannels);
            }

            foreach (string file in GetXmlFiles(configFilePath))
            {
                MeaLayout layout = TryLoad(file);
                if (layout != null && !layout.IsCustomLayout)
                {
                    this.layouts.Add(layout, this.adapterType, string.Empty, layout.GetNumberOfAllElectrodes(), EnLayoutUsage.Release);
                }
            }

            return DeviceResult.CreateOkResult();
        }

        /// <summary>
        /// Registers the custom layouts in <paramref name="customLayoutPath"/> that are made for
        /// this device and connector.
        /// </summary>
        public void AddCustomLayouts(DeviceID deviceID, string customLayoutPath)
        {
            foreach (string file in GetXmlFiles(customLayoutPath))
            {
                MeaLayoutCustom customInfo;
                try
                {
                    customInfo = new MeaLayout().LoadCustomInfo(file).Item1;
                }
                catch (Exception)
                {
                    continue;
                }

                if (customInfo == null || !customInfo.IsCompatible(deviceID))
                {
                    continue;
                }

                MeaLayout layout = TryLoad(file);
                if (layout != null)
                {
                    this.layouts.Add(layout, customInfo.AdapterType, customInfo.ConnectorName, customInfo.ConnectorNumberOfChannels, EnLayoutUsage.Release);
                }
            }
        }

        public MeaLayout GetDefaultMeaLayout() => this.layouts.GetDefaultMeaLayout();

        public MeaLayout GetDefaultMeaLayout(DeviceID.EnAdapterType adapterType, int numberOfChannels) =>
            this.layouts.GetDefaultMeaLayout(adapterType, numberOfChannels);

        public MeaLayout GetDefaultLayoutLayout() => this.layouts.GetDefaultLayoutLayout();

        /// <summary>
        /// The default layout for a headstage of that many channels; a headstage found after the
        /// layouts were loaded (a W2100's wireless headstage) gets the linear layout of its count.
        /// </summary>
        public MeaLayout GetDefaultLayoutForChannels(int numberOfChannels, bool isW14Plus2) =>
            this.layouts.GetDefaultLayoutForChannels(numberOfChannels, isW14Plus2) ?? (isW14Plus2 ? null : AddLinearLayout(numberOfChannels));

        /// <summary>
        /// The layout of that ID; a linear layout ("Linear" and its channel count) that was made on
        /// demand, as for a W2100's headstage, is made again when a saved setup names it.
        /// </summary>
        public MeaLayout GetPredefinedMeaLayoutFromID(string meaID) =>
            this.layouts.GetPredefinedMeaLayoutFromID(meaID) ?? (meaID?.StartsWith(ArrayTypeNameDefinitions.Linear) == true &&
                int.TryParse(meaID.Substring(ArrayTypeNameDefinitions.Linear.Length), out int numberOfChannels) ? AddLinearLayout(numberOfChannels) : null);

        public List<(string meaID, string meaName, string iconFile, int numArrays)> GetAvailableMeaIDs(EnLayoutUsage layoutUsage) =>
            this.layouts.GetAvailableMeaIDs(layoutUsage);

        public List<(string meaID, string meaName, string iconFile, int numArrays)> GetAvailableLinearMeaIDs(EnLayoutUsage layoutUsage) =>
            this.layouts.GetAvailableLinearMeaIDs(layoutUsage);

        public List<(string meaID, string meaName, string iconFile, int numArrays)> GetAvailableLayoutMeaIDs(EnLayoutUsage layoutUsage) =>
            this.layouts.GetAvailableLayoutMeaIDs(layoutUsage);

        public List<(string meaID, string meaName, string iconFile, int numArrays)> GetAvailableMeaIDsForChannels(int numberOfChannels, EnLayoutUsage layoutUsage) =>
            this.layouts.GetAvailableMeaIDsForChannels(numberOfChannels, layoutUsage);

        /// <summary>
        /// One layout for several headstages: the predefined layout of each headstage (an empty ID
        /// leaves its array empty), placed at the hardware IDs of the multi-linear info.
        /// </summary>
        public MeaLayout CombinePredefined(MultiLinearLayoutInfo multiLinear, bool electrodeTypeFromMultiLinear, List<string> meaIDs, string name, string arrayType)
        {
            List<MeaLayout> predefined = meaIDs.Select(id => string.IsNullOrEmpty(id) ? null : this.GetPredefinedMeaLayoutFromID(id)).ToList();
            return MeaLayout.GetCombinedLayout(predefined, electrodeTypeFromMultiLinear, multiLinear, name, arrayType);
        }

        /// <summary>
        /// The linear layout of wireless headstages; with <paramref name="withMultiWell"/> each
        /// headstage becomes an array of its own.
        /// </summary>
        public static MeaLayout GetDynamicWirelessLayout(bool valid, string name, string usageLabel, MultiLinearLayoutInfo multiLinear, bool withMultiWell)
        {
            return MeaLayout.CreateMultiLinearLayout(valid, multiLinear, name, usageLabel, ArrayTypeNameDefinitions.Linear, LinearLayoutRows, withMultiWell);
        }

        /// <summary>
        /// A layout without connector, or for the adapter in use (a device without adapter takes
        /// any), suits the device.
        /// </summary>
        public static bool IsAdapterConnectorCompatible(DeviceID deviceID, string connector)
        {
            string adapterType = deviceID.PropDeviceConfig.GetAdapterTypeString();
            return string.IsNullOrEmpty(connector) || connector == PropertyDeviceConfig.NAString ||
                   adapterType == PropertyDeviceConfig.NAString || connector == adapterType;
        }

        /// <summary>
        /// A MEA2100-256 takes a layout for the whole device (no connector) or for the headstage
        /// ("A" or "B") its serial number names.
        /// </summary>
        public static bool CheckMea21_256AdapterCompatibility(DeviceID deviceID, string connector)
        {
            return string.IsNullOrEmpty(connector) || connector == deviceID.GetHeadstageName();
        }

        /// <summary>
        /// On an SCU device the channel count of a connector is that of the headstage on it (the
        /// connector named by its number from 1 or its letter from "A"); otherwise, and for an
        /// empty connector, the count is kept.
        /// </summary>
        public static int AdjustScuConnectorNumberOfChannels(DeviceID deviceID, string connector, int numberOfChannels)
        {
            if (!deviceID.IsScuDevice() || deviceID.Me2100Settings == null)
            {
                return numberOfChannels;
            }

            foreach (Me2100HeadstageSetting headstage in deviceID.Me2100Settings.HeadstageSettings.Values)
            {
                string number = (headstage.HeadstageConnectorIndex + 1).ToString();
                string letter = ((char)('A' + headstage.HeadstageConnectorIndex)).ToString();
                if (connector == number || connector == letter)
                {
                    return headstage.NumberOfChannels;
                }
            }

            return numberOfChannels;
        }

        private MeaLayout AddLinearLayout(int numberOfChannels)
        {
            MeaLayout linear = MeaLayout.GetStandardValidLinearLayout(Enumerable.Range(0, numberOfChannels).ToList(),
                ArrayTypeNameDefinitions.Linear, ArrayTypeNameDefinitions.Linear, LinearLayoutRows);
            this.layouts.Add(linear, this.adapterType, string.Empty, numberOfChannels, EnLayoutUsage.Release);
            return linear;
        }

        private static IEnumerable<int> GetChannelCounts(DeviceID deviceID)
        {
            var counts = new List<int>
            {
                deviceID.PropDeviceConfig.ChannelCountHS1 + deviceID.PropDeviceConfig.ChannelCountHS2,
                deviceID.PropDeviceConfig.ChannelCountHS1,
                deviceID.PropDeviceConfig.ChannelCountHS2
            };
            if (deviceID.Me2100Settings != null)
            {
                counts.AddRange(deviceID.Me2100Settings.HeadstageSettings.Values.Select(headstage => headstage.NumberOfChannels));
            }

            List<int> positive = counts.Where(count => count > 0).Distinct().ToList();
            return positive.Count > 0 ? positive : new List<int> { DefaultNumberOfChannels };
        }

        private static IEnumerable<string> GetXmlFiles(string path)
        {
            return !string.IsNullOrEmpty(path) && Directory.Exists(path)
                ? Directory.GetFiles(path, "*.xml").OrderBy(file => file, StringComparer.Ordinal)
                : Enumerable.Empty<string>();
        }

        /// <summary>
        /// The layout in the file, or null when the file holds none.
        /// </summary>
        private static MeaLayout TryLoad(string file)
        {
            var layout = new MeaLayout();
            try
            {
                return layout.Load(file).IsOK() ? layout : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
