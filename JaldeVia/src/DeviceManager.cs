/*
 * Finds the acquisition and stimulation devices that the installed instrument plugins support, and
 * keeps two lists of them current. GetSupportedInstruments asks InstrumentFactory for the
 * extensions of one category, stores the first metadata entry and fills a SupportedDevices set
 * through AddMeasurementSystemsToBootDevices. The two Load methods pass that set to a DeviceList,
 * which fills the public ID list and then raises arrival and removal events. Private handlers
 * update the list first and then forward each ID through the matching public event. Call a Load
 * method before its list is read: the list is null until then.
 */
using Branelor.DeviceList;
using Branelor.DeviceTools;
using GalteLio.PluginManagement;
using NorneMex.Core.ExtensionDefinitions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Branelor.Tools;

namespace JaldeVia
{
	public class DeviceManager
	{
		#region Members
		/// <summary>
		/// Device description text given at construction. It is only deserialized when it is
		/// non-null and the plugin category is not streaming, stimulation or analysis.
		/// </summary>
		private readonly string additionalDaqDevices;

		/// <summary>
		/// Set only when loading succeeds; the handlers below are subscribed to its arrival and
		/// removal events.
		/// </summary>
		private Branelor.DeviceList.DeviceList meaDeviceList;
		private Branelor.DeviceList.DeviceList stimulatorDeviceList;
		/// <summary>
		/// Stored by LoadAvailableDataSources so that FoundUnknownDevice can build its temporary
		/// list for the same instance.
		/// </summary>
		private int instanceIndex;

		#endregion Members

		#region Property, Event
		/// <summary>
		/// Each entry pairs a device ID with a flag that the handlers name isreadOnly; every Load
		/// call replaces the whole list.
		/// </summary>
		public List<(DeviceID, bool)> AvailableDataSourceIDs { get; private set; }

		public List<(DeviceID, bool)> AvailableStimulatorIDs { get; private set; }

		/// <summary>
		/// Set from the first metadata entry found for its category; stays null if no entry has
		/// been found yet.
		/// </summary>
		public IBranelorExtensionMetadata? DataAcquisitionMetaData { get; private set; }
		public IBranelorExtensionMetadata? StimulatorMetaData { get; private set; }

		public event Action<DeviceID>? EvtDeviceArrival;

		public event Action<DeviceID>? EvtDeviceRemoval;

		public event Action<DeviceID>? EvtStimulatorArrival;

		public event Action<DeviceID>? EvtStimulatorRemoval;

		#endregion

		public DeviceManager(string additionalDevices)
		{
			additionalDaqDevices = additionalDevices;
		}

		public ResultTuple LoadAvailableDataSources(int instIndex, bool isMe2100MultiInstance, string firmwarePath, bool isBetaScreen, bool isTestMode)
		{
			AvailableDataSourceIDs = new List<(DeviceID, bool)>();

			instanceIndex = instIndex;

			ResultTuple result = GetSupportedInstruments(out SupportedDevices bootDevices, ExtensionEnumerations.DeviceCategory.DataAcquisition);

			// The extra entry is added even when the lookup failed, but a failed result means it
			// is never used.
			if (isBetaScreen || isTestMode)
			{
				bootDevices.Add(0x1E26, 0xC547); //connect simulated Me2100 for BetaScreen to get some Tags, Blocks and Triggers
			}

			// On failure no DeviceList is built and nothing is subscribed, so
			// AvailableDataSourceIDs stays empty and no events are raised.
			if (result.IsOK())
			{
				meaDeviceList = new Branelor.DeviceList.DeviceList(bootDevices, BranelorUsbListDeviceEnum.BranelorMeaSystem);
				// BuildDeviceList fills AvailableDataSourceIDs with the devices present now; the
				// later arrivals are added by the handler below.
				meaDeviceList.BuildDeviceList(AvailableDataSourceIDs, instIndex, isMe2100MultiInstance, firmwarePath);

				meaDeviceList.EvtDeviceArrival += MeaDeviceList_EvtDeviceArrival;
				meaDeviceList.EvtDeviceRemoval += MeaDeviceList_EvtDeviceRemoval;
			}

			return result;
		}

