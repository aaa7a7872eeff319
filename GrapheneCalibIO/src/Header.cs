/*
 * Holds file metadata in the Header element. The constructor fills defaults (the current culture
 * name and an empty description) for a header built in code. Read overwrites them from a file in a
 * fixed child order, and Write emits the same children.
 */
using System;
using System.Globalization;
using System.Xml;

namespace GrapheneCalibIO
{
    public class Header : IReadWrite
    {
        public const string XmlName = "Header";
        private const int Version = 1;

        public string ProgramName { get; set; }

        public string ProgramVersion { get; set; }

        public int FileVersion { get; private set; }

        public Guid Guid { get; private set; }

        public DateTime FileDate { get; private set; }

        public string CultureName { get; private set; }

        public string Description { get; set; }

        public Header()
        {
            FileVersion = Version;
            CultureName = CultureInfo.CurrentCulture.Name;
            Description = String.Empty;
            Guid = new Guid(); // empty Guid
        }

        public void Read(XmlReader reader)
        {
            /* <Header Version="1">
	            <ProgramName>CalibTool</ProgramName>
                <ProgramVersion>2.5.40.0</ProgramVersion>
                <FileVersion>1</FileVersion>
                <Guid>68f47f2b-a0bb-40bb-8b34-5c9e9e98a9bd</Guid>
                <FileDate>2019-08-01T11:30:11.0765570+02:00</FileDate>
                <CultureName>en-US</CultureName>
                <Description>Created with CalibTool 2.5.40.0</Description>
            </Header> */
            reader.ReadStartElement();

            // Children are taken by position. Guid.Parse throws FormatException on a malformed
            // value and ReadElementContentAsDateTime throws on a malformed date; CalibReader turns
            // either into a failed read.
            ProgramName = reader.ReadElementContentAsString();
            ProgramVersion = reader.ReadElementContentAsString();
            FileVersion = reader.ReadElementContentAsInt();
            Guid = Guid.Parse(reader.ReadElementContentAsString());
            FileDate = reader.ReadElementContentAsDateTime();
            CultureName = reader.ReadElementContentAsString();
            Description = reader.ReadElementContentAsString();

            reader.ReadEndElement();
        }


        /// <summary>
        /// Write XML representation of this object
        /// </summary>
        /// <param name="writer"></param>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(XmlName);
            writer.WriteAttributeString("Version", Version.ToString());
            writer.WriteElementString("ProgramName", ProgramName);
            writer.WriteElementString("ProgramVersion", ProgramVersion);

            // FileVersion comes from the property, so a value that was read in is written back,
            // while the Version attribute always comes from the constant.
            writer.WriteElementString("FileVersion", FileVersion.ToString());
            // Guid and FileDate are not taken from the properties. Each write gets a new Guid and
            // the current local time in the round-trip "O" format.
            writer.WriteElementString("Guid", Guid.NewGuid().ToString("D"));
            writer.WriteElementString("FileDate", DateTime.Now.ToString("O"));
            writer.WriteElementString("CultureName", CultureName);

            writer.WriteStartElement("Description");
            writer.WriteString(Description);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }
    }
}
