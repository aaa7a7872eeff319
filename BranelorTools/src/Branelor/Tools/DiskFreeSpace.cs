using System;
using System.IO;
using System.Linq;

namespace Branelor.Tools
{
    /// <summary>
    /// Free space of the drive that holds a given directory.
    /// </summary>
    public static class DiskFreeSpace
    {
        /// <summary>
        /// Reads the free and total bytes of the drive holding <paramref name="directoryName"/>.
        /// On failure all three values are left at 0 and false is returned.
        /// </summary>
        public static bool GetDiskFreeSpaceEx(string directoryName, out long freeBytesAvailable, out long totalNumberOfBytes, out long totalNumberOfFreeBytes)
        {
            freeBytesAvailable = 0;
            totalNumberOfBytes = 0;
            totalNumberOfFreeBytes = 0;
            try
            {
                string fullPath = Path.GetFullPath(directoryName);
                // The drive is the ready drive with the longest root that the path starts with.
                DriveInfo drive = DriveInfo.GetDrives()
                    .Where(d => d.IsReady && fullPath.StartsWith(d.RootDirectory.FullName, StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(d => d.RootDirectory.FullName.Length)
                    .FirstOrDefault();
                if (drive == null)
                {
                    return false;
                }

                freeBytesAvailable = drive.AvailableFreeSpace;
                totalNumberOfBytes = drive.TotalSize;
                totalNumberOfFreeBytes = drive.TotalFreeSpace;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Free bytes available to the caller on the drive that holds <paramref name="directoryName"/>.
        /// When they cannot be read, a negative value that stays negative when the callers scale it
        /// to megabytes or gigabytes (long.MinValue).
        /// </summary>
        public static long GetAvailableFreeBytes(string directoryName)
        {
            return GetDiskFreeSpaceEx(directoryName, out long freeBytesAvailable, out _, out _) ? freeBytesAvailable : long.MinValue;
        }
    }
}
