/*
 * Accumulates integer sample arrays elementwise and reports their per-element mean and sample
 * standard deviation from running totals of values and of squared values. AddItem is the only way
 * to feed data and must be called at least once before GetMean or GetStdDeviation, since both read
 * total arrays that start null. In AverageLastN mode the last numberOfItems arrays are kept in a
 * ring buffer: each new array replaces the oldest one, and the oldest one's contribution is
 * subtracted from the totals. In SumUp mode the totals simply restart after every numberOfItems
 * arrays. Totals take the length of the first array added, and later arrays are read at those same
 * indices.
 */
using System;
using System.Collections.Generic;

namespace CommonInstruments.CommonSweeps
{
    public class Averager
    {
        //===============================================================================
		public Averager(AverageType averageType, int numberOfItems)
        {
            if (averageType == AverageType.Disabled)
            {
                throw new ArgumentException("AverageType must be != Disabled!");
            }

            // numberOfItems is the window length for AverageLastN and the block length for SumUp,
            // so it must be positive for index to ever reach it.
            if (numberOfItems <= 0)
            {
                throw new ArgumentException("NumberOfItems must be > 0!");
            }
            
            this.averageType = averageType;
            this.numberOfItems = numberOfItems;
            this.completed = false;
            this.index = 0;

            this.items = new List<int[]>();
        }
        //===============================================================================
		public void AddItem(int[] item)
		{
			switch (averageType)
			{
				case AverageType.Disabled:
					break;

				case AverageType.AverageLastN:
					// Once the window is full, index points at the oldest stored array, whose
					// values and squares are removed before the new array takes its slot; with
					// numberOfItems 3, the fourth call overwrites items[0] and the fifth
					// overwrites items[1].
					if (completed == true)
					{
						// remove last and add current item
						sum = SubtractArray(sum, items[index]);
						sumOfSquares = SubtractArray(sumOfSquares, ElementwiseSquare(items[index]));
						items[index] = item;
					}
					else
					{
						// just add item, because we are not full, yet
						items.Add(item);
					}

					break;

				case AverageType.SumUp:
					// completed here means the previous call finished a block, and index has
					// already wrapped to 0, so clearing the totals makes this array the first of a
					// new block.
					if (completed == true)
					{
						// reset sum and start again
					    sum = null;
                        sumOfSquares = null;
						completed = false;
					}
					break;

				default:
					break;
			}

            // The first array after construction or after a SumUp reset seeds the totals, widened
            // to long; later arrays are added elementwise.
            sum = (sum == null) ?
                Array.ConvertAll(item, e => (long)e) :
                AddArray(sum, item);

            sumOfSquares = (sumOfSquares == null) ?
                ElementwiseSquare(item) :
                AddArray(sumOfSquares, ElementwiseSquare(item));

            index++;

			// Wrapping to 0 gives the next ring-buffer slot to overwrite and makes
			// GetNumberOfSamples switch to numberOfItems.
			if (index == numberOfItems)
			{
				index = 0;
				completed = true;
			}
		}
        //---------------------------------------------------------------------------------
        public long[] GetMean()
        {
            // Each running total is divided by the current count with integer division, so totals
            // {7} over 2 samples give {3}.
            var num = GetNumberOfSamples();

            long[] products = new long[sum.Length];
            for (int i = 0; i < sum.Length; i++)
            {
                products[i] = (int)(sum[i] / num);
            }

            return products;
        }
        //---------------------------------------------------------------------------------
        public long[] GetStdDeviation(long[] average)
        {
            // average should come from GetMean on the same state, since it is combined with the
            // current count and sum of squares.
            var num = GetNumberOfSamples();

            if (num == 1)
            {
                // Can not compute StdDev with 1 sample
                return new long[sumOfSquares.Length];
            }

            long[] products = new long[sumOfSquares.Length];
            for (int i = 0; i < sumOfSquares.Length; i++)
            {
                // Sample deviation from running sums is sqrt((Σx² − n·mean²)/(n − 1)); for arrays
                // {2} and {4}, Σx² is 20 and the mean is 3, so (20 − 18)/1 is 2, and sqrt gives
                // 1.41, stored as 1.
                products[i] = (int)Math.Sqrt((double)(sumOfSquares[i] - num * average[i] * average[i]) / (num - 1));
            }

            return products;
        }
        //---------------------------------------------------------------------------------
        public int GetNumberOfSamples()
        {
            // Before the first wrap the count is the number of arrays added; afterwards it stays
            // at numberOfItems, and in SumUp it stays there until the next AddItem starts a new
            // block.
            return completed ? numberOfItems : index;
        }
        //---------------------------------------------------------------------------------
        private static long[] AddArray(long[] fst, int[] snd)
        {
            // The result length follows fst, the running total, and snd is read at the same
            // indices.
            long[] ret = new long[fst.Length];

            for (int i = 0; i < fst.Length; i++)
            {
                ret[i] = fst[i] + snd[i];
            }
            return ret;
        }
        //---------------------------------------------------------------------------------
        private static long[] SubtractArray(long[] fst, int[] snd)
        {
            long[] ret = new long[fst.Length];

            for (int i = 0; i < fst.Length; i++)
            {
                ret[i] = fst[i] - snd[i];
            }
            return ret;
        }
        //---------------------------------------------------------------------------------
        private static long[] AddArray(long[] fst, long[] snd)
        {
            long[] ret = new long[fst.Length];

            for (int i = 0; i < fst.Length; i++)
            {
                ret[i] = fst[i] + snd[i];
            }
            return ret;
        }
        //---------------------------------------------------------------------------------
        private static long[] SubtractArray(long[] fst, long[] snd)
        {
            long[] ret = new long[fst.Length];

            for (int i = 0; i < fst.Length; i++)
            {
                ret[i] = fst[i] - snd[i];
            }
            return ret;
        }
        //---------------------------------------------------------------------------------
        private static long[] ElementwiseSquare(int[] x)
        {
            long[] ret = new long[x.Length];
            for (int i = 0; i < x.Length; i++)
            {
                // Both operands are widened before multiplying, so each square is computed in 64
                // bits.
                ret[i] = (long)x[i] * (long)x[i];
            }
            return ret;
        }
        //===============================================================================
        #region public members
        public bool IsCompleted => completed;
        #endregion
        //===============================================================================
        #region private members
        readonly AverageType averageType;
        readonly int numberOfItems;
        bool completed;
        /// <summary>
        /// Next ring-buffer slot, which is also the count of arrays added since the last wrap.
        /// </summary>
        int index;
        /// <summary>
        /// Filled only in AverageLastN mode, and holds at most numberOfItems arrays.
        /// </summary>
        readonly List<int[]> items;
        /// <summary>
        /// Null until the first AddItem, and cleared by a SumUp reset until the same call reseeds
        /// it.
        /// </summary>
        long[] sum;
                long[] sumOfSquares;
        #endregion
        //===============================================================================
    }
}
