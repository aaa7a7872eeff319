/*
 * Turns the MEA layout that arrives on the input stream into per-channel ROI maps for the PSTH
 * analyzer, and returns them per array. HandleInPortStreamSettingsChanged sends layout-related
 * changes to UpdateHardwareIds. That method handles three layouts: multi-linear headstages keyed
 * by serial, several arrays keyed by array name, or one array keyed by the MEA ID. It keeps
 * existing ROIs when the channels still match and rebuilds them otherwise. It then records layout
 * flags and per-headstage channel offsets in PsthSettings, which the next call compares against.
 * GetRois reads the same dictionary using the same choice of key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using Branelor.Tools;

using GalteLio.Parameter;

using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;

using System.Windows;

using CommonInstruments.CommonPSTH;

namespace LorreNia.VelneVel
{
    /// <summary>
    /// Overrides supply the UI and the per-array ROI lookup. Layout changes from the input port
    /// rebuild the ROI dictionary that the lookup reads.
    /// </summary>
    [BranelorExtensionMetadata(UniqueName = @"PSTH",
                          Description = @"Draw a PSTH display",
                          DisplayName = @"PSTH",
                          DeviceCategory = @"None",
                          PaletteCategory = @"Neuro",
                          Guid = "00E24DC3-49A7-4D13-83A5-B0A43BBE34F8",
                          VersionMajor = 1,
                          VersionMinor = 0,
                          VersionPatchLevel = 0,
                          VersionBuild = @"0",
                          ReleaseTag = @"Public",
                          StatusTag = @"Standard",
                          Cardinality = @"Multiple",
                          BundleName = @"LorreNia",
                          Author = @"Northwind Labs",
                          Copyright = @"(c) 2017 - 2019 Northwind Labs. All rights reserved.",
                          Url = @"http://www.northwind-labs.example",
                          IconImagePath = @"Resources/Images/VelneVelIcon.png")]
    public class PsthInstrument : PsthInstrumentBase
    {
        /// <summary>
        /// Picks the ROI map for one array using the keys UpdateHardwareIds writes: a valid
        /// headstage serial for multi-linear layouts, the array name when there are several arrays,
        /// otherwise the only entry. A missing key throws KeyNotFoundException, and an empty
        /// dictionary makes First() throw.
        /// </summary>
        protected override Dictionary<int, List<Roi>> GetRois(int arrayIndex)
        {
            var inPortStreamSettings = GetInPortStreamSettings();

            // The null-conditional chain leaves this null when there are no stream settings or no
            // multi-well info, which skips the headstage lookup.
            var multiLinearLayoutInfo = inPortStreamSettings?.MeaLayout.MultiWellInfo?.MultiLinearLayoutInfo;

            // Runs at most once because of the break, so it acts as an if. A multi-linear array
            // whose name is not a valid headstage serial falls through to the checks below.
            while (multiLinearLayoutInfo != null)
            {
                var serialNumber = GetInPortStreamSettings().MeaLayout.GetMultiwellArrayNameFromArrayIndex(arrayIndex);

                if (Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(serialNumber))
                {
                    return PsthSettings.PsthAnalyzerSettings.RoiDictionary[serialNumber].RoisPerChannel;
                }

                break;
            }

            // With null settings the lifted comparison is false, so control falls to the
            // single-entry case.
            if (inPortStreamSettings?.MeaLayout.GetNumberOfArrays() > 1)
            {
                var arrayName = GetInPortStreamSettings().MeaLayout.GetArrayNameFromArrayIndex(arrayIndex);
                return PsthSettings.PsthAnalyzerSettings.RoiDictionary[arrayName].RoisPerChannel;
            }

            // In any other case take the first element from roi dictionary
            return PsthSettings.PsthAnalyzerSettings.RoiDictionary.Values.First().RoisPerChannel;
        }

        public PsthInstrument()
        {
            // Set at construction, so tracking is on for every instance.
            this.psthInstrumentViewModel.PsthAnalyzerDisplayViewModel.EnableTracking = true;
        }

        protected override FrameworkElement LoadUI()
        {
            // The control and each of its three sub-displays get their own part of
            // psthInstrumentViewModel as DataContext, so each binding resolves against the
            // matching view model.
            var viewModel = new PsthInstrumentUI { DataContext = this.psthInstrumentViewModel };

            viewModel.PsTsDisplay.DataContext = psthInstrumentViewModel.PsTsDisplayViewModel;
            viewModel.PsthDisplay.DataContext = psthInstrumentViewModel.PsthDisplayViewModel;
            viewModel.PsthAnalyzerDisplay.DataContext = psthInstrumentViewModel.PsthAnalyzerDisplayViewModel;

            return viewModel;
        }

        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize, DeviceID deviceID)
        {
            // Only layout-bearing changes rebuild the ROI maps: connection added, none, MEA layout
            // and information chunk data. The other listed actions and any unlisted value do
            // nothing here.
            switch (changedAction)
            {
                case EnStreamSettingsChangedAction.ConnectionAdded:
                case EnStreamSettingsChangedAction.None:
                case EnStreamSettingsChangedAction.MeaLayout:
                    UpdateHardwareIds(deviceID, args.StreamSettings.MeaLayout);
                    break;
                case EnStreamSettingsChangedAction.SamplingFrequency:
                    break;
                case EnStreamSettingsChangedAction.Name:
                    break;
                case EnStreamSettingsChangedAction.MetaProperties:
                    break;
                case EnStreamSettingsChangedAction.InformationChunkData:
                    UpdateHardwareIds(deviceID, args.StreamSettings.MeaLayout);
                    break;
                case EnStreamSettingsChangedAction.SelectedElectrodes:
                    break;
                case EnStreamSettingsChangedAction.SelectedChannels:
                    break;
                case EnStreamSettingsChangedAction.SelectedAuxiliaryChannels:
                    break;
                case EnStreamSettingsChangedAction.SelectedStream:
                    break;
                case EnStreamSettingsChangedAction.SelectedVisuTraces:
                    break;
            }

            // Called for every action, so the base class still handles the change and assigns
            // notifyOutPort.
            base.HandleInPortStreamSettingsChanged(args, changedAction, out notifyOutPort, isFromDeserialize, deviceID);
        }

        /// <summary>
        /// Brings RoiDictionary in line with meaLayout, keeping the existing ROIs where the
        /// channels still match. It reads IsMultiLinearLayout and IsMultiWellLayout as the previous
        /// call left them, so those flags are updated only at the end.
        /// </summary>
        private void UpdateHardwareIds(DeviceID deviceID, MeaLayout meaLayout)
        {
            if (deviceID == null || meaLayout == null)
            {
                return;
            }

            var isNumPresMeaLayout = deviceID.HasVariantHeadstages();

            // Runs at most once. With variant headstages but no multi-linear info, the method
            // returns before touching the ROIs, flags or offsets.
            while (isNumPresMeaLayout)
            {
                if (meaLayout.MultiWellInfo.MultiLinearLayoutInfo == null)
                {
                    return;
                }

                break;
            }

            var multiLinearLayoutInfo = meaLayout.MultiWellInfo.MultiLinearLayoutInfo;

            if (multiLinearLayoutInfo != null)
            {
                // Coming from a layout that was not multi-linear, the old keys cannot be shifted,
                // so ROIs are rebuilt per headstage. Otherwise the existing maps are moved by
                // their offset change.
                var createMultiLinearRois = PsthSettings.IsMultiLinearLayout == false;

                if (createMultiLinearRois)
                {
                    UpdateMultiLinearOffsetValues(meaLayout.MultiWellInfo.MultiLinearLayoutInfo.MultiLinear);
                }
                else
                {
                    UpdateHardwareIdsForMultiLinearLayout(meaLayout.MultiWellInfo.MultiLinearLayoutInfo.MultiLinear);
                }
            }
            else if (meaLayout.GetNumberOfArrays() > 1)
            {
                // Coming from a single-array layout there is nothing to reuse, so every array gets
                // fresh ROIs.
                if (PsthSettings.IsMultiWellLayout == false)
                {
                    CreateSingleLinearLayout(meaLayout);
                }
                else
                {
                    var arrayNames = PsthSettings.PsthAnalyzerSettings.RoiDictionary.Keys.ToList();
                    var boardNames = meaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Select(_ => _.ArrayName).ToList();
                    // Compares the key sets regardless of order, so stored {B, A} against board
                    // {A, B} counts as equal. Any extra or missing name forces a rebuild.
                    var nameResultIsEqual = arrayNames.OrderBy(_ => _).SequenceEqual(boardNames.OrderBy(_ => _));
                    if (nameResultIsEqual)
                    {
                        for (var arrayIndex = 0; arrayIndex < meaLayout.GetNumberOfArrays(); arrayIndex++)
                        {
                            var arrayName = meaLayout.GetArrayNameFromArrayIndex(arrayIndex);
                            var hardwareIdsForArray = meaLayout.GetHardwareIDsForArray(arrayIndex);
                            var hardwareIdsForRoiDic = PsthSettings.PsthAnalyzerSettings.RoiDictionary[arrayName].RoisPerChannel.Keys.ToList();

                            // One array whose hardware IDs differ from its stored channel keys is
                            // enough to rebuild every array, so the loop stops at the first
                            // mismatch.
                            nameResultIsEqual &= hardwareIdsForArray.OrderBy(_ => _).SequenceEqual(hardwareIdsForRoiDic.OrderBy(_ => _));

                            if (nameResultIsEqual == false)
                                break;
                        }

                        if (nameResultIsEqual == false)
                            CreateSingleLinearLayout(meaLayout);
                    }
                    else
                    {
                        CreateSingleLinearLayout(meaLayout);
                    }
                }
            }
            else
            {
                // A single stored map is reused when its channel keys equal the available
                // electrode hardware IDs; otherwise fresh ROIs are made. Either result becomes the
                // only entry, stored under the current MeaID.
                if (PsthSettings.PsthAnalyzerSettings.RoiDictionary.Count == 1)
                {
                    // Get available hwIds
                    var availableElectrodeHardwareIds = meaLayout.GetAvailableElectrodeHardwareIDs();

                    // Get hwIds from dictionary
                    var roiDictionaryElement = PsthSettings.PsthAnalyzerSettings.RoiDictionary.First();
                    var hwidListFromDictionary = roiDictionaryElement.Value.RoisPerChannel.Keys.ToList();

                    var hwIdsAreEqual = availableElectrodeHardwareIds.OrderBy(_ => _)
                        .SequenceEqual(hwidListFromDictionary.OrderBy(_ => _));

                    PsthSettings.PsthAnalyzerSettings.RoiDictionary = hwIdsAreEqual == false
                        ? new Dictionary<string, RoiMap>
                        {
                            {
                                meaLayout.MeaID,
                                new RoiMap { RoisPerChannel = 
                                    Roi.MakeRois(PsthSettings.PsthAnalyzerSettings.NumberOfRois, availableElectrodeHardwareIds)
                                }
                            }
                        }
                        : new Dictionary<string, RoiMap>
                        {
                            {
                                meaLayout.MeaID,
                                PsthSettings.PsthAnalyzerSettings.RoiDictionary.Values.First()
                            }
                        };
                }
                else
                {
                    // With zero or several stored maps there is no single candidate to compare, so
                    // the ROIs are rebuilt.
                    var availableElectrodeHardwareIds = meaLayout.GetAvailableElectrodeHardwareIDs();
                    PsthSettings.PsthAnalyzerSettings.RoiDictionary = new Dictionary<string, RoiMap>
                    {
                        {
                            meaLayout.MeaID,
                            new RoiMap
                            {
                                RoisPerChannel = Roi.MakeRois(PsthSettings.PsthAnalyzerSettings.NumberOfRois, availableElectrodeHardwareIds)
                            }
                        }
                    };
                }
            }

            // Recorded after the branches above, because they compare against the previous values.
            PsthSettings.IsMultiLinearLayout = meaLayout.MultiWellInfo.MultiLinearLayoutInfo != null;
            PsthSettings.IsMultiWellLayout = meaLayout.GetNumberOfArrays() > 1;

            // Must run after UpdateHardwareIdsForMultiLinearLayout, which needs the offsets
            // recorded by the previous call to compute each shift.
            UpdateHeadstageOffsetDictionary(meaLayout);
        }

        /// <summary>
        /// Updates, in place, the ROI maps of headstages with valid serials, keyed by hardware ID.
        /// Invalid serials are ignored, and serials no longer in the layout keep their entries.
        /// </summary>
        private void UpdateHardwareIdsForMultiLinearLayout(Dictionary<string, List<MultiLinearLayoutInfo.MultiLinearChannel>> multiLinearLayoutInfo)
        {
            foreach (var headstageLinearLayout in multiLinearLayoutInfo)
            {
                if (Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(headstageLinearLayout.Key))
                {
                    if (PsthSettings.PsthAnalyzerSettings.RoiDictionary.ContainsKey(headstageLinearLayout.Key))
                    {
                        if (PsthSettings.PsthAnalyzerSettings.HeadstageOffsetDictionary.ContainsKey(headstageLinearLayout.Key))
                        {
                            // Headstages with no channels are skipped, because First() throws on them.
                            if (!headstageLinearLayout.Value.Any())
                            {
                                continue;
                            }

                            var offsetFromMultiLinearInfo = headstageLinearLayout.Value.First().Offset;
                            // An unchanged offset means the stored channel keys still line up.
                            if (PsthSettings.PsthAnalyzerSettings.HeadstageOffsetDictionary[headstageLinearLayout.Key] == offsetFromMultiLinearInfo)
                            {
                                continue;
                            }

                            // Shifts every channel key by the offset change while keeping its
                            // ROIs. For example, stored offset 32 and new offset 64 give diff 32,
                            // so channel key 40 becomes 72. A constant shift keeps the keys
                            // distinct, so Add never meets a duplicate.
                            var diff = headstageLinearLayout.Value.First().Offset - PsthSettings.PsthAnalyzerSettings.HeadstageOffsetDictionary[headstageLinearLayout.Key];
                            var roiMap = new RoiMap();
                            foreach (var element in PsthSettings.PsthAnalyzerSettings.RoiDictionary[headstageLinearLayout.Key].RoisPerChannel)
                            {
                                roiMap.RoisPerChannel.Add(element.Key + diff, element.Value);
                            }
                            PsthSettings.PsthAnalyzerSettings.RoiDictionary[headstageLinearLayout.Key] = roiMap;
                        }
                        else
                        {
                            // With no recorded offset, the keys are replaced by consecutive
                            // numbers starting at the first channel's offset, in enumeration
                            // order. For example, offset 64 with three channels gives 64, 65 and
                            // 66. The offset is then recorded.
                            var offset = headstageLinearLayout.Value.First().Offset;
                            var dictionary = new Dictionary<int, List<Roi>>();
                            foreach (var foreachItem in PsthSettings.PsthAnalyzerSettings.RoiDictionary[headstageLinearLayout.Key].RoisPerChannel.WithIndex())
                            {
                                dictionary.Add(offset + foreachItem.Index, foreachItem.Value.Value);
                            }
                            var first = PsthSettings.PsthAnalyzerSettings.RoiDictionary[headstageLinearLayout.Key].RoisPerChannel.Keys.First();
                            PsthSettings.PsthAnalyzerSettings.RoiDictionary[headstageLinearLayout.Key].RoisPerChannel = dictionary;

                            PsthSettings.PsthAnalyzerSettings.HeadstageOffsetDictionary.Add(headstageLinearLayout.Key, headstageLinearLayout.Value.First().Offset);
                        }
                    }
                    else
                    {
                        // A headstage seen for the first time gets fresh ROIs built from its
                        // channels' hardware IDs, and its first channel's offset is recorded.
                        var hwIds = headstageLinearLayout.Value.Select(_ => _.HwID).ToList();
                        PsthSettings.PsthAnalyzerSettings.RoiDictionary.Add(headstageLinearLayout.Key, new RoiMap { RoisPerChannel = Roi.MakeRois(PsthSettings.PsthAnalyzerSettings.NumberOfRois, hwIds) });
                        PsthSettings.PsthAnalyzerSettings.HeadstageOffsetDictionary.Add(headstageLinearLayout.Key, headstageLinearLayout.Value.First().Offset);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the offsets from scratch, so only headstages in the current layout with valid
        /// serials remain. Without multi-linear info the dictionary stays empty.
        /// </summary>
        private void UpdateHeadstageOffsetDictionary(MeaLayout meaLayout)
        {
            PsthSettings.PsthAnalyzerSettings.HeadstageOffsetDictionary.Clear();

            if (meaLayout.MultiWellInfo.MultiLinearLayoutInfo == null)
            {
                return;
            }

            foreach (var headstageInfo in meaLayout.MultiWellInfo.MultiLinearLayoutInfo.MultiLinear)
            {
                if (Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(headstageInfo.Key))
                {
                    if (headstageInfo.Value.Any())
                    {
                        PsthSettings.PsthAnalyzerSettings.HeadstageOffsetDictionary.Add(headstageInfo.Key, headstageInfo.Value.First().Offset);
                    }
                    else
                    {
                        // -1 marks a headstage with no channels, which has no first offset.
                        PsthSettings.PsthAnalyzerSettings.HeadstageOffsetDictionary.Add(headstageInfo.Key, -1);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces all ROI maps with fresh ones, one per array keyed by array name, discarding
        /// earlier ROIs.
        /// </summary>
        private void CreateSingleLinearLayout(MeaLayout meaLayout)
        {
            var roiDictionary = new Dictionary<string, RoiMap>();

            for (var arrayIndex = 0; arrayIndex < meaLayout.GetNumberOfArrays(); arrayIndex++)
            {
                var arrayName = meaLayout.GetArrayNameFromArrayIndex(arrayIndex);
                var hardwareIdsForArray = meaLayout.GetHardwareIDsForArray(arrayIndex);

                roiDictionary.Add(arrayName, new RoiMap
                {
                    RoisPerChannel = Roi.MakeRois(PsthSettings.PsthAnalyzerSettings.NumberOfRois, 
                        hardwareIdsForArray)
                });
            }

            PsthSettings.PsthAnalyzerSettings.RoiDictionary = roiDictionary;
        }

        /// <summary>
        /// Replaces all ROI maps with fresh ones for each valid headstage serial, built from its
        /// channels' hardware IDs. Entries with any other key are dropped.
        /// </summary>
        private void UpdateMultiLinearOffsetValues(Dictionary<string, List<MultiLinearLayoutInfo.MultiLinearChannel>> multiLinearLayoutInfo)
        {
            var roiDictionary = new Dictionary<string, RoiMap>();

            foreach (var kvp in multiLinearLayoutInfo)
            {
                if (Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(kvp.Key))
                {
                    var hardwareIdsList = kvp.Value.Select(_ => _.HwID).ToList();
                    roiDictionary.Add(kvp.Key, new RoiMap { RoisPerChannel = Roi.MakeRois(PsthSettings.PsthAnalyzerSettings.NumberOfRois, hardwareIdsList) });
                }
            }

            PsthSettings.PsthAnalyzerSettings.RoiDictionary = roiDictionary;
        }
    }
}
