using System;
using System.Collections.Generic;
using System.Xml;
using Branelor.Usb;

namespace JaldeVia
{
    /// <summary>
    ///This class offers methods to manage file names for different devices based on their name.
    ///</summary>
    internal class Devices : IDisposable
    {
        #region Const
        /// <summary>
        /// File name of device list
        /// </summary>
        private const string devicesFileName = "Devices.xml";
        /// <summary>
        /// Name of the root element.
        /// </summary>
        private const string name = "JaldeVias";
        #endregion

        #region Subclasses
        /// <summary>
        /// EventArgs of the DeviceArrived event. 
        /// </summary>
        public class DeviceListEventArgs : EventArgs
        {
            public System.Collections.Generic.Dictionary<string, CBranelorUsbListEntryNet> ConnectedDevices 
            {
                get; private set;          
            }

            public DeviceListEventArgs(System.Collections.Generic.Dictionary<string, CBranelorUsbListEntryNet> le)
            {
                ConnectedDevices = le;
            }
        }

        /// <summary>
        /// EventArgs of the DeviceSelected event.
        /// </summary>
        public class DeviceEventArgs : EventArgs
        {
            public CBranelorUsbListEntryNet Device
            {
                get;
                private set;
            }

            public DeviceEventArgs(CBranelorUsbListEntryNet le)
            {
                Device = le;
            }
        }
        #endregion Subclasses
        #region Members
        public CBranelorUsbListEntryNet SelectedDevice 
        {
            get
            {
                return selectedDevice;
            }
            set
            {
                // On any assignment, a previous non-null selection first gets a deselected event.
                // Assigning the same device again still raises both events.
                if (selectedDevice != null) 
                {
                    // If a device was selected before, throw the deselected event
                    EvtDeviceDeselected?.Invoke(this, new DeviceEventArgs(selectedDevice));
                }

                selectedDevice = value;

                // This event is also raised when the new value is null, so handlers must accept a
                // null Device.
                EvtDeviceSelected?.Invoke(this, new DeviceEventArgs(selectedDevice));
            }
        }

        public Dictionary<string, CBranelorUsbListEntryNet> ConnectedDevices {get; private set;}

        public event DeviceListEventHandler EvtDeviceList;
        public delegate void DeviceListEventHandler(object sender, DeviceListEventArgs le);

        public event DeviceEventHandler EvtDeviceSelected;
        public event DeviceEventHandler EvtDeviceDeselected;
        public delegate void DeviceEventHandler(object sender, DeviceEventArgs le);
        #endregion Members

        #region Attributes
        /// <summary>
        /// For evaluating the right write version for the read of old files.
        /// </summary>
        private int version = -1;
        /// <summary>
        /// Write version. Evaluated if devices file is (re-)written.
        /// </summary>
        private const int writeVersion = 1;
        /// <summary>
        /// Reads the file names for the device types.
        /// </summary>
        private Dictionary<string, string> deviceFiles = new Dictionary<string, string>();
        /// <summary>
        /// Supported device types.
        /// </summary>
        private Dictionary<string, Device> supportedDevices = new Dictionary<string, Device>();
        private CBranelorUsbListEntryNet selectedDevice;
        private CBranelorUsbListNet usbList = new CBranelorUsbListNet();
        #endregion Attributes
        #region Methods
        /// <summary>
        /// Constructor of Devices class
        /// </summary>
        public Devices()
        {
            ConnectedDevices = new Dictionary<string, CBranelorUsbListEntryNet>();

            // The handlers are hooked up here, but nothing is scanned until the first arrival or
            // removal, so ConnectedDevices starts out empty.
            usbList.DeviceArrival += DeviceArrived;
            usbList.DeviceRemoval += DeviceRemoved;
        }
        /// <summary>
        /// Write device configuration
        /// </summary>
        /// <param name="writer">XML writer to array of xml tuples device names and xml device files.</param>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            // The version written is always the current writeVersion, whatever version was read
            // in.
            writer.WriteAttributeString("Version", writeVersion.ToString());

