using System.Globalization;
using System.Xml;

namespace NorneMex.Core.Instruments.Accessories
{
    /// <summary>
    /// Base of the settings of an instrument: besides its own settings, the name the user gave the
    /// instrument and whether its window is open.
    /// </summary>
    public class InstrumentSettings : Settings
    {
        private const string ElementName = "InstrumentSettings";

        public InstrumentSettings()
        {
            UserDefinedName = string.Empty;
        }

        public string UserDefinedName { get; set; }

        public bool IsInstrumentWindowOpen { get; set; }

        /// <summary>
        /// Writes the settings of this base class as one element.
        /// </summary>
        protected void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(ElementName);
            writer.WriteAttributeString("UserDefinedName", UserDefinedName ?? string.Empty);
            writer.WriteAttributeString("IsInstrumentWindowOpen", IsInstrumentWindowOpen.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the element written by WriteXml: the reader moves to the next element, and if it is
        /// that element, its values are taken over.
        /// </summary>
        protected void ReadXml(XmlReader reader)
        {
            while (reader.NodeType != XmlNodeType.Element && reader.Read())
            {
            }

            if (reader.NodeType == XmlNodeType.Element && reader.Name == ElementName)
            {
                UserDefinedName = reader.GetAttribute("UserDefinedName") ?? string.Empty;
                if (bool.TryParse(reader.GetAttribute("IsInstrumentWindowOpen"), out bool isOpen))
                {
                    IsInstrumentWindowOpen = isOpen;
                }
            }
        }
    }
}
