/*
 * Picks a display label for an enum value from its ExtraDescriptionAttribute: Ifb output mode uses
 * Description, and every other mode uses ExtraDescription.
 */
using System;
using System.ComponentModel;
using GalteLio.Parameter;

namespace AlnoTra.SysaLio.DigitalOut
{
    public static class ExtraEnumHelper
    {
        /// <summary>
        /// Falls back to the enum member name when it has no ExtraDescriptionAttribute.
        /// </summary>
        public static string GetEnumDescription(this EnOutputMode outputMode, Enum value)
        {
            // For a defined member, ToString gives its name, which GetField looks up on the enum's
            // type.
            var fi = value.GetType().GetField(value.ToString());
            ExtraDescriptionAttribute[] attributes = (ExtraDescriptionAttribute[])fi.GetCustomAttributes(typeof(ExtraDescriptionAttribute), false);
            if (attributes.Length == 0)
                return value.ToString();

            // The extension's receiver, not the value, chooses the text; only the first attribute
            // is read.
            switch (outputMode)
            {
                case EnOutputMode.Ifb:
                    return attributes[0].Description;
                default:
                    return attributes[0].ExtraDescription;
            }
        }
    }
}
