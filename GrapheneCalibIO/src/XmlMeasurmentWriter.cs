/*
 * Writes a Measurement as an element with Unit and Exponent attributes and its values joined by
 * single spaces. For example, [-350, -300] becomes "-350 -300", the form that ParseValues splits.
 */
using System.Xml;

namespace GrapheneCalibIO
{
    public static class XmlMeasurmentWriter
    {
        private static readonly char Separator = ' ';
        public static void WriteMeasurementValue(XmlWriter writer, string name, Measurement val)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Unit", val.UnitString);
            writer.WriteAttributeString("Exponent", val.Exponent.ToString());
            writer.WriteValue(string.Join(Separator.ToString(), val.Values));
            writer.WriteEndElement();
        }
    }
}
