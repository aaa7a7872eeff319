using System;
using System.Linq;
using System.Windows;
using System.Collections.Generic;

namespace WelraTra.Helper
{
    public class ChannelLayout : IChannelLayout, IChannelLayoutDescription
    {
        private IChannelLayoutDescription channelLayoutDescription;
        private double[] rowOffsets;
        private double[] colOffsets;

        private Size channelViewport;
        private double separationGap = 0;

        /// <summary>
        /// Returns (rows, cols, cell index to (row, col)) for a near-square, row-major grid. Counts
        /// below 1 throw. Examples: 9 gives 3x3; 10 gives 3x4 with cell 7 at (1, 3); 13 gives 4x4.
        /// </summary>
        public static Tuple<int, int, Func<int, Tuple<int, int>>> OptimalRectangularGridMapping(int countOfCells)
        {
            if (countOfCells < 1)
                throw new ArgumentOutOfRangeException("Number of items that should be placed on the grid has to be greater than 1!!!");

            int smallerQuad = (int)Math.Floor(Math.Sqrt(countOfCells));

            if (smallerQuad * smallerQuad == countOfCells)
                return new Tuple<int, int, Func<int, Tuple<int, int>>>(smallerQuad, smallerQuad, (cellID) => new Tuple<int, int>(cellID / smallerQuad, cellID % smallerQuad));

            // One extra column is enough when count fits in q*(q+1), so the rows stay at q.
            if (countOfCells <= smallerQuad * (smallerQuad + 1))
                return new Tuple<int, int, Func<int, Tuple<int, int>>>(smallerQuad, smallerQuad + 1, (cellID) => new Tuple<int, int>(cellID / (smallerQuad + 1), cellID % (smallerQuad + 1)));

            return new Tuple<int, int, Func<int, Tuple<int, int>>>(smallerQuad + 1, smallerQuad + 1, (cellID) => new Tuple<int, int>(cellID / (smallerQuad + 1), cellID % (smallerQuad + 1)));
        }

        #region Channel Layout Description
        public ChannelLayout(int rows, int cols, Dictionary<int, List<Tuple<int, int>>> channelSlotLayout, Dictionary<int, String> channelDisplayNames = null)
        {
            channelLayoutDescription = new ChannelLayoutDescription(rows, cols, channelSlotLayout, channelDisplayNames);

            // Offsets stay all zero until MapToViewport fills them.
            rowOffsets = new double[rows];
            colOffsets = new double[cols];
        }

        public ChannelLayout(IChannelLayoutDescription channelLayoutDescription)
        {
            this.channelLayoutDescription = channelLayoutDescription;

            rowOffsets = new double[channelLayoutDescription.Rows];
            colOffsets = new double[channelLayoutDescription.Cols];
        }

        public int Rows { get { return channelLayoutDescription.Rows; } }
        public int Cols { get { return channelLayoutDescription.Cols; } }

        public List<int> Channels { get { return channelLayoutDescription.Channels; } }

        public string GetDisplayNameOfChannel(int channel) => channelLayoutDescription.GetDisplayNameOfChannel(channel);

        public bool ContainsChannel(int channel) => channelLayoutDescription.ContainsChannel(channel);

        public List<Tuple<int, int>> GetSlotOfChannel(int channel) => channelLayoutDescription.GetSlotOfChannel(channel);

        public int? GetChannelForSlot(int x, int y) => channelLayoutDescription.GetChannelForSlot(x, y);
        #endregion

        #region Helper
        /// <summary>
        /// Gap between adjacent rows and columns on the associated viewport.
        /// </summary>
        public double SeparationGap
        {
            get
            {
                return separationGap;
            }
            set
            {
                separationGap = value;
            }
        }
        public Size ChannelViewport { get { return channelViewport; } }

        /// <summary>
        /// Finds the offset of the channel on the associated viewport.
        /// </summary>
        /// <param name="channel">channel - the channel to find the offset of</param>
        /// <returns> Returns the (x,y) offset of the <paramref name="channel" />; <c>null</c>, if <paramref name="channel" /> does not exist.</returns>
        public List<Tuple<double, double>> GetOffsetOfChannelInViewport(int channel)
        {
            if (channelLayoutDescription.ContainsChannel(channel))
            {
                List<Tuple<int, int>> slotInfo = channelLayoutDescription.GetSlotOfChannel(channel);
                List<Tuple<double, double>> offsetInfo = new List<Tuple<double, double>>();

                foreach (var t in slotInfo)
                    offsetInfo.Add(new Tuple<double, double>(colOffsets[t.Item2], rowOffsets[t.Item1]));

                return offsetInfo;
            }

            return null;
        }