            foreach (KeyValuePair<string, string> devices in deviceFiles)
            {
                writer.WriteStartElement("Device");

                writer.WriteAttributeString("Name", devices.Key);

                writer.WriteAttributeString("FileName", devices.Value);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Read device configuration
        /// </summary>
        public void Read(XmlReader reader)
        {
            // The first Read moves onto the first node of the input. The root check below then
            // expects that node to be the root element, so a leading XML declaration or whitespace
            // makes the name check fail.
            reader.Read();
            reader.IsStartElement();
            if (reader.Name != name)
                throw new System.FieldAccessException("Cannot read Devices from file.");

            // If the Version attribute is missing, int.Parse gets null and throws.
            version = int.Parse(reader.GetAttribute("Version"));

            while (reader.Read())
            {
                // end of file, break loop
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                    break;

                // Device elements missing either attribute are skipped without an error. A Name
                // that repeats one already read makes Add throw.
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "Device")
                {
                    if (reader.GetAttribute("Name") == null)
                        continue;
                    if (reader.GetAttribute("FileName") == null)
                        continue;

                    // Entries are added to whatever is already in the map and never replace it, so
                    // calling Read twice on the same file fails on the first repeated name.
                    deviceFiles.Add(reader.GetAttribute("Name"), reader.GetAttribute("FileName"));
                }
            }
        }

        /// <summary>
        /// Writing the file for more checks and setting correct XML writer attributes
        /// </summary>
        /// <param name="filename">Filename of the file where to save.</param>
        public void Save(string filename)
        {
            // A null filename throws on the Length access before this check is reached.
            if (filename.Length == 0)
                throw new System.FieldAccessException("Cannot save Devices from file: " + filename);

            System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "    ";
            System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(filename, settings);
            // Disposing the writer flushes the document and closes the file. Without it the file
            // can be left incomplete.
            using (writer)
                Write(writer);
        }
        public string CreateDeviceKey(CBranelorUsbListEntryNet device)
        {
            return device.DeviceName + " " + device.SerialNumber;
        }

        private void DeviceRemoved(CBranelorUsbListEntryNet le)
        {
            // clear device object if device is removed.
            if (SelectedDevice != null)
            {
                // The selected unit is matched on vendor ID, product ID and serial number, not on
                // object identity. Clearing it raises the deselected event and then a selected
                // event whose device is null.
                if (SelectedDevice.DeviceId.IdVendor == le.DeviceId.IdVendor
                    && SelectedDevice.DeviceId.IdProduct == le.DeviceId.IdProduct
                    && SelectedDevice.SerialNumber == le.SerialNumber)
                    SelectedDevice = null;
            }

            // A removal triggers the same full rescan as an arrival, so subscribers get an updated
            // list either way.
            DeviceArrived(le);
        }
        private void DeviceArrived(CBranelorUsbListEntryNet le)
        {
            GetConnectedDevices();
        }
        private void GetConnectedDevices()
        {
            ConnectedDevices.Clear();

            // scan all devices and store the supported ones in the device list
            usbList.Initialize(DeviceEnumNet.DEVICE_ALL);

            // The USB list is re-scanned with every device type, and only entries whose vendor and
            // product IDs match a supported device are kept. With an empty supported set the list
            // always ends up empty.
            for (uint i = 0; i < usbList.GetNumberOfDevices(); i++)
            {
                if (SupportedDevice(usbList.GetUsbListEntry(i).DeviceId.IdVendor, usbList.GetUsbListEntry(i).DeviceId.IdProduct) == false)
                    continue;

                CBranelorUsbListEntryNet le = usbList.GetUsbListEntry(i);

                // Keys are the device name and the serial number joined by one space, for example
                // "Unit 1234". If two connected units produce the same key, Add throws and the
                // scan stops before the list event is raised.
                ConnectedDevices.Add(CreateDeviceKey(le), le);
            }

            // Handlers get the same dictionary instance that the next arrival or removal clears
            // and refills, not a snapshot of it.
            if (EvtDeviceList != null)
                EvtDeviceList(this, new DeviceListEventArgs(ConnectedDevices));
        }
        /// <summary>
        /// Returns whether a device is supported or not.
        /// </summary>
        private bool SupportedDevice(VendorIdEnumNet vendorId, ProductIdEnumNet productId)
        {
            foreach (KeyValuePair<string, Device> device in supportedDevices)
            {
                // An entry must match both the vendor ID and the product ID. A vendor match on its
                // own only moves on to the next entry.
                if (device.Value.VendorID != (int)vendorId)
                    continue;

                if (device.Value.ProductID == (int)productId)
                    return true;
            }

            return false;
        }
        #endregion Methods
        #region IDispose
        /// <summary>
        /// Dispose doing the clean up (public, non-virtual).
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Dispose doing the clean up (protected, virtual for derived).
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the USB list is released here. Event subscribers are left attached.
                usbList.Dispose();
            }
        }
        #endregion
    }
}
