/*
 * Holds one virtual device's configuration (adapter type, instance and headstage indices, channel
 * counts, headstage id) and converts it to and from an XML fragment rooted at DeviceConfiguration.
 * The lock-mask properties derive per-device bit masks from VirtualDevice, and the adapter-type
 * helpers map between enum values and the "N/A" text form. GetXmlString and FromXmlString wrap the
 * internal Write and Read in a string. Write emits a fixed element order, while Read accepts the
 * elements in any order and ignores names it does not know.
 */
namespace Branelor.DeviceTools
{
    using System;
    using System.IO;
    using System.Text;
    using System.Xml;

    using YAXLib;

    public class PropertyDeviceConfig
    {
        /// <summary>
        /// Caps the VirtualDevice values the lock masks shift by. Each mask family sits in its own
        /// four-bit nibble, so shifts of 0 to 3 never carry one family's bit into the next.
        /// </summary>
        private const int MaxNumberOfVirtualDevices = 4;

        public const int ScaleRawDataCallback = 10;
        public const int ScaleDeviceBuffer = 20;

        /* Lock masks for the virutal devices, only the Data-Source belongs to every adapter type */

        /// <summary>
        /// LockMask for the data-source property (BL_DEV_PROP_DATA_SOURCE)
        /// </summary>
        private const uint BRANELOR_LOCKMASK_MEA = 0x00000001;
    
        /// <summary>
        /// LockMask for the stimulus-generator property (BL_DEV_PROP_STIM_GEN_DATA_SOURCE)
        /// </summary>
        private const uint BRANELOR_LOCKMASK_STG = 0x00000010;
    
        /// <summary>
        /// LockMask for the aux-device property (BL_DEV_PROP_DATA_SOURCE_AUX)
        /// </summary>
        private const uint BRANELOR_LOCKMASK_AUX1 = 0x00000100;
    
        /// <summary>
        /// LockMask for the aux-device property (BL_DEV_PROP_DATA_SOURCE_AUX)
        /// </summary>
        private const uint BRANELOR_LOCKMASK_AUX2 = 0x00001000;

        // this is the preferred string, however some older
        // version of the DeviceDriverProperties may still use the "NotApplicable" 
        // string. 
        public const string NAString = "N/A";


        // used by StgBase to keep the DataSourceName consistent with DeviceID's Adaptertype.
        // Adaptertypes branelor-to-branelor can potentially be converted. The word "NA" has been noted to
        // be an often used one. 
        public const string NameConformingNotAvailableString = "NA";

        /// <summary>
        /// Configuration structure of the virtual device.
        /// </summary>
        public DeviceID.EnAdapterType AdapterType { get; set; }
        public int InstanceIndex { get; set; }
        public int VirtualDevice { get; set; }

