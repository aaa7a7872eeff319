/*
 * Round-trip tests for the calibration file writer and reader: each test writes a file with
 * CalibWriter into a temporary directory of its own, reads it with CalibReader and checks what
 * comes back. WriteCalibFile builds one device with one headstage holding one channel, and the
 * tests reuse it to write, rewrite or damage a file. xUnit runs the constructor before each test
 * and Dispose after it, so the directory and everything in it is gone before the next test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GrapheneCalibIO;
using Xunit;

namespace Tests
{
    public class GrapheneCalibIOTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives the GUID as 32 hex digits with no hyphens, so each test instance
        /// gets a directory name of its own.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "calib-" + Guid.NewGuid().ToString("N"));

        public GrapheneCalibIOTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Builds a single-valued measurement: unit and power-of-ten exponent go to the
        /// constructor, the integer through SetValue, so 8500 at exponent -6 with "V" means 0.0085
        /// V.
        /// </summary>
        private static Measurement Value(string unit, int exponent, int value)
        {
            var m = new Measurement(unit, exponent);
            m.SetValue(value);
            return m;
        }

        /// <summary>Writes a calibration file with one headstage of one channel for the given device.</summary>
        internal static IOResult WriteCalibFile(string dir, string fileName, ushort vendorID, ushort productID, string serialNumber)
        {
            var curve = new CalibrationCurve
            {
                VoltageValues = new Measurement("V", -3),
                Measured = new Measurement("digits", 0)
            };
            // Both lists hold the values at exponent -3 V and in raw digits, paired by index: -350
            // gives -0.35 V, read as -3275596 digits.
            curve.VoltageValues.SetValues(new List<int> { -350, 0, 350 });
            // The reading at 0 V, -408272, is the same number as the OffsetAdc set on the channel
            // below.
            curve.Measured.SetValues(new List<int> { -3275596, -408272, 2481020 });

            var channel = new Channel
            {
                ID = 7,
                CalibrationCurve = curve,
                ConversionFactor = Value("Ampere per Volt", -11, 10000000),
                OffsetCurrent = Value("A", -9, -37589498),
                OffsetVoltage = Value("V", -3, 3713),
                OffsetAdc = Value("digits", 0, -408272),
                ElectrodeVoltagePerDigit = Value("V", -9, -85472164)
            };

            var headstage = new Headstage
            {
                ID = 0,
                SerialNumber = "HS-" + serialNumber,
                NumberOfElectrodes = 16,
                CalibrationDate = new DateTime(2019, 6, 6),
                MicroVoltPerDigit = Value("V", -6, 8500),
                Channels = new List<Channel> { channel }
            };
            // These four measurements are not assigned here, only given values, so they belong to
            // the new Headstage itself.
            headstage.VD.SetValue(100);
            headstage.VS.SetValue(100);
            headstage.Vds.SetValue(-10);
            headstage.Vgs.SetValue(200);

            // The file name and directory are passed separately; the reader is built from the
            // joined path in one test and from the two parts in the others.
            var writer = new CalibWriter(fileName, dir)
            {
                Header = new Header { ProgramName = "Tests", ProgramVersion = "1.0" },
                Device = new Device { ProductName = "MEA", SerialNumber = serialNumber, VendorID = vendorID, ProductID = productID },
                Headstages = new Headstages()
            };
            writer.Headstages.HeadstageCalibrations.Add(headstage);
            return writer.Write();
        }

        [Fact]
        public void WrittenCalibrationFileReadsBackTheSameValues()
        {
            Assert.True(WriteCalibFile(_dir, "a.gcd", 7718, 50510, "03-00002-01-A").IsOk);

            var reader = new CalibReader(Path.Combine(_dir, "a.gcd"));
            var result = reader.Read();

            Assert.True(result.IsOk, result.Message);
            Assert.Equal("Tests", reader.Header.ProgramName);
            Assert.Equal("03-00002-01-A", reader.Device.SerialNumber);
            Assert.Equal(7718, reader.Device.VendorID);
            Assert.Equal(50510, reader.Device.ProductID);
            Assert.Equal(1, reader.Headstages.NumberOfHeadstages);
            // With a single headstage, the latest calibration update is that headstage's
            // CalibrationDate.
            Assert.Equal(new DateTime(2019, 6, 6), reader.GetLatestCalibrationUpdate());

            var headstage = reader.Headstages.HeadstageCalibrations[0];
            Assert.Equal("HS-03-00002-01-A", headstage.SerialNumber);
            Assert.Equal(16, headstage.NumberOfElectrodes);
            Assert.Equal(8500, headstage.MicroVoltPerDigit.Value);
            Assert.Equal(-10, headstage.Vds.Value);
            Assert.Equal(200, headstage.Vgs.Value);

            var channel = Assert.Single(headstage.Channels);
            Assert.Equal(7, channel.ID);
            Assert.Equal(new[] { -350, 0, 350 }, channel.CalibrationCurve.VoltageValues.Values);
            Assert.Equal(new[] { -3275596, -408272, 2481020 }, channel.CalibrationCurve.Measured.Values);
            // The unit was written as the string "Ampere per Volt" and comes back as the enum
            // member, so this also checks the mapping from text to enum.
            Assert.Equal(Measurement.EnUnit.AmperePerVolt, channel.ConversionFactor.Unit);
            Assert.Equal(-11, channel.ConversionFactor.Exponent);
            Assert.Equal(-408272, channel.OffsetAdc.Value);
            Assert.Equal(-85472164, channel.ElectrodeVoltagePerDigit.Value);
            Assert.Equal(-9, channel.ElectrodeVoltagePerDigit.Exponent);
        }

        [Fact]
        public void HeadstageWithoutChannelsReadsBackWithTheHeadstageAfterIt()
        {
            WriteCalibFile(_dir, "a.gcd", 7718, 50510, "1");
            // The headstage read back here, serial "HS-1", is reused as the second headstage of
            // b.gcd.
            var calibrated = new CalibReader("a.gcd", _dir);
            calibrated.Read();
            // The headstage with no channels comes first, so the checks below show that it neither
            // takes the following headstage's channel nor hides that headstage.
            var empty = new Headstage { ID = 1, SerialNumber = "HS-2", NumberOfElectrodes = 16, MicroVoltPerDigit = Value("V", -6, 8500), Channels = new List<Channel>() };
            foreach (var m in new[] { empty.VD, empty.VS, empty.Vds, empty.Vgs })
                m.SetValue(0);
            var writer = new CalibWriter("b.gcd", _dir) { Header = new Header(), Device = new Device { SerialNumber = "1" }, Headstages = new Headstages() };
            writer.Headstages.HeadstageCalibrations.Add(empty);
            writer.Headstages.HeadstageCalibrations.Add(calibrated.Headstages.HeadstageCalibrations[0]);
            Assert.True(writer.Write().IsOk);

            var reader = new CalibReader("b.gcd", _dir);
            var result = reader.Read();

            Assert.True(result.IsOk, result.Message);
            Assert.Equal(new[] { "HS-2", "HS-1" }, reader.Headstages.HeadstageCalibrations.Select(h => h.SerialNumber));
            Assert.Empty(reader.Headstages.HeadstageCalibrations[0].Channels);
            Assert.Equal(7, Assert.Single(reader.Headstages.HeadstageCalibrations[1].Channels).ID);
        }

        [Fact]
        public void DamagedCalibrationFileGivesAFailedResult()
        {
            WriteCalibFile(_dir, "a.gcd", 7718, 50510, "1");
            var path = Path.Combine(_dir, "a.gcd");
            // Appending an x right after every <Guid> tag changes the file so the reader is
            // expected to fail on it.
            File.WriteAllText(path, File.ReadAllText(path).Replace("<Guid>", "<Guid>x"));

            var result = new CalibReader("a.gcd", _dir).Read();

            Assert.False(result.IsOk);
            // The failure message begins with fixed text and the full path that Path.Combine
            // produced above.
            Assert.StartsWith("Error loading calibration file " + path, result.Message);
        }
    }
}
