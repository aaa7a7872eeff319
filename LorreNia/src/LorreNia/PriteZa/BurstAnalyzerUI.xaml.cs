/*
 * Code-behind for the burst analyzer view, plus a value converter between the network-burst
 * spike-count mode and the strings the view shows. Seven parameter text boxes select all their
 * text on focus, and the converter maps three mode values to labels and back, with "Global"
 * standing for UnsortedUnits.
 */
#region using

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;

#endregion using

namespace LorreNia.PriteZa
{
	/// <summary>
	/// Interaction logic for BurstAnalyzerUI.xaml
	/// </summary>
	public partial class BurstAnalyzerUI : UserControl
	{
		public BurstAnalyzerUI()
		{
			InitializeComponent();

			// Selecting all text on focus means typed input replaces the old value instead of
			// being inserted into it.
			MaxIntervalStartTextBox.GotFocus += (s, e) => MaxIntervalStartTextBox.SelectAll();
			MaxIntervalEndTextBox.GotFocus += (s, e) => MaxIntervalEndTextBox.SelectAll();
			MinIntervalBetweenTextBox.GotFocus += (s, e) => MinIntervalBetweenTextBox.SelectAll();
			MinDurationTextBox.GotFocus += (s, e) => MinDurationTextBox.SelectAll();
			MinNumberOfSpikesInBurstTextBox.GotFocus += (s, e) => MinNumberOfSpikesInBurstTextBox.SelectAll();
			MinChannelsActiveTextBox.GotFocus += (s, e) => MinChannelsActiveTextBox.SelectAll();
			MinSimultaneousChannelsTextBox.GotFocus += (s, e) => MinSimultaneousChannelsTextBox.SelectAll();
		}
	}

	internal class SpikeCountModeToStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Null shows the same label as UnsortedUnits, so converting back yields UnsortedUnits.
			if (value == null) return "Global";

			// Any non-null value that is not the mode enum throws ArgumentException.
			if (!( value is Branelor.NeuroTools.NetworkBurstDetectorAlgorithm.enSpikeCountMode))
			{
				throw new ArgumentException();
			}

			var mode = (Branelor.NeuroTools.NetworkBurstDetectorAlgorithm.enSpikeCountMode)value;

			switch (mode)
			{
				case Branelor.NeuroTools.NetworkBurstDetectorAlgorithm.enSpikeCountMode.UnsortedUnits:
					return "Global";
				case Branelor.NeuroTools.NetworkBurstDetectorAlgorithm.enSpikeCountMode.Signal:
					return "Signal";
				case Branelor.NeuroTools.NetworkBurstDetectorAlgorithm.enSpikeCountMode.SortedUnits:
					return "SortedUnits";
				default:
					// An enum value outside the three named modes throws.
					throw new ArgumentOutOfRangeException();
			}
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Only the exact, case-sensitive strings "Global", "Signal" and "SortedUnits" convert
			// back; a non-string throws ArgumentException and any other string throws
			// ArgumentOutOfRangeException.
			var strValue = value as string;

			if (strValue == null)
			{
				throw new ArgumentException();
			}
			
			switch (strValue)
			{
				case "Global":
					return Branelor.NeuroTools.NetworkBurstDetectorAlgorithm.enSpikeCountMode.UnsortedUnits;
				case "Signal":
					return Branelor.NeuroTools.NetworkBurstDetectorAlgorithm.enSpikeCountMode.Signal;
				case "SortedUnits":
					return Branelor.NeuroTools.NetworkBurstDetectorAlgorithm.enSpikeCountMode.SortedUnits;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
	}
}
