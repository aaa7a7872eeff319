/*
 * Checks the WPF helper library without showing any window. A 2 × 3 channel layout is mapped onto
 * a 101 × 61 viewport, and cell sizes, offsets and hit tests are read back. The near-square grid
 * mapping is checked for several channel counts, a layout description with a slot beyond its size
 * is shown to be refused, and the bindable base is shown to report old and new values through its
 * own event arguments type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using WelraTra.Helper;
using WelraTra.WpfHelper.Databinding;
using WelraTra.WpfHelper.Events;
using Xunit;

namespace Tests
{
    public class WelraTraTests
    {
        private class Bindable : BindableObject
        {
            /// <summary>
            /// Exposes the protected change notification so the test can raise it directly.
            /// </summary>
            public void Change(string name, object oldValue, object newValue) => OnPropertyChanged(name, oldValue, newValue);
        }

        private static ChannelLayout TwoByThree()
        {
            // Channel 12 fills two cells of row 0, and cell (1, 0) and cell (1, 1) stay empty.
            var slots = new Dictionary<int, List<Tuple<int, int>>>
            {
                { 11, new List<Tuple<int, int>> { Tuple.Create(0, 0) } },
                { 12, new List<Tuple<int, int>> { Tuple.Create(0, 1), Tuple.Create(0, 2) } },
                { 21, new List<Tuple<int, int>> { Tuple.Create(1, 2) } },
            };
            return new ChannelLayout(2, 3, slots);
        }

        [Fact]
        public void ChannelLayoutMapsSlotsToViewportAndBack()
        {
            var layout = TwoByThree();
            layout.SeparationGap = 5;
            layout.MapToViewport(new Size(101, 61));

            Assert.Equal(new Size(30, 28), layout.ChannelViewport);
            Assert.Equal(new List<double> { 0, 36, 71 }, layout.GetColumnOffsetsInViewport());
            Assert.Equal(new List<double> { 0, 33 }, layout.GetRowOffsetsInViewport());
            Assert.Equal(new[] { Tuple.Create(36.0, 0.0), Tuple.Create(71.0, 0.0) }, layout.GetOffsetOfChannelInViewport(12));
            // (80, 40) lies in row 1, column 2, which belongs to channel 21.
            Assert.Equal(21, layout.GetChannelForViewPortLocation(new Point(80, 40)));
            Assert.Equal(12, layout.GetChannelForViewPortLocation(new Point(40, 10)));
            // (10, 40) lies in row 1, column 0, a cell no channel fills.
            Assert.Null(layout.GetChannelForViewPortLocation(new Point(10, 40)));
            // y = 61 is the viewport's bottom edge, outside every row.
            Assert.Null(layout.GetChannelForViewPortLocation(new Point(10, 61)));
            Assert.Null(layout.GetOffsetOfChannelInViewport(99));
            // With no names given, the display name is the channel id written as text.
            Assert.Equal("12", layout.GetDisplayNameOfChannel(12));
        }

        [Fact]
        public void GridMappingIsNearSquareAndRowMajor()
        {
            var nine = ChannelLayout.OptimalRectangularGridMapping(9);
            var ten = ChannelLayout.OptimalRectangularGridMapping(10);
            var thirteen = ChannelLayout.OptimalRectangularGridMapping(13);

            Assert.Equal((3, 3), (nine.Item1, nine.Item2));
            Assert.Equal((3, 4), (ten.Item1, ten.Item2));
            // The mapping is row-major with 4 columns, so index 7 falls in row 1, column 3.
            Assert.Equal(Tuple.Create(1, 3), ten.Item3(7));
            Assert.Equal((4, 4), (thirteen.Item1, thirteen.Item2));
            // A channel count of 0 has no grid and throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => ChannelLayout.OptimalRectangularGridMapping(0));
        }

        [Fact]
        public void LayoutDescriptionRefusesSlotsBeyondItsSize()
        {
            var slots = new Dictionary<int, List<Tuple<int, int>>> { { 1, new List<Tuple<int, int>> { Tuple.Create(0, 4) } } };

            // Column 4 lies outside a 3-column layout, and the constructor throws.
            Assert.Throws<IndexOutOfRangeException>(() => new ChannelLayoutDescription(2, 3, slots));
        }

        [Fact]
        public void BindableObjectHandsOldAndNewValueToListeners()
        {
            var bindable = new Bindable();
            var seen = new List<PropertyChangedEventArgs>();
            PropertyChangedEventHandler handler = (s, e) => seen.Add(e);
            bindable.PropertyChanged += handler;

            bindable.Change("Gain", 1, 2);
            bindable.PropertyChanged -= handler;
            // This change happens after the handler is removed, so only the first change is seen.
            bindable.Change("Gain", 2, 3);

            // The arguments are of the subtype that carries the old and new values.
            var args = Assert.IsType<PropertyChangedEventArgsWithValues>(Assert.Single(seen));
            Assert.Equal(("Gain", (object)1, (object)2), (args.PropertyName, args.OldValue, args.NewValue));
        }
    }
}
