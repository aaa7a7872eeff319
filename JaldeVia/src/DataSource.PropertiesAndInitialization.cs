/*
 * Holds the state of a device data source and the steps that probe the device before acquisition:
 * channel group layout, physical unit handlers, per-group data chunk dictionaries, data queues and
 * event plumbing. The W2100 offset getters find the first hardware channel of a group by adding up
 * the channel counts of the groups before it, but only while the source is initialized and the
 * device is connected; otherwise they fall back to a fixed normalized layout. Initialize stores
 * the feedback flag and analog channel count, then TestIfDeviceConnectsCorrect creates the device
 * and connects it. It reads the headstage mode, channel layout, master clock and sample rate,
 * fills the unit handlers and disconnects again. LoadConfiguration and FirmwareUpdate are separate
 * entry points, and FirmwareUpdate connects only for its own work.
 */
namespace JaldeVia {
	using System;
	using System.Collections.Generic;
	using System.IO;

	using Branelor.DeviceTools;
	using Branelor.Usb;
	using Branelor.DataStream;
	using Branelor.MeaConfigurations;

	using Branelor.UsbUpdateNetDll;

	public partial class DataSource : IDisposable {

		#region Properties

		public int MaxTimeSlotNrForW2100MultiHeadstageMode => 4;

		/// <summary>
		/// Returns the hardware channel of the first feedback channel.
		/// The index configuration depends on the current device setup (realtime feedback on/off BRANELOR internal)
		/// </summary>
		/// <returns></returns>
		public int GetW2100FeedbackChannelOffset() {
			// The feedback group follows the electrode, analog and digital groups, so its first
			// channel is the sum of their counts. For example, 32 electrode, 4 analog and 1
			// digital channels give 37. All three conditions must hold; otherwise the static
			// layout below is used.
			if(this.Initialized) {

				if( this.meaDevice != null
					&& meaDevice.IsConnected()
					&& this.AdcChannelGroups != null) {

					return
						AdcChannelGroups.ElectrodeChannelGroup.NumberOfChannels
						+ AdcChannelGroups.AnalogChannelGroup.NumberOfChannels
						+ AdcChannelGroups.DigitalChannelGroup.NumberOfChannels
						;
				}
			}

			// Fallback from the fixed normalized layout, which does not depend on the connected
			// device. Unlike the other getters, this call takes no realtime feedback flag.
			return W2100ChannelConfiguration.OffsetNormalized.GetFeedbackChannel();
		}

		/// <summary>
		/// Returns the hardware channel of the first sideband channel.
		/// The index configuration depends on the current device setup (realtime feedback on/off BRANELOR internal)
		/// </summary>
		/// <param name="isRealtimeFeedbackAvailable"></param>
		/// <returns></returns>
		public int GetW2100SidebandChannelOffset(bool isRealtimeFeedbackAvailable) {
			// Same sum as the feedback offset plus the feedback group. With the example counts and
			// 2 feedback channels, the result is 37 + 2 = 39.
			if(this.Initialized) {

				if(this.meaDevice != null
					&& meaDevice.IsConnected()
					&& this.AdcChannelGroups != null) {

					return
						AdcChannelGroups.ElectrodeChannelGroup.NumberOfChannels
						+ AdcChannelGroups.AnalogChannelGroup.NumberOfChannels
						+ AdcChannelGroups.DigitalChannelGroup.NumberOfChannels
						+ AdcChannelGroups.FeedbackChannelGroup.NumberOfChannels
						;
				}
			}
			// isRealtimeFeedbackAvailable only affects this fallback; on the connected path the
			// live feedback group count is used instead.
			return W2100ChannelConfiguration.OffsetNormalized.GetStimulatorSidebandChannel(isRealtimeFeedbackAvailable);

		}

