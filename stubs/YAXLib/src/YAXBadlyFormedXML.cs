// Stand-in for YAXLib's YAXBadlyFormedXML (YAXLib is not served by any registry here).
using System;

namespace YAXLib
{
    /// <summary>
    /// The input is not well-formed XML.
    /// </summary>
    public class YAXBadlyFormedXML : YAXException
    {
        public YAXBadlyFormedXML(Exception innerException)
            : base("The input XML is not properly formed: " + innerException.Message, innerException)
        {
        }
    }
}
