namespace GalteLio.UserInteraction
{
    /// <summary>
    /// A unit of time offered to the user, with the number of nanoseconds it stands for.
    /// </summary>
    public class Unit
    {
        public Unit(string name, long nanoSeconds)
        {
            this.Name = name;
            this.NanoSeconds = nanoSeconds;
        }

        public string Name { get; }

        public long NanoSeconds { get; }
    }
}