        /// <summary>
        /// When the object is deserialized with YAXLib, an absent ConsecutiveHeadstageIndex raises
        /// no error and keeps its default.
        /// </summary>
        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Ignore)]
        public int ConsecutiveHeadstageIndex { get; set; }

        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Ignore)]
        public int HeadstageConnectorIndex { get; set; }

        public int ChannelCountHS1 { get; set; }

        public int ChannelCountHS2 { get; set; }

        /// <summary>
        /// Only the constructor, Copy and Read set this, all from inside the class.
        /// </summary>
        public int ChannelCountDSP { get; private set; }

        public int ChannelCountIF { get; set; }

        public byte NumVirtualDevicesConfiguration { get; set; }

        /// <summary>
        /// Under YAXLib deserialization, an absent HeadstageId raises no error and takes
        /// DeviceNotConnected.
        /// </summary>
        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Ignore, DefaultValue = DeviceID.EnHeadstageId.DeviceNotConnected)]
        public DeviceID.EnHeadstageId HeadstageId { get; set; }

        #region Property LockMask

        /// <summary>
        /// Example: VirtualDevice 2 gives 0x1 &lt;&lt; 2 = 0x4 here, 0x40 for Stg, 0x400 for Aux1
        /// and 0x4000 for Aux2. A VirtualDevice of 4 or more returns all 32 bits set instead.
        /// </summary>
        public uint LockMaskDataSource
        {
            get
            {
                if (this.VirtualDevice < PropertyDeviceConfig.MaxNumberOfVirtualDevices)
                {
                    return BRANELOR_LOCKMASK_MEA << this.VirtualDevice;
                }
                return 0xFFFFFFFF;
            }
        }

        public uint LockMaskStg
        {
            get
            {
                if (this.VirtualDevice < PropertyDeviceConfig.MaxNumberOfVirtualDevices)
                {
                    return BRANELOR_LOCKMASK_STG << this.VirtualDevice;
                }
                return 0xFFFFFFFF;
            }
        }

        public uint LockMaskAuxDevice1
        {
            get
            {
                if (this.VirtualDevice < PropertyDeviceConfig.MaxNumberOfVirtualDevices)
                {
                    return BRANELOR_LOCKMASK_AUX1 << this.VirtualDevice;
                }
                return 0xFFFFFFFF;
            }
        }

        public uint LockMaskAuxDevice2
        {
            get
            {
                if (this.VirtualDevice < PropertyDeviceConfig.MaxNumberOfVirtualDevices)
                {
                    return BRANELOR_LOCKMASK_AUX2 << this.VirtualDevice;
                }
                return 0xFFFFFFFF;
            }
        }
        #endregion
        /// <summary>
        /// Null, empty and "N/A" map to NotApplicable. Anything else goes to Enum.Parse, which
        /// matches names case-sensitively, also accepts numeric text and throws ArgumentException
        /// for unknown names; the shorter "NA" string gets no special case here.
        /// </summary>
        public static DeviceID.EnAdapterType GetAdapterTypeFromString(string adapterTypeString)
        {
            if (String.IsNullOrEmpty(adapterTypeString))
            {
                return DeviceID.EnAdapterType.NotApplicable;
            }
            if (adapterTypeString == NAString)
            {
                return DeviceID.EnAdapterType.NotApplicable;
            }
            return (DeviceID.EnAdapterType)Enum.Parse(typeof(DeviceID.EnAdapterType), adapterTypeString);
            
        }
        /// <summary>
        /// Uses the same mapping as GetAdapterTypeFromString but stores the result. A failed parse
        /// throws before the assignment, so AdapterType keeps its old value.
        /// </summary>
        public void SetAdapterTypeFromString(string adapterTypeString)
        {
            if (String.IsNullOrEmpty(adapterTypeString))
            {
                this.AdapterType = DeviceID.EnAdapterType.NotApplicable;
                return;
            }
            if (adapterTypeString == NAString)
            {
                this.AdapterType = DeviceID.EnAdapterType.NotApplicable;
                return;
            }

            this.AdapterType = (DeviceID.EnAdapterType)Enum.Parse(typeof(DeviceID.EnAdapterType), adapterTypeString);
        }

        /// <summary>
        /// MEA32, MEA2x32, WirelessTestAdapter and NotApplicable all render as "N/A", so parsing
        /// this text back yields NotApplicable for all four. Other defined values render as their
        /// enum name, and a value cast from an undefined number also gives "N/A".
        /// </summary>
        public string GetAdapterTypeString()
        {
            string atString = NAString;
            switch (this.AdapterType)
            {
                case DeviceID.EnAdapterType.MEA32:
                case DeviceID.EnAdapterType.MEA2x32:
                case DeviceID.EnAdapterType.WirelessTestAdapter:
                case DeviceID.EnAdapterType.NotApplicable:
                    atString = NAString;
                    break;
                default:
                    if (Enum.IsDefined(typeof(DeviceID.EnAdapterType), this.AdapterType))
                    {
                        atString = this.AdapterType.ToString();
                    }
                    break;
            }
            return atString;
        }
        
        /// <summary>
        /// New instances start with 0 DSP channels, 4 IF channels and a NotApplicable adapter; Read
        /// keeps these for any element the XML lacks.
        /// </summary>
        public PropertyDeviceConfig()
        {
            this.ChannelCountDSP = 0;
            this.ChannelCountIF = 4;
            this.AdapterType = DeviceID.EnAdapterType.NotApplicable;
        }

        public PropertyDeviceConfig Copy()
        {
            return new PropertyDeviceConfig
                       {
                           AdapterType = this.AdapterType,
                           ChannelCountDSP = this.ChannelCountDSP,
                           ChannelCountHS1 = this.ChannelCountHS1,
                           ChannelCountHS2 = this.ChannelCountHS2,
                           ChannelCountIF = this.ChannelCountIF,
                           NumVirtualDevicesConfiguration = this.NumVirtualDevicesConfiguration,
                           InstanceIndex = this.InstanceIndex,
                           VirtualDevice = this.VirtualDevice,
                           HeadstageId = this.HeadstageId
                       };
        }

        public string GetXmlString()
        {
            StringBuilder serializationBuilder = new StringBuilder();
            XmlWriterSettings writerSettings = new XmlWriterSettings();
            writerSettings.Indent = true;
            writerSettings.OmitXmlDeclaration = true;
            // Disposing the writer flushes its buffered output into the StringBuilder, so ToString
            // must come after the using block or the XML may be incomplete.
            using (XmlWriter writer = XmlWriter.Create(serializationBuilder, writerSettings))
            {
                this.Write(writer);
            };
            return serializationBuilder.ToString();
            
        }

        public void FromXmlString(string xmlString)
        {
            // The string is encoded as UTF-8 and read through a MemoryStream; Read then expects
            // DeviceConfiguration as the first content element.
            XmlReader reader = XmlReader.Create(new MemoryStream(Encoding.UTF8.GetBytes(xmlString)));
            this.Read(reader);
        }

        internal void Write(XmlWriter writer)
        {
            writer.WriteStartElement("DeviceConfiguration");
            // The raw enum name is written (for example MEA32) rather than GetAdapterTypeString's
            // "N/A" form, so Read's Enum.Parse can restore it. Undefined numeric values are
            // written as digits, which Enum.Parse also accepts.
            writer.WriteElementString("AdapterType", this.AdapterType.ToString());
            writer.WriteElementString("InstanceIndex", this.InstanceIndex.ToString());
            writer.WriteElementString("VirtualDevice", this.VirtualDevice.ToString());
            writer.WriteElementString("ConsecutiveHeadstageIndex", this.ConsecutiveHeadstageIndex.ToString());
            writer.WriteElementString("HeadstageConnectorIndex", this.HeadstageConnectorIndex.ToString());
            writer.WriteElementString("ChannelCountHS1", this.ChannelCountHS1.ToString());
            writer.WriteElementString("ChannelCountHS2", this.ChannelCountHS2.ToString());
            writer.WriteElementString("ChannelCountDSP", this.ChannelCountDSP.ToString());
            writer.WriteElementString("ChannelCountIF", this.ChannelCountIF.ToString());
            writer.WriteElementString("NumVirtualDevicesConfiguration", this.NumVirtualDevicesConfiguration.ToString());
            writer.WriteElementString("HeadstageId", this.HeadstageId.ToString());
                
            writer.WriteEndElement();
        }
       
        internal void Read(XmlReader reader)
        {

            // MoveToContent skips any declaration, whitespace or comments and stops on the
            // DeviceConfiguration start element; each loop Read then advances one node through its
            // children.
            reader.MoveToContent();
            while (reader.Read())
            {

                // Only the closing DeviceConfiguration tag ends the loop, and the end tags of
                // child elements pass through. If that tag never comes, the loop runs to the end
                // of the input.
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    if (reader.Name == "DeviceConfiguration")
                    {
                        break;
                    }
                }
                else if (!reader.IsEmptyElement && (reader.NodeType == XmlNodeType.Element))
                {
                    // Empty elements such as <ChannelCountIF/> are skipped and leave the
                    // property's prior value; unknown element names fall through every check.
                    if (reader.Name == "AdapterType")
                    {
                        // ReadString returns the text and leaves the reader on this element's end
                        // tag. That tag's name matches none of the later checks, so each element
                        // sets at most one property.
                        this.AdapterType = (DeviceID.EnAdapterType)Enum.Parse(typeof(DeviceID.EnAdapterType), reader.ReadString());
                    }

                    if (reader.Name == "InstanceIndex")
                    {
                        // int.Parse uses the current culture, as does the ToString in Write, and
                        // throws FormatException on non-numeric text.
                        this.InstanceIndex = int.Parse(reader.ReadString());
                    }
                    if (reader.Name == "VirtualDevice")
                    {
                        this.VirtualDevice = int.Parse(reader.ReadString());
                    }
                    if (reader.Name == "ConsecutiveHeadstageIndex")
                    {
                        this.ConsecutiveHeadstageIndex = int.Parse(reader.ReadString());
                    }

                    if (reader.Name == "HeadstageConnectorIndex")
                    {
                        this.HeadstageConnectorIndex = int.Parse(reader.ReadString());
                    }

                    if (reader.Name == "ChannelCountHS1")
                    {
                        this.ChannelCountHS1 = int.Parse(reader.ReadString());
                    }
                    if (reader.Name == "ChannelCountHS2")
                    {
                        this.ChannelCountHS2 = int.Parse(reader.ReadString());
                    }

                    if (reader.Name == "ChannelCountDSP")
                    {
                        this.ChannelCountDSP = int.Parse(reader.ReadString());
                    }
                    if (reader.Name == "ChannelCountIF")
                    {
                        this.ChannelCountIF = int.Parse(reader.ReadString());
                    }
                    if (reader.Name == "NumVirtualDevicesConfiguration")
                    {
                        // byte.Parse throws OverflowException for values above 255.
                        this.NumVirtualDevicesConfiguration = byte.Parse(reader.ReadString());
                    }
                    if (reader.Name == "HeadstageId")
                    {
                        // The constructor does not set HeadstageId, so XML without this element
                        // leaves it at the enum's default value.
                        this.HeadstageId = (DeviceID.EnHeadstageId)Enum.Parse(typeof(DeviceID.EnHeadstageId), reader.ReadString());
                    }
                }
            }
        }
        
    }
}
