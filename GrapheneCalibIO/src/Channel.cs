/*
 * Maps one Channel element to a calibration curve plus five single-value measurements. Read walks
 * the children strictly in the order CalibrationCurve, ConversionFactor, OffsetCurrent,
 * OffsetVoltage, OffsetAdc, ElectrodeVoltagePerDigit without checking names. Write emits them in
 * that same order, so the two methods must be changed together.
 */
using System.Xml;

namespace GrapheneCalibIO
{
    public class Channel
    {
        /* 
<Channel ID="0">
  <CalibrationCurve>
    <VoltageValues Unit="V" Exponent="-3">-350 -300 -250 -200 -150 -100 -50 0 50 100 150 200 250 300 350</VoltageValues>
    <Measured Unit="digits" Exponent="0">-3275596 -2868867 -2461370 -2052567 -1642516 -1231553 -820169 -408272 3713 415464 828670 1242195 1654796 2068166 2481020</Measured>
  </CalibrationCurve>
  <ConversionFactor Unit="Ampere per Volt" Exponent="-11">10000000</ConversionFactor>
  <OffsetCurrent Unit="A" Exponent="-9">-37589498</OffsetCurrent>
  <OffsetVoltage Unit="V" Exponent="-3">3713</OffsetVoltage>
  <OffsetAdc Unit="digits" Exponent="0">-408272</OffsetAdc>
  <ElectrodeVoltagePerDigit Unit="V" Exponent="-9">-85472164</ElectrodeVoltagePerDigit>
</Channel> 
 */

        public const string XmlName = "Channel";

        public int ID { get; set; }

        public CalibrationCurve CalibrationCurve { get; set; }

        public Measurement ConversionFactor { get; set; }

        public Measurement ElectrodeVoltagePerDigit { get; set; }

        public Measurement OffsetCurrent { get; set; }

        public Measurement OffsetVoltage { get; set; }

        public Measurement OffsetAdc { get; set; }

        public void Read(XmlReader reader)
        {
            // A missing ID attribute leaves ID unchanged (0 for a new Channel). ReadStartElement
            // afterwards returns from the attribute to the owning element before consuming its
            // start tag.
            if (reader.MoveToAttribute("ID"))
            {
                ID = reader.ReadContentAsInt();
            }
            reader.ReadStartElement();
            var curve = new CalibrationCurve();
            curve.Read(reader);
            CalibrationCurve = curve;

            // Each measurement reads Unit and Exponent from the current start tag before
            // ReadElementContentAsInt consumes the element. A missing Exponent counts as 0, and
            // non-integer content throws, which CalibReader reports as a failed read.
            var unit = reader.GetAttribute("Unit");
            var exponent = reader.GetAttribute("Exponent");
            ConversionFactor = new Measurement(unit, int.Parse(exponent ?? "0"));
            // Each value is stored as a single-element list, so Value works on it and SetValues
            // would refuse it.
            ConversionFactor.SetValue(reader.ReadElementContentAsInt());

            unit = reader.GetAttribute("Unit");
            exponent = reader.GetAttribute("Exponent");
            OffsetCurrent = new Measurement(unit, int.Parse(exponent ?? "0"));
            OffsetCurrent.SetValue(reader.ReadElementContentAsInt());

            unit = reader.GetAttribute("Unit");
            exponent = reader.GetAttribute("Exponent");
            OffsetVoltage = new Measurement(unit, int.Parse(exponent ?? "0"));
            OffsetVoltage.SetValue(reader.ReadElementContentAsInt());

            unit = reader.GetAttribute("Unit");
            exponent = reader.GetAttribute("Exponent");
            OffsetAdc = new Measurement(unit, int.Parse(exponent ?? "0"));
            OffsetAdc.SetValue(reader.ReadElementContentAsInt());

            unit = reader.GetAttribute("Unit");
            exponent = reader.GetAttribute("Exponent");
            ElectrodeVoltagePerDigit = new Measurement(unit, int.Parse(exponent ?? "0"));
            ElectrodeVoltagePerDigit.SetValue(reader.ReadElementContentAsInt());

            // Requires the next node to be the Channel end tag; any extra child after
            // ElectrodeVoltagePerDigit makes this throw.
            reader.ReadEndElement();
        }

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(XmlName);
            // The ID attribute is written before the children so that Read can take it from the
            // start tag.
            writer.WriteAttributeString("ID", ID.ToString());
            CalibrationCurve.Write(writer);

            XmlMeasurmentWriter.WriteMeasurementValue(writer, "ConversionFactor", ConversionFactor);
            XmlMeasurmentWriter.WriteMeasurementValue(writer, "OffsetCurrent", OffsetCurrent);
            XmlMeasurmentWriter.WriteMeasurementValue(writer, "OffsetVoltage", OffsetVoltage);
            XmlMeasurmentWriter.WriteMeasurementValue(writer, "OffsetAdc", OffsetAdc);
            XmlMeasurmentWriter.WriteMeasurementValue(writer, "ElectrodeVoltagePerDigit", ElectrodeVoltagePerDigit);

            writer.WriteEndElement();
        }
    }
}
