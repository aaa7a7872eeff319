/*
 * Describes a data source's acquisition setup (channel count, data formats, ADC zeros, gain,
 * sample timing, and resolution and range values for the electrode and analog groups) and
 * round-trips it through XML. Sample timing lives in one nanosecond tick, which the sample-rate
 * and microsecond properties convert on each access. The six PhysicalUnitValue fields start null
 * and must be filled by the SetResolution and SetRanges methods, or by Read, before Write,
 * GetXmlString or any range or resolution getter is used. Write emits elements in a fixed order,
 * and Read scans elements by name but takes the six values by position and converts Tick for
 * version 1 files.
 */
using System;
using System.Collections.Generic;
using Branelor.Usb;
using Branelor.DataStream;
using System.IO;
using System.Text;
using System.Xml;
using System.Globalization;

namespace JaldeVia
{
    public class PropertyDataSource
    {
        /// <summary>
        /// Serves both as the element name Write emits and as the end tag that stops Read, so the
        /// two must agree for saved XML to load.
        /// </summary>
        const string Name = "PropertyDataSource";
        const int WriteVersion = 2;   // 1 - saves MilliVoltResolution, 2 - saves ResolutionPerDigit in picovoltsfor both eletrode and analog group

        /// <summary>
        /// Sample period in nanoseconds: the constructor's 100000 gives 1e9 / 100000 = 10000 Hz in
        /// SampleRateElectrodes, and TickInMicroSec divides it by 1000.
        /// </summary>
        private long tick;

        /// <summary>
        /// Version of the XML being read. The constructor sets it to WriteVersion and Read replaces
        /// it from the Version attribute, using 1 when the attribute is absent. Only the Tick
        /// conversion in Read consults it, and Write ignores it and always writes WriteVersion.
        /// </summary>
        private int Version { get; set; }

        /// <summary>
        /// Can be <see cref="EnTreeValueKeyFrom.PropDeviceDataSource"/>
        /// </summary>
        public EnDataSource DeviceDataSource { get; set; }

        /// <summary>
        /// Transmission data way.
        /// </summary>
        public EnDataSourceBus DeviceDataSourceBus { get; set; }

        /// <summary>
        /// Can be <see cref="EnTreeValueKeyFrom.PropDriverVersion"/>
        /// </summary>
        public string DriverVersion { get; set; }

        /// <summary>
        /// Can be <see cref="EnTreeValueKeyFrom.PropNumberOfHardwareChannels"/>
        /// </summary>
        public int NumberOfHardwareChannels { get; set; }

        public string ChannelRoutingPath { get; set; }

        public enRawDataType RawDataType { get; set; }

        /// <summary>
        /// Can be <see cref="EnTreeValueKeyFrom.PropADCZero"/>
        /// </summary>
        public int AdcZeroElectrodeGroup { get; set; }
        /// <summary>
        /// Can be <see cref="EnTreeValueKeyFrom.PropADCZero"/>
        /// </summary>
        public int AdcZeroAnalogGroup { get; set; }

        /// <summary>
        /// Can be <see cref="EnTreeValueKeyFrom.PropDataFormat"/>
        /// </summary>
        public int DataFormatElectrodeGroup { get; set; }
        /// <summary>
        /// Can be <see cref="EnTreeValueKeyFrom.PropNumberOfDataBits"/>
        /// </summary>
        public int NumberOfDataBitsElectrodeGroup { get; set; }

        public int DataFormatAnalogGroup { get; set; }
        public int NumberOfDataBitsAnalogGroup { get; set; }

        /// <summary>
        /// Can be <see cref="EnTreeValueKeyFrom.PropUserDefinedGain"/>
        /// </summary>
        public decimal UserDefinedGainElectrodeGroup { get; set; }

        /// <summary>
        /// These six values stay null until the Set methods or Read assign them, and the getters,
        /// display strings and Write dereference them without checks.
        /// </summary>
        private PhysicalUnitValue resolutionElectrodeGroup;
        private PhysicalUnitValue resolutionAnalogGroup;
        private PhysicalUnitValue rangeMinElectrodeGroup;
        private PhysicalUnitValue rangeMaxElectrodeGroup;
        private PhysicalUnitValue rangeMinAnalogGroup;
        private PhysicalUnitValue rangeMaxAnalogGroup;

