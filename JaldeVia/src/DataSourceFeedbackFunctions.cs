using Branelor.DeviceTools;
using Branelor.Usb;
using Branelor.UsbUpdateNetDll;
using System;
using System.IO;


namespace JaldeVia
{
	public class DataSourceFeedbackFunctions
	{
		private readonly DataSource dataSource;

		public DataSourceFeedbackFunctions(DataSource dataSource)
		{
			this.dataSource = dataSource;	
		}

		/// <summary>
		/// Test if feedback firmware available on MEA2100 mapped devices
		/// </summary>
		public bool IsFeedbackFirmwareUploaded()
		{
			// Only connects when no connection is open; the returned flag lets the matching
			// disconnect below leave a caller's own connection open.
			bool wasConnected = dataSource.ConnectIfNecessary();

			uint dummy1, dummy2;
			bool dummy3;
			// Any call into the feedback firmware would do; the three out values are discarded and
			// only a zero return code is taken to mean the firmware answers.
			uint retVal = dataSource.meaDevice.MeaFeedbackFunctionNet.FeedbackGetSampleTimerCount(out dummy1, out dummy2, out dummy3);
			
			dataSource.DisconnectIfNecessary(wasConnected);
			// The connection is released before the result is returned, so a connection opened
			// only for this probe is never kept.
			return retVal == 0;
		}


		/// <summary>
		/// Upload the feedback firmware if necessary to a MEA2100 mapped device
		/// </summary>
		public DeviceResult UploadFeedbackFirmwareIfNecessary(string firmwarePath)
		{
			DeviceResult returnValue;
			
			// Devices without real-time feedback are rejected before any connection or firmware
			// query is made.
			bool isMEA2100MappedToAnyOldPort = dataSource.DeviceID.IsRealtimeFeedbackAvailable();
			if (isMEA2100MappedToAnyOldPort)
			{
				// Connects and disconnects on its own, so the upload below starts with the
				// connection state the caller had.
				bool isFirmwareUploaded = IsFeedbackFirmwareUploaded();

				if (!isFirmwareUploaded)
				{
					// A false result is turned into a failed DeviceResult with a fixed message;
					// the cause is not passed on.
					if (UploadFeedbackFirmware(firmwarePath))
					{
						returnValue = DeviceResult.CreateOkResult();
					}
					else
					{
						returnValue = DeviceResult.CreateFailResult("Feedback firmware upload failed");
					}
				}
				else
				{
					returnValue = DeviceResult.CreateOkResult();
				}
			}
			else
			{
				returnValue = DeviceResult.CreateFailResult("Feedback firmware upload failed because device is not a MEA2100");
			}
			return returnValue;
		}

		/// <summary>
		/// Upload the feedback firmware to a MEA2100 mapped device
		/// </summary>
		private bool UploadFeedbackFirmware(string firmwarePath)
		{
			// Refuses to run while the application already holds the connection, since the upload
			// ends by disconnecting and would otherwise drop that connection.
			bool  isConnectedByApplication = ((CBranelorUsbNet)dataSource.meaDevice).IsConnected();
			
			if (isConnectedByApplication)
			{
				return false;
		}

			// Any connection opened here is closed at the end of the block, whatever the upload
			// returns.
			bool weConnected = dataSource.Connect().IsOK();
			
			bool rv = false;
			if (!weConnected)
			{
				return false;
			}
			
			{
				// The USB list entry is read while connected, before the update helper is built
				// and before the disconnect that follows.
				CBranelorUsbListEntryNet _currentUsbListEntry = ((CBranelorUsbNet)dataSource.meaDevice).GetUsbListEntry();
				Branelor.UsbUpdateNetDll.CheckForFirmwareUpdate checkForUpdate = new Branelor.UsbUpdateNetDll.CheckForFirmwareUpdate((CBranelorUsbNet)dataSource.meaDevice);
				checkForUpdate.SetFirmwarePath(firmwarePath);
				// The firmware description is read from the ini file in firmwarePath; the order
				// set path, read ini, update dictionary is kept before the entry lookup.
				checkForUpdate.GetNewFirmwareFromIniFile();
				checkForUpdate.UpdateDictionary();
				// Null when the ini file names no feedback firmware; then nothing is uploaded and
				// the method returns false.
				Branelor.UsbUpdateNetDll.FirmwareCodeEntry updateObject = checkForUpdate.GetFirmwareEntry(CFirmwareDestinationNet.FeedbackFirmware);

				if (updateObject != null)
				{
					// The firmware file name from the ini entry is taken relative to firmwarePath.
					string FirmwareFilenamePath = System.IO.Path.Combine(firmwarePath, updateObject.filename);

					// Both progress callbacks are left empty, so no progress is reported to the
					// caller.
					rv = new CBranelorUsbFactoryNet().UpdateFirmware(FirmwareFilenamePath, _currentUsbListEntry, CFirmwareDestinationNet.FeedbackFirmware, (_1) => { }, (_2) => { }, false, 0x80000000);
				}

				((CBranelorUsbNet)dataSource.meaDevice).Disconnect();
			}
			return rv;
		}
	