		/// <summary>
		/// Returns the hardware channel of the first quality channel.
		/// The index configuration depends on the current device setup (realtime feedback on/off BRANELOR internal)
		/// </summary>
		/// <param name="isRealtimeFeedbackAvailable"></param>
		/// <returns></returns>
		public int GetW2100QualityChannelOffset(bool isRealtimeFeedbackAvailable) {
			if(this.Initialized) {

				if(this.meaDevice != null
					&& meaDevice.IsConnected()
					&& this.AdcChannelGroups != null) {

					// Adds the Stg group after the feedback group. Continuing the example with 2
					// Stg channels gives 41.
					return
						AdcChannelGroups.ElectrodeChannelGroup.NumberOfChannels
						+ AdcChannelGroups.AnalogChannelGroup.NumberOfChannels
						+ AdcChannelGroups.DigitalChannelGroup.NumberOfChannels
						+ AdcChannelGroups.FeedbackChannelGroup.NumberOfChannels
						+ AdcChannelGroups.StgChannelGroup.NumberOfChannels
						;
				}
			}
			return W2100ChannelConfiguration.OffsetNormalized.GetQualityChannel(isRealtimeFeedbackAvailable);
		}

		/// <summary>
		/// Returns the hardware channel of the first gyro channel.
		/// The index configuration depends on the current device setup (realtime feedback on/off BRANELOR internal)
		/// </summary>
		/// <param name="isRealtimeFeedbackAvailable"></param>
		/// <returns></returns>
		public int GetW2100GyroChannelOffset(bool isRealtimeFeedbackAvailable) {
			if(this.Initialized) {

				if(this.meaDevice != null
					&& meaDevice.IsConnected()
					&& this.AdcChannelGroups != null) {

					// Adds the quality group on top of the quality offset's sum, so each getter
					// extends the previous one by exactly one group.
					return
						AdcChannelGroups.ElectrodeChannelGroup.NumberOfChannels
						+ AdcChannelGroups.AnalogChannelGroup.NumberOfChannels
						+ AdcChannelGroups.DigitalChannelGroup.NumberOfChannels
						+ AdcChannelGroups.FeedbackChannelGroup.NumberOfChannels
						+ AdcChannelGroups.StgChannelGroup.NumberOfChannels
						+ AdcChannelGroups.QualityChannelGroup.NumberOfChannels
						;
				}
			}
			return W2100ChannelConfiguration.OffsetNormalized.GetGyroscopeChannel(isRealtimeFeedbackAvailable);
		}

		/// <summary>
		/// Returns the hardware channel of the first accelerometer channel.
		/// The index configuration depends on the current device setup (realtime feedback on/off BRANELOR internal)
		/// </summary>
		/// <param name="isRealtimeFeedbackAvailable"></param>
		/// <returns></returns>
		public int GetW2100AccChannelOffset(bool isRealtimeFeedbackAvailable) {
			// The same four checks as the getters above, written as a single condition with the
			// same short-circuit order. The device null check comes before IsConnected, so the
			// connection test never runs on a null device.
			if(this.Initialized && this.meaDevice != null && meaDevice.IsConnected() && this.AdcChannelGroups != null) {

				return
					AdcChannelGroups.ElectrodeChannelGroup.NumberOfChannels
					+ AdcChannelGroups.AnalogChannelGroup.NumberOfChannels
					+ AdcChannelGroups.DigitalChannelGroup.NumberOfChannels
					+ AdcChannelGroups.FeedbackChannelGroup.NumberOfChannels
					+ AdcChannelGroups.StgChannelGroup.NumberOfChannels
					+ AdcChannelGroups.QualityChannelGroup.NumberOfChannels
					+ AdcChannelGroups.GyroChannelGroup.NumberOfChannels
					;
			}
			return W2100ChannelConfiguration.OffsetNormalized.GetAccelerometerChannel(isRealtimeFeedbackAvailable);
		}

