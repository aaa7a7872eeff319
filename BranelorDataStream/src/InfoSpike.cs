using System;
using System.Xml;

namespace Branelor.DataStream
{
    [Serializable()]
    public class InfoSpike : InfoBase
    {
        #region Properties
        /// <summary>
        /// Number of uS before a spike's threshold crossing occured that should be included in the spike
        /// </summary>
        public long PreInterval { get; set; }
        /// <summary>
        /// Number of uS after a spike's threshold crossing occured that should be included in the spike
        /// </summary>
        public long PostInterval { get; set; }
        /// <summary>
        /// tick length (in uS) of each sample within the spike's waveform
        /// </summary>
        public long Tick { get; set; }
        public Unit Unit { get; set; }
        public enRawDataType DataType { get; set; }
        public Int32 WaveformLength
        {
            get
            {
                // Samples per waveform; Pre 300, Post 700 and Tick 50 give 20, with the remainder
                // truncated. The default Tick of -1 yields a negative length, and a Tick of 0
                // throws DivideByZeroException.
                return (int) ((this.PreInterval + this.PostInterval) / this.Tick);
            }
        }
        #endregion

        /// <summary>
        /// Creates an empty InfoSpike
        /// </summary>
        public InfoSpike()
        {
            this.name = "InfoSpike";
            this.PreInterval = 0;
            this.PostInterval = 0;
            // -1 is the default until a real tick length is copied or read in.
            this.Tick = -1;
            this.Unit = new Unit();
        }

        /// <summary>
        /// Copies the InfoSpike member-by-member and returns a cloned InfoSpike
        /// </summary>
        /// <returns>a copy of the InfoSpike</returns>
        public InfoSpike Copy()
        {
            InfoSpike result = new InfoSpike();
            result.Copy(this);
            return result;
        }

        /// <summary>
        /// Copies the InfoSpike
        /// </summary>
        /// <param name="info"></param>
        public void Copy(InfoSpike info)
        {
            base.Copy(info);
            this.Tick = info.Tick;
            this.PreInterval = info.PreInterval;
            this.PostInterval = info.PostInterval;
            this.DataType = info.DataType;
            // The unit is rebuilt from the source's values so the two spikes do not share one Unit
            // object.
            this.Unit = new Unit(info.Unit);
        }

        /// <summary>
        /// Writes the InfoSpike to an opened Xml writer
        /// </summary>
        /// <param name="writer">An initialized Xml writer</param>
        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", this.writeVersion.ToString());

            writer.WriteElementString("ID", this.ID.ToString());
            writer.WriteElementString("GroupID", this.GroupID.ToString());
            writer.WriteElementString("Label", this.Label);
            writer.WriteElementString("Tick", this.Tick.ToString());
            writer.WriteElementString("UnitExponent", this.Unit.Exponent.ToString());
            writer.WriteElementString("UnitType", this.Unit.Type.ToString());
            writer.WriteElementString("DataType", this.DataType.ToString());
            writer.WriteElementString("PreInterval", this.PreInterval.ToString());
            writer.WriteElementString("PostInterval", this.PostInterval.ToString());

            writer.WriteEndElement();
        }

        /// <summary>
        /// Initializes the InfoSpike from an opened Xml reader.
        /// An exception is thrown if the element name does not match.
        /// </summary>
        /// <param name="reader">An Xml reader</param>
        public override void Read(XmlReader reader)
        {
            reader.Read();
            reader.IsStartElement();
            if (name == reader.Name)
            {
                string version = reader.GetAttribute("Version");
                if (version != null)
                {
                    int iVersion = int.Parse(version);
                }
                // Int32.MaxValue marks that no UnitExponent was read, so the existing Unit is
                // kept.
                int unitExponent = Int32.MaxValue;
                enUnit unitType = enUnit.NoUnit;
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                    {
                        break;
                    }
                    if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                    {
                        if ("ID" == reader.Name)
                        {
                            this.ID = int.Parse(reader.ReadString());
                        }
                        else if ("GroupID" == reader.Name)
                        {
                            this.GroupID = int.Parse(reader.ReadString());
                        }
                        else if ("Label" == reader.Name)
                        {
                            this.Label = reader.ReadString();
                        }
                        else if ("Tick" == reader.Name)
                        {
                            this.Tick = long.Parse(reader.ReadString());
                        }
                        else if ("UnitExponent" == reader.Name)
                        {
                            unitExponent = int.Parse(reader.ReadString());
                        }
                        else if ("UnitType" == reader.Name)
                        {
                            unitType = (enUnit) Enum.Parse(typeof(enUnit), reader.ReadString());
                        }
                        else if ("DataType" == reader.Name)
                        {
                            this.DataType = (enRawDataType) Enum.Parse(typeof(enRawDataType), reader.ReadString());
                        }
                        else if ("PreInterval" == reader.Name)
                        {
                            this.PreInterval = long.Parse(reader.ReadString());
                        }
                        else if ("PostInterval" == reader.Name)
                        {
                            this.PostInterval = long.Parse(reader.ReadString());
                        }
                    }
                }
                // A UnitType with no UnitExponent is dropped and the existing Unit is kept.
                if (unitExponent != Int32.MaxValue)
                {
                    this.Unit = new Unit(unitType, unitExponent);
                }
            }
            else
            {
                throw new FieldAccessException("Cannot read " + name);
            }
        }
    }
}
