using System.Xml.Linq;
using YAXLib;

namespace Branelor.MeaConfigurations
{
    public class MeaElectrode
    {
        public int GridRow { get; private set; }
        public int GridColumn { get; private set; }
        public int ID { get; private set; }
        /// <summary>
        /// The hardware ID is the signal id delivered by the device hardware.
        /// For the MC_Rack we only get multiplexed signals which have to be later distributed, so we
        /// use the MC_Rack-hwid in combination with the demultiplex info. to create
        /// hardwareIds for the individual electrodes
        /// </summary>
        public int HardwareID { get; private set; }
        /// <summary>
        /// ArrayIndex is not used to link a measured channel to its electrode.
        /// It is used to create unique id over multiple electrode arrays and
        /// to be used in visualisation. Note: This all depends on how the routing
        /// file is built, in the design see it as belonging to the hardware ID
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Warning)]
        public int ArrayIndex { get; private set; }

        /// <summary>
        /// The HardwareID should have an offset if we use a multi headstage layout.
        /// In this case MEA_.mea base file content is shared between all headstages but it can only contain one set of
        /// signal id  - but  we can use an offset to shift it. Only if all headstages use an multiW14 layout at the bottom
        /// and a W5 layout on top. (the later ones all start at 0 as they are the usual MultiW5, MultiW6, MultiW14...)
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        public int HardwareIDOffset { get; set; }

        private bool isMe2100ExternalReference;
        private string name;
        public string Name
        {
            // An ME2100 external reference always reports "ExtRef" and reference type, whatever
            // name and type were stored.
            get => isMe2100ExternalReference ? "ExtRef" : name;
            private set
            {
                name = value;
            }
        }
        public int PosX { get; private set; }
        public int PosY { get; private set; }
        public int PosZ { get; private set; }

        public enum EnElectrodeType
        {
            Unknown = 0,
            Recording = 1,
            Reference = 2,
            Stimulation = 3,
            RecordingStimulation = 4,
            RecordingReference = 5,
            Void = 6,
            // The recording electrodes of the headstage layouts: the ME2100 and W2100 configurations
            // set them under these names, the channel maps and selections read Recording or Normal.
            Normal = Recording,
            Regular = 8,
            RegularElectrode = 9,
            StimulationOnly = 10,
            Ground = 11,
            Guard = 12,
            MeaSense = 13,
            Hide = 14,
            NotUsed = 15,
            Preset = 16,
            Preset_RetSig = 17,
            VipTiming = Recording,
            ADI = 19
        }

        private EnElectrodeType electrodeType;
        public EnElectrodeType ElectrodeType
        {
            get => isMe2100ExternalReference ? EnElectrodeType.Reference : electrodeType;
            private set
            {
                electrodeType = value;
            }
        }

        public int Group { get; private set; }
        public int Diameter { get; private set; }

        public MeaElectrode()
        {
        }

        public MeaElectrode(int id, int arrayIndex, string name, int gridRow, int gridColumn, EnElectrodeType electrodeType, int group = 0)
        {
            ID = id;
            HardwareID = MeaLayout.InvalidHardwareID;
            ArrayIndex = arrayIndex;
            Name = name;
            GridColumn = gridColumn;
            GridRow = gridRow;
            ElectrodeType = electrodeType;
            Group = group;
        }

        /// <summary>
        /// Copies the reported Name and ElectrodeType, so an ExtRef override becomes the stored
        /// value. HardwareIDOffset and the ME2100 flag are not copied.
        /// </summary>
        public MeaElectrode(MeaElectrode e)
        {
            ID = e.ID;
            HardwareID = e.HardwareID;
            ArrayIndex = e.ArrayIndex;
            Name = e.Name;
            GridColumn = e.GridColumn;
            GridRow = e.GridRow;
            Group = e.Group;
            PosX = e.PosX;
            PosY = e.PosY;
            PosZ = e.PosZ;
            Diameter = e.Diameter;
            ElectrodeType = e.ElectrodeType;
        }

        private static EnElectrodeType ParseElectrodeTypeString(string electrodeType)
        {
            EnElectrodeType ret = EnElectrodeType.Unknown;
            // Any value containing "-" maps to Unknown; other unmatched strings also give Unknown.
            // The comparisons are case-sensitive.
            if (electrodeType.Contains("-"))
            {
                ret = EnElectrodeType.Unknown;
                return ret;
            }
            if (electrodeType == "Recording")
            {
                ret = EnElectrodeType.Recording;
            }
            if (electrodeType == "Reference")
            {
                ret = EnElectrodeType.Reference;
            }
            if (electrodeType == "Stimulation")
            {
                ret = EnElectrodeType.Stimulation;
            }
            if (electrodeType == "RecordingStimulation")
            {
                ret = EnElectrodeType.RecordingStimulation;
            }
            if (electrodeType == "RecordingReference")
            {
                ret = EnElectrodeType.RecordingReference;
            }
            if (electrodeType == "Void")
            {
                ret = EnElectrodeType.Void;
            }
            return ret;
        }

        /// <summary>
        /// HardwareID and HardwareIDOffset are not written. The file holds no hardware mapping, and
        /// ReadXml resets both hardware ID and array index.
        /// </summary>
        public XElement GetXml()
        {
            var element = new XElement("Electrode");
            element.Add(new XElement("ID", ID));
            element.Add(new XElement("Name", Name));
            element.Add(new XElement("ArrayIndex", ArrayIndex));
            element.Add(new XElement("DisplayGridColumn", GridColumn));
            element.Add(new XElement("DisplayGridRow", GridRow));
            element.Add(new XElement("Group", Group));
            element.Add(new XElement("PosX", PosX));
            element.Add(new XElement("PosY", PosY));
            element.Add(new XElement("PosZ", PosZ));
            element.Add(new XElement("Diameter", Diameter));
            element.Add(new XElement("ElectrodeType", GetElectrodeTypeString()));
            return element;
        }
        private void SetFromStrings(string id,
                            string electrodeName,
                            string arrayIndex,
                            string col,
                            string row,
                            string group,
                            string x,
                            string y,
                            string z,
                            string diam,
                            string electrodeTypeString)
        {
            ID = int.Parse(id);
            HardwareID = MeaLayout.InvalidHardwareID;  //we do not write that into the file as every headstage has different ids (including external ref and ground!)
            Name = electrodeName;
            ArrayIndex = int.Parse(arrayIndex);
            GridColumn = int.Parse(col);
            GridRow = int.Parse(row);
            PosX = int.Parse(x);
            PosY = int.Parse(y);
            PosZ = int.Parse(z);
            Diameter = int.Parse(diam);
            Group = int.Parse(group);
            EnElectrodeType elecType = ParseElectrodeTypeString(electrodeTypeString);
            ElectrodeType = elecType;
        }
        public string GetElectrodeTypeString()
        {
            return ElectrodeType.ToString();
        }

        public void SetGridPosition(int row, int col)
        {
            GridRow = row;
            GridColumn = col;
        }

        public void ReadXml(XElement element)
        {
            //a mea configuration always has the same signaltype/hwid no matter where it is placed.
            //could live as an external global variable or be introduced into the file
            var elecID = element.Element("ID").Value;
            var name = element.Element("Name").Value;
            var col = element.Element("DisplayGridColumn").Value;
            var row = element.Element("DisplayGridRow").Value;
            var group = element.Element("Group").Value;
            var posX = element.Element("PosX").Value;
            var posY = element.Element("PosY").Value;
            var posZ = element.Element("PosZ").Value;
            var diameter = element.Element("Diameter").Value;
            var electrodeType = element.Element("ElectrodeType").Value;
            // The stored ArrayIndex element is ignored, and every electrode read here gets -1
            // until SetArrayIndex is called.
            SetFromStrings(elecID,
                           name,
                           "-1",  //not known without a layout
                           col,
                           row,
                           group,
                           posX,
                           posY,
                           posZ,
                           diameter,
                           electrodeType);
        }

        public void SetHardwareID(int hardwareID)
        {
            HardwareID = hardwareID;
        }

        public void SetArrayIndex(int arrayIndex)
        {
            ArrayIndex = arrayIndex;
        }

        public void SetNamePrefix(string prefix)
        {
            // The prefix is added again on every call.
            Name = prefix + Name;
        }

        public void SetMe2100ReferenceElectrode(bool isMe2100ExtReference)
        {
            this.isMe2100ExternalReference = isMe2100ExtReference;
        }
    }
}
