// Stand-in for YAXLib's YAXAttributeForClassAttribute (YAXLib is not served by any registry here).
using System;

namespace YAXLib
{
    /// <summary>
    /// A member of simple type is written as an attribute of its object's element.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class YAXAttributeForClassAttribute : Attribute
    {
    }
}
