/*
 * Wraps the wireless-probe commands of a device behind DeviceResult values and keeps a
 * per-headstage cache in WpaSettings current. Public device operations take a connect function and
 * a disconnect action: they call connect before touching the device and hand its return value to
 * disconnect before returning on their normal path, so the caller decides how a connection is
 * opened and restored. All device access goes through dataSource.meaDevice, either via
 * WClassicFunctionNet or via a CW2100_FunctionNet built on it. A scan yields a byte in which bit i
 * marks headstage i as present; the private helpers walk those bits, select each present headstage
 * in turn and store its serial number, LED states and RF power in wpaSettings. LED states travel
 * as one ushort, with red in bits 1-2 and blue in bits 3-4, both when read and when written.
 */
using System;
using System.Diagnostics;
using Branelor.DeviceTools;
using Branelor.Usb;

namespace JaldeVia
{
    ///-------------------------------------------------------------------------------------------------
    /// <summary>	Data source wireless. </summary>
    ///-------------------------------------------------------------------------------------------------

    public class DataSourceWireless
    {
        #region members

        /// <summary>
        /// Supplies meaDevice, through which all device calls here go, and the DeviceID that
        /// decides the LED encoding and the WPA type connector index.
        /// </summary>
        private readonly DataSource dataSource;
        /// <summary>
        /// Per-headstage cache of connection flags, serial numbers, LED states, RF power and the
        /// selected index; the scan fills it and SelectWpaHeadstage updates its selection.
        /// </summary>
        private readonly WpaSettings wpaSettings;

        #endregion

        #region constructors

        ///-------------------------------------------------------------------------------------------------
        /// <summary>	Initializes a new instance of the <see cref="DataSourceWireless"/> class. </summary>
        ///
        /// <param name="dataSource">	Source for the data. </param>
        /// <param name="settings">  	The settings. </param>
        ///-------------------------------------------------------------------------------------------------

        public DataSourceWireless(DataSource dataSource, WpaSettings settings)
        {
            // Both references are stored as given, without checks.
            this.dataSource = dataSource;
            wpaSettings = settings;
        }

        #endregion

        #region properties, indexers

        #endregion

        #region methods

        #region Static Methods

        ///-------------------------------------------------------------------------------------------------
        /// <summary>	Gets wireless probe rf output power string. </summary>
        ///
        /// <param name="p">	The DataSource.EnWpaRfOutputPower to process. </param>
        ///
        /// <returns>	The wireless probe rf output power string. </returns>
        ///-------------------------------------------------------------------------------------------------

        public static string GetWpaRfOutputPowerString(DataSource.EnWpaRfOutputPower p)
        {
            // Starts at "0", so an enum value not listed in the cases still yields "0 dB".
            string outPower = "0";
            switch (p)
            {
                case DataSource.EnWpaRfOutputPower.Zero:
                    outPower = "0";
                    break;
                case DataSource.EnWpaRfOutputPower.Minus6:
                    outPower = "-6";
                    break;
                case DataSource.EnWpaRfOutputPower.Minus12:
                    outPower = "-12";
                    break;
                case DataSource.EnWpaRfOutputPower.Minus18:
                    outPower = "-18";
                    break;
            }
            // The unit is appended for every value, e.g. Minus12 becomes "-12" and then "-12 dB".
            outPower += " dB";
            return outPower;
        }

        ///-------------------------------------------------------------------------------------------------
        /// <summary>	Gets wireless probe led state string. </summary>
        ///
        /// <param name="ledState">	The DataSource.EnWpaLedState to process. </param>
        ///
        /// <returns>	The wireless probe led state string. </returns>
        ///-------------------------------------------------------------------------------------------------

        public static string GetWpaLedStateString(DataSource.EnWpaLedState ledState)
        {
            // A value that matches none of the cases falls back to "On"; each listed state maps to
            // its own name.
            string res = "On";
            switch (ledState)
            {
                case DataSource.EnWpaLedState.Invalid:
                    res = "Invalid";
                    break;

                case DataSource.EnWpaLedState.Unknown:
                    res = "Unknown";
                    break;

                case DataSource.EnWpaLedState.On:
                    res = "On";
                    break;

                case DataSource.EnWpaLedState.Off:
                    res = "Off";
                    break;

                case DataSource.EnWpaLedState.Blinking:
                    res = "Blinking";
                    break;
            }
            return res;
        }

