// Stand-in for YAXLib's YAXElementMissingException (YAXLib is not served by any registry here).
namespace YAXLib
{
    /// <summary>
    /// An element that the type needs is not in the XML.
    /// </summary>
    public class YAXElementMissingException : YAXException
    {
        public YAXElementMissingException(string elementName)
            : base("No element with the name '" + elementName + "' is found")
        {
            ElementName = elementName;
        }

        public string ElementName { get; }
    }
}
