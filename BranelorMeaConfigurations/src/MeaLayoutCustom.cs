/*
 * Holds a custom MEA layout tied to one USB device identity (vendor, product, BCD device, name,
 * adapter type), plus the connector it uses and that connector's channel count. The state is
 * filled either from a DeviceID through the second constructor or from the "Custom" element under
 * an XML document's root through ReadXml. IsCompatible then checks that stored state against a
 * live DeviceID. ReadXml and Write catch every exception and report it as a fail ResultTuple
 * instead of throwing.
 */
using Branelor.DeviceTools;
using Branelor.Tools;
using System;
using System.Xml.Linq;

namespace Branelor.MeaConfigurations
{
    public class MeaLayoutCustom
    {
        public DeviceID.EnAdapterType AdapterType { get; private set; }

        private ushort vendorID;

        private ushort productID;

        private ushort bcdDevice;

        private string deviceName;

        private int maxParallelMeaConnectors;

        private string connector;

        private int connectorNumberOfChannels;

        private string comment;

        public string ConnectorName { get { return connector; } }

        public int ConnectorNumberOfChannels { get { return connectorNumberOfChannels; } }

        public string Comment { get { return comment; } }

        public string IconFileName
        {
            get
            {
                return "CustomLayout.png";
            }
        }

        /// <summary>
        /// Write puts this value in the Custom element's Version attribute; ReadXml parses the
        /// file's Version only into a local and leaves this field alone.
        /// </summary>
        int version = 1;

        /// <summary>
        /// Empty constructor for XML deserialization.
        /// </summary>
        public MeaLayoutCustom()
        {

        }

        /// <param name="devID"></param>
        /// <param name="maxConnectors"></param>
        /// <param name="conn"></param>
        /// <param name="numChannels"></param>
        public MeaLayoutCustom(DeviceID devID, int maxConnectors, string conn, int numChannels)
        {
            vendorID = devID.VendorID;
            productID = devID.ProductID;
            bcdDevice = devID.BcdDevice;
            deviceName = devID.DeviceName;
            AdapterType = devID.PropDeviceConfig.AdapterType;
            maxParallelMeaConnectors = maxConnectors;
            connector = conn;
            connectorNumberOfChannels = numChannels;
        }

        public ResultTuple ReadXml(XDocument xDoc)
        {
            try
            {
                var root = xDoc.Root;
                // Each value is read with Element(...).Value, so a missing element throws and the
                // catch turns that into a fail result. Fields assigned before the failing element
                // keep their new values.
                var xmlVersion = int.Parse(root.Element("Custom").Attribute("Version").Value);
                deviceName = root.Element("Custom").Element("DeviceName").Value;
                // The IDs are stored as hexadecimal text, so "1A" parses to 26; a value above FFFF
                // overflows UInt16 and also ends in the fail result.
                vendorID = System.Convert.ToUInt16(root.Element("Custom").Element("VendorID").Value, 16);
                productID = System.Convert.ToUInt16(root.Element("Custom").Element("ProductID").Value, 16);
                bcdDevice = System.Convert.ToUInt16(root.Element("Custom").Element("BCDDevice").Value, 16);
                AdapterType = PropertyDeviceConfig.GetAdapterTypeFromString(root.Element("Custom").Element("AdapterType").Value);
                maxParallelMeaConnectors = int.Parse(root.Element("Custom").Element("MaxParallelMEAConnectors").Value);
                connector = root.Element("Custom").Element("Connector").Value;
                connectorNumberOfChannels = int.Parse(root.Element("Custom").Element("ConnectorNumberOfChannels").Value);
                comment = root.Element("Custom").Element("Comment").Value;
            }
            catch (Exception exception)
            {
                return ResultTuple.CreateFailTuple(exception.Message);
            }
            return ResultTuple.CreateOkTuple();
        }

        public ResultTuple Write()
        {
            try
            {
                var xmlCustom = new XElement("Custom");
                xmlCustom.SetAttributeValue("Version", version);
            }
            catch (Exception exception)
            {
                return ResultTuple.CreateFailTuple(exception.Message);
            }
            return ResultTuple.CreateOkTuple();
        }

        public bool IsCompatible(DeviceID deviceID)
        {
            // Only vendor and product must match; BCD device and name are not compared. After
            // that, three connector checks must all pass: MEA21 256 adapter compatibility (tested
            // only for such devices), the stored channel count being left unchanged by the
            // adjustment for this device, and adapter/connector compatibility.
            if (vendorID == deviceID.VendorID &&
                productID == deviceID.ProductID)
            {
                if (deviceID.IsMea21_256Device() && !DataSourceMeaConfiguration.CheckMea21_256AdapterCompatibility(deviceID, connector))
                {
                    return false;
                }
                if (DataSourceMeaConfiguration.AdjustScuConnectorNumberOfChannels(deviceID, connector, connectorNumberOfChannels) != connectorNumberOfChannels)
                {
                    return false;
                }
                if (!DataSourceMeaConfiguration.IsAdapterConnectorCompatible(deviceID, connector))
                {
                    return false;
                }
                return true;
            }
            return false;
        }
    }
}
