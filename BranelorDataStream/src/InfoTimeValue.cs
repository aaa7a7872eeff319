using System;
using System.Xml;
using System.Collections.Generic;

namespace Branelor.DataStream
{
    /// <summary>
    /// Stream entity that defines a time stamp - value source
    /// Should be LFP from the OmniPlex Processor, or artificial
    /// in the case of the data cleaver
    /// </summary>
    public class InfoTimeValue : InfoBase
    {
        /// <summary>
        /// Private of the raw data type
        /// </summary>
        private enRawDataType dataType;

        /// <summary>
        /// Describes the unit and exponent of the time value data
        /// Default is dimensionless
        /// </summary>
        public Unit Unit { get; set; }
        /// <summary>
        /// The raw data type for the time value pair
        /// </summary>
        public enRawDataType DataType
        {
            get { return this.dataType; }
            set
            {
                this.dataType = value;
                this.DataBytes = GetTypeSize(this.dataType);
            }
        }
        /// <summary>
        /// The raw data type size
        /// </summary>
        public int DataBytes { get; private set; }
        /// <summary>
        /// The stream that the data making up this time value pair come from
        /// </summary>
        public Guid SourceStream { get; set; }
        /// <summary>
        /// The channels corresponding to the data making up this time value pair
        /// </summary>
        public Dictionary<int, InfoChannel> SourceChannels { get; set; }

        public InfoTimeValue()
        {
            // Setting DataType through the property also sets DataBytes.
            this.DataType = enRawDataType.Double;
            // Unlike timestamps, the default here is whatever Unit's parameterless constructor
            // gives, which is described as dimensionless.
            this.Unit = new Unit();
            this.name = "InfoTimeValue";
            this.SourceStream = Guid.Empty;
            this.SourceChannels = new Dictionary<int, InfoChannel>();
        }

        /// <summary>
        /// Copies info to this
        /// </summary>
        /// <param name="info">The info to copy to</param>
        public override void Copy(InfoBase info)
        {
            InfoTimeValue casted = (InfoTimeValue)info;
            base.Copy(casted);
            this.DataType = casted.DataType;
            // Unlike InfoTimeStamp, the unit values are copied into this object's own Unit instead
            // of sharing the source's instance.
            this.Unit.Copy(casted.Unit);
            this.SourceStream = casted.SourceStream;
            this.SourceChannels.Clear();
            foreach (int id in casted.SourceChannels.Keys)
            {
                InfoChannel source = new InfoChannel();
                source.Copy(casted.SourceChannels[id]);
                this.SourceChannels.Add(id, source);
            }
        }

        /// <summary>
        /// Copies this info and returns the copy
        /// </summary>
        /// <returns>Copy of this info</returns>
        public InfoTimeValue Copy()
        {
            InfoTimeValue newinfo = new InfoTimeValue();
            newinfo.Copy(this);
            return newinfo;
        }

        /// <summary>
        /// Write the info to datastream
        /// </summary>
        /// <param name="writer">The XML formatted stream to write</param>
        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", this.writeVersion.ToString());
            writer.WriteElementString("ID", ID.ToString());
            writer.WriteElementString("GroupID", this.GroupID.ToString());
            writer.WriteElementString("Label", this.Label);
            writer.WriteElementString("UnitExponent", this.Unit.Exponent.ToString());
            writer.WriteElementString("UnitType", this.Unit.Type.ToString());
            writer.WriteElementString("DataType", this.DataType.ToString());
            writer.WriteElementString("SourceStream", this.SourceStream.ToString());
            writer.WriteStartElement("SourceChannels");
            writer.WriteAttributeString("Count", this.SourceChannels.Count.ToString());
            foreach (InfoChannel source in this.SourceChannels.Values)
            {
                source.Write(writer);
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Read the info from datastream
        /// </summary>
        /// <param name="reader">The XML formatted stream to read</param>
        public override void Read(XmlReader reader)
        {
            reader.Read();
            reader.IsStartElement();
            if (name == reader.Name)
            {
                string readValue = reader.GetAttribute("Version");
                if (readValue != null)
                    int.Parse(readValue);
            }
            else
            {
                throw new System.FieldAccessException("Cannot read " + name);
            }

            // The int.MaxValue sentinel means the Unit is replaced only when an exponent was read.
            // If the exponent is present without a UnitType, the unit type becomes NoUnit.
            int uExponent = int.MaxValue;
            enUnit uType = enUnit.NoUnit;
            while (reader.Read())
            {
                if ((reader.NodeType == XmlNodeType.EndElement) && reader.Name == name)//not sure why this doesnt work with IsEndElement
                    break;

                if ((reader.NodeType == XmlNodeType.Element) && (!reader.IsEmptyElement))
                {
                    if ("ID" == reader.Name)
                        ID = int.Parse(reader.ReadString());
                    else if ("GroupID" == reader.Name)
                        this.GroupID = int.Parse(reader.ReadString());
                    else if ("Label" == reader.Name)
                        this.Label = reader.ReadString();
                    else if ("UnitExponent" == reader.Name)
                        uExponent = int.Parse(reader.ReadString());
                    else if ("UnitType" == reader.Name)
                        uType = (enUnit)Enum.Parse(typeof(enUnit), reader.ReadString());
                    else if ("DataType" == reader.Name)
                        this.DataType = (enRawDataType)Enum.Parse(typeof(enRawDataType), reader.ReadString());
                    else if ("SourceStream" == reader.Name)
                        this.SourceStream = new Guid(reader.ReadString());
                    else if ("SourceChannels" == reader.Name)
                    {
                        this.SourceChannels.Clear();
                        int size = int.Parse(reader.GetAttribute("Count"));
                        int index = 0;
                        while (index < size)
                        {
                            InfoChannel source = new InfoChannel();
                            source.Read(reader);
                            // Channels are keyed by the ID read from each channel, so a duplicate
                            // ID throws.
                            this.SourceChannels.Add(source.ID, source);
                            index++;
                        }
                    }

                }

            }

            if (uExponent != int.MaxValue)
                this.Unit = new Unit(uType, uExponent);

        }

    }
}
