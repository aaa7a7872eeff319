namespace Branelor.DeviceTools
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using System.Xml.Serialization;
    using YAXLib;

    /// <summary>
    /// <see cref="Me2100ScuSettings"/> contains information about the SCU and its connected MEA2100 headstages.
    /// </summary>
    public class Me2100ScuSettings
    {
        /// <summary>
        /// This element name differs from the class name and must match in both Write and Read.
        /// </summary>
        private const string Name = "Me2100Settings";

        /// <summary>
        /// Gets the maximum number of headstages attached to one SCU.
        /// </summary>
        public static readonly int MaxNumberOfMe2100Headstages = 4;

        /// <summary>
        /// Default time to stay active during a complete suspend/resume cycle.
        /// </summary>
        private const int DefaultSuspendModeAcqDuration = 300;

        /// <summary>
        /// Default time to wait during a complete suspend/resume cycle.
        /// </summary>
        private const int DefaultSuspendModeSleepDuration = 3300;

        /// <summary>
        /// Gets or sets the version
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// Gets or sets the name of the Device.
        /// </summary>
        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public string DeviceName { get; set; }
        
        /// <summary>
        /// Gets or sets the (maximal 4) headstage settings available on this SCU.
        /// </summary>
        public Dictionary<string, Me2100HeadstageSetting> HeadstageSettings { get; set; }

        /// <summary>
        /// Gets or sets a value indicating full multi headstage mode or not.
        /// </summary>
        public bool MultiHeadstageMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating full multi instance mode or not.
        /// </summary>
        public bool IsMe2100MultiInstanceMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the suspend mode is enabled.
        /// </summary>
        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool SuspendModeEnabled { get; set; }

        /// <summary>
        /// Gets or sets the time in seconds how long to stay active during each suspend mode.
        /// </summary>
        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Ignore, DefaultValue = DefaultSuspendModeAcqDuration)]
        public int SuspendModeAcqDuration { get; set; }

        /// <summary>
        /// Gets or sets the time in seconds how long to sleep during each suspend mode.
        /// </summary>
        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Ignore, DefaultValue = DefaultSuspendModeSleepDuration)]
        public int SuspendModeSleepDuration { get; set; }

        /// <summary>
        /// Gets or sets the selected multi instance management software instance serial number.
        /// </summary>
        public string SelectedMultiInstanceSerialNumber { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Me2100ScuSettings"/> class.
        /// </summary>
        public Me2100ScuSettings()
        {
            this.Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Me2100ScuSettings"/> class.
        /// </summary>
        /// <param name="deviceName">The name of the SCU device.</param>
        public Me2100ScuSettings(string deviceName)
        {
            this.Initialize();
            this.DeviceName = deviceName;
        }

        private void Initialize()
        {
            // Version 2 is the format that carries the suspend-mode elements; Read only applies
            // them when the stored version is above 1.
            this.Version = 2;
            this.HeadstageSettings = new Dictionary<string, Me2100HeadstageSetting>();
            // A fresh instance starts in multi headstage mode with suspend mode off and the
            // default 300 s active and 3300 s sleep durations.
            this.MultiHeadstageMode = true;
            this.IsMe2100MultiInstanceMode = false;
            this.SelectedMultiInstanceSerialNumber = string.Empty;
            this.SuspendModeEnabled = false;
            this.SuspendModeAcqDuration = DefaultSuspendModeAcqDuration;
            this.SuspendModeSleepDuration = DefaultSuspendModeSleepDuration;
        }

        /// <summary>
        /// Checks whether this dictionary contains multiple same headstage serial numbers
        /// </summary>
        /// <param name="headstageIDs">The list of <see cref="Me2100HeadstageSetting"/>s showing discovered information by scan</param>
        /// <returns>Returns <see cref="DeviceResult"></see> containing the error if cross-contamination has been found.</returns>
        public DeviceResult CreateHeadstageSettingsFromScan(List<Me2100HeadstageSetting> headstageIDs)
        {
            // Headstages are keyed by serial number; the first headstage with a given serial is
            // kept, and later duplicates are only listed in the failure message.
            bool foundCrosscontamination = false;
            var results = "Headstage serial number found multiple times: ";

            // The previous dictionary is replaced outright, so settings from an earlier scan do
            // not survive a rescan.
            this.HeadstageSettings = new Dictionary<string, Me2100HeadstageSetting>();
            foreach (Me2100HeadstageSetting hs in headstageIDs)
            {
                if (this.HeadstageSettings.ContainsKey(hs.SerialNumber))
                {
                    foundCrosscontamination = true;
                    // Each duplicate serial is followed by ", ", so the message ends with a
                    // trailing separator; a serial seen three times appears twice.
                    results += hs.SerialNumber;
                    results += ", ";
                }
                else
                {
                    this.HeadstageSettings.Add(hs.SerialNumber, hs);
                }
            }

            return foundCrosscontamination ? DeviceResult.CreateFailResult(results) : DeviceResult.CreateOkResult();
        }

        /// <summary>
        /// Gets the number of selected MEA2100 headstages.
        /// </summary>
        /// <returns>The number of selected MEA2100 headstages.</returns>
        public int GetNumberOfSelectedMe2100Headstages()
        {
            int selectedHeadstages = 0;
            foreach (KeyValuePair<string, Me2100HeadstageSetting> pair in this.HeadstageSettings)
            {
                if (pair.Value.Selected)
                {
                    selectedHeadstages++;
                }
            }

            return selectedHeadstages;
        }

        /// <summary>
        /// Sets a channel of the headstage with the given serial number
        /// </summary>
        /// <param name="serialNumber">Serial number of MEA2100 headstage</param>
        /// <param name="selected">Selected or not</param>
        /// <param name="hardwareID">ID of channel that should be set</param>
        public void SetChannelSelected(string serialNumber, bool selected, int hardwareID)
        {
            // This throws if the serial is not a key or if hardwareID is outside 0 to
            // ChannelSelection.Count - 1.
            this.HeadstageSettings[serialNumber].ChannelSelection[hardwareID] = selected;
        }

        /// <summary>
        /// Gets the selected MEA2100 headstage settings
        /// </summary>
        /// <returns>A list of MEA2100 headstage settings.</returns>
        public List<Me2100HeadstageSetting> GetSelectedMe2100HeadstageSettings()
        {
            var serialNumbers = this.GetSelectedMe2100HeadstageSerialNumbers();

            var results = new List<Me2100HeadstageSetting>();

            foreach (var sN in serialNumbers)
            {
                // Lookup goes by each setting's SerialNumber, so this throws if a setting is
                // stored under a key different from its own serial.
                results.Add(this.HeadstageSettings[sN]);
            }

            return results;
        }

        /// <summary>
        /// Gets the selected MEA2100 headstages serial numbers
        /// </summary>
        /// <returns>A list of MEA2100 Headstage serial numbers.</returns>
        private List<string> GetSelectedMe2100HeadstageSerialNumbers()
        {
            List<string> selected = new List<string>();

            foreach (KeyValuePair<string, Me2100HeadstageSetting> pair in this.HeadstageSettings)
            {
                if (pair.Value.Selected)
                {
                    selected.Add(pair.Value.SerialNumber);
                }
            }

            return selected;
        }

        /// <summary>
        /// Write to xml stream.
        /// </summary>
        /// <param name="writer">The xml writer</param>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(Name);
            writer.WriteAttributeString("Version", this.Version.ToString());
            writer.WriteElementString("MultiHeadstageMode", this.MultiHeadstageMode.ToString());
            writer.WriteElementString("IsMe2100MultiInstanceMode", this.IsMe2100MultiInstanceMode.ToString());
            writer.WriteElementString("SelectedMultiInstanceSerialNumber", this.SelectedMultiInstanceSerialNumber);
            writer.WriteElementString("SuspendModeEnabled", this.SuspendModeEnabled.ToString());
            writer.WriteElementString("SuspendModeAcqDuration", this.SuspendModeAcqDuration.ToString());
            writer.WriteElementString("SuspendModeSleepDuration", this.SuspendModeSleepDuration.ToString());
            // DeviceName is written even when null; XmlWriter then writes an empty element.
            writer.WriteElementString("DeviceName", this.DeviceName);

            writer.WriteStartElement("HeadstageSettings");

            // Read needs this Count attribute; without it no headstages are read at all.
            writer.WriteAttributeString("Count", this.HeadstageSettings.Count.ToString());
            foreach (KeyValuePair<string, Me2100HeadstageSetting> pair in this.HeadstageSettings)
            {
                writer.WriteStartElement("item");

                writer.WriteStartElement("key");
                writer.WriteString(pair.Key);
                writer.WriteEndElement();

                writer.WriteStartElement("value");

                // The nested setting writes its own Me2100HeadstageSetting element inside the
                // value element, which Read expects by that exact name.
                pair.Value.Write(writer);

                writer.WriteEndElement();
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Gets the settings values from xml
        /// </summary>
        /// <param name="reader">The xml reader</param>
        public void Read(XmlReader reader)
        {
            // The existing dictionary is cleared in place, so other holders of this dictionary
            // also see it emptied.
            var hsDict = this.HeadstageSettings;
            hsDict.Clear();

            // MoveToContent skips the declaration and whitespace so that the loop begins on the
            // root element.
            reader.MoveToContent();

            // The loop runs until the reader reaches the end tag of the Me2100Settings element or
            // runs out of input.
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != Name)
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (!reader.IsEmptyElement)
                        {
                            if (reader.IsStartElement())
                            {
                                // The version is read from the root attribute before its children,
                                // so the version check below already sees the stored value.
                                if (reader.Name == Name)
                                {
                                    var version = reader.GetAttribute("Version");
                                    this.Version = int.Parse(version);
                                }

                                if (reader.Name == "MultiHeadstageMode")
                                {
                                    var val = reader.ReadElementString();
                                    this.MultiHeadstageMode = bool.Parse(val);
                                }

                                if (reader.Name == "IsMe2100MultiInstanceMode")
                                {
                                    var val = reader.ReadElementString();
                                    this.IsMe2100MultiInstanceMode = bool.Parse(val);
                                }

                                if (reader.Name == "SelectedMultiInstanceSerialNumber")
                                {
                                    this.SelectedMultiInstanceSerialNumber = reader.ReadElementString();
                                }

                                // Files with version 1 or lower keep the default suspend values,
                                // even if such elements happen to be present.
                                if (this.Version > 1)
                                {
                                    if (reader.Name == "SuspendModeEnabled")
                                    {
                                        // ReadString leaves the reader on the end tag, and the
                                        // Read at the bottom of the loop steps past it.
                                        var val = reader.ReadString();
                                        this.SuspendModeEnabled = bool.Parse(val);
                                    }

                                    if (reader.Name == "SuspendModeAcqDuration")
                                    {
                                        var val = reader.ReadString();
                                        this.SuspendModeAcqDuration = int.Parse(val);
                                    }

                                    if (reader.Name == "SuspendModeSleepDuration")
                                    {
                                        var val = reader.ReadString();
                                        this.SuspendModeSleepDuration = int.Parse(val);
                                    }
                                }

                                if (reader.Name == "DeviceName")
                                {
                                    this.DeviceName = reader.ReadElementString();
                                }

                                if (reader.Name == "HeadstageSettings")
                                {
                                    // Files with a HeadstageSettings element but no Count
                                    // attribute load with no headstages.
                                    var countAttr = reader.GetAttribute("Count");
                                    if (countAttr != null)
                                    {
                                        var count = int.Parse(countAttr);

                                        // dummy read
                                        int i = 0;
                                        // This steps from the HeadstageSettings start tag to its
                                        // first child; ReadStartElement then skips any whitespace
                                        // before item.
                                        reader.Read();
                                        while (i < count)
                                        {
                                            reader.ReadStartElement("item");
                                            reader.ReadStartElement("key");
                                            var key = reader.ReadString();
                                            reader.ReadEndElement();

                                            reader.ReadStartElement("value");
                                            reader.ReadStartElement(nameof(Me2100HeadstageSetting));
                                            var hsSetting = new Me2100HeadstageSetting();
                                            // The nested Read stops on the setting's own end tag,
                                            // which the next ReadEndElement consumes.
                                            hsSetting.Read(reader);

                                            reader.ReadEndElement();
                                            reader.ReadEndElement(); // value
                                            reader.ReadEndElement(); // item

                                            this.HeadstageSettings.Add(key, hsSetting);

                                            i++;
                                        }
                                    }
                                }
                            }
                        }

                        break;

                    default:
                        break;
                }

                if (reader.Read())
                {
                    continue;
                }

                break;
            }
        }

        /// <summary>
        /// Gets the STG info including conversion factors for the MeasurementSettings
        /// </summary>
        /// <returns>
        /// A list of STG settings per headstage.
        /// </returns>
        public List<W2100StgInfo> GetMe2100StgInfos()
        {
            var stgInfos = new List<W2100StgInfo>();

            // One entry is produced per headstage in the dictionary, in dictionary order, so
            // indices match the HeadstageSettings enumeration.
            foreach (var pair in this.HeadstageSettings)
            {
                if (pair.Value.Connected)
                {
                    // Stimulation type is always Neuro for connected headstages, and the connector
                    // index serves as the timeslot number.
                    var info = new W2100StgInfo
                    {
                        CurrentRangeInNanoAmp = pair.Value.Me2100CurrentRangeInNanoAmp,
                        CurrentResolutionInNanoAmp = pair.Value.Me2100CurrentResolutionInNanoAmp,
                        VoltageRangeInMicroVolt = pair.Value.Me2100VoltageRangeInMicroVolt,
                        VoltageResolutionInMicroVolt = pair.Value.Me2100VoltageResolutionInMicroVolt,
                        TimeResolutionInNanoSeconds = pair.Value.Me2100TimeResolutionInNanoSeconds,
                        SerialNumber = pair.Value.SerialNumber,
                        StimulationType = EnW2100StimulationType.Neuro,
                        TimeslotNumber = pair.Value.HeadstageConnectorIndex,
                        ConsecutiveHeadstageIndex = pair.Value.ConsecutiveHeadstageIndex,
                        DacVoltageRange = pair.Value.DacVoltageRange,
                        DacVoltageResolution = pair.Value.DacVoltageResolution,
                        DacCurrentRange = pair.Value.DacCurrentRange,
                        DacCurrentResolution = pair.Value.DacCurrentResolution,
                        DacBits = pair.Value.DacBits,
                    };

                    stgInfos.Add(info);
                }
                else
                {
                    // Disconnected headstages still get a placeholder entry with timeslot -1 and
                    // an empty serial, so the list length equals the headstage count.
                    var info = new W2100StgInfo
                    {
                        SerialNumber = string.Empty,
                        TimeslotNumber = -1,
                    };

                    stgInfos.Add(info);
                }
            }

            return stgInfos;
        }

        /// <summary>
        /// Creates a deep copy of this object.
        /// </summary>
        /// <returns>A deep copy of this object.</returns>
        public Me2100ScuSettings Copy()
        {
            // The constructor sets the device name; the empty dictionary is then filled with
            // copies made by the copy constructor, so no setting is shared with the source.
            var result = new Me2100ScuSettings(this.DeviceName)
            {
                HeadstageSettings = new Dictionary<string, Me2100HeadstageSetting>(),
            };

            foreach (var pair in this.HeadstageSettings)
            {
                result.HeadstageSettings.Add(pair.Key, new Me2100HeadstageSetting(pair.Value));
            }

            result.Version = this.Version;
            result.MultiHeadstageMode = this.MultiHeadstageMode;
            result.IsMe2100MultiInstanceMode = this.IsMe2100MultiInstanceMode;
            result.SelectedMultiInstanceSerialNumber = this.SelectedMultiInstanceSerialNumber;
            result.SuspendModeEnabled = this.SuspendModeEnabled;
            result.SuspendModeAcqDuration = this.SuspendModeAcqDuration;
            result.SuspendModeSleepDuration = this.SuspendModeSleepDuration;

            return result;
        }

        /// <summary>
        /// Gets the STG Timeslot numbers or connector indices.
        /// </summary>
        /// <returns>List of all connected timeslot numbers.</returns>
        public List<int> GetStgTimeslotNumbersOrConnectorIndices()
        {
            // The result includes -1 for each disconnected headstage.
            return this.GetMe2100StgInfos().Select(info => info.TimeslotNumber).ToList();
        }

        /// <summary>
        /// Gets the stimulation specific STG timeslot numbers or connector indices.
        /// These are only the timeslots of stimulation headstages.
        /// <remarks> Important only for processings which
        /// need the direct StimulationUnit (StatusLed and InputTriggerScan).</remarks>
        /// </summary>
        /// <returns>List of stimulation timeslots or connector indices.</returns>
        public List<int> GetValidStimulationTimeslotNumbers()
        {
            var list = new List<int>();

            // Placeholder entries for disconnected headstages keep the default StimulationType, so
            // whether they are listed depends on that enum's default value.
            foreach (var info in this.GetMe2100StgInfos())
            {
                switch (info.StimulationType)
                {
                    case EnW2100StimulationType.Neuro:
                    case EnW2100StimulationType.Opto:
                        list.Add(info.TimeslotNumber);
                        break;

                    default:
                        break;
                }
            }

            return list;
        }
    }
}
