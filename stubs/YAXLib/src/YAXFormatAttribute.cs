// Stand-in for YAXLib's YAXFormatAttribute (YAXLib is not served by any registry here).
using System;

namespace YAXLib
{
    /// <summary>
    /// The format string a member's value is written with (for instance "O" for dates).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class YAXFormatAttribute : Attribute
    {
        public YAXFormatAttribute(string format)
        {
            Format = format;
        }

        public string Format { get; }
    }
}
