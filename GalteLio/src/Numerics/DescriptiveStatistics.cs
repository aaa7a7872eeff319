/*
 * Keeps a running count, mean, sum of squared deviations, minimum and maximum, so statistics can
 * be read at any time without storing the values. Init puts the count at zero and every other
 * field at NaN. The first Add(double) seeds the fields, and each later call updates them in place
 * with Welford's online method. The variance getters divide the accumulated sum by n - 1. Reset
 * returns to the empty state.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace GalteLio.Numerics
{
  public class DescriptiveStatistics
  {
    #region Fields & Properties

    private ulong n;
    private double mean;
    /// <summary>
    /// Holds the running sum of squared deviations from the mean, not the variance itself; the
    /// getters divide it by n - 1.
    /// </summary>
    private double variance;
    private double delta;
    private double minimum;
    private double maximum;

    /// <summary>
    /// The number of values used to compute the parameters
    /// </summary>
    public ulong Count
    {
      get
      {
        return n;
      }
    }

    /// <summary>
    /// The arithmetic mean 
    /// </summary>
    public double Mean
    {
      get
      {
        return mean;
      }
    }

    /// <summary>
    /// The unbiased sample statistics of the variances
    /// </summary>
    public double SampleVariance
    {
      get
      {
        // Fewer than two values would make the divisor n - 1 zero (or wrap to ulong.MaxValue at n
        // = 0), so NaN is returned instead.
        if (n < 2)
        {
          return double.NaN;
        }

        return variance / (n - 1);
      }
    }

    /// <summary>
    /// The sample standard deviation (sqrt of the sample variance)
    /// </summary>
    public double StandardDeviation
    {
      get
      {
        if (n < 2)
        {
          return double.NaN;
        }

        return System.Math.Sqrt(variance / (n - 1));
      }
    }

    /// <summary>
    /// The minimum value observed
    /// </summary>
    public double Minimum
    {
      get
      {
        return minimum;
      }
    }

    /// <summary>
    /// The maximum value observed
    /// </summary>
    public double Maximum
    {
      get
      {
        return maximum;
      }
    }

    #endregion


    #region Constructors

    public DescriptiveStatistics()
    {
      Init();
    }

    #endregion


    #region Methods

    public void Reset()
    {
      Init();
    }

    private void Init()
    {
      this.n = 0;
      // With no data, Mean, Minimum and Maximum all read NaN rather than a misleading zero.
      this.mean = this.variance = this.delta = this.minimum = this.maximum = double.NaN;
    }

    public void Add(IEnumerable<int> data)
    {
      // Count() enumerates the sequence, and a lazy source is enumerated again by the loop; each
      // int widens to double through Add(double).
      if (data.Count() == 0)
      {
        return;
      }
      else if (data.Count() == 1)
      {
        this.Add(data.FirstOrDefault());
        return;
      }


      foreach (int item in data)
      {
        this.Add(item);
      }
    }

    public void Add(double value)
    {
      // The first value sets the mean, minimum and maximum directly, with a zero sum of squares.
      if (n == 0)
      {
        this.n = 1;
        this.mean = value;
        this.delta = value;
        this.variance = 0;
        this.minimum = value;
        this.maximum = value;
      }
      else
      {
        this.n++;
        // Example: adding 2 then 4 gives n = 2, delta = 2 and mean = 3, then the sum grows by 2 *
        // (4 - 3) = 2, so SampleVariance = 2 / 1 = 2.
        delta = value - mean;
        mean += delta / n;
        // This must run after the mean update, because it multiplies the old deviation by the
        // deviation from the new mean.
        variance += delta * (value - mean);

        if (value > this.maximum)
        {
          this.maximum = value;
        }
        if (value < this.minimum)
        {
          this.minimum = value;
        }
      }
    }

    #endregion
  }
}