		/// <summary>
		/// Returns the hardware channel of the first opto stim current channel.
		/// The index configuration depends on the current device setup (realtime feedback on/off BRANELOR internal)
		/// </summary>
		/// <param name="isRealtimeFeedbackAvailable"></param>
		/// <returns></returns>
		public int GetW2100OptoStimChannelOffset(bool isRealtimeFeedbackAvailable) {
			if(this.Initialized && this.meaDevice != null && meaDevice.IsConnected() && this.AdcChannelGroups != null) {
				// Adds up all eight groups that come before the opto stim current channels.
				return
					AdcChannelGroups.ElectrodeChannelGroup.NumberOfChannels
					+ AdcChannelGroups.AnalogChannelGroup.NumberOfChannels
					+ AdcChannelGroups.DigitalChannelGroup.NumberOfChannels
					+ AdcChannelGroups.FeedbackChannelGroup.NumberOfChannels
					+ AdcChannelGroups.StgChannelGroup.NumberOfChannels
					+ AdcChannelGroups.QualityChannelGroup.NumberOfChannels
					+ AdcChannelGroups.GyroChannelGroup.NumberOfChannels
					+ AdcChannelGroups.AccChannelGroup.NumberOfChannels
					;
			}
			return W2100ChannelConfiguration.OffsetNormalized.GetOptoStimCurrentChannel(isRealtimeFeedbackAvailable);
		}
		#endregion

		#region field variables
		/// <summary>
		/// Volatile, so a write on one thread is seen by reads on other threads without locking.
		/// </summary>
		private volatile bool run = true;
		private long timeStampWirelessDoSuspend = -1;
		private long timeStampWirelessDoWarmUp = -1;
		private long timeStampWirelessDoDacqStart = -1;

		private readonly object syncLock = new object();
		/// <summary>
		/// Set by StoreMasterClock during the connection test and read back from the device at the
		/// current connector index.
		/// </summary>
		private bool isMasterClock;
		/// <summary>
		/// Serializes the connect, probe and disconnect sequence, so concurrent Initialize calls
		/// cannot interleave their Connect and Disconnect calls.
		/// </summary>
		private readonly object testConnectLock = new object();

		private readonly Dictionary<int, int> offsets = new Dictionary<int, int>();
		#endregion

		#region PROPERTIES
		/// <summary>
		/// optional meaDevice configuration relevant for fiter configuration
		/// </summary>
		public DataSourceMeaConfiguration MeaConfiguration {
			// Null until LoadConfiguration runs; each call replaces it with a fresh instance.
			get;
			private set;
		}

		/// <summary>
		/// Only the DeviceID constructor creates this. After the parameterless constructor it stays
		/// null until a caller assigns it, and both RawDataType and the connection test read
		/// through it.
		/// </summary>
		public PropertyDataSource Property {
			get;
			set;
		}

		#region W2100 Specific
		/// <summary>
		/// The DeviceID constructor passes this instance to DataSourceWireless; the parameterless
		/// constructor passes null instead.
		/// </summary>
		public WpaSettings WpaSettings {
			get;
			set;
		}

		/// <summary>
		/// After a successful probe it holds the headstage mode that was read. After a failed
		/// connect, DeviceID takes the mode from here.
		/// </summary>
		public W2100Settings W2100Settings {
			get;
			set;
		}
		#endregion

		public Me2100ScuSettings Me2100Settings {
			get;
			set;
		}
		public GE2100CalibSettings GE2100CalibSettings {
			get;
			set;
		}



		/// <summary>
		/// Null after the parameterless constructor; Initialize, LoadConfiguration and the
		/// connection test all dereference it.
		/// </summary>
		public DeviceID DeviceID {
			get;
			set;
		}


		/// <summary>
		/// Both constructors create an empty instance, so the offset getters' null check passes
		/// even before a probe. Because of that, the getters also rely on Initialized and
		/// IsConnected.
		/// </summary>
		public AdcChannelGroups AdcChannelGroups {
			get;
			set;
		}


		public AdcChannelGroups AdcChannelGroups2 {
			get;
			set;
		}

		public Ci4600VDI Ci4600VDI {
			get;
			set;
		}

