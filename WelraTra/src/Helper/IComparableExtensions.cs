namespace WelraTra.Helper {
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// Extended Methods for IComparable interfaces.
  /// </summary>
  internal static class IComparableExtensions {
    /// <summary>
    /// Dictionary of Delegates for extended methods. The keys are Types and the actual
    /// Value a Func which returns a Boolean if a given object is equal to the type assigned
    /// Value.
    /// </summary>
    private static readonly IDictionary<Type, Func<IComparable, bool>> isDefinedDelegates = new Dictionary<Type, Func<IComparable, bool>>() {
      { typeof(long), (x)      => IsLongDefined((long)x)},
      { typeof(int), (x)       => IsIntDefined((int)x) },
      { typeof(short), (x)     => IsShortDefined((short)x) },
      { typeof(SByte), (x)     => IsSByteDefined((SByte)x) },
      { typeof(ulong), (x)     => IsULongDefined((ulong)x) },
      { typeof(uint), (x)      => IsUIntDefined((uint)x) },
      { typeof(ushort), (x)    => IsUShortDefined((ushort)x) },
      { typeof(byte), (x)      => IsByteDefined((byte)x) },
      { typeof(decimal), (x)   => IsDecimalDefined((decimal)x) },
      { typeof(double), (x)    => IsDoubleDefined((double)x) },
      { typeof(float), (x)     => IsFloatDefined((float)x) },
      { typeof(DateTime), (x)  => IsDateTimeDefined((DateTime)x) }
    };

    /// <summary>
    /// Determines whether long is defined.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>True or False</returns>
    private static bool IsLongDefined(long value) {
      // The extreme values of each type are treated as "not defined", so they act as markers for a
      // missing value rather than as real data.
      return value != Int64.MinValue && value != Int64.MaxValue;
    }

    /// <summary>
    /// Determines whether int is defined.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>True or False</returns>
    private static bool IsIntDefined(int value) {
      return value != Int32.MinValue && value != Int32.MaxValue;
    }

    /// <summary>
    /// Determines whether short is defined.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>True or False</returns>
    private static bool IsShortDefined(short value) {
      return value != Int16.MinValue && value != Int16.MaxValue;
    }

    /// <summary>
    /// Determines whether S byte is defined.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>True or False</returns>
    private static bool IsSByteDefined(sbyte value) {
      return value != SByte.MinValue && value != SByte.MaxValue;
    }

    /// <summary>
    /// Determines whether U long is defined.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>True or False</returns>
    private static bool IsULongDefined(ulong value) {
      // For unsigned types MinValue is 0, so a value of zero counts as not defined.
      return value != UInt64.MinValue && value != UInt64.MaxValue;
    }

    /// <summary>
    /// Determines whether U int is defined.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>True or False</returns>
    private static bool IsUIntDefined(uint value) {
      return value != UInt32.MinValue && value != UInt32.MaxValue;
    }

    /// <summary>
    /// Determines whether U short is defined.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>True or False</returns>
    private static bool IsUShortDefined(ushort value) {
      return value != UInt16.MinValue && value != UInt16.MaxValue;
    }

    /// <summary>
    /// Determines whether byte is defined.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>True or False</returns>
    private static bool IsByteDefined(byte value) {
      return value != Byte.MinValue && value != Byte.MaxValue;
    }

    /// <summary>
    /// Determines whether decimal is defined.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>True or False</returns>
    private static bool IsDecimalDefined(decimal value) {
      return value != Decimal.MinValue && value != Decimal.MaxValue;
    }

    /// <summary>
    /// Determines whether double is defined.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>True or False</returns>
    private static bool IsDoubleDefined(double value) {
      // Infinity and NaN are not defined for double, in addition to the two extreme values.
      return value != Double.MinValue && value != Double.MaxValue && !Double.IsInfinity(value) && !Double.IsNaN(value);
    }

    /// <summary>
    /// Determines whether float is defined.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>True or False</returns>
    private static bool IsFloatDefined(float value) {
      // NaN is rejected; infinities are not checked here, so float infinity counts as defined.
      return value != Single.MinValue && value != Single.MaxValue && !Single.IsNaN(value);
    }

    /// <summary>
    /// Determines whether the Date is defined. (not min or max date)
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>True or False</returns>
    private static bool IsDateTimeDefined(DateTime value) {
      return value != DateTime.MinValue && value != DateTime.MaxValue;
    }
  }
}
