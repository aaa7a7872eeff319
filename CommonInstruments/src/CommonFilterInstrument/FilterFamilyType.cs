/*
 * Describes filter bands by their cutoff frequencies, and maps each filter family enum value to a
 * small view-model object that says whether downsampling applies and how the family is shown. The
 * factory turns a FamilyType into one of the four concrete family classes. Those classes compare
 * equal by FamilyType alone, so separately created instances for the same family count as equal.
 */
using System;
using Branelor.DspFilterNet;

namespace CommonInstruments.CommonFilterInstrument
{
    public class FilterBandVM
    {
        public string Name { get; }
        public decimal LowerCutoffFrequency { get; }
        public decimal UpperCutoffFrequency { get; }
        /// <summary>
        /// Midpoint of the two cutoffs: for 100 and 300 Hz this gives 200, and Bandwidth gives 300
        /// - 100 = 200.
        /// </summary>
        public decimal CentralFrequency => (LowerCutoffFrequency + UpperCutoffFrequency) / 2;
        public decimal Bandwidth => UpperCutoffFrequency - LowerCutoffFrequency;

        public FilterBandVM(string name, decimal lowerCutoffFrequency, decimal upperCutoffFrequency)
        {
            Name = name;
            LowerCutoffFrequency = lowerCutoffFrequency;
            UpperCutoffFrequency = upperCutoffFrequency;
        }

        /// <summary>
        /// Both the derived CentralFrequency and the Bandwidth must lie within the same tolerance.
        /// For a 100-300 Hz band, IsCompatible(205, 195, 10) is true because both differences are
        /// 5. Without a sensitivity the tolerance is zero, so only exact matches pass.
        /// </summary>
        public bool IsCompatible(decimal centralFrequency, decimal bandwidth, decimal? sensitivity = null)
        {
            if (sensitivity != null)
                return (Math.Abs(centralFrequency - CentralFrequency) <= sensitivity &&
                        Math.Abs(bandwidth - Bandwidth) <= sensitivity);
            return (Math.Abs(centralFrequency - CentralFrequency) <= 0.0M &&
                    Math.Abs(bandwidth - Bandwidth) <= 0.0M);
        }

        public override string ToString()
        {
            // Formats with en-US so the decimal separator is always a dot, e.g. "Low (100.5 - 300
            // Hz)", whatever the current culture is.
            return Name + " (" + LowerCutoffFrequency.ToString(System.Globalization.CultureInfo.CreateSpecificCulture("en-US")) + " - " +
                   UpperCutoffFrequency.ToString(System.Globalization.CultureInfo.CreateSpecificCulture("en-US")) + " Hz)";
        }
    }

    public abstract class FilterFamilyTypeVM
    {
        public abstract FamilyType Type { get; }
        public abstract bool IsDownSamplingApplicable { get; }

        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }
            // Equality rests only on Type, matching GetHashCode below, so instances work as
            // dictionary keys and are found in lists by family.
            if (!(obj is FilterFamilyTypeVM fftvm))
            {
                return false;
            }
            return Type == fftvm.Type;
        }

        public bool Equals(FilterFamilyTypeVM vm)
        {
            if (vm == null)
            {
                return false;
            }
            return Type == vm.Type;
        }

        public override int GetHashCode()
        {
            return Type.GetHashCode();
        }
    }

    public static class FilterFamilyTypeVmFactory
    {
        /// <summary>
        /// FamilyType values other than the four handled here give null, so callers must check the
        /// result.
        /// </summary>
        public static FilterFamilyTypeVM GetFilterFamilyTypeVM(FamilyType filterType)
        {
            switch (filterType)
            {
                case FamilyType.Bessel:
                    return new Bessel();
                case FamilyType.Butterworth:
                    return new Butterworth();
                case FamilyType.ChebyshevTypeI:
                    return new ChebyshevTypeI();
                case FamilyType.Notch:
                    return new Notch();
                default:
                    return null;
            }
        }
    }

    public class Bessel : FilterFamilyTypeVM
    {
        public override FamilyType Type => FamilyType.Bessel;
        public override bool IsDownSamplingApplicable => true;

        public override string ToString()
        {
            return "Bessel";
        }
    }

    public class Butterworth : FilterFamilyTypeVM
    {
        public override FamilyType Type => FamilyType.Butterworth;
        public override bool IsDownSamplingApplicable => true;

        public override string ToString()
        {
            return "Butterworth";
        }
    }

    public class ChebyshevTypeI : FilterFamilyTypeVM
    {
        public override FamilyType Type => FamilyType.ChebyshevTypeI;
        public override bool IsDownSamplingApplicable => true;

        public override string ToString()
        {
            return "Chebyshev Type I";
        }
    }

    public class Notch : FilterFamilyTypeVM
    {
        public override FamilyType Type => FamilyType.Notch;
        /// <summary>
        /// Notch is the only family here that reports downsampling as not applicable.
        /// </summary>
        public override bool IsDownSamplingApplicable => false;

        public override string ToString()
        {
            return "Notch";
        }
    }
}