		/// <summary>
		/// Works like LoadAvailableDataSources but for the stimulation category. It passes an empty
		/// firmware path and leaves instanceIndex unchanged.
		/// </summary>
		public ResultTuple LoadAvailableStimulators(int instIndex, bool isMe2100MultiInstance)
		{
			AvailableStimulatorIDs = new List<(DeviceID, bool)>();

			ResultTuple result = GetSupportedInstruments(out SupportedDevices bootDevices, ExtensionEnumerations.DeviceCategory.Stimulation); // type=4 => Stimulation

			if (result.IsOK())
			{
				stimulatorDeviceList = new Branelor.DeviceList.DeviceList(bootDevices, BranelorUsbListDeviceEnum.PellaRa); //doesn't matter which SDK-DeviceEnum

				stimulatorDeviceList.BuildDeviceList(AvailableStimulatorIDs, instIndex, isMe2100MultiInstance, String.Empty);

				stimulatorDeviceList.EvtDeviceArrival += StimulatorDeviceList_EvtDeviceArrival;
				stimulatorDeviceList.EvtDeviceRemoval += StimulatorDeviceList_EvtDeviceRemoval;
			}

			return result;
		}

		#region DataAcquisition
		/// <summary>
		/// The list is updated even when nothing is subscribed. For multi-instance SCU devices that
		/// carry settings, the ID is patched in place before the event, so subscribers see the
		/// completed settings.
		/// </summary>
		private void MeaDeviceList_EvtDeviceArrival(List<(DeviceID id, bool isreadOnly)> connectedDevices)
		{
			AvailableDataSourceIDs.AddRange(connectedDevices);

			if (EvtDeviceArrival != null)
			{
				foreach (DeviceID devID in connectedDevices.Select(tuple => tuple.id))
				{
					if (devID.IsScuDevice())
					{
						if (devID.IsScuMultiInstance() && devID.Me2100Settings != null)
						{
							FoundUnknownDevice(devID);
						}
					}

					EvtDeviceArrival?.Invoke(devID);
				}
			}
		}

		/// <summary>
		/// Foreign ScuMultiInstance-Devices are booted in dummy-mode, but all StreamingDevices-Settings are needed
		/// So replace the virtualDevices configuration with the correct one by using a new BranelorUsbListDevice
		/// </summary>
		private void FoundUnknownDevice(DeviceID unknownID)
		{
			List<(DeviceID id, bool isreadOnly)> dummyIDs = new List<(DeviceID id, bool isreadOnly)>();

			// The result is ignored, and this call also overwrites DataAcquisitionMetaData as a
			// side effect.
			GetSupportedInstruments(out SupportedDevices dadqDevices, ExtensionEnumerations.DeviceCategory.DataAcquisition);

			var deviceList = new Branelor.DeviceList.DeviceList(dadqDevices, BranelorUsbListDeviceEnum.BranelorMeaSystem);

			// Multi-instance is forced on, and the stored instanceIndex is used, so the temporary
			// list boots the same devices with full settings.
			deviceList.BuildDeviceList(dummyIDs, instanceIndex, true, String.Empty);

			foreach (DeviceID dummyID in dummyIDs.Select(tuple => tuple.id))
			{
				Me2100ScuSettings scuSettings = dummyID.Me2100Settings;

				if (scuSettings == null)
				{
					continue;
				}

				//trying to find scu-settings for unknownDevice
				if ((dummyID.ProductID == unknownID.ProductID) && (dummyID.SerialNumber == unknownID.SerialNumber))
				{
					if (unknownID.Me2100Settings.HeadstageSettings.Count == 0)
					{
						unknownID.Me2100Settings = dummyID.Me2100Settings;
						unknownID.PropDeviceConfig.NumVirtualDevicesConfiguration = dummyID.PropDeviceConfig.NumVirtualDevicesConfiguration;
					}
					else
					{
						foreach (KeyValuePair<string, Me2100HeadstageSetting> item in dummyID.Me2100Settings.HeadstageSettings)
						{
							//trying to find a headstage setting of dummyDevice for current unknownDevice
							foreach (KeyValuePair<string, Me2100HeadstageSetting> unknown in unknownID.Me2100Settings.HeadstageSettings)
							{
								if (unknown.Key == item.Key)
								{
									unknown.Value.Connected = true;
								}
							}
						}
					}
				}
			}
		}

		private void MeaDeviceList_EvtDeviceRemoval(DeviceID removedDevbox)
		{
			// Every entry that matches through EqualsWithoutVirtualDevice is removed, so one
			// removal event can drop several entries.
			AvailableDataSourceIDs.RemoveAll(x => x.Item1.EqualsWithoutVirtualDevice(removedDevbox));

			EvtDeviceRemoval?.Invoke(removedDevbox);
		}
		#endregion

