/*
 * Holds one named electrode selection of the list-mode sequence and serialises it as a
 * ListModePattern element with a Name child and a Sites child. ElectrodeSelection does the
 * electrode lookups and writes and reads the contents of Sites.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace Branelor.StimulationTool
{
    public class ListModePattern
    {
        #region Constructor
        public ListModePattern()
        {
        }
        #endregion

        /// <summary>
        /// Read throws InvalidDataException if the element it reaches has another name.
        /// </summary>
        private const string TagName = "ListModePattern";
        private const int WriteVersion = 1;

        #region Properties
        public string Name { get; set; }
        public ElectrodeSelection Sites { get; set; }
        #endregion

        /// <summary>
        /// Creates a deep copy of the this pattern
        /// </summary>
        public ListModePattern Copy()
        {
            // string.Copy throws on a null Name, and Sites.Copy needs a non-null Sites, so both
            // must be set before copying.
            return new ListModePattern() { Name = string.Copy(this.Name), Sites = this.Sites.Copy() };
        }

        /// <summary>
        /// Gets the electrode IDs of a stimulator for this pattern
        /// </summary>
        /// <param name="stimulatorID">The if of the stimulator</param>
        public List<int> GetElectrodeIDsForStimulator(int stimulatorID)
        {
            return this.Sites.GetElectrodeIDsForStimulator(stimulatorID);
        }

        internal void Write(XmlWriter writer)
        {
            writer.WriteStartElement(ListModePattern.TagName);
            writer.WriteAttributeString("Version", ListModePattern.WriteVersion.ToString());

            writer.WriteElementString("Name", this.Name);
            // The selection's own output is wrapped in a Sites element, which Read looks for.
            writer.WriteStartElement("Sites");
            this.Sites.Write(writer);

            writer.WriteEndElement();
            writer.WriteEndElement();
        }



        internal void Read(XmlReader reader)
        {
            // Read first steps off the node the caller left it on, and MoveToContent skips
            // whitespace, so the next content node must be this pattern's start tag.
            reader.Read();
            reader.MoveToContent();
            if (reader.Name != ListModePattern.TagName)
                throw new InvalidDataException("Tag '" + ListModePattern.TagName + "' not found");

            while (reader.Read())
            {
                // Stops at this pattern's closing tag, leaving the reader on it for the caller.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == ListModePattern.TagName)
                    break;

                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "Name")
                        this.Name = reader.ReadElementContentAsString();

                    if (reader.Name == "Sites" && reader.IsStartElement())
                    {
                        // A fresh selection replaces any previous one before its contents are
                        // read.
                        this.Sites = new ElectrodeSelection();
                        this.Sites.Read(reader);
                    }

                    if (reader.Name == "Sites" && reader.NodeType == XmlNodeType.EndElement)
                        break;
                }
            }
        }
    }
}
