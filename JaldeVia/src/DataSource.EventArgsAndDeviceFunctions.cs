/*
 * Holds the event-argument types that DataSource raises, and the methods that read and change
 * settings on the connected device. Most device methods follow one pattern. ConnectIfNecessary
 * returns a flag, the method builds a function object from meaDevice cast to CBranelorUsbNet,
 * makes one or two calls, and hands the flag back to DisconnectIfNecessary. A CUsbExceptionNet is
 * usually turned into a fail DeviceResult or a fixed fallback value. The video-sync methods pick a
 * pulse-generator port from the serial-number suffix, and the calibration methods write graphene
 * chip values and then reread them into GE2100CalibSettings. The channel helpers build a
 * per-connector visibility list and pass it to the acquisition group selection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.Usb;
using static Branelor.DeviceTools.DeviceID;
using static Branelor.Usb.CMeaAudioFunctionNet;
using static Branelor.Usb.CW2100_FunctionNet;


namespace JaldeVia
{
  public partial class DataSource : IDisposable
  {
    /// <summary>
    /// Carries one raw integer data packet to event subscribers; the packet is set once in the
    /// constructor and cannot be replaced from outside.
    /// </summary>
    public class DataIEventArgs : EventArgs
    {
      public DataIEventArgs(RawDataPacket<int> dataPacket)
      {
        this.DataPacket = dataPacket;
      }

      public RawDataPacket<int> DataPacket { get; private set; }
    }

    /// <summary>
    /// Carries a single tick value; the setter is private, so the value is fixed once the object is
    /// built.
    /// </summary>
    public class SegmentTickEventArgs : EventArgs
    {
      public long Tick { get; private set; }

      public SegmentTickEventArgs(long tick)
      {
        this.Tick = tick;
      }
    }

    /// <summary>
    /// Reports a state change with its timestamp; ReasonForStop has no setter and is fixed by the
    /// constructor.
    /// </summary>
    public class StateEventArgs : EventArgs
    {
      public EnState State { get; private set; }

      public long TimeStamp { get; private set; }

      public EnReasonForStop ReasonForStop { get; }

      /// <summary>
      /// The reason defaults to EnReasonForStop.Unknown, so callers reporting a state other than a
      /// stop can leave it out.
      /// </summary>
      public StateEventArgs(EnState state, long timeStamp, EnReasonForStop reason = EnReasonForStop.Unknown)
      {
        this.State = state;
        this.TimeStamp = timeStamp;
        this.ReasonForStop = reason;
      }
    }

    /// <summary>
    /// Pairs an error message with the timestamp at which it was raised; both values are fixed
    /// after construction.
    /// </summary>
    public class DeviceErrorArgs : EventArgs
    {
      public DeviceErrorArgs(long timeStamp, string message)
      {
        this.TimeStamp = timeStamp;
        this.Message = message;
      }

      public long TimeStamp { get; private set; }

      public string Message { get; private set; }
    }

    private static readonly decimal DefaultSampleRateWhichAllDevicesCanHandle  = 10000.0m;

    /// <summary>
    /// Sets the audio channels.
    /// </summary>
    /// <param name="leftElectrodeID">The left electrode identifier.</param>
    /// <param name="leftVolume">The left volume.</param>
    /// <param name="rightElectrodeID">The right electrode identifier.</param>
    /// <param name="rightVolume">The right volume.</param>
    public void SetAudioChannels(int leftElectrodeID, int leftVolume, int rightElectrodeID, int rightVolume)
    {
      // Two entries are always sent; element order, not the channel value, decides which output
      // side each one drives.
      s_setaudionet[] channels = new s_setaudionet[]
      {
          new s_setaudionet(),
          new s_setaudionet()
      };

      // Index 0 takes the right electrode and index 1 the left, the reverse of the parameter
      // order.
      channels[0].channel = rightElectrodeID;
      channels[0].amplification = rightVolume;
      channels[1].channel = leftElectrodeID;
      channels[1].amplification = leftVolume;

      // The connection flag is returned to DisconnectIfNecessary even when nothing is sent, so the
      // connect/disconnect pair stays balanced.
      bool wasCon = ConnectIfNecessary();
      // The channels are sent only if a device object exists and reports itself connected;
      // otherwise the call silently does nothing.
      if (meaDevice != null && meaDevice.IsConnected())
      {
        meaDevice.MeaAudioFunctionNet.SetAudioChannels(channels);
      }
      DisconnectIfNecessary(wasCon);
    }

    /// <summary>
    /// Heads the stage has red led.
    /// </summary>
    /// <returns></returns>
    public bool HeadStageHasRedLed()
    {
      // Stays false when no device object exists, so callers cannot tell "no device" apart from
      // "no red LED".
      bool hasRedLed = false;
      if (meaDevice != null)
      {
        bool wasCon = ConnectIfNecessary();
        hasRedLed = meaDevice.WClassicFunctionNet.GetHasRedLedHeadstage();
        DisconnectIfNecessary(wasCon);
      }
      return hasRedLed;
    }

    /// <summary>
    /// Gets the number of selected W2100 headstages.
    /// </summary>
    /// <returns></returns>
    public int GetNumberOfSelectedW2100Headstages()
    {
      // Delegates to the W2100 settings object with no device traffic, so the count reflects
      // stored settings rather than a live query.
      return W2100Settings.GetNumberOfSelectedW2100Headstages();
    }

    public int GetNumberOfSelectedMe2100Headstages()
    {
      // Like the W2100 variant, this reads the stored Me2100 settings and does not touch the
      // device.
      return Me2100Settings.GetNumberOfSelectedMe2100Headstages();
    }

    /// <summary>
    /// Sets the W2100 headstage mode.
    /// </summary>
    /// <param name="multiHeadstageMode">if set to <c>true</c> [multi headstage mode].</param>
    /// <returns></returns>
    public DeviceResult SetW2100HeadstageMode(bool multiHeadstageMode)
    {
      DeviceResult result = DeviceResult.CreateOkResult();
      {
        bool wasCon = ConnectIfNecessary();
        CW2100_FunctionNet w2100Functions = new CW2100_FunctionNet((CBranelorUsbNet)meaDevice);
        try
        {
          // The mode is changed only when it differs from the device's current value, so a
          // repeated call with the same mode is a read-only no-op.
          if (w2100Functions.GetMultiHeadstageMode() != multiHeadstageMode)
          {
            // Headstages are deselected before the mode switch; the device is then left with no
            // selection, which the caller must redo.
            w2100Functions.DeselectAllHeadstages();
            w2100Functions.SetMultiHeadstageMode(multiHeadstageMode);
            // The cached DeviceID flag is updated only after both device calls return without an
            // exception, so it follows the device state.
            this.DeviceID.W2100MultiHeadstageMode = multiHeadstageMode;
          }
        }
        catch (CUsbExceptionNet ex)
        {
          // Any USB failure in the read, the deselect or the set ends up here, and the disconnect
          // step below still runs.
          result = DeviceResult.CreateFailResult(ex.Message);
        }

        DisconnectIfNecessary(wasCon);
      }

      return result;
    }

    /// <summary>
    /// Gets the W2100 headstage mode.
    /// </summary>
    /// <param name="multiHeadstageMode"></param>
    /// <returns></returns>
    public DeviceResult GetW2100HeadstageMode(out bool multiHeadstageMode)
    {
      DeviceResult result = DeviceResult.CreateOkResult();
      {
        bool wasCon = ConnectIfNecessary();
        CW2100_FunctionNet w2100Functions = new CW2100_FunctionNet((CBranelorUsbNet)meaDevice);
        try
        {
          multiHeadstageMode = w2100Functions.GetMultiHeadstageMode();
        }
        catch (CUsbExceptionNet ex)
        {
          result = DeviceResult.CreateFailResult(ex.Message);
          // The out parameter must be assigned on every path, so failure reports false alongside
          // the fail result.
          multiHeadstageMode = false;
        }

        DisconnectIfNecessary(wasCon);
      }

      return result;
    }

    /// <summary>
    /// Initializes the ci4600 VDI parameters.
    /// </summary>
    /// <param name="debugMode">if set to <c>true</c> [debug mode].</param>
    /// <param name="tswitch">The tswitch.</param>
    public void InitializeCi4600VDIParameters(bool debugMode, TraceSwitch tswitch)
    {
      bool wasCon = ConnectIfNecessary();
      {
        CIntanMea_FunctionNet intan = new CIntanMea_FunctionNet((CBranelorUsbNet)meaDevice);
        // The new Ci4600VDI receives the function object, debug settings and this DataSource, and
        // replaces any earlier instance.
        Ci4600VDI = new Ci4600VDI(intan, debugMode, tswitch, this);
        // Loading happens inside the connect/disconnect bracket because it reads from the device.
        Ci4600VDI.LoadDataFromDevice();
      }
      DisconnectIfNecessary(wasCon);
    }

    /// <summary>
    /// Determines whether [has scu analog out].
    /// </summary>
    /// <returns></returns>
    public bool HasScuAnalogOut()
    {
      CSCUFunctionNet functionsNet = new CSCUFunctionNet((CBranelorUsbNet)meaDevice);
      bool wasCon = ConnectIfNecessary();
      bool hasOut;
      try
      {
        // A USB failure is reported as "no analog out", so callers cannot distinguish an error
        // from a device without the feature.
        hasOut = functionsNet.HasAnalogOut();
      }
      catch (CUsbExceptionNet)
      {
        hasOut = false;
      }

      DisconnectIfNecessary(wasCon);
      return hasOut;
    }

    /// <summary>
    /// Sets the scu analog out enabled.
    /// </summary>
    /// <param name="enabled">if set to <c>true</c> [enabled].</param>
    public DeviceResult SetScuAnalogOutEnabled(bool enabled)
    {
      DeviceResult result = DeviceResult.CreateOkResult();
      CSCUFunctionNet functionsNet = new CSCUFunctionNet((CBranelorUsbNet)meaDevice);
      bool wasCon = ConnectIfNecessary();
      try
      {
        // On success the result stays the OK result created above; only a CUsbExceptionNet changes
        // it.
        functionsNet.EnableAnalogOut(enabled);
      }
      catch (CUsbExceptionNet e)
      {
        result = DeviceResult.CreateFailResult(e.Message);
      }

      DisconnectIfNecessary(wasCon);
      return result;
    }

    /// <summary>
    /// Determines whether [is scu analog out enabled].
    /// </summary>
    /// <returns></returns>
    public bool IsScuAnalogOutEnabled()
    {
      CSCUFunctionNet functionsNet = new CSCUFunctionNet((CBranelorUsbNet)meaDevice);
      bool wasCon = ConnectIfNecessary();
      bool enabled;
      try
      {
        // A failed read is reported as disabled rather than raised.
        enabled = functionsNet.IsAnalogOutEnabled();
      }
      catch (CUsbExceptionNet)
      {
        enabled = false;
      }

      DisconnectIfNecessary(wasCon);
      return enabled;
    }

    /// <summary>
    /// Set DAC range.
    /// </summary>
    /// <param name="value"></param>
    public DeviceResult SetScuDacRange(EnAnalogOutDacRange value)
    {
      DeviceResult result = DeviceResult.CreateOkResult();
      CSCUFunctionNet functionsNet = new CSCUFunctionNet((CBranelorUsbNet)meaDevice);
      bool wasCon = ConnectIfNecessary();
      try
      {
        // The application enum is cast straight to the library enum, so the two must share
        // underlying values.
        functionsNet.SetAnalogOutDACRange((AnalogOutDacRangeEnumNet)value);
      }
      catch (CUsbExceptionNet e)
      {
        result = DeviceResult.CreateFailResult(e.Message);
      }
      DisconnectIfNecessary(wasCon);
      return result;
    }

    /// <summary>
    /// Get DAC range.
    /// </summary>
    /// <returns></returns>
    public EnAnalogOutDacRange GetScuDacRange()
    {
      CSCUFunctionNet functionsNet = new CSCUFunctionNet((CBranelorUsbNet)meaDevice);
      bool wasCon = ConnectIfNecessary();
      EnAnalogOutDacRange result;
      try
      {
        result = (EnAnalogOutDacRange)functionsNet.GetAnalogOutDACRange();
      }
      catch (CUsbExceptionNet)
      {
        // V_160 is returned when the device read fails, so callers see a valid range instead of an
        // error.
        result = EnAnalogOutDacRange.V_160;
      }
      DisconnectIfNecessary(wasCon);
      return result;
    }

    /// <summary>
    /// Set ADC range.
    /// </summary>
    /// <param name="value"></param>
    public DeviceResult SetScuAnalogOutAdcRange(EnAnalogOutAdcRange value)
    {
      DeviceResult result = DeviceResult.CreateOkResult();
      CSCUFunctionNet functionsNet = new CSCUFunctionNet((CBranelorUsbNet)meaDevice);
      bool wasCon = ConnectIfNecessary();
      try
      {
        // The range enum is passed to the device as its underlying unsigned integer value.
        functionsNet.SetAnalogOutADCRange((UInt32)value);
      }
      catch (CUsbExceptionNet e)
      {
        result = DeviceResult.CreateFailResult(e.Message);
      }
      DisconnectIfNecessary(wasCon);
      return result;
    }

    /// <summary>
    /// Get ADC range.
    /// </summary>
    /// <returns></returns>
    public EnAnalogOutAdcRange GetScuAnalogOutAdcRange()
    {
      CSCUFunctionNet functionsNet = new CSCUFunctionNet((CBranelorUsbNet)meaDevice);
      bool wasCon = ConnectIfNecessary();
      UInt32 result;
      try
      {
        result = functionsNet.GetAnalogOutADCRange();
      }
      catch (CUsbExceptionNet)
      {
        // On failure 0 is cast to EnAnalogOutAdcRange, so the fallback is whichever member has
        // value 0, or an unnamed value if none does.
        result = 0;
      }
      DisconnectIfNecessary(wasCon);

      return (EnAnalogOutAdcRange)result;
    }

    /// <summary>
    /// Used to automatically switch analog out on when using arduino.
    /// </summary>
    /// <param name="automatic"></param>
    public DeviceResult SetScuAutomaticAnalogOut(bool automatic)
    {
      DeviceResult result = DeviceResult.CreateOkResult();
      CSCUFunctionNet functionsNet = new CSCUFunctionNet((CBranelorUsbNet)meaDevice);
      bool wasCon = ConnectIfNecessary();
      try
      {
        // Toggles the mode described above; a failure is returned as a fail result and the
        // disconnect still runs.
        functionsNet.AutomaticAnalogOut(automatic);
      }
      catch (CUsbExceptionNet e)
      {
        result = DeviceResult.CreateFailResult(e.Message);
      }
      DisconnectIfNecessary(wasCon);
      return result;
    }

    /// <summary>
    /// Used to detect, if analog out is switched from arduino.
    /// </summary>
    /// <returns></returns>
    public bool IsScuAutomaticAnalogOut()
    {
      CSCUFunctionNet functionsNet = new CSCUFunctionNet((CBranelorUsbNet)meaDevice);
      bool wasCon = ConnectIfNecessary();
      bool enabled;
      try
      {
        // A failed read is reported as false.
        enabled = functionsNet.IsAutomaticAnalogOut();
      }
      catch (CUsbExceptionNet)
      {
        enabled = false;
      }

      DisconnectIfNecessary(wasCon);
      return enabled;
    }

  /// <summary>
  /// Sends the source channel to the outchannel (0..3)
  /// </summary>
  /// <param name="outChannel"></param>
  /// <param name="sourceChannel"></param>
  /// <returns></returns>
    public DeviceResult SetScuAnalogOutChannels(int outChannel, int sourceChannel)
    {
      DeviceResult result = DeviceResult.CreateOkResult();
      CSCUFunctionNet functionsNet = new CSCUFunctionNet((CBranelorUsbNet)meaDevice);
      bool wasCon = ConnectIfNecessary();
      try
      {
        // Both indices are cast to UInt32, so a negative argument reaches the device as a large
        // unsigned number.
        functionsNet.SetAnalogOutChannels((UInt32)outChannel, (UInt32)sourceChannel);
      }
      catch (CUsbExceptionNet e)
      {
        result = DeviceResult.CreateFailResult(e.Message);
      }
      DisconnectIfNecessary(wasCon);
      return result;
    }

    /// <summary>
    /// Returns the source channel for outChannel, or -1 if error
    /// </summary>
    /// <param name="outChannel"></param>
    /// <returns>-1 on error</returns>
    public int GetScuAnalogOutChannels(int outChannel)
    {
      CSCUFunctionNet functionsNet = new CSCUFunctionNet((CBranelorUsbNet)meaDevice);
      bool wasCon = ConnectIfNecessary();
      int sourceChannel;
      try
      {
        // The device returns an unsigned index that is cast back to int, which keeps -1 free as
        // the error marker.
        sourceChannel = (int)functionsNet.GetAnalogOutChannels((UInt32)outChannel);
      }
      catch (CUsbExceptionNet)
      {
        sourceChannel = -1;
      }
      DisconnectIfNecessary(wasCon);
      return sourceChannel;
    }

    public EnAnalogOutDacRange GetW2100DacRange()
    {
      // Same read-with-fallback pattern as GetScuDacRange, but through the W2100 function set.
      CW2100_FunctionNet functionsNet = new CW2100_FunctionNet((CBranelorUsbNet)meaDevice);
      bool wasCon = ConnectIfNecessary();
      EnAnalogOutDacRange result;
      try
      {
        result = (EnAnalogOutDacRange)functionsNet.GetDacRange();
      }
      catch (CUsbExceptionNet)
      {
        // The fallback matches the SCU variant, V_160.
        result = EnAnalogOutDacRange.V_160;
      }
      DisconnectIfNecessary(wasCon);
      return result;
    }

    /// <summary>
    /// Sets the analog output range of 2100
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public DeviceResult SetW2100DacRange(EnAnalogOutDacRange value)
    {
      DeviceResult result = DeviceResult.CreateOkResult();
      CW2100_FunctionNet functionsNet = new CW2100_FunctionNet((CBranelorUsbNet)meaDevice);
      bool wasCon = ConnectIfNecessary();
      try
      {
        // The cast from the application enum to the library enum relies on both enums sharing
        // values.
        functionsNet.SetDacRange((AnalogOutDacRangeEnumNet)value);
      }
      catch (CUsbExceptionNet e)
      {
        result = DeviceResult.CreateFailResult(e.Message);
      }
      DisconnectIfNecessary(wasCon);
      return result;
    }

    /// <summary>
    /// Configures frame synchronization (for 2100 only)
    /// </summary>
    /// <param name="enable"></param>
    /// <param name="frameRate"></param>
    /// <returns></returns>
    public DeviceResult ConfigureVideoSync(bool enable, int frameRate)
    {
      // Without a device object there is nothing to connect, so the fail result is returned before
      // any connection attempt.
      if (meaDevice == null)
      {
        return DeviceResult.CreateFailResult("Device is not present");
      }

      DeviceResult result;
      {
        bool wasCon = ConnectIfNecessary();
        try
        {
         CW2100_FunctionNet w2100Functions = new CW2100_FunctionNet((CBranelorUsbNet)meaDevice);
          // Port() throws ArgumentException for an unrecognised serial suffix; it is caught below
          // and turned into a fail result like a CUsbExceptionNet.
          int port = Port();
          if (enable)
          {
            //PulseGenerator
            w2100Functions.PulseGenerator.SetPulseLength(port, 100);
            // The period is the electrode sample rate divided by the frame rate and truncated
            // toward zero. For example, 20000 / 30 = 666.67 becomes 666. frameRate must be
            // non-zero, because decimal division by zero throws DivideByZeroException, which
            // neither catch below handles.
            w2100Functions.PulseGenerator.SetPeriod(port, (int)(Property.SampleRateElectrodes / (decimal)frameRate));
            // The same port index is passed both as the generator to configure and as the last
            // argument of the mode selection.
            w2100Functions.PulseGenerator.SetModeSelect(port, PulseGenerator_Mode_EnumNet.Both, port);
          }
          else
          {
            // Disabling only switches the mode to Off and leaves the pulse length and period as
            // they were.
            w2100Functions.PulseGenerator.SetModeSelect(port, PulseGenerator_Mode_EnumNet.Off, port);
          }

          result = DeviceResult.CreateOkResult();


        }
        catch (CUsbExceptionNet ex)
        {
          result = DeviceResult.CreateFailResult("Failed to enable video sync: " + ex.Message);
        }
        catch (ArgumentException ex)
        {
          result = DeviceResult.CreateFailResult("Failed to enable video sync: " + ex.Message);
        }

        DisconnectIfNecessary(wasCon);
      }

      return result;
    }

    /// <summary>
    /// Gets the Serial Index from SerialNumber (Example: BranelorFPGA-2UM00-17306)
    /// </summary>
    /// <returns>0 or 1</returns>
    /// <exception cref="System.ArgumentException">Unknown USB port encoding in serial number</exception>
    private int Port()
    {
      // The serial suffix decides the port: a serial ending in "-A" gives 0 and one ending in "-B"
      // gives 1. A serial such as BranelorFPGA-2UM00-17306 with neither suffix throws.
      if (DeviceID.SerialNumber.EndsWith("-A")) return 0;
      if (DeviceID.SerialNumber.EndsWith("-B")) return 1;

      throw new ArgumentException("Unknown USB port encoding in serial number");
    }


    /// <summary>
    /// Configures a device for counting video frames
    /// </summary>
    /// <param name="bit">DigOut bit of the device</param>
    /// <returns></returns>
    public DeviceResult AssignVideoDigOut(int bit, int virtualVirtualDevice)
    {
      // Returns early without connecting when there is no device object.
      if (meaDevice == null)
      {
        return DeviceResult.CreateFailResult("Device is not present");
      }

      DeviceResult result;
      {
        bool wasCon = ConnectIfNecessary();
        try
        {
          DigitalSource<W2100DigitalSourceEnumNet> source = new DigitalSource<W2100DigitalSourceEnumNet>(W2100DigitalSourceEnumNet.Direct_PCS_Ext_Pulse_Gen_01);
          // The virtual device argument is doubled before it is passed, so 0 gives 0 and 1 gives
          // 2.
          meaDevice.SetDigitalSource(DigitalTargetEnumNet.W2100DigitalOutAssignment, bit, source, 2 * virtualVirtualDevice);
          result = DeviceResult.CreateOkResult();
        }
        catch (CUsbExceptionNet ex)
        {
          // The message reuses the video sync wording, since the digital output is assigned for
          // that purpose.
          result = DeviceResult.CreateFailResult("Failed to enable video sync: " + ex.Message);
        }

        DisconnectIfNecessary(wasCon);
      }

      return result;
    }

    /// <summary>
    /// Determines whether [is video sync enabled].
    /// </summary>
    public (DeviceResult, bool enabled) IsVideoSyncEnabled(out bool enabled)
    {
      // Receives the port reported by GetModeSelect; only the mode is used to build the result.
      int portSerial = 0;
      DeviceResult result;
      // Devices that are not W2100 get a fail result and false without any connection attempt.
      if (!this.DeviceID.IsW2100Device())
      {
        enabled = false;
        result = DeviceResult.CreateFailResult("Device does not support video sync");
        return (result, enabled);
      }

      bool wasCon = ConnectIfNecessary();
      {
        if (meaDevice.IsConnected())
        {
          // Starts as Off, so if GetModeSelect or Port() throws, enabled ends up false together
          // with the fail result.
          PulseGenerator_Mode_EnumNet mode = PulseGenerator_Mode_EnumNet.Off;
          try
          {
            CW2100_FunctionNet w2100Functions = new CW2100_FunctionNet((CBranelorUsbNet)meaDevice);
            int port = Port();
            //PulseGenerator
            w2100Functions.PulseGenerator.GetModeSelect(port, ref mode, ref portSerial);
            result = DeviceResult.CreateOkResult();
          }
          catch (CUsbExceptionNet ex)
          {
            result = DeviceResult.CreateFailResult("Failed to get video sync: " + ex.Message);
          }
          catch (ArgumentException ex)
          {
            result = DeviceResult.CreateFailResult("Failed to get video sync: " + ex.Message);
          }
          DisconnectIfNecessary(wasCon);
          // Any mode other than Off, such as Both, counts as enabled; the value goes both to the
          // out parameter and to the returned tuple.
          enabled = mode != PulseGenerator_Mode_EnumNet.Off;
          return (result, enabled);
        }
        else
        {
          enabled = false;
          result = DeviceResult.CreateFailResult("Failed to get video sync: Device is not connected");
        }
      }

      return (result, enabled);
    }


    /// <summary>
    /// Gets the ge2100 params.
    /// </summary>
    [Obsolete("Calibration feature is in the process of updating")]
    public void GetGE2100Params()
    {
      bool wasCon = ConnectIfNecessary();
      CGrapheneFunctionNet graphene = new CGrapheneFunctionNet((CBranelorUsbNet)meaDevice);
      // Builds a fresh settings object from the current Me2100 settings, discarding any values
      // stored before.
      this.GE2100CalibSettings = new GE2100CalibSettings(Me2100Settings);
      foreach (KeyValuePair<string, Me2100HeadstageSetting> kvp in Me2100Settings.HeadstageSettings)
      {
        // Each headstage is read by its connector index and stored under its dictionary key, which
        // is its serial number.
        GetChipGe2100Params(kvp.Value.HeadstageConnectorIndex, kvp.Key);
      }
      DisconnectIfNecessary(wasCon);
    }

    [Obsolete("Calibration feature is in the process of updating")]
    private void GetChipGe2100Params(int chip, string chipSerialNo)
    {
      int vds = 0, vgs = 0;
      CGrapheneFunctionNet graphene = new CGrapheneFunctionNet((CBranelorUsbNet)meaDevice);
      // Reads, in order, the resistance, the Vd/Vs pair and the Vds/Vgs pair for one chip and
      // combines them into one calibration entry.
      int resistor = graphene.GetCur2VolResistance((uint)chip);
      int vd, vs;
      graphene.GetVdVs((uint)chip, out vd, out vs);
      graphene.GetVdsVgs((uint)chip, ref vds, ref vgs);
      GE2100CalibValues calib = new GE2100CalibValues(resistor, vds, vgs)
      {
        Vd = vd,
        Vs = vs
      };
      // Stores the entry under the chip serial in the settings object created by GetGE2100Params,
      // so that object must exist first.
      this.GE2100CalibSettings.AddCalibValues(chipSerialNo, calib);
    }

    /// <summary>
    /// Sets ge2100 HW Calibration params.
    /// </summary>
    /// <param name="gcs">The GCS.</param>
    [Obsolete("Calibration feature is in the process of updating")]
    public void SetGe2100HwCalibrationParams(GE2100CalibSettings gcs)
    {
      bool wasCon = ConnectIfNecessary();
      {
        foreach (KeyValuePair<string, Me2100HeadstageSetting> kvp in this.Me2100Settings.HeadstageSettings)
        {
          int chip = kvp.Value.HeadstageConnectorIndex;
          // The chip index used for writing comes from the passed calibration settings, looked up
          // by headstage key, not from the connector index read above.
          var (chipIndex, calib) = gcs.Ge2100Calib[kvp.Key];
          SetChipGe2100HwCalibrationParams(chipIndex, calib);
        }
        // Rereads every chip after writing so GE2100CalibSettings holds the device's values; the
        // nested connect/disconnect pair works because the inner call gets the already-connected
        // flag.
        this.GetGE2100Params();
      }
      DisconnectIfNecessary(wasCon);
    }

    /// <summary>
    /// Gets the ge2100 resistor settings.
    /// </summary>
    /// <returns></returns>
    [Obsolete("Calibration feature is in the process of updating")]
    public Dictionary<string, int> GetGe2100ResistorSettings()
    {
      Dictionary<string, int> dicResistors = new Dictionary<string, int>();
      bool wasCon = ConnectIfNecessary();
      {
        CGrapheneFunctionNet graphene = new CGrapheneFunctionNet((CBranelorUsbNet)meaDevice);

        foreach (KeyValuePair<string, Me2100HeadstageSetting> setting in this.Me2100Settings.HeadstageSettings)
        {
          int chip = setting.Value.HeadstageConnectorIndex;
          // Each headstage's resistance is read by connector index and keyed by serial;
          // Dictionary.Add throws ArgumentException on a repeated key.
          int resistor = graphene.GetCur2VolResistance((uint)chip);
          dicResistors.Add(setting.Key, resistor);
        }
      }
      DisconnectIfNecessary(wasCon);
      return dicResistors;
    }

    [Obsolete("Calibration feature is in the process of updating")]
    public void SetGe2100HwCalibrationValues(string serialSource, GE2100CalibValues cv)
    {
      // The new values are stored first, and the lookup below reads back the chip index and values
      // stored for this serial.
      this.GE2100CalibSettings.AddCalibValues(serialSource, cv);
      {
        bool wasCon = ConnectIfNecessary();
        {
          var (chipIndex, calib) = this.GE2100CalibSettings.Ge2100Calib[serialSource];
          SetChipGe2100HwCalibrationParams(chipIndex, calib);
          // GetGE2100Params replaces GE2100CalibSettings, so after this call the stored values are
          // the device readback, not the values passed in.
          this.GetGE2100Params();
        }


        DisconnectIfNecessary(wasCon);
      }
    }


    [Obsolete("Calibration feature is in the process of updating")]
    private void SetChipGe2100HwCalibrationParams(int chip, GE2100CalibValues calib)
    {
      CGrapheneFunctionNet graphene = new CGrapheneFunctionNet((CBranelorUsbNet)meaDevice);
      // Only Vds and Vgs are written; the resistance, Vd and Vs in the entry are not sent.
      graphene.SetVdsVgs((uint)chip, calib.Vds, calib.Vgs);
    }

    /// <summary>
    /// Converts the automatic channel number to a device channel number.
    /// </summary>
    /// <param name="aq_channel">The aq_channel.</param>
    /// <returns></returns>
    private int ConvertAutosampleChannelNumberToDeviceChannelNumber(int aq_channel)
    {
      // Subtracts the first electrode group offset to turn an acquisition channel into a device
      // channel; with AdcZeroElectrodeGroup 16, channel 20 becomes 4. Results can be negative.
      return aq_channel - Property.AdcZeroElectrodeGroup;
    }

    private int ConvertAutosampleElectrodeNumberToDeviceChannelNumber(int aq_channel)
    {
      // Same subtraction as the channel version, applied to electrode numbers.
      return aq_channel - Property.AdcZeroElectrodeGroup;
    }

    private int ConvertDataToDataAndCalculateLength(ushort convertAndCalculate)
    {
      // The ushort is widened to int before the offset is subtracted, so an input below the offset
      // gives a negative result instead of wrapping.
      return convertAndCalculate - Property.AdcZeroElectrodeGroup;
    }

    private int ConvertElectrodeInDataToDigitalValue(ushort convertAndCalculate)
    {
      // Uses the same offset subtraction as the method above.
      return convertAndCalculate - Property.AdcZeroElectrodeGroup;
    }

    private bool CheckSampleRateTooHighNumberOfElectrodesChannels(int sampleRate)
    {
      // The comparison is strict, so a rate equal to MaximumSampleRate is accepted.
      return sampleRate > Property.MaximumSampleRate;
    }

    private bool CheckSampleRateTooHighNumberOfDigitalsChannels(int sampleRate)
    {
      // Uses the same limit test as the electrode check; the channel kind does not change the
      // limit.
      return sampleRate > Property.MaximumSampleRate;
    }

    private bool CheckSampleRateTooHighNumberOfAnalogChannels(int sampleRate)
    {
      // Uses the same limit test again, for analog channels.
      return sampleRate > Property.MaximumSampleRate;
    }

    /// <summary>
    /// Find out which of the 128 electrodes are visible from the client connectorIndex.
    /// </summary>
    /// <param name="hsIndex">The headstage number/index</param>
    /// <returns></returns>
    private List<bool>  FindWhichElectrodesAreVisibleFromClientConnectorIndex(int hsIndex)
    {
      // Builds one flag per electrode channel of each headstage on connector hsIndex, in the order
      // the settings dictionary enumerates them. The list is empty when no headstage matches.
      List<bool> results = new List<bool>();

      foreach (KeyValuePair<string, Me2100HeadstageSetting> kvp in DeviceID.Me2100Settings.HeadstageSettings)
      {
        int len = kvp.Value.NumberOfElectrodeChannels;

        if (DeviceID.Me2100Settings.IsMe2100MultiInstanceMode)
        {
          if (kvp.Value.HeadstageConnectorIndex == hsIndex)
          {
            // In multi-instance mode every headstage on the connector keeps its place in the list,
            // but only the selected serial's channels are true. For example, two 32-channel
            // headstages with the second one selected give 32 false flags followed by 32 true
            // flags.
            bool isSelected = kvp.Value.SerialNumber == DeviceID.Me2100Settings.SelectedMultiInstanceSerialNumber;
            for (int n = 0; n < kvp.Value.NumberOfElectrodeChannels; n++)
            {
              results.Add(isSelected);
            }
          }
        }
        else if (kvp.Value.NumberOfElectrodeChannels > 0 &&
                 kvp.Value.HeadstageConnectorIndex == hsIndex)
        {
          for (int i = 0; i < len; i++)
          {
            results.Add(true);
          }
        }
      }

      return results;
    }

    /// <summary>
    /// Enables in the group the channels of the headstages on connector hsIndex and returns the
    /// span they occupy.
    /// </summary>
    private int EnableChannelsInGroup(SCUDacqGroupChannelEnumNet groupIndex, int hsIndex, DeviceID deviceID,
        CSCUDacqGroupChannelSelectionNet dacqGroupChannelSelectionNet, uint virtualDevice)
    {
      // Wraps the virtual device and the selection object in holders so they can be passed by
      // reference to EnableChannels.
      var virtualDeviceHolder = new VirtualDeviceHolder { virtualDevice = virtualDevice };
      var channelSelectionHolder = new ChannelSelectionHolder { dacqGroupChannelSelectionNet = dacqGroupChannelSelectionNet };
      return EnableChannels(groupIndex, hsIndex, ref virtualDeviceHolder, ref channelSelectionHolder);
    }

    private int EnableChannels(
        SCUDacqGroupChannelEnumNet groupIndex,
        int hsIndex,
        ref VirtualDeviceHolder virtualDeviceHolder,
        ref ChannelSelectionHolder channelSelectionHolder)
    {
      // The returned list length is the span the connector occupies; it includes false entries, so
      // unselected headstages in multi-instance mode still count toward it.
      List<bool> channelsWeWant = FindWhichElectrodesAreVisibleFromClientConnectorIndex(hsIndex);

      uint virtualDevice;
      // The holder's virtual device is only used in multi-instance mode; otherwise device 0
      // is always used.
      if (DeviceID.Me2100Settings.IsMe2100MultiInstanceMode)
      {
        virtualDevice = virtualDeviceHolder.virtualDevice;
      }
      else
      {
        virtualDevice = 0;
      }

      // An empty list is not sent to the device, and the method then returns 0.
      if (channelsWeWant.Count > 0)
      {
        channelSelectionHolder.dacqGroupChannelSelectionNet.EnableChannelsInGroup(
          groupIndex,
          channelsWeWant,
          virtualDevice);
      }

      // The count is returned whether or not channels were enabled, so callers can advance their
      // channel offset by it.
      return channelsWeWant.Count;
    }


    /// <summary>
    /// Adds <paramref name="n"/> indices, starting at the corrector value, to the list.
    /// Useful in multi-instance mode when list <paramref name="channelIndex"/>
    /// contains indices of channel as they are enabled by Me2100 driver,
    /// but real indices in list are different.
    /// </summary>
    /// <param name="channelIndex">List of indices</param>
    /// <param name="corrector">Index corrector</param>
    /// <param name="n">Number of indices to add.</param>
    internal static void CorrectIndexList(List<int> channelIndex, int corrector, int n)
    {
      // Appends, so existing entries stay. For example, corrector 64 and n 3 add 64, 65 and 66; an
      // n of zero or less adds nothing.
      for (int i = 0; i < n; i++)
      {
        channelIndex.Add(corrector + i);
      }
    }
  }
}
