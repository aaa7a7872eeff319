/*
 * Freezable that holds one object in the BindingTarget dependency property; changing it raises
 * Changed, which DataResourceBindingExtension listens to so it can push the value onto its XAML
 * target.
 */
using System;
using System.Windows;

namespace AlnoTra.DraneDor
{
  public class DataResource : Freezable
  {
    #region - BindingTarget -
    public static readonly DependencyProperty BindingTargetProperty =
      DependencyProperty.Register("BindingTarget", typeof(object), typeof(DataResource), new UIPropertyMetadata(null));
    public object BindingTarget
    {
      set { SetValue(BindingTargetProperty, value); }
      get { return GetValue(BindingTargetProperty); }
    }
    #endregion - BindingTarget -

    #region - Overwrite -
    protected override Freezable CreateInstanceCore()
    {
      // Uses the runtime type so that subclasses clone as themselves.
      return (Freezable)Activator.CreateInstance(GetType());
    }

    protected override sealed void CloneCore(Freezable sourceFreezable)
    {
      base.CloneCore(sourceFreezable);
    }
    #endregion - Overwrite -
  }
}
