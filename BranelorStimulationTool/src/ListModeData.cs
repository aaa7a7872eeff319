/*
 * Keeps an ordered sequence of electrode-selection patterns together with loop settings, MeaID,
 * MeaName and SCU information, and saves or loads it as XML. A cursor index marks the current
 * pattern. Adding a pattern moves the cursor to it, and removing one steps the cursor back.
 * Adding, editing or removing a pattern rebuilds names from each pattern's position and sites.
 * Write emits a ListModeData element whose ElectrodePatterns Count attribute tells Read how many
 * pattern elements to consume, and each pattern serialises itself. ReadMeaID and ReadScuInfo each
 * open a file separately to pull out one part without loading the rest.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using System.Linq;

namespace Branelor.StimulationTool
{
    public class ListModeData
    {
        /// <summary>
        /// Root element name; Read, ReadMeaID and ReadScuInfo throw InvalidDataException when the
        /// document's first element has another name.
        /// </summary>
        private const string TagName = "ListModeData";
        private const int WriteVersion = 2;

        #region Fields
        /// <summary>
        /// Index into ElectrodePatterns. It is not checked against the list bounds, so callers of
        /// SetCurrentPatternIX must keep it in range.
        /// </summary>
        private int currentPattern;
        #endregion

        #region Properties
        /// <summary>
        /// List order is the playback sequence, and pattern names are numbered from one by position
        /// in it.
        /// </summary>
        public List<ListModePattern> ElectrodePatterns { get; set; }
        public bool Loop { get; set; }
        /// <summary>
        /// A new instance starts at 0, while Clear sets this to 1.
        /// </summary>
        public int LoopCount { get; set; }
        public string MeaID { get; set; }
        public string MeaName { get; set; }

        public ScuInfo ScuInfo { get; set; }


        #endregion

        #region Constructor

        /// <summary>
        /// Starts empty with the cursor at 0, so GetCurrentPattern returns null until a pattern is
        /// added.
        /// </summary>
        public ListModeData()
        {
            this.ElectrodePatterns = new List<ListModePattern>();
            this.ScuInfo = new ScuInfo();
            this.currentPattern = 0;
        }
        #endregion



        /// <summary>
        /// Creates a copy of the list mode data with deep copies of its patterns
        /// </summary>
        /// <returns>Returns the copy</returns>
        public ListModeData Copy()
        {
            ListModeData copy = new ListModeData();

            foreach (ListModePattern pattern in this.ElectrodePatterns)
            {
                // Each pattern is copied with its own Copy, so renaming or changing sites in the
                // copy leaves this list untouched.
                copy.ElectrodePatterns.Add(pattern.Copy());
            }

            copy.MeaID = this.MeaID;
            copy.MeaName = this.MeaName;
            copy.Loop = this.Loop;
            copy.LoopCount = this.LoopCount;
            copy.ScuInfo = this.ScuInfo;

            // The cursor is not carried over; the copy starts at pattern 0.
            return copy;
        }


        // Clears the patterns
        public void Clear()
        {
            // The cursor index is left as it was, and ScuInfo is cleared in place rather than
            // replaced.
            this.ElectrodePatterns.Clear();
            this.MeaID = string.Empty;
            this.MeaName = string.Empty;
            this.Loop = false;
            this.LoopCount = 1;
            this.ScuInfo.Clear();
        }

        //Add a new electrode selection pattern to the end of the sequence
        internal void AddNewPatternWithSites(string name, ElectrodeSelection selection)
        {
            // The name comes from the selection and the position the pattern is about to take:
            // with two patterns already present the new one is number 3, giving "3: P " followed
            // by the selection info.
            string nameUsingSelection = GetStandardizedName(selection, this.ElectrodePatterns.Count);

            ListModePattern newPattern = new ListModePattern {Name = nameUsingSelection, Sites = selection};
            this.ElectrodePatterns.Add(newPattern);
            currentPattern = this.ElectrodePatterns.Count - 1;
        }

        /// <summary>
        /// Adds a clone of the current pattern as a neaw pattern
        /// </summary>
        /// <returns>The added pattern</returns>
        public ListModePattern AddClone()
        {
            // Throws if the list is empty, because GetCurrentPattern then returns null. The
            // returned pattern is a separate copy from the one added to the list, which is built
            // by AddNewPatternWithSites.
            ListModePattern pattern = GetCurrentPattern().Copy();
            // The clone is appended at the end of the sequence, not after the current pattern, and
            // becomes current.
            AddNewPatternWithSites(pattern.Name, pattern.Sites);
            return pattern;
        }

        /// <summary>
        /// Removes the current pattern
        /// </summary>
        public void RemoveCurrentPattern()
        {
            // RemoveAt throws ArgumentOutOfRangeException if the cursor is outside the list,
            // including when the list is empty.
            this.ElectrodePatterns.RemoveAt(currentPattern);
            // The cursor moves to the previous pattern. Removing the first would leave -1, so it
            // is pulled back to 0 while patterns remain; removing the only pattern leaves -1 until
            // the next add sets it.
            this.currentPattern -= 1;
            if (this.ElectrodePatterns.Count > 0 && this.currentPattern < 0)
            {
                currentPattern = 0;
            }

            // All names are rebuilt so numbers stay contiguous: removing pattern 2 of 3 renames
            // the former third pattern to number 2.
            int i = 0;
            foreach (ListModePattern pattern in this.ElectrodePatterns)
            {
                pattern.Name = GetStandardizedName(pattern.Sites, i);
                i += 1;
            }
        }

        /// <summary>
        /// Sets the sites to the current pattern
        /// </summary>
        public void SetSitesToCurrentPattern(ElectrodeSelection sites)
        {
            // Only the current pattern is renamed; it keeps its position number, and its name
            // reflects the new sites.
            this.ElectrodePatterns[this.currentPattern].Sites = sites;
            this.ElectrodePatterns[this.currentPattern].Name = GetStandardizedName(sites, this.currentPattern);
            
        }

        /// <summary>
        /// Returns the current pattern
        /// </summary>
        public ListModePattern GetCurrentPattern()
        {
            // An empty list yields null rather than throwing; with patterns present, an
            // out-of-range cursor makes the indexer throw.
            if (this.ElectrodePatterns.Count == 0)
            {
                return null;
            }
            return this.ElectrodePatterns[currentPattern];
        }


        internal int GetCurrentPatternIX()
        {
            return this.currentPattern;
        }

        /// <summary>
        /// Sets the ID (the index number in the sequence) of the current pattern
        /// </summary>
        internal void SetCurrentPatternIX(int newPattern)
        {
            this.currentPattern = newPattern;
        }

        /// <summary>
        /// Gets the standardized name for a given pattern using the selection and the pattern number
        /// </summary>
        private string GetStandardizedName(ElectrodeSelection selection, int patternNumber)
        {
            string selectionInfo = selection.GetSelectionInfo();
            // Builds the one-based number, a colon, the letter P and the selection info, so index
            // 0 gives "1: P " plus the info text.
            return string.Format("{0}: {1} " + selectionInfo, patternNumber+1, "P");
        }


        /// <summary>
        /// Stimulator IDs are taken from the first pattern only and then used for every pattern; an
        /// empty sequence yields an empty list.
        /// </summary>
        private List<int> getAllStimulatorIDs()
        {
            List<int> stimulatorIDs = new List<int>();

            int patternCount = this.ElectrodePatterns.Count;
            if (patternCount > 0)
                stimulatorIDs = this.ElectrodePatterns[0].Sites.GetStimulatorIDs();

            return stimulatorIDs;
        }

        /// <summary>
        /// USed to get the selected electrode IDs of the pattern
        /// </summary>
        public List<Dictionary<int, List<int>>> GetSelectedElectrodeIDs()
        {
           List<int> stimulatorIDs = getAllStimulatorIDs();

           // One dictionary per pattern, in sequence order, each mapping every stimulator ID from
           // the first pattern to that pattern's electrode IDs for it.
           List<Dictionary<int, List<int>>> allPatternCGPs = new List<Dictionary<int, List<int>>>();

           for (int patternID = 0; patternID < this.ElectrodePatterns.Count; patternID++)
           {
               Dictionary<int, List<int>> electrodeIDs = new Dictionary<int, List<int>>(); //The stimulator ID and the selected electrodes for that stimulator

               foreach (int stimulatorID in stimulatorIDs)
               {
                   List<int> selectedElectrodes = this.ElectrodePatterns[patternID].GetElectrodeIDsForStimulator(stimulatorID);
                   // Dictionary.Add throws ArgumentException if the first pattern reports the same
                   // stimulator ID twice.
                   electrodeIDs.Add(stimulatorID, selectedElectrodes);
               }


               allPatternCGPs.Add(electrodeIDs);
           }
            return allPatternCGPs;
        }

        internal void WriteFile(string fileName)
        {
            // An empty name returns without writing anything; a null name throws here.
            if (fileName.Length == 0)
                return;

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "    ";

            // Disposing the writer closes the file once Write has finished.
            using (XmlWriter writer = XmlWriter.Create(fileName, settings))
            {
                this.Write(writer);
            }
        }

        internal void Write(XmlWriter writer)
        {
            writer.WriteStartElement(ListModeData.TagName);
            writer.WriteAttributeString("Version", ListModeData.WriteVersion.ToString());
            // Records local time of writing in the sortable "s" pattern, year-month-day, then T,
            // then hour:minute:second.
            writer.WriteAttributeString("Date", System.DateTime.Now.ToString("s"));
            writer.WriteElementString("MeaID", this.MeaID);
            writer.WriteElementString("MeaName", this.MeaName);
            writer.WriteElementString("Loop", (this.Loop ? "true" : "false"));
            writer.WriteElementString("LoopCount", this.LoopCount.ToString());
            writer.WriteStartElement("ElectrodePatterns");
            // Read uses this Count to decide how many ListModePattern elements to consume.
            writer.WriteAttributeString("Count", this.ElectrodePatterns.Count.ToString());

            foreach (ListModePattern pattern in this.ElectrodePatterns)
            {
                pattern.Write(writer);
            }
            writer.WriteEndElement();

            // ScuInfo follows the patterns inside the root element.
            this.ScuInfo.Write(writer);
            
            writer.WriteEndElement();
            writer.Flush();
        }


        /// <summary>
        /// Values missing from the file keep what this instance held before; the pattern list is
        /// replaced only when an ElectrodePatterns element is found.
        /// </summary>
        internal void ReadFile(string fileName)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            using (XmlReader reader = XmlReader.Create(fileName, settings))
            {
                this.Read(reader);
            }
        }

        internal void Read(XmlReader reader)
        {
            // MoveToContent skips the declaration and whitespace so the root name can be checked.
            reader.MoveToContent();
            if (reader.Name != ListModeData.TagName)
                throw new InvalidDataException("Tag '" + ListModeData.TagName + "' not found");


            // Walks node by node until the closing ListModeData tag or the end of input.
            while(reader.NodeType != XmlNodeType.EndElement || reader.Name != ListModeData.TagName)
            {
                // Empty elements such as a self-closed MeaID are skipped, leaving the previous
                // value in place.
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    // ReadElementContentAsString moves the reader past the element, so the checks
                    // that follow see the next node.
                    if (reader.Name == "MeaID")
                        this.MeaID = reader.ReadElementContentAsString();
                    
                    if (reader.Name == "MeaName")
                        this.MeaName = reader.ReadElementContentAsString();

                    if (reader.Name == "Loop")
                    {
                        string loopString = reader.ReadElementContentAsString();
                        // Only the exact text "true" gives true; any other text, including "True",
                        // gives false.
                        this.Loop = loopString == "true" ? true : false;
                    }

                    if (reader.Name == "LoopCount")
                        this.LoopCount = reader.ReadElementContentAsInt();                       
                    
                    
                    if (reader.Name == "ElectrodePatterns" && reader.IsStartElement())
                    {
                        // Existing patterns are discarded and the cursor is reset before reading.
                        // A missing or non-numeric Count parses to 0, so then no patterns are
                        // read.
                        this.ElectrodePatterns.Clear();
                        this.currentPattern = 0;
                        int count;
                        int.TryParse(reader.GetAttribute("Count"), out count);
                        for (int i = 0; i < count; i++)
                        {
                            ListModePattern pattern = new ListModePattern();
                            // Each pattern's Read first advances to its own element, so patterns
                            // are consumed one after another from the current position.
                            pattern.Read(reader);
                            this.ElectrodePatterns.Add(pattern);
                        }
                    }

                    if(reader.Name == "ScuInfo" && reader.IsStartElement())
                    {
                        // Fills the existing ScuInfo object rather than replacing it.
                        ScuInfo.Read(reader);
                    }

                    if (reader.Name == "ElectrodePatterns" && reader.NodeType == XmlNodeType.EndElement)
                        break;
                }

                // Stops at end of input even if the closing root tag was never seen.
                if (!reader.Read())               
                        break;                
            }
        }

        /// <summary>
        /// Returns the text of the first non-empty MeaID element, or an empty string when none
        /// appears before the root closes.
        /// </summary>
        internal string ReadMeaID(string fileName)
        {
            string meaID = string.Empty;
            XmlReaderSettings settings = new XmlReaderSettings();
            using (XmlReader reader = XmlReader.Create(fileName, settings))
            {
                reader.MoveToContent();
                if (reader.Name != ListModeData.TagName)
                    throw new InvalidDataException("Tag '" + ListModeData.TagName + "' not found");


                while (reader.NodeType != XmlNodeType.EndElement || reader.Name != ListModeData.TagName)
                {
                    if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                    {
                        if (reader.Name == "MeaID")
                        {
                            meaID = reader.ReadElementContentAsString();
                            // Stops at the first MeaID and leaves the rest of the file unread.
                            break;
                        }                        
                    }

                    if (!reader.Read())
                        break;
                }
            }
            return meaID;
        }

        /// <summary>
        /// Returns a new ScuInfo filled from the file's ScuInfo element, or a default one if the
        /// file has none; this instance is not changed.
        /// </summary>
        public ScuInfo ReadScuInfo(string fileName)
        {
            ScuInfo info = new ScuInfo();
            XmlReaderSettings settings = new XmlReaderSettings();
            using (XmlReader reader = XmlReader.Create(fileName, settings))
            {
                reader.MoveToContent();
                if (reader.Name != ListModeData.TagName)
                    throw new InvalidDataException("Tag '" + ListModeData.TagName + "' not found");


                while (reader.NodeType != XmlNodeType.EndElement || reader.Name != ListModeData.TagName)
                {
                    if (reader.Name == "ScuInfo" && reader.IsStartElement())
                        info.Read(reader);
 
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == TagName)
                        break;

                    if (!reader.Read())
                        break;
                }
            }

            return info;
        }
    }
}