		/// <summary>
		/// The connection test configures the electrode, auxiliary and digital handlers. Here the
		/// acc, gyro, opto stim and upsampled handlers are only created by the constructors.
		/// </summary>
		public PhysicalUnitInfoHandler PhysicalUnitFactorsElectrodes {
			get;
			set;
		}

		public PhysicalUnitInfoHandler PhysicalUnitFactorsAuxiliary {
			get;
			set;
		}

		public PhysicalUnitInfoHandler PhysicalUnitFactorsDigital {
			get;
			set;
		}

		public PhysicalUnitInfoHandler PhysicalUnitFactorsAcc {
			get;
			set;
		}

		public PhysicalUnitInfoHandler PhysicalUnitFactorsGyro {
			get;
			set;
		}

		public PhysicalUnitInfoHandler PhysicalUnitFactorsOptoStim {
			get;
			set;
		}

		public PhysicalUnitInfoHandler UpsampledPhysicalUnitFactorsAcc {
			get;
			set;
		}

		public PhysicalUnitInfoHandler UpsampledPhysicalUnitFactorsGyro {
			get;
			set;
		}
		public enRawDataType RawDataType {
			get {
				// Passes straight through to Property, so it throws a NullReferenceException while
				// Property is null.
				return this.Property.RawDataType;
			}
			private set {
				this.Property.RawDataType = value;
			}
		}
		#endregion

		#region fields/properties and methods to enable easier access to datasource infromations
		/// <summary>
		/// stores if meaDevice is initialized and connected to allow easier access
		/// </summary>
		public bool Initialized {
			// Cleared at the start of every connection test and set only after every step has
			// succeeded and the device has been disconnected again. True therefore means the
			// device was probed successfully, not that it is connected now, which is why the
			// offset getters check IsConnected separately.
			get;
			private set;
		}

		/// <summary>
		/// One dictionary of int data chunks for each channel group, each keyed by an int.
		/// </summary>
		private Dictionary<int, DataChunk<int>> meaDataI = new Dictionary<int, DataChunk<int>>();
		private Dictionary<int, DataChunk<int>> auxiliaryDataI = new Dictionary<int, DataChunk<int>>();
		private Dictionary<int, DataChunk<int>> digitalDataI = new Dictionary<int, DataChunk<int>>();
		private Dictionary<int, DataChunk<int>> feedbackDataI = new Dictionary<int, DataChunk<int>>();
		private Dictionary<int, DataChunk<int>> stgDataI = new Dictionary<int, DataChunk<int>>();
		private Dictionary<int, DataChunk<int>> scuDataI = new Dictionary<int, DataChunk<int>>();
		private Dictionary<int, DataChunk<int>> qualityDataI = new Dictionary<int, DataChunk<int>>();
		private Dictionary<int, DataChunk<int>> gyroDataI = new Dictionary<int, DataChunk<int>>();
		private Dictionary<int, DataChunk<int>> accDataI = new Dictionary<int, DataChunk<int>>();
		private Dictionary<int, DataChunk<int>> optoStimCurrentDataI = new Dictionary<int, DataChunk<int>>();
		private Dictionary<int, DataChunk<int>> peltavikDataI = new Dictionary<int, DataChunk<int>>();
		/// <summary>
		/// Both queues, one carrying int samples and one ushort samples, are built with the same
		/// name string.
		/// </summary>
		private DataQueue<Dictionary<int, int[]>> dataQueueI = new DataQueue<Dictionary<int, int[]>>("Branelor.DataQueue");
		private DataQueue<Dictionary<int, ushort[]>> dataQueueUS = new DataQueue<Dictionary<int, ushort[]>>("Branelor.DataQueue");
		public bool CorrectOffset {
			get {
				return this.correctOffset;
			}
			set {
				// UpdateOffset runs before the field is assigned, so during that call
				// correctOffset still holds the old value. Setting true again recomputes the
				// offsets each time, and setting false only stores the flag.
				if(value)
					this.UpdateOffset();

				this.correctOffset = value;
			}
		}

