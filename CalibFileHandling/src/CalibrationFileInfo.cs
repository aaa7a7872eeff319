/*
 * Holds what is known about one calibration file: its full path, with the file name and folder
 * derived from that path, the device serial number, the most recent calibration update and one
 * record per headstage. The headstage records are read-only, and their values are fixed when they
 * are built.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CalibFileHandling
{
    public class CalibrationFileInfo
    {
        public string FilePath { get; set; }

        /// <summary>
        /// Both derived properties are recomputed from FilePath on every read, so they follow any
        /// change to it.
        /// </summary>
        public string FileName => Path.GetFileName(this.FilePath);

        public string FileDirectory => Path.GetDirectoryName(this.FilePath);

        public DateTime? LatestUpdate { get; set; }

        public string SerialNumber { get; set; }

        /// <summary>
        /// This stays null unless assigned, because nothing here initializes it.
        /// </summary>
        public List<HeadstageFileInfo> HeadstageSerialNumbers { get; set; }
    }

    public class HeadstageFileInfo
    {
        public HeadstageFileInfo(
            string serialNumber,
            int numberOfElectrodes,
            DateTime calibDate,
            int vd,
            int vs,
            int vds,
            int vgs)
        {
            this.SerialNumber = serialNumber;
            this.NumberOfElectrodes = numberOfElectrodes;
            this.CalibrationDate = calibDate;
            this.VD = vd;
            this.VS = vs;
            this.VDS = vds;
            this.VGS = vgs;
        }

        public string SerialNumber { get; }

        public int NumberOfElectrodes { get; }

        public DateTime CalibrationDate { get; }

        public int VD { get; }

        public int VS { get; }

        public int VDS { get; }

        public int VGS { get; }
    }
}
