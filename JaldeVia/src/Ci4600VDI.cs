/*
 * Wraps an amplifier device object and either forwards bandwidth, DSP high-pass, diagnostic-mode,
 * register, settle and impedance calls to it or, when debugMode is set, simulates them with local
 * tables and trace output only. Each real device call is bracketed by
 * dataSource.ConnectIfNecessary and DisconnectIfNecessary, and the flag returned by the first is
 * handed to the second. LoadDataFromDevice fills the three option lists by probing indices until a
 * sentinel value. SetBw and SetDspHpf index those lists to build their trace text, so the lists
 * must be loaded before those setters are called.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Branelor.Usb;

namespace JaldeVia
{
    public class Ci4600VDI
    {
        readonly CIntanMea_FunctionNet intanMea;
        readonly bool debugMode;
        readonly DataSource dataSource;
        readonly int[] debugLowerBw = { 
            50000, 
            30000, 
            25000, 
            20000, 
            15000, 
            10000, 
            7500, 
            5000, 
            3000, 
            2500, 
            2000, 
            1500, 
            1000, 
            750, 
            500, 
            300, 
            250, 
            200, 
            150, 
            100, 
            75, 
            50, 
            30, 
            25, 
            10, 
            -1 };
        /// <summary>
        /// Upper-bandwidth debug table with the same scaling, so 2000000 lists as 20000. The -1
        /// ends the list.
        /// </summary>
        int[] debugUpperBw = { 2000000, 1500000, 1000000, 750000, 500000, 300000, 250000, 200000, 150000, 100000, 75000, 50000, 30000, 25000, 20000, 15000, 10000, -1 };
        /// <summary>
        /// DSP high-pass debug table. LoadDspHighPassValues starts reading at index 2, so entries 0
        /// and 1 are never read. Values are divided by 1,000,000, so 23456800 becomes "23.4568 Hz".
        /// </summary>
        int[] debugHpfValue = { 123, 254200000, 23456800, 4857, -1 };
        /// <summary>
        /// Alternate high-pass table. Debug loading switches between this one and debugHpfValue on
        /// every loop step.
        /// </summary>
        int[] debugHpfValue2 = { 123, 254200000, 12345678, 345678, -1 };
        /// <summary>
        /// Register mirror used only in debug mode. With 31 entries, an address above 30 throws
        /// IndexOutOfRangeException there.
        /// </summary>
        byte[] debugIntanRegs = new byte[31];
        /// <summary>
        /// Alternates between 0 and 1 and is not reset between loads. The first load reads
        /// debugHpfValue[2], debugHpfValue2[3], then debugHpfValue[4]=-1 and leaves the index at 1.
        /// The next load therefore reads debugHpfValue2[2], debugHpfValue[3], then
        /// debugHpfValue2[4]=-1.
        /// </summary>
        int debugSelectIndex;
        public List<decimal> LowerBwFreq { get; set; }
        public List<decimal> UpperBwFreq { get; set; }
        public List<string> DspHpfValues { get; set; }
        TraceSwitch traceSwitch;
        /// <summary>
        /// Leaves every field at its default, including traceSwitch and dataSource, which the other
        /// methods dereference. Use the four-argument constructor for any real work.
        /// </summary>
        public Ci4600VDI()
        {
        }

        public Ci4600VDI(CIntanMea_FunctionNet intanMea, bool debugMode, TraceSwitch tswitch, DataSource dataSource)
        {
            this.intanMea = intanMea;
            this.debugMode = debugMode;
            this.dataSource = dataSource;
            traceSwitch = tswitch;
            debugSelectIndex = 0;
        }

        /// <summary>
        /// Each loader replaces its list with a new one, so calling this again rebuilds all three
        /// lists from scratch.
        /// </summary>
        public void LoadDataFromDevice()
        {
            GetLowerBwFreq();
            GetUpperBwFreq();

            LoadDspHighPassValues();
        }

        public void LoadDspHighPassValues()
        {
            // The two fixed labels take positions 0 and 1, and device probing starts at index 2.
            // This keeps each list position equal to the index that SetDspHpf passes to the
            // device.
            DspHpfValues = new List<string> { "Disabled" };
            DspHpfValues.Add("Differentiator");

            for (var i = 2; ; i++)
            {
                long value;
                if (debugMode)
                {
                    value = debugSelectIndex == 0 ? debugHpfValue[i] : debugHpfValue2[i];
                    debugSelectIndex++;
                    if (debugSelectIndex == 2) 
                        debugSelectIndex = 0;
                }
                else
                {
                    // The connection is opened and released around every single index, not once
                    // for the whole loop.
                    var isConnected = dataSource.ConnectIfNecessary();
                    value = intanMea.GetDSPHighPassByIndex((ushort) i);
                    dataSource.DisconnectIfNecessary(isConnected);
                }
                // Only -1 ends this list, unlike the bandwidth loops, which stop on any value <=
                // 0. The i > 1000 cap is checked after the fetch, so index 1001 is still requested
                // and then discarded.
                if (value == -1 || i > 1000)
                    break;

                var tmp = (decimal) value;
                tmp /= 1000000;
                DspHpfValues.Add(tmp + " Hz");
            }

            Trace.WriteLineIf(traceSwitch.TraceInfo, $"LoadDspHighPassValues {(debugMode ? "in Debug Mode" : "")}, {DspHpfValues}");
        }

        /// <summary>
        /// The indices are used to look up the loaded lists for the trace text. An out-of-range
        /// index therefore throws ArgumentOutOfRangeException before any device call, in both
        /// modes.
        /// </summary>
        public void SetBw(int indexLower, int indexUpper)
        {
            if (debugMode)
            {
                Trace.WriteLineIf(traceSwitch.TraceInfo,
                    $"SetBandwidthByIndex: {indexUpper} {UpperBwFreq[indexUpper]}, {indexLower} {LowerBwFreq[indexLower]}");
                return;
            }
            
            Trace.WriteLineIf(traceSwitch.TraceInfo,
                $"Intan SetBandwidthByIndex: {indexUpper} {UpperBwFreq[indexUpper]}, {indexLower} {LowerBwFreq[indexLower]}");
            var isConnected = dataSource.ConnectIfNecessary();
            // The device call takes the upper index first, which is the reverse of this method's
            // parameter order.
            intanMea.SetBandwidthByIndex(indexUpper, indexLower);
            dataSource.DisconnectIfNecessary(isConnected);
           
        }

        /// <summary>
        /// The index counts the two fixed entries, so 0 selects "Disabled" and 1 selects
        /// "Differentiator". It is passed to the device unchanged.
        /// </summary>
        public void SetDspHpf(int indexDspHpf)
        {
            if (debugMode)
            {
                Trace.WriteLineIf(traceSwitch.TraceInfo,
                    $"SetDSPHighPassByIndex: {indexDspHpf} {DspHpfValues[indexDspHpf]}");
                return;
            }
            Trace.WriteLineIf(traceSwitch.TraceInfo,
                $"Intan SetDSPHighPassByIndex: {indexDspHpf} {DspHpfValues[indexDspHpf]}");
            var isConnected = dataSource.ConnectIfNecessary();
            intanMea.SetDSPHighPassByIndex(indexDspHpf);
            dataSource.DisconnectIfNecessary(isConnected);
        }

        public void SetDiagnosticMode(byte mode)
        {
            if (debugMode)
            {
                Trace.WriteLineIf(traceSwitch.TraceInfo,
                    $"SetDiagnosticMode: {mode}");
                return;
            }
            Trace.WriteLineIf(traceSwitch.TraceInfo,
                $"intan SetDiagnosticMode: {mode}");
            var isConnected = dataSource.ConnectIfNecessary();
            intanMea.SetDiagnosticMode(mode);
            dataSource.DisconnectIfNecessary(isConnected);
        }

        void GetLowerBwFreq()
        {
            LowerBwFreq = new List<decimal>();
            for (var i = 0; ; i++)
            {
                int value;
                if (debugMode)
                    value = debugLowerBw[i];
                else
                {
                    var isConnected = dataSource.ConnectIfNecessary();
                    value = intanMea.GetLowerFrequencyByIndex((ushort)i);
                    dataSource.DisconnectIfNecessary(isConnected);
                }
                
                // Zero as well as negative values ends the list. The cap stops at most 1001
                // entries if the device never returns a terminator.
                if (value <= 0 || i > 1000)
                    break;
                var tmp = (decimal)value;
                // Raw values are divided by 100, so 2000000 becomes 20000.
                tmp /= 100;
                LowerBwFreq.Add(tmp);
            }

            Trace.WriteLineIf(traceSwitch.TraceInfo, $"GetLowerBwFreq {(debugMode ? "in Debug Mode" : "")}, {LowerBwFreq}");
        }

        void GetUpperBwFreq()
        {
            UpperBwFreq = new List<decimal>();
            for (var i = 0; ; i++)
            {
                int value;
                if (debugMode)
                    value = debugUpperBw[i];
                else
                {
                    var isConnected = dataSource.ConnectIfNecessary();
                    value = intanMea.GetUpperFrequencyByIndex((ushort)i);
                    dataSource.DisconnectIfNecessary(isConnected);
                }
               
                // Same termination rule as the lower-bandwidth loop.
                if (value <= 0 || i > 1000)
                    break;
                var tmp = (decimal)value;
                tmp /= 100;
                UpperBwFreq.Add(tmp);
            }

            Trace.WriteLineIf(traceSwitch.TraceInfo, $"GetUpperBwFreq {(debugMode ? "in Debug Mode" : "")}, {UpperBwFreq}");
        }

        public void SetIntanRegValue(ushort intanRegAddress, int intanRegValue)
        {
            if (debugMode)
            {
                Trace.WriteLineIf(traceSwitch.TraceInfo,
                    $"SetIntanRegisterValue: {intanRegAddress} {intanRegValue}");
                // Only the low byte is kept, so a value of 300 is stored as 44.
                debugIntanRegs[intanRegAddress] = (byte)intanRegValue;
                return;
            }
            Trace.WriteLineIf(traceSwitch.TraceInfo,
                $"Intan SetIntanRegisterValue: {intanRegAddress} {intanRegValue}");
            var isConnected = dataSource.ConnectIfNecessary();
            intanMea.SetIntanRegister(intanRegAddress, intanRegValue);
            dataSource.DisconnectIfNecessary(isConnected);
        }

        /// <summary>
        /// In debug mode the chip argument is ignored and only the address selects the mirror
        /// entry. The device result is also cast down to a byte.
        /// </summary>
        public byte GetIntanRegValue(ushort intanRegChip, ushort intanRegAddress)
        {
            byte value;
            if (debugMode)
            {
                value = debugIntanRegs[intanRegAddress];
                Trace.WriteLineIf(traceSwitch.TraceInfo,
                    $"GetIntanRegisterValue: {intanRegAddress} {value}");
            }
            else
            {
                var isConnected = dataSource.ConnectIfNecessary();
                value = (byte) intanMea.GetIntanRegister(intanRegChip, intanRegAddress);
                dataSource.DisconnectIfNecessary(isConnected);

                Trace.WriteLineIf(traceSwitch.TraceInfo,
                    $"Intan GetIntanRegisterValue: {intanRegAddress} {value}");
            }
            return value;
        }

        public void AmpSettle()
        {
            if (debugMode)
            {
                Trace.WriteLineIf(traceSwitch.TraceInfo,
                    "AmpSettle");
                return;
            }
            Trace.WriteLineIf(traceSwitch.TraceInfo,
                "Intan AmpSettle");
            var isConnected = dataSource.ConnectIfNecessary();
            intanMea.AmplifierSettle();
            dataSource.DisconnectIfNecessary(isConnected);
        }

        public int GetImpedance(int impedanceMeasureChannel)
        {
            int value;
            if (debugMode)
            {
                // A new Random is created per call. Next(1, 10*1000) yields 1 to 9999 inclusive.
                value = new System.Random().Next(1, 10*1000);
                Trace.WriteLineIf(traceSwitch.TraceInfo,
                    $"GetImpedance: {impedanceMeasureChannel} {value}");
            }
            else
            {
                var isConnected = dataSource.ConnectIfNecessary();
                value = intanMea.GetImpedanceResult((ushort) impedanceMeasureChannel);
                dataSource.DisconnectIfNecessary(isConnected);

                Trace.WriteLineIf(traceSwitch.TraceInfo,
                    $"Intan GetImpedance: {impedanceMeasureChannel} {value}");
            }
            return value;
        }

        public void StartImpedanceMeasurement(int[] parameters)
        {
            // The parameters are joined with commas for the trace in both modes, so {1,2,3} logs
            // as "1,2,3".
            var s = string.Join(",", parameters);
            if (debugMode)
            {
                Trace.WriteLineIf(traceSwitch.TraceInfo, $"StartImpedanceMeasurement: {s}");
                return;
            }
            Trace.WriteLineIf(traceSwitch.TraceInfo, @"Intan StartImpedanceMeasurement: " + s);
            var isConnected = dataSource.ConnectIfNecessary();
            intanMea.BeginImpedanceCheck(parameters);
            dataSource.DisconnectIfNecessary(isConnected);
        }
    }
}