		#region Feedback functions

		/// <summary>
		/// Changes enable and disable status of the realtime feedback.
		/// </summary>
		/// <param name="on">
		/// The realtime feedback will disable (0), enable (1), zero enable (2)
		/// and zero disable (3).
		/// Whikle enabled, the realtime feedback can send trigger events,
		/// send digital output events (see digoutmask) and rate counter
		/// values. If disable, these functions are not available.
		/// The interface timer for the realtime feedback is started with
		/// this command.
		/// </param>
		/// <param name="digoutmask">
		/// If a feedback event is trigged, the eight digital outputs can be set
		/// on or off value. Therefore the mask is AND linked with the current
		/// event mask. This command does not link any trigger event with its event mask.
		/// Parameters: Bits 8 to 15 -> Mask for AND function
		///             Bits 0 to 7 -> OUT1 to OUT8 set (0) or not (1).
		///            (0xFFFF no digital output change)
		/// </param>
		/// <param name="diginmask">
		/// Wether the hardware digital input event or the feedback digital ouput event will
		/// be sent via the datastream. 
		/// This function is independend from the activation or deactivation of interface
		/// timer. Only digital input events of the selected channel are sent over the datastream.
		/// Bit -> 0 -: digital input event via datastream
		/// Bit -> 1 -: digital output event via datastream
		/// Bit 8..14 set to 0.
		/// </param>
		public DeviceResult FeedbackSetFeedback(byte on, ushort digoutmask, ushort diginmask)
		{
			// Every feedback call below follows the same pattern: connect if needed, call the
			// device, turn any exception into a failed result, then restore the earlier connection
			// state.
			bool wasConnected = dataSource.ConnectIfNecessary();

			DeviceResult returnValue;

			try
			{
				dataSource.meaDevice.MeaFeedbackFunctionNet.FeedbackSetFeedback(on, digoutmask, diginmask);
				returnValue = DeviceResult.CreateOkResult();
			}
			catch (Exception ex)
			{
				// Only this call adds the exception message to the failure text; the other calls
				// below report a fixed text.
				returnValue = DeviceResult.CreateFailResult("FeedbackSetFeedback failed: " + ex.Message);
			}
			// Runs on both success and failure, because the catch returns no value of its own and
			// execution falls through.
			dataSource.DisconnectIfNecessary(wasConnected);

			return returnValue;
		}

