/*
 * Configures the digital output channels of several USB data-acquisition device families through
 * one shared DataSource. Each public call first makes sure the device is connected, either through
 * DataSource.ConnectIfNecessary or through a connect delegate from the caller. It then sends
 * settings through a CBranelorUsbDacqNet cast of meaDevice and finally hands the connect flag back
 * to the matching disconnect step. Source and trigger setters turn the caller's family enum into
 * the driver enum with one of the converters at the end. The stimulator methods read the current
 * start or stop source, pulse it through two opposite edge sources with short sleeps, and write
 * the saved setting back. Driver exceptions of type CUsbExceptionNet become a failed DeviceResult
 * instead of propagating.
 */
using System;
using System.Diagnostics;

using Branelor.Usb;
using DeviceTools = Branelor.DeviceTools;

namespace JaldeVia
{
	public partial class DataSourceDigitalOut
	{
		#region Private members
		/// <summary>
		/// The only link to the device layer. The reference is read-only, but meaDevice is read
		/// from it on every call, so a device replaced on the shared DataSource between calls is
		/// used by the next call without rebuilding this object.
		/// </summary>
		private readonly DataSource dataSource;
		#endregion

		#region Constructor
		/// <summary>
		/// All device access goes through the shared DataSource. Its meaDevice is cast to
		/// CBranelorUsbDacqNet for every digital-source call.
		/// </summary>
		public DataSourceDigitalOut(DataSource dataSource)
		{
			// Stored without a null check. With a null DataSource, every public method fails with
			// a NullReferenceException at its first ConnectIfNecessary call or meaDevice access.
			this.dataSource = dataSource;
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Set the source of a digital out channel for ME2100
		/// </summary>
		public DeviceTools.DeviceResult SetMe2100DigitalOutSource(int digOutChannel, DeviceTools.EnME2100DigitalSource digitalSource, int bitNumberOffset)
		{
			// The result starts as OK and is replaced only on a failure branch. A null meaDevice
			// reaches no such branch, so it still returns success. Callers cannot tell a skipped
			// write from a completed one by the result alone.
			DeviceTools.DeviceResult result = DeviceTools.DeviceResult.CreateOkResult();
			// The returned flag records the connection state, so DisconnectIfNecessary can leave
			// an existing connection open.
			bool wasConnected = dataSource.ConnectIfNecessary();
			// When meaDevice is null, no error is set and the call returns OK without writing
			// anything.
			if (dataSource.meaDevice != null)
			{
				// The device's own connection state is read again after ConnectIfNecessary. The
				// flag from that call does not decide whether to write; it is only handed back to
				// DisconnectIfNecessary at the end.
				if (dataSource.meaDevice.IsConnected())
				{
					// The caller's enum is converted before the try block. An unmapped value
					// therefore never reaches the catch and falls back to the converter's default.
					DigitalSource <SCUDigitalSourceEnumNet> theDigitalSource = new DigitalSource<SCUDigitalSourceEnumNet>(enumMe2100ToSCUSource(digitalSource));
					// The cast and the driver call both sit in the try, but only CUsbExceptionNet
					// is caught. If meaDevice is not a CBranelorUsbDacqNet, the
					// InvalidCastException leaves the method. Example: channel 2 with
					// DigitalInBit3 and offset 0 writes SCUDigitalSourceEnumNet.DigitalInBit3 with
					// offset 0 to the DigitalOutChannel target of channel 2.
					try
					{
						((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigitalOutChannel, digOutChannel, theDigitalSource, bitNumberOffset);
					}
					catch (CUsbExceptionNet exc)
					{
						// The driver's text follows a fixed prefix, so a driver message M becomes
						// "Error SetMe2100DigitalOutSource: M". Nothing is retried, and nothing
						// needs rolling back, because only one value was sent.
						result = DeviceTools.DeviceResult.CreateFailResult("Error SetMe2100DigitalOutSource: " + exc.Message);
					}
				}
				else
				{
					// Reached when the connect attempt left the device unconnected.
					result = DeviceTools.DeviceResult.CreateFailResult("Device is not connected");
				}
			}
			// Runs on every normal return and after a caught driver exception. Other exception
			// types are not caught and bypass it.
			dataSource.DisconnectIfNecessary(wasConnected);
			// Returned after the disconnect step, so the caller gets the result even when the
			// connection opened by this call has already been closed.
			return result;
		}

		/// <summary>
		/// Set the source of a digital out channel for MEA2100
		/// </summary>
		public DeviceTools.DeviceResult SetMea2100DigitalOutSource(int digOutChannel, DeviceTools.EnMea2100DigitalSource digitalSource, int bitNumberOffset)
		{
			// Same flow as the ME2100 setter, with the MEA2100 driver enum. OK is kept unless the
			// device is present but unconnected, or the driver throws.
			DeviceTools.DeviceResult result = DeviceTools.DeviceResult.CreateOkResult();
			// The flag is taken before anything else can fail. DisconnectIfNecessary at the end
			// needs the value that ConnectIfNecessary produced for this very call.
			bool wasConnected = dataSource.ConnectIfNecessary();
			// A null meaDevice gives an OK result with nothing written.
			if (dataSource.meaDevice != null)
			{
				// Only a present device reaches this check. If it still reports unconnected after
				// ConnectIfNecessary, the method returns "Device is not connected" and sends
				// nothing.
				if (dataSource.meaDevice.IsConnected())
				{
					// Conversion runs outside the try. Example: EnMea2100DigitalSource.DigitalIn
					// becomes MEA2100DigitalSourceEnumNet.DigitalInBit0 and is sent with the
					// caller's bitNumberOffset unchanged.
					DigitalSource<MEA2100DigitalSourceEnumNet> theDigitalSource = new DigitalSource<MEA2100DigitalSourceEnumNet>(EnumMeaToMea2100Source(digitalSource));
					// Only driver exceptions become a failure result. Any other exception type
					// leaves the method before the disconnect step.
					try
					{
						((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigitalOutChannel, digOutChannel, theDigitalSource, bitNumberOffset);
					}
					catch (CUsbExceptionNet exc)
					{
						// The failure text carries this method's name and the driver message. No
						// second write is attempted.
						result = DeviceTools.DeviceResult.CreateFailResult("Error SetMea2100DigitalOutSource: " + exc.Message);
					}
				}
				else
				{
					// This failure is returned only after the disconnect step below, which still
					// receives the flag from ConnectIfNecessary.
					result = DeviceTools.DeviceResult.CreateFailResult("Device is not connected");
				}
			}
			// Gets the same flag whether the write succeeded, failed at the driver, or was
			// skipped.
			dataSource.DisconnectIfNecessary(wasConnected);
			// OK means the write was sent, or meaDevice was null. Failure means the device stayed
			// unconnected or the driver threw.
			return result;
		}

		/// <summary>
		/// Set the source of a digital out channel for PELTAVIK
		/// </summary>
		public DeviceTools.DeviceResult SetPeltavikDigitalOutSource(int digOutChannel, DeviceTools.EnPeltavikDigitalSource digitalSource, int bitNumberOffset)
		{
			// PELTAVIK setter with the same step order as the others: connect, null check,
			// connection check, convert, write, disconnect.
			DeviceTools.DeviceResult result = DeviceTools.DeviceResult.CreateOkResult();
			// Kept for the single DisconnectIfNecessary call at the end; it is not read anywhere
			// else in the method.
			bool wasConnected = dataSource.ConnectIfNecessary();
			// A null meaDevice gives an OK result with nothing written.
			if (dataSource.meaDevice != null)
			{
				// A present device that stays unconnected gets a failure result before conversion,
				// so the converter and its debug assert are not reached on that path.
				if (dataSource.meaDevice.IsConnected())
				{
					// Example: EnPeltavikDigitalSource.BothEdgesD1 maps to
					// PELTAVIK_DACQDigitalSourceEnumNet.BothEdgesD1. A caller value with no case
					// goes through the same-name parse. An unknown name asserts in debug builds
					// and becomes PositiveEdgeD1 in release builds.
					DigitalSource<PELTAVIK_DACQDigitalSourceEnumNet> theDigitalSource = new DigitalSource<PELTAVIK_DACQDigitalSourceEnumNet>(enumPeltavikToPeltavikSource(digitalSource));
					// The cast inside the try assumes the device object is a CBranelorUsbDacqNet,
					// as in every other method here. Only CUsbExceptionNet is caught.
					try
					{
						((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigitalOutChannel, digOutChannel, theDigitalSource, bitNumberOffset);
					}
					catch (CUsbExceptionNet exc)
					{
						// The driver message is kept only as text inside the result; the exception
						// itself is not rethrown.
						result = DeviceTools.DeviceResult.CreateFailResult("Error SetPeltavikDigitalOutSource: " + exc.Message);
					}
				}
				else
				{
					// Same failure text as the other single-source setters and setGlobalRepeat, so
					// callers cannot tell from it which setter was called.
					result = DeviceTools.DeviceResult.CreateFailResult("Device is not connected");
				}
			}
			// Runs after both the failure branches and the OK path, with this call's connect flag.
			dataSource.DisconnectIfNecessary(wasConnected);
			// Success here covers both a completed driver write and a null meaDevice.
			return result;
		}

		/// <summary>
		/// Set the source of a digital out channel for MEA2100_256
		/// </summary>
		public DeviceTools.DeviceResult SetMea2100_256_DigitalOutSource(int digOutChannel, DeviceTools.EnMea2100_256_DigitalSource digitalSource, int bitNumberOffset)
		{
			// MEA2100_256 setter. The device cast and the DigitalOutChannel target are the same as
			// for the other families; only the generic DigitalSource type and the converter
			// change.
			DeviceTools.DeviceResult result = DeviceTools.DeviceResult.CreateOkResult();
			// The connect flag for this call, handed back unchanged to DisconnectIfNecessary
			// below.
			bool wasConnected = dataSource.ConnectIfNecessary();
			// A null meaDevice gives an OK result with nothing written.
			if (dataSource.meaDevice != null)
			{
				// The unconnected case returns a failure and skips conversion; a null device skips
				// this whole block and returns OK.
				if (dataSource.meaDevice.IsConnected())
				{
					// Converted with the MEA2100_256 table. Example: Trigger17High maps to
					// MEA2100_256DigitalSourceEnumNet.Trigger17High. The MEA2100 table stops its
					// Trigger cases at index 5.
					DigitalSource<MEA2100_256DigitalSourceEnumNet> theDigitalSource = new DigitalSource<MEA2100_256DigitalSourceEnumNet>(enumMeaToMea2100_256Source(digitalSource));
					// A single driver call sits in the try, so a caught failure means that call
					// did not complete as requested.
					try
					{
						((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigitalOutChannel, digOutChannel, theDigitalSource, bitNumberOffset);
					}
					catch (CUsbExceptionNet exc)
					{
						// The result carries a fixed prefix plus the driver's message. The
						// exception object is not kept.
						result = DeviceTools.DeviceResult.CreateFailResult("Error SetMea2100DigitalOutSource: " + exc.Message);
					}
				}
				else
				{
					// The device object is present here but not connected after the connect
					// attempt; no write is tried.
					result = DeviceTools.DeviceResult.CreateFailResult("Device is not connected");
				}
			}
			// Closes only what the flag from ConnectIfNecessary tells DisconnectIfNecessary to
			// close.
			dataSource.DisconnectIfNecessary(wasConnected);
			// Same result rules as the other single-source setters.
			return result;
		}

		/// <summary>
		/// Set the source of a digital out channel for W2100
		/// </summary>
		public DeviceTools.DeviceResult SetW2100DigitalOutSource(int digOutChannel, DeviceTools.EnW2100DigitalSource digitalSource, int bitNumberOffset)
		{
			// W2100 setter with the same connect, check, convert, write and disconnect order.
			DeviceTools.DeviceResult result = DeviceTools.DeviceResult.CreateOkResult();
			// The flag is taken once and used once, at the disconnect step.
			bool wasConnected = dataSource.ConnectIfNecessary();
			// A null meaDevice gives an OK result with nothing written.
			if (dataSource.meaDevice != null)
			{
				// A device still unconnected after the connect attempt gives a failure result and
				// no write.
				if (dataSource.meaDevice.IsConnected())
				{
					// Example: EnW2100DigitalSource.DigitalInBit32 maps to
					// W2100DigitalSourceEnumNet.DigitalInBit32. Among these converters, only the
					// W2100 and MEA2100 tables have a bit-32 case.
					DigitalSource<W2100DigitalSourceEnumNet> theDigitalSource = new DigitalSource<W2100DigitalSourceEnumNet>(enumW2100ToW2100Source(digitalSource));
					// Only CUsbExceptionNet is turned into a failure result. Other exceptions
					// propagate and skip the disconnect below.
					try
					{
						((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigitalOutChannel, digOutChannel, theDigitalSource, bitNumberOffset);
					}
					catch (CUsbExceptionNet exc)
					{
						// The driver message is appended to this method's name.
						result = DeviceTools.DeviceResult.CreateFailResult("Error SetW2100DigitalOutSource: " + exc.Message);
					}
				}
				else
				{
					// Failure for a present device that did not connect.
					result = DeviceTools.DeviceResult.CreateFailResult("Device is not connected");
				}
			}
			// Shared exit for the OK, unconnected and caught-driver-failure paths.
			dataSource.DisconnectIfNecessary(wasConnected);
			// OK for a completed write or a null meaDevice; failure otherwise.
			return result;
		}

		/// <summary>
		/// Set the start and stop trigger sources of a digital out channel for ME2100
		/// </summary>
		public DeviceTools.DeviceResult SetMe2100DigitalOutStartStopTriggerSource(
			int digitalOutChannel,
			DeviceTools.EnME2100DigitalSource startTriggerSource,
			DeviceTools.EnME2100DigitalSource stopTriggerSource,
			int bitNumberOffset
			)
		{
			// For the start/stop setters the result turns into a failure only when the driver
			// throws. A null or unconnected device returns OK.
			DeviceTools.DeviceResult result = DeviceTools.DeviceResult.CreateOkResult();
			// The connect flag goes unchanged to DisconnectIfNecessary at the end.
			bool wasConnected = dataSource.ConnectIfNecessary();
			// Unlike the single-source setters, a missing or unconnected device is not reported
			// here. The result stays OK.
			if ((dataSource.meaDevice != null) && (dataSource.meaDevice.IsConnected()))
			{
				// Both sources are converted before either write. A value the converter cannot map
				// trips Debug.Assert here in debug builds before anything is sent. In release
				// builds it is replaced by the converter's fallback and still written.
				DigitalSource<SCUDigitalSourceEnumNet> startSource = new DigitalSource<SCUDigitalSourceEnumNet>(enumMe2100ToSCUSource(startTriggerSource));
				// The stop source goes through the same converter on its own. Example:
				// PositiveEdgeD1 for start and NegativeEdgeD1 for stop give SCU PositiveEdgeD1 on
				// the start target and SCU NegativeEdgeD1 on the stop target, both with the same
				// bitNumberOffset.
				DigitalSource<SCUDigitalSourceEnumNet> stopSource = new DigitalSource<SCUDigitalSourceEnumNet>(enumMe2100ToSCUSource(stopTriggerSource));
				// The start trigger is written before the stop trigger. If the stop write throws,
				// the start write has already been applied.
				try
				{
					((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStartChannel, digitalOutChannel, startSource, bitNumberOffset);
					((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStopChannel, digitalOutChannel, stopSource, bitNumberOffset);
				}
				catch (CUsbExceptionNet exc)
				{
					// One catch covers both writes, so the message does not say which of the two
					// failed.
					result = DeviceTools.DeviceResult.CreateFailResult("Error SetMe2100DigitalOutStartStopTriggerSource: " + exc.Message);
				}
			}
			// Runs after both writes, after a caught failure, and when the device was skipped.
			dataSource.DisconnectIfNecessary(wasConnected);
			// An OK result here can also mean no device was available, because that case is not
			// reported.
			return result;
		}

		/// <summary>
		/// Set the start and stop trigger sources of a digital out channel for MEA2100
		/// </summary>
		public DeviceTools.DeviceResult SetMea2100DigitalOutStartStopTriggerSource(
			int digitalOutChannel,
			DeviceTools.EnMea2100DigitalSource startTriggerSource,
			DeviceTools.EnMea2100DigitalSource stopTriggerSource,
			int bitNumberOffset
			)
		{
			// MEA2100 start/stop setter. It writes two targets of the same channel and reports
			// only driver exceptions.
			DeviceTools.DeviceResult result = DeviceTools.DeviceResult.CreateOkResult();
			// Flag for the disconnect step at the end; nothing else reads it.
			bool wasConnected = dataSource.ConnectIfNecessary();
			// A missing or unconnected device leaves the result OK.
			if ((dataSource.meaDevice != null) && (dataSource.meaDevice.IsConnected()))
			{
				// Example: Trigger3High as the start source becomes
				// MEA2100DigitalSourceEnumNet.Trigger3High and goes to the start-channel target.
				DigitalSource<MEA2100DigitalSourceEnumNet> startSource = new DigitalSource<MEA2100DigitalSourceEnumNet>(EnumMeaToMea2100Source(startTriggerSource));
				// The single bitNumberOffset is sent with both sources, so this method cannot give
				// start and stop different offsets.
				DigitalSource<MEA2100DigitalSourceEnumNet> stopSource = new DigitalSource<MEA2100DigitalSourceEnumNet>(EnumMeaToMea2100Source(stopTriggerSource));
				// The start write comes first. A failure on the stop write leaves the start write
				// in place.
				try
				{
					((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStartChannel, digitalOutChannel, startSource, bitNumberOffset);
					((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStopChannel, digitalOutChannel, stopSource, bitNumberOffset);
				}
				catch (CUsbExceptionNet exc)
				{
					// Whether the start write had already gone through cannot be read from this
					// result.
					result = DeviceTools.DeviceResult.CreateFailResult("Error SetMea2100DigitalOutStartStopTriggerSource: " + exc.Message);
				}
			}
			// Reached on every path that does not throw a non-driver exception.
			dataSource.DisconnectIfNecessary(wasConnected);
			// OK covers both completed writes and the skipped case of a missing or unconnected
			// device.
			return result;
		}

		/// <summary>
		/// Set the start and stop trigger sources of a digital out channel for PELTAVIK
		/// </summary>
		public DeviceTools.DeviceResult SetPeltavikDigitalOutStartStopTriggerSource(
			int digitalOutChannel,
			DeviceTools.EnPeltavikDigitalSource startTriggerSource,
			DeviceTools.EnPeltavikDigitalSource stopTriggerSource,
			int bitNumberOffset
			)
		{
			// PELTAVIK start/stop setter. Its steps and result rules match the other start/stop
			// setters.
			DeviceTools.DeviceResult result = DeviceTools.DeviceResult.CreateOkResult();
			// The flag is passed to DisconnectIfNecessary once, at the end.
			bool wasConnected = dataSource.ConnectIfNecessary();
			// A missing or unconnected device leaves the result OK.
			if ((dataSource.meaDevice != null) && (dataSource.meaDevice.IsConnected()))
			{
				// Converted with the PELTAVIK table before the try, so an unmappable value is
				// handled by the converter and not by the catch.
				DigitalSource<PELTAVIK_DACQDigitalSourceEnumNet> startSource = new DigitalSource<PELTAVIK_DACQDigitalSourceEnumNet>(enumPeltavikToPeltavikSource(startTriggerSource));
				// Start and stop use independent conversions. Example: WordChange for start and
				// Software for stop give those same driver names on the two targets.
				DigitalSource<PELTAVIK_DACQDigitalSourceEnumNet> stopSource = new DigitalSource<PELTAVIK_DACQDigitalSourceEnumNet>(enumPeltavikToPeltavikSource(stopTriggerSource));
				// The start write comes first. A failure on the stop write leaves the start write
				// in place.
				try
				{
					((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStartChannel, digitalOutChannel, startSource, bitNumberOffset);
					((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStopChannel, digitalOutChannel, stopSource, bitNumberOffset);
				}
				catch (CUsbExceptionNet exc)
				{
					// Covers a failure in either of the two writes.
					result = DeviceTools.DeviceResult.CreateFailResult("Error SetPeltavikDigitalOutStartStopTriggerSource: " + exc.Message);
				}
			}
			// Runs with this call's flag after the writes or after a caught failure.
			dataSource.DisconnectIfNecessary(wasConnected);
			// A missing or unconnected device gives OK here.
			return result;
		}

		/// <summary>
		/// Set the start and stop trigger sources of a digital out channel for MEA2100_256
		/// </summary>
		public DeviceTools.DeviceResult SetMea2100_256_DigitalOutStartStopTriggerSource(
			int digitalOutChannel,
			DeviceTools.EnMea2100_256_DigitalSource startTriggerSource,
			DeviceTools.EnMea2100_256_DigitalSource stopTriggerSource,
			int bitNumberOffset
			)
		{
			// MEA2100_256 start/stop setter with the same two-write order.
			DeviceTools.DeviceResult result = DeviceTools.DeviceResult.CreateOkResult();
			// Flag for the matching DisconnectIfNecessary call below.
			bool wasConnected = dataSource.ConnectIfNecessary();
			// A missing or unconnected device leaves the result OK.
			if ((dataSource.meaDevice != null) && (dataSource.meaDevice.IsConnected()))
			{
				// Example: Sideband12Low for start becomes
				// MEA2100_256DigitalSourceEnumNet.Sideband12Low. The ME2100 table ends its
				// Sideband cases at index 11.
				DigitalSource<MEA2100_256DigitalSourceEnumNet> startSource = new DigitalSource<MEA2100_256DigitalSourceEnumNet>(enumMeaToMea2100_256Source(startTriggerSource));
				// Stop conversion runs even if the start value needed the fallback; both values
				// are ready before the first driver call.
				DigitalSource<MEA2100_256DigitalSourceEnumNet> stopSource = new DigitalSource<MEA2100_256DigitalSourceEnumNet>(enumMeaToMea2100_256Source(stopTriggerSource));
				// The start write comes first. A failure on the stop write leaves the start write
				// in place.
				try
				{
					((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStartChannel, digitalOutChannel, startSource, bitNumberOffset);
					((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStopChannel, digitalOutChannel, stopSource, bitNumberOffset);
				}
				catch (CUsbExceptionNet exc)
				{
					// The message names this method and carries the driver text; the exception is
					// not rethrown.
					result = DeviceTools.DeviceResult.CreateFailResult("Error SetMea2100_256_DigitalOutStartStopTriggerSource: " + exc.Message);
				}
			}
			// The disconnect step uses the flag from ConnectIfNecessary, not the device state at
			// this point.
			dataSource.DisconnectIfNecessary(wasConnected);
			// Driver failures are the only failures this method reports.
			return result;
		}

		/// <summary>
		/// Set the start and stop trigger sources of a digital out channel for W2100
		/// </summary>
		public DeviceTools.DeviceResult SetW2100DigitalOutStartStopTriggerSource(
			int digitalOutChannel,
			DeviceTools.EnW2100DigitalSource startTriggerSource,
			DeviceTools.EnW2100DigitalSource stopTriggerSource,
			int bitNumberOffset
			)
		{
			// W2100 start/stop setter with the same order: start target first, stop target second.
			DeviceTools.DeviceResult result = DeviceTools.DeviceResult.CreateOkResult();
			// The flag is used once, at the disconnect step.
			bool wasConnected = dataSource.ConnectIfNecessary();
			// A missing or unconnected device leaves the result OK.
			if ((dataSource.meaDevice != null) && (dataSource.meaDevice.IsConnected()))
			{
				// Example: Dig0TriggerRising for start becomes
				// W2100DigitalSourceEnumNet.Dig0TriggerRising. The W2100 table has the Dig0
				// trigger cases but no Trigger or Sideband cases.
				DigitalSource<W2100DigitalSourceEnumNet> startSource = new DigitalSource<W2100DigitalSourceEnumNet>(enumW2100ToW2100Source(startTriggerSource));
				// The stop source uses the same W2100 converter and the same fallback rule.
				DigitalSource<W2100DigitalSourceEnumNet> stopSource = new DigitalSource<W2100DigitalSourceEnumNet>(enumW2100ToW2100Source(stopTriggerSource));
				// The start write comes first. A failure on the stop write leaves the start write
				// in place.
				try
				{
					((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStartChannel, digitalOutChannel, startSource, bitNumberOffset);
					((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStopChannel, digitalOutChannel, stopSource, bitNumberOffset);
				}
				catch (CUsbExceptionNet exc)
				{
					// A single message for both writes; the catch does not record which call
					// threw.
					result = DeviceTools.DeviceResult.CreateFailResult("Error SetW2100DigitalOutStartStopTriggerSource: " + exc.Message);
				}
			}
			// Runs on each return path reached without an uncaught exception.
			dataSource.DisconnectIfNecessary(wasConnected);
			// Returns OK for a missing or unconnected device as well as for two completed writes.
			return result;
		}

		/// <summary>
		/// Start or stop the common (global) stimulation of the selected digital out channel
		/// </summary>
		public DeviceTools.DeviceResult SetMea2100DigitalOutStimulatorStartStop(int digitalOutChannel, bool start, Func<bool> connect, Action<bool> disconnect)
		{
			// The result only turns into a failure when the driver throws. A missing or
			// unconnected device gives OK with nothing pulsed.
			DeviceTools.DeviceResult result = DeviceTools.DeviceResult.CreateOkResult();
			// Connection is left to the caller's delegates here, not to
			// dataSource.ConnectIfNecessary. The check below still reads dataSource.meaDevice, so
			// connect must act on that same device for any write to happen. Its return value goes
			// to disconnect unchanged.
			bool wasConnected = connect();
			// If the device is missing or still not connected after connect(), nothing is sent and
			// the result stays OK.
			if ((dataSource.meaDevice != null) && (dataSource.meaDevice.IsConnected()))
			{
				// If any call in this block throws, the later writes are skipped. The channel can
				// then be left on a temporary edge source instead of the saved one, and the result
				// carries the exception message.
				try
				{
					// Start goes rising, then falling. Stop, below, uses the reverse order:
					// falling, then rising. The pulse always ends on the opposite edge from the
					// one it began with.
					if (start)
					{
						// The current source and offset are read first so the channel can be
						// returned to exactly this setting after the pulse.
						DigitalSource<MEA2100DigitalSourceEnumNet> oldSource;
						// Filled by GetDigitalSource together with oldSource. The temporary edge
						// writes use offset 0, so this saved value is the only way the original
						// offset comes back. Example: a start target on Timer with offset 4 goes
						// to Dig0TriggerRising/0, then Dig0TriggerFalling/0, then back to Timer/4.
						int oldBitNumberOffset;
						((CBranelorUsbDacqNet)dataSource.meaDevice).GetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStartChannel, digitalOutChannel, out oldSource, out oldBitNumberOffset);
						// start:
						((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStartChannel, digitalOutChannel, new DigitalSource<MEA2100DigitalSourceEnumNet>(MEA2100DigitalSourceEnumNet.Dig0TriggerRising), 0);
						// One millisecond between writes, so each temporary source is applied
						// before the next one replaces it.
						System.Threading.Thread.Sleep(1);
						((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStartChannel, digitalOutChannel, new DigitalSource<MEA2100DigitalSourceEnumNet>(MEA2100DigitalSourceEnumNet.Dig0TriggerFalling), 0);
						// Second pause, after the falling-edge source and before the restore. The
						// actual pause of Thread.Sleep(1) depends on the system timer resolution
						// and can be longer than 1 ms. The sequence blocks the calling thread for
						// both pauses plus the four driver calls.
						System.Threading.Thread.Sleep(1);
						((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStartChannel, digitalOutChannel, oldSource, oldBitNumberOffset);                        // reset the old conditions
					}
					else
					{
						// Stop works on the stop-channel target only. The start-channel setting is
						// not touched.
						DigitalSource<MEA2100DigitalSourceEnumNet> oldSource;
						// Saved from the stop-channel target, and later written back to that same
						// target.
						int oldBitNumberOffset;
						((CBranelorUsbDacqNet)dataSource.meaDevice).GetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStopChannel, digitalOutChannel, out oldSource, out oldBitNumberOffset);
						// stop:
						((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStopChannel, digitalOutChannel, new DigitalSource<MEA2100DigitalSourceEnumNet>(MEA2100DigitalSourceEnumNet.Dig0TriggerFalling), 0);
						// Pause between the falling and rising temporary sources on the stop
						// target.
						System.Threading.Thread.Sleep(1);
						((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStopChannel, digitalOutChannel, new DigitalSource<MEA2100DigitalSourceEnumNet>(MEA2100DigitalSourceEnumNet.Dig0TriggerRising), 0);
						// Pause before the stop target gets its saved source and offset back.
						System.Threading.Thread.Sleep(1);
						((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStopChannel, digitalOutChannel, oldSource, oldBitNumberOffset);                        // reset the old conditions
					}
				}
				catch (CUsbExceptionNet exc)
				{
					// The failure may come from the read, from either temporary write, or from the
					// restore write. The message does not say which.
					result = DeviceTools.DeviceResult.CreateFailResult("Error SetMea2100DigitalOutStimulatorStartStop: " + exc.Message);
				}
			}
			// disconnect runs on every path that returns, including after a caught driver
			// exception. Exceptions of other types are not caught and skip it.
			disconnect(wasConnected);
			// The result is returned after the caller's disconnect delegate has run.
			return result;
		}

		/// <summary>
		/// Start or stop the common (global) stimulation of the selected digital out channel
		/// </summary>
		public DeviceTools.DeviceResult SetMea2100_256_DigitalOutStimulatorStartStop(int digitalOutChannel, bool start, Func<bool> connect, Action<bool> disconnect)
		{
			// MEA2100_256 stimulator pulse. It has the same read, two temporary writes and restore
			// as the MEA2100 version, with edge sources in place of Dig0 triggers.
			DeviceTools.DeviceResult result = DeviceTools.DeviceResult.CreateOkResult();
			// The caller-supplied connect replaces ConnectIfNecessary. Its flag goes only to the
			// disconnect delegate.
			bool wasConnected = connect();
			// With no connected device nothing is written and the result stays OK.
			if ((dataSource.meaDevice != null) && (dataSource.meaDevice.IsConnected()))
			{
				// If any call in this block throws, the channel can stay on a temporary edge
				// source. The restore write is skipped.
				try
				{
					// Start goes positive edge, then negative edge. Stop goes negative, then
					// positive. The saved setting is restored last in both cases.
					if (start)
					{
						// Receives the start target's current source before the temporary writes
						// change it.
						DigitalSource<MEA2100_256DigitalSourceEnumNet> oldSource;
						// Saved offset, restored together with oldSource. Example: a saved
						// BuiltInClock/2 ends as BuiltInClock/2 after the PositiveEdgeD1/0 and
						// NegativeEdgeD1/0 writes.
						int oldBitNumberOffset;
						((CBranelorUsbDacqNet)dataSource.meaDevice).GetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStartChannel, digitalOutChannel, out oldSource, out oldBitNumberOffset);
						// start:
						((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStartChannel, digitalOutChannel, new DigitalSource<MEA2100_256DigitalSourceEnumNet>(MEA2100_256DigitalSourceEnumNet.PositiveEdgeD1), 0);
						// Pause after the positive-edge source, before the negative-edge source
						// replaces it.
						System.Threading.Thread.Sleep(1);
						((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStartChannel, digitalOutChannel, new DigitalSource<MEA2100_256DigitalSourceEnumNet>(MEA2100_256DigitalSourceEnumNet.NegativeEdgeD1), 0);
						// Pause before the restore write on the start target.
						System.Threading.Thread.Sleep(1);
						((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStartChannel, digitalOutChannel, oldSource, oldBitNumberOffset);                        // reset the old conditions
					}
					else
					{
						// Holds the stop target's source. The start target is neither read nor
						// written on this branch.
						DigitalSource<MEA2100_256DigitalSourceEnumNet> oldSource;
						// Offset read from the stop target and written back with oldSource at the
						// end.
						int oldBitNumberOffset;
						((CBranelorUsbDacqNet)dataSource.meaDevice).GetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStopChannel, digitalOutChannel, out oldSource, out oldBitNumberOffset);
						// stop:
						((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStopChannel, digitalOutChannel, new DigitalSource<MEA2100_256DigitalSourceEnumNet>(MEA2100_256DigitalSourceEnumNet.NegativeEdgeD1), 0);
						// Pause after the negative-edge source on the stop target.
						System.Threading.Thread.Sleep(1);
						((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStopChannel, digitalOutChannel, new DigitalSource<MEA2100_256DigitalSourceEnumNet>(MEA2100_256DigitalSourceEnumNet.PositiveEdgeD1), 0);
						// Pause before the stop target gets its saved setting back.
						System.Threading.Thread.Sleep(1);
						((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStopChannel, digitalOutChannel, oldSource, oldBitNumberOffset);                        // reset the old conditions
					}
				}
				catch (CUsbExceptionNet exc)
				{
					// A caught failure can leave the target on a temporary edge source; the
					// message does not say which step failed.
					result = DeviceTools.DeviceResult.CreateFailResult("Error SetMea2100_256_DigitalOutStimulatorStartStop: " + exc.Message);
				}
			}
			// Called with the connect delegate's flag on every path without an uncaught exception.
			disconnect(wasConnected);
			// OK also covers the case where no connected device was found and nothing was written.
			return result;
		}

		/// <summary>
		/// Start or stop the common (global) stimulation of the selected digital out channel
		/// </summary>
		public DeviceTools.DeviceResult SetMe2100DigitalOutStimulatorStartStop(int digitalOutChannel, bool start, Func<bool> connect, Action<bool> disconnect)
		{
			// ME2100 stimulator pulse. It works with SCU edge sources on the start or stop target
			// of one channel.
			DeviceTools.DeviceResult result = DeviceTools.DeviceResult.CreateOkResult();
			// The connection comes from the caller's delegate; its flag is only passed back to
			// disconnect.
			bool wasConnected = connect();
			// Reads dataSource.meaDevice after connect(). Nothing is sent and OK is returned when
			// this fails, with no "Device is not connected" message.
			if ((dataSource.meaDevice != null) && (dataSource.meaDevice.IsConnected()))
			{
				// A throw in the middle of the sequence skips the restore write.
				try
				{
					// Start goes positive edge, then negative edge. Stop goes negative, then
					// positive. The previous source and offset are written back at the end.
					if (start)
					{
						// Source of the start target before the pulse, written back as the last
						// step.
						DigitalSource<SCUDigitalSourceEnumNet> oldSource;
						// The saved offset returns with the saved source; the temporary writes
						// below use offset 0.
						int oldBitNumberOffset;
						((CBranelorUsbDacqNet)dataSource.meaDevice).GetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStartChannel, digitalOutChannel, out oldSource, out oldBitNumberOffset);
						// start:
						((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStartChannel, digitalOutChannel, new DigitalSource<SCUDigitalSourceEnumNet>(SCUDigitalSourceEnumNet.PositiveEdgeD1), 0);
						// Pause after SCU PositiveEdgeD1, before SCU NegativeEdgeD1 replaces it.
						System.Threading.Thread.Sleep(1);
						((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStartChannel, digitalOutChannel, new DigitalSource<SCUDigitalSourceEnumNet>(SCUDigitalSourceEnumNet.NegativeEdgeD1), 0);
						// Pause before the start target is restored.
						System.Threading.Thread.Sleep(1);
						((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStartChannel, digitalOutChannel, oldSource, oldBitNumberOffset);                        // reset the old conditions
					}
					else
					{
						// Stop branch: saves the stop target's current source. The start target
						// stays as it is.
						DigitalSource<SCUDigitalSourceEnumNet> oldSource;
						// Offset from the stop target, written back in the restore step.
						int oldBitNumberOffset;
						((CBranelorUsbDacqNet)dataSource.meaDevice).GetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStopChannel, digitalOutChannel, out oldSource, out oldBitNumberOffset);
						// stop:
						((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStopChannel, digitalOutChannel, new DigitalSource<SCUDigitalSourceEnumNet>(SCUDigitalSourceEnumNet.NegativeEdgeD1), 0);
						// Pause after the negative-edge source on the stop target.
						System.Threading.Thread.Sleep(1);
						((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStopChannel, digitalOutChannel, new DigitalSource<SCUDigitalSourceEnumNet>(SCUDigitalSourceEnumNet.PositiveEdgeD1), 0);
						// Pause before restoring the stop target.
						System.Threading.Thread.Sleep(1);
						((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStopChannel, digitalOutChannel, oldSource, oldBitNumberOffset);                        // reset the old conditions
					}
				}
				catch (CUsbExceptionNet exc)
				{
					// Any of the four driver calls in the chosen branch can end up here.
					result = DeviceTools.DeviceResult.CreateFailResult("Error SetMe2100DigitalOutStimulatorStartStop: " + exc.Message);
				}
			}
			// Runs the caller's disconnect with the flag from connect, after success or a caught
			// driver failure.
			disconnect(wasConnected);
			// OK does not show whether a pulse was sent or skipped for lack of a device.
			return result;
		}

		/// <summary>
		/// Start or stop the common (global) stimulation of the selected digital out channel
		/// </summary>
		public DeviceTools.DeviceResult SetW2100DigitalOutStimulatorStartStop(int digitalOutChannel, bool start, Func<bool> connect, Action<bool> disconnect)
		{
			// W2100 stimulator pulse. It uses the W2100 Dig0 trigger sources, the same names the
			// MEA2100 version uses.
			DeviceTools.DeviceResult result = DeviceTools.DeviceResult.CreateOkResult();
			// The flag from the caller's connect goes to the caller's disconnect unchanged.
			bool wasConnected = connect();
			// Without a present, connected device the whole pulse is skipped and OK is returned.
			if ((dataSource.meaDevice != null) && (dataSource.meaDevice.IsConnected()))
			{
				// A throw in the middle of the sequence skips the restore write.
				try
				{
					// Start goes rising, then falling. Stop goes falling, then rising. The saved
					// setting is restored last.
					if (start)
					{
						// Saved source of the start target, written back after the two temporary
						// triggers.
						DigitalSource<W2100DigitalSourceEnumNet> oldSource;
						// Saved offset. Example: DigitalInBit5/1 on the start target ends as
						// DigitalInBit5/1 after Dig0TriggerRising/0 and Dig0TriggerFalling/0.
						int oldBitNumberOffset;
						((CBranelorUsbDacqNet)dataSource.meaDevice).GetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStartChannel, digitalOutChannel, out oldSource, out oldBitNumberOffset);
						// start:
						((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStartChannel, digitalOutChannel, new DigitalSource<W2100DigitalSourceEnumNet>(W2100DigitalSourceEnumNet.Dig0TriggerRising), 0);
						// Pause between the rising and falling temporary sources.
						System.Threading.Thread.Sleep(1);
						((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStartChannel, digitalOutChannel, new DigitalSource<W2100DigitalSourceEnumNet>(W2100DigitalSourceEnumNet.Dig0TriggerFalling), 0);
						// Pause before the start target is restored.
						System.Threading.Thread.Sleep(1);
						((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStartChannel, digitalOutChannel, oldSource, oldBitNumberOffset);                        // reset the old conditions
					}
					else
					{
						// Stop branch: only the stop target is read and written.
						DigitalSource<W2100DigitalSourceEnumNet> oldSource;
						// Offset of the stop target, restored with oldSource.
						int oldBitNumberOffset;
						((CBranelorUsbDacqNet)dataSource.meaDevice).GetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStopChannel, digitalOutChannel, out oldSource, out oldBitNumberOffset);
						// stop:
						((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStopChannel, digitalOutChannel, new DigitalSource<W2100DigitalSourceEnumNet>(W2100DigitalSourceEnumNet.Dig0TriggerFalling), 0);
						// Pause after Dig0TriggerFalling on the stop target.
						System.Threading.Thread.Sleep(1);
						((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStopChannel, digitalOutChannel, new DigitalSource<W2100DigitalSourceEnumNet>(W2100DigitalSourceEnumNet.Dig0TriggerRising), 0);
						// Pause before the stop target is restored.
						System.Threading.Thread.Sleep(1);
						((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalSource(DigitalTargetEnumNet.BranelorUsbDigitalTargetDigtalOutStopChannel, digitalOutChannel, oldSource, oldBitNumberOffset);                        // reset the old conditions
					}
				}
				catch (CUsbExceptionNet exc)
				{
					// The driver message is kept as text; the exception is not rethrown.
					result = DeviceTools.DeviceResult.CreateFailResult("Error SetMea2100DigitalOutStimulatorStartStop: " + exc.Message);
				}
			}
			// Called on every path that reaches the end, with the flag from connect.
			disconnect(wasConnected);
			// Only a caught driver exception makes this a failure.
			return result;
		}

		/// <summary>
		/// Set the global repeat of a digital out channel for ME2100
		/// </summary>
		public DeviceTools.DeviceResult SetMe2100DigitalOutGlobalRepeat(int digitalOutChannel, bool globalRepeat)
		{
			// Every device family goes through the same setGlobalRepeat. These wrappers differ
			// only in name.
			return setGlobalRepeat(digitalOutChannel, globalRepeat);
		}
		/// <summary>
		/// Set the global repeat of a digital out channel for MEA2100
		/// </summary>
		public DeviceTools.DeviceResult SetMea2100DigitalOutGlobalRepeat(int digitalOutChannel, bool globalRepeat)
		{
			// Same call as the other wrappers. The device family is not passed on, so the repeat
			// setting is sent the same way for every family.
			return setGlobalRepeat(digitalOutChannel, globalRepeat);
		}
		/// <summary>
		/// Set the global repeat of a digital out channel for PELTAVIK
		/// </summary>
		public DeviceTools.DeviceResult SetPeltavikDigitalOutGlobalRepeat(int digitalOutChannel, bool globalRepeat)
		{
			// PELTAVIK wrapper; it returns setGlobalRepeat's result unchanged.
			return setGlobalRepeat(digitalOutChannel, globalRepeat);
		}
		/// <summary>
		/// Set the global repeat of a digital out channel for MEA2100_256
		/// </summary>
		public DeviceTools.DeviceResult SetMea2100_256_DigitalOutGlobalRepeat(int digitalOutChannel, bool globalRepeat)
		{
			// MEA2100_256 wrapper; the channel and flag are forwarded as given, with no range
			// check here.
			return setGlobalRepeat(digitalOutChannel, globalRepeat);
		}
		/// <summary>
		/// Set the global repeat of a digital out channel for W2100
		/// </summary>
		public DeviceTools.DeviceResult SetW2100DigitalOutGlobalRepeat(int digitalOutChannel, bool globalRepeat)
		{
			// W2100 wrapper; the same shared helper and the same result rules.
			return setGlobalRepeat(digitalOutChannel, globalRepeat);
		}

		/// <summary>
		/// Sets whether the stimulus of the digital out channel repeats for as long as the
		/// stimulation runs.
		/// </summary>
		private DeviceTools.DeviceResult setGlobalRepeat(int digitalOutChannel, bool globalRepeat)
		{
			// Same result rules as the single-source setters: OK unless the device is present but
			// unconnected, or the driver throws.
			DeviceTools.DeviceResult result = DeviceTools.DeviceResult.CreateOkResult();
			// The flag is handed back to DisconnectIfNecessary at the end and used nowhere else.
			bool wasConnected = dataSource.ConnectIfNecessary();
			// A null device skips the write and leaves the result OK.
			if (dataSource.meaDevice != null)
			{
				// Connection is read from the device after the connect attempt; an unconnected
				// device gives a failure result.
				if (dataSource.meaDevice.IsConnected())
				{
					// The cast and SetDigitalOutGlobalRepeat share one try. Only CUsbExceptionNet
					// is caught, so an InvalidCastException leaves the method before the
					// disconnect step.
					try
					{
						((CBranelorUsbDacqNet)dataSource.meaDevice).SetDigitalOutGlobalRepeat(digitalOutChannel, globalRepeat);
					}
					catch (CUsbExceptionNet exc)
					{
						// The message names the helper, not the public wrapper that was called, so
						// all five families produce the same prefix.
						result = DeviceTools.DeviceResult.CreateFailResult("Error setGlobalRepeat: " + exc.Message);
					}
				}
				else
				{
					// Same failure text as in the source setters.
					result = DeviceTools.DeviceResult.CreateFailResult("Device is not connected");
				}
			}
			// Runs after the write, after a caught failure, after the unconnected branch, and for
			// a null device.
			dataSource.DisconnectIfNecessary(wasConnected);
			// Each global-repeat wrapper returns this value as is.
			return result;
		}
		#endregion

		#region Enum converters
		/// <summary>
		/// Maps the caller-side MEA2100 source enum onto the driver's enum, one name to the same
		/// name. Both tables must list a member before it can be used.
		/// </summary>
		private MEA2100DigitalSourceEnumNet EnumMeaToMea2100Source(DeviceTools.EnMea2100DigitalSource source)
		{
			// The switch is tried first; the parse and fallback below run only when no case
			// returned.
			switch (source)
			{
				// The driver value comes from the switch, not from a numeric cast, so the two
				// enums may number their members differently.
				case DeviceTools.EnMea2100DigitalSource.OpenEnded:
					// Each case returns at once, so case order has no effect on the result.
					return MEA2100DigitalSourceEnumNet.OpenEnded;
				case DeviceTools.EnMea2100DigitalSource.BuiltInClock:
					// BuiltInClock maps to the driver value of the same name, like every case
					// except DigitalIn.
					return MEA2100DigitalSourceEnumNet.BuiltInClock;
				// The generic DigitalIn has no driver value of its own and goes to bit 0, the same
				// as DigitalInBit0. The actual bit then comes from the bitNumberOffset passed next
				// to the source.
				case DeviceTools.EnMea2100DigitalSource.DigitalIn:
					return MEA2100DigitalSourceEnumNet.DigitalInBit0;
				case DeviceTools.EnMea2100DigitalSource.DigitalInBit0:
					// Two caller values end on this driver value: DigitalIn above and
					// DigitalInBit0 here.
					return MEA2100DigitalSourceEnumNet.DigitalInBit0;
				case DeviceTools.EnMea2100DigitalSource.DigitalInBit1:
					return MEA2100DigitalSourceEnumNet.DigitalInBit1;
				case DeviceTools.EnMea2100DigitalSource.DigitalInBit2:
					return MEA2100DigitalSourceEnumNet.DigitalInBit2;
				case DeviceTools.EnMea2100DigitalSource.DigitalInBit3:
					return MEA2100DigitalSourceEnumNet.DigitalInBit3;
				case DeviceTools.EnMea2100DigitalSource.DigitalInBit4:
					return MEA2100DigitalSourceEnumNet.DigitalInBit4;
				case DeviceTools.EnMea2100DigitalSource.DigitalInBit5:
					return MEA2100DigitalSourceEnumNet.DigitalInBit5;
				case DeviceTools.EnMea2100DigitalSource.DigitalInBit6:
					return MEA2100DigitalSourceEnumNet.DigitalInBit6;
				case DeviceTools.EnMea2100DigitalSource.DigitalInBit7:
					return MEA2100DigitalSourceEnumNet.DigitalInBit7;
				case DeviceTools.EnMea2100DigitalSource.DigitalInBit8:
					return MEA2100DigitalSourceEnumNet.DigitalInBit8;
				case DeviceTools.EnMea2100DigitalSource.DigitalInBit9:
					return MEA2100DigitalSourceEnumNet.DigitalInBit9;
				case DeviceTools.EnMea2100DigitalSource.DigitalInBit10:
					return MEA2100DigitalSourceEnumNet.DigitalInBit10;
				case DeviceTools.EnMea2100DigitalSource.DigitalInBit11:
					return MEA2100DigitalSourceEnumNet.DigitalInBit11;
				case DeviceTools.EnMea2100DigitalSource.DigitalInBit12:
					return MEA2100DigitalSourceEnumNet.DigitalInBit12;
				case DeviceTools.EnMea2100DigitalSource.DigitalInBit13:
					return MEA2100DigitalSourceEnumNet.DigitalInBit13;
				case DeviceTools.EnMea2100DigitalSource.DigitalInBit14:
					return MEA2100DigitalSourceEnumNet.DigitalInBit14;
				case DeviceTools.EnMea2100DigitalSource.DigitalInBit15:
					return MEA2100DigitalSourceEnumNet.DigitalInBit15;
				case DeviceTools.EnMea2100DigitalSource.DigitalInBit16:
					return MEA2100DigitalSourceEnumNet.DigitalInBit16;
				case DeviceTools.EnMea2100DigitalSource.DigitalInBit17:
					return MEA2100DigitalSourceEnumNet.DigitalInBit17;
				case DeviceTools.EnMea2100DigitalSource.DigitalInBit18:
					return MEA2100DigitalSourceEnumNet.DigitalInBit18;
				case DeviceTools.EnMea2100DigitalSource.DigitalInBit19:
					return MEA2100DigitalSourceEnumNet.DigitalInBit19;
				case DeviceTools.EnMea2100DigitalSource.DigitalInBit20:
					return MEA2100DigitalSourceEnumNet.DigitalInBit20;
				case DeviceTools.EnMea2100DigitalSource.DigitalInBit21:
					return MEA2100DigitalSourceEnumNet.DigitalInBit21;
				case DeviceTools.EnMea2100DigitalSource.DigitalInBit22:
					return MEA2100DigitalSourceEnumNet.DigitalInBit22;
				case DeviceTools.EnMea2100DigitalSource.DigitalInBit23:
					return MEA2100DigitalSourceEnumNet.DigitalInBit23;
				case DeviceTools.EnMea2100DigitalSource.DigitalInBit24:
					return MEA2100DigitalSourceEnumNet.DigitalInBit24;
				case DeviceTools.EnMea2100DigitalSource.DigitalInBit25:
					return MEA2100DigitalSourceEnumNet.DigitalInBit25;
				case DeviceTools.EnMea2100DigitalSource.DigitalInBit26:
					return MEA2100DigitalSourceEnumNet.DigitalInBit26;
				case DeviceTools.EnMea2100DigitalSource.DigitalInBit27:
					return MEA2100DigitalSourceEnumNet.DigitalInBit27;
				case DeviceTools.EnMea2100DigitalSource.DigitalInBit28:
					return MEA2100DigitalSourceEnumNet.DigitalInBit28;
				case DeviceTools.EnMea2100DigitalSource.DigitalInBit29:
					return MEA2100DigitalSourceEnumNet.DigitalInBit29;
				case DeviceTools.EnMea2100DigitalSource.DigitalInBit30:
					return MEA2100DigitalSourceEnumNet.DigitalInBit30;
				case DeviceTools.EnMea2100DigitalSource.DigitalInBit31:
					// Bits 0 to 31 follow one pattern: caller bit n maps to driver bit n.
					return MEA2100DigitalSourceEnumNet.DigitalInBit31;
				case DeviceTools.EnMea2100DigitalSource.DigitalInBit32:
					// This table goes one bit further than the PELTAVIK, MEA2100_256 and ME2100
					// tables, which stop at bit 31.
					return MEA2100DigitalSourceEnumNet.DigitalInBit32;
				case DeviceTools.EnMea2100DigitalSource.BitportChange:
					// BitportChange is present in all five converters.
					return MEA2100DigitalSourceEnumNet.BitportChange;
				case DeviceTools.EnMea2100DigitalSource.Trigger0High:
					// The High group covers Trigger0 to Trigger5 and then Sideband0 to Sideband5.
					// The Low group below repeats the same indices.
					return MEA2100DigitalSourceEnumNet.Trigger0High;
				case DeviceTools.EnMea2100DigitalSource.Trigger1High:
					return MEA2100DigitalSourceEnumNet.Trigger1High;
				case DeviceTools.EnMea2100DigitalSource.Trigger2High:
					return MEA2100DigitalSourceEnumNet.Trigger2High;
				case DeviceTools.EnMea2100DigitalSource.Trigger3High:
					return MEA2100DigitalSourceEnumNet.Trigger3High;
				case DeviceTools.EnMea2100DigitalSource.Trigger4High:
					return MEA2100DigitalSourceEnumNet.Trigger4High;
				case DeviceTools.EnMea2100DigitalSource.Trigger5High:
					return MEA2100DigitalSourceEnumNet.Trigger5High;
				case DeviceTools.EnMea2100DigitalSource.Sideband0High:
					return MEA2100DigitalSourceEnumNet.Sideband0High;
				case DeviceTools.EnMea2100DigitalSource.Sideband1High:
					return MEA2100DigitalSourceEnumNet.Sideband1High;
				case DeviceTools.EnMea2100DigitalSource.Sideband2High:
					return MEA2100DigitalSourceEnumNet.Sideband2High;
				case DeviceTools.EnMea2100DigitalSource.Sideband3High:
					return MEA2100DigitalSourceEnumNet.Sideband3High;
				case DeviceTools.EnMea2100DigitalSource.Sideband4High:
					return MEA2100DigitalSourceEnumNet.Sideband4High;
				case DeviceTools.EnMea2100DigitalSource.Sideband5High:
					return MEA2100DigitalSourceEnumNet.Sideband5High;
				case DeviceTools.EnMea2100DigitalSource.Trigger0Low:
					// Low cases mirror the High cases index for index. Example: Trigger4Low maps
					// to Trigger4Low.
					return MEA2100DigitalSourceEnumNet.Trigger0Low;
				case DeviceTools.EnMea2100DigitalSource.Trigger1Low:
					return MEA2100DigitalSourceEnumNet.Trigger1Low;
				case DeviceTools.EnMea2100DigitalSource.Trigger2Low:
					return MEA2100DigitalSourceEnumNet.Trigger2Low;
				case DeviceTools.EnMea2100DigitalSource.Trigger3Low:
					return MEA2100DigitalSourceEnumNet.Trigger3Low;
				case DeviceTools.EnMea2100DigitalSource.Trigger4Low:
					return MEA2100DigitalSourceEnumNet.Trigger4Low;
				case DeviceTools.EnMea2100DigitalSource.Trigger5Low:
					return MEA2100DigitalSourceEnumNet.Trigger5Low;
				case DeviceTools.EnMea2100DigitalSource.Sideband0Low:
					return MEA2100DigitalSourceEnumNet.Sideband0Low;
				case DeviceTools.EnMea2100DigitalSource.Sideband1Low:
					return MEA2100DigitalSourceEnumNet.Sideband1Low;
				case DeviceTools.EnMea2100DigitalSource.Sideband2Low:
					return MEA2100DigitalSourceEnumNet.Sideband2Low;
				case DeviceTools.EnMea2100DigitalSource.Sideband3Low:
					return MEA2100DigitalSourceEnumNet.Sideband3Low;
				case DeviceTools.EnMea2100DigitalSource.Sideband4Low:
					return MEA2100DigitalSourceEnumNet.Sideband4Low;
				case DeviceTools.EnMea2100DigitalSource.Sideband5Low:
					return MEA2100DigitalSourceEnumNet.Sideband5Low;
				case DeviceTools.EnMea2100DigitalSource.Dig0TriggerFalling:
					// The two Dig0 trigger values are also the sources the MEA2100 stimulator
					// pulse writes.
					return MEA2100DigitalSourceEnumNet.Dig0TriggerFalling;
				case DeviceTools.EnMea2100DigitalSource.Dig0TriggerRising:
					// Dig0TriggerRising is also this converter's release-build fallback. The
					// fallback result therefore looks the same as a deliberate Dig0TriggerRising.
					return MEA2100DigitalSourceEnumNet.Dig0TriggerRising;
				case DeviceTools.EnMea2100DigitalSource.Timer:
					// Timer and Software appear in all five tables.
					return MEA2100DigitalSourceEnumNet.Timer;
				case DeviceTools.EnMea2100DigitalSource.Software:
					return MEA2100DigitalSourceEnumNet.Software;
				case DeviceTools.EnMea2100DigitalSource.External:
					// External appears in this table and in the ME2100 and W2100 tables, but not
					// in the PELTAVIK and MEA2100_256 tables.
					return MEA2100DigitalSourceEnumNet.External;
			}
			// A value without a case goes to the driver value of the same name where the driver has
			// one.
			if (Enum.TryParse(source.ToString(), out MEA2100DigitalSourceEnumNet sameName))
			{
				// A named caller value parses only if the driver enum has exactly that name. A
				// value with no name of its own formats as digits, such as "200". Enum.TryParse
				// accepts digits, so that value returns here as driver value 200 without reaching
				// the assert.
				return sameName;
			}

			// Only reached for a value the driver does not know. Debug builds stop here; release builds
			// go on with the fallback below.
			Debug.Assert(false);
			// Release-build fallback for an unmapped value: the channel is driven by the Dig0
			// rising trigger. The caller gets no error.
			return MEA2100DigitalSourceEnumNet.Dig0TriggerRising;
		}

		/// <summary>
		/// Maps the caller-side PELTAVIK source enum onto the driver's PELTAVIK enum, name for name. This
		/// table has WordChange and BothEdgesD1 and no Trigger or Sideband entries.
		/// </summary>
		private PELTAVIK_DACQDigitalSourceEnumNet enumPeltavikToPeltavikSource(DeviceTools.EnPeltavikDigitalSource source)
		{
			// Switch first, then the same-name parse, then the fallback, in that order.
			switch (source)
			{
				case DeviceTools.EnPeltavikDigitalSource.OpenEnded:
					// OpenEnded maps by name, as in every other table here.
					return PELTAVIK_DACQDigitalSourceEnumNet.OpenEnded;
				case DeviceTools.EnPeltavikDigitalSource.BuiltInClock:
					return PELTAVIK_DACQDigitalSourceEnumNet.BuiltInClock;
				// DigitalIn falls back to bit 0, as in the other converters.
				case DeviceTools.EnPeltavikDigitalSource.DigitalIn:
					return PELTAVIK_DACQDigitalSourceEnumNet.DigitalInBit0;
				case DeviceTools.EnPeltavikDigitalSource.DigitalInBit0:
					// Same driver value as the DigitalIn case above; two caller inputs share it.
					return PELTAVIK_DACQDigitalSourceEnumNet.DigitalInBit0;
				case DeviceTools.EnPeltavikDigitalSource.DigitalInBit1:
					return PELTAVIK_DACQDigitalSourceEnumNet.DigitalInBit1;
				case DeviceTools.EnPeltavikDigitalSource.DigitalInBit2:
					return PELTAVIK_DACQDigitalSourceEnumNet.DigitalInBit2;
				case DeviceTools.EnPeltavikDigitalSource.DigitalInBit3:
					return PELTAVIK_DACQDigitalSourceEnumNet.DigitalInBit3;
				case DeviceTools.EnPeltavikDigitalSource.DigitalInBit4:
					return PELTAVIK_DACQDigitalSourceEnumNet.DigitalInBit4;
				case DeviceTools.EnPeltavikDigitalSource.DigitalInBit5:
					return PELTAVIK_DACQDigitalSourceEnumNet.DigitalInBit5;
				case DeviceTools.EnPeltavikDigitalSource.DigitalInBit6:
					return PELTAVIK_DACQDigitalSourceEnumNet.DigitalInBit6;
				case DeviceTools.EnPeltavikDigitalSource.DigitalInBit7:
					return PELTAVIK_DACQDigitalSourceEnumNet.DigitalInBit7;
				case DeviceTools.EnPeltavikDigitalSource.DigitalInBit8:
					return PELTAVIK_DACQDigitalSourceEnumNet.DigitalInBit8;
				case DeviceTools.EnPeltavikDigitalSource.DigitalInBit9:
					return PELTAVIK_DACQDigitalSourceEnumNet.DigitalInBit9;
				case DeviceTools.EnPeltavikDigitalSource.DigitalInBit10:
					return PELTAVIK_DACQDigitalSourceEnumNet.DigitalInBit10;
				case DeviceTools.EnPeltavikDigitalSource.DigitalInBit11:
					return PELTAVIK_DACQDigitalSourceEnumNet.DigitalInBit11;
				case DeviceTools.EnPeltavikDigitalSource.DigitalInBit12:
					return PELTAVIK_DACQDigitalSourceEnumNet.DigitalInBit12;
				case DeviceTools.EnPeltavikDigitalSource.DigitalInBit13:
					return PELTAVIK_DACQDigitalSourceEnumNet.DigitalInBit13;
				case DeviceTools.EnPeltavikDigitalSource.DigitalInBit14:
					return PELTAVIK_DACQDigitalSourceEnumNet.DigitalInBit14;
				case DeviceTools.EnPeltavikDigitalSource.DigitalInBit15:
					return PELTAVIK_DACQDigitalSourceEnumNet.DigitalInBit15;
				case DeviceTools.EnPeltavikDigitalSource.DigitalInBit16:
					return PELTAVIK_DACQDigitalSourceEnumNet.DigitalInBit16;
				case DeviceTools.EnPeltavikDigitalSource.DigitalInBit17:
					return PELTAVIK_DACQDigitalSourceEnumNet.DigitalInBit17;
				case DeviceTools.EnPeltavikDigitalSource.DigitalInBit18:
					return PELTAVIK_DACQDigitalSourceEnumNet.DigitalInBit18;
				case DeviceTools.EnPeltavikDigitalSource.DigitalInBit19:
					return PELTAVIK_DACQDigitalSourceEnumNet.DigitalInBit19;
				case DeviceTools.EnPeltavikDigitalSource.DigitalInBit20:
					return PELTAVIK_DACQDigitalSourceEnumNet.DigitalInBit20;
				case DeviceTools.EnPeltavikDigitalSource.DigitalInBit21:
					return PELTAVIK_DACQDigitalSourceEnumNet.DigitalInBit21;
				case DeviceTools.EnPeltavikDigitalSource.DigitalInBit22:
					return PELTAVIK_DACQDigitalSourceEnumNet.DigitalInBit22;
				case DeviceTools.EnPeltavikDigitalSource.DigitalInBit23:
					return PELTAVIK_DACQDigitalSourceEnumNet.DigitalInBit23;
				case DeviceTools.EnPeltavikDigitalSource.DigitalInBit24:
					return PELTAVIK_DACQDigitalSourceEnumNet.DigitalInBit24;
				case DeviceTools.EnPeltavikDigitalSource.DigitalInBit25:
					return PELTAVIK_DACQDigitalSourceEnumNet.DigitalInBit25;
				case DeviceTools.EnPeltavikDigitalSource.DigitalInBit26:
					return PELTAVIK_DACQDigitalSourceEnumNet.DigitalInBit26;
				case DeviceTools.EnPeltavikDigitalSource.DigitalInBit27:
					return PELTAVIK_DACQDigitalSourceEnumNet.DigitalInBit27;
				case DeviceTools.EnPeltavikDigitalSource.DigitalInBit28:
					return PELTAVIK_DACQDigitalSourceEnumNet.DigitalInBit28;
				case DeviceTools.EnPeltavikDigitalSource.DigitalInBit29:
					return PELTAVIK_DACQDigitalSourceEnumNet.DigitalInBit29;
				case DeviceTools.EnPeltavikDigitalSource.DigitalInBit30:
					return PELTAVIK_DACQDigitalSourceEnumNet.DigitalInBit30;
				case DeviceTools.EnPeltavikDigitalSource.DigitalInBit31:
					// Highest bit case in this table. A caller bit with no case goes through the
					// parse below.
					return PELTAVIK_DACQDigitalSourceEnumNet.DigitalInBit31;
				case DeviceTools.EnPeltavikDigitalSource.BitportChange:
					// Shared with every other table here.
					return PELTAVIK_DACQDigitalSourceEnumNet.BitportChange;
				case DeviceTools.EnPeltavikDigitalSource.WordChange:
					// WordChange appears here and in the MEA2100_256 and ME2100 tables, not in the
					// MEA2100 and W2100 tables.
					return PELTAVIK_DACQDigitalSourceEnumNet.WordChange;
				case DeviceTools.EnPeltavikDigitalSource.NegativeEdgeD1:
					// Edge sources on D1. The ME2100 and MEA2100_256 stimulator pulses write the
					// same-named values of their own enums.
					return PELTAVIK_DACQDigitalSourceEnumNet.NegativeEdgeD1;
				case DeviceTools.EnPeltavikDigitalSource.PositiveEdgeD1:
					// PositiveEdgeD1 is also this converter's fallback, so a fallback result
					// cannot be told apart from a requested PositiveEdgeD1.
					return PELTAVIK_DACQDigitalSourceEnumNet.PositiveEdgeD1;
				case DeviceTools.EnPeltavikDigitalSource.Timer:
					return PELTAVIK_DACQDigitalSourceEnumNet.Timer;
				case DeviceTools.EnPeltavikDigitalSource.Software:
					return PELTAVIK_DACQDigitalSourceEnumNet.Software;
				case DeviceTools.EnPeltavikDigitalSource.BothEdgesD1:
					// BothEdgesD1 appears here and in the MEA2100_256 table only.
					return PELTAVIK_DACQDigitalSourceEnumNet.BothEdgesD1;
			}
			// A value without a case goes to the driver value of the same name where the driver has
			// one.
			if (Enum.TryParse(source.ToString(), out PELTAVIK_DACQDigitalSourceEnumNet sameName))
			{
				// Returned for a caller value whose name, or number if it has no name, the driver
				// enum accepts.
				return sameName;
			}

			// Only reached for a value the driver does not know. Debug builds stop here; release builds
			// go on with the fallback below.
			Debug.Assert(false);
			// Release-build fallback for an unmapped value: positive edge on D1, with no error
			// returned.
			return PELTAVIK_DACQDigitalSourceEnumNet.PositiveEdgeD1;
		}

		/// <summary>
		/// Maps the caller-side MEA2100_256 source enum onto the driver's enum, name for name.
		/// Trigger and Sideband indices run from 0 to 17.
		/// </summary>
		private MEA2100_256DigitalSourceEnumNet enumMeaToMea2100_256Source(DeviceTools.EnMea2100_256_DigitalSource source)
		{
			// Switch first, then the same-name parse, then the fallback.
			switch (source)
			{
				case DeviceTools.EnMea2100_256_DigitalSource.OpenEnded:
					// Named one to one with the driver enum.
					return MEA2100_256DigitalSourceEnumNet.OpenEnded;
				case DeviceTools.EnMea2100_256_DigitalSource.BuiltInClock:
					return MEA2100_256DigitalSourceEnumNet.BuiltInClock;
				// DigitalIn falls back to bit 0, as in the other converters.
				case DeviceTools.EnMea2100_256_DigitalSource.DigitalIn:
					// DigitalIn and DigitalInBit0 both land on driver bit 0.
					return MEA2100_256DigitalSourceEnumNet.DigitalInBit0;
				case DeviceTools.EnMea2100_256_DigitalSource.DigitalInBit0:
					return MEA2100_256DigitalSourceEnumNet.DigitalInBit0;
				case DeviceTools.EnMea2100_256_DigitalSource.DigitalInBit1:
					return MEA2100_256DigitalSourceEnumNet.DigitalInBit1;
				case DeviceTools.EnMea2100_256_DigitalSource.DigitalInBit2:
					return MEA2100_256DigitalSourceEnumNet.DigitalInBit2;
				case DeviceTools.EnMea2100_256_DigitalSource.DigitalInBit3:
					return MEA2100_256DigitalSourceEnumNet.DigitalInBit3;
				case DeviceTools.EnMea2100_256_DigitalSource.DigitalInBit4:
					return MEA2100_256DigitalSourceEnumNet.DigitalInBit4;
				case DeviceTools.EnMea2100_256_DigitalSource.DigitalInBit5:
					return MEA2100_256DigitalSourceEnumNet.DigitalInBit5;
				case DeviceTools.EnMea2100_256_DigitalSource.DigitalInBit6:
					return MEA2100_256DigitalSourceEnumNet.DigitalInBit6;
				case DeviceTools.EnMea2100_256_DigitalSource.DigitalInBit7:
					return MEA2100_256DigitalSourceEnumNet.DigitalInBit7;
				case DeviceTools.EnMea2100_256_DigitalSource.DigitalInBit8:
					return MEA2100_256DigitalSourceEnumNet.DigitalInBit8;
				case DeviceTools.EnMea2100_256_DigitalSource.DigitalInBit9:
					return MEA2100_256DigitalSourceEnumNet.DigitalInBit9;
				case DeviceTools.EnMea2100_256_DigitalSource.DigitalInBit10:
					return MEA2100_256DigitalSourceEnumNet.DigitalInBit10;
				case DeviceTools.EnMea2100_256_DigitalSource.DigitalInBit11:
					return MEA2100_256DigitalSourceEnumNet.DigitalInBit11;
				case DeviceTools.EnMea2100_256_DigitalSource.DigitalInBit12:
					return MEA2100_256DigitalSourceEnumNet.DigitalInBit12;
				case DeviceTools.EnMea2100_256_DigitalSource.DigitalInBit13:
					return MEA2100_256DigitalSourceEnumNet.DigitalInBit13;
				case DeviceTools.EnMea2100_256_DigitalSource.DigitalInBit14:
					return MEA2100_256DigitalSourceEnumNet.DigitalInBit14;
				case DeviceTools.EnMea2100_256_DigitalSource.DigitalInBit15:
					return MEA2100_256DigitalSourceEnumNet.DigitalInBit15;
				case DeviceTools.EnMea2100_256_DigitalSource.DigitalInBit16:
					return MEA2100_256DigitalSourceEnumNet.DigitalInBit16;
				case DeviceTools.EnMea2100_256_DigitalSource.DigitalInBit17:
					return MEA2100_256DigitalSourceEnumNet.DigitalInBit17;
				case DeviceTools.EnMea2100_256_DigitalSource.DigitalInBit18:
					return MEA2100_256DigitalSourceEnumNet.DigitalInBit18;
				case DeviceTools.EnMea2100_256_DigitalSource.DigitalInBit19:
					return MEA2100_256DigitalSourceEnumNet.DigitalInBit19;
				case DeviceTools.EnMea2100_256_DigitalSource.DigitalInBit20:
					return MEA2100_256DigitalSourceEnumNet.DigitalInBit20;
				case DeviceTools.EnMea2100_256_DigitalSource.DigitalInBit21:
					return MEA2100_256DigitalSourceEnumNet.DigitalInBit21;
				case DeviceTools.EnMea2100_256_DigitalSource.DigitalInBit22:
					return MEA2100_256DigitalSourceEnumNet.DigitalInBit22;
				case DeviceTools.EnMea2100_256_DigitalSource.DigitalInBit23:
					return MEA2100_256DigitalSourceEnumNet.DigitalInBit23;
				case DeviceTools.EnMea2100_256_DigitalSource.DigitalInBit24:
					return MEA2100_256DigitalSourceEnumNet.DigitalInBit24;
				case DeviceTools.EnMea2100_256_DigitalSource.DigitalInBit25:
					return MEA2100_256DigitalSourceEnumNet.DigitalInBit25;
				case DeviceTools.EnMea2100_256_DigitalSource.DigitalInBit26:
					return MEA2100_256DigitalSourceEnumNet.DigitalInBit26;
				case DeviceTools.EnMea2100_256_DigitalSource.DigitalInBit27:
					return MEA2100_256DigitalSourceEnumNet.DigitalInBit27;
				case DeviceTools.EnMea2100_256_DigitalSource.DigitalInBit28:
					return MEA2100_256DigitalSourceEnumNet.DigitalInBit28;
				case DeviceTools.EnMea2100_256_DigitalSource.DigitalInBit29:
					return MEA2100_256DigitalSourceEnumNet.DigitalInBit29;
				case DeviceTools.EnMea2100_256_DigitalSource.DigitalInBit30:
					return MEA2100_256DigitalSourceEnumNet.DigitalInBit30;
				case DeviceTools.EnMea2100_256_DigitalSource.DigitalInBit31:
					// Last bit case in this table. Bit 32 has no case here.
					return MEA2100_256DigitalSourceEnumNet.DigitalInBit31;
				case DeviceTools.EnMea2100_256_DigitalSource.BitportChange:
					return MEA2100_256DigitalSourceEnumNet.BitportChange;
				case DeviceTools.EnMea2100_256_DigitalSource.WordChange:
					// WordChange is listed next to BitportChange; the W2100 and MEA2100 tables
					// have no WordChange case.
					return MEA2100_256DigitalSourceEnumNet.WordChange;
				case DeviceTools.EnMea2100_256_DigitalSource.Trigger0High:
					// High Trigger cases run first, then the High Sideband cases, then the same
					// two groups for Low.
					return MEA2100_256DigitalSourceEnumNet.Trigger0High;
				case DeviceTools.EnMea2100_256_DigitalSource.Trigger1High:
					return MEA2100_256DigitalSourceEnumNet.Trigger1High;
				case DeviceTools.EnMea2100_256_DigitalSource.Trigger2High:
					return MEA2100_256DigitalSourceEnumNet.Trigger2High;
				case DeviceTools.EnMea2100_256_DigitalSource.Trigger3High:
					return MEA2100_256DigitalSourceEnumNet.Trigger3High;
				case DeviceTools.EnMea2100_256_DigitalSource.Trigger4High:
					return MEA2100_256DigitalSourceEnumNet.Trigger4High;
				case DeviceTools.EnMea2100_256_DigitalSource.Trigger5High:
					return MEA2100_256DigitalSourceEnumNet.Trigger5High;
				case DeviceTools.EnMea2100_256_DigitalSource.Trigger6High:
					return MEA2100_256DigitalSourceEnumNet.Trigger6High;
				case DeviceTools.EnMea2100_256_DigitalSource.Trigger7High:
					return MEA2100_256DigitalSourceEnumNet.Trigger7High;
				case DeviceTools.EnMea2100_256_DigitalSource.Trigger8High:
					return MEA2100_256DigitalSourceEnumNet.Trigger8High;
				case DeviceTools.EnMea2100_256_DigitalSource.Trigger9High:
					return MEA2100_256DigitalSourceEnumNet.Trigger9High;
				case DeviceTools.EnMea2100_256_DigitalSource.Trigger10High:
					return MEA2100_256DigitalSourceEnumNet.Trigger10High;
				case DeviceTools.EnMea2100_256_DigitalSource.Trigger11High:
					return MEA2100_256DigitalSourceEnumNet.Trigger11High;
				case DeviceTools.EnMea2100_256_DigitalSource.Trigger12High:
					return MEA2100_256DigitalSourceEnumNet.Trigger12High;
				case DeviceTools.EnMea2100_256_DigitalSource.Trigger13High:
					return MEA2100_256DigitalSourceEnumNet.Trigger13High;
				case DeviceTools.EnMea2100_256_DigitalSource.Trigger14High:
					return MEA2100_256DigitalSourceEnumNet.Trigger14High;
				case DeviceTools.EnMea2100_256_DigitalSource.Trigger15High:
					return MEA2100_256DigitalSourceEnumNet.Trigger15High;
				case DeviceTools.EnMea2100_256_DigitalSource.Trigger16High:
					return MEA2100_256DigitalSourceEnumNet.Trigger16High;
				case DeviceTools.EnMea2100_256_DigitalSource.Trigger17High:
					// Highest High Trigger index in this table. Example: Trigger17High maps to
					// Trigger17High.
					return MEA2100_256DigitalSourceEnumNet.Trigger17High;
				case DeviceTools.EnMea2100_256_DigitalSource.Sideband0High:
					// High Sideband cases use the same index range as the Trigger cases.
					return MEA2100_256DigitalSourceEnumNet.Sideband0High;
				case DeviceTools.EnMea2100_256_DigitalSource.Sideband1High:
					return MEA2100_256DigitalSourceEnumNet.Sideband1High;
				case DeviceTools.EnMea2100_256_DigitalSource.Sideband2High:
					return MEA2100_256DigitalSourceEnumNet.Sideband2High;
				case DeviceTools.EnMea2100_256_DigitalSource.Sideband3High:
					return MEA2100_256DigitalSourceEnumNet.Sideband3High;
				case DeviceTools.EnMea2100_256_DigitalSource.Sideband4High:
					return MEA2100_256DigitalSourceEnumNet.Sideband4High;
				case DeviceTools.EnMea2100_256_DigitalSource.Sideband5High:
					return MEA2100_256DigitalSourceEnumNet.Sideband5High;
				case DeviceTools.EnMea2100_256_DigitalSource.Sideband6High:
					return MEA2100_256DigitalSourceEnumNet.Sideband6High;
				case DeviceTools.EnMea2100_256_DigitalSource.Sideband7High:
					return MEA2100_256DigitalSourceEnumNet.Sideband7High;
				case DeviceTools.EnMea2100_256_DigitalSource.Sideband8High:
					return MEA2100_256DigitalSourceEnumNet.Sideband8High;
				case DeviceTools.EnMea2100_256_DigitalSource.Sideband9High:
					return MEA2100_256DigitalSourceEnumNet.Sideband9High;
				case DeviceTools.EnMea2100_256_DigitalSource.Sideband10High:
					return MEA2100_256DigitalSourceEnumNet.Sideband10High;
				case DeviceTools.EnMea2100_256_DigitalSource.Sideband11High:
					return MEA2100_256DigitalSourceEnumNet.Sideband11High;
				case DeviceTools.EnMea2100_256_DigitalSource.Sideband12High:
					return MEA2100_256DigitalSourceEnumNet.Sideband12High;
				case DeviceTools.EnMea2100_256_DigitalSource.Sideband13High:
					return MEA2100_256DigitalSourceEnumNet.Sideband13High;
				case DeviceTools.EnMea2100_256_DigitalSource.Sideband14High:
					return MEA2100_256DigitalSourceEnumNet.Sideband14High;
				case DeviceTools.EnMea2100_256_DigitalSource.Sideband15High:
					return MEA2100_256DigitalSourceEnumNet.Sideband15High;
				case DeviceTools.EnMea2100_256_DigitalSource.Sideband16High:
					return MEA2100_256DigitalSourceEnumNet.Sideband16High;
				case DeviceTools.EnMea2100_256_DigitalSource.Sideband17High:
					// End of the High group.
					return MEA2100_256DigitalSourceEnumNet.Sideband17High;
				case DeviceTools.EnMea2100_256_DigitalSource.Trigger0Low:
					// Low Trigger cases mirror the High ones index for index.
					return MEA2100_256DigitalSourceEnumNet.Trigger0Low;
				case DeviceTools.EnMea2100_256_DigitalSource.Trigger1Low:
					return MEA2100_256DigitalSourceEnumNet.Trigger1Low;
				case DeviceTools.EnMea2100_256_DigitalSource.Trigger2Low:
					return MEA2100_256DigitalSourceEnumNet.Trigger2Low;
				case DeviceTools.EnMea2100_256_DigitalSource.Trigger3Low:
					return MEA2100_256DigitalSourceEnumNet.Trigger3Low;
				case DeviceTools.EnMea2100_256_DigitalSource.Trigger4Low:
					return MEA2100_256DigitalSourceEnumNet.Trigger4Low;
				case DeviceTools.EnMea2100_256_DigitalSource.Trigger5Low:
					return MEA2100_256DigitalSourceEnumNet.Trigger5Low;
				case DeviceTools.EnMea2100_256_DigitalSource.Trigger6Low:
					return MEA2100_256DigitalSourceEnumNet.Trigger6Low;
				case DeviceTools.EnMea2100_256_DigitalSource.Trigger7Low:
					return MEA2100_256DigitalSourceEnumNet.Trigger7Low;
				case DeviceTools.EnMea2100_256_DigitalSource.Trigger8Low:
					return MEA2100_256DigitalSourceEnumNet.Trigger8Low;
				case DeviceTools.EnMea2100_256_DigitalSource.Trigger9Low:
					return MEA2100_256DigitalSourceEnumNet.Trigger9Low;
				case DeviceTools.EnMea2100_256_DigitalSource.Trigger10Low:
					return MEA2100_256DigitalSourceEnumNet.Trigger10Low;
				case DeviceTools.EnMea2100_256_DigitalSource.Trigger11Low:
					return MEA2100_256DigitalSourceEnumNet.Trigger11Low;
				case DeviceTools.EnMea2100_256_DigitalSource.Trigger12Low:
					return MEA2100_256DigitalSourceEnumNet.Trigger12Low;
				case DeviceTools.EnMea2100_256_DigitalSource.Trigger13Low:
					return MEA2100_256DigitalSourceEnumNet.Trigger13Low;
				case DeviceTools.EnMea2100_256_DigitalSource.Trigger14Low:
					return MEA2100_256DigitalSourceEnumNet.Trigger14Low;
				case DeviceTools.EnMea2100_256_DigitalSource.Trigger15Low:
					return MEA2100_256DigitalSourceEnumNet.Trigger15Low;
				case DeviceTools.EnMea2100_256_DigitalSource.Trigger16Low:
					return MEA2100_256DigitalSourceEnumNet.Trigger16Low;
				case DeviceTools.EnMea2100_256_DigitalSource.Trigger17Low:
					// Highest Low Trigger index.
					return MEA2100_256DigitalSourceEnumNet.Trigger17Low;
				case DeviceTools.EnMea2100_256_DigitalSource.Sideband0Low:
					// Low Sideband cases mirror the High Sideband cases.
					return MEA2100_256DigitalSourceEnumNet.Sideband0Low;
				case DeviceTools.EnMea2100_256_DigitalSource.Sideband1Low:
					return MEA2100_256DigitalSourceEnumNet.Sideband1Low;
				case DeviceTools.EnMea2100_256_DigitalSource.Sideband2Low:
					return MEA2100_256DigitalSourceEnumNet.Sideband2Low;
				case DeviceTools.EnMea2100_256_DigitalSource.Sideband3Low:
					return MEA2100_256DigitalSourceEnumNet.Sideband3Low;
				case DeviceTools.EnMea2100_256_DigitalSource.Sideband4Low:
					return MEA2100_256DigitalSourceEnumNet.Sideband4Low;
				case DeviceTools.EnMea2100_256_DigitalSource.Sideband5Low:
					return MEA2100_256DigitalSourceEnumNet.Sideband5Low;
				case DeviceTools.EnMea2100_256_DigitalSource.Sideband6Low:
					return MEA2100_256DigitalSourceEnumNet.Sideband6Low;
				case DeviceTools.EnMea2100_256_DigitalSource.Sideband7Low:
					return MEA2100_256DigitalSourceEnumNet.Sideband7Low;
				case DeviceTools.EnMea2100_256_DigitalSource.Sideband8Low:
					return MEA2100_256DigitalSourceEnumNet.Sideband8Low;
				case DeviceTools.EnMea2100_256_DigitalSource.Sideband9Low:
					return MEA2100_256DigitalSourceEnumNet.Sideband9Low;
				case DeviceTools.EnMea2100_256_DigitalSource.Sideband10Low:
					return MEA2100_256DigitalSourceEnumNet.Sideband10Low;
				case DeviceTools.EnMea2100_256_DigitalSource.Sideband11Low:
					return MEA2100_256DigitalSourceEnumNet.Sideband11Low;
				case DeviceTools.EnMea2100_256_DigitalSource.Sideband12Low:
					return MEA2100_256DigitalSourceEnumNet.Sideband12Low;
				case DeviceTools.EnMea2100_256_DigitalSource.Sideband13Low:
					return MEA2100_256DigitalSourceEnumNet.Sideband13Low;
				case DeviceTools.EnMea2100_256_DigitalSource.Sideband14Low:
					return MEA2100_256DigitalSourceEnumNet.Sideband14Low;
				case DeviceTools.EnMea2100_256_DigitalSource.Sideband15Low:
					return MEA2100_256DigitalSourceEnumNet.Sideband15Low;
				case DeviceTools.EnMea2100_256_DigitalSource.Sideband16Low:
					return MEA2100_256DigitalSourceEnumNet.Sideband16Low;
				case DeviceTools.EnMea2100_256_DigitalSource.Sideband17Low:
					// End of the Low group.
					return MEA2100_256DigitalSourceEnumNet.Sideband17Low;
				case DeviceTools.EnMea2100_256_DigitalSource.NegativeEdgeD1:
					// PositiveEdgeD1 and NegativeEdgeD1 are the sources the MEA2100_256 stimulator
					// pulse writes.
					return MEA2100_256DigitalSourceEnumNet.NegativeEdgeD1;
				case DeviceTools.EnMea2100_256_DigitalSource.PositiveEdgeD1:
					return MEA2100_256DigitalSourceEnumNet.PositiveEdgeD1;
				case DeviceTools.EnMea2100_256_DigitalSource.Timer:
					return MEA2100_256DigitalSourceEnumNet.Timer;
				case DeviceTools.EnMea2100_256_DigitalSource.Software:
					return MEA2100_256DigitalSourceEnumNet.Software;
				case DeviceTools.EnMea2100_256_DigitalSource.BothEdgesD1:
					// Last case. Anything else goes to the parse below.
					return MEA2100_256DigitalSourceEnumNet.BothEdgesD1;
			}
			// A value without a case goes to the driver value of the same name where the driver has
			// one.
			if (Enum.TryParse(source.ToString(), out MEA2100_256DigitalSourceEnumNet sameName))
			{
				// Also reached for a caller value with no name, which parses as its number.
				return sameName;
			}

			// Only reached for a value the driver does not know. Debug builds stop here; release builds
			// go on with the fallback below.
			Debug.Assert(false);
			// Release-build fallback for an unmapped value: positive edge on D1.
			return MEA2100_256DigitalSourceEnumNet.PositiveEdgeD1;
		}

		/// <summary>
		/// Maps the ME2100 source enum onto the driver's SCU enum, since ME2100 calls use the SCU
		/// source type. Trigger and Sideband indices run from 0 to 11.
		/// </summary>
		private SCUDigitalSourceEnumNet enumMe2100ToSCUSource(DeviceTools.EnME2100DigitalSource source)
		{
			// Switch first, then the same-name parse, then the fallback.
			switch (source)
			{
				case DeviceTools.EnME2100DigitalSource.OpenEnded:
					// Maps ME2100 names onto SCU driver names of the same spelling.
					return SCUDigitalSourceEnumNet.OpenEnded;
				case DeviceTools.EnME2100DigitalSource.BuiltInClock:
					return SCUDigitalSourceEnumNet.BuiltInClock;
				// DigitalIn falls back to bit 0, as in the other converters.
				case DeviceTools.EnME2100DigitalSource.DigitalIn:
					// DigitalIn becomes SCU bit 0, the same as DigitalInBit0 below.
					return SCUDigitalSourceEnumNet.DigitalInBit0;
				case DeviceTools.EnME2100DigitalSource.DigitalInBit0:
					return SCUDigitalSourceEnumNet.DigitalInBit0;
				case DeviceTools.EnME2100DigitalSource.DigitalInBit1:
					return SCUDigitalSourceEnumNet.DigitalInBit1;
				case DeviceTools.EnME2100DigitalSource.DigitalInBit2:
					return SCUDigitalSourceEnumNet.DigitalInBit2;
				case DeviceTools.EnME2100DigitalSource.DigitalInBit3:
					return SCUDigitalSourceEnumNet.DigitalInBit3;
				case DeviceTools.EnME2100DigitalSource.DigitalInBit4:
					return SCUDigitalSourceEnumNet.DigitalInBit4;
				case DeviceTools.EnME2100DigitalSource.DigitalInBit5:
					return SCUDigitalSourceEnumNet.DigitalInBit5;
				case DeviceTools.EnME2100DigitalSource.DigitalInBit6:
					return SCUDigitalSourceEnumNet.DigitalInBit6;
				case DeviceTools.EnME2100DigitalSource.DigitalInBit7:
					return SCUDigitalSourceEnumNet.DigitalInBit7;
				case DeviceTools.EnME2100DigitalSource.DigitalInBit8:
					return SCUDigitalSourceEnumNet.DigitalInBit8;
				case DeviceTools.EnME2100DigitalSource.DigitalInBit9:
					return SCUDigitalSourceEnumNet.DigitalInBit9;
				case DeviceTools.EnME2100DigitalSource.DigitalInBit10:
					return SCUDigitalSourceEnumNet.DigitalInBit10;
				case DeviceTools.EnME2100DigitalSource.DigitalInBit11:
					return SCUDigitalSourceEnumNet.DigitalInBit11;
				case DeviceTools.EnME2100DigitalSource.DigitalInBit12:
					return SCUDigitalSourceEnumNet.DigitalInBit12;
				case DeviceTools.EnME2100DigitalSource.DigitalInBit13:
					return SCUDigitalSourceEnumNet.DigitalInBit13;
				case DeviceTools.EnME2100DigitalSource.DigitalInBit14:
					return SCUDigitalSourceEnumNet.DigitalInBit14;
				case DeviceTools.EnME2100DigitalSource.DigitalInBit15:
					return SCUDigitalSourceEnumNet.DigitalInBit15;
				case DeviceTools.EnME2100DigitalSource.DigitalInBit16:
					return SCUDigitalSourceEnumNet.DigitalInBit16;
				case DeviceTools.EnME2100DigitalSource.DigitalInBit17:
					return SCUDigitalSourceEnumNet.DigitalInBit17;
				case DeviceTools.EnME2100DigitalSource.DigitalInBit18:
					return SCUDigitalSourceEnumNet.DigitalInBit18;
				case DeviceTools.EnME2100DigitalSource.DigitalInBit19:
					return SCUDigitalSourceEnumNet.DigitalInBit19;
				case DeviceTools.EnME2100DigitalSource.DigitalInBit20:
					return SCUDigitalSourceEnumNet.DigitalInBit20;
				case DeviceTools.EnME2100DigitalSource.DigitalInBit21:
					return SCUDigitalSourceEnumNet.DigitalInBit21;
				case DeviceTools.EnME2100DigitalSource.DigitalInBit22:
					return SCUDigitalSourceEnumNet.DigitalInBit22;
				case DeviceTools.EnME2100DigitalSource.DigitalInBit23:
					return SCUDigitalSourceEnumNet.DigitalInBit23;
				case DeviceTools.EnME2100DigitalSource.DigitalInBit24:
					return SCUDigitalSourceEnumNet.DigitalInBit24;
				case DeviceTools.EnME2100DigitalSource.DigitalInBit25:
					return SCUDigitalSourceEnumNet.DigitalInBit25;
				case DeviceTools.EnME2100DigitalSource.DigitalInBit26:
					return SCUDigitalSourceEnumNet.DigitalInBit26;
				case DeviceTools.EnME2100DigitalSource.DigitalInBit27:
					return SCUDigitalSourceEnumNet.DigitalInBit27;
				case DeviceTools.EnME2100DigitalSource.DigitalInBit28:
					return SCUDigitalSourceEnumNet.DigitalInBit28;
				case DeviceTools.EnME2100DigitalSource.DigitalInBit29:
					return SCUDigitalSourceEnumNet.DigitalInBit29;
				case DeviceTools.EnME2100DigitalSource.DigitalInBit30:
					return SCUDigitalSourceEnumNet.DigitalInBit30;
				case DeviceTools.EnME2100DigitalSource.DigitalInBit31:
					// Last bit case. Bit 32 has no case in this table.
					return SCUDigitalSourceEnumNet.DigitalInBit31;
				case DeviceTools.EnME2100DigitalSource.BitportChange:
					return SCUDigitalSourceEnumNet.BitportChange;
				case DeviceTools.EnME2100DigitalSource.WordChange:
					// WordChange is present here, as in the PELTAVIK and MEA2100_256 tables.
					return SCUDigitalSourceEnumNet.WordChange;
				case DeviceTools.EnME2100DigitalSource.Trigger0High:
					// Trigger and Sideband cases come in four groups: Trigger High, Sideband High,
					// Trigger Low, Sideband Low.
					return SCUDigitalSourceEnumNet.Trigger0High;
				case DeviceTools.EnME2100DigitalSource.Trigger1High:
					return SCUDigitalSourceEnumNet.Trigger1High;
				case DeviceTools.EnME2100DigitalSource.Trigger2High:
					return SCUDigitalSourceEnumNet.Trigger2High;
				case DeviceTools.EnME2100DigitalSource.Trigger3High:
					return SCUDigitalSourceEnumNet.Trigger3High;
				case DeviceTools.EnME2100DigitalSource.Trigger4High:
					return SCUDigitalSourceEnumNet.Trigger4High;
				case DeviceTools.EnME2100DigitalSource.Trigger5High:
					return SCUDigitalSourceEnumNet.Trigger5High;
				case DeviceTools.EnME2100DigitalSource.Trigger6High:
					return SCUDigitalSourceEnumNet.Trigger6High;
				case DeviceTools.EnME2100DigitalSource.Trigger7High:
					return SCUDigitalSourceEnumNet.Trigger7High;
				case DeviceTools.EnME2100DigitalSource.Trigger8High:
					return SCUDigitalSourceEnumNet.Trigger8High;
				case DeviceTools.EnME2100DigitalSource.Trigger9High:
					return SCUDigitalSourceEnumNet.Trigger9High;
				case DeviceTools.EnME2100DigitalSource.Trigger10High:
					return SCUDigitalSourceEnumNet.Trigger10High;
				case DeviceTools.EnME2100DigitalSource.Trigger11High:
					// Highest High Trigger index here. Example: Trigger11High maps to SCU
					// Trigger11High.
					return SCUDigitalSourceEnumNet.Trigger11High;
				case DeviceTools.EnME2100DigitalSource.Sideband0High:
					// Sideband High cases follow, with the same index range.
					return SCUDigitalSourceEnumNet.Sideband0High;
				case DeviceTools.EnME2100DigitalSource.Sideband1High:
					return SCUDigitalSourceEnumNet.Sideband1High;
				case DeviceTools.EnME2100DigitalSource.Sideband2High:
					return SCUDigitalSourceEnumNet.Sideband2High;
				case DeviceTools.EnME2100DigitalSource.Sideband3High:
					return SCUDigitalSourceEnumNet.Sideband3High;
				case DeviceTools.EnME2100DigitalSource.Sideband4High:
					return SCUDigitalSourceEnumNet.Sideband4High;
				case DeviceTools.EnME2100DigitalSource.Sideband5High:
					return SCUDigitalSourceEnumNet.Sideband5High;
				case DeviceTools.EnME2100DigitalSource.Sideband6High:
					return SCUDigitalSourceEnumNet.Sideband6High;
				case DeviceTools.EnME2100DigitalSource.Sideband7High:
					return SCUDigitalSourceEnumNet.Sideband7High;
				case DeviceTools.EnME2100DigitalSource.Sideband8High:
					return SCUDigitalSourceEnumNet.Sideband8High;
				case DeviceTools.EnME2100DigitalSource.Sideband9High:
					return SCUDigitalSourceEnumNet.Sideband9High;
				case DeviceTools.EnME2100DigitalSource.Sideband10High:
					return SCUDigitalSourceEnumNet.Sideband10High;
				case DeviceTools.EnME2100DigitalSource.Sideband11High:
					// End of the High group.
					return SCUDigitalSourceEnumNet.Sideband11High;
				case DeviceTools.EnME2100DigitalSource.Trigger0Low:
					// Low Trigger cases mirror the High Trigger cases.
					return SCUDigitalSourceEnumNet.Trigger0Low;
				case DeviceTools.EnME2100DigitalSource.Trigger1Low:
					return SCUDigitalSourceEnumNet.Trigger1Low;
				case DeviceTools.EnME2100DigitalSource.Trigger2Low:
					return SCUDigitalSourceEnumNet.Trigger2Low;
				case DeviceTools.EnME2100DigitalSource.Trigger3Low:
					return SCUDigitalSourceEnumNet.Trigger3Low;
				case DeviceTools.EnME2100DigitalSource.Trigger4Low:
					return SCUDigitalSourceEnumNet.Trigger4Low;
				case DeviceTools.EnME2100DigitalSource.Trigger5Low:
					return SCUDigitalSourceEnumNet.Trigger5Low;
				case DeviceTools.EnME2100DigitalSource.Trigger6Low:
					return SCUDigitalSourceEnumNet.Trigger6Low;
				case DeviceTools.EnME2100DigitalSource.Trigger7Low:
					return SCUDigitalSourceEnumNet.Trigger7Low;
				case DeviceTools.EnME2100DigitalSource.Trigger8Low:
					return SCUDigitalSourceEnumNet.Trigger8Low;
				case DeviceTools.EnME2100DigitalSource.Trigger9Low:
					return SCUDigitalSourceEnumNet.Trigger9Low;
				case DeviceTools.EnME2100DigitalSource.Trigger10Low:
					return SCUDigitalSourceEnumNet.Trigger10Low;
				case DeviceTools.EnME2100DigitalSource.Trigger11Low:
					// Highest Low Trigger index.
					return SCUDigitalSourceEnumNet.Trigger11Low;
				case DeviceTools.EnME2100DigitalSource.Sideband0Low:
					// Low Sideband cases mirror the High Sideband cases.
					return SCUDigitalSourceEnumNet.Sideband0Low;
				case DeviceTools.EnME2100DigitalSource.Sideband1Low:
					return SCUDigitalSourceEnumNet.Sideband1Low;
				case DeviceTools.EnME2100DigitalSource.Sideband2Low:
					return SCUDigitalSourceEnumNet.Sideband2Low;
				case DeviceTools.EnME2100DigitalSource.Sideband3Low:
					return SCUDigitalSourceEnumNet.Sideband3Low;
				case DeviceTools.EnME2100DigitalSource.Sideband4Low:
					return SCUDigitalSourceEnumNet.Sideband4Low;
				case DeviceTools.EnME2100DigitalSource.Sideband5Low:
					return SCUDigitalSourceEnumNet.Sideband5Low;
				case DeviceTools.EnME2100DigitalSource.Sideband6Low:
					return SCUDigitalSourceEnumNet.Sideband6Low;
				case DeviceTools.EnME2100DigitalSource.Sideband7Low:
					return SCUDigitalSourceEnumNet.Sideband7Low;
				case DeviceTools.EnME2100DigitalSource.Sideband8Low:
					return SCUDigitalSourceEnumNet.Sideband8Low;
				case DeviceTools.EnME2100DigitalSource.Sideband9Low:
					return SCUDigitalSourceEnumNet.Sideband9Low;
				case DeviceTools.EnME2100DigitalSource.Sideband10Low:
					return SCUDigitalSourceEnumNet.Sideband10Low;
				case DeviceTools.EnME2100DigitalSource.Sideband11Low:
					// End of the Low group.
					return SCUDigitalSourceEnumNet.Sideband11Low;
				case DeviceTools.EnME2100DigitalSource.NegativeEdgeD1:
					// NegativeEdgeD1 and the next case are the sources the ME2100 stimulator pulse
					// writes.
					return SCUDigitalSourceEnumNet.NegativeEdgeD1;
				case DeviceTools.EnME2100DigitalSource.PositiveEdgeD1:
					return SCUDigitalSourceEnumNet.PositiveEdgeD1;
				case DeviceTools.EnME2100DigitalSource.Timer:
					return SCUDigitalSourceEnumNet.Timer;
				case DeviceTools.EnME2100DigitalSource.Software:
					return SCUDigitalSourceEnumNet.Software;
				case DeviceTools.EnME2100DigitalSource.External:
					// Last case; External is present here but not in the PELTAVIK and MEA2100_256
					// tables.
					return SCUDigitalSourceEnumNet.External;
			}
			// A value without a case goes to the driver value of the same name where the driver has
			// one.
			if (Enum.TryParse(source.ToString(), out SCUDigitalSourceEnumNet sameName))
			{
				// Names or numbers the SCU enum accepts come back from here.
				return sameName;
			}

			// Only reached for a value the driver does not know. Debug builds stop here; release builds
			// go on with the fallback below.
			Debug.Assert(false);
			// Release-build fallback for an unmapped value: positive edge on D1.
			return SCUDigitalSourceEnumNet.PositiveEdgeD1;
		}

		/// <summary>
		/// Maps the caller-side W2100 source enum onto the driver's W2100 enum, name for name.
		/// Digital-in bits run from 0 to 32.
		/// </summary>
		private W2100DigitalSourceEnumNet enumW2100ToW2100Source(DeviceTools.EnW2100DigitalSource source)
		{
			// Switch first, then the same-name parse, then the fallback.
			switch (source)
			{
				case DeviceTools.EnW2100DigitalSource.OpenEnded:
					// W2100 names map to W2100 driver names of the same spelling.
					return W2100DigitalSourceEnumNet.OpenEnded;
				case DeviceTools.EnW2100DigitalSource.BuiltInClock:
					return W2100DigitalSourceEnumNet.BuiltInClock;
				// DigitalIn falls back to bit 0, as in the other converters.
				case DeviceTools.EnW2100DigitalSource.DigitalIn:
					// Two caller values, DigitalIn and DigitalInBit0, share this driver value.
					return W2100DigitalSourceEnumNet.DigitalInBit0;
				case DeviceTools.EnW2100DigitalSource.DigitalInBit0:
					return W2100DigitalSourceEnumNet.DigitalInBit0;
				case DeviceTools.EnW2100DigitalSource.DigitalInBit1:
					return W2100DigitalSourceEnumNet.DigitalInBit1;
				case DeviceTools.EnW2100DigitalSource.DigitalInBit2:
					return W2100DigitalSourceEnumNet.DigitalInBit2;
				case DeviceTools.EnW2100DigitalSource.DigitalInBit3:
					return W2100DigitalSourceEnumNet.DigitalInBit3;
				case DeviceTools.EnW2100DigitalSource.DigitalInBit4:
					return W2100DigitalSourceEnumNet.DigitalInBit4;
				case DeviceTools.EnW2100DigitalSource.DigitalInBit5:
					return W2100DigitalSourceEnumNet.DigitalInBit5;
				case DeviceTools.EnW2100DigitalSource.DigitalInBit6:
					return W2100DigitalSourceEnumNet.DigitalInBit6;
				case DeviceTools.EnW2100DigitalSource.DigitalInBit7:
					return W2100DigitalSourceEnumNet.DigitalInBit7;
				case DeviceTools.EnW2100DigitalSource.DigitalInBit8:
					return W2100DigitalSourceEnumNet.DigitalInBit8;
				case DeviceTools.EnW2100DigitalSource.DigitalInBit9:
					return W2100DigitalSourceEnumNet.DigitalInBit9;
				case DeviceTools.EnW2100DigitalSource.DigitalInBit10:
					return W2100DigitalSourceEnumNet.DigitalInBit10;
				case DeviceTools.EnW2100DigitalSource.DigitalInBit11:
					return W2100DigitalSourceEnumNet.DigitalInBit11;
				case DeviceTools.EnW2100DigitalSource.DigitalInBit12:
					return W2100DigitalSourceEnumNet.DigitalInBit12;
				case DeviceTools.EnW2100DigitalSource.DigitalInBit13:
					return W2100DigitalSourceEnumNet.DigitalInBit13;
				case DeviceTools.EnW2100DigitalSource.DigitalInBit14:
					return W2100DigitalSourceEnumNet.DigitalInBit14;
				case DeviceTools.EnW2100DigitalSource.DigitalInBit15:
					return W2100DigitalSourceEnumNet.DigitalInBit15;
				case DeviceTools.EnW2100DigitalSource.DigitalInBit16:
					return W2100DigitalSourceEnumNet.DigitalInBit16;
				case DeviceTools.EnW2100DigitalSource.DigitalInBit17:
					return W2100DigitalSourceEnumNet.DigitalInBit17;
				case DeviceTools.EnW2100DigitalSource.DigitalInBit18:
					return W2100DigitalSourceEnumNet.DigitalInBit18;
				case DeviceTools.EnW2100DigitalSource.DigitalInBit19:
					return W2100DigitalSourceEnumNet.DigitalInBit19;
				case DeviceTools.EnW2100DigitalSource.DigitalInBit20:
					return W2100DigitalSourceEnumNet.DigitalInBit20;
				case DeviceTools.EnW2100DigitalSource.DigitalInBit21:
					return W2100DigitalSourceEnumNet.DigitalInBit21;
				case DeviceTools.EnW2100DigitalSource.DigitalInBit22:
					return W2100DigitalSourceEnumNet.DigitalInBit22;
				case DeviceTools.EnW2100DigitalSource.DigitalInBit23:
					return W2100DigitalSourceEnumNet.DigitalInBit23;
				case DeviceTools.EnW2100DigitalSource.DigitalInBit24:
					return W2100DigitalSourceEnumNet.DigitalInBit24;
				case DeviceTools.EnW2100DigitalSource.DigitalInBit25:
					return W2100DigitalSourceEnumNet.DigitalInBit25;
				case DeviceTools.EnW2100DigitalSource.DigitalInBit26:
					return W2100DigitalSourceEnumNet.DigitalInBit26;
				case DeviceTools.EnW2100DigitalSource.DigitalInBit27:
					return W2100DigitalSourceEnumNet.DigitalInBit27;
				case DeviceTools.EnW2100DigitalSource.DigitalInBit28:
					return W2100DigitalSourceEnumNet.DigitalInBit28;
				case DeviceTools.EnW2100DigitalSource.DigitalInBit29:
					return W2100DigitalSourceEnumNet.DigitalInBit29;
				case DeviceTools.EnW2100DigitalSource.DigitalInBit30:
					return W2100DigitalSourceEnumNet.DigitalInBit30;
				case DeviceTools.EnW2100DigitalSource.DigitalInBit31:
					return W2100DigitalSourceEnumNet.DigitalInBit31;
				case DeviceTools.EnW2100DigitalSource.DigitalInBit32:
					// Bit 32 is present here, as in the MEA2100 table.
					return W2100DigitalSourceEnumNet.DigitalInBit32;
				case DeviceTools.EnW2100DigitalSource.BitportChange:
					// The W2100 table has no WordChange, Trigger or Sideband cases; BitportChange
					// is followed directly by the Dig0 triggers.
					return W2100DigitalSourceEnumNet.BitportChange;
				case DeviceTools.EnW2100DigitalSource.Dig0TriggerFalling:
					// Dig0TriggerFalling is one of the two sources the W2100 stimulator pulse
					// writes.
					return W2100DigitalSourceEnumNet.Dig0TriggerFalling;
				case DeviceTools.EnW2100DigitalSource.Dig0TriggerRising:
					// Dig0TriggerRising is also this converter's fallback, so a fallback result
					// matches a requested rising trigger.
					return W2100DigitalSourceEnumNet.Dig0TriggerRising;
				case DeviceTools.EnW2100DigitalSource.Timer:
					return W2100DigitalSourceEnumNet.Timer;
				case DeviceTools.EnW2100DigitalSource.Software:
					return W2100DigitalSourceEnumNet.Software;
				case DeviceTools.EnW2100DigitalSource.External:
					// Last case. Other values go to the parse below.
					return W2100DigitalSourceEnumNet.External;
			}
			// A value without a case goes to the driver value of the same name where the driver has
			// one.
			if (Enum.TryParse(source.ToString(), out W2100DigitalSourceEnumNet sameName))
			{
				// Returned for a caller value the W2100 driver enum accepts by name, or by number
				// when the value has no name.
				return sameName;
			}

			// Only reached for a value the driver does not know. Debug builds stop here; release builds
			// go on with the fallback below.
			Debug.Assert(false);
			// Release-build fallback for an unmapped value: Dig0 rising trigger.
			return W2100DigitalSourceEnumNet.Dig0TriggerRising;
		}
		#endregion
	}
}
