using System;
using System.ComponentModel;

namespace GalteLio.Parameter
{
  public class ExtraDescriptionAttribute : DescriptionAttribute
  {
    public string ExtraDescription { get; private set; }

    public ExtraDescriptionAttribute(string description, string extraDescription) : base(description)
    {
      ExtraDescription = extraDescription;
    }
  }

  public class ParameterDescription : DescriptionAttribute
  {
    /// <summary>
    /// conversionFactor is a divisor; export value = value / conversionFactor.
    /// </summary>
    public ParameterDescription(string name, double conversionFactor, string unit, int precision)
    {
      this.NameForExport      = name;
      this.UnitForExport      = unit;
      this.ConversionFactorForExport  = conversionFactor;
      this.Precision          = precision;
    }

    /// <summary>
    /// String that is used for the column header of exported data files
    /// </summary>
    public string NameForExport { get; private set; }

    /// <summary>
    /// Factor by which values are divided to convert them into the export unit
    /// </summary>
    public double ConversionFactorForExport { get; private set; }

    /// <summary>
    /// Measuring unit for export data
    /// </summary>
    public string UnitForExport { get; private set; }

    public int Precision { get; private set; }

  }

  public static class ParameterHelper
  {
    /// <summary>
    /// value must be an enum member. A value with no named field, such as a combined flag, makes
    /// GetField return null, and the call then throws.
    /// </summary>
    public static ParameterDescription GetDescription(this System.Enum value)
    {
      ParameterDescription[] attributes = (ParameterDescription[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(ParameterDescription), false);

      if (attributes.Length > 0)
      {
        return attributes[0];
      }

      return null;
    }
  }
}
