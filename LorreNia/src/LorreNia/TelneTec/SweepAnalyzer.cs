/*
 * Keeps the sweep analyzer's regions of interest (ROIs) matched to the current electrode layout
 * and builds its view. When the input stream settings report a new connection, sampling rate,
 * layout or multiwell monitor, HandleMeaLayoutChanged reshapes
 * SweepAnalyzerSettings.RoiDictionary. Multi-linear layouts are keyed by headstage serial,
 * multi-array layouts by array name, and a single array by MEA ID, and existing ROIs are reused
 * when the channel set is unchanged. The IsMultiLinearLayout and IsMultiWellLayout flags carry the
 * previous layout kind from one call to the next. HeadstageOffsetDictionary holds each headstage's
 * first channel offset. GetRois reads the map back for a given array index using the same keying.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonInstruments.CommonSweepAnalyzer;
using GalteLio.Parameter;
using System.Windows;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using Branelor.Tools;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;

namespace LorreNia.TelneTec
{
    [BranelorExtensionMetadata(
        UniqueName = "SweepAnalyzer",
        Description = "Analyzes sweeps",
        DisplayName = "Sweep Analyzer",
        DeviceCategory = "None",
        PaletteCategory = "General",
        Guid = "DF905B48-6761-4B20-B5C7-7487148FD4E3",
        VersionMajor = 1,
        VersionMinor = 0,
        VersionPatchLevel = 0,
        VersionBuild = "0",
        ReleaseTag = "Public",
        StatusTag = "Standard",
        Cardinality = "Multiple",
        BundleName = "LorreNia",
        Author = "Sample Devices Ltd",
        Copyright = "(c) 2015 - 2018 Sample Devices Ltd. All rights reserved.",
        Url = "http://www.sampledevices.example",
        IconImagePath = "Resources/TelneTecIcon.png")]
    public class SweepAnalyzer : SweepAnalyzerBase
    {
        #region GetRois

        /// <summary>
        /// Chooses the ROI map for one array index by mirroring how HandleMeaLayoutChanged keyed
        /// RoiDictionary: headstage serial first, then array name, then the single entry.
        /// </summary>
        protected override Dictionary<int, List<Roi>> GetRois(int arrayIndex)
        {
            var streamSettings = GetInPortStreamSettings();
            // Null when there are no input stream settings or the layout is not multi-linear; both
            // cases skip to the checks below.
            var multiLinear = streamSettings?.MeaLayout.MultiWellInfo.MultiLinearLayoutInfo;
            if (multiLinear != null)
            {
                var arrayName = GetInPortStreamSettings().MeaLayout.GetMultiwellArrayNameFromArrayIndex(arrayIndex);
                // Only names that pass the headstage serial check are keys in the multi-linear
                // map; other names fall through to the array-name lookup, and a missing key throws
                // KeyNotFoundException.
                if (Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(arrayName))
                {
                    return SweepAnalyzerSettings.RoiDictionary[arrayName].RoisPerChannel;
                }
            }
            // With no stream settings the null-conditional yields null, the comparison is false,
            // and the single-entry fallback is used.
            if (GetInPortStreamSettings()?.MeaLayout.GetNumberOfArrays() > 1)
            {
                var arrayName = GetInPortStreamSettings().MeaLayout.GetArrayNameFromArrayIndex(arrayIndex);
                return SweepAnalyzerSettings.RoiDictionary[arrayName].RoisPerChannel;
            }
            // In the single-array case the only entry is keyed by MEA ID, so it is taken without a
            // key lookup; First throws if the dictionary is empty.
            return SweepAnalyzerSettings.RoiDictionary.Values.First().RoisPerChannel;
        }

        #endregion

        #region Ctor

        public SweepAnalyzer()
        {
            sweepAnalyzerViewModel.sweepAnalyzerDisplayViewModel.EnableTracking = true;
            sweepAnalyzerViewModel.SweepAnalyzerParameterDisplayViewModel.EnableTracking = true;
        }
        #endregion

        #region LoadUI
        protected override FrameworkElement LoadUI()
        {
            var sweepAnalyzerUI = new SweepAnalyzerUI
            {
                DataContext = sweepAnalyzerViewModel
            };
            // Each embedded display gets its own sub-view-model as DataContext, so its bindings
            // resolve against the display and parameter view models rather than the root one.
            sweepAnalyzerUI.SweepAnalyzerDisplay.DataContext = sweepAnalyzerViewModel.sweepAnalyzerDisplayViewModel;
            sweepAnalyzerUI.SweepAnalyzerParameterDisplay.DataContext =
                sweepAnalyzerViewModel.SweepAnalyzerParameterDisplayViewModel;
            return sweepAnalyzerUI;
        }
        #endregion

        #region HandleInPortStreamSettingsChanged
        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args,
            EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize, DeviceID deviceID)
        {
            // Only the four actions that can change channels or layout reshape the ROIs; every
            // other action goes straight to the base handler.
            switch (changedAction)
            {
                case EnStreamSettingsChangedAction.ConnectionAdded:
                case EnStreamSettingsChangedAction.SamplingRateChanged:
                case EnStreamSettingsChangedAction.MeaLayoutChanged:
                case EnStreamSettingsChangedAction.MultiwellMonitorChanged:
                    HandleMeaLayoutChanged(deviceID, args.StreamSettings.MeaLayout);
                    break;
            }
            // The base handler runs after the ROI dictionary already matches the new layout, and
            // it is the call that assigns notifyOutPort.
            base.HandleInPortStreamSettingsChanged(args, changedAction, out notifyOutPort, isFromDeserialize, deviceID);
        }

        /// <summary>
        /// Reconciles RoiDictionary with a new layout. The layout-kind flags are read here and
        /// overwritten only at the end, so each branch compares against the previous layout kind.
        /// </summary>
        private void HandleMeaLayoutChanged(DeviceID deviceID, MeaLayout meaLayout)
        {
            if (deviceID == null)
                return;
            if (meaLayout == null)
                return;

            // For devices with variant headstages, a layout without multi-linear info returns
            // early and leaves the ROIs, flags and offsets untouched.
            if (deviceID.HasVariantHeadstages())
            {
                if (meaLayout.MultiWellInfo.MultiLinearLayoutInfo == null)
                    return;
            }

            if (meaLayout.MultiWellInfo.MultiLinearLayoutInfo != null)
            {
                var multiLinear = meaLayout.MultiWellInfo.MultiLinearLayoutInfo.MultiLinear;
                // If the previous layout was also multi-linear, existing headstage entries are
                // updated in place. Coming from any other layout kind, the map is rebuilt from
                // scratch.
                if (SweepAnalyzerSettings.IsMultiLinearLayout)
                {
                    // in multi multiLinearLayout the dictionary in sweepAnalyzerSettings is for headstages, not multiLinearLayout
                    UpdateRoiDictionaryHeadstages(multiLinear);
                }
                else
                {
                    UpdateMultiLinearLayoutRoiDictionary(multiLinear);
                }

            }
            else if (meaLayout.GetNumberOfArrays() > 1)
            {
                // ROIs survive only if the previous layout was also multi-array with the same
                // array names and the same hardware IDs in each array. Any difference rebuilds
                // every array's map.
                if (SweepAnalyzerSettings.IsMultiWellLayout)
                {
                    var oldKeys = SweepAnalyzerSettings.RoiDictionary.Keys.ToList();
                    var newKeys = meaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos
                        .Select(si => si.ArrayName).ToList();

                    // Sorting both sides makes the check ignore order: names {B, A} match {A, B},
                    // but an extra, missing or duplicated name does not.
                    var keysEqual = oldKeys.OrderBy(s => s).SequenceEqual(newKeys.OrderBy(s => s));
                    if (keysEqual)
                    {
                        for (var index = 0; index < meaLayout.GetNumberOfArrays(); index++)
                        {
                            var arrayName = meaLayout.GetArrayNameFromArrayIndex(index);
                            var newHwIds = meaLayout.GetHardwareIDsForArray(index);
                            var oldHwIds = SweepAnalyzerSettings.RoiDictionary[arrayName].RoisPerChannel.Keys.ToList();

                            // The &= with break stops at the first array whose hardware IDs
                            // differ, leaving keysEqual false for the rebuild below.
                            keysEqual &= newHwIds.OrderBy(s => s).SequenceEqual(oldHwIds.OrderBy(s => s));
                            if (!keysEqual)
                                break;
                        }
                        if (!keysEqual)
                            UpdateRoiDictionaryMea(meaLayout);
                    }
                    else
                    {
                        UpdateRoiDictionaryMea(meaLayout);
                    }
                }
                else
                {
                    UpdateRoiDictionaryMea(meaLayout);
                }
            }
            else if (SweepAnalyzerSettings.RoiDictionary.Count == 1)
            {
                // Single array with one existing entry: if that entry's channel keys equal the
                // available hardware IDs, its RoiMap is kept; otherwise new ROIs are made.
                var availableHwIds = meaLayout.GetAvailableElectrodeHardwareIDs();
                var kvp = SweepAnalyzerSettings.RoiDictionary.First();
                var listOfKeys = kvp.Value.RoisPerChannel.Keys.ToList();
                var keysEqual = availableHwIds.OrderBy(s => s).SequenceEqual(listOfKeys.OrderBy(s => s));
                // Replacing the whole dictionary drops the old key, so a different MEA ID with
                // identical channels still keeps the existing ROIs under the new ID.
                SweepAnalyzerSettings.RoiDictionary = keysEqual
                    ? new Dictionary<string, RoiMap> { { meaLayout.MeaID, SweepAnalyzerSettings.RoiDictionary.Values.First() } }
                    : new Dictionary<string, RoiMap> { { meaLayout.MeaID, new RoiMap { RoisPerChannel = Roi.MakeRois(SweepAnalyzerSettings.NumberOfRois, availableHwIds) } } };
            }
            else
            {
                // A single array coming from zero or several entries always starts over with fresh
                // ROIs for every available hardware ID.
                var availableHwIds = meaLayout.GetAvailableElectrodeHardwareIDs();
                SweepAnalyzerSettings.RoiDictionary = new Dictionary<string, RoiMap> { { meaLayout.MeaID, new RoiMap { RoisPerChannel = Roi.MakeRois(SweepAnalyzerSettings.NumberOfRois, availableHwIds) } } };
            }
            // Set after the branches above so that the next call can tell which layout kind came
            // before it.
            SweepAnalyzerSettings.IsMultiLinearLayout = meaLayout.MultiWellInfo.MultiLinearLayoutInfo != null;
            SweepAnalyzerSettings.IsMultiWellLayout = meaLayout.GetNumberOfArrays() > 1;
            // Runs last and rebuilds the offsets from the layout, replacing any offsets added by
            // UpdateRoiDictionaryHeadstages.
            UpdateHeadstageOffsets(meaLayout);
        }

        /// <summary>
        /// Updates headstage-keyed ROI maps in place when a multi-linear layout changes, keeping
        /// existing ROIs by renumbering channel keys instead of recreating them. Keys that fail the
        /// serial check are ignored, and entries for headstages that are no longer in the layout
        /// are left as they are.
        /// </summary>
        private void UpdateRoiDictionaryHeadstages(Dictionary<string, List<MultiLinearLayoutInfo.MultiLinearChannel>> multilinear)
        {
            foreach (var headstage in multilinear)
            {
                var isMultiLinearLayoutHeadstage = Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(headstage.Key);
                if (!isMultiLinearLayoutHeadstage)
                    continue;
                if (SweepAnalyzerSettings.RoiDictionary.ContainsKey(headstage.Key))
                {
                    // A known offset means the channel keys only need shifting by the change in
                    // offset.
                    if (SweepAnalyzerSettings.HeadstageOffsetDictionary.ContainsKey(headstage.Key))
                    {
                        // Headstages with no channels are skipped, because First() throws on them.
                        if (!headstage.Value.Any())
                            continue;
                        var newOffset = headstage.Value.First().Offset;
                        var oldOffset = SweepAnalyzerSettings.HeadstageOffsetDictionary[headstage.Key];
                        if (oldOffset == newOffset)
                            continue;

                        // Example: an old offset of 32 and a new offset of 64 give a diff of 32,
                        // so channel key 40 becomes 72. A uniform shift keeps the keys distinct,
                        // so Add cannot collide.
                        var diff =  newOffset - oldOffset;
                        var newRoiMap = new RoiMap();
                        foreach (var channel in SweepAnalyzerSettings.RoiDictionary[headstage.Key].RoisPerChannel)
                        {
                            newRoiMap.RoisPerChannel.Add(channel.Key + diff, channel.Value);
                        }
                        SweepAnalyzerSettings.RoiDictionary[headstage.Key] = newRoiMap;
                        continue;
                    }
                    // With no recorded offset, the existing entries are renumbered from the
                    // headstage's first channel offset, in the dictionary's enumeration order,
                    // using the index from WithIndex.
                    var oldStartChannel = headstage.Value.First().Offset;
                    var oldDictionary = new Dictionary<int, List<Roi>>();
                    foreach (var item in SweepAnalyzerSettings.RoiDictionary[headstage.Key].RoisPerChannel.WithIndex())
                    {
                        oldDictionary.Add(oldStartChannel + item.Index, item.Value.Value);
                    }
                    var firstChannel = SweepAnalyzerSettings.RoiDictionary[headstage.Key].RoisPerChannel.Keys.First();
                    SweepAnalyzerSettings.RoiDictionary[headstage.Key].RoisPerChannel = oldDictionary;
                    // Recording the offset here means later calls for this headstage take the
                    // shift branch above.
                    SweepAnalyzerSettings.HeadstageOffsetDictionary.Add(headstage.Key, headstage.Value.First().Offset);
                    continue;
                }
                // A headstage not yet in the map gets fresh ROIs for its channels' hardware IDs,
                // and its offset is recorded.
                var availableHwIds = headstage.Value.Select(s => s.HwID).ToList();
                SweepAnalyzerSettings.RoiDictionary.Add(headstage.Key, new RoiMap { RoisPerChannel = Roi.MakeRois(SweepAnalyzerSettings.NumberOfRois, availableHwIds) });
                SweepAnalyzerSettings.HeadstageOffsetDictionary.Add(headstage.Key, headstage.Value.First().Offset);
            }
        }

        /// <summary>
        /// Rebuilds HeadstageOffsetDictionary from scratch. Non-multi-linear layouts leave it
        /// empty, and each valid headstage maps to its first channel's Offset.
        /// </summary>
        private void UpdateHeadstageOffsets(MeaLayout meaLayout)
        {
            SweepAnalyzerSettings.HeadstageOffsetDictionary.Clear();
            if (meaLayout.MultiWellInfo.MultiLinearLayoutInfo == null)
                return;
            foreach (var channel in meaLayout.MultiWellInfo.MultiLinearLayoutInfo.MultiLinear)
            {
                var isMultiLinearLayoutHeadstage = Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(channel.Key);
                if (!isMultiLinearLayoutHeadstage)
                    continue;
                // A headstage with no channels is recorded as -1, because it has no first channel
                // to read an offset from.
                if (channel.Value.Any())
                    SweepAnalyzerSettings.HeadstageOffsetDictionary.Add(channel.Key, channel.Value.First().Offset);
                else
                    SweepAnalyzerSettings.HeadstageOffsetDictionary.Add(channel.Key, -1);

            }
        }

        /// <summary>
        /// Builds a fresh headstage-keyed map with new ROIs for each valid headstage's hardware IDs
        /// and discards all previous ROIs. Keys that fail the serial check get no entry.
        /// </summary>
        private void UpdateMultiLinearLayoutRoiDictionary(Dictionary<string, List<MultiLinearLayoutInfo.MultiLinearChannel>> multiLinear)
        {
            var roiDictionary = new Dictionary<string, RoiMap>();
            foreach (var channel in multiLinear)
            {
                var isMultiLinearLayoutHeadstage = Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(channel.Key);
                if (!isMultiLinearLayoutHeadstage)
                    continue;
                var hwids = channel.Value.Select(s => s.HwID).ToList();
                roiDictionary.Add(channel.Key, new RoiMap { RoisPerChannel = Roi.MakeRois(SweepAnalyzerSettings.NumberOfRois, hwids) });
            }
            SweepAnalyzerSettings.RoiDictionary = roiDictionary;
        }

        /// <summary>
        /// Rebuilds the map with one entry per array, keyed by array name, holding new ROIs for
        /// that array's hardware IDs; Add throws if two arrays share a name.
        /// </summary>
        private void UpdateRoiDictionaryMea(MeaLayout meaLayout)
        {
            var roiDictionary = new Dictionary<string, RoiMap>();

            for (int i = 0; i < meaLayout.GetNumberOfArrays(); i++)
            {
                var arrayName = meaLayout.GetArrayNameFromArrayIndex(i);
                var availableHwIds = meaLayout.GetHardwareIDsForArray(i);
                roiDictionary.Add(arrayName, new RoiMap { RoisPerChannel = Roi.MakeRois(SweepAnalyzerSettings.NumberOfRois, availableHwIds) });
            }
            SweepAnalyzerSettings.RoiDictionary = roiDictionary;
        }
        #endregion
    }
}
