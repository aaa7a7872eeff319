/*
 * Reads and writes the Device element, which has nine text children in a fixed order. Read takes
 * them by position without checking element names, and Write emits the same sequence. A reordered
 * file is therefore read into the wrong properties, or it fails on the three numeric ones.
 */
using System.Xml;

namespace GrapheneCalibIO
{
    public class Device : IReadWrite
    {
        /* <Device Version="1">
            <Manufacturer>...</Manufacturer>
            <ProductName>MEA4100</ProductName>
            <DeviceName></DeviceName>
            <SerialNumber>03-00002-01-A</SerialNumber>
            <HwVersion>2.2</HwVersion>
            <VendorID>1267</VendorID>
            <ProductID>345</ProductID>
            <BcdDevice>2</BcdDevice>
            <Ident>...</Ident>
        </Device> */

        public const string XmlName = "Device";
        private const int Version = 1;

        public string Manufacturer { get; set; }

        public string ProductName { get; set; }

        public string DeviceName { get; set; }

        public string SerialNumber { get; set; }

        public string HwVersion { get; set; }

        public ushort VendorID { get; set; }

        public ushort ProductID { get; set; }

        public ushort BcdDevice { get; set; }

        public string Ident { get; set; }

        public void Read(XmlReader reader)
        {
            // An empty Device element leaves every property at its default. Its self-closing tag
            // has no end tag, so ReadEndElement is skipped.
            bool empty = reader.IsEmptyElement;
            reader.ReadStartElement();

            if (empty) return;

            // Each call reads one child element's text and moves on to the next sibling; an empty
            // child such as <DeviceName></DeviceName> yields an empty string.
            Manufacturer = reader.ReadElementContentAsString();
            ProductName = reader.ReadElementContentAsString();
            DeviceName = reader.ReadElementContentAsString();
            SerialNumber = reader.ReadElementContentAsString();
            HwVersion = reader.ReadElementContentAsString();
            // Parsed as int and narrowed to ushort by a cast; this code does no range check.
            VendorID = (ushort)reader.ReadElementContentAsInt();
            ProductID = (ushort)reader.ReadElementContentAsInt();
            BcdDevice = (ushort)reader.ReadElementContentAsInt();
            Ident = reader.ReadElementContentAsString();

            reader.ReadEndElement();
        }

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(XmlName);
            // Version is written from the constant and is not read back by Read.
            writer.WriteAttributeString("Version", Version.ToString());
            writer.WriteElementString("Manufacturer", Manufacturer);
            writer.WriteElementString("ProductName", ProductName);
            writer.WriteElementString("DeviceName", DeviceName);
            writer.WriteElementString("SerialNumber", SerialNumber);
            writer.WriteElementString("HwVersion", HwVersion);
            writer.WriteElementString("VendorID", VendorID.ToString());
            writer.WriteElementString("ProductID", ProductID.ToString());
            writer.WriteElementString("BcdDevice", BcdDevice.ToString());
            writer.WriteElementString("Ident", Ident);
            writer.WriteEndElement();
        }
    }
}
