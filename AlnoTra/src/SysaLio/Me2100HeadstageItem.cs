// [ description : class definition for Me2100Headstage item ]
namespace AlnoTra.SysaLio
{
	using static JaldeVia.DataSource;
	using System;
	using System.Windows.Media;
	using WpfTools.MVVM;

	/// <summary>
	/// View-model entry for one headstage. Only the IsVisible and Selected setters call OnChanged,
	/// so changes to the other properties are not announced to bindings.
	/// </summary>
	public class Me2100HeadstageItem : ViewModelBase
	{
		#region local members

		private bool selected = false;
		private bool isVisible = false;
		private string deviceName;
		private string label;
		private string serialNumber;
		/// <summary>
		/// These readonly values are set only by the constructors. The serial-only constructor
		/// leaves all three at 0, and the three-argument one leaves both indexes at 0.
		/// </summary>
		private readonly int numberOfElectrodeChannels;
		private readonly int headstageConnectorIndex;
		private readonly int multiInstanceArrayIndex;

		private ImageSource headstageIcon;

		private bool connected = false;

		#endregion local members

		#region Events

		/// <summary>
		/// Argument types for headstage events, each keyed by serial number. The LED one also
		/// carries an EnWpaLedState.
		/// </summary>
		public class LedStateChangedEventArgs : EventArgs
		{
			public string serialNumber;
			public EnWpaLedState ledState;
		}

		public class SwitchOffEventArgs : EventArgs
		{
			public string serialNumber;
		}

		#endregion Events

		#region Properties

		public string DeviceName
		{
			get
			{
				return this.deviceName;
			}

			set
			{
				this.deviceName = value;
			}
		}

		public string Label
		{
			get
			{
				return this.label;
			}

			set
			{
				this.label = value;
			}
		}

		/// <summary>
		/// Gets the combobox display string for serial.
		/// </summary>
		/// <value>The combobox display string for serial.</value>
		public string SerialNumberDisplayString
		{
			get
			{
				// A null serial displays as N/A. An empty string passes through unchanged.
				string serialNumberString = (this.SerialNumber == null) ? "N/A" : this.SerialNumber;
				return serialNumberString;
			}
		}

		/// <summary>
		/// Gets or sets the serial.
		/// </summary>
		/// <value>The serial.</value>
		public string SerialNumber
		{
			get
			{
				return this.serialNumber;
			}

			set
			{
				this.serialNumber = value;
			}
		}

		public int NumberOfElectrodeChannels
		{
			get
			{
				return this.numberOfElectrodeChannels;
			}
		}

		public int HeadstageConnectorIndex
		{
			get
			{
				return this.headstageConnectorIndex;
			}
		}

		public int MultiInstanceArrayIndex
		{
			get
			{
				return this.multiInstanceArrayIndex;
			}
		}

		public bool IsVisible
		{
			get
			{
				return this.isVisible;
			}

			set
			{
				this.isVisible = value;
				// The string has to match the property name, or bindings to IsVisible will not
				// refresh.
				this.OnChanged("IsVisible");
			}
		}

		public ImageSource HeadstageIcon
		{
			get
			{
				return this.headstageIcon;
			}

			set
			{
				this.headstageIcon = value;
			}
		}

		public bool Connected
		{
			get
			{
				return this.connected;
			}

			set
			{
				this.connected = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this item is selected.
		/// </summary>
		/// <value><c>true</c> if selected; otherwise, <c>false</c>.</value>
		public bool Selected
		{
			get
			{
				return this.selected;
			}

			set
			{
				this.selected = value;
				// The notification lets list views bound to Selected follow changes made in code.
				this.OnChanged("Selected");
			}
		}

		#endregion Properties

		#region constructor

		/// <summary>
		/// The label defaults to N/A, and DeviceName stays null.
		/// </summary>
		public Me2100HeadstageItem(string serialNumber)
		{
			this.Label = "N/A";
			this.SerialNumber = serialNumber;
			this.Connected = false;
			this.IsVisible = true;
		}

		public Me2100HeadstageItem(string serialNumber, string label, int numberOfElectrodeChannels)
		{
			this.Label = label;
			this.SerialNumber = serialNumber;
			this.numberOfElectrodeChannels = numberOfElectrodeChannels;
			this.Connected = false;
			this.IsVisible = true;
		}

		/// <summary>
		/// Because Selected is set through its property, OnChanged fires during construction.
		/// Nothing can be subscribed yet at that point, so it has no effect.
		/// </summary>
		public Me2100HeadstageItem(string deviceName, string label, string serialNumber, int numberOfElectrodeChannels, int headstageConnectorIndex, int multiInstanceArrayIndex, string iconFilename, bool connected, bool selected)
		{
			this.DeviceName = deviceName;
			this.Label = label;
			this.SerialNumber = serialNumber;
			this.numberOfElectrodeChannels = numberOfElectrodeChannels;
			this.headstageConnectorIndex = headstageConnectorIndex;
			this.multiInstanceArrayIndex = multiInstanceArrayIndex;
			this.Connected = connected;
			this.Selected = selected;
			this.IsVisible = true;
		}

		#endregion constructor

		public override string ToString()
		{
			// For example, label Left with a null serial gives "Left (N/A)". A null label is
			// concatenated as empty, giving " (N/A)".
			return this.Label + " (" + this.SerialNumberDisplayString + ")";
		}
	}
}