		/// <summary>
		/// Changes the parameter of the digital IIR filter.
		/// The filter process is trigger controled.
		/// </summary>
		/// <param name="filter">
		/// Select the filter to set its parameters (0..2)
		/// </param>
		/// <param name="length">
		/// Set the IIR filter to a length of 1 or 2.
		/// </param>
		/// <param name="parameters ">
		/// 6 parameters for standart digital IIR filter.
		/// </param>
		public DeviceResult FeedbackSetIIRFilterParameter(byte filter, int length, double[] parameters)
		{
			bool wasConnected = dataSource.ConnectIfNecessary();
		
			DeviceResult returnValue;
			try
			{
				// Length and array size are passed on without checks; any range error shows up
				// only as a failed result.
				dataSource.meaDevice.MeaFeedbackFunctionNet.FeedbackSetIIRFilterParameter(filter, length, parameters);
				returnValue = DeviceResult.CreateOkResult();
			}
			catch (Exception)
			{
				returnValue = DeviceResult.CreateFailResult("FeedbackSetIIRFilterParameter failed");
			}
			dataSource.DisconnectIfNecessary(wasConnected);

			return returnValue;
		}

		/// <summary>
		/// Creates the parameter for the digital IIR filter.
		/// The filter process is trigger controled.
		/// </summary>
		/// <param name="filter">
		/// Select the filter to set its parameters (0..2).
		/// </param>
		/// <param name="createFilter ">
		/// Create Filter parameter enum.
		/// </param>
		public DeviceResult FeedbackSetCreateFilter(byte filter, CCreateFilterNet createFilter)
		{
			bool wasConnected = dataSource.ConnectIfNecessary();
					
			DeviceResult returnValue;
			try
			{
				dataSource.meaDevice.MeaFeedbackFunctionNet.FeedbackSetCreateFilter(filter, createFilter);
				returnValue = DeviceResult.CreateOkResult();
			}
			catch(Exception)
			{
				returnValue = DeviceResult.CreateFailResult("FeedbackSetCreateFilter failed");
			}
			dataSource.DisconnectIfNecessary(wasConnected);

			return returnValue;
		}

		/// <summary>
		/// Deactivates the digital IIR filter.
		/// </summary>
		public DeviceResult FeedbackSetFilterOff()
		{
			bool wasConnected = dataSource.ConnectIfNecessary();
					
			DeviceResult returnValue;
			try
			{
				dataSource.meaDevice.MeaFeedbackFunctionNet.FeedbackSetFilterOff();
				returnValue = DeviceResult.CreateOkResult();
			}
			catch (Exception)
			{
				returnValue = DeviceResult.CreateFailResult("FeedbackSetFilterOff failed");
			}
			dataSource.DisconnectIfNecessary(wasConnected);

			return returnValue;
		}
		
		/// <summary>
		/// Creates a global reference for the digital IIR filter.
		/// The filter process based on its channel. For the feedback functions
		/// you will have to create a filter reference for each used channel.
		/// The function have to start the interface clock with. Setting the interface
		/// clock zero is necessary to select the filter.
		/// </summary>
		/// <param name="filter">
		/// Select the filter to set its reference to several channels (0..2).
		/// To deactivate the filter for the mentioned channels set (-1).
		/// </param>
		/// <param name="firstchannel">
		/// The channel number of the first channel to reference. Select Channel 0 to 252.
		/// The next channels follows the origin channels.
		/// </param>
		/// <param name="lastchannel ">
		/// The channel number of the last channel to reference. Select Channel 1 to 252.
		/// Last channel must be greater than the first channel number.
		/// </param>
		public DeviceResult FeedbackSetGlobalChannelFilter(sbyte filter, ushort firstchannel, ushort lastchannel)
		{
			bool wasConnected = dataSource.ConnectIfNecessary();

			DeviceResult returnValue;
			try
			{
				// filter is signed so that -1 can stand for switching the filter off for the
				// channel range.
				dataSource.meaDevice.MeaFeedbackFunctionNet.FeedbackSetGlobalChannelFilter(filter, firstchannel, lastchannel);
				returnValue = DeviceResult.CreateOkResult();
		}
			catch (Exception)
			{
				returnValue = DeviceResult.CreateFailResult("FeedbackSetGlobalChannelFilter failed");
			}
			dataSource.DisconnectIfNecessary(wasConnected);

			return returnValue;
		}
		
