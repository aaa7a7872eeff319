// Stand-in for YAXLib's YAXNodeTypes (YAXLib is not served by any registry here).
namespace YAXLib
{
    /// <summary>
    /// Whether a dictionary key or value is written as an XML attribute or as an element.
    /// </summary>
    public enum YAXNodeTypes
    {
        Attribute,
        Element
    }
}