        #endregion

        #region Non Static Methods
        /// <summary>
        /// Sets selected wirelessProbe headstage.
        /// </summary>
        /// <param name="serialNumber">Serial number of the headstage to select</param>
        /// <param name="connect">Function t connect to device</param>
        /// <param name="disconnect">Function to disconnect from device</param>
        /// <returns>The result of the operation</returns>
        public DeviceResult SelectWpaHeadstage(string serialNumber, Func<bool> connect, Action<bool> disconnect)
        {
            // Starts as success and changes only if the device rejects the new selection.
            DeviceResult res = DeviceResult.CreateOkResult();
            // The index is looked up in wpaSettings before connect is called and is later narrowed
            // to byte for the device call.
            int selHeadstageIdx = wpaSettings.GetHeadstageIndex(serialNumber);
            // Kept only to be handed back to disconnect at the end.
            bool prevConnectionState = connect();
            Trace.TraceInformation("Ci64: GetSelectedHeadstage");
            // Comparing with the device's current selection avoids a write when the requested
            // headstage is already active.
            if (selHeadstageIdx == dataSource.meaDevice.WClassicFunctionNet.GetSelectedHeadstage())
            {
                // already selected, no action needed
            }
            else
            {
                try
                {
                    Trace.TraceInformation("Ci64: SetSelectedHeadstage");
                    dataSource.meaDevice.WClassicFunctionNet.SetSelectedHeadstage((byte)selHeadstageIdx);
                    // The cached selection is updated only after the device accepted the change,
                    // so a CUsbExceptionNet leaves wpaSettings as it was.
                    wpaSettings.SetSelectedHeadstage(serialNumber);
                }
                catch (CUsbExceptionNet ex)
                {
                    res = DeviceResult.CreateFailResult(ex.Message);
                }
            }
            // Runs after both branches, including a failed selection, before the result is
            // returned.
            disconnect(prevConnectionState);
            return res;
        }
        /// <summary>
        /// Scans for wireless headstages and stores their states.
        /// </summary>
        /// <param name="connect">Function t connect to device</param>
        /// <param name="disconnect">Function to disconnect from device</param>
        /// <returns>The result of the operation</returns>
        public DeviceResult ScanForWpaHeadstages(Func<bool> connect, Action<bool> disconnect)
        {
            bool prevConnectionState = connect();
            byte values;
            // On success values has at least one bit set, bit i meaning headstage i answered the
            // scan; on failure values is 0.
            DeviceResult res = ScanForWpaHeadstages(out values);
            if (res.IsOK())
            {
                // The DeviceID is copied from dataSource only when none is stored yet, so an
                // existing one is kept.
                if (wpaSettings.DeviceID == null)
                {
                    wpaSettings.DeviceID = dataSource.DeviceID;
                }
                // Connection flags come straight from the bits and need no device access.
                SetWpaConnectionOn(values);
                // The serial, LED and RF helpers each select every present headstage on the device
                // in turn, so after them the device's selection rests on the highest present
                // headstage rather than the cached one.
                SetWpaSeriaNumbers(values);
                SetWpaHeadstageLedStates(values);
                SetWpaRfPowerValues(values);
                // Must run before the final SetSelectedHeadstage, because it may move
                // SelectedHeadstageIndex to the lowest present headstage.
                SetStoredHeadstageIndex(values);
                try
                {
                    Trace.TraceInformation("Ci64: SetSelectedHeadstage");
                    // Writes the cached index back to the device, undoing the per-headstage
                    // switching done by the helpers above.
                    dataSource.meaDevice.WClassicFunctionNet.SetSelectedHeadstage((byte)wpaSettings.SelectedHeadstageIndex);
                    res = DeviceResult.CreateOkResult();
                }
                catch (CUsbExceptionNet ex)
                {
                    res = DeviceResult.CreateFailResult("failed to select headstage: " + ex.Message);
                }
            }
            else
            {
                // reset the connection status if not connected
                SetWpaConnectionOn(0);
                // On a failed scan every slot is cleared: serial numbers become null, LED states
                // Unknown and RF power Zero; no device call is made since no bit is set, and
                // SelectedHeadstageIndex and DeviceID are left untouched.
                SetWpaSeriaNumbers(0);
                SetWpaHeadstageLedStates(0);
                SetWpaRfPowerValues(0);
            }
            // Hands back the value connect returned, after either branch.
            disconnect(prevConnectionState);
            return res;
        }