		/// <summary>
		/// Defines a local reference for the digital IIR filter for each channel.
		/// The Filter function is based at given channel number. Choose in the 
		/// FeedbackSetGlobalChannelFilter function the input channel for filter.
		/// The function have to start the interface clock with. Setting the interface
		/// clock zero is necessary to select the filter.
		/// </summary>
		/// <param name="channel">
		/// The channel number of the channel to reference. Select Channel 0 to 252.
		/// </param>
		/// <param name="filter ">
		/// Select the filter to set its reference to the channel (0..2).
		/// To deactivate the filter for the mentioned channel set (-1).
		/// </param>
		public DeviceResult FeedbackSetChannelFilter(short channel, sbyte filter)
		{
			bool wasConnected = dataSource.ConnectIfNecessary();
			
			DeviceResult returnValue;
			try
			{
				// Same signed filter convention as the global channel filter: -1 switches the
				// filter off for this channel.
				dataSource.meaDevice.MeaFeedbackFunctionNet.FeedbackSetChannelFilter(channel, filter);
				returnValue = DeviceResult.CreateOkResult();
			}
			catch (Exception)
			{
				returnValue = DeviceResult.CreateFailResult("FeedbackSetChannelFilter failed");
			}
			dataSource.DisconnectIfNecessary(wasConnected);

			return returnValue;
		}

		/// <summary>
		/// Updates the number of detectors. This function must called if the
		/// number of detectors is changed by detector functions.
		/// </summary>
		/// <param name="number">
		/// Number of detectors. (Values greater than used detectors no effect.)
		/// </param>
		public DeviceResult FeedbackSetNumberOfSpikeDetectors(int number)
		{
			bool wasConnected = dataSource.ConnectIfNecessary();
					
			DeviceResult returnValue;
			try
			{
				// The int is cast to ushort without a check, so a negative number or one above
				// 65535 wraps, e.g. -1 becomes 65535.
				dataSource.meaDevice.MeaFeedbackFunctionNet.FeedbackSetNumberOfSpikeDetectors((ushort)number);
				returnValue = DeviceResult.CreateOkResult();	
			}
			catch (Exception)
			{
				returnValue = DeviceResult.CreateFailResult("FeedbackSetNumberOfSpikeDetectors failed");
			}
			dataSource.DisconnectIfNecessary(wasConnected);

			return returnValue;
		}
		
		/// <summary>
		/// Updates the number of rate detectors. This function must called if the
		/// number of rate detectors is changed by rate detector functions.
		/// </summary>
		/// <param name="number">
		/// Number of rate detectors. (Values greate than used detectors no effect.)
		/// </param>
		public DeviceResult FeedbackSetNumberOfRateDetectors(int number)
		{
			bool wasConnected = dataSource.ConnectIfNecessary();
					
			DeviceResult returnValue;
			try
			{
				// Unchecked narrowing cast as with the spike detector count; out of range values
				// wrap.
				dataSource.meaDevice.MeaFeedbackFunctionNet.FeedbackSetNumberOfRateDetectors((ushort)number);
				returnValue = DeviceResult.CreateOkResult();
			}
			catch (Exception)
			{
				returnValue = DeviceResult.CreateFailResult("FeedbackSetNumberOfRateDetectors failed");
			}
			dataSource.DisconnectIfNecessary(wasConnected);

			return returnValue;
		}
		
		/// <summary>
		/// Updates the number of rate counter. This function must called if the
		/// number of rate counter is changed by rate counter functions.
		/// </summary>
		/// <param name="number">
		/// Number of rate counter. (Values greater than used detectors no effect.)
		/// </param>
		public DeviceResult FeedbackSetNumberOfRateCounter(int number)
		{
			bool wasConnected = dataSource.ConnectIfNecessary();
					
			DeviceResult returnValue;
			try
			{
				// Unchecked narrowing cast as with the spike detector count; out of range values
				// wrap.
				dataSource.meaDevice.MeaFeedbackFunctionNet.FeedbackSetNumberOfRateCounter((ushort)number);
				returnValue = DeviceResult.CreateOkResult();
				}
			catch (Exception)
			{
				returnValue = DeviceResult.CreateFailResult("FeedbackSetNumberOfRateCounter failed");
			}
			dataSource.DisconnectIfNecessary(wasConnected);

			return returnValue;
		}

