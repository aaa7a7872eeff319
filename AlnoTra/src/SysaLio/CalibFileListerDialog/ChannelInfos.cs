/*
 * Holds display data for the calibration lister: a list of channel entries. Each entry keeps a
 * headstage serial number, a channel ID, two Measurement values and its calibration curve,
 * flattened into voltage/measured pairs. The setters raise no change notification, so the owning
 * view model signals a change by replacing the whole ChannelInfos object.
 */
using System.Collections.Generic;
using GrapheneCalibIO;
using WpfTools.MVVM;

namespace AlnoTra.SysaLio.CalibFileListerDialog
{
    public class ChannelInfos : ViewModelBase
    {
        private List<ChannelInfo> _channels;

        public List<ChannelInfo> Channels { get => _channels; set => _channels = value; }
    }

    public class ChannelInfo : ViewModelBase
    {
        private Measurement _offsetAdc;
        private Measurement _electrodeVoltagePerDigit;
        private string _serialNumber;
        private int id;
        /// <summary>
        /// Created and filled once in the constructor, and exposed through a getter-only property
        /// that returns this same list.
        /// </summary>
        private readonly List<CalibrationDataPoint> _calibrationDatapoints;

        public ChannelInfo(string serialNumber, int id, Measurement electrodeVoltagePerDigit, Measurement offsetAdc, CalibrationCurve calibrationCurve)
        {
            this.SerialNumber = serialNumber;
            this.ID = id;
            this.ElectrodeVoltagePerDigit = electrodeVoltagePerDigit;
            this.OffsetAdc = offsetAdc;
            this._calibrationDatapoints = new List<CalibrationDataPoint>();
            // Index i of both value lists forms one point, and the loop length comes from
            // VoltageValues. Three voltages give three points, so Measured must hold at least as
            // many values or the indexing throws.
            for (int i = 0; i < calibrationCurve.VoltageValues.Values.Count; i++)
            {
                this.CalibrationDataPoints.Add(new CalibrationDataPoint()
                {
                    Voltage = calibrationCurve.VoltageValues.Values[i],
                    Measured = calibrationCurve.Measured.Values[i]
                });
            }
        }


        public Measurement OffsetAdc { get => _offsetAdc; set => _offsetAdc = value; }
        public Measurement ElectrodeVoltagePerDigit { get => _electrodeVoltagePerDigit; set => _electrodeVoltagePerDigit = value; }
        public string SerialNumber { get => _serialNumber; set => _serialNumber = value; }
        public int ID { get => id; set => id = value; }
        public List<CalibrationDataPoint> CalibrationDataPoints => _calibrationDatapoints;
    }

    /// <summary>
    /// A single curve sample with integer voltage and measured values, used as a plain row for
    /// display.
    /// </summary>
    public class CalibrationDataPoint
    {
        private int _voltage;
        private int _measured;

        public int Voltage { get => _voltage; set => _voltage = value; }
        public int Measured { get => _measured; set => _measured = value; }
    }
}
