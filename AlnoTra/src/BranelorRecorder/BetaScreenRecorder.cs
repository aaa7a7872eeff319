/*
 * Sets up a recorder that picks its start and stop triggers by itself whenever the info stream
 * connection changes. If the connected stream's label contains "Beta-Screen" and its entities
 * include both ExperimentStart and ExperimentStop, it searches the trigger setup list for the
 * matching Beta-Screen entries. When both are found, it puts both trigger modes into Evt, selects
 * those entries and enables the recorder. In every other case both modes fall back to Mea and the
 * recorder is disabled. The base class handling runs last in either case.
 */
using System.Windows;
using CommonInstruments;
using CommonInstruments.CommonRecorder;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.TriggerHandling;

namespace AlnoTra.BranelorRecorder
{
    [BranelorExtensionMetadata(UniqueName = "BetaScreenRecorder",
        Description = "Record data of Experimenter instruments",
        DisplayName = "Recorder",
        DeviceCategory = "None",
        PaletteCategory = "Recorder",
        Guid = "A6C2944E-5D5A-42E6-A98B-00F030577972",
        OperationMode = "Experimenter",
        VersionMajor = 0,
        VersionMinor = 9,
        VersionPatchLevel = 11,
        VersionBuild = "0",
        ReleaseTag = "Public",
        StatusTag = "Standard",
        Cardinality = "Single",
        BundleName = "AlnoTra",
        Author = "Example Vendor",
        Copyright = "(c) 2018 Example Vendor. All rights reserved.",
        Url = "http://www.vendor.example",
        IconImagePath = "Resources/RecorderIcon.png")]
    public class BetaScreenRecorder : Recorder
    {
        /// <summary>
        /// Turns off trigger selection in the view model and turns off HTML file output, so the
        /// triggers are chosen only by the connection-change override below.
        /// </summary>
        public BetaScreenRecorder()
        {
            recorderViewModel.IsTriggerSelectionAllowed = false;
            writeHtmlFile = false;
        }

        protected override void SetStartStopTriggerAndStandByOnConnectionChanged(Branelor.DataStream.InfoStreamEvent infoStreamEvent)
        {
            // Both stay null unless every check below succeeds, and null sends control to the Mea
            // branch.
            TriggerStreamEntityInfo trgSelectedStartInfo = null;
            TriggerStreamEntityInfo trgSelectedStopInfo = null;

            // A null event skips the search entirely, which disables the recorder and sets both
            // modes to Mea.
            if (infoStreamEvent != null)
            {
                // The comparison with true makes a null label count as no match instead of
                // throwing.
                if (infoStreamEvent.Label?.Contains(@"Beta-Screen") == true)
                {
                    bool experimenntStartFound = false;
                    bool experimentStopFound = false;
                    // This loop only records whether both entity kinds are present, and the order
                    // of the entities does not matter.
                    foreach (Branelor.DataStream.InfoEvent jEntitiy in infoStreamEvent.Entities)
                    {
                        if (jEntitiy.Label.Contains(@"ExperimentStart"))
                        {
                            experimenntStartFound = true;
                        }
                        else if (jEntitiy.Label.Contains(@"ExperimentStop"))
                        {
                            experimentStopFound = true;
                        }



                    }

                    // Both entities are required: a stream with only ExperimentStart selects
                    // nothing and ends up disabled.
                    if (experimenntStartFound && experimentStopFound)
                    {
                        // The whole list is scanned, so if several entries match, the last one
                        // wins. Because the start check comes first, a name containing both words
                        // is used as the start trigger.
                        for (int jTriggerInfo = 0; jTriggerInfo < recorderViewModel.TriggerSetupViewModel.TriggerStreamEntityInfos.Infos.Count; jTriggerInfo++)
                        {
                            var triggerInfo = recorderViewModel.TriggerSetupViewModel.TriggerStreamEntityInfos.Infos[jTriggerInfo];
                            if (triggerInfo.DisplayName.Contains(@"Beta-Screen"))
                            {
                                if (triggerInfo.DisplayName.Contains(@"ExperimentStart"))
                                {
                                    trgSelectedStartInfo = triggerInfo;
                                }
                                else if (triggerInfo.DisplayName.Contains(@"ExperimentStop"))
                                {
                                    trgSelectedStopInfo = triggerInfo;
                                }
                            }
                        }
                    }
                }
            }

            // The recorder is enabled only when both a start entry and a stop entry were found in
            // the trigger list, not merely in the stream.
            if (trgSelectedStartInfo != null && trgSelectedStopInfo != null)
            {
                // Each property is assigned only when its value differs, so the setters run only
                // on a real change.
                if (recorderViewModel.TriggerSetupViewModel.StartTriggerMode != EnTriggerMode.Evt)
                {
                    recorderViewModel.TriggerSetupViewModel.StartTriggerMode = EnTriggerMode.Evt;
                }

                if (recorderViewModel.TriggerSetupViewModel.SelectedStartTriggerStreamEntityInfo != trgSelectedStartInfo)
                {
                    recorderViewModel.TriggerSetupViewModel.SelectedStartTriggerStreamEntityInfo = trgSelectedStartInfo;
                }

                if (recorderViewModel.TriggerSetupViewModel.StopTriggerMode != EnTriggerMode.Evt)
                {
                    recorderViewModel.TriggerSetupViewModel.StopTriggerMode = EnTriggerMode.Evt;
                }

                if (recorderViewModel.TriggerSetupViewModel.SelectedStopTriggerStreamEntityInfo != trgSelectedStopInfo)
                {
                    recorderViewModel.TriggerSetupViewModel.SelectedStopTriggerStreamEntityInfo = trgSelectedStopInfo;
                }

                EnableRecorder(true);
            }
            else
            {
                // This branch resets only the modes and leaves any previously selected start and
                // stop entries as they were.
                if (recorderViewModel.TriggerSetupViewModel.StartTriggerMode != EnTriggerMode.Mea)
                {
                    recorderViewModel.TriggerSetupViewModel.StartTriggerMode = EnTriggerMode.Mea;
                }

                if (recorderViewModel.TriggerSetupViewModel.StopTriggerMode != EnTriggerMode.Mea)
                {
                    recorderViewModel.TriggerSetupViewModel.StopTriggerMode = EnTriggerMode.Mea;
                }

                EnableRecorder(false);
            }


            // The base handler is called after the trigger setup has been updated, so it sees the
            // new modes and selections.
            base.SetStartStopTriggerAndStandByOnConnectionChanged(infoStreamEvent);
        }


    }
}
