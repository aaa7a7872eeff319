using Branelor.DspFilterNet;

namespace CommonInstruments.CommonFilterInstrument
{
    /// <summary>
    /// A pass type offered in the filter instrument's view; instances of the same type are equal.
    /// </summary>
    public class FilterPassTypeVM
    {
        public FilterPassTypeVM(FilterType type, string name)
        {
            Type = type;
            Name = name;
        }

        public FilterType Type { get; }

        public string Name { get; }

        public override bool Equals(object obj)
        {
            return obj is FilterPassTypeVM other && other.Type == Type;
        }

        public override int GetHashCode()
        {
            return Type.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
