/*
 * Holds the analyzer's persisted options on top of the base instrument settings: binning time in
 * milliseconds, selected array index and display settings. It converts them to and from XML.
 * GetXmlString writes a DataAnalyzerSettings element carrying a Version attribute, the two values,
 * the display settings and the base settings. FromXmlString reads that element back and stops at
 * its end tag.
 */
using System;
using System.Xml;
using NorneMex.Core.Instruments.Accessories;

namespace DataAnalyzer
{
    public class DataAnalyzerSettings : InstrumentSettings
    {
        /// <summary>
        /// Backing field; the setter rejects negative values.
        /// </summary>
        private int selectedArray;

        public ExampleUserControls.DataAnalyzerDisplay.DataAnalyzerDisplaySettings DisplaySettings { get; set; }

        public int BinningTime { get; set; }

        /// <summary>
        /// The index of the selcted MEA array to show and analyze its data.
        /// </summary>
        public int SelectedArray
        {
            get
            {
                return this.selectedArray;
            }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("DataAnalyzerSettings: Selected MEA Array is out of range!!!");
                }
                this.selectedArray = value;
            }
        }

        public DataAnalyzerSettings()
            : base()
        {
            this.Version = 1;
            // Default of 2000 ms; a view model constructed with these settings replaces it with
            // its own default entry.
            this.BinningTime = 2000;
            this.DisplaySettings = new ExampleUserControls.DataAnalyzerDisplay.DataAnalyzerDisplaySettings();
        }

        #region Serialization

        /// <summary>
        /// Writes indented XML without a declaration into a string.
        /// </summary>
        public override string GetXmlString()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            XmlWriterSettings xmlSettings = new XmlWriterSettings();
            xmlSettings.Indent = true;
            xmlSettings.OmitXmlDeclaration = true;

            using (XmlWriter writer = XmlWriter.Create(builder, xmlSettings))
            {
                this.Write(writer);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Encodes the string as UTF-8 and reads it through an XmlReader over a memory stream;
        /// values missing from the XML keep their current values.
        /// </summary>
        public void FromXmlString(string xmlString)
        {
            var byteArray = System.Text.Encoding.UTF8.GetBytes(xmlString);
            var stream = new System.IO.MemoryStream(byteArray);

            var reader = XmlReader.Create(stream);
            this.Read(reader);
        }

        /// <summary>
        /// Written order: BinningTime, SelectedArray, display settings, base settings; Read calls
        /// the base ReadXml right after reading the display settings, matching this order.
        /// </summary>
        private void Write(XmlWriter writer)
        {
            writer.WriteStartElement("DataAnalyzerSettings");

            writer.WriteAttributeString("Version", this.Version.ToString());

            writer.WriteElementString("BinningTime", this.BinningTime.ToString());

            writer.WriteElementString("SelectedArray", this.SelectedArray.ToString());

            this.DisplaySettings.Write(writer);

            this.WriteXml(writer);

            writer.WriteEndElement();
        }

        private void Read(XmlReader reader)
        {
            reader.MoveToContent();

            // Reads node by node until the closing DataAnalyzerSettings tag; unknown elements are
            // passed over.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "DataAnalyzerSettings")
                {
                    // We have to stop here, since other plugins use special nodes which should not be passed to the ReadXml method.
                    break;
                }

                // Empty elements are skipped, so an empty BinningTime element keeps the current
                // value.
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    // Reads the plugin settings starting at the element node and consumes everything up to and including the EndElement
                    if (reader.IsStartElement())
                    {
                        if (reader.Name == "BinningTime")
                        {
                            int value;
                            // An unparsable binning time keeps the current value.
                            if (int.TryParse(reader.ReadString(), out value))
                            {
                                this.BinningTime = value;
                            }
                        }

                        if (reader.Name == "SelectedArray")
                        {
                            int data;
                            // An unparsable array index falls back to 0; a negative number throws
                            // from the setter.
                            if (int.TryParse(reader.ReadString(), out data))
                            {
                                this.SelectedArray = data;
                            }
                            else
                            {
                                this.SelectedArray = 0;
                            }
                        }

                        // Display settings are read first, then the base settings from the same
                        // reader position.
                        if (reader.Name == "DataAnalyzerDisplaySettings")
                        {
                            DisplaySettings.Read(reader);
                            ReadXml(reader); // base class
                        }

                    }
                }
            }
        }

        #endregion

    }
}