        /// <summary>
        /// Reads the RF connection status word; status stays 0 when meaDevice is null or the call
        /// throws CUsbExceptionNet, and the failed result then carries the reason.
        /// </summary>
        public DeviceResult GetWpaRfConnectionStatus(out uint status, Func<bool> connect, Action<bool> disconnect)
        {
            DeviceResult res = DeviceResult.CreateOkResult();
            status = 0;
            bool prevConnectionState = connect();
            try
            {
                if (dataSource.meaDevice != null)
                {
                    Trace.TraceInformation("Ci64: GetRFConnectionStatus");
                    status = dataSource.meaDevice.WClassicFunctionNet.GetRFConnectionStatus();
                }
                else
                {
                    res = DeviceResult.CreateFailResult("Device is not initialized");
                }
            }
            catch (CUsbExceptionNet ex)
            {
                res = DeviceResult.CreateFailResult("Error: " + ex.Message);
            }
            disconnect(prevConnectionState);
            return res;
        }

        #region private methods

        /// <summary>
        /// Starts a scan and then fetches its result as a bit mask; a mask of 0 is turned into a
        /// failure ("no headstage found"), so a success here always comes with at least one bit
        /// set. The nested catches give distinct messages: a failure fetching the result is
        /// prefixed with "Scanning failed: ", a failure starting the scan carries only the
        /// exception text.
        /// </summary>
        private DeviceResult ScanForWpaHeadstages(out byte values)
        {
            // An out parameter must be set on every path; it stays 0 if either call throws.
            values = 0;
            try
            {
                dataSource.meaDevice.WClassicFunctionNet.ScanForHeadstages();
                try
                {
                    values = dataSource.meaDevice.WClassicFunctionNet.GetScanHeadstagesResult(-1);
                    if (values == 0)
                    {
                        return DeviceResult.CreateFailResult("no headstage found");
                    }
                }
                catch (CUsbExceptionNet ex)
                {
                    return DeviceResult.CreateFailResult("Scanning failed: " + ex.Message);
                }
            }
            catch (CUsbExceptionNet ex)
            {
                return DeviceResult.CreateFailResult(ex.Message);
            }
            return DeviceResult.CreateOkResult();
        }

