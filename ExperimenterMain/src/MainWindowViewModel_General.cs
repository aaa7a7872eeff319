/*
 * Allows saving and connection editing only when an instrument control exists, and for saving only
 * when it holds at least one instrument, and only while acquisition has not started. Builds the
 * main window title from the program name, the 1-based instance number and the current file name,
 * and records that name as the current rack file.
 */
using System.Timers;
using Branelor.DeviceTools;
using GalteLio.InstrumentManagement;
using NorneMex.Core.Streams;
using NorneMex.Core.Ports;
using Branelor.Tools;
using WpfTools;
using System.Windows;
using Syncfusion.Windows.Tools.Controls;
using Syncfusion.Windows.Diagram;
using GalteLio.IPC.VideoSync;
using AlnoTra.SysaLio;
using CommonInstruments.CommonRecorder;
using CommonGui;
using NorneMex.Core.Streams;
using StdMessageBox = WpfTools.StandardMessageBoxes;
using GalteLio.InstrumentManagement;
using System.Windows.Controls;
using System.Windows.Threading;
using NorneMex.Core.Instruments.Contracts;

namespace ExperimenterMain
{
	partial class MainWindowViewModel
	{
        /// <summary>
        /// Connection properties can be edited only while acquisition has not started.
        /// </summary>
        private bool CanEditConnectionProperty(object parameter)
        {
            if (instrumentControl == null)
                return false;

            if (instrumentControl.IsDataAcquisitionStarted)
                return false;

            return true;
        }

        public override void SetTitle(string fileName, string fileDescription)
        {
            // Instance indexes start at 0 but are shown from 1, so index 0 gives "(Instance: 1)".
            string title = appSettings.ProgramName + " (Instance: " + (InstanceIndex + 1).ToString() + ")";

            // A null or empty file name leaves only the program name and instance.
            if (fileName != null && fileName.Length > 0)
            {
                title = title + " - " + fileName;
            }

            Application.Current.MainWindow.Title = title;
            // HandleSaveExperimentAsEvent checks this name after the save dialog.
            currentRackFileName = fileName;
            currentRackFileDescription = fileDescription;
        }

        /// <summary>
        /// Needs at least one instrument and is refused once acquisition has started or when no
        /// instrument control exists.
        /// </summary>
        private bool CanSaveExperimentFile(object parameter = null)
        {
            if (instrumentControl == null)
                return false;

            if (instrumentControl.GetNumberOfInstruments() > 0)
                return !instrumentControl.IsDataAcquisitionStarted;

            return false;
        }

        private void HandleSaveExperimentAsEvent(object parameter)
        {
            LoadSaveExperiment.DlgSaveExperimentFileName dlg = new LoadSaveExperiment.DlgSaveExperimentFileName();
            var (doSaveExperimentFile, fileDescription) = CheckDoSaveExperiment(dlg, ApplicationSettings.ConfigurationFilePath, ExperimentSetupFileExtension);

            // A confirmed name has set the current rack file name, so this check skips only a
            // cancelled save.
            if (doSaveExperimentFile && currentRackFileName != string.Empty)
            {
                NewCommandExecute(fileDescription, ExperimentSetupFileExtension);
            }
        }

        /// <summary>
        /// Uses the same rule as CanSaveExperimentFile.
        /// </summary>
        private bool CanSaveExperimentAs(object parameter)
        {
            if (instrumentControl == null)
                return false;

            if (instrumentControl.GetNumberOfInstruments() > 0)
                return !instrumentControl.IsDataAcquisitionStarted;

            return false;
        }
    }
}
