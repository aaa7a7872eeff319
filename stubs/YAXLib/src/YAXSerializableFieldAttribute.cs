// Stand-in for YAXLib's YAXSerializableFieldAttribute (YAXLib is not served by any registry here).
using System;

namespace YAXLib
{
    /// <summary>
    /// Marks a field or property, of any visibility, to be written when the class serializes
    /// attributed fields only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class YAXSerializableFieldAttribute : Attribute
    {
    }
}
