/*
 * Maps one Headstage element: ID and SN attributes, an electrode count, a calibration date, five
 * single-value measurements and a counted list of Channel elements. Read consumes the children
 * strictly by position and relies on the Count attribute of Channels to know how many Channel
 * elements follow. Write emits the same order and writes Count from the list, so the two stay in
 * step.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace GrapheneCalibIO
{
    public class Headstage
    {
        public const string XmlName = "Headstage";
        private const int Version = 1;

        public int ID { get; set; }

        public string SerialNumber { get; set; }

        public int NumberOfElectrodes { get; set; }

        public DateTime CalibrationDate { get; set; }

        public Measurement VD { get; set; }

        public Measurement VS { get; set; }

        public Measurement Vds { get; set; }

        public Measurement Vgs { get; set; }

        public List<Channel> Channels { get; set; }

        public Measurement MicroVoltPerDigit { get; set; }

        /// <summary>
        /// Gives four measurements a default unit of V with exponent -3, so a headstage built in
        /// code has them. MicroVoltPerDigit and Channels are set only by Read or by the caller.
        /// </summary>
        public Headstage()
        {
            VD = new Measurement("V", -3);
            VS = new Measurement("V", -3);
            Vds = new Measurement("V", -3);
            Vgs = new Measurement("V", -3);
        }

        public void Read(XmlReader reader)
        {
            // ID and SN are taken while the reader is still on the start tag, and a missing SN
            // attribute gives null. An empty Headstage returns after its self-closing tag and
            // keeps the constructor defaults.
            if (reader.MoveToAttribute("ID"))
            {
                ID = reader.ReadContentAsInt();
            }

            SerialNumber = reader.GetAttribute("SN");
            var empty = reader.IsEmptyElement;
            reader.ReadStartElement();

            if (empty) return;
            NumberOfElectrodes = reader.ReadElementContentAsInt();
            CalibrationDate = reader.ReadElementContentAsDateTime();

            string unit = reader.GetAttribute("Unit");
            string exponent = reader.GetAttribute("Exponent");
            MicroVoltPerDigit = new Measurement(unit, int.Parse(exponent ?? "0"));
            MicroVoltPerDigit.SetValue(reader.ReadElementContentAsInt());

            unit = reader.GetAttribute("Unit");
            exponent = reader.GetAttribute("Exponent");
            VD = new Measurement(unit, int.Parse(exponent ?? "0"));
            VD.SetValue(reader.ReadElementContentAsInt());

            unit = reader.GetAttribute("Unit");
            exponent = reader.GetAttribute("Exponent");
            VS = new Measurement(unit, int.Parse(exponent ?? "0"));
            VS.SetValue(reader.ReadElementContentAsInt());

            unit = reader.GetAttribute("Unit");
            exponent = reader.GetAttribute("Exponent");
            Vds = new Measurement(unit, int.Parse(exponent ?? "0"));
            Vds.SetValue(reader.ReadElementContentAsInt());

            unit = reader.GetAttribute("Unit");
            exponent = reader.GetAttribute("Exponent");
            Vgs = new Measurement(unit, int.Parse(exponent ?? "0"));
            Vgs.SetValue(reader.ReadElementContentAsInt());

            Channels = new List<Channel>();
            // Captured before MoveToAttribute, because once the reader sits on an attribute,
            // IsEmptyElement no longer describes the Channels element.
            var channelsEmpty = reader.IsEmptyElement;
            if (reader.MoveToAttribute("Count"))
            {
                // Exactly Count Channel elements are read: Count="16" reads sixteen and Count="0"
                // reads none. Without a Count attribute, no channels are read.
                var count = reader.ReadContentAsInt();
                reader.Read(); // to move back to the "Channel" element
                for (var i = 0; i < count; i++)
                {
                    var c = new Channel();
                    c.Read(reader);
                    Channels.Add(c);
                }
            }
            // The first call closes </Channels> (an empty Channels element has no end tag) and the
            // second closes </Headstage>.
            if (!channelsEmpty) reader.ReadEndElement();
            reader.ReadEndElement();
        }

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(XmlName);
            // Version is written here, but Read does not read it back.
            writer.WriteAttributeString("ID", ID.ToString());
            writer.WriteAttributeString("SN", SerialNumber);
            writer.WriteAttributeString("Version", Version.ToString());
            writer.WriteElementString("NumberOfElectrodes", NumberOfElectrodes.ToString());
            // The round-trip "O" format keeps fractional seconds and the offset or kind, so
            // ReadElementContentAsDateTime can parse it back.
            writer.WriteElementString("CalibrationDate", CalibrationDate.ToString("O"));
            XmlMeasurmentWriter.WriteMeasurementValue(writer, "MicroVoltPerDigit", MicroVoltPerDigit);
            XmlMeasurmentWriter.WriteMeasurementValue(writer, "VD", VD);
            XmlMeasurmentWriter.WriteMeasurementValue(writer, "VS", VS);
            XmlMeasurmentWriter.WriteMeasurementValue(writer, "Vds", Vds);
            XmlMeasurmentWriter.WriteMeasurementValue(writer, "Vgs", Vgs);

            // With an empty list, the writer closes Channels as a self-closing tag, which is the
            // case the channelsEmpty check in Read handles.
            writer.WriteStartElement("Channels");
            writer.WriteAttributeString("Count", Channels.Count.ToString());
            foreach (var channel in Channels)
            {
                channel.Write(writer);
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
    }
}