		/// <summary>
		/// Updates the number of trigger. This function must called if the
		/// number of trigger is changed by detector functions. This function has
		/// to be called before you start the interface clock.
		/// </summary>
		/// <param name="number">
		/// Number of trigger. (Values greater than used detectors no effect.)
		/// </param>
		public DeviceResult FeedbackSetNumberOfTriggers(ushort number)
		{
			bool wasConnected = dataSource.ConnectIfNecessary();
					
			DeviceResult returnValue;
			try
			{
				// According to the summary this count has to be set before the interface clock is
				// started.
				dataSource.meaDevice.MeaFeedbackFunctionNet.FeedbackSetNumberOfTriggers(number);
				returnValue = DeviceResult.CreateOkResult();
				}
			catch (Exception)
			{
				returnValue = DeviceResult.CreateFailResult("FeedbackSetNumberOfTriggers failed");
			}
			dataSource.DisconnectIfNecessary(wasConnected);

			return returnValue;
		}
		
		/// <summary>
		/// Updates the number of logical functions. This function must called if the
		/// number of logical functions is changed by logical functions.
		/// </summary>
		/// <param name="number">
		/// Number of logicals. (Values greater than used detectors no effect.)
		/// </param>
		public DeviceResult FeedbackSetNumberOfLogics(ushort number)
		{
			bool wasConnected = dataSource.ConnectIfNecessary();
					
			DeviceResult returnValue;
			try
			{
				dataSource.meaDevice.MeaFeedbackFunctionNet.FeedbackSetNumberOfLogics(number);
				returnValue = DeviceResult.CreateOkResult();
				}
			catch (Exception)
			{
				returnValue = DeviceResult.CreateFailResult("FeedbackSetNumberOfLogics failed");
			}
			dataSource.DisconnectIfNecessary(wasConnected);

			return returnValue;
		}

