/*
 * Converts between an enum value and a bool by comparing it with an enum member passed as the
 * converter parameter. Convert yields true on a match. ConvertBack turns true back into that
 * parameter. A null value or parameter fails at GetType with NullReferenceException before any
 * check runs.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace GalteLio.Converter
{
    public class EnumBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var enumValueType = value.GetType();
            var enumParameterType = parameter.GetType();
            if (enumValueType.IsEnum)
            {
                if (enumParameterType.IsEnum)
                {
                    // Value and parameter must be the exact same enum type. A member of a
                    // different enum throws, even if its number matches.
                    if (enumValueType == enumParameterType)
                    {
                        // Equals on boxed enums compares type and underlying value. For example,
                        // parameter set to the same member as the bound value gives true, and any
                        // other member of that enum gives false.
                        return value.Equals(parameter);
                    }
                    else
                    {
                        throw new ArgumentException("EnumBooleanConverter: called with value and parameter belonging to different enums");
                    }
                }
                else
                {
                    throw new ArgumentException("EnumBooleanConverter: called with parameter which belongs not to an enum");
                }
            }
            else
            {
                throw new ArgumentException("EnumBooleanConverter: called with value which belongs not to an enum");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var enumParameterType = parameter.GetType();
            if (enumParameterType.IsEnum)
            {
                if (targetType.IsEnum)
                {
                    // Binding back only works when the parameter's enum is exactly the property's
                    // type.
                    if (enumParameterType == targetType)
                    {
                        // Equals(true) is false for false, and also for any non-bool value. A null
                        // value throws NullReferenceException.
                        if (value.Equals(true))
                        {
                            return parameter;
                        }
                        else
                        {
                            // Binding.DoNothing leaves the source property unchanged, so a false
                            // input never clears the current selection.
                            return Binding.DoNothing;
                        }
                    }
                    else
                    {
                        throw new ArgumentException("EnumBooleanConverter: called with parameter which belongs not to the target enum");
                    }
                }
                else
                {
                    throw new ArgumentException("EnumBooleanConverter: called with target type which is not to an enum type");
                }
            }
            else
            {
                throw new ArgumentException("EnumBooleanConverter: called with parameter which belongs not to an enum");
            }
        }
    }
}
