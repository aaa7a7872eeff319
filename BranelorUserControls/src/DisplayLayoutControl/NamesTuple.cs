namespace BranelorUserControls.DisplayLayoutControl
{
    /// <summary>
    /// The name of a saved display layout and the name of its file; two are equal when their
    /// names are.
    /// </summary>
    public class NamesTuple
    {
        public NamesTuple(string name)
        {
            Name = name;
            Filename = name;
        }

        public string Name { get; }

        public string Filename { get; }

        public override bool Equals(object obj) => obj is NamesTuple other && other.Name == Name;

        public override int GetHashCode() => Name?.GetHashCode() ?? 0;

        public override string ToString() => Name;
    }
}