		/// <summary>
		/// Creates a Schmitt-Trigger detector to the given channel if the real-time
		/// feedback is disabled. The definition are implemented in the feedback memory.
		/// The internal firmware processes the implemented functions each
		/// hardware sample. This detector function triggers the following trigger event
		/// function.
		/// </summary>
		/// <param name="position">
		/// The position of the Schmitt-Trigger(-comparator) detector function in the list of functions (0..2048).
		/// The position value cannot be greater than the total number of detectors.
		/// </param>
		/// <param name="sourcechannel">
		/// Amplifier channel which is processed. (0..252)
		/// </param>
		/// <param name="resultchannel ">
		/// Is not used value.
		/// </param>
		/// <param name="trigger ">
		/// Select a trigger number greater or equal 100. A maximum of 150 trigger
		/// number are allowed. Maximum 50 of 150 trigger number are allowed for feedback
		/// interrupt (detectorhresholdexceededinterrupt).
		/// </param>
		/// <param name="totzeit  ">
		/// Dead time in seconds to avoid multiple triggering (1..2000).
		/// </param>
		/// <param name="threshold1">
		/// Threshold of detector in microvolt relative value to a virtual ground (0.0 V) (-2047000..2047000).
		/// This value is mapped into 12 bits padding with 0x7FF.
		/// </param>
		/// <param name="threshold2">
		/// Not used value.
		/// </param>
		/// <param name="slope">
		/// Logic trigger level (0) or edge trigger level (1).
		/// Hints: voltages greater or less than threshold
		/// that exceed the threshold during the dead time are not trigger again. To avoid that use
		/// an algorithmus that calculates the dead time dynamically.
		/// </param>
		public DeviceResult FeedbackSetSpikeDetectorThreshold(int position, 
			ushort sourcechannel, 
			ushort resultchannel, 
			ushort trigger, 
			int totzeit, 
			int threshold1,
			int threshold2,
			short slope,
			int sampleRate)
		{
			// Integer division truncates, so a sample rate of 25000 gives a factor of 25 and one
			// of 999 or less gives 0, which then divides totzeit below.
			ushort factor = (ushort)(sampleRate / 1000);

			bool wasConnected = dataSource.ConnectIfNecessary();
			
			DeviceResult returnValue;
			try
			{
				// The dead time factor is set before the detector is written so the device scales
				// the reduced dead time value back up by this factor.
				dataSource.meaDevice.MeaFeedbackFunctionNet.FeedbackSetTriggerTotzeitFactor(1, factor);

				// With a factor of 25 a dead time of 2000 is sent as 80; the remainder of the
				// division is dropped, so 2010 is also sent as 80.
				dataSource.meaDevice.MeaFeedbackFunctionNet.FeedbackSetSpikeDetectorThreshold(
				(ushort)position,
				sourcechannel,
				resultchannel,
				trigger,
				(ushort)(totzeit / factor),
				threshold1,
				threshold2,
				slope);

				// The factor is reset to 1 so later trigger definitions get their dead time
				// unscaled. If the detector call throws, this reset is skipped and the factor
				// stays at the sample rate value.
				dataSource.meaDevice.MeaFeedbackFunctionNet.FeedbackSetTriggerTotzeitFactor(1, 1);

				returnValue = DeviceResult.CreateOkResult();
			}
			catch (Exception)
			{
				returnValue = DeviceResult.CreateFailResult("FeedbackSetSpikeDetectorThreshold failed");
			}
			dataSource.DisconnectIfNecessary(wasConnected);

			return returnValue;
		}

		/// <summary>
		/// Creates a rate counter for the given channel. The definitions are implemented into
		/// the feedback memory. The firmware processes the implemented function for each
		/// sample. This rate counter function counts the mean value of all samples in a defined
		/// sample timer interval based on standard spike detector function. Additional ststistical
		/// functions are available. These function can defined with the given position number
		/// based on rate counter or rate detector functions. Sends no triger event.
		/// </summary>
		/// <param name="position">
		/// The position of this rate counter function in the list of functions (0..2048).
		/// The position value cannot be greater than the total number of detectors.
		/// </param>
		/// <param name="sourcechannel ">
		/// Amplifier channel which is processed (0..252).
		/// </param>
		/// <param name="resultchannel ">
		/// Is not used value.
		/// </param>
		public DeviceResult FeedbackSetRateCounter(ushort position, ushort sourcechannel, ushort resultchannel)
		{
			bool wasConnected = dataSource.ConnectIfNecessary();
					
			DeviceResult returnValue;
			try
			{
				dataSource.meaDevice.MeaFeedbackFunctionNet.FeedbackSetRateCounter(position, sourcechannel, resultchannel);
				returnValue = DeviceResult.CreateOkResult();
			}
			catch (Exception)
			{
				returnValue = DeviceResult.CreateFailResult("FeedbackSetRateCounter failed");
			}
			dataSource.DisconnectIfNecessary(wasConnected);

			return returnValue;
		}

