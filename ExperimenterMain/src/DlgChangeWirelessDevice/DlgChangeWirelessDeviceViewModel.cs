/*
 * Offers a fixed list of wireless device names for the dialog and, when asked, passes the number
 * in the chosen name to the data source.
 */
using JaldeVia;
using System.Collections.Generic;


namespace ExperimenterMain.DlgChangeWirelessDevice {
    public class DlgChangeWirelessDeviceViewModel : WpfTools.MVVM.ViewModelBase {

        public List<string> WirelessDeviceList { get; set; }

        public string WirelessDeviceName { get; set; }

        private readonly DataSource branelorDataSource;
        public DlgChangeWirelessDeviceViewModel(DataSource branelorDataSource) {
            this.branelorDataSource = branelorDataSource;
            WirelessDeviceList = new List<string>();
            // Each entry is one letter followed by a number, the form SetWirelessDevice relies on.
            WirelessDeviceList.Add("W4");
            WirelessDeviceList.Add("W8");
            WirelessDeviceList.Add("W16");
            WirelessDeviceList.Add("W32");
        }

        /// <summary>
        /// set the wireless Mapping
        /// </summary>
        public void SetWirelessDevice() {
            // Drops the leading letter and parses the rest, e.g. "W16" gives 16; a null name or
            // unparsable text throws.
            int wirelessTypeNumber = int.Parse(WirelessDeviceName.Substring(1));
            branelorDataSource.SetWpaType(wirelessTypeNumber);
        }
    }
}