        /// <summary>
        /// Recomputed on each access by PhysicalUnitValue.GetValueInPicoUnits, which rescales
        /// RawValue from its Exponent and rounds the result to an int.
        /// </summary>
        public int ResolutionPerDigitInPicoVoltElectrodeGroup
        {
            get { return resolutionElectrodeGroup.GetValueInPicoUnits(); }
        }

        public int ResolutionPerDigitInPicoVoltAnalogGroup
        {
            get { return resolutionAnalogGroup.GetValueInPicoUnits(); }
        }

        /// <summary>
        /// Example: a tick of 100000 ns reads as 100 µs. Integer division truncates, so 1500 ns
        /// reads as 1, and setting 1 stores 1000.
        /// </summary>
        public long TickInMicroSec
        {
            // The getter returns microseconds, and the setter converts its value to nanoseconds.
            get { return tick / 1000; }
            set { tick = value * 1000; }
        }

        public long Tick
        {
            get { return tick; }
            set { tick = value; }
        }

        /// <summary>
        /// Setting converts a rate in Hz to a nanosecond period truncated to long, e.g. 30000 Hz
        /// stores 33333, and reading that tick back gives 1e9 / 33333 truncated to 30000.
        /// </summary>
        public decimal SampleRateElectrodes
        {
            get
            {
                // The division runs in long before the cast, so any fraction is dropped, and tick
                // must be non-zero when this is read.
                return (decimal)(1000000000L / tick);
            }
            set
            {
                // A rate of 0 is ignored and leaves tick unchanged rather than dividing by zero.
                if (value != 0)
                {
                    decimal num = 1e9m / value;
                    Tick = (long)num;
                }
            }
        }

        public int MaximumSampleRate { get; set; }

        public List<decimal> SampleRates { get; set; }

        /// <summary>
        /// Replaces both electrode range values together. rangeMinU and rangeMaxU become each
        /// value's Exponent, and the labels are only carried into the XML, not used when reading.
        /// </summary>
        public void SetRangesElectrodeGroup(int rangeMin, int rangeMinU, int rangeMax, int rangeMaxU, AnalogUnitEnumNet unitElectrodeGroup)
        {
            rangeMinElectrodeGroup = new PhysicalUnitValue { Label = "Electrodes Min Range", RawValue = rangeMin, Exponent = rangeMinU, Unit = unitElectrodeGroup };
            rangeMaxElectrodeGroup = new PhysicalUnitValue { Label = "Electrodes Max Range", RawValue = rangeMax, Exponent = rangeMaxU, Unit = unitElectrodeGroup };
        }

        public void SetRangesAnalogGroup(int rangeMin, int rangeMinU, int rangeMax, int rangeMaxU, AnalogUnitEnumNet unitAnalogGroup)
        {
            rangeMinAnalogGroup = new PhysicalUnitValue { Label = "Analog Min Range", RawValue = rangeMin, Exponent = rangeMinU, Unit = unitAnalogGroup };
            rangeMaxAnalogGroup = new PhysicalUnitValue { Label = "Analog Max Range", RawValue = rangeMax, Exponent = rangeMaxU, Unit = unitAnalogGroup };
        }

        /// <summary>
        /// Example: min -100000 and max 150000 micro units give -100.0 and 150.0 mV. The plus
        /// before the maximum is literal text, and F1 uses the current culture's decimal separator.
        /// </summary>
        public string VoltageRangesDisplayStringElectrodeGroup
        {
            // Examples: "-100.0 mV to +150.0 mV"
            get
            {
                var min = rangeMinElectrodeGroup.GetValueInMicroUnits();
                var max = rangeMaxElectrodeGroup.GetValueInMicroUnits();
                var minmV = (decimal)min / 1000;
                var maxmV = (decimal)max / 1000;
                return string.Format("{0:F1} mV to +{1:F1} mV", minmV, maxmV);
            }
        }