		/// <summary>
		/// If the real-time feedback is disabled. This rate detector function creates a detector for
		/// counting the number of spikes trigger events of another specific spike detectors
		/// within a specified burst period. Additional statistical functions can interact with the
		/// defined position value. The internal firmware processes the implemented functions for each
		/// samples. The rate detector function generates its own trigger event, if the number of counted spikes
		/// exceeds the int value "pulses" during the burst period.
		/// </summary>
		/// <param name="position ">
		/// The position of this rate detector function in the list of functions (0..2048).
		/// The position value cannot be greater than the total number of detectors.
		/// </param>
		/// <param name="resultchannel ">
		/// Is not used value.
		/// </param>
		/// <param name="trigger ">
		/// The trigger number, which must be implemented by another spike detector function.
		/// </param>
		/// <param name="totzeit ">
		/// Dead time in seconds to avoid multiple trigger (1..2000).
		/// Hint: the dead time is given in samples!
		/// </param>
		/// <param name="pulses ">
		/// The number of occurrences of the trigger in the time interval "duration_1" is not
		/// allowed to fall below this value.
		/// </param>
		/// <param name="duration1 ">
		/// The sample values 1..500 is the duration of interval 1 in which a minimum number of
		/// trigger events has to occur.
		/// Hint: the duration of interval 1 is given in samples!
		/// </param>
		/// <param name="duration2 ">
		/// Time interval 2 in samples is not defined by this function.
		/// </param>
		public DeviceResult FeedbackSetRateDetector(ushort position, 
			ushort resultchannel, 
			ushort trigger, 
			ushort totzeit, 
			ushort pulses, 
			uint duration1,
			uint duration2)
		{
			bool wasConnected = dataSource.ConnectIfNecessary();

			DeviceResult returnValue;
			try
			{
				// totzeit and duration1 are passed unscaled, in samples, unlike the spike
				// detector, which divides its dead time by the sample rate factor.
				dataSource.meaDevice.MeaFeedbackFunctionNet.FeedbackSetRateDetector(position, resultchannel, trigger, totzeit, pulses, duration1, duration2);
				returnValue = DeviceResult.CreateOkResult();
			}
			catch (Exception)
			{
				returnValue = DeviceResult.CreateFailResult("FeedbackSetRateDetector failed");
			}
			dataSource.DisconnectIfNecessary(wasConnected);

			return returnValue;
		}

		/// <summary>
		/// Allow a combination of different ttl and trigger events. If the real-time feedback
		/// processor is disable and the interface clock is starting or running, each device sample
		/// will processed by the firmware. This function passes true if at least one of the detection
		/// modules for the sourcechannels sets a ttl level or sends a trigger event. A lookup table
		/// which based on logcal level is requested for with all the source channels. According to
		/// the lookup table the TTL or trigger event is passed to the destination channel.
		/// </summary>
		/// <param name="position ">
		/// Not used value.
		/// </param>
		/// <param name="sourcechannel ">
		/// Select amplifier channel which is processed (0..252) for all eight values.
		/// </param>
		/// <param name="resultchannel ">
		/// Is not used value.
		/// </param>
		/// <param name="lookup">
		/// Lookup table for all eight logical values of the eight sample source channels
		/// (for example sourcechannel[8].
		/// Two different kind of codings can be applied:
		/// A) for autonomous processing of MEABench feedback. The function
		/// value AND'ed with the logic state of the eight source channels
		/// must always lead to a unique result in order to perform a unique logic
		/// destination TTL output and trigger event.
		/// source L0 bit2 should have a value of 1, source L1 bit1 should
		/// have the value 2,  source L3 bit3 should have the value 4: then
		/// the function value AND'ed with the loginc state of the source
		/// channels must lead to a unique result. Further combinations are
		/// found in BRANELOR file /MEABench2.0/Sourcecode/HWDLL/FeedbackCMDE.cpp-
		/// Function TTLLogicFunction:
		/// function=0
		/// function=(pch0->Byte&255)
		/// function|=((pch1->Byte&255)<<8)
		/// function|=((pch2->Byte&255)<<16)
		/// function|=((pch3->Byte&255)<<24)
		/// B) alternative, for offline applications, an LUT with lookup_0*2 and
		/// lookup_1*1 can be passed. The LUT contains then the entries: lookup_0
		/// time the TTL logic function and lookup_1 times the the dependent
		/// trigger function				
		/// </param>
		public DeviceResult FeedbackSetLogic(ushort position, ushort[] sourcechannel, ushort resultchannel, uint lookup)
		{
			bool wasConnected = dataSource.ConnectIfNecessary();
			
			DeviceResult returnValue;
			try
			{
				// The source channel array is passed as is; its length is not checked here.
				dataSource.meaDevice.MeaFeedbackFunctionNet.FeedbackSetLogic(position, sourcechannel, resultchannel, lookup);
				returnValue = DeviceResult.CreateOkResult();
			}
			catch (Exception)
			{
				returnValue = DeviceResult.CreateFailResult("FeedbackSetLogic failed");
			}
			dataSource.DisconnectIfNecessary(wasConnected);

			return returnValue;
		}
		
