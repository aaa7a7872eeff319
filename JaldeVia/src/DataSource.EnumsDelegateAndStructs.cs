using System;
using System.Runtime.InteropServices;
using Branelor.DeviceTools;
using Branelor.Usb;

namespace JaldeVia {
    public partial class DataSource : IDisposable  {
        /// <summary>
        /// Unknown is listed first, so it is the default value of an uninitialised field of this
        /// type.
        /// </summary>
        private enum EnWirelessWakingState {
            /// <summary>This should not happen.</summary>
            Unknown,
            /// <summary>Wakeup is complete.</summary>
            Awake,
            /// <summary>Currently going to sleep.</summary>
            Sleeping,
            /// <summary>Warming up!</summary>
            WarmingUp,
        }

        /// <summary>
        /// Unknown is last, so default(EnWpaConnectionState) is Disconnected, not Unknown. Adding
        /// members before Unknown shifts its value.
        /// </summary>
        public enum EnWpaConnectionState {
            /// <summary>No connection to WPA active.</summary>
            Disconnected,

            /// <summary>Standby mode.</summary>
            Standby,

            /// <summary>Sampling mode.</summary>
            Sampling,

            /// <summary>State is not known.</summary>
            Unknown,
        }


        /// <summary>
        /// The values are explicit, so reordering members keeps their numbers. Started = 0 is the
        /// default, so an unset field reads as Started.
        /// </summary>
        public enum EnState {
            /// <summary>
            /// DataSource was started.
            /// </summary>
            Started = 0,

            /// <summary>
            /// A new recording has begun.
            /// </summary>
            NewRecording = 1,

            /// <summary>
            /// DataSource has been stopped.
            /// </summary>
            Stopped = 2,

            /// <summary>
            /// DataSource has been paused, data transfer is temporarily disabled.
            /// </summary>
            Paused = 3,

            /// <summary>
            /// DAQ-device is in suspended mode (e.g. PC stand-by mode).
            /// </summary>
            Suspended = 4,

            /// <summary>
            /// DAQ-device is starting up after being in suspended mode.
            /// This event occurs, if the device isn't open a the time of resuming
            /// Otherwise, the Resuming event is raised
            /// </summary>
            StartUpAfterSuspend = 5,

            /// <summary>
            /// DAQ-device was in suspended mode and now is back in working mode.
            /// </summary>
            Resumed = 6,

            /// <summary>
            /// States of a measurement with suspend mode (W2100): the acquisition period begins
            /// (Initial) and ends with data available (Completed), the device sleeps (Service,
            /// ServiceListening), or the measurement failed (Failed, with its reason for stop).
            /// </summary>
            Initial = 7,
            Completed = 8,
            Service = 9,
            ServiceListening = 10,
            Failed = 11,
        }

        /// <summary>
        /// This follows the usual sender-plus-arguments event pattern. The sender is the raising
        /// object.
        /// </summary>
        public delegate void StateEventHandler(object sender, StateEventArgs e);

        public enum EnReasonForStop {
            /// <summary>
            /// Unknown = 0 is the default value, so an unset stop reason reads as Unknown.
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// The PC DAQ interface stopped the capturing of the incoming data blocks.
            /// </summary>
            DacqStopped = 1,

            /// <summary>
            /// The BranelorDataHandler has finished processing all remaining data blocks.
            /// </summary>
            FinishDispatch = 2,

            /// <summary>
            /// The PC DAQ interface could not be started.
            /// </summary>
            FailedStart = 3,

            Error = 4,

            /// <summary>
            /// Data arrived too late, or the device stopped to protect itself from overheating.
            /// </summary>
            DataDelayed = 5,
            UsbMeTemperatureProtection = 6,
            Me2100TemperatureProtection = 7,
        }

        /// <summary>
        /// These members have no explicit numbers, so they take 0 to 3 in declaration order.
        /// Reordering them changes the stored values.
        /// </summary>
        public enum EnWpaRfOutputPower {
            Minus18,
            Minus12,
            Minus6,
            Zero,
        }


        /// <summary>
        /// Enum which describes the current state of an LED.
        /// </summary>
        public enum EnWpaLedState {
            /// <summary>
            /// No information or invalid information available.
            /// </summary>
            Invalid,

            /// <summary>
            /// Not yet attempted to success fully determine the state.
            /// </summary>
            Unknown,

            /// <summary>
            ///  LED on.
            /// </summary>
            On,

            /// <summary>
            ///  LED off.
            /// </summary>
            Off,

            /// <summary>
            ///  Blinking.
            /// </summary>
            Blinking,
        }

        /// <summary>
        /// Each member names a 16-bit window of a wider value, and its number equals the lowest
        /// bit. For example, Bit4To19 = 4 covers bits 4 through 19.
        /// </summary>
        public enum EnAnalogOutAdcRange {
            Bit0To15 = 0,

            Bit1To16 = 1,

            Bit2To17 = 2,

            Bit3To18 = 3,

            Bit4To19 = 4,

            Bit5To20 = 5,

            Bit6To21 = 6,

            Bit7To22 = 7,

            Bit8To23 = 8,
        }

        /// <summary>
        /// The configuration of the stimulation generator.
        /// 
        /// Syncing to headstage: 
        ///     If the fpga version is lesser than 213 or the headstage type is not SingleWell, SixWell, NineWell or Stj10PE,
        ///     this setting is unknown!
        /// 
        /// Syncing via digital output channels DO1 and DO2
        /// (not yet realized, to be supported by future FPGA releases):
        ///     Count of digital outputs (1,2,4)
        /// </summary>
        public enum EnStimulationLayoutConfiguration {
            /// <summary>
            /// Unknown = 0 is the default. Per the summary, it is reported when the layout cannot
            /// be read from the headstage.
            /// </summary>
            Unknown = 0,
            SingleWell = 1,
            SixWell = 2,
            NineWell = 3,
        }

        /// <summary>
        /// Enum which determines the range of outputs on 
        /// the analog output board where those outputs are located.
        /// </summary>
        public enum EnAnalogOutDacRange {
            /// <summary>
            /// These explicit values do not follow voltage order by name, so compare ranges by
            /// member and not by the magnitude in the name.
            /// </summary>
            PlusMinus2Comma5Volts = 0,
            PlusMinus5Volts = 1,
            PlusMinus10Volts = 2,

            /// <summary>
            /// Reported when the range cannot be read.
            /// </summary>
            V_160 = PlusMinus2Comma5Volts,
        }

        /// <summary>
        /// LayoutKind.Auto lets the runtime reorder fields. A struct with auto layout cannot be
        /// passed to unmanaged code by P/Invoke.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct ChannelSelectionHolder {

            public CSCUDacqGroupChannelSelectionNet dacqGroupChannelSelectionNet;
        }

        /// <summary>
        /// The same auto-layout rule applies here. The struct holds a single value for managed use
        /// only.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct VirtualDeviceHolder {
            public uint virtualDevice;
        }
    }
}
