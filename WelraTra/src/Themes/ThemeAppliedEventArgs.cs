using System;
using System.Windows;
using System.Windows.Controls;

namespace WelraTra.Themes {
	/// <summary>
	/// Event arguments used by the <see cref="ThemeAppliedEventHandler" />.
	/// </summary>
	public class ThemeAppliedEventArgs : EventArgs {

		/// <summary>
		/// Both fields are readonly and set only in the constructor, so the arguments cannot change
		/// after creation.
		/// </summary>
		private readonly FrameworkElement control;
		private readonly string newTheme;

		/// <summary>
		/// Create the theme applied event arguments.
		/// </summary>
		/// <param name="control">The control in which the theme change was instantiated.</param>
		/// <param name="newTheme">The name of the theme that was just applied.</param>
		public ThemeAppliedEventArgs(FrameworkElement control, string newTheme) {
			// No null checks here: a null control or theme name reaches handlers as is.
			this.control = control;
			this.newTheme = newTheme;
		}


		/// <summary>
		/// The framework element control source of the theme change.
		/// </summary>
		public FrameworkElement Control {
			get {
				return control;
			}
		}

		/// <summary>
		/// The name value of the new theme that was just applied.
		/// </summary>
		public string NewTheme {
			get {
				return newTheme;
			}
		}
	}
}
