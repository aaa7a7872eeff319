namespace Branelor.InstrumentBase
{
    /// <summary>
    /// Base of the settings of a tool. While Notify is false, the settings announce no changes.
    /// Version holds the format version of the settings last read.
    /// </summary>
    public class Settings
    {
        public bool Notify { get; set; } = true;

        public int Version { get; set; }
    }
}
