using System.Linq;

namespace AlnoTra.SysaLio.W2100VideoSync
{
    public static class W2100DigIO
    {
        /// <summary>
        /// Index -1 lies outside the 0 to 15 range of real lines, marking an input that is not set.
        /// </summary>
        private static readonly DigIn undefinedDigIn = new DigIn(DigInOutInfo.UndefinedChannel);
        /// <summary>
        /// Built once and shared, so code comparing lines by reference sees the same instances
        /// everywhere.
        /// </summary>
        private static readonly DigIn[] digInChannels = Enumerable.Range(0, 16).Select(x => new DigIn(x)).ToArray();
        private static readonly DigOut[] digOutChannels = Enumerable.Range(0, 16).Select(x => new DigOut(x)).ToArray();

        /// <summary>
        /// Special definition of an invalid dig input line.
        /// </summary>
        public static DigIn UndefinedDigIn => undefinedDigIn;

        /// <summary>
        /// Returns the list of all valid dig input signal lines of the W2100 device.
        /// </summary>
        public static DigIn[] DigInChannels => digInChannels;

        /// <summary>
        /// Returns the list of all valid dig output signal lines of the W2100 device.
        /// </summary>
        public static DigOut[] DigOutChannels => digOutChannels;
    }
}