		/// <summary>
		/// Defines a trigger to a specific channel if the real-time feedback processor is disabled.
		/// Each device sample is processed by the firmware. Send a trigger event after the
		/// interface clock startet and before event storage started. 
		/// The value sourcechannel is not used if this trigger function is part of a logic or
		/// rate detector function. For trigger functions to be available, the set trigger function
		/// must be set to the appropriate trigger to which the sourcechannel transmits an event.
		/// </summary>
		/// <param name="position ">
		/// Is not used.
		/// </param>
		/// <param name="sourcechannel ">
		/// Is not used.
		/// </param>
		/// <param name="resultchannel">
		/// Select a channel >252 to pass the trigger to the event datastream.
		/// </param>
		/// <param name="trigger ">
		/// Select a trigger number greater or equal 100. A maximum of 150 trigger
		/// number are allowed. Maximum 50 of 150 trigger number are allowed for feedback
		/// isr function (detectorhresholdexceededinterrupt).
		/// </param>
		/// <param name="totzeit">
		/// Dead time in samples to avoid multiple trigger (1..2000).
		/// </param>
		public DeviceResult FeedbackSetTrigger(ushort position, ushort sourcechannel, ushort resultchannel, ushort trigger, ushort totzeit)
		{
			bool wasConnected = dataSource.ConnectIfNecessary();
			
			DeviceResult returnValue;
			try
			{
				dataSource.meaDevice.MeaFeedbackFunctionNet.FeedbackSetTrigger(position, sourcechannel, resultchannel, trigger, totzeit);
				returnValue = DeviceResult.CreateOkResult();
			}
			catch (Exception)
			{
				// The failure text names only the call, with no "failed" suffix.
				returnValue = DeviceResult.CreateFailResult("FeedbackSetTrigger");
			}
			dataSource.DisconnectIfNecessary(wasConnected);

			return returnValue;
		}

		/// <summary>
		/// Internal mapping of the channel 252 digital inputs to the digital output and vice versa.
		/// Must be performed before setting digital outputs with the digital feedback function.
		/// </summary>
		/// <param name="outmapping">
		/// Mapping of output events
		/// Bits 0-7 assign the OUT1..OUT8 output lines of BRANELOR hardware
		/// to the used feedback system, bits 7-15 must be set to
		/// zero.
		/// </param>
		/// <param name="inmapping">
		/// Mapping of input events
		/// Bit 15 determines wether the feedback output events (=1) or
		/// the original device link input events (=0) should be sent
		/// via the data stream.
		/// </param>
		public DeviceResult FeedbackSetDigitalMapping(ushort channel, ushort outmapping, ushort inmapping)
		{
			bool wasConnected = dataSource.ConnectIfNecessary();
						
			DeviceResult returnValue;
			try
			{
				dataSource.meaDevice.MeaFeedbackFunctionNet.FeedbackSetDigitalMapping(channel, outmapping, inmapping);
				returnValue = DeviceResult.CreateOkResult();
			}
			catch (Exception)
			{
				// The failure text names only the call, with no "failed" suffix.
				returnValue = DeviceResult.CreateFailResult("FeedbackSetDigitalMapping");
			}
			dataSource.DisconnectIfNecessary(wasConnected);

			return returnValue;
		}

		#endregion  // Feedback functions	
	}
}
