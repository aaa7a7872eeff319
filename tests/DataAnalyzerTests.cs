/*
 * Round-trips data analyzer settings through their XML string, checks what reading does with
 * values that cannot be parsed, and looks up binning times by interval. Each test builds its own
 * objects, so no state passes between them.
 */
using System;
using System.Collections.Generic;
using DataAnalyzer;
using Xunit;

namespace Tests
{
    public class DataAnalyzerTests
    {
        [Fact]
        public void SettingsComeBackFromTheirXml()
        {
            var settings = new DataAnalyzerSettings { BinningTime = 500, SelectedArray = 1, UserDefinedName = "Analyzer A", IsInstrumentWindowOpen = true };
            settings.DisplaySettings.IsPeakPeakTraceVisible = false;
            settings.DisplaySettings.OverviewUpperVoltageRange = 20000;

            var read = new DataAnalyzerSettings();
            read.FromXmlString(settings.GetXmlString());

            Assert.Equal(500, read.BinningTime);
            Assert.Equal(1, read.SelectedArray);
            Assert.Equal("Analyzer A", read.UserDefinedName);
            Assert.True(read.IsInstrumentWindowOpen);
            Assert.False(read.DisplaySettings.IsPeakPeakTraceVisible);
            // OverviewUpperVoltageRange is in microvolts, so 20000 comes back as the +20 mV step
            // of the upper voltage ranges.
            Assert.Equal("+20 mV", read.DisplaySettings.UpperVoltageRanges.ActualDescription);
        }

        [Fact]
        public void UnreadableValuesKeepTheBinningTimeAndResetTheArray()
        {
            var read = new DataAnalyzerSettings { SelectedArray = 2 };
            read.FromXmlString("<DataAnalyzerSettings Version=\"1\"><BinningTime>x</BinningTime><SelectedArray>y</SelectedArray></DataAnalyzerSettings>");

            // After the unreadable x, BinningTime reads 2000. After the unreadable y,
            // SelectedArray reads 0, not the 2 set before reading.
            Assert.Equal(2000, read.BinningTime);
            Assert.Equal(0, read.SelectedArray);
            // A negative array index is refused by the setter, not clamped.
            Assert.Throws<ArgumentOutOfRangeException>(() => read.SelectedArray = -1);
        }

        [Fact]
        public void BinningTimeIsFoundByItsInterval()
        {
            var times = new List<BinningTime> { new BinningTime(20, "20 ms"), new BinningTime(1000, "1 s") };

            Assert.Equal("1 s", BinningTime.GetFromTime(1000, times).ToString());
            // The lookup matches the exact interval: 30 lies between 20 and 1000 but matches
            // neither, so null comes back instead of the nearest entry.
            Assert.Null(BinningTime.GetFromTime(30, times));
        }
    }
}
