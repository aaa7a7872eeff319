/*
 * Holds the experiment's instruments, each paired with the metadata of the plug-in that made it,
 * and finds them by role, identifier or interface. The Is... tests behind the data acquisition
 * check and the stimulator lookups compare the plug-in metadata's device category string. The
 * other Get... methods test which interface the instrument object implements. Every lookup that
 * returns one instrument gives the first match in list order, or null. The XML and settings
 * methods walk the same list, so their entries line up index by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Utilities;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// The instruments of an experiment with the metadata of their plug-ins, in the order they
    /// were added.
    /// </summary>
    public class Instruments
    {
        public Instruments()
        {
            // The list is never replaced, and since InstrumentList is exposed, callers can change
            // it directly as well as through Add.
            InstrumentList = new List<Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument>>();
        }

        public List<Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument>> InstrumentList { get; }

        public static bool IsDataAcquisition(Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> instrument)
        {
            // Checks Item1 only, the plug-in metadata, not the instrument's type.
            return IsOfCategory(instrument.Item1, ExtensionEnumerations.DeviceCategory.DataAcquisition);
        }

        public static bool IsMea2100Stimulator(Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> instrument)
        {
            return IsOfCategory(instrument.Item1, ExtensionEnumerations.DeviceCategory.Stimulation);
        }

        public static bool IsME2100ScuStimulator(Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> instrument)
        {
            return IsOfCategory(instrument.Item1, ExtensionEnumerations.DeviceCategory.ScuStimulation);
        }

        public static bool IsW2100Stimulator(Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> instrument)
        {
            return IsOfCategory(instrument.Item1, ExtensionEnumerations.DeviceCategory.W2100Stimulation);
        }

        public void Add(Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> instrument)
        {
            // No check for duplicates or for a second data acquisition.
            InstrumentList.Add(instrument);
        }

        public void RemoveInstrument(IMultichannelSuiteInstrument instrument)
        {
            // Matches by reference, so every entry holding this exact object is removed, even if
            // another instrument has an equal ID.
            InstrumentList.RemoveAll(t => ReferenceEquals(t.Item2, instrument));
        }

        public IMultichannelSuiteInstrument FindFromID(InstrumentIdentifier id)
        {
            // Instruments without an ID are skipped; null is returned when none matches.
            return InstrumentList.Select(t => t.Item2).FirstOrDefault(i => i.ID != null && i.ID.Equals(id));
        }

        /// <summary>
        /// The data source of the experiment: the hardware acquisition, the replayer or an
        /// explorer.
        /// </summary>
        public IDataAcquisition GetDataAcquisition()
        {
            // The first instrument in list order that implements the interface, or null when none
            // does.
            return InstrumentList.Select(t => t.Item2).OfType<IDataAcquisition>().FirstOrDefault();
        }

        public IHardwareDataAcquisition GetHardwareDataAcquisition()
        {
            return InstrumentList.Select(t => t.Item2).OfType<IHardwareDataAcquisition>().FirstOrDefault();
        }

        public IReplayer GetReplayer()
        {
            return InstrumentList.Select(t => t.Item2).OfType<IReplayer>().FirstOrDefault();
        }

        public IOfflineExplorer GetExplorer()
        {
            return InstrumentList.Select(t => t.Item2).OfType<IOfflineExplorer>().FirstOrDefault();
        }

        public IRecorder GetRecorder()
        {
            // GetRecorderInstrument already picked an instrument implementing IRecorder, so the
            // cast yields null only when there is none.
            return GetRecorderInstrument() as IRecorder;
        }

        public IMultichannelSuiteInstrument GetRecorderInstrument()
        {
            return InstrumentList.Select(t => t.Item2).FirstOrDefault(i => i is IRecorder);
        }

        public IMultichannelSuiteInstrument GetMea2100Stimulator()
        {
            // The null-conditional gives null when no instrument of that category is present.
            return InstrumentList.FirstOrDefault(IsMea2100Stimulator)?.Item2;
        }

        public IMultichannelSuiteInstrument GetME2100ScuStimulator()
        {
            return InstrumentList.FirstOrDefault(IsME2100ScuStimulator)?.Item2;
        }

        public IMultichannelSuiteInstrument GetW2100Stimulator()
        {
            return InstrumentList.FirstOrDefault(IsW2100Stimulator)?.Item2;
        }

        public List<IDataProcessingInstrument> GetDataProcessingInstruments()
        {
            return InstrumentList.Select(t => t.Item2).OfType<IDataProcessingInstrument>().ToList();
        }

        /// <summary>
        /// One "Instrument" element per instrument: its identifier, its data and its settings.
        /// </summary>
        public List<XElement> GetInstrumentXmlElements()
        {
            var elements = new List<XElement>();
            foreach (IMultichannelSuiteInstrument instrument in InstrumentList.Select(t => t.Item2))
            {
                // Each element carries a Version attribute "1" and the ID serialized to XML.
                var element = new XElement("Instrument", new XAttribute("Version", "1"), XElement.Parse(YaxSerialization.ToXmlString(instrument.ID)));
                var data = new XElement("InstrumentData");
                string dataXml = instrument.GetInstrumentXmlString();
                // A null or empty string from the instrument leaves InstrumentData empty; any
                // other text must be well-formed XML, or XElement.Parse throws.
                if (!string.IsNullOrEmpty(dataXml))
                {
                    data.Add(XElement.Parse(dataXml));
                }
                element.Add(data);
                // The settings must also serialize to parsable XML.
                element.Add(new XElement("Settings", XElement.Parse(instrument.Settings.GetXmlString())));
                elements.Add(element);
            }
            return elements;
        }

        /// <summary>
        /// One entry per instrument, in the order of GetInstrumentXmlElements; an empty entry makes
        /// the recorder write that instrument's settings to a file of their own.
        /// </summary>
        public List<string> GetInstrumentSettingsHtml()
        {
            // One empty string per instrument, so the count always matches InstrumentList.
            return InstrumentList.Select(t => string.Empty).ToList();
        }

        private static bool IsOfCategory(IBranelorExtensionMetadata metadata, ExtensionEnumerations.DeviceCategory category)
        {
            // Plain string equality, so the category strings must match exactly, letter case
            // included.
            return metadata.DeviceCategory == ExtensionEnumerations.GetDeviceCategoryString(category);
        }
    }
}
