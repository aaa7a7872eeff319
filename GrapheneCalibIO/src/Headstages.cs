using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace GrapheneCalibIO
{
    /// <summary>
    /// The list of headstages. NumberOfHeadstages comes from the file's Count attribute and is not
    /// taken from the list; it is 0 until Read runs.
    /// </summary>
    public class Headstages
    {
        public const string XmlName = "Headstages";
        private const int Version = 1;

        public List<Headstage> HeadstageCalibrations { get; set; }

        private int numberOfHeadstages;
        public int NumberOfHeadstages => numberOfHeadstages;

        public Headstages()
        {
            HeadstageCalibrations = new List<Headstage>();
        }

        /* <Headstages Version="1" Count="1">
	        <Headstage ID="0">
		        <NumberOfElectrodes>16</NumberOfElectrodes>
		        <CalibrationDate>2019-06-06T00:00:00.0+02:00</CalibrationDate>
		        <MicroVoltPerDigit Unit="V" Exponent="-6">8500</MicroVoltPerDigit>
		        <VD Unit="V" Exponent="-3">100</VD>
		        <VS Unit="V" Exponent="-3">100</VS>
		        <Vds Unit="V" Exponent="-3">-10</Vds>
		        <Vgs Unit="V" Exponent="-3">200</Vgs>
		        <Channels Count="16">
                 ... 
        */
        public void Read(XmlReader reader)
        {
            numberOfHeadstages = 0;
            // <Headstages/> keeps the list and leaves the count at 0.
            if (reader.IsEmptyElement)
            {
                reader.ReadStartElement();
                return;
            }

            HeadstageCalibrations = new List<Headstage>();
            if (reader.MoveToAttribute("Count"))
            {
                numberOfHeadstages = reader.ReadContentAsInt();
                // Leaves the Count attribute and moves to the first Headstage element.
                reader.Read(); // to move off the attribute value (see reader.MoveToAttribute)
                for (var i = 0; i < numberOfHeadstages; i++)
                {
                    var hsCal = new Headstage();
                    hsCal.Read(reader);
                    HeadstageCalibrations.Add(hsCal);
                }
            }
            reader.ReadEndElement();
        }

        public DateTime? GetLatestCalibrationUpdate()
        {
            // Returns null when Count is 0 or missing. Otherwise it returns the latest
            // CalibrationDate; for an empty list with a nonzero Count, Max throws.
            if (numberOfHeadstages <= 0) return null;

            return HeadstageCalibrations.Select(c => c.CalibrationDate).Max();
        }

        /* <Headstages Version="1" Count="1">
	        <Headstage ID="0">
		        <NumberOfElectrodes>16</NumberOfElectrodes>
		        <CalibrationDate>2019-06-06T00:00:00.0+02:00</CalibrationDate>
		        <MicroVoltPerDigit Unit="V" Exponent="-6">8500</MicroVoltPerDigit>
		        <VD Unit="V" Exponent="-3">100</VD>
		        <VS Unit="V" Exponent="-3">100</VS>
		        <Vds Unit="V" Exponent="-3">-10</Vds>
		        <Vgs Unit="V" Exponent="-3">200</Vgs>
		        <Channels Count="16">
                ... 
        */
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(XmlName);
            writer.WriteAttributeString("Version", Version.ToString());
            // Count is taken from the list, so it always matches the number of Headstage elements
            // written.
            writer.WriteAttributeString("Count", HeadstageCalibrations.Count.ToString());

            foreach (var c in HeadstageCalibrations)
            {
                c.Write(writer);
            }

            writer.WriteEndElement();
        }
    }
}
