using System.Xml;

namespace Branelor.InstrumentBase
{
    /// <summary>
    /// One site (electrode) of a layout: its hardware ID, name, position and grid cell.
    /// </summary>
    public class InfoSite
    {
        private const string name = "InfoSite";
        private const int writeVersion = 1;

        public int ID { get; set; }

        public string Name { get; set; }

        public int X { get; set; }

        public int Y { get; set; }

        public int GridX { get; set; }

        public int GridY { get; set; }

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            writer.WriteElementString("ID", ID.ToString());
            writer.WriteElementString("Name", Name ?? string.Empty);
            writer.WriteElementString("X", X.ToString());
            writer.WriteElementString("Y", Y.ToString());
            writer.WriteElementString("GridX", GridX.ToString());
            writer.WriteElementString("GridY", GridY.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads on from the current position up to and including the next closing InfoSite
        /// element, so that several sites can be read one after the other.
        /// </summary>
        public void Read(XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                    break;
                if (reader.NodeType != XmlNodeType.Element || reader.IsEmptyElement)
                    continue;
                switch (reader.Name)
                {
                    case "ID": ID = int.Parse(reader.ReadString()); break;
                    case "Name": Name = reader.ReadString(); break;
                    case "X": X = int.Parse(reader.ReadString()); break;
                    case "Y": Y = int.Parse(reader.ReadString()); break;
                    case "GridX": GridX = int.Parse(reader.ReadString()); break;
                    case "GridY": GridY = int.Parse(reader.ReadString()); break;
                }
            }
        }
    }
}
