/*
 * Builds a table keyed by headstage serial from the SCU settings, holding each headstage's
 * connector index and calibration values that start as null. AddCalibValues fills in the values
 * later and keeps the stored index.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Branelor.DeviceTools
{
    public class GE2100CalibSettings
    {
        public Dictionary<string, (int, GE2100CalibValues)> Ge2100Calib { get; private set; }

        public GE2100CalibSettings(Me2100ScuSettings scu)
        {
            Ge2100Calib = new Dictionary<string, (int, GE2100CalibValues)>();

            foreach (var hsSettingsScu in scu.HeadstageSettings)
            {
                Ge2100Calib.Add(hsSettingsScu.Key, (hsSettingsScu.Value.HeadstageConnectorIndex, null));
            }
        }

        public int GetHeadstageConnectorIndex(Me2100ScuSettings scu, string serial)
        {
            return scu.HeadstageSettings[serial].HeadstageConnectorIndex;
        }

        public void AddCalibValues(string serial, GE2100CalibValues v)
        {
            // Reading the existing entry throws KeyNotFoundException for a serial that was not
            // present at construction, so only those serials can receive values.
            Ge2100Calib[serial] = (Ge2100Calib[serial].Item1, v);
        }
    }

    public class GE2100CalibValues
    {
        public int Resistance { get; }
        public int Vd { get; set; }
        public int Vs { get; set; }
        public int Vds { get; }
        public int Vgs { get; }

        /// <summary>
        /// Vd and Vs are not set here and stay 0 until they are assigned.
        /// </summary>
        public GE2100CalibValues( int r, int vds, int vgs)
        {
            this.Resistance = r;
            this.Vds = vds;
            this.Vgs = vgs;
        }
    }
}
