/*
 * Wraps each RF output power setting with its display text and a numeric level, and collects the
 * wrapped settings into a list for selection. The text is fetched from DataSourceWireless once per
 * item at construction, while the level is recomputed from the enum on every read, rising from
 * Minus18 to Zero.
 */
using System;
using System.Collections.Generic;
using JaldeVia;
using static JaldeVia.DataSource;

namespace AlnoTra.SysaLio
{
    public class WpaOutputPowerInfo
    {
        private EnWpaRfOutputPower myOutputPower;
        private string myOutputPowerString;

        public EnWpaRfOutputPower OutputPower
        {
            get { return myOutputPower; }
            private set { myOutputPower = value; }
        }

        public string OutputPowerString
        {
            get { return myOutputPowerString; }
            private set { myOutputPowerString = value; }
        }

        /// <summary>
        /// Maps the enum value of the output power to an integer level (1, 2, 3 or 4, otherwise 0)
        /// </summary>
        public int OutputPowerValue
        {
            get
            {
                // Stays 0 for any value without a case below, so an unlisted setting yields 0
                // rather than an exception.
                int volumeValue = 0;

                switch (OutputPower)
                {
                    // Example: Minus6 matches the second case and gives 3; each further six-step
                    // drop in the name lowers the level by one, down to 1 for Minus18.
                    case EnWpaRfOutputPower.Zero:
                        volumeValue = 4;
                        break;
                    case EnWpaRfOutputPower.Minus6:
                        volumeValue = 3;
                        break;
                    case EnWpaRfOutputPower.Minus12:
                        volumeValue = 2;
                        break;
                    case EnWpaRfOutputPower.Minus18:
                        volumeValue = 1;
                        break;
                }

                return volumeValue;
            }
        }

        public WpaOutputPowerInfo(EnWpaRfOutputPower outputPower)
        {
            OutputPower = outputPower;
            OutputPowerString = DataSourceWireless.GetWpaRfOutputPowerString(outputPower);
        }

        public override string ToString()
        {
            return OutputPowerString;
        }
    }

    /// <summary>
    /// Every EnWpaRfOutputPower value, in enum order, wrapped for selection.
    /// </summary>
    public class WpaRfOutputPowerList
    {
        private List<WpaOutputPowerInfo> myPowerValues;


        public List<WpaOutputPowerInfo> PowerValues
        {
            get { return myPowerValues; }
            set { myPowerValues = value; }
        }

        public WpaRfOutputPowerList()
        {
            PowerValues = new List<WpaOutputPowerInfo>();
            // Unlike the LED state list, no value is filtered out here, so every enum member
            // appears, and a member without a level case reports 0.
            Array enumTemp = Enum.GetValues(typeof(EnWpaRfOutputPower));

            foreach (var tempPowerValue in enumTemp)
            {
                WpaOutputPowerInfo outputPowerInfoTemp = new WpaOutputPowerInfo((EnWpaRfOutputPower)tempPowerValue);
                PowerValues.Add(outputPowerInfoTemp);
            }
        }
    }
}
