using System;

namespace NorneMex.Utilities
{
    /// <summary>
    /// Converts between a Guid and the ints that carry it in an event's info.
    /// </summary>
    public static class GuidConverter
    {
        /// <summary>
        /// The Guid whose 16 bytes are the first four ints of <paramref name="info"/> (each in
        /// little-endian order); missing ints count as 0.
        /// </summary>
        public static Guid GuidFromIntArray(int[] info)
        {
            var bytes = new byte[16];
            for (int i = 0; i < 4 && i < info.Length; i++)
            {
                BitConverter.GetBytes(info[i]).CopyTo(bytes, i * 4);
            }

            return new Guid(bytes);
        }
    }
}
