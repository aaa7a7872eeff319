/*
 * Writes display settings into a string with an XmlWriter and reads them back into a new object.
 * It checks that each stored voltage or time value selects the matching step of its range ladder.
 * Further tests step the voltage ladders and the time resolution by hand. The last test checks
 * that the display XAML's bindings name public members of their view models.
 */
using System.IO;
using System.Text;
using System.Xml;
using ExampleUserControls.DataAnalyzerDisplay;
using ExampleUserControls.Utilities;
using Xunit;

namespace Tests
{
    public class ExampleUserControlsTests
    {
        /// <summary>
        /// Write and Read only need an XmlWriter and an XmlReader, so a StringBuilder round trip is
        /// enough. The using block flushes and closes the writer before its text is read.
        /// </summary>
        private static DataAnalyzerDisplaySettings RoundTrip(DataAnalyzerDisplaySettings settings)
        {
            var text = new StringBuilder();
            using (var writer = XmlWriter.Create(text))
                settings.Write(writer);
            var read = new DataAnalyzerDisplaySettings();
            using (var reader = XmlReader.Create(new StringReader(text.ToString())))
                read.Read(reader);
            return read;
        }

        [Fact]
        public void DisplaySettingsComeBackWithTheirRangesSelected()
        {
            var settings = new DataAnalyzerDisplaySettings
            {
                IsMaxTraceVisible = false,
                OverviewLowerVoltageRange = -20000,
                OverviewUpperVoltageRange = 500,
                ZoomLowerVoltageRange = -5,
                ZoomUpperVoltageRange = 2000000,
                OverviewXAxisRange = 60,
                ZoomXAxisRange = 3600
            };

            var read = RoundTrip(settings);

            Assert.False(read.IsMaxTraceVisible);
            // IsMinTraceVisible was never set and comes back true, while the cleared max trace
            // stays false.
            Assert.True(read.IsMinTraceVisible);
            Assert.Equal("-20 mV", read.LowerVoltageRanges.ActualDescription);
            Assert.Equal("+500 µV", read.UpperVoltageRanges.ActualDescription);
            // The zoom ranges are checked by their value in microvolts, here -5 and 2000000,
            // rather than by description.
            Assert.Equal(-5, read.ZoomLowerVoltageRanges.ActualValueInMicroVolt);
            Assert.Equal(2000000, read.ZoomUpperVoltageRanges.ActualValueInMicroVolt);
            // OverviewXAxisRange is in seconds, so 60 selects the 1 min step.
            Assert.Equal("1 min", read.TimeResolutionInterval.ActualDescription);
            Assert.Equal(3600m, read.ZoomTimeResolutionInterval.ActualValueInSeconds);
        }

        [Fact]
        public void ValuesOutsideTheLaddersKeepTheDefaultSelection()
        {
            var read = RoundTrip(new DataAnalyzerDisplaySettings { OverviewLowerVoltageRange = -123, OverviewXAxisRange = 7 });

            // -123 µV and 7 s match no step, so the selections stay at -100000 µV and 10 s.
            Assert.Equal(-100000, read.LowerVoltageRanges.ActualValueInMicroVolt);
            Assert.Equal(10m, read.TimeResolutionInterval.ActualValueInSeconds);
        }

        [Fact]
        public void VoltageRangesStepAlongTheirLadderAndStopAtItsEnds()
        {
            // From -2 µV one step up gives -1 µV, and the step after that gives +1 µV.
            var lower = new LowerVoltageRanges(-2);
            lower++;
            Assert.Equal("-1 µV", lower.ActualDescription);
            lower++;
            Assert.Equal(1, lower.ActualValueInMicroVolt);

            var upper = new UpperVoltageRanges(-2000000);
            // At -2 V, the bottom of this ladder, HasPredecessor is false, and decrementing leaves
            // -2 V in place instead of throwing.
            Assert.False(upper.HasPredecessor);
            upper--;
            Assert.Equal("-2 V", upper.ActualDescription);
        }

        [Fact]
        public void TimeResolutionIsSelectedByDescription()
        {
            var interval = new DataAnalyzerDisplayTimeResolutionInterval();
            // A known description moves the selection to it, 5 min giving 300 s. An unknown one
            // such as 3 min leaves the selection at 5 min.
            interval.SelectTimeRange("5 min");
            Assert.Equal(300m, interval.ActualValueInSeconds);
            interval.SelectTimeRange("3 min");
            Assert.Equal("5 min", interval.ActualDescription);
            // Three increments from 5 min end at 2 h, the top of the ladder, where HasSuccessor is
            // false.
            interval.Increment();
            interval.Increment();
            interval.Increment();
            Assert.Equal("2 h", interval.ActualDescription);
            Assert.False(interval.HasSuccessor);
        }

        /// <summary>
        /// Each binding of the data analyzer's display names a public member of its view model; the
        /// overview's tiles bind to the parameter display view model.
        /// </summary>
        [Theory]
        [InlineData("ExampleUserControls/src/DataAnalyzerDisplay/DataAnalyzerDisplay.xaml", "ExampleUserControls.DataAnalyzerDisplay.DataAnalyzerDisplayViewModel, ExampleUserControls", null)]
        [InlineData("ExampleUserControls/src/DataAnalyzerDisplay/DataAnalyzerOverviewDisplay.xaml", "ExampleUserControls.DataAnalyzerDisplay.DataAnalyzerOverviewDisplayViewModel, ExampleUserControls", "ExampleUserControls.DataAnalyzerDisplay.DataAnalyzerParameterDisplayViewModel, ExampleUserControls")]
        public void DisplayBindingsNamePublicMembersOfTheirViewModels(string xaml, string viewModel, string itemType)
        {
            // AlnoTraTests.AssertBindingsNameMembers gets the XAML path, the view model's
            // assembly-qualified type name and, for the overview, the item type its tiles bind to.
            AlnoTraTests.AssertBindingsNameMembers(xaml, viewModel, itemType);
        }
    }
}
