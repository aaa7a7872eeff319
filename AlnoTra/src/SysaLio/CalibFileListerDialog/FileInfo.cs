/*
 * Wraps calibration file metadata and its headstage entries as view-model objects for display. The
 * FileInfo constructor turns each entry of the file's HeadstageSerialNumbers into a HeadstageInfo
 * and stores them in one HeadstageInfos list, which the dialog shows for the file. Its other
 * properties read straight through to the wrapped entry.
 */
using System;
using System.Collections.Generic;
using WpfTools.MVVM;

namespace AlnoTra.SysaLio.CalibFileListerDialog
{
    /// <summary>
    /// Wraps a calibration file entry for display and builds one HeadstageInfo for each headstage
    /// listed in the file.
    /// </summary>
    public class FileInfo : ViewModelBase
    {
        /// <summary>
        /// The wrapped entry is kept rather than copied, so FileName, FilePath, SerialNumber and
        /// LatestUpDate read its current values on every access.
        /// </summary>
        private readonly CalibFileHandling.CalibrationFileInfo _fileInfo;
        private readonly HeadstageInfos _headstageInfos;

        public FileInfo(CalibFileHandling.CalibrationFileInfo fileInfo)
        {
            _fileInfo = fileInfo;
            _headstageInfos = new HeadstageInfos();
            // Entries keep the file's order; an empty collection leaves Infos empty but not null.
            foreach (var hsInfo in fileInfo.HeadstageSerialNumbers)
            {
                _headstageInfos.Infos.Add(new HeadstageInfo(hsInfo));
            }
        }

        public string FileName => _fileInfo.FileName;
        public string FilePath => _fileInfo.FilePath;
        public string SerialNumber => _fileInfo.SerialNumber;
        /// <summary>
        /// Uses the default DateTime format of the current culture.
        /// </summary>
        public string LatestUpDate => _fileInfo.LatestUpdate.ToString();
        public HeadstageInfos HeadstageInfos => _headstageInfos;
    }

    public class HeadstageInfos : ViewModelBase
    {
        /// <summary>
        /// A plain List is exposed, so items added after binding raise no collection-change
        /// notification and a bound view is not told to refresh.
        /// </summary>
        public List<HeadstageInfo> Infos => _infos;

        private readonly List<HeadstageInfo> _infos;

        public HeadstageInfos()
        {
            _infos = new List<HeadstageInfo>();
        }
    }


    /// <summary>
    /// Immutable snapshot of one headstage entry, copied field by field when it is constructed.
    /// </summary>
    public class HeadstageInfo : ViewModelBase
    {

        private readonly string _serialNumber;
        private readonly int _numberOfElectrodes;
        private readonly DateTime _calibrationDate;
        private readonly int _vd;
        private readonly int _vs;
        private readonly int _vds;
        private readonly int _vgs;

        /// <summary>
        /// Each HeadstageFileInfo field is read once here, so later changes to hfi do not show.
        /// </summary>
        public HeadstageInfo(CalibFileHandling.HeadstageFileInfo hfi)
        {
            _serialNumber = hfi.SerialNumber;
            _numberOfElectrodes = hfi.NumberOfElectrodes;
            _calibrationDate = hfi.CalibrationDate;
            _vd = hfi.VD;
            _vs = hfi.VS;
            _vds = hfi.VDS;
            _vgs = hfi.VGS;
        }

        public string SerialNumber => _serialNumber;
        public int NumberOfElectrodes => _numberOfElectrodes;
        public DateTime CalibrationDate => _calibrationDate;
        public int VD => _vd;
        public int VS => _vs;
        public int Vds => _vds;
        public int Vgs => _vgs;
    }
}