        /// <summary>
        /// Finds the channel associated with a respective point on the associated viewport.
        /// </summary>
        /// <param name="point">The coordinates of the viewport to find the channel for.</param>
        /// <returns>Returns the number of the channel; <c>null</c>, if no channel could be found for the given parameters.</returns>
        public int? GetChannelForViewPortLocation(Point point)
        {
            // Vertical Bounds
            if (!(point.Y < (rowOffsets[rowOffsets.Length - 1] + channelViewport.Height)))
                return null;

            // Horizontal Bounds
            if (!(point.X < (colOffsets[colOffsets.Length - 1] + channelViewport.Width)))
                return null;

            int y;

            // Advance while the next row starts strictly before the point. A point in a gap or
            // exactly on the next row's start stays in the previous row. With offsets 0, 36, 71, Y
            // = 50 gives row 1.
            for (y = 0; y + 1 < rowOffsets.Length && rowOffsets[y + 1] < point.Y; y++) ;

            int x;

            for (x = 0; x + 1 < colOffsets.Length && colOffsets[x + 1] < point.X; x++) ;

            // The description takes (row, col), so y goes first.
            return channelLayoutDescription.GetChannelForSlot(y, x);
        }

        /// <summary>
        /// Returns a copy, so callers cannot alter the internal offsets.
        /// </summary>
        public List<double> GetRowOffsetsInViewport()
        {
            List<double> reval = new List<double>();

            for (int i = 0; i < rowOffsets.Count(); i++)
                reval.Add(rowOffsets[i]);

            return reval;
        }

        public List<double> GetColumnOffsetsInViewport()
        {
            List<double> reval = new List<double>();

            for (int i = 0; i < colOffsets.Count(); i++)
                reval.Add(colOffsets[i]);

            return reval;
        }

        /// <summary>
        /// Maps the channel rows and colums to a viewport of given size.
        /// </summary>
        /// <param name="viewport">size of the viewport to map to to.</param>
        public void MapToViewport(Size viewport)
        {
            // Offsets and cell size change only here, so call again after changing SeparationGap
            // or the size, and before hit testing.
            channelViewport = new Size();
            channelViewport.Height = calculateRowColSize(viewport.Height, Rows, SeparationGap, rowOffsets);

            channelViewport.Width = calculateRowColSize(viewport.Width, Cols, SeparationGap, colOffsets);
        }

        private static double calculateRowColSize(double canvasSize, int rowOrCol, double separationGap, double[] offsetArray)
        {
            // The cell size is the space left after the gaps, split evenly and truncated. The
            // excess is what truncation dropped. Canvas 101, 3 rows, gap 5: 91 / 3 gives 30, with
            // excess 1.
            double sizeWithoutGaps = canvasSize - (rowOrCol - 1) * separationGap;

            double cellSize = Math.Truncate(sizeWithoutGaps / rowOrCol);
            double excess = sizeWithoutGaps - rowOrCol * cellSize;

            calculateUniformOffsets(cellSize, separationGap, excess, offsetArray);
            return cellSize;
        }

        /// <summary>
        /// Calculates a uniform distribution of the row or column offsets.
        /// </summary>
        /// <param name="uniformDimension">Uniform height or width</param>
        /// <param name="intercell_offset">Gap between the cells</param>
        /// <param name="excess">remainder after uniform heights and gaps are calculated</param>
        /// <param name="offsetArray">An array containing the offsets of the rows or columns</param>
        private static void calculateUniformOffsets(double uniformDimension, double intercell_offset, double excess, double[] offsetArray)
        {
            // The first cell always starts at 0. While excess is positive, each step adds one more
            // unit, so leftover space goes to the earliest cells. In the example above the offsets
            // are 0, 36, 71.
            offsetArray[0] = 0;

            for (int rowOrColIndex = 1; rowOrColIndex < offsetArray.Count(); rowOrColIndex++)
            {
                if (excess > 0)
                {
                    offsetArray[rowOrColIndex] = offsetArray[rowOrColIndex - 1] + uniformDimension + intercell_offset + 1;
                    excess--;
                }
                else
                {
                    offsetArray[rowOrColIndex] = offsetArray[rowOrColIndex - 1] + uniformDimension + intercell_offset;
                }
            }
        }
        #endregion
    }
}
