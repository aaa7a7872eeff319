/*
 * Keeps per-array burst and network-burst detector settings in step with the input stream's MEA
 * layout and returns the entry for a given array index. When the input stream reports a
 * layout-related change, SetDetectorSettingsIds rebuilds both settings dictionaries keyed by array
 * name, keeping entries whose names survive and creating defaults for new names. The two getters
 * use the same three layout cases to find an entry: multi-linear, more than one array, or a single
 * array. Both the getters and the rebuild read BurstAnalyzerSettings, so lookups follow whatever
 * the last rebuild stored.
 */
using CommonInstruments.CommonBurstAnalyzer;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using Branelor.NeuroTools;
using Branelor.DeviceTools;
using System.Collections.Generic;
using System.Linq;

namespace LorreNia.PriteZa
{
	[BranelorExtensionMetadata(
		UniqueName = "BurstAnalyzer",
		Description = "Analyzes bursts",
		DisplayName = "Burst Analyzer",
		DeviceCategory = "None",
		PaletteCategory = "Neuro",
		Guid = "E2C945E7-9182-4CAC-8623-426630C10017",
		OperationMode = "Experimenter",
		VersionMajor = 1, VersionMinor = 0, VersionPatchLevel = 0, VersionBuild = "0",
		ReleaseTag = "Public",
		StatusTag = "Standard",
		Cardinality = "Multiple",
		BundleName = "LorreNia",
		Author = "Sample Vendor",
		Copyright = "(c) 2016 Sample Vendor. All rights reserved.",
		Url = "http://www.vendor.example",
		IconImagePath = "Resources/PriteZaIcon.png"
		)]
	public class BurstAnalyzer : BurstAnalyzerBase
	{
		public BurstAnalyzer()
		{
			// Turns tracking on for the burst display and parameter display view models; the
			// network-burst parameter view model is not touched here.
			burstAnalyzerViewModel.BurstAnalyzerDisplayViewModel.EnableTracking = true;
			burstAnalyzerViewModel.BurstAnalyzerParameterDisplayViewModel.EnableTracking = true;				
		}

		public override BurstDetectorSettings GetDetectorSettings(int arrayIndex)
		{
			// Names that fail the serial-number check return null because UpdateDetectorSettings
			// never stores them, so indexing with such a name would throw KeyNotFoundException.
			if (GetInPortStreamSettings()?.MeaLayout?.MultiWellInfo?.MultiLinearLayoutInfo != null)
			{
				string arrayName = GetInPortStreamSettings().MeaLayout.GetMultiwellArrayNameFromArrayIndex(arrayIndex);
				if (!Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(arrayName)) return null;
				return BurstAnalyzerSettings.DetectorSettings[arrayName];
			}

			// When GetInPortStreamSettings() is null, the lifted comparison is null > 1, which is
			// false, so control falls through to the single-array case.
			if (GetInPortStreamSettings()?.MeaLayout.GetNumberOfArrays() > 1)
			{
				string arrayName = GetInPortStreamSettings().MeaLayout.GetArrayNameFromArrayIndex(arrayIndex);
				return BurstAnalyzerSettings.DetectorSettings[arrayName];
			}
			// This throws InvalidOperationException if the dictionary is empty.
			return BurstAnalyzerSettings.DetectorSettings.Values.First();
		}

