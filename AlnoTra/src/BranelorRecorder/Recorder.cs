/*
 * Is the general recorder extension. It builds its WPF view bound to the shared recorder view
 * model, marks the view model as multiwell when more than one array exists, and names the
 * experiment after the settings file instead of a name supplied by the caller.
 */
using System;
using System.Windows;
using System.Xml.Linq;
using System.IO;
using CommonInstruments;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.TriggerHandling;
using Branelor.DataStream;

namespace AlnoTra.BranelorRecorder
{
    [BranelorExtensionMetadata(UniqueName = "Recorder",
        Description = "Record data of Experimenter instruments",
        DisplayName = "Recorder",
        DeviceCategory = "None",
        PaletteCategory = "Recorder",
        Guid = "71D044A7-124C-4C49-9187-C769D7CF6793",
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
        Copyright = "(c) 2014 Example Vendor. All rights reserved.",
        Url = "http://www.vendor.example",
        IconImagePath = "Resources/RecorderIcon.png")]
    public class Recorder : CommonInstruments.CommonRecorder.RecorderBase
    {

        /// <summary>
        /// The whole UI binds to the recorder view model, while the stream info control binds to
        /// its nested view model. IsMultiwell is set only when there is more than one array, so a
        /// single array gives false.
        /// </summary>
        protected override FrameworkElement LoadUI()
        {
            var recorderUi = new CommonInstruments.CommonRecorder.BranelorRecorderUI();
            recorderUi.DataContext = recorderViewModel;
            recorderViewModel.IsMultiwell = GetNumberOfMultiwellArrays() > 1;

            recorderUi.StreamInfoCtrl.DataContext = recorderViewModel.StreamInfoCtrlViewModel;

            return recorderUi;
        }

        /// <summary>
        /// An explicitly supplied name is not accepted, and every call throws.
        /// </summary>
        public override void SetOriginalFileName(string originalFileName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// SetElementValue creates or replaces the child element. For example, a settings file
        /// "C:\data\run1.xml" gives "run1".
        /// </summary>
        protected override void SetOriginalFileNameInExperimentElement(XElement experimentElement)
        {
            experimentElement.SetElementValue("OriginalFileName", System.IO.Path.GetFileNameWithoutExtension(settingsFile));
        }
    }
}
