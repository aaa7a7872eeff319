// Stand-in for YAXLib's YAXAttributeMissingException (YAXLib is not served by any registry here).
namespace YAXLib
{
    /// <summary>
    /// An attribute that the type needs is not in the XML.
    /// </summary>
    public class YAXAttributeMissingException : YAXException
    {
        public YAXAttributeMissingException(string attributeName)
            : base("No attribute with the name '" + attributeName + "' is found")
        {
        }
    }
}