        /// <summary>
        /// Keeps the cached selection if its bit is set in values, else moves it to the lowest set
        /// bit. Example: values 0b0101 (headstages 0 and 2) with SelectedHeadstageIndex 1: bit 1 is
        /// clear, the loop reaches i = 0, finds bit 0 set and stores 0. If no bit below
        /// MaxNumberOfWpaHeadstages is set, the index stays as it was.
        /// </summary>
        private void SetStoredHeadstageIndex(byte values)
        {
            if ((values & (1 << wpaSettings.SelectedHeadstageIndex)) == 0)
            {
                // stored headstage index is not available, 
                // find next available index
                for (int i = 0; i < WpaSettings.MaxNumberOfWpaHeadstages; ++i)
                {
                    if ((values & (1 << i)) != 0)
                    {
                        wpaSettings.SelectedHeadstageIndex = i;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// For each slot below MaxNumberOfWpaHeadstages, a present headstage is selected on the
        /// device and its serial number read, while an absent slot gets null; the device selection
        /// changed here stays in effect after the method returns.
        /// </summary>
        private void SetWpaSeriaNumbers(byte values)
        {
            for (int i = 0; i < WpaSettings.MaxNumberOfWpaHeadstages; ++i)
            {
                int bitPos = 1 << i;
                if ((values & bitPos) != 0)
                {
                    Trace.TraceInformation("Ci64: SetWpaSeriaNumbers SetSelectedHeadstage");
                    // GetSerialNumberHeadstage takes no index, so the headstage has to be selected
                    // first.
                    dataSource.meaDevice.WClassicFunctionNet.SetSelectedHeadstage((byte)i);
                    try
                    {
                        var serial = dataSource.meaDevice.WClassicFunctionNet.GetSerialNumberHeadstage();
                        wpaSettings.SetSerialNumber(i, serial.ToString());
                    }
                    catch (CUsbExceptionNet ex)
                    {
                        Trace.TraceWarning("Could not get serial number of headstage {0}, error: {1}", i, ex.Message);
                        // A failed read is logged as a warning and stored as "unknown", so a
                        // present slot never ends up with a null serial number, unlike an absent
                        // one.
                        wpaSettings.SetSerialNumber(i, "unknown");
                    }
                }
                else
                {
                    wpaSettings.SetSerialNumber(i, null);
                }
            }
        }

        /// <summary>
        /// Same walk as for the serial numbers: each present slot is selected and its LED states
        /// read with time slot 0, while absent slots get Unknown for both LEDs.
        /// </summary>
        private void SetWpaHeadstageLedStates(byte values)
        {
            for (int i = 0; i < WpaSettings.MaxNumberOfWpaHeadstages; ++i)
            {
                int bitPos = 1 << i;
                if ((values & bitPos) != 0)
                {
                    dataSource.meaDevice.WClassicFunctionNet.SetSelectedHeadstage((byte)i);
                    // The DeviceResult part is not checked; a failed read returns Unknown for both
                    // LEDs and that is stored. The tuple order is (red, blue).
                    var res = GetWpaW2100HeadstageLedState(0);
                    wpaSettings.SetLedStates(i, res.Item2.Item1, res.Item2.Item2);
                }
                else
                {
                    wpaSettings.SetLedStates(i,
                        DataSource.EnWpaLedState.Unknown, DataSource.EnWpaLedState.Unknown);
                }
            }
        }

        /// <summary>
        /// Present slots get the RF power read after selecting them, absent slots get Zero.
        /// </summary>
        private void SetWpaRfPowerValues(byte values)
        {
            for (int i = 0; i < WpaSettings.MaxNumberOfWpaHeadstages; ++i)
            {
                int bitPos = 1 << i;
                if ((values & bitPos) != 0)
                {
                    dataSource.meaDevice.WClassicFunctionNet.SetSelectedHeadstage((byte)i);
                    // The result part is not checked, so a failed read also stores Zero, the value
                    // GetWpaRfPower returns on failure.
                    var res = GetWpaRfPower();
                    wpaSettings.SetRfPower(i, res.Item2);
                }
                else
                {
                    wpaSettings.SetRfPower(i,
                        DataSource.EnWpaRfOutputPower.Zero);
                }
            }
        }

        /// <summary>
        /// Only sets flags from the bits, e.g. values 0b0110 marks slots 1 and 2 connected and all
        /// others not; no device call is made.
        /// </summary>
        private void SetWpaConnectionOn(byte values)
        {
            for (int i = 0; i < WpaSettings.MaxNumberOfWpaHeadstages; ++i)
            {
                wpaSettings.SetConnected(i, (values & (1 << i)) != 0);
            }
        }

        #endregion

        #endregion

        #endregion

        #region Wireless Probe Support

        ///-------------------------------------------------------------------------------------------------
        /// <summary>	Gets wireless probe headstage led state. </summary>
        ///
        /// <param name="timeSlotNr">
        /// Time slot number.
        /// </param>
        ///
        /// <returns>
        /// The wireless probe headstage led state.
        /// </returns>
        ///-------------------------------------------------------------------------------------------------

        public Tuple<DeviceResult, Tuple<DataSource.EnWpaLedState, DataSource.EnWpaLedState>> GetWpaW2100HeadstageLedState(int timeSlotNr)
        {
            DeviceResult res;
            // Both states start as Unknown and stay so if the read throws or a field holds 3,
            // which no case maps.
            DataSource.EnWpaLedState ledStateBlue = DataSource.EnWpaLedState.Unknown;
            DataSource.EnWpaLedState ledStateRed = DataSource.EnWpaLedState.Unknown;

            Tuple<DataSource.EnWpaLedState, DataSource.EnWpaLedState> tuple;

            try
            {
                CW2100_FunctionNet w2100Function = new CW2100_FunctionNet(dataSource.meaDevice);
                // hsState packs both LEDs as 2-bit fields, red in bits 1-2 and blue in bits 3-4,
                // where 0 is Off, 1 Blinking and 2 On; the mask (1 << 2) - 1 is 3. Example:
                // hsState 18 (0b10010) gives (18 >> 1) & 3 = 1, red Blinking, and (18 >> 3) & 3 =
                // 2, blue On.
                ushort hsState = w2100Function.GetHeadstageOnOff(timeSlotNr);

                // red LED = ext
                switch ((hsState >> 1) & ((1 << 2) - 1))
                {
                    case 0:
                        ledStateRed = DataSource.EnWpaLedState.Off;
                        break;

                    case 1:
                        ledStateRed = DataSource.EnWpaLedState.Blinking;
                        break;

                    case 2:
                        ledStateRed = DataSource.EnWpaLedState.On;
                        break;
                }
                // blue LED = log
                switch ((hsState >> 3) & ((1 << 2) - 1))
                {
                    case 0:
                        ledStateBlue = DataSource.EnWpaLedState.Off;
                        break;

                    case 1:
                        ledStateBlue = DataSource.EnWpaLedState.Blinking;
                        break;

                    case 2:
                        ledStateBlue = DataSource.EnWpaLedState.On;
                        break;
                }
                // Reached only when the device read and decoding finished without a
                // CUsbExceptionNet.
                res = DeviceResult.CreateOkResult();
            }
            catch (CUsbExceptionNet ex)
            {
                res = DeviceResult.CreateFailResult("Failed to get headstage LED state: " + ex.Message);
            }
            // The tuple is built after the try, so a failure still returns (Unknown, Unknown) next
            // to the failed result; the order is (red, blue).
            tuple = Tuple.Create(ledStateRed, ledStateBlue);
            return Tuple.Create(res, tuple);
        }

        ///-------------------------------------------------------------------------------------------------
        /// <summary>	Builds the LED control value of a headstage. </summary>
        ///
        /// <param name="ledRedState"> 	State of the red led. </param>
        /// <param name="ledBlueState">	State of the blue led. </param>
        ///
        /// <returns>	An ushort. </returns>
        ///-------------------------------------------------------------------------------------------------

        private ushort SetLedStateValue(DataSource.EnWpaLedState ledRedState, DataSource.EnWpaLedState ledBlueState)
        {
            // Starts at 3, bit 0 plus the red Blinking bit; that is also the result whatever the
            // arguments when the DeviceID is not a wireless one.
            ushort value = (1 << 1) | 1;
            if (dataSource.DeviceID.IsWirelessDevice())
            {
                // Red is coded in bits 1-2 the same way GetW2100WpaLedState decodes it: On sets
                // bit 2 (value 5, field 2), Blinking bit 1 (value 3, field 1), Off neither (value
                // 1); bit 0 is set in each case, and other states keep the starting 3.
                switch (ledRedState) //red led
                {
                    case DataSource.EnWpaLedState.On: //on
                        value = (1 << 2) | 1;
                        break;

                    case DataSource.EnWpaLedState.Off: //off
                        value = 1;
                        break;

                    case DataSource.EnWpaLedState.Blinking: //blink
                        value = (1 << 1) | 1;
                        break;
                }
                // Blue goes into bits 3-4, which are still clear, so adding equals setting: On
                // adds 16 (field 2), Blinking adds 8 (field 1), Off or any other state adds
                // nothing. Example: red On and blue Blinking give 5 + 8 = 13.
                switch (ledBlueState)//blue led
                {
                    case DataSource.EnWpaLedState.On: //on
                        value += 1 << 4;
                        break;

                    case DataSource.EnWpaLedState.Blinking: //blink
                        value += 1 << 3;
                        break;
                }
            }

            return value;
        }

        ///-------------------------------------------------------------------------------------------------
        /// <summary>	Sets a wireless probe rf power. </summary>
        ///
        /// <param name="outputPower">	The output power. </param>
        ///
        /// <returns>	The result of the operation. </returns>
        ///-------------------------------------------------------------------------------------------------

        public DeviceResult SetWpaRfPower(DataSource.EnWpaRfOutputPower outputPower, Func<bool> connect, Action <bool> disconnect)
        {
            bool prevConnectionState = connect();
            DeviceResult res;
            try
            {
                // The enum's underlying value is sent as the power code; GetWpaRfPower casts the
                // device's answer back to the enum the same way.
                dataSource.meaDevice.WClassicFunctionNet.SetRFPower((ushort)outputPower);
                res = DeviceResult.CreateOkResult();
            }
            catch (Branelor.Usb.CUsbExceptionNet ex)
            {
                res = DeviceResult.CreateFailResult(ex.Message);
            }
            // Called after both the success and the CUsbExceptionNet path.
            disconnect(prevConnectionState);
            return res;
        }

        ///-------------------------------------------------------------------------------------------------
        /// <summary>	Gets wireless probe rf power. </summary>
        ///
        /// <returns>	The wireless probe rf power. </returns>
        ///-------------------------------------------------------------------------------------------------

        public Tuple<DeviceResult, DataSource.EnWpaRfOutputPower> GetWpaRfPower()
        {
            DeviceResult res;
            DataSource.EnWpaRfOutputPower outputPower = DataSource.EnWpaRfOutputPower.Zero;
            try
            {
                // Calls neither connect nor disconnect, so it runs on whatever connection the
                // caller holds, as inside ScanForWpaHeadstages; on failure the power stays Zero
                // next to the failed result.
                outputPower = (DataSource.EnWpaRfOutputPower)dataSource.meaDevice.WClassicFunctionNet.GetRFPower();
                res = DeviceResult.CreateOkResult();
            }
            catch (CUsbExceptionNet ex)
            {
                res = DeviceResult.CreateFailResult(ex.Message);
            }
            return Tuple.Create(res, outputPower);
        }

        ///-------------------------------------------------------------------------------------------------
        /// <summary>	Gets wireless probe headstage led state. </summary>
        ///
        /// <param name="timeSlotNr">	Time slot number. </param>
        ///
        /// <returns>	The result and the led states. </returns>
        ///-------------------------------------------------------------------------------------------------

        public Tuple<DeviceResult, Tuple<DataSource.EnWpaLedState, DataSource.EnWpaLedState>> GetW2100WpaLedState(int timeSlotNr)
        {
            DeviceResult res;
            // Both states start as Unknown and stay so if the read throws or a field holds 3.
            DataSource.EnWpaLedState ledStateLog = DataSource.EnWpaLedState.Unknown;
            DataSource.EnWpaLedState ledStateExt = DataSource.EnWpaLedState.Unknown;
            Tuple<DataSource.EnWpaLedState, DataSource.EnWpaLedState> tuple;

            try
            {
                CW2100_FunctionNet w2100Function = new CW2100_FunctionNet(dataSource.meaDevice);
                // Decodes the same bit fields as GetWpaW2100HeadstageLedState: bits 1-2 are ext
                // (red), bits 3-4 are log (blue).
                ushort hsState = w2100Function.GetHeadstageOnOff(timeSlotNr);

                // red LED = ext
                switch ((hsState >> 1) & ((1 << 2) - 1))
                {
                    case 0:
                        ledStateExt = DataSource.EnWpaLedState.Off;
                        break;
                    case 1:
                        ledStateExt = DataSource.EnWpaLedState.Blinking;
                        break;
                    case 2:
                        ledStateExt = DataSource.EnWpaLedState.On;
                        break;
                }
                // blue LED = log
                switch ((hsState >> 3) & ((1 << 2) - 1))
                {
                    case 0:
                        ledStateLog = DataSource.EnWpaLedState.Off;
                        break;
                    case 1:
                        ledStateLog = DataSource.EnWpaLedState.Blinking;
                        break;
                    case 2:
                        ledStateLog = DataSource.EnWpaLedState.On;
                        break;
                }
                res = DeviceResult.CreateOkResult();
            }
            catch (CUsbExceptionNet ex)
            {
                res = DeviceResult.CreateFailResult("Failed to get headstage LED state: " + ex.Message);
            }
            // Returned as (ext, log), i.e. (red, blue), the same order as
            // GetWpaW2100HeadstageLedState.
            tuple= Tuple.Create(ledStateExt, ledStateLog);
            return Tuple.Create(res, tuple);
        }

        ///-------------------------------------------------------------------------------------------------
        /// <summary>	Sets wireless probe red led state. </summary>
        ///
        /// <param name="timeSlotNr">	Time slot number. </param>
        /// <param name="ledState">  	State of the led. </param>
        ///
        /// <returns>	The result of the operation. </returns>
        ///-------------------------------------------------------------------------------------------------

        public DeviceResult SetWpaRedLedState(int timeSlotNr, DataSource.EnWpaLedState ledState, Func<bool> connect, Action<bool> disconnect)
        {
            bool prevConnectionState = connect();
            DeviceResult res;
            // SetHeadstageOnOff writes one value covering both LEDs, so the present states are
            // read first; if that read fails its result is returned and nothing is written.
            Tuple<DeviceResult, Tuple<DataSource.EnWpaLedState, DataSource.EnWpaLedState>> stateRes = GetW2100WpaLedState(timeSlotNr);
            if (stateRes.Item1.IsOK() == false)
            {
                res = stateRes.Item1;
            }
            else
            {
                // The packed value comes from SetLedStateValue, so on a non-wireless DeviceID it
                // is 3 whatever states are passed.
                ushort value = SetLedStateValue(stateRes.Item2.Item1, ledState);
                try
                {
                    CW2100_FunctionNet ledControl = new CW2100_FunctionNet(dataSource.meaDevice);
                    ledControl.SetHeadstageOnOff(value, timeSlotNr);
                    res = DeviceResult.CreateOkResult();
                }
                catch (CUsbExceptionNet ex)
                {
                    res = DeviceResult.CreateFailResult("Failed to set red LED state: " + ex.Message);
                }
            }
            // Runs after both the failed-read branch and the write branch.
            disconnect(prevConnectionState);
            return res;
        }

        ///-------------------------------------------------------------------------------------------------
        /// <summary>	Sets wireless probe blue led state. </summary>
        ///
        /// <param name="timeSlotNr">	Time slot number. </param>
        /// <param name="ledState">  	State of the led. </param>
        ///
        /// <returns>	The result of the operation. </returns>
        ///-------------------------------------------------------------------------------------------------

        public DeviceResult SetWpaBlueLedState(int timeSlotNr, DataSource.EnWpaLedState ledState, Func<bool> connect, Action<bool> disconnect)
        {
            bool prevConnectionState = connect();
            DeviceResult res;
            // Same read-then-write pattern as the red setter; an error from either step becomes
            // the returned result, with a "blue" message for the write.
            Tuple<DeviceResult, Tuple<DataSource.EnWpaLedState, DataSource.EnWpaLedState>> stateRes = GetW2100WpaLedState(timeSlotNr);
            if (stateRes.Item1.IsOK() == false)
            {
                res = stateRes.Item1;
            }
            else
            {
                ushort value = SetLedStateValue(ledState, stateRes.Item2.Item2);
                try
                {
                    CW2100_FunctionNet ledControl = new CW2100_FunctionNet(dataSource.meaDevice);
                    ledControl.SetHeadstageOnOff(value, timeSlotNr);
                    res = DeviceResult.CreateOkResult();
                }
                catch (CUsbExceptionNet ex)
                {
                    res = DeviceResult.CreateFailResult("Failed to set blue LED state: " + ex.Message);
                }
            }
            // Runs after both the failed-read branch and the write branch.
            disconnect(prevConnectionState);
            return res;
        }

        ///-------------------------------------------------------------------------------------------------
        /// <summary>	Sets wireless probe type. </summary>
        ///
        /// <param name="numberOfChannels">	Number of channels. </param>
        ///
        /// <returns>	The result of the operation. </returns>
        ///-------------------------------------------------------------------------------------------------

        public DeviceResult SetWpaType(int numberOfChannels, Func<bool> connect, Action<bool> disconnect)
        {
            DeviceResult res = DeviceResult.CreateOkResult();
            bool prevConnectionState = connect();
            try
            {
                Trace.TraceInformation("Ci64: SetWPAType");
                // numberOfChannels is narrowed to ushort, which in the default unchecked context
                // wraps values above 65535; the connector index comes from DeviceID.
                dataSource.meaDevice.WClassicFunctionNet.SetWPAType((ushort)numberOfChannels,
                    (uint)dataSource.DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex());
            }
            catch (CUsbExceptionNet ex)
            {
                res = DeviceResult.CreateFailResult(ex.Message);
            }
            // Called whether or not SetWPAType threw a CUsbExceptionNet.
            disconnect(prevConnectionState);
            return res;
        }

        #endregion Wireless Probe Support
    }
}
