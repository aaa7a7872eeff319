using Branelor.DeviceTools;
using Branelor.Usb;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace JaldeVia
{
    /// <summary>
    /// The settings of the W2100
    /// </summary>
    public class W2100Settings
    {
        /// <summary>
        /// Gets the version of the settings.
        /// </summary>
        public int Version { get; private set; }


        /// <summary>
        /// Id of the hardware device. This id was determined by the hardware.
        /// </summary>
        public global::Branelor.DeviceTools.DeviceID DeviceID { get; set; }

        /// <summary>
        /// Settings of all connected and selected headstages. Format: SN + Settings.
        /// </summary>
        public SortedDictionary<string, WpaSetting> Settings { get; set; }

        /// <summary>
        /// Flag if the multi headstage is enabled, meaning that the W2100 is configured to
        /// support up to four headstages.
        /// </summary>
        public bool MultiHeadstageMode { get; set; }

        /// <summary>
        /// Flag if the suspend mode should be enabled.
        /// </summary>
        public bool SuspendModeEnabled { get; set; }

        /// <summary>
        /// Duration of a suspend mode acquisition phase.
        /// </summary>
        public int SuspendModeAcqDuration { get; set; }

        /// <summary>
        /// Duration of the sleep period in the suspend mode.
        /// </summary>
        public int SuspendModeSleepDuration { get; set; }


        /// <summary>
        /// Constructor
        /// </summary>
        public W2100Settings()
        {
            // Both constructors share this initialization, so defaults such as Version = 1 and the
            // empty Settings map are the same whichever constructor runs.
            DefaultConstructor();
            // A null DeviceID marks these settings as not yet tied to a device.
            this.DeviceID = null;  // to indicate that it's not configured
            this.MultiHeadstageMode = false;
        }

        /// <summary>
        /// Constructor of the class.
        /// </summary>
        /// <param name="deviceID">DeviceID with the bitmask of the ADCs.</param>
        public W2100Settings(DeviceID deviceID)
        {
            DefaultConstructor();
            this.DeviceID = deviceID;
        }

        /// <summary>
        /// Default constructor for initial member initialization.
        /// </summary>
        private void DefaultConstructor()
        { 
            // Version is written as an attribute by Write and overwritten by Read, so this value
            // holds only until settings are loaded.
            Version = 1;
            // Settings is keyed by serial number, and SortedDictionary keeps it ordered by key.
            // Write therefore emits the items in the same order on every run.
            Settings = new SortedDictionary<string, WpaSetting>();
            SuspendModeEnabled = false;
            // Defaults are one acquisition phase of 300 seconds followed by 3300 seconds of sleep.
            // That makes a 3600 second cycle, about 8 percent of the time acquiring.
            SuspendModeAcqDuration = 300; // in seconds
            SuspendModeSleepDuration = 3300; // in seconds
        }

        /// <summary>
        /// Gets the serial numbers of all selected W2100 headstages.
        /// </summary>
        /// <returns>List of the serial numbers.</returns>
        public List<string> GetSelectedW2100HeadstageSerialNumbers()
        {
            List<string> sns = new List<string>();

            // Only headstages flagged W2100Selected are collected. Connected alone does not
            // qualify a headstage.
            foreach (KeyValuePair<string, WpaSetting> kvp in this.Settings)
            {
                if (kvp.Value.W2100Selected)
                {
                    // The list holds the SerialNumber stored in the setting, not the dictionary
                    // key. Callers such as GetSelectedW2100HeadstageSettings look it up as a key
                    // again, so the two must match.
                    sns.Add(kvp.Value.SerialNumber);
                }
            }

            // Sorting gives a stable, ordinal-independent order for callers. For example, "B2" and
            // "A1" are returned as "A1", "B2".
            sns.Sort();

            return sns;
        }
        /// <summary>
        /// Gets the setings of all selected W2100 headstages.
        /// </summary>
        /// <returns>List of the settings.</returns>
        public List<WpaSetting> GetSelectedW2100HeadstageSettings()
        {
            List<string> sns = GetSelectedW2100HeadstageSerialNumbers();
            List<WpaSetting> s = new List<WpaSetting>();
            foreach (string sn in sns)
            {
                // This throws KeyNotFoundException if a setting's SerialNumber differs from the
                // key it is stored under.
                s.Add(Settings[sn]);
            }

            return s;
        }

        /// <summary>
        /// Gets the number of selected W2100 headstages
        /// </summary>
        /// <returns>Number of selected headstages</returns>
        public int GetNumberOfSelectedW2100Headstages()
        {
            int num = 0;
            // Connected and selected are counted separately, so the two counts can differ in
            // either direction.
            foreach (KeyValuePair<string, WpaSetting> kvp in this.Settings)
            {
                if (kvp.Value.W2100Selected)
                {
                    num++;
                }
            }

            return num;
        }

        /// <summary>
        /// Gets the number of connected W2100 headstages
        /// </summary>
        /// <returns>Number of connected headstages</returns>
        public int GetNumberOfConnectedW2100Headstages()
        {
            int num = 0;
            foreach (KeyValuePair<string, WpaSetting> kvp in this.Settings)
            {
                if (kvp.Value.Connected)
                {
                    num++;
                }
            }

            return num;
        }

        /// <summary>
        /// Sets all settings for a headstage based on the given HeadStageIDType
        /// </summary>
        /// <param name="hs">ID for the headstage including HW-Version, Type, SN and Hardware and Software Type</param>
        /// <param name="timeSlotNumber">time slot number</param>
        /// <param name="selected">Flag if the headstage is selected</param>
        public void SetSettingsForHeadstage(HeadStageIDType hs, int timeSlotNumber, bool selected)
        {
            //Product Name
            this.Settings[hs.SN].Label = "W2100 " + hs.NumberOfAnalogChannels;

            // Every field below indexes Settings by hs.SN. The entry must already exist, otherwise
            // a KeyNotFoundException is thrown and no entry is created.
            Settings[hs.SN].Connected = true;
            // Keeping the ID object also drives the derived properties W2100HeadstageType, HasIMU
            // and HasOptoStimCurrentChannel.
            this.Settings[hs.SN].W2100HeadstageIdType = hs;

            // The stimulator range and resolution are copied here from the headstage ID. Only
            // these copies are used by GetW2100StgInfos.
            this.Settings[hs.SN].W2100CurrentRangeInNanoAmp = hs.StimulusParameters.CurrentRangeInNanoAmp;
            this.Settings[hs.SN].W2100CurrentResolutionInNanoAmp = hs.StimulusParameters.CurrentResolutionInNanoAmp;
            this.Settings[hs.SN].W2100VoltageRangeInMicroVolt = hs.StimulusParameters.VoltageRangeInMicroVolt;
            this.Settings[hs.SN].W2100VoltageResolutionInMicroVolt = hs.StimulusParameters.VoltageResolutionInMicroVolt;
            this.Settings[hs.SN].W2100TimeResolutionInNanoSeconds = hs.StimulusParameters.TimeResolutionInNanoSeconds;
            this.Settings[hs.SN].W2100Entry = hs.Entry;
            this.Settings[hs.SN].W2100TimeSlotNumber = timeSlotNumber;
            this.Settings[hs.SN].W2100Selected = selected;
            Settings[hs.SN].NumberOfStimulationChannels = hs.NumberOfStimulationChannels;
            Settings[hs.SN].W16IsW14 = hs.W16IsW14;
        }

        /// <summary>
        /// Sets the selection for the channel according the hardwareId.
        /// </summary>
        /// <param name="serialNumber">Serial number of the selected channel.</param>
        /// <param name="selected">Flag if the channel is selected.</param>
        /// <param name="hardwareID">ID of the device hardware. This are the internal Id's.</param>
        public void SetChannelSelected(string serialNumber, bool selected, int hardwareID)
        {
            // hardwareID is a list index, so the list must already hold at least hardwareID + 1
            // entries. Otherwise an ArgumentOutOfRangeException is thrown and the list does not
            // grow.
            Settings[serialNumber].ChannelSelection[hardwareID] = selected;
        }

        /// <summary>
        /// Gets a bool array with an information of selected channels.
        /// </summary>
        /// <param name="serialNumber">The serial number of the headstage.</param>
        /// <returns>Bool array.</returns>
        public bool[] GetSelectedChannels(string serialNumber)
        {
            // This returns a copy, so changing the array does not change the stored selection.
            bool[] selection = new bool[this.Settings[serialNumber].ChannelSelection.Count];
            for (int i = 0; i < this.Settings[serialNumber].ChannelSelection.Count; i++)
            {
                selection[i] = this.Settings[serialNumber].ChannelSelection[i];
            }
            return selection;
        }

        /// <summary>
        /// Returns the current blue LED state of the given headstage.
        /// </summary>
        /// <param name="serialNumber">The serial number of the headstage.</param>
        /// <returns>Headstage's blue LED state. An unknown state is returned, when the headstage is not connected.</returns>
        public DataSource.EnWpaLedState GetBlueLedState(string serialNumber)
        {
            // An empty serial number stands for "no headstage" and gives Unknown instead of a
            // failed lookup. Null is not covered and throws from the dictionary.
            if (serialNumber == "")
            {
                return DataSource.EnWpaLedState.Unknown;
            }

            return Settings[serialNumber].BlueLedState;
        }

        /// <summary>
        /// Returns the current red LED state of the given headstage.
        /// </summary>
        /// <param name="serialNumber">The serial number of the headstage.</param>
        /// <returns>Returns the LED status of the headstage. Returns unknown, if its not connected</returns>
        public DataSource.EnWpaLedState GetRedLedState(string serialNumber)
        {
            if (serialNumber == "")
            {
                return DataSource.EnWpaLedState.Unknown;
            }

            return Settings[serialNumber].RedLedState;
        }

        #region Xml serialization

        /// <summary>
        /// Writes the config to the XML format
        /// </summary>
        /// <param name="writer">XML writer</param>
        public void Write(XmlWriter writer)
        {
            // This layout must match what Read expects: the Version attribute, then a Settings
            // element with a Count attribute and exactly Count item/key/value children.
            writer.WriteStartElement("W2100Settings");
            writer.WriteAttributeString("Version", Version.ToString());
            
            writer.WriteElementString("MultiHeadstageMode", MultiHeadstageMode.ToString());
            
            writer.WriteStartElement("Settings");
            // Read loops exactly Count times, so this count must equal the number of items written
            // below.
            writer.WriteAttributeString("Count", Settings.Count.ToString());
            foreach(KeyValuePair<string, WpaSetting> item in Settings)
            {
                writer.WriteStartElement("item");
                writer.WriteStartElement("key");
                writer.WriteString(item.Key);
                writer.WriteEndElement();
                writer.WriteStartElement("value");
                // WpaSetting.Write wraps its content in a WPASetting element, which Read consumes
                // explicitly with ReadStartElement("WPASetting").
                item.Value.Write(writer);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            
            writer.WriteEndElement();
        }

        /// <summary>
        /// Read from the given XML reader.
        /// </summary>
        /// <param name="reader">reader</param>
        public void Read(XmlReader reader)
        {
            // Existing settings are dropped before loading, so a failed read leaves only the items
            // parsed before the failure.
            Settings.Clear();
            reader.MoveToContent();
            do
            {
                // Reading stops at the closing W2100Settings tag, so content that follows stays
                // unread for the caller.
                if (reader.NodeType == XmlNodeType.EndElement &&
                    reader.Name == "W2100Settings")
                {
                    break;
                }

                // Empty elements are skipped. An empty Settings element therefore loads no
                // headstages even if it has a Count attribute.
                if (reader.NodeType != XmlNodeType.Element || reader.IsEmptyElement || !reader.IsStartElement())
                {
                    continue;
                }

                if (reader.Name == "W2100Settings")
                {
                    //version number
                    string version = reader.GetAttribute("Version");
                    // A missing or non-numeric Version attribute makes int.Parse throw.
                    Version = int.Parse(version);
                }

                if (reader.Name == "MultiHeadstageMode")
                {
                    // Step to the text node only, so the loop's Read reaches the end tag next.
                    reader.Read();
                    MultiHeadstageMode = bool.Parse(reader.Value.Trim());
                }

                //read the number of settings
                if (reader.Name == "Settings")
                {
                    string countAttr = reader.GetAttribute("Count");
                    if (countAttr != null)
                    {
                        int count = int.Parse(countAttr);
                        // This steps past the Settings start tag. ReadStartElement("item") skips
                        // any whitespace that comes before an item.
                        reader.Read();
                        for (int i = 0; i < count; i++)
                        {
                            reader.ReadStartElement("item");
                            reader.ReadStartElement("key");
                            string name = reader.ReadString();
                            reader.ReadEndElement();
                            reader.ReadStartElement("value");
                            // This consumes the WPASetting start tag, so WpaSetting.Read begins
                            // inside it and stops at its end tag, which the next ReadEndElement
                            // consumes.
                            reader.ReadStartElement("WPASetting");
                            WpaSetting setting = new WpaSetting();
                            setting.Read(reader);
                            reader.ReadEndElement();
                            reader.ReadEndElement();
                            reader.ReadEndElement();
                            // The loaded key is used as is. A duplicate key makes Add throw
                            // ArgumentException.
                            Settings.Add(name, setting);
                        }
                    }
                }
            }
            while (reader.Read());
        }
        #endregion Xml serialization

        /// <summary>
        /// Converts an W2100Settings object to a list of W2100StgInfo
        /// </summary>
        /// <returns>A List containing W2100StgInfos and assigns them the newly created W2100Stgs</returns>
        public List<W2100StgInfo> GetW2100StgInfos()
        {
            List<W2100StgInfo> stgInfos = new List<W2100StgInfo>();

            foreach (KeyValuePair<string, WpaSetting> kvp in this.Settings)
            {
                // Only selected headstages produce stimulator info, whether or not they are
                // connected.
                if (!kvp.Value.W2100Selected)
                {
                    continue;
                }
                
                // Headstages without a stimulation type still get an entry, with ST_NONE.
                EnW2100StimulationType hsStimType = TranslateStimulationHeadstageType(kvp.Value.W2100HeadstageType);

                W2100StgInfo stgInfo = new W2100StgInfo
                {
                    CurrentRangeInNanoAmp = kvp.Value.W2100CurrentRangeInNanoAmp,
                    CurrentResolutionInNanoAmp = kvp.Value.W2100CurrentResolutionInNanoAmp,
                    VoltageRangeInMicroVolt = kvp.Value.W2100VoltageRangeInMicroVolt,
                    VoltageResolutionInMicroVolt = kvp.Value.W2100VoltageResolutionInMicroVolt,
                    TimeResolutionInNanoSeconds = kvp.Value.W2100TimeResolutionInNanoSeconds,
                    SerialNumber = kvp.Value.SerialNumber,
                    StimulationType = hsStimType,
                    TimeslotNumber = kvp.Value.W2100TimeSlotNumber
                };

                stgInfos.Add(stgInfo);
            }

            return stgInfos;
        }

        /// <summary>
        /// Converts an W2100Settings object to a list of W2100ImuInfo
        /// </summary>
        /// <returns>A List containing W2100ImuInfos of the selected headstages</returns>
        public List<W2100ImuInfo> GetW2100ImuInfos()
        {
            List<W2100ImuInfo> imuInfos = new List<W2100ImuInfo>();

            foreach (KeyValuePair<string, WpaSetting> kvp in this.Settings)
            {
                if (!kvp.Value.W2100Selected)
                {
                    continue;
                }

                W2100ImuInfo imuInfo = new W2100ImuInfo
                {
                    SerialNumber = kvp.Value.SerialNumber,
                    ImuStatus = kvp.Value.ImuStatus,
                    TimeslotNumber = kvp.Value.W2100TimeSlotNumber,
                    CurrentSampleRate = kvp.Value.ImuCurrentSampleRate,
                    DesiredSampleRate = kvp.Value.ImuDesiredSampleRate,
                    AccelerationRangeInMilliG = kvp.Value.AccelerationRangeInMilliG,
                    GyroscopeRangeInDegreesPerSecond = kvp.Value.GyroscopeRangeInDegreesPerSecond
                };

                imuInfos.Add(imuInfo);
            }

            return imuInfos;
        }

        /// <summary>
        /// Translates the HeadstageTypeEnum to the stimulation type enum type of the device API.
        /// </summary>
        /// <param name="hsType">HeadstageTypeEnum to translate</param>
        /// <returns>the translated headstage type</returns>
        public static EnW2100StimulationType TranslateStimulationHeadstageType(HeadStageIDType.HeadstageTypeEnum hsType)
        {
            // Unlisted types, including the 0 that W2100HeadstageType returns when no ID is set,
            // map to ST_NONE.
            EnW2100StimulationType result = EnW2100StimulationType.ST_NONE;

            switch (hsType)
            {
                case HeadStageIDType.HeadstageTypeEnum.VOLTAGE_STIMULATION_HS:
                    result = EnW2100StimulationType.ST_VOLT;
                    break;
                case HeadStageIDType.HeadstageTypeEnum.CURRENT_STIMULATION_HS:
                    result = EnW2100StimulationType.ST_CURRENT;
                    break;
                case HeadStageIDType.HeadstageTypeEnum.OPTO_WITH_CURRENT_HS:
                    result = EnW2100StimulationType.ST_OPTO;
                    break;
                default:
                    break;
            }
            return result;
        }
    }
}
