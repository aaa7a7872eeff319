/*
 * Holds the scaling data that turns raw ADC values from a device into physical units, along with
 * sample rate, ADC and range settings, and stores it as versioned XML. The conversion factor, unit
 * and exponent live in a PhysicalUnitConversionFactors object that this class owns and forwards
 * to, and the Set methods compute a factor and store it there. Write emits elements in a fixed
 * order under Version 4. Read consumes them in that same order and skips the groups that a lower
 * stored version did not contain.
 */
namespace Branelor.DeviceTools
{
    using System;
    using System.Xml;

    public class PhysicalUnitInfoHandler
    {
        /// <summary>
        /// Created in the constructor and replaced only by Copy and GetDummyHandler. Unit, Exponent
        /// and the conversion-factor methods all go through this object, so it must not be null.
        /// </summary>
        public PhysicalUnitConversionFactors ConversionFactors
        {
            get;
            private set;
        }

        public decimal SampleRate { get; set; }

        /// <summary>
        /// The private setter means outside code changes the gain only through
        /// SetUserDefinedGainAndUpdateConversionFactor, which recomputes the factor at the same
        /// time, so gain and factor stay in step.
        /// </summary>
        public decimal UserDefinedGain { get; private set; }

        public int AdcZero { get; set; }

        public int NumberOfAdcBits { get; set; }

        public decimal VoltageRangeMinimumInMicroVolt { get; set; }

        public decimal VoltageRangeMaximumInMicroVolt { get; set; }

        public decimal RangeMaximum { get; set; }

        public decimal RangeMinimum { get; set; }

        public string RangeUnit { get; set; }
        
        public PhysicalUnitInfoHandler()
        {
            this.ConversionFactors = new PhysicalUnitConversionFactors();

            // By default set user specified gain to 1
            this.UserDefinedGain = 1;
        }

        /// <summary>
        /// The conversion factors come from PhysicalUnitConversionFactors.Copy instead of sharing
        /// the source's reference; the remaining properties are assigned across one by one.
        /// </summary>
        public static PhysicalUnitInfoHandler Copy(PhysicalUnitInfoHandler puih)
        {
            PhysicalUnitInfoHandler duplicatedPuih =
                new PhysicalUnitInfoHandler
                    {
                        ConversionFactors = PhysicalUnitConversionFactors.Copy(puih.ConversionFactors),
                        SampleRate = puih.SampleRate,
                        UserDefinedGain = puih.UserDefinedGain,
                        AdcZero = puih.AdcZero,
                        NumberOfAdcBits = puih.NumberOfAdcBits,
                        VoltageRangeMinimumInMicroVolt = puih.VoltageRangeMinimumInMicroVolt,
                        VoltageRangeMaximumInMicroVolt = puih.VoltageRangeMaximumInMicroVolt,
                        RangeMaximum = puih.RangeMaximum,
                        RangeMinimum = puih.RangeMinimum,
                        RangeUnit = puih.RangeUnit
                    };
            return duplicatedPuih;
        }

        public static PhysicalUnitInfoHandler GetDummyHandler()
        {
            // The initializer replaces the factors object the constructor already made; the
            // handler then has factor 1, sample rate 10000 and unit "V".
            PhysicalUnitInfoHandler dummyHandler = new PhysicalUnitInfoHandler { ConversionFactors = new PhysicalUnitConversionFactors() };

            dummyHandler.SetConversionFactor(1M);
            dummyHandler.SampleRate = 10000M;
            dummyHandler.ConversionFactors.Unit = "V";
            return dummyHandler;
        }

        public decimal GetConversionFactor()
        {
            return this.ConversionFactors.ConversionFactor;
        }

        public string Unit
        {
            get
            {
                return this.ConversionFactors.Unit;
            }
            set
            {
                this.ConversionFactors.Unit = value;
            }
        }

        public int Exponent
        {
            get
            {
                return this.ConversionFactors.Exponent;
            }
            set
            {
                this.ConversionFactors.SetExponent(value);
            }
        }

        public decimal GetSampleRate()
        {
            return this.SampleRate;
        }

        public void SetConversionFactor(int resolution, long voltageRange, decimal gain)
        {
            this.ConversionFactors.SetConversionFactor(CalcConversionFactor(resolution, voltageRange, gain));
        }

        public void SetSampleRate(decimal sampleRate)
        {
            this.SampleRate = sampleRate;
        }

        public (long conversionFactor, int exponent, string unit) GetConversionFactorAsLongIntegralWithExp()
        {
            return this.ConversionFactors.GetConversionFactorAsLongIntegralWithExp();
        }