        /// <summary>
        /// Uses the same conversion as the electrode string (micro units divided by 1000, one
        /// decimal), but joins the two values with a hyphen and adds no literal plus.
        /// </summary>
        public string VoltageRangesDisplayStringAnalogGroup
        {
            // Examples: "-100.0 - 150.0 mV"
            get
            {
                var min = rangeMinAnalogGroup.GetValueInMicroUnits();
                var max = rangeMaxAnalogGroup.GetValueInMicroUnits();
                var minmV = (decimal)min / 1000;
                var maxmV = (decimal)max / 1000;
                return string.Format("{0:F1} - {1:F1} mV", minmV, maxmV);
            }
        }

        /// <summary>
        /// Each of these four getters widens an int micro-unit value to decimal, so the result
        /// never has a fractional part.
        /// </summary>
        public decimal VoltageRangeMinInMicroVoltElectrodeGroup
        {
            get { return rangeMinElectrodeGroup.GetValueInMicroUnits(); }
        }

        public decimal VoltageRangeMaxInMicroVoltElectrodeGroup
        {
            get { return rangeMaxElectrodeGroup.GetValueInMicroUnits(); }
        }

        public decimal VoltageRangeMinInMicroVoltAnalogGroup
        {
            get { return rangeMinAnalogGroup.GetValueInMicroUnits(); }
        }

        public decimal VoltageRangeMaxInMicroVoltAnalogGroup
        {
            get { return rangeMaxAnalogGroup.GetValueInMicroUnits(); }
        }

        //DataFormat:
        //1 10bit offset binary
        //2 16bit offset binary
        //3 16bit twos complement
        //4 32bit float

        public PropertyDataSource()
        {
            // The resolution and range fields are left null here, so the Set methods must run
            // before Write. The gain starts at 0 here, while Read resets it to 1 before parsing.
            Version = WriteVersion;

            DriverVersion = string.Empty;
            DeviceDataSource = EnDataSource.Undefined;
            NumberOfHardwareChannels = 0;
            RawDataType = enRawDataType.Short;
            tick = 100000; // for 10kHz sampling
            UserDefinedGainElectrodeGroup = Decimal.Zero;
        }

        /// <summary>
        /// Replaces the electrode resolution, and rpdUnit becomes the Exponent that
        /// GetValueInPicoUnits scales from.
        /// </summary>
        public void SetResolutionPerDigitElectrodeGroup(int rpd, int rpdUnit, AnalogUnitEnumNet unitElectrodeGroup)
        {
            resolutionElectrodeGroup = new PhysicalUnitValue
            {
                Label = "Resolution Electrodes",
                RawValue = rpd,
                Exponent = rpdUnit,
                Unit = unitElectrodeGroup
            };
        }

        public void SetResolutionPerDigitAnalogGroup(int rpd, int rpdUnit, AnalogUnitEnumNet unitAnalogGroup)
        {
            resolutionAnalogGroup = new PhysicalUnitValue
            {
                Label = "Resolution Analog Channels",
                RawValue = rpd,
                Exponent = rpdUnit,
                Unit = unitAnalogGroup
            };
        }

        public override string ToString()
        {
            // Reads SampleRateElectrodes, so a fresh instance prints "PropertyDataSource channels:
            // 0 sample rate: 10000".
            return String.Format("{0} channels: {1} sample rate: {2}", Name, NumberOfHardwareChannels, SampleRateElectrodes);
        }

