/*
 * Holds the saved settings for one digital event detector and converts them to and from XML with
 * YAXLib. The constructor sets defaults for the serialized values. The three bit-mask panel
 * settings and the input-bit count are filled only by InitializeBitMaskSettings, or, for the two
 * simple panels, by InitializeAdditionalSettings. The two simple panels and the bit count are not
 * serialized, so after FromXmlString they stay null or zero until one of those methods runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.Tools;
using BranelorDisplayControls.DigitalInDisplay;
using NorneMex.Core.Instruments.Accessories;
using BranelorUserControls.BitmaskButtonPanel;
using BranelorDisplayControls;
using YAXLib;
using NorneMex.Utilities;

namespace LorreNia.SolveNex
{
	public class DigitalEventDetectorSettings : InstrumentSettings
	{
		/// <summary>
		/// Only InitializeBitMaskSettings sets this, so it reads 0 on a newly constructed or
		/// deserialized instance until that call.
		/// </summary>
		private int _numDigitalInputBits;
		private const int BitMaskGridCols = 4;
		private const int BitMaskGridRows = 4;
		private const int BitMaskLabelCols = 2;
		private const int BitMaskLabelRows = 4;

		public SingleChannelEventDisplaySettings EventDisplaySettings { get; set; }

		/// <summary>
		/// A missing element is ignored on load, and FromXmlString then supplies a default
		/// instance, so loaded settings do not return null here.
		/// </summary>
		[YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
		public DigitalInDisplaySettings DigitalInDisplaySettings { get; set; }

		public enum EnDetectionType
		{
			LogicalOr,
			LogicalAnd,
			Gate
		}

		public EnDetectionType DetectionType { get; set; }

		public BitMaskButtonPanelSettings BitMaskButtonPanelSettings { get; set; }

		/// <summary>
		/// The constructor does not create this and it is not serialized, so it stays null until
		/// InitializeAdditionalSettings builds both simple panels with four labelled bits each.
		/// </summary>
		[YAXDontSerialize]
		public BitMaskButtonPanelSettings SimpleIfbBitMaskButtonPanelSettings { get; set; }

		[YAXDontSerialize]
		public BitMaskButtonPanelSettings SimpleWirelessBitMaskButtonPanelSettings { get; set; }

		/// <summary>
		/// DefaultValue indicates an old value that is used if the actual
		/// setting file does not contain the value.
		/// </summary>
		[YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = true)]
		public bool IsLedVisibleInApplication { get; set; }

		/// <summary>
		/// Stored in microseconds: the view model reads it as DeadTime * 10 ticks and writes
		/// TotalMilliseconds * 1000, so the default of 1000 is 1 ms.
		/// </summary>
		public long DeadTime { get; set; }

		/// <summary>
		/// Label to describe the event the detector belongs to, meaning:
		/// a digital event detectors has been configured to detect a certain
		/// event, e.g a stimulus click. This string here is a descriptor for
		/// that event, and will be displayed in the outputs (e.g csv or hdf5)
		/// </summary>
		[YAXErrorIfMissed(YAXExceptionTypes.Warning, DefaultValue = "")]
		public string EventLabel { get; set; }

		[YAXDontSerialize]
		public int NumDigitalInputBits
		{
			get { return _numDigitalInputBits; }
		}

		public DigitalEventDetectorSettings()
		{
			Version = 1;
			EventDisplaySettings = new SingleChannelEventDisplaySettings();
			DigitalInDisplaySettings = new DigitalInDisplaySettings();
			DetectionType = EnDetectionType.LogicalOr;
			DeadTime = 1000;
			IsLedVisibleInApplication = true;
		}

		/// <summary>
		/// Order matters: the general panel gets one bit per input with bit 0 set to 1, and then
		/// InitializeAdditionalSettings replaces both simple panels. Their bit 0 can only be set
		/// after that call returns; set earlier, it would be lost or would hit null.
		/// </summary>
		public void InitializeBitMaskSettings(int numInputBits)
		{
			_numDigitalInputBits = numInputBits;
			BitMaskButtonPanelSettings = new BitMaskButtonPanelSettings(_numDigitalInputBits);
			BitMaskButtonPanelSettings.BitMaskSettings[0].BitState = 1;

			InitializeAdditionalSettings();
			SimpleWirelessBitMaskButtonPanelSettings.BitMaskSettings[0].BitState = 1;
			SimpleIfbBitMaskButtonPanelSettings.BitMaskSettings[0].BitState = 1;
		}

		public void InitializeAdditionalSettings()
		{
			InitializeSimpleIfbSettings();
			InitializeSimpleWirelessSettings();
		}

		private void InitializeSimpleIfbSettings()
		{
			// Colours and visibilities are built to the labels' length, with one black, visible
			// entry per label, so the panel gets three parallel lists of four.
			var labels = new List<string> { "H", "G", "F", "E" };
			var colors = new List<Tuple<string, System.Windows.Media.SolidColorBrush>>();
			var visibilities = new List<bool>();
			for (int i = 0; i < labels.Count; ++i)
			{
				colors.Add(Tuple.Create(string.Empty, System.Windows.Media.Brushes.Black));
				visibilities.Add(true);
			}

			SimpleIfbBitMaskButtonPanelSettings = new BitMaskButtonPanelSettings(labels.Count, labels, colors, visibilities);
		}

		private void InitializeSimpleWirelessSettings()
		{
			var labels = new List<string> { "D", "C", "B", "A" };
			var colors = new List<Tuple<string, System.Windows.Media.SolidColorBrush>>();
			var visibilities = new List<bool>();
			for (int i = 0; i < labels.Count; ++i)
			{
				colors.Add(Tuple.Create(string.Empty, System.Windows.Media.Brushes.Black));
				visibilities.Add(true);
			}

			SimpleWirelessBitMaskButtonPanelSettings = new BitMaskButtonPanelSettings(labels.Count, labels, colors, visibilities);
		}

		public override string GetXmlString()
		{
			YAXSerializer serializer = new YAXSerializer(typeof(DigitalEventDetectorSettings));
			// If a readonly property should be serialized, use streams instead of strings.
			return serializer.Serialize(this);
		}

		/// <summary>
		/// Errors are thrown but missing elements fall back to their attribute handling. The result
		/// tuple is returned either way, and settings is null when nothing was produced.
		/// </summary>
		public static ResultTuple FromXmlString(string xmlSettingsNodeString, out DigitalEventDetectorSettings settings)
		{
			DigitalEventDetectorSettings settingsTemp = null;
			ResultTuple result = YaxSerialization.FromXmlString(xmlSettingsNodeString, out settingsTemp, YAXExceptionHandlingPolicies.ThrowErrorsOnly);

			settings = settingsTemp as DigitalEventDetectorSettings;
			if (settingsTemp != null)
			{
				if (settings.DigitalInDisplaySettings == null)
				{
					// adding new inner property to old instrument
					settings.DigitalInDisplaySettings = new DigitalInDisplaySettings();
				}
			}

			return result;
		}
	}
}
