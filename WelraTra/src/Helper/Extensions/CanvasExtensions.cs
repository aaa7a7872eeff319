namespace WelraTra.Helper.Extensions {
  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Media;

  /// <summary>
  /// Extended methods for canvas.
  /// </summary>
  public static class CanvasExtensions {
    /// <summary>
    /// Dependency Property on Clip To Bounds.
    /// </summary>
    public static readonly DependencyProperty ClipToBoundsProperty = DependencyProperty.RegisterAttached(
      "ClipToBounds",
      typeof(bool),
      typeof(CanvasExtensions),
      new PropertyMetadata(false, ClipToBoundsChanged));

    /// <summary>
    /// Gets the Clip To Bounds Value.
    /// </summary>
    /// <param name="depObj">A Dependency Object.</param>
    /// <returns>True if Clip to Bounds is activated for this element.</returns>
    public static bool GetClipToBounds(DependencyObject depObj) {
      return (bool)depObj.GetValue(ClipToBoundsProperty);
    }

    /// <summary>
    /// Sets the Clip to Bounds Value.
    /// </summary>
    /// <param name="depObj">A Dependency Object.</param>
    /// <param name="clipToBounds">True, if Clip to Bound is activated for this element, false otherwise.</param>
    public static void SetClipToBounds(DependencyObject depObj, bool clipToBounds) {
      depObj.SetValue(ClipToBoundsProperty, clipToBounds);
    }

    /// <summary>
    /// Defines what happens if the Clip to Buonds Changes.
    /// </summary>
    /// <param name="d"> A Dependency Object.</param>
    /// <param name="e">The corresponding event args.</param>
    private static void ClipToBoundsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
      var canvas = d as Canvas;
      if (canvas != null) {
        // Only Canvas elements react; on any other element the attached value is stored but has no
        // effect.
        canvas.ClipToBounds = (bool)e.NewValue;
      }
    }

    /// <summary>
    /// Helper function to set the Clip to bound to the current
    /// Dimension of the canvas.
    /// </summary>
    /// <param name="canvas">A canvas.</param>
    private static void SetClipToBounds(Canvas canvas) {
      // The clip is a fixed rectangle of the current ActualWidth and ActualHeight, so it has to be
      // set again when the canvas is resized.
      if (GetClipToBounds(canvas)) {
        canvas.Clip = new RectangleGeometry() {
          Rect = new Rect(0, 0, canvas.ActualWidth, canvas.ActualHeight)
        };
      }
      else {
        canvas.Clip = null;
      }
    }

    /// <summary>
    /// Extended Method for UI Element, which adds the
    /// posiblity to query a List, Array or other by means
    /// of a predicate.
    /// </summary>
    /// <param name="elements">The UI Elements.</param>
    /// <param name="query">A predicate to query the UI Elements.</param>
    /// <returns>The first element of the list which fits the Query, null if no query fits.</returns>
    internal static UIElement FirstOrDefault(this UIElementCollection elements, Func<UIElement, bool> query) {
      // Indexed access keeps the UIElementCollection order, so the element with the lowest index
      // that matches is returned.
      for (int i = 0; i < elements.Count; ++i) {
        if (query(elements[i])) {
          return elements[i];
        }
      }

      return null;
    }
  }
}