		/// <summary>
		/// Same lookup as GetDetectorSettings, made against the network-burst dictionary.
		/// </summary>
		public override NetworkBurstDetectorSettings GetNetworkBurstDetectorSettings(int arrayIndex)
		{
			if (GetInPortStreamSettings()?.MeaLayout?.MultiWellInfo?.MultiLinearLayoutInfo != null)
			{
				string arrayName = GetInPortStreamSettings().MeaLayout.GetMultiwellArrayNameFromArrayIndex(arrayIndex);
				if (!Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(arrayName)) return null;
				return BurstAnalyzerSettings.NetworkBurstDetectorSettings[arrayName];
			}

			if (GetInPortStreamSettings()?.MeaLayout.GetNumberOfArrays() > 1)
			{
				string arrayName = GetInPortStreamSettings().MeaLayout.GetArrayNameFromArrayIndex(arrayIndex);
				return BurstAnalyzerSettings.NetworkBurstDetectorSettings[arrayName];
			}
			// In the single-array case with one existing entry, SetDetectorSettingsIds rekeys only
			// DetectorSettings, so this dictionary's key may differ from the MEA ID; taking the
			// first value does not depend on the key.
			return BurstAnalyzerSettings.NetworkBurstDetectorSettings.Values.First();
		}

		protected override System.Windows.FrameworkElement LoadUI()
		{
			// Create an instance of the user control
			BurstAnalyzerUI mainView = new BurstAnalyzerUI()
			{
				DataContext = burstAnalyzerViewModel
			};
			// The root control is bound to the whole view model, while each nested display is
			// bound to its own sub-view-model so its bindings resolve against that object.
			mainView.BurstAnalyzerDisplay.DataContext = burstAnalyzerViewModel.BurstAnalyzerDisplayViewModel;
			mainView.BurstAnalyzerParameterDisplay.DataContext = burstAnalyzerViewModel.BurstAnalyzerParameterDisplayViewModel;
			mainView.NetworkBurstAnalyzerParameterDisplay.DataContext = burstAnalyzerViewModel.NetworkBurstAnalyzerParameterDisplayViewModel;

			// Return the populated user control
			return mainView;
		}

		/// <summary>
		/// Only the four layout-related actions rebuild the settings, and they do so before the
		/// base handler runs; every other action passes straight to the base.
		/// </summary>
		public override void HandleInPortStreamSettingsChanged(NorneMex.Core.Ports.StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize = false, DeviceID deviceID = null)
		{
			switch (changedAction)
			{
				case EnStreamSettingsChangedAction.ConnectionAdded:
				case EnStreamSettingsChangedAction.Initialize:
				case EnStreamSettingsChangedAction.SrcDataFormatChanged:
				case EnStreamSettingsChangedAction.SrcMeaLayoutChanged:
					SetDetectorSettingsIds(args.StreamSettings.MeaLayout);
					break;
				case EnStreamSettingsChangedAction.SampleInterval:
					break;
				case EnStreamSettingsChangedAction.FrameDuration:
					break;
				case EnStreamSettingsChangedAction.ADCProgrammableGain:
					break;
				case EnStreamSettingsChangedAction.VoltageScaling:
					break;
				case EnStreamSettingsChangedAction.HWChannelSetup:
					break;
				case EnStreamSettingsChangedAction.ADCRange:
					break;
				case EnStreamSettingsChangedAction.DataMask:
					break;
				case EnStreamSettingsChangedAction.ConverterBuildUp:
					break;
				case EnStreamSettingsChangedAction.SourceStreamDetails:
					break;
				default:
					break;
			}
			base.HandleInPortStreamSettingsChanged(args, changedAction, out notifyOutPort, isFromDeserialize, deviceID);
		}