		/// <summary>
		/// Specifies whether data acquisition is running or not.
		/// </summary>
		private bool IsDataAcquisitionOn {
			// Both constructors set it to false.
			get;
			set;
		}

		public DataSourceDigitalOut DataSourceDigitalOut => dataSourceDigitalOut;

		public DataSourceWireless DataSourceWireless => dataSourceWireless;

		public DataSourceFeedbackFunctions DataSourceFeedbackFunctions => dataSourceFeedbackFunctions;

		/// <summary>
		/// Backing delegates for the custom event accessors below; subscribing and unsubscribing
		/// just combine or remove handlers with += and -=.
		/// </summary>
		private Action<int> dataLossHandlers;
		private Action<DeviceErrorArgs> deviceErrorHandlers;
		private DataQueueWatchdogEventHandler watchdogHandlers;

		/// <summary>
		/// event will be called, when data loss is detected
		/// provides the #frames (at device sample rate) lost
		/// </summary>
		public event Action<int> EvtDataLoss {
			add {
				this.dataLossHandlers += value;
			}
			remove {
				this.dataLossHandlers -= value;
			}
		}

		/// <summary>
		/// event will be called, when an error within the BranelorUsbDll is detected 
		/// </summary>
		public event Action<DeviceErrorArgs> EvtDeviceError {
			add {
				this.deviceErrorHandlers += value;
			}
			remove {
				this.deviceErrorHandlers -= value;
			}
		}
		public event DataQueueWatchdogEventHandler EvtWatchdog {
			add {
				watchdogHandlers += value;
			}
			remove {
				watchdogHandlers -= value;
			}
		}

		#endregion

		#region Constructors
		/// <summary>
		/// Creates no Property, settings or DeviceID, and hands DataSourceWireless null settings.
		/// numAnalogChannels starts at 0 here but at -1 in the DeviceID constructor.
		/// </summary>
		public DataSource() {
			this.dataSourceDigitalOut = new DataSourceDigitalOut(this);
			this.dataSourceWireless = new DataSourceWireless(this, null);
			this.dataSourceFeedbackFunctions = new DataSourceFeedbackFunctions(this);
			this.IsDataAcquisitionOn = false;
			this.AdcChannelGroups = new AdcChannelGroups();
			this.AdcChannelGroups2 = new AdcChannelGroups();
			this.PhysicalUnitFactorsElectrodes = new PhysicalUnitInfoHandler();
			this.PhysicalUnitFactorsAuxiliary = new PhysicalUnitInfoHandler();
			this.PhysicalUnitFactorsDigital = new PhysicalUnitInfoHandler();
			this.PhysicalUnitFactorsAcc = new PhysicalUnitInfoHandler();
			this.PhysicalUnitFactorsGyro = new PhysicalUnitInfoHandler();
			this.PhysicalUnitFactorsOptoStim = new PhysicalUnitInfoHandler();
			this.UpsampledPhysicalUnitFactorsAcc = new PhysicalUnitInfoHandler();
			this.UpsampledPhysicalUnitFactorsGyro = new PhysicalUnitInfoHandler();
			this.numAnalogChannels = 0;

		}

