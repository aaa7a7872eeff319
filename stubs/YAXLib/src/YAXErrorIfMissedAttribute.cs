// Stand-in for YAXLib's YAXErrorIfMissedAttribute (YAXLib is not served by any registry here).
using System;

namespace YAXLib
{
    /// <summary>
    /// Says how a member that is missing from the XML is treated, and which value it then gets.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class YAXErrorIfMissedAttribute : Attribute
    {
        private object defaultValue;

        public YAXErrorIfMissedAttribute(YAXExceptionTypes treatAs)
        {
            TreatAs = treatAs;
        }

        public YAXExceptionTypes TreatAs { get; }

        /// <summary>
        /// The value a missing member is set to; without it the member keeps its constructed value.
        /// </summary>
        public object DefaultValue
        {
            get => defaultValue;
            set
            {
                defaultValue = value;
                HasDefaultValue = true;
            }
        }

        internal bool HasDefaultValue { get; private set; }
    }
}
