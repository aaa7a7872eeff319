// Stand-in for YAXLib's YAXDictionaryAttribute (YAXLib is not served by any registry here).
using System;

namespace YAXLib
{
    /// <summary>
    /// Names the element of each key/value pair of a dictionary member and of its key and value,
    /// and says whether key and value are written as attributes or as elements.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class YAXDictionaryAttribute : Attribute
    {
        public string EachPairName { get; set; }

        public string KeyName { get; set; }

        public string ValueName { get; set; }

        public YAXNodeTypes SerializeKeyAs { get; set; } = YAXNodeTypes.Element;

        public YAXNodeTypes SerializeValueAs { get; set; } = YAXNodeTypes.Element;
    }
}