		public DataSource(DeviceID deviceID) {
			this.dataSourceDigitalOut = new DataSourceDigitalOut(this);
			this.Property = new PropertyDataSource();
			// WpaSettings must exist before DataSourceWireless is built, because it is passed into
			// that constructor.
			this.WpaSettings = new WpaSettings(deviceID);
			this.W2100Settings = new W2100Settings(deviceID);
			this.Me2100Settings = new Me2100ScuSettings(deviceID.DeviceName);
			this.DeviceID = deviceID;
			this.IsDataAcquisitionOn = false;
			this.AdcChannelGroups = new AdcChannelGroups();
			this.AdcChannelGroups2 = new AdcChannelGroups();
			this.PhysicalUnitFactorsElectrodes = new PhysicalUnitInfoHandler();
			this.PhysicalUnitFactorsAuxiliary = new PhysicalUnitInfoHandler();
			this.PhysicalUnitFactorsDigital = new PhysicalUnitInfoHandler();
			this.PhysicalUnitFactorsAcc = new PhysicalUnitInfoHandler();
			this.PhysicalUnitFactorsGyro = new PhysicalUnitInfoHandler();
			this.PhysicalUnitFactorsOptoStim = new PhysicalUnitInfoHandler();
			this.UpsampledPhysicalUnitFactorsAcc = new PhysicalUnitInfoHandler();
			this.UpsampledPhysicalUnitFactorsGyro = new PhysicalUnitInfoHandler();
			// Stays -1 until Initialize sets it to 0 or 4.
			this.numAnalogChannels = -1;
			dataSourceWireless = new DataSourceWireless(this, this.WpaSettings);
			this.dataSourceFeedbackFunctions = new DataSourceFeedbackFunctions(this);
		}
		#endregion

		#region PUBLIC METHODS

		#region Configuration

		public DeviceResult LoadConfiguration(string configFilePath, string customLayoutPath) {
			this.MeaConfiguration = new DataSourceMeaConfiguration();
			// The result returned to the caller comes only from Load; adding custom layouts adds
			// nothing to it.
			DeviceResult result = this.MeaConfiguration.Load(DeviceID, configFilePath);

			// Custom layouts are added only for a non-empty path that names an existing directory;
			// otherwise they are skipped without any error.
			if(!String.IsNullOrEmpty(customLayoutPath) && Directory.Exists(customLayoutPath)) {
				this.MeaConfiguration.AddCustomLayouts(DeviceID, customLayoutPath);
			}

			return result;
		}

		#endregion

		public DeviceResult FirmwareUpdate(string firmwarePath, bool checkOnly) {
			DeviceResult result;

			// The using block disposes the checker on both the success path and the exception
			// path.
			using(var cffu = new CheckForFirmwareUpdate(this.meaDevice)) {

				cffu.ShowAllButton = true;
				cffu.SetFirmwarePath(firmwarePath);

				// The returned flag goes to DisconnectIfNecessary on both paths, so disconnecting
				// follows the same rule as connecting.
				bool connectedByMe = this.ConnectIfNecessary();

				try {
					cffu.GetNewFirmwareFromIniFile();
					bool updateFound = false;
					if(cffu.CheckFirmwareUpdateNeeded()) {
						updateFound = true;
						if(!checkOnly) {
							cffu.DoFirmwareUpdate(false);
						}
					}

					// Disconnects before the result is built; the catch block disconnects on the
					// error path.
					this.DisconnectIfNecessary(connectedByMe);
					if(checkOnly) {
						// In check mode a failed result means an update was found, and OK means
						// the firmware needs no update.
						result = updateFound ? DeviceResult.CreateFailResult("update needed") : DeviceResult.CreateOkResult();
					} else {
						result = DeviceResult.CreateOkResult();
					}
				} catch(Exception e) {
					// Any exception from the checker becomes a failed result carrying the
					// exception message instead of propagating.
					result = DeviceResult.CreateFailResult(e.Message);
					this.DisconnectIfNecessary(connectedByMe);
				}
			}
			return result;
		}

		public (DeviceResult state, bool needsDeviceDeletion) Initialize(bool realtimeFeedbackOnOff, bool usbMeLinearLayout) {
			this.realtimeFeedbackOn = realtimeFeedbackOnOff;
			// A linear layout uses 0 analog channels; every other case uses 4.
			if(usbMeLinearLayout) {
				this.numAnalogChannels = 0;
			} else {
				this.numAnalogChannels = 4;
			}

			(DeviceResult state, bool needsDeviceDeletion) result = this.TestIfDeviceConnectsCorrect();
			//     audio gain: 10dB, NRM : 100%, Volume 50%, default settings for Ci4600VDI with HS4600b
			if((this.DeviceID.IsMea21Device() || this.DeviceID.IsMea21LiteDevice() || this.DeviceID.IsMea21_256Device() || this.DeviceID.IsScuDevice()) &&
				this.DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex() == 0) {
				if(result.state.IsOK()) {
					this.SetAudioChannels(-1, 63, -1, 63);
				}
			}

			return result;
		}

