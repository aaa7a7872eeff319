/*
 * Holds the four SCU headstage fields and round-trips them through XML. Write emits one ScuInfo
 * element with a Version attribute and one child element per field, and Read walks the same shape
 * back. Clear sets the defaults that both the parameterless constructor and Read start from.
 */
using System;
using System.Xml;

namespace Branelor.StimulationTool
{
    /// <summary>
    /// Which SCU headstage a list-mode pattern file was made for: multi-instance mode, headstage
    /// type, serial number and connector.
    /// </summary>
    public class ScuInfo
    {
        private const string name = "ScuInfo";
        /// <summary>
        /// Written as the Version attribute; Read does not inspect it.
        /// </summary>
        private const int writeVersion = 1;

        public ScuInfo()
        {
            Clear();
        }

        public ScuInfo(bool isScuMultiInstance, EnScuHeadstageId scuHeadstageId, string scuHeadstageSerialNumber, int scuConnectorIndex)
        {
            IsScuMultiInstance = isScuMultiInstance;
            ScuHeadstageId = scuHeadstageId;
            ScuHeadstageSerialNumber = scuHeadstageSerialNumber;
            ScuConnectorIndex = scuConnectorIndex;
        }

        public bool IsScuMultiInstance { get; set; }

        public EnScuHeadstageId ScuHeadstageId { get; set; }

        public string ScuHeadstageSerialNumber { get; set; }

        public int ScuConnectorIndex { get; set; }

        public void Clear()
        {
            IsScuMultiInstance = false;
            ScuHeadstageId = EnScuHeadstageId.NotConnected;
            ScuHeadstageSerialNumber = string.Empty;
            ScuConnectorIndex = 0;
        }

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            // bool.ToString gives True or False, which bool.Parse accepts on reading.
            writer.WriteElementString("IsScuMultiInstance", IsScuMultiInstance.ToString());
            // Written as the enum member name so that Enum.Parse can map it back.
            writer.WriteElementString("ScuHeadstageId", ScuHeadstageId.ToString());
            writer.WriteElementString("ScuHeadstageSerialNumber", ScuHeadstageSerialNumber);
            writer.WriteElementString("ScuConnectorIndex", ScuConnectorIndex.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads from the ScuInfo start tag the reader stands on up to its closing tag.
        /// </summary>
        public void Read(XmlReader reader)
        {
            // Starting from defaults means any field missing from the XML keeps its Clear value.
            Clear();
            // An empty ScuInfo element has no end tag, so reading on would run past it into the
            // following nodes.
            if (reader.IsEmptyElement)
                return;

            while (reader.Read())
            {
                // Stops on this element's own end tag, leaving the reader there for the caller.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                    break;
                // Empty child elements are skipped, so their fields keep the defaults set by
                // Clear.
                if (reader.NodeType != XmlNodeType.Element || reader.IsEmptyElement)
                    continue;
                switch (reader.Name)
                {
                    case "IsScuMultiInstance": IsScuMultiInstance = bool.Parse(reader.ReadString()); break;
                    // An unknown name makes Enum.Parse throw, and bad text makes bool.Parse or
                    // int.Parse throw; child elements with other names are ignored.
                    case "ScuHeadstageId": ScuHeadstageId = (EnScuHeadstageId)Enum.Parse(typeof(EnScuHeadstageId), reader.ReadString()); break;
                    case "ScuHeadstageSerialNumber": ScuHeadstageSerialNumber = reader.ReadString(); break;
                    case "ScuConnectorIndex": ScuConnectorIndex = int.Parse(reader.ReadString()); break;
                }
            }
        }
    }
}
