namespace Branelor.DeviceTools
{
    using System;
    using System.Xml;

    /// <summary>
    /// <see cref="PhysicalUnitConversionFactors"/> holds a conversion factor, a unit and an exponent to convert raw values into physical values.
    /// </summary>
    public class PhysicalUnitConversionFactors
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PhysicalUnitConversionFactors"/> class.
        /// </summary>
        public PhysicalUnitConversionFactors()
        {
            // A new instance has factor 0 and exponent 0 until the internal setters are called.
            this.Unit = "unknown";
        }

        /// <summary>
        /// Gets the conversion factor.
        /// </summary>
        public decimal ConversionFactor { get; private set; }

        /// <summary>
        /// Gets or sets the unit.
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// Gets the exponent.
        /// </summary>
        public int Exponent { get; private set; }

        /// <summary>
        /// Creates a copy of the given conversion factors.
        /// </summary>
        /// <param name="puc">The conversion factors to copy.</param>
        /// <returns>The copy.</returns>
        public static PhysicalUnitConversionFactors Copy(PhysicalUnitConversionFactors puc)
        {
            return new PhysicalUnitConversionFactors
            {
                ConversionFactor = puc.ConversionFactor,
                Unit = puc.Unit,
                Exponent = puc.Exponent,
            };
        }

        /// <summary>
        /// Sets the conversion factor.
        /// </summary>
        /// <param name="factor">The conversion factor.</param>
        internal void SetConversionFactor(decimal factor)
        {
            this.ConversionFactor = factor;
        }

        /// <summary>
        /// Sets the exponent.
        /// </summary>
        /// <param name="exponent">The exponent.</param>
        internal void SetExponent(int exponent)
        {
            this.Exponent = exponent;
        }

        /// <summary>
        /// Gets the conversion factor as integral value together with its exponent and the unit.
        /// </summary>
        /// <returns>The integral value, the total exponent and the unit.</returns>
        public (long, int, string) GetConversionFactorAsLongIntegralWithExp()
        {
            long integral;
            int exponent = 0;

            // Whole-number factors are returned unchanged with exponent 0; for example, 5.0
            // becomes (5, this.Exponent).
            if (this.ConversionFactor % decimal.One == decimal.Zero)
            {
                try
                {
                    // Values outside the long range throw OverflowException, which is logged to
                    // the console and then rethrown.
                    integral = decimal.ToInt64(this.ConversionFactor);
                }
                catch (OverflowException ex)
                {
                    Console.WriteLine(ex);
                    throw;
                }
            }
            else
            {
                try
                {
                    Tuple<long, int> fraction;
                    // Factors above 1000000 that have a fraction pass 9 as the second argument;
                    // smaller ones pass int.MinValue.
                    if (this.ConversionFactor > 1000000m)
                    {
                        fraction = Branelor.Tools.Convert.DecimalFractionToLongExp(this.ConversionFactor, 9);
                    }
                    else
                    {
                        fraction = Branelor.Tools.Convert.DecimalFractionToLongExp(this.ConversionFactor, int.MinValue);
                    }

                    integral = fraction.Item1;
                    exponent = fraction.Item2;
                }
                catch (OverflowException ex)
                {
                    Console.WriteLine(ex);
                    throw;
                }
            }

            // The exponent produced by the split is added to the stored Exponent, so the caller
            // gets one combined power.
            return (integral, exponent + this.Exponent, this.Unit);
        }

        /// <summary>
        /// Write to a xml stream.
        /// </summary>
        /// <param name="writer">The stream to write to.</param>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement("ConversionFactors");
            writer.WriteStartElement("ConversionFactor");
            // WriteValue writes the decimal in invariant culture, which matches
            // ReadElementContentAsDecimal on the way back.
            writer.WriteValue(this.ConversionFactor);
            writer.WriteEndElement();
            writer.WriteElementString("Unit", this.Unit);
            writer.WriteStartElement("Exponent");
            writer.WriteValue(this.Exponent);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads from an xml stream.
        /// </summary>
        /// <param name="reader">The stream to read from.</param>
        public void Read(XmlReader reader)
        {
            reader.ReadStartElement("ConversionFactors");
            // An empty namespace is expected; the elements must appear in the order
            // ConversionFactor, Unit, Exponent, or the read throws.
            this.ConversionFactor = reader.ReadElementContentAsDecimal("ConversionFactor", string.Empty);
            this.Unit = reader.ReadElementContentAsString("Unit", string.Empty);
            this.Exponent = reader.ReadElementContentAsInt("Exponent", string.Empty);
            reader.ReadEndElement();
        }
    }
}
