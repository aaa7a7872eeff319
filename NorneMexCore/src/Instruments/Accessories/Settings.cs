using YAXLib;

namespace NorneMex.Core.Instruments.Accessories
{
    /// <summary>
    /// Base of all settings objects: a version and the XML string they are stored as.
    /// </summary>
    public class Settings
    {
        public int Version { get; set; }

        /// <summary>
        /// The settings as an XML string; by default YAXLib writes the public properties of the
        /// settings class.
        /// </summary>
        public virtual string GetXmlString()
        {
            return new YAXSerializer(GetType()).Serialize(this);
        }
    }
}