        /// <summary>
        /// Factor = 2 * voltageRange * 10^9 / gain / 2^resolution. Example: resolution 16,
        /// voltageRange 1 and gain 1 give 2000000000 / 65536 = 30517.578125. The product is
        /// evaluated as long before the decimal division by gain, and a gain of 0 throws
        /// DivideByZeroException.
        /// </summary>
        private decimal CalcConversionFactor(int resolution, long voltageRange, decimal gain)
        {
            // The shift is done on a long and then cast to int; resolution 16 gives 65536.
            int resolutionPerDigit = (int)(1L << resolution);
            return 2 * voltageRange * 1000 * 1000 * 1000 / gain / resolutionPerDigit;
        }
        
        public void Write(XmlWriter writer)
        {
            // Read expects exactly this element order, so a new field goes at the end together
            // with a higher Version value and a matching version check in Read.
            writer.WriteStartElement("PhysicalUnitInfoHandler");
            writer.WriteAttributeString("Version", "4");
            this.ConversionFactors.Write(writer);
            // Decimal values are written in XML format, matching how Read parses them.
            writer.WriteElementString("SampleRate", XmlConvert.ToString(this.SampleRate));
            writer.WriteElementString("UserDefinedGain", XmlConvert.ToString(this.UserDefinedGain));
            
            /* v1 additions */
            writer.WriteElementString("AdcZero", this.AdcZero.ToString());
            writer.WriteElementString("NumberOfAdcBits", this.NumberOfAdcBits.ToString());
            
            /* v2 additions */
            writer.WriteElementString("VoltageRangeMinimumInMicroVolt", XmlConvert.ToString(this.VoltageRangeMinimumInMicroVolt));
            writer.WriteElementString("VoltageRangeMaximumInMicroVolt", XmlConvert.ToString(this.VoltageRangeMaximumInMicroVolt));

            /* v3 additions */
            writer.WriteElementString("RangeMaximum", XmlConvert.ToString(this.RangeMaximum));
            writer.WriteElementString("RangeMinimum", XmlConvert.ToString(this.RangeMinimum));

            /* v4 additions */
            writer.WriteElementString("RangeUnit", this.RangeUnit);
            
            writer.WriteEndElement();
        }

        public void Read(XmlReader reader)
        {
            int version = 0;
            // Each pass fetches the same Version attribute, so only its presence matters. Without
            // it, version stays 0 and only SampleRate and UserDefinedGain follow the factors;
            // int.Parse throws on non-numeric text.
            int count = reader.AttributeCount;
            for (int i = 0; i < count; i++)
            {
                if (reader.GetAttribute("Version") != null)
                {
                    version = int.Parse(reader.GetAttribute("Version"));
                }
            }

            // ReadStartElement and each named ReadElementContentAs call require the current
            // element to have exactly that name, so an element that is out of order or absent
            // raises an exception.
            reader.ReadStartElement("PhysicalUnitInfoHandler");
            this.ConversionFactors.Read(reader);
            this.SampleRate = reader.ReadElementContentAsDecimal("SampleRate", String.Empty);
            this.UserDefinedGain = reader.ReadElementContentAsDecimal("UserDefinedGain", string.Empty);

            // Properties from a version newer than the stored one are left untouched and keep
            // whatever this instance held before Read.
            if (version > 0)
            {
                this.AdcZero = reader.ReadElementContentAsInt("AdcZero", string.Empty);
                this.NumberOfAdcBits = reader.ReadElementContentAsInt("NumberOfAdcBits", string.Empty);
            }
            
            if (version > 1)
            {
                this.VoltageRangeMinimumInMicroVolt = reader.ReadElementContentAsDecimal("VoltageRangeMinimumInMicroVolt", string.Empty);
                this.VoltageRangeMaximumInMicroVolt = reader.ReadElementContentAsDecimal("VoltageRangeMaximumInMicroVolt", string.Empty);
            }
            
            if (version > 2)
            {
                this.RangeMaximum = reader.ReadElementContentAsDecimal("RangeMaximum", string.Empty);
                this.RangeMinimum = reader.ReadElementContentAsDecimal("RangeMinimum", string.Empty);
            }

            if (version > 3)
            {
                this.RangeUnit = reader.ReadElementContentAsString("RangeUnit", string.Empty);
            }
            
            reader.ReadEndElement();
        }

        public void SetUserDefinedGainAndUpdateConversionFactor(decimal gain, int resolutionPerDigitInPicoVolt)
        {
            UserDefinedGain = gain;

            UpdateConversionFactor(resolutionPerDigitInPicoVolt);
        }

        /// <summary>
        /// The integer is converted to decimal before dividing; for example, 1000 pV per digit with
        /// gain 10 gives a factor of 100, and a gain of 0 throws DivideByZeroException.
        /// </summary>
        private void UpdateConversionFactor(int resolutionPerDigitInPicoVolt)
        {
            this.ConversionFactors.SetConversionFactor(resolutionPerDigitInPicoVolt / this.UserDefinedGain);
        }

        public void SetConversionFactor(decimal conversionFactor)
        {
            this.ConversionFactors.SetConversionFactor(conversionFactor);
        }
    }
}