		/// <summary>
		/// A null layout leaves the settings and both layout flags unchanged.
		/// </summary>
		private void SetDetectorSettingsIds(Branelor.MeaConfigurations.MeaLayout meaLayout)
		{
			if (meaLayout == null) return;

			if (meaLayout.MultiWellInfo.MultiLinearLayoutInfo != null)
			{
				// The flag tells whether the stored keys came from a multi-linear layout; only
				// then are they passed as current, so same-named entries are reused. For example,
				// stored {A, B} and new {B, C} keep B's settings, give C defaults and drop A.
				if (BurstAnalyzerSettings.IsMultiLinearLayout)
				{
					var currentMultiLinearLayout = BurstAnalyzerSettings.DetectorSettings.Keys.ToList();
					var newMultiLinearLayout = meaLayout.MultiWellInfo.MultiLinearLayoutInfo.MultiLinear.Keys.ToList();
					UpdateDetectorSettings(newMultiLinearLayout, currentMultiLinearLayout);
				}
				else
				{
					// An empty current list makes every new name get fresh default settings.
					var currentMultiLinearLayout = new List<string>();
					var newMultiLinearLayout = meaLayout.MultiWellInfo.MultiLinearLayoutInfo.MultiLinear.Keys.ToList();
					UpdateDetectorSettings(newMultiLinearLayout, currentMultiLinearLayout);
				}				
			}			
			else if (meaLayout.GetNumberOfArrays() > 1)
			{
				if (BurstAnalyzerSettings.IsMultiWellLayout)
				{
					var currentMultiwellLayout = BurstAnalyzerSettings.DetectorSettings.Keys.ToList();
					var newMultiwellLayout = meaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Select(s => s.ArrayName).ToList();
					UpdateDetectorSettings(newMultiwellLayout, currentMultiwellLayout);
				}				
				else
				{
					var currentMultiwellLayout = new List<string>();
					var newMultiwellLayout = meaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Select(s => s.ArrayName).ToList();
					UpdateDetectorSettings(newMultiwellLayout, currentMultiwellLayout);
				}
			}
			else
			{
				// With exactly one stored entry, that entry is kept and rekeyed under the MEA ID;
				// otherwise one default entry is built for the MEA ID, and if the ID fails the
				// serial-number check both dictionaries end up empty.
				if (BurstAnalyzerSettings.DetectorSettings.Count == 1)
				{
					BurstAnalyzerSettings.DetectorSettings = new Dictionary<string, BurstDetectorSettings>
					{
						{meaLayout.MeaID, BurstAnalyzerSettings.DetectorSettings.Values.First()}
					};
				}
				else
				{
					var currentMeaLayout = new List<string>();
					List<string> newMeaLayout = new List<string> { meaLayout.MeaID };
					UpdateDetectorSettings(newMeaLayout, currentMeaLayout);
				}				
			}			

			// The flags are set after the rebuild so the next layout change compares against the
			// kind of layout just applied.
			BurstAnalyzerSettings.IsMultiLinearLayout = meaLayout.MultiWellInfo.MultiLinearLayoutInfo != null;
			BurstAnalyzerSettings.IsMultiWellLayout = meaLayout.GetNumberOfArrays() > 1;
		}

		/// <summary>
		/// Key order in the result follows newDetectorSettings; a duplicate name there makes Add
		/// throw ArgumentException.
		/// </summary>
		private void UpdateDetectorSettings(List<string> newDetectorSettings, List<string> currentDetectorSettings)
		{
			var detectorSettingsTemp = new Dictionary<string, BurstDetectorSettings>();
			var networkBurstDetectorSettingsTemp = new Dictionary<string, NetworkBurstDetectorSettings>();
			foreach (var detectorKey in newDetectorSettings)
			{
				if (!Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(detectorKey))
				{
					continue;
				}

				// New dictionaries are filled before the assignments below because this line still
				// reads the old entries; reused entries are the same objects, new ones come from
				// the constructor given true.
				detectorSettingsTemp.Add(detectorKey, currentDetectorSettings.Contains(detectorKey) ? BurstAnalyzerSettings.DetectorSettings[detectorKey] : new BurstDetectorSettings(true));
				networkBurstDetectorSettingsTemp.Add(detectorKey, currentDetectorSettings.Contains(detectorKey) ? BurstAnalyzerSettings.NetworkBurstDetectorSettings[detectorKey] : new NetworkBurstDetectorSettings(true));
			}

			BurstAnalyzerSettings.DetectorSettings = detectorSettingsTemp;
			BurstAnalyzerSettings.NetworkBurstDetectorSettings = networkBurstDetectorSettingsTemp;
		}
	}
}
