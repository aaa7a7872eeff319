/*
 * Holds two parallel integer series that are read from and written to a CalibrationCurve element.
 * The first child becomes VoltageValues and the second becomes Measured; they are chosen by
 * position only, not by element name.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace GrapheneCalibIO
{
    public class CalibrationCurve
    {
        private const char Separator = ' ';

        public const string XmlName = "CalibrationCurve";

        public Measurement VoltageValues { get; set; }

        public Measurement Measured { get; set; }

        public void Read(XmlReader reader)
        {
            // Checked before ReadStartElement, which consumes a self-closing tag. An empty element
            // has no end tag, so the method returns and leaves both series null.
            var empty = reader.IsEmptyElement;
            reader.ReadStartElement();

            if (empty) return;

            // Attributes must be read while the reader is still on the child's start tag, because
            // ReadElementContentAsString moves past the whole element. A missing Exponent counts
            // as 0.
            var unit = reader.GetAttribute("Unit");
            var exponent = reader.GetAttribute("Exponent");
            var values = reader.ReadElementContentAsString();
            VoltageValues = new Measurement(unit, int.Parse(exponent ?? "0"));
            var measurementValues = ParseValues(values);
            VoltageValues.SetValues(measurementValues);

            unit = reader.GetAttribute("Unit");
            exponent = reader.GetAttribute("Exponent");
            values = reader.ReadElementContentAsString();
            Measured = new Measurement(unit, int.Parse(exponent ?? "0"));
            measurementValues = ParseValues(values);
            Measured.SetValues(measurementValues);
            reader.ReadEndElement();
        }

        private List<int> ParseValues(string s)
        {
            var list = new List<int>();
            // Empty tokens from doubled or trailing spaces are dropped; for example, "-350  -300 "
            // gives [-350, -300].
            var values = s.Split(Separator);
            foreach (var v in values)
            {
                if (v != string.Empty)
                {
                    int val = Int32.Parse(v);
                    list.Add(val);
                }
            }
            return list;
        }

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(XmlName);

            XmlMeasurmentWriter.WriteMeasurementValue(writer, "VoltageValues", VoltageValues);
            XmlMeasurmentWriter.WriteMeasurementValue(writer, "Measured", Measured);

            writer.WriteEndElement();
        }
    }
}
