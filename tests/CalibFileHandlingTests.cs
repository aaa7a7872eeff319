/*
 * Checks that FileSelector lists only the calibration files in a folder that belong to one device,
 * using GrapheneCalibIOTests.WriteCalibFile to write them. Of a matching .gcd file, a .gcd file
 * for another product ID, a matching file with the .xml extension and a damaged .gcd file, only
 * the first is listed, with its serial number, update date and headstage read from it. GetFileData
 * reads the channels of a listed file and returns null for the damaged one.
 */
using System;
using System.IO;
using Branelor.DeviceTools;
using CalibFileHandling;
using Xunit;

namespace Tests
{
    public class CalibFileHandlingTests : IDisposable
    {
        /// <summary>
        /// The folder is created when each test instance is constructed and deleted with its
        /// contents in Dispose.
        /// </summary>
        private readonly DirectoryInfo _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "calib-" + Guid.NewGuid().ToString("N")));

        public void Dispose()
        {
            _dir.Delete(true);
        }

        [Fact]
        public void GetFilesForDeviceListsOnlyReadableFilesOfThatDevice()
        {
            GrapheneCalibIOTests.WriteCalibFile(_dir.FullName, "mine.gcd", 7718, 50510, "03-00002-01-A");
            GrapheneCalibIOTests.WriteCalibFile(_dir.FullName, "other.gcd", 7718, 50502, "03-00003-01-A");
            GrapheneCalibIOTests.WriteCalibFile(_dir.FullName, "mine.xml", 7718, 50510, "03-00004-01-A");
            // A .gcd file whose XML stops after the opening elements, so it cannot be parsed.
            File.WriteAllText(Path.Combine(_dir.FullName, "damaged.gcd"), "<BRANELOR_GrapheneProject><Header>");

            var files = FileSelector.GetFilesForDevice(_dir, new DeviceID { VendorID = 7718, ProductID = 50510 });

            var file = Assert.Single(files);
            Assert.Equal("mine.gcd", file.FileName);
            Assert.Equal("03-00002-01-A", file.SerialNumber);
            Assert.Equal(new DateTime(2019, 6, 6), file.LatestUpdate);
            var headstage = Assert.Single(file.HeadstageSerialNumbers);
            Assert.Equal("HS-03-00002-01-A", headstage.SerialNumber);
            Assert.Equal(-10, headstage.VDS);

            var data = FileSelector.GetFileData(new FileInfo(file.FilePath));
            Assert.Equal(7, Assert.Single(Assert.Single(data.HeadstageCalibrations).Channels).ID);
            Assert.Null(FileSelector.GetFileData(new FileInfo(Path.Combine(_dir.FullName, "damaged.gcd"))));
        }
    }
}