		#region Stimulator
		/// <summary>
		/// Same pattern as the acquisition handler, without any SCU settings repair.
		/// </summary>
		private void StimulatorDeviceList_EvtDeviceArrival(List<(DeviceID, bool)> connectedDevices)
		{
			AvailableStimulatorIDs.AddRange(connectedDevices);

			if (EvtStimulatorArrival != null)
			{
				foreach (DeviceID devID in connectedDevices.Select(x => x.Item1))
				{
					EvtStimulatorArrival?.Invoke(devID);
				}
			}
		}

		private void StimulatorDeviceList_EvtDeviceRemoval(DeviceID removedDevbox)
		{
			AvailableStimulatorIDs.RemoveAll(x => x.Item1.EqualsWithoutVirtualDevice(removedDevbox));

			EvtStimulatorRemoval?.Invoke(removedDevbox);
		}
		#endregion

		/// <summary>
		/// Get all available device plugins and recieve the supported Instruments
		/// </summary>
		private ResultTuple GetSupportedInstruments(out SupportedDevices bootDevices, ExtensionEnumerations.DeviceCategory deviceCategory)
		{
			ResultTuple result;

			bootDevices = new SupportedDevices();

			Trace.TraceInformation("Get all instrument plugins for device category {0}", deviceCategory);

			// Item2 holds metadata entries, and the string of the first Item1 pair serves as the
			// failure message. The checks run in this order: a null result fails; any metadata
			// means the first entry is used; otherwise no Item1 entries gives a generic failure,
			// and any Item1 entries pass their first string through.
			Tuple<List<Tuple<string, IBranelorExtensionMetadata>>, List<IBranelorExtensionMetadata>> acquisitionPluginTypes =
				InstrumentFactory.GetAllInstrumentDescriptionsWhere(x => x.DeviceCategory == ExtensionEnumerations.GetDeviceCategoryString(deviceCategory), true);

			if (acquisitionPluginTypes == null)
			{
				Trace.TraceWarning("DataSourceMetaInfo is null");

				result = ResultTuple.CreateFailTuple("Could not get meta info from plugin");
			}
			else if (acquisitionPluginTypes.Item2.Count > 0)
			{
				// The type pattern also rejects a null first element.
				if (acquisitionPluginTypes.Item2.FirstOrDefault() is IBranelorExtensionMetadata metaData)
				{
					// Other categories still fill the boot devices but set no metadata property.
					if (deviceCategory == ExtensionEnumerations.DeviceCategory.DataAcquisition)
					{
						DataAcquisitionMetaData = metaData;
					}
					else if (deviceCategory == ExtensionEnumerations.DeviceCategory.Stimulation)
					{
						StimulatorMetaData = metaData;
					}

					result = AddMeasurementSystemsToBootDevices(bootDevices, metaData);
				}
				else
				{
					result = ResultTuple.CreateFailTuple("No metadata found");
				}
			}
			else if (acquisitionPluginTypes.Item1.Count == 0)
			{
				result = ResultTuple.CreateFailTuple($"No valid {ExtensionEnumerations.GetDeviceCategoryString(deviceCategory)} extension (meta data) found");
			}
			else
			{
				result = ResultTuple.CreateFailTuple(acquisitionPluginTypes.Item1[0].Item1);
			}

			return result;
		}

		/// <summary>
		/// Add dataSourceMetaInfo to bootDevices 
		/// </summary>
		private ResultTuple AddMeasurementSystemsToBootDevices(SupportedDevices bootDevices, IBranelorExtensionMetadata metaData)
		{
			ResultTuple result;

			var supDevices = new SupportedPluginDevices();

			string additionalDevices = additionalDaqDevices;

			if (additionalDevices != null)
			{
				if (metaData.DeviceCategory != ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.StreamingData)
				 && metaData.DeviceCategory != ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.Stimulation)
				 && metaData.DeviceCategory != ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.Analysis))
				{
					supDevices.Deserialize(additionalDevices);
				}
			}

			// Filters the deserialized extra descriptions against the plugin's SupportedDevices
			// value.
			var list = supDevices.GetSupportedDevices(metaData.SupportedDevices);

			// An empty list fails with "No supported devices found" and leaves bootDevices
			// unchanged.
			if (list.Count > 0)
			{
				bootDevices.AddRange(list);

				result = ResultTuple.CreateOkTuple();
			}
			else
			{
				result = ResultTuple.CreateFailTuple("No supported devices found");
			}

			return result;
		}


	}
}
