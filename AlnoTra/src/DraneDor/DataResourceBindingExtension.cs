/*
 * Markup extension that supplies a property's value from a DataResource and keeps it updated:
 * ProvideValue records the target object and property, and each later Changed event of the
 * resource converts BindingTarget to the property's type and writes it back.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;

namespace AlnoTra.DraneDor
{
  public class DataResourceBindingExtension : MarkupExtension
  {
    #region - Variables -
    private Object m_bindingSource;
    private Object m_bindingTarget;
    private DataResource m_dataResource;
    #endregion - Variables -

    #region - Properties -
    public DataResource DataResource
    {
      get { return m_dataResource; }
      // Moves the Changed subscription from the old resource to the new one, so only the current
      // resource drives updates.
      set
      {
        if (m_dataResource != value)
        {
          if (m_dataResource != null)
            m_dataResource.Changed -= DataResourceChanged;
          m_dataResource = value;
          if (m_dataResource != null)
            m_dataResource.Changed += DataResourceChanged;
        }
      }
    }
    #endregion - Properties -

    #region - Ctors and Dtor -
    public DataResourceBindingExtension()
    {
    }
    #endregion - Ctors and Dtor -

    #region - Overrides -
    public override Object ProvideValue(IServiceProvider serviceProvider)
    {
      var provideValueTarget =
        (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));

      this.m_bindingSource = provideValueTarget.TargetObject;
      this.m_bindingTarget = provideValueTarget.TargetProperty;

      // DataResource must be set before ProvideValue runs. While its BindingTarget is null, a CLR
      // property gets a fresh default instance and a dependency property keeps its current value,
      // instead of being set to null.
      if (this.DataResource.BindingTarget == null && m_bindingTarget != null)
      {
        var prop = m_bindingTarget as PropertyInfo;
        if (prop != null)
        {
          try
          {
            // A type without a parameterless constructor throws here; control then falls through
            // and returns the null BindingTarget.
            return Activator.CreateInstance(prop.PropertyType);
          }
          catch (MissingMethodException)
          { }
        }

        var depProp = m_bindingTarget as DependencyProperty;
        if (depProp != null)
        {
          return ((DependencyObject)m_bindingSource).GetValue(depProp);
        }

      }
      return this.DataResource.BindingTarget;
    }
    #endregion - Overrides -

    #region - Implementations -
    void DataResourceChanged(object sender, EventArgs e)
    {
      var dataResource = (DataResource)sender;

      // Dependency properties are tried first, and only otherwise is the target treated as a CLR
      // PropertyInfo.
      var depProp = m_bindingTarget as DependencyProperty;
      if (depProp != null)
      {
        var depObject = (DependencyObject)m_bindingSource;
        var presentValue = ConvertType(dataResource.BindingTarget, depProp.PropertyType);
        depObject.SetValue(depProp, presentValue);
        return;
      }

      var prop = m_bindingTarget as PropertyInfo;
      if (prop != null)
      {
        var presentValue = ConvertType(dataResource.BindingTarget, prop.PropertyType);
        prop.SetValue(m_bindingSource, presentValue, null);
      }
    }

    private object ConvertType(object obj, Type toType)
    {
      try
      {
        // Only InvalidCastException, such as for a value that isn't IConvertible, falls back to
        // the unconverted value; format or overflow errors from ChangeType propagate.
        return Convert.ChangeType(obj, toType);
      }
      catch (InvalidCastException)
      {
        return obj;
      }
    }
    #endregion - Implementations -
  }
}
