/*
 * Holds the state of a cross-channel instrument around one electrode in-port and one electrode
 * out-port. Each array's operation lives in crossChannelOperationsPerArray, keyed by the array's
 * serial number, and is mirrored into the settings' CrossChannelOperationSettingsPerArray. The
 * SetInPort methods copy changes of the upstream stream into the in-port settings, and SetLayout
 * shows the selected array in the view model. SyncVm takes the operation the view model shows,
 * stores it through CurrentCrossChannelOperation and then calls ChangeOutputLayoutSettings. That
 * call derives the out-port layout and channel states, rebuilds the out stream's channel info with
 * MakeInfoFromChannelStateMap and notifies downstream. InitializeStreams must run before anything
 * that uses the ports or crossChannelStreamSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using WelraTra.Helper;

namespace CommonInstruments.CommonCrossChannelInstrument
{
	/// <summary>
	/// Base of the cross-channel instrument: its ports, the operation of each array (keyed by the
	/// array's serial number) and the bookkeeping of the in and out stream settings. The plug-in
	/// processes the data with the operations.
	/// </summary>
	public abstract class CrossChannelInstrumentBase : DataProcessingInstrument
	{
		/// <summary>
		/// The key comes from GetSerialNumber; while this is empty, CurrentCrossChannelOperation
		/// returns null and SetLayout selects no operation.
		/// </summary>
		protected Dictionary<string, CrossChannelOperationType> crossChannelOperationsPerArray = new Dictionary<string, CrossChannelOperationType>();
		/// <summary>
		/// The out stream's settings, created in InitializeStreams; their channel entities are
		/// rebuilt by MakeInfoFromChannelStateMap.
		/// </summary>
		protected SampledDataStreamSettings crossChannelStreamSettings;
		protected CrossChannelInstrumentViewModelBase crossChannelInstrumentViewModel;

		/// <summary>
		/// Whether <see cref="SyncVm"/> takes the view model's settings; off while the settings change.
		/// </summary>
		protected bool enableSyncVm = true;

		public CrossChannelInstrumentSettings CrossChannelInstrumentSettings
		{
			get => (CrossChannelInstrumentSettings)Settings;
			set => Settings = value;
		}

		/// <summary>
		/// The operation of the shown array; setting it also keeps its settings for that array.
		/// </summary>
		public CrossChannelOperationType CurrentCrossChannelOperation
		{
			// The lookup for the selected array is left to the subclass; an empty dictionary
			// short-circuits to null.
			get => crossChannelOperationsPerArray.Count > 0 ? GetCrossChannelOperationSettings(crossChannelInstrumentViewModel.SelectedArray) : null;
			set
			{
				// Without a view model, array 0 is used. A null serial number or a null value
				// stores nothing.
				string serialNumber = GetSerialNumber(crossChannelInstrumentViewModel?.SelectedArray ?? 0);
				if (serialNumber == null || value == null)
				{
					return;
				}

				crossChannelOperationsPerArray[serialNumber] = value;
				// The operation's settings are also written into the instrument settings, so each
				// array's choice is kept with them.
				CrossChannelInstrumentSettings.CrossChannelOperationSettingsPerArray[serialNumber] = value.Settings;
			}
		}

		protected abstract CrossChannelOperationType GetCrossChannelOperationSettings(int arrayIndex);

		protected abstract string GetSerialNumber(int arrayIndex);

		protected abstract int GetArrayIndex(string serialNumber);

		/// <summary>
		/// The channels (hardware ID and name) of each array of the layout.
		/// </summary>
		public static List<List<ChannelIdentifier>> GetAllChannelsFromLayout(MeaLayout meaLayout)
		{
			// The outer list is indexed by array index; a hardware ID without an electrode gets a
			// null label.
			return Enumerable.Range(0, meaLayout.GetNumberOfArrays())
				.Select(i => meaLayout.GetHardwareIDsForArray(i).Select(id => new ChannelIdentifier(id, meaLayout.GetElectrodeFromHardwareID(id)?.Name)).ToList())
				.ToList();
		}

		/// <summary>
		/// Whether the settings refer to a channel (a reference or a channel of the domain) that is
		/// not among <paramref name="hardwareIDs"/>, so that they do not fit the layout.
		/// </summary>
		protected static bool ReferenceChannelExists(MeaLayout meaLayout, CrossChannelOperationSettings settings, List<int> hardwareIDs)
		{
			// Collects every channel the settings name: the domain of a reference operation, a
			// simple reference channel, and both members of each pair. Each type test is
			// independent, so settings matching several contribute from each. For example, pairs
			// (5,7) checked against IDs [5,6] return true, because 7 is missing.
			var channels = new List<ChannelIdentifier>();
			if (settings is ReferenceOperationSettings reference)
			{
				channels.AddRange(reference.ChannelDomain);
			}

			if (settings is SimpleReferenceSettings simple && simple.ReferenceChannel != null)
			{
				channels.Add(simple.ReferenceChannel);
			}

			if (settings is PairwiseChannelSettings pairwise)
			{
				channels.AddRange(pairwise.Pairs.SelectMany(p => new[] { p.minuend, p.subtrahend }));
			}

			return channels.Any(c => !hardwareIDs.Contains(c.ID));
		}

		protected void InitializeStreams()
		{
			// Raw electrode data comes in and goes out as the same stream type, so downstream
			// instruments treat the output like raw data.
			AddDataInPort(new SampledDataStreamSettings(EnStreamType.Electrode, EnStreamSpecificType.ElectrodeRaw, "Raw Data")
			{
				InfoStream = new InfoStreamAnalog()
			});
			// No progress is sent at first; MakeInfoFromChannelStateMap turns progress on once the
			// input has selected channels.
			crossChannelStreamSettings = new SampledDataStreamSettings(EnStreamType.Electrode, EnStreamSpecificType.ElectrodeRaw, "Cross-Channel Data")
			{
				InfoStream = new InfoStreamAnalog(),
				DoesNotSendProgress = true
			};
			AddDataOutPort(crossChannelStreamSettings);
		}

		protected StreamSettings GetInPortStreamSettings()
		{
			var inPort = Ports.GetDataInPort(EnStreamType.Electrode);
			return inPort.InPortStreamSettings.Count > 0 ? inPort.InPortStreamSettings[0] : null;
		}

		protected override void HandleUserDefinedInstrumentNameChanged()
		{
			crossChannelInstrumentViewModel.UserDefinedInstrumentName = UserDefinedInstrumentName;
			// The out stream's label follows the user-defined name.
			SetInfoStreamLabel(crossChannelStreamSettings);
		}

		/// <summary>
		/// Shows the channels of the selected array and its operation.
		/// </summary>
		protected void SetLayout(bool reinitialize)
		{
			var streamSettings = GetInPortStreamSettings();
			if (streamSettings?.MeaLayout == null)
			{
				return;
			}

			// The shown array follows the input stream's selected array. With reinitialize, the
			// view model's layout is reset before the new layout is set.
			int arrayIndex = streamSettings.SelectedArrayIndex;
			crossChannelInstrumentViewModel.SelectedArray = arrayIndex;
			if (reinitialize)
			{
				crossChannelInstrumentViewModel.ResetLayout();
			}

			var displayLayout = streamSettings.MeaLayout.GetDisplayElectrodeArrayLayout(arrayIndex);
			string arrayName = streamSettings.MeaLayout.GetArrayNameFromArrayIndex(arrayIndex);
			// Every electrode key maps to a single grid slot (row, column) of the display layout.
			var slots = displayLayout.Electrodes.ToDictionary(e => e.Key, e => new List<Tuple<int, int>> { Tuple.Create(e.Value.GridRow, e.Value.GridColumn) });
			var names = displayLayout.Electrodes.ToDictionary(e => e.Key, e => e.Value.Name);
			var channelLayout = new ChannelLayoutDescription(displayLayout.DisplayLayoutRows, displayLayout.DisplayLayoutColumns, slots, names);
			crossChannelInstrumentViewModel.SetChannelInfo(arrayName, channelLayout, streamSettings.ChannelStateMap);
			crossChannelInstrumentViewModel.InputChannelLayoutChangedTo(displayLayout, arrayName);

			// The view model's operation is switched only when one is stored for this array.
			var operation = crossChannelOperationsPerArray.Count > 0 ? GetCrossChannelOperationSettings(arrayIndex) : null;
			if (operation != null)
			{
				crossChannelInstrumentViewModel.SelectCrossChannelOperation(operation.Settings);
			}
		}

		protected void SetSelectedElectrodeArray(int arrayIndex, bool isDataAcquisitionRunning)
		{
			crossChannelInstrumentViewModel.SelectedArray = arrayIndex;
			// The view model's layout is kept, not reset, when the array changes.
			SetLayout(false);
		}

		/// <summary>
		/// Takes the settings of the operation shown in the view model for the shown array.
		/// </summary>
		public void SyncVm()
		{
			// Nothing is stored while sync is turned off or before the input has a layout.
			if (!enableSyncVm || GetInPortStreamSettings()?.MeaLayout == null)
			{
				return;
			}

			// The operation is rebuilt from the view model's settings and stored for the selected
			// array through the setter.
			CurrentCrossChannelOperation = CrossChannelOperationTypeFactory.GetCrossChannelOperationType(crossChannelInstrumentViewModel.CurrentCrossChannelOperationViewModel.Settings);
			ChangeOutputLayoutSettings();
		}

		/// <summary>
		/// Sets the out port's layout and channel states to those of the operations' output, and
		/// tells the instruments downstream.
		/// </summary>
		public void ChangeOutputLayoutSettings()
		{
			var streamSettings = GetInPortStreamSettings();
			var outPort = Ports.GetDataOutPort(EnStreamType.Electrode);
			if (streamSettings?.MeaLayout == null || outPort == null)
			{
				return;
			}

			// With no operation or no output, the out port keeps its previous layout and channel
			// states, but the info is still rebuilt and downstream is still notified.
			var output = CurrentCrossChannelOperation?.GetOutputLayout(streamSettings.MeaLayout, streamSettings.ChannelStateMap?.Copy());
			if (output != null)
			{
				outPort.OutPortStreamSettings.MeaLayout = output.Item1;
				outPort.OutPortStreamSettings.ChannelStateMap = output.Item2;
			}

			MakeInfoFromChannelStateMap();
			outPort.SendEvtStreamSettingsChanged(new StreamSettingsChangedEventArgs(outPort.OutPortStreamSettings, outPort, EnStreamSettingsChangedAction.ChannelStateMapChanged));
		}

		/// <summary>
		/// Forgets the operations; they are made again from the settings with the next layout.
		/// </summary>
		protected void Reset()
		{
			crossChannelOperationsPerArray.Clear();
		}

		protected void ResetLayout()
		{
			crossChannelInstrumentViewModel.ResetLayout();
		}

		protected void SetInPortChannelStateMap(StreamSettingsChangedEventArgs args)
		{
			// The in-port settings with the same stream Guid as the changed stream; only the first
			// one is updated.
			var inPortStreamSettings = Ports.GetDataInPort(EnStreamType.Electrode).InPortStreamSettings.FindAll(e => e.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
			if (args.StreamSettings.ChannelStateMap != null)
			{
				// On the first map the upstream map is copied; after that,
				// GenerateMapWithSelection applies the upstream selection to the existing map.
				if (inPortStreamSettings[0].ChannelStateMap == null)
				{
					inPortStreamSettings[0].ChannelStateMap = args.StreamSettings.ChannelStateMap.Copy();
				}

				inPortStreamSettings[0].ChannelStateMap.GenerateMapWithSelection(args.StreamSettings.ChannelStateMap);
			}
			else
			{
				// A missing upstream map clears the in-port map, which leaves the out stream
				// without channels and without progress.
				inPortStreamSettings[0].ChannelStateMap = null;
			}

			MakeInfoFromChannelStateMap();
		}

		protected void SetInPortMeaLayout(StreamSettingsChangedEventArgs args)
		{
			var inPortStreamSettings = Ports.GetDataInPort(EnStreamType.Electrode).InPortStreamSettings.FindAll(e => e.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
			inPortStreamSettings[0].MeaLayout = args.StreamSettings.MeaLayout;
		}

		protected void SetInPortSampledStreamSettings(StreamSettingsChangedEventArgs args)
		{
			var inPortStreamSettings = Ports.GetDataInPort(EnStreamType.Electrode).InPortStreamSettings.FindAll(e => e.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
			((SampledDataStreamSettings)inPortStreamSettings[0]).PhysicalUnitInfoHandler = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler;
			// The in-port takes the upstream's unit handler, selected array and info stream; the
			// info stream is taken through its Copy().
			inPortStreamSettings[0].SelectedArrayIndex = args.StreamSettings.SelectedArrayIndex;
			inPortStreamSettings[0].InfoStream = args.StreamSettings.InfoStream.Copy();
		}

		protected void CopySettingsToOutPort(StreamSettingsChangedEventArgs args)
		{
			var outPort = Ports.GetDataOutPort(EnStreamType.Electrode);
			// The out port starts as a mirror of the upstream settings; ChangeOutputLayoutSettings
			// later replaces its layout and map with the operation's output.
			outPort.OutPortStreamSettings.ChannelStateMap = args.StreamSettings.ChannelStateMap?.Copy();
			outPort.OutPortStreamSettings.MeaLayout = args.StreamSettings.MeaLayout;
			var settings = (SampledDataStreamSettings)args.StreamSettings;
			var outSettings = (SampledDataStreamSettings)outPort.OutPortStreamSettings;
			outSettings.PhysicalUnitInfoHandler = settings.PhysicalUnitInfoHandler != null ? PhysicalUnitInfoHandler.Copy(settings.PhysicalUnitInfoHandler) : null;
			outSettings.SelectedArrayIndex = settings.SelectedArrayIndex;
			outSettings.Ge2100OffsetCorrection = settings.Ge2100OffsetCorrection;
		}

		/// <summary>
		/// The out stream's channels: the selected channels of the input.
		/// </summary>
		protected void MakeInfoFromChannelStateMap()
		{
			if (!(GetInPortStreamSettings() is SampledDataStreamSettings inStream))
			{
				return;
			}

			// The out stream's entity list is cleared and refilled on each call, so deselected
			// channels disappear from it.
			var infos = ((InfoStreamAnalog)crossChannelStreamSettings.InfoStream).Entities;
			infos.Clear();
			crossChannelStreamSettings.InfoStream.Stream = crossChannelStreamSettings.StreamID.Guid;
			crossChannelStreamSettings.InfoStream.SourceStream = inStream.StreamID.Guid;
			crossChannelStreamSettings.InfoStream.StreamType = enStreamType.Analog;
			SetInfoStreamLabel(crossChannelStreamSettings);
			// Progress is sent only while at least one input channel is selected; zero selected or
			// no map turns it off.
			crossChannelStreamSettings.DoesNotSendProgress = inStream.ChannelStateMap == null || inStream.ChannelStateMap.GetNumberOfSelectedChannels() == 0;
			if (inStream.ChannelStateMap == null || !(inStream.InfoStream is InfoStreamAnalog inInfo))
			{
				return;
			}

			// Only selected channels that also have an entry in the input info get an entity; each
			// entity is filled by InfoChannel.Copy from the input's entry.
			foreach (var channel in inStream.ChannelStateMap.ChannelIDs.Where(c => c.Value == ChannelStateMap.EnChannelState.Selected))
			{
				if (inInfo.Entities.Contains(channel.Key))
				{
					var info = new InfoChannel();
					info.Copy(inInfo.Entities.GetItem(channel.Key));
					infos.Add(info);
				}
			}
		}
	}
}
