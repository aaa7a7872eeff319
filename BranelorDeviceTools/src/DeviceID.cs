namespace Branelor.DeviceTools
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// Identifies one device (or one virtual device or headstage of it) by its USB description,
    /// its configuration and, for SCU devices, its headstage settings. The device family is told
    /// from the vendor and product ID.
    /// </summary>
    public class DeviceID : IEquatable<DeviceID>
    {
        public enum EnBranelorBusType
        {
            BranelorUsbBus,
            BranelorTcpBus
        }

        public enum EnAdapterType
        {
            NotApplicable,
            None,
            NoneEntryExists,
            NoHeadstage,
            Unknown,
            Unrecognized,
            TEST,
            MEA,
            MEA16,
            MEA32,
            MEA2x32,
            MEA60,
            MEA120,
            MEA256,
            MEA1024,
            BioMEA,
            BioCam,
            ADPT,
            ADPTA,
            ADPTB,
            ADPTC,
            ADPT2,
            ADPT2A,
            ADPT2B,
            ADPT2C,
            ADPT10,
            ADPT11,
            ADPT12,
            MEACardType,
            MEACardTypeTh,
            MEA2100,
            MEA2100_64_LP,
            MEA2100_120_LP,
            MEA2100_256_TDE,
            MEA1kM2Connector21_2,
            Mea21_11x200,
            Mea21_16x150,
            Mea21_16x150_Dualmode,
            Mea21_16x150_SteelWorkaround,
            Mea21_30_120,
            Mea21_60_200,
            Mea256,
            Mea256AdapterB,
            Mea256AdapterC,
            MultiWell256,
            MultiChannelHS2X60MEA,
            Linear256,
            _3x3,
            _6x6_HS1,
            _6x6_HS1_SQR,
            _12x12_HS12,
            Usb4ChMe60,
            Usb8ChMe128,
            Usb8ChMe256,
            Usb16ChMcPci,
            Usb16ChMcPcie,
            Usb32ChMcPci,
            Usb32ChPeltavik,
            W2100FsScu1x1000,
            W2100FsScu2x1000,
            W2100FsScu4x1000,
            W2100FsScu8x125,
            W2100FsScu32x125,
            WirelessTestAdapter,
            EncUsbGeyser,
            Peltavik45Ch,
            Peltavik45ChAmpBestTime,
            Peltavik64Ch,
            Peltavik64ChAmp,
            Peltavik128Ch,
            Ci4600Vdi,
            EN_ADAPTER_ME2,
            EN_ADAPTER_ME3
        }

        /// <summary>
        /// The headstage reported by the interface board.
        /// </summary>
        public enum EnHeadstageId
        {
            UnknownHeadstageId,
            DeviceNotConnected,
            SCU,
            ME2100_256_HS,
            USB_SCU_Interface,
            USB_SCU_InVitro
        }

        /// <summary>
        /// The headstage on an SCU connector; stored as its number, which is the ID the SCU reports.
        /// </summary>
        public enum EnScuHeadstageId
        {
            NotConnected = 0,
            Scu = 1,
            MuPaSPartMEA30 = 2,
            ME2100_256_HS = 3,
            HS12 = 4,
            Headstage12MW60M30 = 5,
            Headstage1e6SteelWires = 6,
            HeadstagePt55MEA = 7,
            HeadstageCMOS128A = 8,
            HeadstageIDP128A = 9,
            HeadstageIDP128B = 10,
            HeadstageHsSp2S12RT75 = 11,
            GrapheneIBA1024 = 12
        }

        public const ushort BranelorVendorID = 0x1E26;

        // Product IDs of the vendor's devices, as the plug-ins list them in SupportedDevices.
        private const ushort UsbMe16ProductID = 0xC504;
        private const ushort UsbMe32ProductID = 0xC505;
        private const ushort UsbMe64ProductID = 0xC506;
        private const ushort UsbMe128ProductID = 0xC507;
        private const ushort UsbMe256ProductID = 0xC508;
        private const ushort Mea21ProductID = 0xC541;
        private const ushort Mea21LiteProductID = 0xC543;
        private const ushort Mea21_256ProductID = 0xC545;
        private const ushort Me2100ProductID = 0xC546;
        private const ushort BetaScreenProductID = 0xC547;
        private const ushort Mea2100LpProductID = 0xC548;
        private const ushort PeltavikProductID = 0xC549;
        private const ushort Ge2100ProductID = 0xC54E;
        private const ushort WirelessProductID = 0xC580;
        private const ushort Mea1060ProductID = 0xC581;
        private const ushort Mea256ProductID = 0xC582;
        private const ushort W2100ProductID = 0xC588;
        private const ushort Ci4600ProductID = 0xA100;

        /// <summary>
        /// The second vendor that the device list accepts.
        /// </summary>
        private const ushort TormeraVendorID = 0x10E8;

        private const string McCardName = "MC_Card";

        private const string NameSeparator = "__";

        private const string HeadstageSerialSeparator = "#";

        public DeviceID()
        {
            this.Manufacturer = string.Empty;
            this.ProductName = string.Empty;
            this.DeviceName = string.Empty;
            this.SerialNumber = string.Empty;
            this.HwVersion = string.Empty;
            this.DevicePath = string.Empty;
            this.Ident = string.Empty;
            this.PropDeviceConfig = new PropertyDeviceConfig();
            this.Me2100Settings = new Me2100ScuSettings();
            this.DeviceUsbInfo = new DeviceUsbInfo();
        }

        public DeviceID(string manufacturer, string productName, string deviceName, string serialNumber, string hwVersion,
            string devicePath, ushort vendorID, ushort productID, ushort bcdDevice, EnBranelorBusType busType)
            : this()
        {
            this.Manufacturer = manufacturer;
            this.ProductName = productName;
            this.DeviceName = deviceName;
            this.SerialNumber = serialNumber;
            this.HwVersion = hwVersion;
            this.DevicePath = devicePath;
            this.VendorID = vendorID;
            this.ProductID = productID;
            this.BcdDevice = bcdDevice;
            this.BusType = busType;
            this.Me2100Settings = new Me2100ScuSettings(deviceName);
        }

        /// <summary>
        /// Deep copy; the headstage indices of the configuration are kept as well.
        /// </summary>
        public DeviceID(DeviceID other)
            : this(other.Manufacturer, other.ProductName, other.DeviceName, other.SerialNumber, other.HwVersion,
                other.DevicePath, other.VendorID, other.ProductID, other.BcdDevice, other.BusType)
        {
            this.Ident = other.Ident;
            this.W2100MultiHeadstageMode = other.W2100MultiHeadstageMode;
            this.PropDeviceConfig = other.PropDeviceConfig.Copy();
            this.PropDeviceConfig.ConsecutiveHeadstageIndex = other.PropDeviceConfig.ConsecutiveHeadstageIndex;
            this.PropDeviceConfig.HeadstageConnectorIndex = other.PropDeviceConfig.HeadstageConnectorIndex;
            this.Me2100Settings = other.Me2100Settings?.Copy();
            this.DeviceUsbInfo = other.DeviceUsbInfo?.Copy();
        }

        public string Manufacturer { get; set; }

        public string ProductName { get; set; }

        public string DeviceName { get; set; }

        public string SerialNumber { get; set; }

        public string HwVersion { get; set; }

        public string DevicePath { get; set; }

        public ushort VendorID { get; set; }

        public ushort ProductID { get; set; }

        public ushort BcdDevice { get; set; }

        public EnBranelorBusType BusType { get; set; }

        /// <summary>
        /// Name the device is shown with.
        /// </summary>
        public string Ident { get; set; }

        public bool W2100MultiHeadstageMode { get; set; }

        public PropertyDeviceConfig PropDeviceConfig { get; set; }

        public Me2100ScuSettings Me2100Settings { get; set; }

        public DeviceUsbInfo DeviceUsbInfo { get; set; }

        /// <summary>
        /// The DeviceID of a recording made with the old MC_Card.
        /// </summary>
        public static DeviceID CreateMC_Card(string serialNumber)
        {
            return new DeviceID(McCardName, McCardName, McCardName, serialNumber, string.Empty, string.Empty, 0, 0, 0,
                EnBranelorBusType.BranelorUsbBus);
        }

        /// <summary>
        /// The SCU headstage ID for the number the SCU reports.
        /// </summary>
        public static EnScuHeadstageId FromHeadstageID(Enum headstageId)
        {
            return (EnScuHeadstageId)Convert.ToInt32(headstageId, CultureInfo.InvariantCulture);
        }

        #region Device families

        public bool IsUsbMe16Device() => this.IsProduct(UsbMe16ProductID);

        public bool IsUsbMe32Device() => this.IsProduct(UsbMe32ProductID);

        public bool IsUsbMe64Device() => this.IsProduct(UsbMe64ProductID);

        public bool IsUsbMe128Device() => this.IsProduct(UsbMe128ProductID);

        public bool IsUsbMe256Device() => this.IsProduct(UsbMe256ProductID);

        public bool IsUsbMeDevice() =>
            this.IsUsbMe16Device() || this.IsUsbMe32Device() || this.IsUsbMe64Device() || this.IsUsbMe128Device() || this.IsUsbMe256Device();

        public bool IsMea21Device() => this.IsProduct(Mea21ProductID);

        public bool IsMea21LiteDevice() => this.IsProduct(Mea21LiteProductID);

        public bool IsMea21_256Device() => this.IsProduct(Mea21_256ProductID);

        public bool IsMe2100Device() => this.IsProduct(Me2100ProductID);

        public bool IsMea2100LpDevice() => this.IsProduct(Mea2100LpProductID);

        public bool IsBetaScreenDevice() => this.IsProduct(BetaScreenProductID);

        public bool IsGe2100Device() => this.IsProduct(Ge2100ProductID);

        public bool IsMe2100OrMea2100LpDevice() => this.IsMe2100Device() || this.IsMea2100LpDevice();

        /// <summary>
        /// Devices whose headstages hang on a signal collector unit.
        /// </summary>
        public bool IsScuDevice() =>
            this.IsMe2100Device() || this.IsMea2100LpDevice() || this.IsBetaScreenDevice() || this.IsGe2100Device();

        public bool IsPeltavikDevice() => this.IsProduct(PeltavikProductID);

        public bool IsW2100Device() => this.IsProduct(W2100ProductID);

        public bool IsWirelessDevice() => this.IsProduct(WirelessProductID);

        public bool IsMea1060Device() => this.IsProduct(Mea1060ProductID);

        public bool IsMea256Device() => this.IsProduct(Mea256ProductID);

        public bool IsCi4600VDIDevice() => this.IsProduct(Ci4600ProductID);

        public bool IsMcCardDevice() => this.DeviceName == McCardName;

        public bool IsTormeraDevice() => this.VendorID == TormeraVendorID;

        /// <summary>
        /// Devices whose electrodes are shown and chosen through an MEA layout.
        /// </summary>
        public bool IsMeaLayoutDevice() =>
            this.IsMea21Device() || this.IsMea21LiteDevice() || this.IsMea21_256Device() || this.IsUsbMeDevice() ||
            this.IsMea256Device() || this.IsMea1060Device() || this.IsMcCardDevice();

        /// <summary>
        /// Devices with external amplifiers, whose gain the user states.
        /// </summary>
        public bool IsDeviceWithUserDefinedGain() =>
            this.IsUsbMeDevice() || this.IsMcCardDevice() || this.IsMea1060Device() || this.IsMea256Device();

        public bool IsRealtimeFeedbackAvailable() =>
            this.IsMea21Device() || this.IsMea21_256Device() || this.IsScuDevice() || this.IsW2100Device() || this.IsPeltavikDevice();

        public bool IsDigOutAvailable() =>
            this.IsMea21Device() || this.IsMea21LiteDevice() || this.IsMea21_256Device() || this.IsMe2100Device() ||
            this.IsMea2100LpDevice() || this.IsPeltavikDevice() || this.IsGe2100Device() || this.IsW2100Device();

        /// <summary>
        /// W2100 receivers of the first two hardware versions have an analog output.
        /// </summary>
        public bool IsW2100ReceiverAnalogOut() => this.IsW2100Device() && this.BcdDevice < 0x0300;

        /// <summary>
        /// An interface board of the MEA2100 family attached through USB 3 (super speed or faster).
        /// </summary>
        public bool IsUsb3Ifb() =>
            (this.IsMea21Device() || this.IsMea21LiteDevice() || this.IsMea21_256Device() || this.IsScuDevice()) &&
            this.DeviceUsbInfo != null && this.DeviceUsbInfo.DeviceSpeed >= 3;

        /// <summary>
        /// The second interface board generation, from hardware release 2 on.
        /// </summary>
        public bool IsIfb2() => this.IsUsb3Ifb() && this.BcdDevice >= 0x0200;

        /// <summary>
        /// Devices whose arrays are given by the headstages that happen to be attached.
        /// </summary>
        public bool HasVariantHeadstages() => this.IsScuDevice() || this.IsW2100Device() || this.IsWirelessDevice();

        #endregion

        #region Virtual devices and headstages

        public bool IsScuMultiInstance() =>
            this.IsScuDevice() && this.Me2100Settings != null && this.Me2100Settings.IsMe2100MultiInstanceMode;

        public bool IsMe2100OrMea2100LpMultiInstance() => this.IsMe2100OrMea2100LpDevice() && this.IsScuMultiInstance();

        public int GetDeviceConfigVirtualDevice() => this.PropDeviceConfig.VirtualDevice;

        public int GetScuMultiInstanceHeadstageConnectorIndex() => this.PropDeviceConfig.HeadstageConnectorIndex;

        /// <summary>
        /// The index the device library addresses this instance with: the headstage connector of an
        /// SCU instance, else the virtual device.
        /// </summary>
        public int GetMeaVirtualDeviceOrScuHeadstageConnectorIndex() =>
            this.IsScuMultiInstance() ? this.GetScuMultiInstanceHeadstageConnectorIndex() : this.GetDeviceConfigVirtualDevice();

        /// <summary>
        /// The index of this instance among the connected headstages of an SCU, else the virtual
        /// device.
        /// </summary>
        public int GetHeadstageIndexOrVirtualDevice() =>
            this.IsScuMultiInstance() ? this.PropDeviceConfig.ConsecutiveHeadstageIndex : this.GetDeviceConfigVirtualDevice();

        /// <summary>
        /// The virtual device that instances of the program share digital outputs by.
        /// </summary>
        public int GetVirtualVirtualDevice() => this.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex();

        /// <summary>
        /// The virtual device of the SCU headstage with the given serial number: its connector; for
        /// an unknown headstage or another device, the virtual device of this instance.
        /// </summary>
        public int GetVirtualVirtualDevice(string headstageSerialNumber) =>
            this.IsScuMultiInstance() && headstageSerialNumber != null && this.Me2100Settings.HeadstageSettings.TryGetValue(headstageSerialNumber, out Me2100HeadstageSetting setting)
                ? setting.HeadstageConnectorIndex
                : this.GetVirtualVirtualDevice();

        /// <summary>
        /// Serial number of the SCU headstage on this instance's connector, or empty.
        /// </summary>
        public string GetScuMultiInstanceHeadstageSerialNumberForVirtualDevice()
        {
            int connectorIndex = this.GetScuMultiInstanceHeadstageConnectorIndex();
            return this.Me2100Settings?.HeadstageSettings
                       .FirstOrDefault(pair => pair.Value.HeadstageConnectorIndex == connectorIndex).Key ?? string.Empty;
        }

        /// <summary>
        /// A copy of the SCU settings holding only this instance's headstage, which is selected.
        /// </summary>
        public Me2100ScuSettings GetMe2100HeadstageSettingsForSelectedHeadstage()
        {
            Me2100ScuSettings settings = this.Me2100Settings.Copy();
            string serialNumber = this.GetScuMultiInstanceHeadstageSerialNumberForVirtualDevice();
            foreach (string other in settings.HeadstageSettings.Keys.Where(key => key != serialNumber).ToList())
            {
                settings.HeadstageSettings.Remove(other);
            }

            settings.SelectedMultiInstanceSerialNumber = serialNumber;
            return settings;
        }

        /// <summary>
        /// The SCU settings this instance works with: its own headstage in multi instance mode,
        /// all headstages otherwise.
        /// </summary>
        public Me2100ScuSettings GetMe2100ScuSettingsForMode()
        {
            if (this.Me2100Settings == null)
            {
                return new Me2100ScuSettings(this.DeviceName);
            }

            return this.IsScuMultiInstance() ? this.GetMe2100HeadstageSettingsForSelectedHeadstage() : this.Me2100Settings;
        }

        /// <summary>
        /// For SCU devices, whether a headstage is connected; for other devices, whether the
        /// interface board reports one.
        /// </summary>
        public bool IsHeadstageConnected()
        {
            if (this.IsScuDevice())
            {
                return this.Me2100Settings != null && this.Me2100Settings.HeadstageSettings.Values.Any(setting => setting.Connected);
            }

            return this.PropDeviceConfig.HeadstageId != EnHeadstageId.DeviceNotConnected;
        }

        /// <summary>
        /// The headstage letter: "A" or "B" from the serial number suffix, the connector letter of an
        /// SCU instance, or "X".
        /// </summary>
        public string GetHeadstageName()
        {
            if (this.SerialNumber.EndsWith("-A") || this.SerialNumber.EndsWith("-B"))
            {
                return this.SerialNumber.Substring(this.SerialNumber.Length - 1);
            }

            if (this.IsScuMultiInstance() && this.GetScuMultiInstanceHeadstageConnectorIndex() >= 0)
            {
                return ((char)('A' + this.GetScuMultiInstanceHeadstageConnectorIndex())).ToString();
            }

            return "X";
        }

        /// <summary>
        /// The MEA index shown for a device with several virtual devices or headstages, else empty.
        /// </summary>
        public string GetNameOfMeaIndex()
        {
            if (this.IsScuMultiInstance() || this.PropDeviceConfig.NumVirtualDevicesConfiguration > 0)
            {
                return (this.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex() + 1).ToString(CultureInfo.InvariantCulture);
            }

            return string.Empty;
        }

        /// <summary>
        /// The MEA index of a W2100 headstage: its letter, or empty when there is none.
        /// </summary>
        public string GetW2100HNameOfMeaIndex(string headstageName)
        {
            return headstageName == "X" ? string.Empty : headstageName;
        }

        public string GetImageFileNameWithoutExtension()
        {
            return this.IsMcCardDevice() ? McCardName : this.DeviceName;
        }

        #endregion

        #region Comparison

        public bool IsSameProduct(DeviceID other) =>
            other != null && this.VendorID == other.VendorID && this.ProductID == other.ProductID;

        /// <summary>
        /// Same interface board: the same product with the same serial number apart from an "-A" or
        /// "-B" headstage suffix.
        /// </summary>
        public bool IsSameIFB(DeviceID other) =>
            this.IsSameProduct(other) && BoardSerialNumber(this.SerialNumber) == BoardSerialNumber(other.SerialNumber);

        public bool EqualsWithoutVirtualDevice(DeviceID other) =>
            this.IsSameProduct(other) && this.SerialNumber == other.SerialNumber;

        public bool Equals(DeviceID other) =>
            this.EqualsWithoutVirtualDevice(other) && this.PropDeviceConfig.VirtualDevice == other.PropDeviceConfig.VirtualDevice;

        public override bool Equals(object obj) => this.Equals(obj as DeviceID);

        public override int GetHashCode() => (this.VendorID << 16 | this.ProductID) ^ (this.SerialNumber ?? string.Empty).GetHashCode();

        private static string BoardSerialNumber(string serialNumber) =>
            serialNumber.EndsWith("-A") || serialNumber.EndsWith("-B") ? serialNumber.Substring(0, serialNumber.Length - 2) : serialNumber;

        #endregion

        #region Name conforming string

        /// <summary>
        /// The device as part of an instrument name: device name, serial number, vendor and product,
        /// adapter type and virtual device, joined by "__"; a headstage serial number follows
        /// after "#".
        /// </summary>
        public string ToNameConformingString(string headstageSerialNumber = null)
        {
            string adapterType = this.PropDeviceConfig.GetAdapterTypeString();
            if (adapterType == PropertyDeviceConfig.NAString)
            {
                adapterType = PropertyDeviceConfig.NameConformingNotAvailableString;
            }

            string name = string.Join(NameSeparator, this.DeviceName, this.SerialNumber,
                this.VendorID.ToString("X4") + this.ProductID.ToString("X4"), adapterType,
                this.PropDeviceConfig.VirtualDevice.ToString(CultureInfo.InvariantCulture));
            return string.IsNullOrEmpty(headstageSerialNumber) ? name : name + HeadstageSerialSeparator + headstageSerialNumber;
        }

        /// <summary>
        /// Reads back what <see cref="ToNameConformingString"/> wrote, without the headstage serial
        /// number. A string of another form gives a DeviceID that only carries it as device name.
        /// </summary>
        public static DeviceID FromNameConformingString(string name)
        {
            int headstageSeparator = name.IndexOf(HeadstageSerialSeparator, StringComparison.Ordinal);
            string deviceName = headstageSeparator < 0 ? name : name.Substring(0, headstageSeparator);
            string[] parts = deviceName.Split(new[] { NameSeparator }, StringSplitOptions.None);
            var deviceID = new DeviceID { DeviceName = deviceName };
            if (parts.Length != 5 || parts[2].Length != 8 ||
                !ushort.TryParse(parts[2].Substring(0, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ushort vendorID) ||
                !ushort.TryParse(parts[2].Substring(4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ushort productID) ||
                !int.TryParse(parts[4], NumberStyles.Integer, CultureInfo.InvariantCulture, out int virtualDevice))
            {
                return deviceID;
            }

            deviceID.DeviceName = parts[0];
            deviceID.SerialNumber = parts[1];
            deviceID.VendorID = vendorID;
            deviceID.ProductID = productID;
            deviceID.Me2100Settings = new Me2100ScuSettings(parts[0]);
            deviceID.PropDeviceConfig.SetAdapterTypeFromString(
                parts[3] == PropertyDeviceConfig.NameConformingNotAvailableString ? PropertyDeviceConfig.NAString : parts[3]);
            deviceID.PropDeviceConfig.VirtualDevice = virtualDevice;
            return deviceID;
        }

        public static bool NameConformingStringEqualsWithoutVirtualDevice(string name1, string name2) =>
            FromNameConformingString(name1).EqualsWithoutVirtualDevice(FromNameConformingString(name2));

        #endregion

        #region XML

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement("DeviceID");
            writer.WriteElementString("Manufacturer", this.Manufacturer);
            writer.WriteElementString("ProductName", this.ProductName);
            writer.WriteElementString("DeviceName", this.DeviceName);
            writer.WriteElementString("SerialNumber", this.SerialNumber);
            writer.WriteElementString("HwVersion", this.HwVersion);
            writer.WriteElementString("DevicePath", this.DevicePath);
            writer.WriteElementString("VendorID", this.VendorID.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("ProductID", this.ProductID.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("BcdDevice", this.BcdDevice.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("BusType", this.BusType.ToString());
            writer.WriteElementString("Ident", this.Ident);
            writer.WriteElementString("W2100MultiHeadstageMode", this.W2100MultiHeadstageMode.ToString());
            this.PropDeviceConfig.Write(writer);
            this.Me2100Settings?.Write(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the DeviceID element the reader stands on and leaves the reader on its end tag.
        /// Elements that are missing keep their current values.
        /// </summary>
        public void Read(XmlReader reader)
        {
            XElement element;
            using (XmlReader subtree = reader.ReadSubtree())
            {
                element = XElement.Load(subtree);
            }

            string Text(string name, string current) => element.Element(name)?.Value ?? current;
            ushort Number(string name, ushort current) =>
                element.Element(name) == null ? current : ushort.Parse(element.Element(name).Value, CultureInfo.InvariantCulture);

            this.Manufacturer = Text("Manufacturer", this.Manufacturer);
            this.ProductName = Text("ProductName", this.ProductName);
            this.DeviceName = Text("DeviceName", this.DeviceName);
            this.SerialNumber = Text("SerialNumber", this.SerialNumber);
            this.HwVersion = Text("HwVersion", this.HwVersion);
            this.DevicePath = Text("DevicePath", this.DevicePath);
            this.VendorID = Number("VendorID", this.VendorID);
            this.ProductID = Number("ProductID", this.ProductID);
            this.BcdDevice = Number("BcdDevice", this.BcdDevice);
            this.BusType = (EnBranelorBusType)Enum.Parse(typeof(EnBranelorBusType), Text("BusType", this.BusType.ToString()));
            this.Ident = Text("Ident", this.Ident);
            this.W2100MultiHeadstageMode = bool.Parse(Text("W2100MultiHeadstageMode", this.W2100MultiHeadstageMode.ToString()));

            XElement config = element.Element("DeviceConfiguration");
            if (config != null)
            {
                this.PropDeviceConfig.FromXmlString(config.ToString());
            }

            XElement scu = element.Element("Me2100Settings");
            if (scu != null)
            {
                this.Me2100Settings = new Me2100ScuSettings(this.DeviceName);
                using (XmlReader scuReader = XmlReader.Create(new StringReader(scu.ToString())))
                {
                    this.Me2100Settings.Read(scuReader);
                }
            }
        }

        #endregion

        private bool IsProduct(ushort productID) => this.VendorID == BranelorVendorID && this.ProductID == productID;
    }
}
