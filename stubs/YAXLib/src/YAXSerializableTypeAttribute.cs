// Stand-in for YAXLib's YAXSerializableTypeAttribute (YAXLib is not served by any registry here).
using System;

namespace YAXLib
{
    /// <summary>
    /// Chooses which members of the class are written.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class YAXSerializableTypeAttribute : Attribute
    {
        public YAXSerializationFields FieldsToSerialize { get; set; }
    }
}
