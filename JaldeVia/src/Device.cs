/*
 * Holds a device description (name, USB identifiers, parallel MEA limit) plus a set of named MEA
 * entries and moves it to and from XML. WriteXml writes a root element named "JaldeVia" with a
 * Version attribute, the scalar fields as child elements with the IDs in hex, and a MEAs element
 * holding one MEA element per entry. ReadXml walks that layout node by node, handing control to
 * the nested Mea class, which reads its own fields up to its closing MEA tag before the Device
 * loop continues. WriteXmlFile and ReadXmlFile wrap these in file-backed writers and readers.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace JaldeVia
{
    internal class Device
    {
        public string DeviceName { get; private set; }
        public int VendorID { get; private set; }
        public int ProductID { get; private set; }
        public int BCDDevice { get; private set; }
        public int MaxParallelMEAs { get; private set; }

        /// <summary>
        /// Stays -1 until ReadXml stores a file's Version attribute; writing always uses
        /// writeVersion instead.
        /// </summary>
        private int version = -1;


        /// <summary>
        /// Keyed by each Mea's Name, so names read from a file must be unique and non-null, or
        /// Dictionary.Add throws.
        /// </summary>
        private Dictionary<string, Mea> meas = new Dictionary<string, Mea>();

        public Device()
        {
        }

        public List<string> GetMeaNames()
        {
            // Returns a new list, so callers can change it without touching the dictionary.
            return new List<string>(this.meas.Keys);
        }

        public Mea GetMea(string name)
        {
            // An unknown name gives null instead of an exception.
            if (this.meas.ContainsKey(name))
            {
                return this.meas[name];
            }
            return null;
        }

        public void WriteXml(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(name);
            xmlWriter.WriteAttributeString("Version", writeVersion.ToString());

            xmlWriter.WriteElementString("DeviceName", this.DeviceName);
            // Hex with a 0x prefix, e.g. 6699 is written as 0x1A2B; ReadXml parses it back with
            // base 16, which accepts the prefix.
            xmlWriter.WriteElementString("VendorID", "0x" + this.VendorID.ToString("X"));
            xmlWriter.WriteElementString("ProductID", "0x" + this.ProductID.ToString("X"));
            xmlWriter.WriteElementString("BCDDevice", "0x" + this.BCDDevice.ToString("X"));
            xmlWriter.WriteElementString("MaxParallelMEAs", this.MaxParallelMEAs.ToString());

            xmlWriter.WriteStartElement("MEAs");
            // The count tells ReadXml how many MEA elements to read.
            xmlWriter.WriteAttributeString("Count", this.meas.Count.ToString());
            foreach (KeyValuePair<string, Mea> entry in this.meas)
            {
                entry.Value.WriteXml(xmlWriter);
            }
            xmlWriter.WriteEndElement();
        }

        public void ReadXml(XmlReader xmlReader)
        {
            // Read moves onto the first node, and IsStartElement skips whitespace and declarations
            // to the first element, whose name must be the root name or a FieldAccessException
            // follows.
            xmlReader.Read();
            xmlReader.IsStartElement();
            if (name != xmlReader.Name)
            {
                throw (new FieldAccessException("Cannot read Device from file."));
            }
            // A missing Version attribute makes int.Parse throw.
            this.version = int.Parse(xmlReader.GetAttribute("Version"));

            // Loops until the root's end element or the end of input; each pass inspects the
            // current node and then advances with Read.
            while (true)
            {
                if (xmlReader.NodeType == XmlNodeType.EndElement && xmlReader.Name == name)
                {
                    break;
                }
                else if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.IsEmptyElement == false)
                {
                    // Empty elements are skipped, so a field written as an empty tag keeps its
                    // previous value; ReadString leaves the reader on the element's end tag, which
                    // the Read at the bottom moves past.
                    if ("DeviceName" == xmlReader.Name)
                    {
                        this.DeviceName = xmlReader.ReadString();
                    }
                    if ("VendorID" == xmlReader.Name)
                    {
                        this.VendorID = System.Convert.ToInt32(xmlReader.ReadString(), 16);
                    }
                    if ("ProductID" == xmlReader.Name)
                    {
                        this.ProductID = System.Convert.ToInt32(xmlReader.ReadString(), 16);
                    }
                    if ("BCDDevice" == xmlReader.Name)
                    {
                        this.BCDDevice = System.Convert.ToInt32(xmlReader.ReadString(), 16);
                    }
                    if ("MaxParallelMEAs" == xmlReader.Name)
                    {
                        this.MaxParallelMEAs = int.Parse(xmlReader.ReadString());
                    }
                    if ("MEAs" == xmlReader.Name)
                    {
                        // Existing entries are dropped first, then exactly Count entries are read,
                        // each Mea.ReadXml consuming nodes up to its closing MEA tag; a missing
                        // Count attribute makes Int32.Parse throw.
                        this.meas.Clear();
                        int measCount = Int32.Parse(xmlReader.GetAttribute("Count"));
                        for (int i = 0; i < measCount; i++)
                        {
                            Mea mea = new Mea();
                            mea.ReadXml(xmlReader);
                            // Duplicate or null names throw from Dictionary.Add.
                            this.meas.Add(mea.Name, mea);
                        }
                    }
                }
                if (xmlReader.Read() == false)
                {
                    break;
                }
            }
        }

        public void WriteXmlFile(string fileName)
        {
            // A null fileName throws NullReferenceException here, an empty one
            // FieldAccessException.
            if (fileName.Length == 0)
            {
                throw (new FieldAccessException("Cannot write Device to file." + fileName));
            }
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
            // Output is indented with four spaces per level.
            xmlWriterSettings.Indent = true;
            xmlWriterSettings.IndentChars = "    ";
            XmlWriter xmlWriter = XmlWriter.Create(fileName, xmlWriterSettings);
            try
            {
                this.WriteXml(xmlWriter);
                xmlWriter.Flush();
            }
            finally
            {
                // Disposing in finally closes the file even when WriteXml throws.
                if (xmlWriter != null)
                {
                    ((IDisposable)xmlWriter).Dispose();
                }
            }
        }

        public void ReadXmlFile(string fileName)
        {
            XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
            // Default settings; the using block closes the file after ReadXml returns or throws.
            using (System.Xml.XmlReader xmlReader = XmlReader.Create(fileName, xmlReaderSettings))
            {
                ReadXml(xmlReader);
            }
        }

        #region Private
        #region Const-Members
        private const string name = "JaldeVia";
        private const int writeVersion = 1;
        #endregion
        #endregion

        public class Mea
        {
            /// <summary>
            /// Element name of one MEA entry; it hides the outer class's root name inside Mea.
            /// </summary>
            private const string name = "MEA";

            public string Name { get; private set; }
            public string LayoutFile { get; private set; }
            public string RoutingFile { get; private set; }
            public List<string> Wells { get; private set; }

            public Mea()
            {
                // Wells starts empty so ReadXml and WriteXml can use it without a null check.
                this.Wells = new List<string>();
            }

            public void ReadXml(XmlReader xmlReader)
            {
                // Reads forward from the reader's current position, fills fields from elements
                // with known names and returns at the first MEA end tag.
                while (xmlReader.Read())
                {
                    switch (xmlReader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (xmlReader.IsEmptyElement == false)
                            {
                                if ("Name" == xmlReader.Name)
                                {
                                    this.Name = xmlReader.ReadString();
                                }
                                if ("LayoutFile" == xmlReader.Name)
                                {
                                    this.LayoutFile = xmlReader.ReadString();
                                }
                                if ("RoutingFile" == xmlReader.Name)
                                {
                                    this.RoutingFile = xmlReader.ReadString();
                                }
                                if ("Wells" == xmlReader.Name)
                                {
                                    // Wells are collected from the Well child elements up to the
                                    // Wells end tag; a missing Count attribute makes Int32.Parse
                                    // throw.
                                    this.Wells.Clear();
                                    int count = Int32.Parse(xmlReader.GetAttribute("Count"));
                                    while (true)
                                    {
                                        if (xmlReader.NodeType == XmlNodeType.EndElement && xmlReader.Name == "Wells")
                                        {
                                            break;
                                        }
                                        else if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.IsEmptyElement == false)
                                        {
                                            if ("Well" == xmlReader.Name)
                                            {
                                                // Empty Well elements fail the IsEmptyElement check
                                                // and are left out of the list.
                                                this.Wells.Add(xmlReader.ReadString());
                                            }
                                        }
                                        if (xmlReader.Read() == false)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                            break;
                        case XmlNodeType.EndElement:
                            // Only a MEA end tag stops reading; other end tags are passed over.
                            if (xmlReader.Name == name)
                            {
                                return;
                            }
                            break;
                    }
                }
            }

            public void WriteXml(XmlWriter xmlWriter)
            {
                xmlWriter.WriteStartElement(name);

                xmlWriter.WriteElementString("Name", this.Name);
                xmlWriter.WriteElementString("LayoutFile", this.LayoutFile);
                xmlWriter.WriteElementString("RoutingFile", this.RoutingFile);
                xmlWriter.WriteStartElement("Wells");
                // Count is written for symmetry with the Device layout, followed by one Well
                // element per entry in list order.
                xmlWriter.WriteAttributeString("Count", this.Wells.Count.ToString());
                for (int i = 0; i < this.Wells.Count; i++)
                {
                    xmlWriter.WriteElementString("Well", this.Wells[i]);
                }
                xmlWriter.WriteEndElement();

                // Closes the MEA element after the Wells element was closed above.
                xmlWriter.WriteEndElement();
            }
        }
    }
}
