using GrapheneCalibIO;
using Branelor.DeviceTools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CalibFileHandling
{
    public class FileSelector
    {
        /// <summary>
        /// Searches in the given folder for calib files (*.gcd files)
        /// and gathers information from the files that will be presented to the user.
        /// </summary>
        /// <exception cref="PathTooLongException"></exception>
        /// <exception cref="DirectoryNotFoundException"></exception>
        /// <exception cref="IOException"></exception>
        /// <exception cref="UnauthorizedAccessException"></exception>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="System.Security.SecurityException"></exception>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        /// <param name="di">Directory</param>
        /// <param name="devID">id of the device that is searched</param>
        public static List<CalibrationFileInfo> GetFilesForDevice(DirectoryInfo di, DeviceID devID)
        {
            List<CalibrationFileInfo> result = new List<CalibrationFileInfo>();

            // A missing folder gives an empty list rather than an error.
            if (di.Exists)
            {
                FileInfo[] fis = null;
                try
                {
                    // The pattern is matched by the file system, which also lets longer extensions
                    // such as ".gcdx" through, so the exact check below filters them again.
                    fis = di.GetFiles("*." + DataReader.CalibFileExtension);
                }
                catch (UnauthorizedAccessException)
                {
                }

                // Stays null when access to the folder is denied, so an unreadable folder yields
                // an empty list instead of an exception.
                if (fis != null)
                {
                    foreach (FileInfo fi in fis)
                    {
                        // Exact, case-sensitive comparison, so "x.GCD" is skipped even though the
                        // search pattern may have returned it.
                        if (fi.Extension == "." + DataReader.CalibFileExtension)
                        {
                            CalibrationFileInfo info = GetCalibrationFileInfo(fi, devID);
                            // Files that fail to read or belong to another device are left out
                            // silently; other exceptions from reading still propagate to the caller.
                            if (info != null)
                                result.Add(info);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads calib file and gathers its information.
        /// </summary>
        /// <param name="fi">file to open and analyze</param>
        /// <param name="devID">ID of device</param>
        /// <returns>information needed, null if file is not a valid file or not one of the device's vendor and product ID</returns>
        private static CalibrationFileInfo GetCalibrationFileInfo(FileInfo fi, DeviceID devID)
        {
            try
            {
                CalibReader reader = new CalibReader(fi.FullName);

                if (reader.Read().IsOk && reader.Device.VendorID == devID.VendorID && reader.Device.ProductID == devID.ProductID)
                {
                    CalibrationFileInfo result = new CalibrationFileInfo();
                    result.SerialNumber = reader.Device.SerialNumber;
                    result.FilePath = fi.FullName;

                    // Headstage data and update date are only gathered when headstages exist,
                    // leaving both properties null otherwise.
                    if (reader.Headstages.NumberOfHeadstages > 0)
                    {
                        result.LatestUpdate = reader.GetLatestCalibrationUpdate();
                        // Value is read on each voltage, so a headstage lacking any of them makes
                        // this throw rather than skip the file.
                        result.HeadstageSerialNumbers = new List<HeadstageFileInfo>(
                                reader.Headstages.HeadstageCalibrations.Select(
                                    i => new HeadstageFileInfo(
                                            i.SerialNumber,
                                            i.NumberOfElectrodes,
                                            i.CalibrationDate,
                                            i.VD.Value,
                                            i.VS.Value,
                                            i.Vds.Value,
                                            i.Vgs.Value)).ToList());
                    }

                    return result;
                }
                else
                {
                    return null;
                }
            }
            catch (NullReferenceException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the raw headstages of one file, or null when the file does not read as valid.
        /// </summary>
        public static Headstages GetFileData(FileInfo fi)
        {
            try
            {
                CalibReader reader = new CalibReader(fi.FullName);

                if (reader.Read().IsOk)
                {
                    return reader.Headstages;
                }
                else
                {
                    return null;
                }
            }
            catch (NullReferenceException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