		/// <summary>
		/// Set the channels of the CMOS-MEA chip currently used which the user desires to retrieve.
		/// </summary>
		/// <param name="hardwareChannelIDs"></param>
		public void SetChannels(List<int> hardwareChannelIDs) {
			// Stores the caller's list reference itself, so later changes to that list are visible
			// here.
			this.selectedHwChannels = hardwareChannelIDs;
		}

		#endregion

		#region PRIVATE METHODS

		void dataQueueI_EvtWatchdog(object sender, DataQueueWatchdog e) {
			// Forwards the queue's watchdog event with this DataSource as the sender, so
			// subscribers never see the queue object.
			watchdogHandlers?.Invoke(this, e);
		}

		void dataQueueUS_EvtWatchdog(object sender, DataQueueWatchdog e) {
			watchdogHandlers?.Invoke(this, e);
		}

		/// <summary>
		/// Sets up a connection to the target device.
		/// </summary>
		/// <returns></returns>
		private (DeviceResult state, bool needsDeviceDeletion) TestIfDeviceConnectsCorrect() {

			DeviceResult result = DeviceResult.CreateOkResult();

			// Deletion is assumed unless the connect itself fails, which is the only path that
			// clears this flag.
			bool needsDeviceDeletion = true;
			this.Initialized = false;
			// The device is created outside the lock; only connecting and probing are serialized.
			this.CreateDevice();
			try {
				lock(this.testConnectLock) {
					DeviceResult connectResult = this.Connect();

					if(connectResult.IsOK()) {
						this.DeviceID.Ident = this.DeviceID.DeviceName;
						if(this.DeviceID.IsW2100Device()) {

							bool multiHeadstageMode;
							// A failed headstage query returns at once and asks for the device to
							// be deleted.
							result = this.GetW2100HeadstageMode(out multiHeadstageMode);
							if(result.IsOK()) {
								this.DeviceID.W2100MultiHeadstageMode = multiHeadstageMode;
								//store W2100 Information for later use (WpaProtocol and the such) in the respective W2100 Settings object
								this.W2100Settings.MultiHeadstageMode = multiHeadstageMode;
							} else {
								return (result, true);
							}
						}

						DeviceResult rfResult;
						// The first argument true makes the device supply the initial channel
						// layout values.
						this.SetRealtimeFeedbackMode(true, this.realtimeFeedbackOn, out rfResult);  // Realtime feedback mode must be clearly enabled on/off;
						if(!rfResult.IsOK()) {
							return (rfResult, true);
						}

						// store the current master clock setting
						this.StoreMasterClock();

						try {
							// A USB exception here aborts the test for wired devices; wireless
							// devices carry on with the remaining steps.
							this.meaDevice.SetSamplerate((int)this.Property.SampleRateElectrodes, 1, (uint)this.DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex());
						} catch(CUsbExceptionNet e) {
							if(!this.DeviceID.IsWirelessDevice()) {
								return (DeviceResult.CreateFailResult(e.Message), true);
							}
						}

						// All three handlers use the electrode sample rate, including the
						// auxiliary and digital ones.
						this.PhysicalUnitFactorsElectrodes.SetSampleRate(this.Property.SampleRateElectrodes);
						this.PhysicalUnitFactorsAuxiliary.SetSampleRate(this.Property.SampleRateElectrodes);
						this.PhysicalUnitFactorsDigital.SetSampleRate(this.Property.SampleRateElectrodes);

						this.PhysicalUnitFactorsElectrodes.VoltageRangeMinimumInMicroVolt = this.Property.VoltageRangeMinInMicroVoltElectrodeGroup;
						this.PhysicalUnitFactorsElectrodes.VoltageRangeMaximumInMicroVolt = this.Property.VoltageRangeMaxInMicroVoltElectrodeGroup;
						this.PhysicalUnitFactorsElectrodes.AdcZero = this.Property.AdcZeroElectrodeGroup;
						this.PhysicalUnitFactorsElectrodes.NumberOfAdcBits = this.Property.NumberOfDataBitsElectrodeGroup;

						// Ci4600VDI devices skip auxiliary and digital unit setup, leaving those
						// handlers as the constructor made them.
						if(!this.DeviceID.IsCi4600VDIDevice())
						{
							this.PhysicalUnitFactorsAuxiliary.VoltageRangeMinimumInMicroVolt = this.Property.VoltageRangeMinInMicroVoltAnalogGroup;
							this.PhysicalUnitFactorsAuxiliary.VoltageRangeMaximumInMicroVolt = this.Property.VoltageRangeMaxInMicroVoltAnalogGroup;
							this.PhysicalUnitFactorsAuxiliary.SetUserDefinedGainAndUpdateConversionFactor(1, this.Property.ResolutionPerDigitInPicoVoltAnalogGroup);
							this.PhysicalUnitFactorsAuxiliary.Unit = "V";
							// An exponent of -12 with unit V means picovolts, which matches the
							// per-digit resolution given in picovolts just above.
							this.PhysicalUnitFactorsAuxiliary.Exponent = -12;
							this.PhysicalUnitFactorsAuxiliary.AdcZero = this.Property.AdcZeroAnalogGroup;
							this.PhysicalUnitFactorsAuxiliary.NumberOfAdcBits = this.Property.NumberOfDataBitsAnalogGroup;

							this.PhysicalUnitFactorsDigital.SetConversionFactor(1);
							this.PhysicalUnitFactorsDigital.Unit = "N/A";
							this.PhysicalUnitFactorsDigital.Exponent = 0;
						}

						// Disconnects before Initialized is set, so a successful probe always
						// leaves the device disconnected.
						this.Disconnect();

						this.Initialized = true;
					} else {
						result = DeviceResult.CreateFailResult("Failed to connect: " + connectResult.Message);
						// A plain connection failure does not ask for deletion; the W2100
						// headstage mode is then restored from the stored settings.
						needsDeviceDeletion = false;
						if(this.DeviceID.IsW2100Device()) {
							this.DeviceID.W2100MultiHeadstageMode = this.W2100Settings.MultiHeadstageMode;
						}
					}
				}
			} catch(CUsbExceptionNet exception) {
				// Any CUsbExceptionNet inside the locked block marks the device for deletion;
				// other exception types propagate to the caller.
				result = DeviceResult.CreateFailResult(exception.Message);
				needsDeviceDeletion = true;
			}
			return (result, needsDeviceDeletion);
		}

		/// <summary>
		/// Sends the realtime feedback mode to the device and reads its channel layout, taking
		/// the initial channel groups from the device when asked.
		/// </summary>
		private void SetRealtimeFeedbackMode(bool initalValuesShouldBeTakenFromDevice, bool realtimeFeedbackOnOff, out DeviceResult deviceResult) {
			// Passes its arguments unchanged to SetSampleRateAndChannelBlockSize, which also sets
			// the result.
			this.SetSampleRateAndChannelBlockSize(initalValuesShouldBeTakenFromDevice, realtimeFeedbackOnOff, out deviceResult);
		}

		/// <summary>
		/// Remembers whether the device runs on its own clock (it is the master of its sync
		/// group).
		/// </summary>
		private void StoreMasterClock() {
			// Queries the clock role at the current virtual device or headstage connector index.
			this.isMasterClock = this.meaDevice.IsMasterClock((uint)this.DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex());
		}

		#endregion
	}
}
