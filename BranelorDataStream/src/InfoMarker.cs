using System;
using System.Xml;

namespace Branelor.DataStream
{
    [Serializable()]
    public class InfoMarker : InfoBase
    {
        #region Properties
        /// <summary>
        /// Set only here, so every marker carries String data.
        /// </summary>
        public enRawDataType RawDataType { get; private set; }        
        #endregion

        /// <summary>
        /// Creates an empty InfoMarker
        /// </summary>
        public InfoMarker()
        {
            this.writeVersion = 1;
            this.name = "InfoMarker";
            this.RawDataType = enRawDataType.String;
        }

        /// <summary>
        /// Copies the InfoMarker
        /// </summary>
        /// <param name="copyFrom"></param>
        public override void Copy(InfoBase copyFrom)
        {
            // Any object that is not an InfoMarker, null included, is ignored and leaves this
            // instance unchanged.
            InfoMarker infoMarker = copyFrom as InfoMarker;
            if (infoMarker != null)
            {
                base.Copy(infoMarker);
                this.RawDataType = infoMarker.RawDataType;
            }
        }

        /// <summary>
        /// Copies the InfoMarker member-by-member and returns a cloned InfoMarker
        /// </summary>
        /// <returns>a copy of the InfoMarker</returns>
        public InfoMarker Copy()
        {
            InfoMarker result = new InfoMarker();
            result.Copy(this);
            return result;
        }

        /// <summary>
        /// Writes the InfoMarker to an Xml writer
        /// </summary>
        /// <param name="writer">An Xml writer</param>
        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            writer.WriteElementString("ID", this.ID.ToString());
            writer.WriteElementString("GroupID", this.GroupID.ToString());
            writer.WriteElementString("Label", this.Label);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Initializes the InfoMarker from an opened Xml reader.
        /// An exception is thrown if the element name does not match.
        /// </summary>
        /// <param name="reader">An Xml reader</param>
        public override void Read(XmlReader reader)
        {
            reader.Read();
            reader.IsStartElement();
            if (name != reader.Name)
            {
                throw new FieldAccessException("Cannot read " + name);
            }
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if ("ID" == reader.Name)
                        this.ID = int.Parse(reader.ReadString());
                    else if ("GroupID" == reader.Name)
                        this.GroupID = int.Parse(reader.ReadString());
                    else if ("Label" == reader.Name)
                        this.Label = reader.ReadString();
                }
            }
        }
    }
}
