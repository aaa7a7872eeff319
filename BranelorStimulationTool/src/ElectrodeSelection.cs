using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Branelor.InstrumentBase;

namespace Branelor.StimulationTool
{
    /// <summary>
    /// The sites selected for each stimulator, keyed by stimulator ID.
    /// </summary>
    public class ElectrodeSelection
    {
        private const string stimulatorTag = "Stimulator";

        public ElectrodeSelection()
        {
            Selection = new Dictionary<int, List<InfoSite>>();
        }

        /// <summary>
        /// Starts with an empty site list for each of the given stimulators.
        /// </summary>
        public ElectrodeSelection(List<int> stimulatorIDs) : this()
        {
            foreach (int id in stimulatorIDs)
                Selection[id] = new List<InfoSite>();
        }

        public Dictionary<int, List<InfoSite>> Selection { get; }

        /// <summary>
        /// A copy with its own site lists; the sites themselves are shared.
        /// </summary>
        public ElectrodeSelection Copy()
        {
            ElectrodeSelection copy = new ElectrodeSelection();
            foreach (var kvp in Selection)
                copy.Selection.Add(kvp.Key, new List<InfoSite>(kvp.Value));
            return copy;
        }

        public List<int> GetStimulatorIDs()
        {
            return Selection.Keys.ToList();
        }

        /// <summary>
        /// An unknown stimulator has no electrodes.
        /// </summary>
        public List<int> GetElectrodeIDsForStimulator(int stimulatorID)
        {
            List<InfoSite> sites;
            if (!Selection.TryGetValue(stimulatorID, out sites))
                return new List<int>();
            return sites.Select(site => site.ID).ToList();
        }

        /// <summary>
        /// The site names of each stimulator that has sites, e.g. "S1: 12 13, S2: 47".
        /// </summary>
        public string GetSelectionInfo()
        {
            return string.Join(", ", Selection.Where(kvp => kvp.Value.Count > 0)
                .Select(kvp => "S" + kvp.Key + ": " + string.Join(" ", kvp.Value.Select(site => site.Name))));
        }

        public void Write(XmlWriter writer)
        {
            foreach (var kvp in Selection)
            {
                writer.WriteStartElement(stimulatorTag);
                writer.WriteAttributeString("ID", kvp.Key.ToString());
                writer.WriteAttributeString("Count", kvp.Value.Count.ToString());
                foreach (InfoSite site in kvp.Value)
                    site.Write(writer);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Reads the content of the element the reader stands on and stops on its closing tag.
        /// </summary>
        public void Read(XmlReader reader)
        {
            Selection.Clear();
            if (reader.IsEmptyElement)
                return;

            int depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
                    break;
                if (reader.NodeType != XmlNodeType.Element || reader.Name != stimulatorTag)
                    continue;

                int id = int.Parse(reader.GetAttribute("ID"));
                int count = int.Parse(reader.GetAttribute("Count"));
                List<InfoSite> sites = new List<InfoSite>();
                for (int i = 0; i < count; i++)
                {
                    InfoSite site = new InfoSite();
                    site.Read(reader);
                    sites.Add(site);
                }
                Selection[id] = sites;
            }
        }
    }
}
