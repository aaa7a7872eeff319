/*
 * Wraps one analog-output DAC range and turns it into a readable voltage label for display.
 */
using System;
using static JaldeVia.DataSource;

namespace AlnoTra.SysaLio
{
    public class W2100DacRangeInfo
    {
        private EnAnalogOutDacRange myDacRange;

        public EnAnalogOutDacRange DacRange
        {
            get { return myDacRange; }
            private set { myDacRange = value; }
        }

        /// <summary>
        /// Only the three listed ranges have labels. Any other enum value is accepted by the
        /// constructor but throws ArgumentOutOfRangeException when this property is read.
        /// </summary>
        public string DacRangeName
        {
            get
            {
                switch (DacRange)
                {
                    case EnAnalogOutDacRange.PlusMinus2Comma5Volts:
                        return "± 2.5 V";
                    case EnAnalogOutDacRange.PlusMinus5Volts:
                        return "± 5 V";
                    case EnAnalogOutDacRange.PlusMinus10Volts:
                        return "± 10 V";
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// The range cannot be changed after construction because its setter is private.
        /// </summary>
        public W2100DacRangeInfo(EnAnalogOutDacRange dacRange)
        {
            DacRange = dacRange;
        }
    }
}