        public string GetXmlString()
        {
            var sb = new StringBuilder();
            // Disposing the writer at the end of the using block flushes it into sb, which is why
            // sb is read only after the block.
            using (var xWriter = XmlWriter.Create(sb, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
            {
                Write(xWriter);
            }

            return sb.ToString();
        }

        public void Write(XmlWriter writer)
        {
            // Element order matters to Read. Tick follows SampleRateElectrodes so that the exact
            // tick overrides the one derived from the rate, and the six PhysicalUnitValues must
            // keep this sequence.
            writer.WriteStartElement(Name);
            writer.WriteAttributeString("Version", WriteVersion.ToString());
            writer.WriteElementString("DeviceDataSource", DeviceDataSource.ToString());
            writer.WriteElementString("DeviceDataSourceBus", DeviceDataSourceBus.ToString());
            writer.WriteElementString("DriverVersion", DriverVersion);
            writer.WriteElementString("NumberOfHardwareChannels", NumberOfHardwareChannels.ToString());
            writer.WriteElementString("RawDataType", RawDataType.ToString());
            // The getter yields a whole number from long division, which lets Read parse it back
            // with Int32.Parse.
            writer.WriteElementString("SampleRateElectrodes", SampleRateElectrodes.ToString());
            writer.WriteElementString("Tick", Tick.ToString());

            // PhysicalUnitValue.Write stores Label, RawValue and Exponent but not Unit, so after
            // Read each Unit holds its enum default.
            writer.WriteStartElement("PhysicalUnitValues");

            // now everything is in pico volts , PicoVolt => RawValue * 10^exponent
            resolutionElectrodeGroup.Write(writer);
            resolutionAnalogGroup.Write(writer);

            // all in mirco volts
            rangeMinElectrodeGroup.Write(writer);
            rangeMaxElectrodeGroup.Write(writer);

            rangeMinAnalogGroup.Write(writer);
            rangeMaxAnalogGroup.Write(writer);

            writer.WriteEndElement(); // PhysicalUnitValues

            // ADC Zero
            writer.WriteElementString("AdcZeroElectrodeGroup", AdcZeroElectrodeGroup.ToString());
            writer.WriteElementString("AdcZeroAnalogGroup", AdcZeroAnalogGroup.ToString());

            writer.WriteElementString("DataFormatElectrodeGroup", DataFormatElectrodeGroup.ToString());

            writer.WriteElementString("NumberOfDataBitsElectrodeGroup", NumberOfDataBitsElectrodeGroup.ToString());

            writer.WriteElementString("DataFormatAnalogGroup", DataFormatAnalogGroup.ToString());

            writer.WriteElementString("NumberOfDataBitsAnalogGroup", NumberOfDataBitsAnalogGroup.ToString());

            // Written with the invariant culture so the decimal point is '.', matching the first
            // parse attempt in Read.
            writer.WriteElementString("UserDefinedGainElectrodeGroup", UserDefinedGainElectrodeGroup.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement(); // PropertyDataSource
        }

        public void FromXmlString(string xmlString)
        {
            // Encodes the string as UTF-8 bytes and reads it through a stream-based XmlReader, and
            // Read then fills this instance in place.
            var ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xmlString));

            var reader = XmlReader.Create(ms);

            Read(reader);
        }

        public void Read(XmlReader reader)
        {
            // Starting at 1 means a document without a UserDefinedGainElectrodeGroup element
            // yields a gain of 1 rather than the constructor's 0.
            decimal userDefinedGain = 1;
            UserDefinedGainElectrodeGroup = userDefinedGain;

            // MoveToContent skips any declaration or whitespace so that GetAttribute reads the
            // first element's Version, and a missing attribute marks a version 1 document.
            reader.MoveToContent();

            var read = reader.GetAttribute("Version");
            if (read == null) // old version
                Version = 1;
            else
                Version = int.Parse(read);

            // move to and read the properties of this class
            while (reader.Read())
            {
                // Stops at the closing PropertyDataSource tag, leaving anything after it to the
                // caller.
                if ((reader.NodeType == XmlNodeType.EndElement && reader.Name == Name)) break;

                // Empty elements are skipped because they have no text content to parse.
                if (reader.NodeType == XmlNodeType.Element &&
                    reader.IsEmptyElement == false)
                {
                    // The loop's first Read moves past the starting element, so this fires only
                    // when the reader began on an enclosing element and meets PropertyDataSource
                    // inside the loop.
                    if (Name == reader.Name)
                    {
                        var readv = reader.GetAttribute("Version");
                        if (readv == null) // old version
                            Version = 1;
                        else
                            Version = int.Parse(readv);
                    }

                    if ("DeviceDataSource" == reader.Name)
                    {
                        // Enum.Parse takes the member name that Write produced with ToString, and
                        // text matching no member makes it throw.
                        this.DeviceDataSource = (EnDataSource)Enum.Parse(typeof(EnDataSource), reader.ReadString());
                    }

                    if ("DeviceDataSourceBus" == reader.Name)
                    {
                        this.DeviceDataSourceBus = (EnDataSourceBus)Enum.Parse(typeof(EnDataSourceBus), reader.ReadString());
                    }

                    if ("DriverVersion" == reader.Name)
                    {
                        this.DriverVersion = reader.ReadString();
                    }

                    if ("NumberOfHardwareChannels" == reader.Name)
                    {
                        this.NumberOfHardwareChannels = Int32.Parse(reader.ReadString());
                    }

                    if ("RawDataType" == reader.Name)
                    {
                        this.RawDataType = (enRawDataType)Enum.Parse(typeof(enRawDataType), reader.ReadString());
                    }

                    if ("SampleRateElectrodes" == reader.Name)
                    {
                        // Goes through the setter, which sets Tick from the rate, and the Tick
                        // element written after it then replaces that value with the exact period.
                        this.SampleRateElectrodes = Int32.Parse(reader.ReadString());
                    }

                    if ("Tick" == reader.Name)
                    {
                        this.Tick = Int32.Parse(reader.ReadString());
                        // In a version 1 file a stored 100 becomes 100000 ns, i.e. 10 kHz, and any
                        // other version keeps the value as read.
                        switch (Version)
                        {
                            case 1:
                                this.Tick *= 1000; // Version one was using microsec
                                break;
                            case 2:
                                break;
                        }
                    }

                    // The six values are read by position, not by label, in the order Write emits
                    // them. The extra Read steps from the container's start tag toward its first
                    // child, and each PhysicalUnitValue.Read consumes one whole element.
                    if ("PhysicalUnitValues" == reader.Name)
                    {
                        resolutionElectrodeGroup = new PhysicalUnitValue();
                        reader.Read();
                        resolutionElectrodeGroup.Read(reader);

                        resolutionAnalogGroup = new PhysicalUnitValue();
                        resolutionAnalogGroup.Read(reader);

                        rangeMinElectrodeGroup = new PhysicalUnitValue();
                        rangeMinElectrodeGroup.Read(reader);

                        rangeMaxElectrodeGroup = new PhysicalUnitValue();
                        rangeMaxElectrodeGroup.Read(reader);

                        rangeMinAnalogGroup = new PhysicalUnitValue();
                        rangeMinAnalogGroup.Read(reader);

                        rangeMaxAnalogGroup = new PhysicalUnitValue();
                        rangeMaxAnalogGroup.Read(reader);
                    }

                    if ("AdcZeroElectrodeGroup" == reader.Name)
                    {
                        this.AdcZeroElectrodeGroup = Int32.Parse(reader.ReadString());
                    }

                    if ("AdcZeroAnalogGroup" == reader.Name)
                    {
                        this.AdcZeroAnalogGroup = Int32.Parse(reader.ReadString());
                    }

                    if ("DataFormatElectrodeGroup" == reader.Name)
                    {
                        this.DataFormatElectrodeGroup = Int32.Parse(reader.ReadString());
                    }

                    if ("NumberOfDataBitsElectrodeGroup" == reader.Name)
                    {
                        this.NumberOfDataBitsElectrodeGroup = Int32.Parse(reader.ReadString());
                    }

                    if ("DataFormatAnalogGroup" == reader.Name)
                    {
                        this.DataFormatAnalogGroup = Int32.Parse(reader.ReadString());
                    }

                    if ("NumberOfDataBitsAnalogGroup" == reader.Name)
                    {
                        this.NumberOfDataBitsAnalogGroup = Int32.Parse(reader.ReadString());
                    }

                    if ("UserDefinedGainElectrodeGroup" == reader.Name)
                    {
                        var gainText = reader.ReadString();
                        decimal gain;
                        // Tries the invariant format that Write uses, then falls back to the
                        // current culture. So "1.5" parses in any culture, while "1,5" parses only
                        // where the current culture uses a comma, and text neither accepts makes
                        // Decimal.Parse throw.
                        if (!Decimal.TryParse(gainText, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out gain))
                            gain = Decimal.Parse(gainText);
                        this.UserDefinedGainElectrodeGroup = gain;
                    }
                }
            }
        }
    }
}
