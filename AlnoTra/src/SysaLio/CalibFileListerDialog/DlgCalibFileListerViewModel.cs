/*
 * Lists the calibration files for one fixed device ID under a root directory, and turns the file
 * the user selects into channel rows. LoadTestData fills CalibFileInfos. Setting SelectedFileInfo
 * reads that file, rebuilds ChannelInfos from all headstages and raises one change notification.
 * SetConversionFactorsToOne reads the selected file again and sets each channel's conversion
 * factor to 1 on the objects it loads. It requires a selection to have been made.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using CalibFileHandling;
using GrapheneCalibIO;
using Branelor.DeviceTools;
using WpfTools.MVVM;

namespace AlnoTra.SysaLio.CalibFileListerDialog
{
    public class DlgCalibFileListerViewModel : ViewModelBase
    {
        private FileInfo selectedFileInfo;
        private readonly string _ge2100CalibrationFilePath;
        private readonly ObservableCollection<FileInfo> _calibFileInfos;
        private ChannelInfos channelInfos;
        private bool _ignoreConversionFactors;

        /// <summary>
        /// With an empty path, creating the directory in LoadTestData fails, and the catch there
        /// reports it in a message box.
        /// </summary>
        public DlgCalibFileListerViewModel() : this(string.Empty) { }
        public DlgCalibFileListerViewModel(string ge2100CalibrationFilePath)
        {
            _ge2100CalibrationFilePath = ge2100CalibrationFilePath;
            _calibFileInfos = new ObservableCollection<FileInfo>();

        }

        public ObservableCollection<FileInfo> CalibFileInfos => _calibFileInfos;


        public ChannelInfos ChannelInfos { get => channelInfos; set => channelInfos = value; }

        public FileInfo SelectedFileInfo
        {
            get => selectedFileInfo;
            set
            {
                selectedFileInfo = value;
                // A new ChannelInfos object is created on every set, so the view rebinds to it. A
                // null selection yields an empty channel list.
                ChannelInfos = new ChannelInfos();
                if (selectedFileInfo == null)
                {
                    ChannelInfos.Channels = new List<ChannelInfo>();
                    OnChanged(nameof(ChannelInfos));
                    return;
                }
                // The file is read on every selection, and any exception from reading it leaves
                // this setter uncaught.
                var hsCals = CalibFileHandling.FileSelector.GetFileData(new System.IO.FileInfo(selectedFileInfo.FilePath));
                ChannelInfos.Channels = new List<ChannelInfo>();

                // Channels from all headstages go into one flat list, with each row tagged by the
                // serial number of its headstage.
                foreach (var headstageCalibration in hsCals.HeadstageCalibrations)
                {
                    foreach (var channel in headstageCalibration.Channels)
                    {
                        ChannelInfos.Channels.Add(new ChannelInfo(headstageCalibration.SerialNumber, channel.ID, channel.ElectrodeVoltagePerDigit, channel.OffsetAdc, channel.CalibrationCurve));
                    }
                }

                OnChanged(nameof(ChannelInfos));
            }
        }


        public bool IgnoreConversionFactors { get => _ignoreConversionFactors; set => _ignoreConversionFactors = value; }

        public void LoadTestData()
        {
            // Only calibration files that match this vendor and product ID pair are listed.
            DeviceID deviceID = new DeviceID()
            {
                VendorID = 7718,
                ProductID = 50510
            };

            try
            {
                DirectoryInfo rootFileDirectory = new DirectoryInfo(_ge2100CalibrationFilePath);
                var calibrationFiles = FileSelector.GetFilesForDevice(rootFileDirectory, deviceID);
                // Entries are appended without clearing the collection first, so calling this
                // twice lists every file twice.
                foreach (var fileInfo in calibrationFiles)
                {
                    CalibFileInfos.Add(new FileInfo(fileInfo));
                }
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("Error loading files: " + e.Message);
            }
        }

        public void SetConversionFactorsToOne()
        {
            // If no file is selected, dereferencing selectedFileInfo throws. ChannelInfos is not
            // rebuilt by this method.
            var calibrations = CalibFileHandling.FileSelector.GetFileData(new System.IO.FileInfo(selectedFileInfo.FilePath));

            foreach (var headstageCalibration in calibrations.HeadstageCalibrations)
            {
                foreach (var channel in headstageCalibration.Channels)
                {
                    channel.ConversionFactor.SetValue(1);
                }
            }
        }
    }
}
