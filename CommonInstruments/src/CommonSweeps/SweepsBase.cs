/*
 * Turns a continuous electrode data stream into trigger-aligned sweeps, optionally averaged per
 * channel, and publishes them on a sweep output port and an average output port while driving a
 * sweeps view model. Two handlers, one for input-stream changes and one for trigger-stream
 * changes, rebuild the shared state in a fixed order: the trigger setups list, triggered data
 * queues, trigger interval handlers, channel-to-segment map and output info streams. While
 * processing runs, DoResumeDataProcessing allocates packet buffers and averagers, and
 * DoTriggeredWork collects packets until a sweep window is complete and stitches them.
 * HandleDataPacket then splits each sweep by channel into segments and averages, which it plots
 * through the abstract PlotData and sends out. Trigger setups persist in SweepsSettings keyed by
 * serial number or array name, and the inMeaLayoutChanged flag holds back most rebuilding until a
 * layout change has finished.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;
using CommonInstruments.CommonRecorder;
using BranelorDisplayControls.SweepsDisplay;
using WelraTra.Helper;
using GalteLio;
using GalteLio.InstrumentManagement;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Instruments.TriggerHandling;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using Branelor.Tools;

namespace CommonInstruments.CommonSweeps
{
	/// <summary>
	/// Derived classes supply PlotData. The ISweepNotifier events report sweep counts and counter
	/// lifecycle to listeners outside the instrument.
	/// </summary>
	public abstract class SweepsBase : DataAndEventProcessingInstrument, ISweepNotifier
	{
		/// <summary>
		/// Created once in the constructor; every GUI update in this class goes through it, so it
		/// is never reassigned.
		/// </summary>
		protected readonly SweepsViewModel sweepsViewModel;
		/// <summary>
		/// Outer index is the trigger index, which is the position of a group ID in the sorted
		/// group list; each inner list holds the packets gathered so far for that trigger's current
		/// sweep.
		/// </summary>
		private List<List<RawDataPacket<int>>> rawDataPackets;
		/// <summary>
		/// Keyed by hardware channel ID. It is null when averaging is off, so use it only under the
		/// SumUp/AverageLastN cases.
		/// </summary>
		protected Dictionary<int, Averager> averagerDictionary;
		/// <summary>
		/// Settings of the sweep output port; its info stream segments are rebuilt by
		/// UpdateInfoStreamForOutPorts.
		/// </summary>
		protected readonly SampledDataStreamSettings sweepStreamSettings;
		/// <summary>
		/// Maps a hardware channel ID to the segment ID used on both output streams. Only channels
		/// in Snippets state get an entry, and its keys also decide which averagers are created.
		/// </summary>
		protected readonly Dictionary<int, int> mapChannelIdToSegmentId;
		/// <summary>
		/// Settings of the average output port, kept in step with the sweep port's segments.
		/// </summary>
		protected readonly StreamSettings averageStreamSettings;
		/// <summary>
		/// Per trigger index, the From timestamp of the first packet of the sweep being collected;
		/// a sweep is complete when a packet ends at this value plus the window length.
		/// </summary>
		private List<long> from;
		/// <summary>
		/// Holds a group ID of the array shown in the GUI, not a list position; GetTriggerIndex
		/// converts it before it indexes triggerSetups.
		/// </summary>
		private int selectedArrayIndex;
		/// <summary>
		/// Stored on ConnectionAdded or Initialize and read by GetTriggerEntitiesForArray to decide
		/// how trigger entities are grouped.
		/// </summary>
		private DeviceID deviceID;
		/// <summary>
		/// Set between MeaLayoutChangeStarted and MeaLayoutChangeFinished; while true, most rebuild
		/// steps are skipped because the Finished action performs a full rebuild.
		/// </summary>
		private bool inMeaLayoutChanged;

		public event Action<SweepNotificationEventArgs> EvtSweepNotification;
		public event Action<StatusBarVisibleEventArgs> EvtSweepNotificationVisible;
		public event Action<SweepNotificationAddCounterEventArgs> EvtSweepNotificationAddCounter;
		public event Action<int> EvtSweepNotificationRemoveCounters;

		/// <summary>
		/// Called once per channel and sweep; dataAverage is null unless the average type is SumUp
		/// or AverageLastN.
		/// </summary>
		protected abstract void PlotData(int hwid, DataSegment<int> dataSegment, DataAverage<int> dataAverage);

		public NorneMex.Core.Instruments.Accessories.VisualAppearance.Theme GuiTheme { get; protected set; }

		/// <summary>
		/// Typed view of the base Settings object; the setter exists so that deserialization can
		/// swap in the whole settings object.
		/// </summary>
		public SweepsSettings SweepsSettings
		{
			get { return (SweepsSettings)base.Settings; }
			private set { base.Settings = value; }
		}

		/// <summary>
		/// Settings must exist before the view model is created, because the display settings
		/// handed to both displays are read from SweepsSettings.
		/// </summary>
		protected SweepsBase()
          : base()
		{
			this.Settings = new SweepsSettings();

			// One electrode input, one trigger input with unlimited connections, and two outputs;
			// port lookups elsewhere are made by stream type, so each type is added once.
			SampledDataStreamSettings sampledDataStreamSettings = new SampledDataStreamSettings(EnStreamType.Electrode, EnStreamSpecificType.ChannelData, "Raw Data", true);
			AddDataInPort(sampledDataStreamSettings);

			var triggerInPortStreamSettings = new StreamSettings(EnStreamType.Event, EnStreamSpecificType.AnalogEvents, "Trigger Input Stream Settings", true);
			AddTriggerInPort(triggerInPortStreamSettings, EnPortMultiplicity.Unlimited);

			this.sweepStreamSettings = new SampledDataStreamSettings(EnStreamType.Sweep, EnStreamSpecificType.Continuous, "Sweeps", true)
			{
				InfoStream = new InfoStreamSegment()
			};
			AddDataOutPort(this.sweepStreamSettings);

			this.averageStreamSettings = new SampledDataStreamSettings(EnStreamType.AverageSweep, EnStreamSpecificType.Average, "Averages", true)
			{
				InfoStream = new InfoStreamSegment()
			};
			AddDataOutPort(this.averageStreamSettings);

			// Pre 0 and post 100 below match the defaults that UpdatePreAndPostTrigger and
			// UpdateInfoStreamForOutPorts fall back to when no trigger setup exists.
			this.sweepsViewModel = new SweepsViewModel(this);

			this.sweepsViewModel.SweepsDisplayViewModel.SetDisplaySettings(SweepsSettings.SweepsDisplaySettings);
			this.sweepsViewModel.SweepsDisplayViewModel.SetPreTrigger(0);
			this.sweepsViewModel.SweepsDisplayViewModel.SetPostTrigger(100);

			this.sweepsViewModel.AverageDisplayViewModel.SetDisplaySettings(SweepsSettings.AverageDisplaySettings);
			this.sweepsViewModel.AverageDisplayViewModel.SetPreTrigger(0);
			this.sweepsViewModel.AverageDisplayViewModel.SetPostTrigger(100);
			this.mapChannelIdToSegmentId = new Dictionary<int, int>();
		}

		/// <summary>
		/// Disables the view model while processing runs and reuses the resume path, so a start
		/// always begins with empty buffers, fresh averagers and cleared displays.
		/// </summary>
		protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
		{
			this.sweepsViewModel.IsEnabled = false;
			DoResumeDataProcessing(0);

			return ResultTuple.CreateOkTuple();
		}

		/// <summary>
		/// Re-enables the view model only for an explicit stop; a stop caused by a finished
		/// recording leaves it disabled.
		/// </summary>
		protected override ResultTuple DoStopDataProcessing(bool fromRecordingFinished)
		{
			if (!fromRecordingFinished)
			{
				this.sweepsViewModel.IsEnabled = true;
			}
			return ResultTuple.CreateOkTuple();
		}

		protected override ResultTuple DoSuspendDataProcessing()
		{
			return ResultTuple.CreateOkTuple();
		}

		protected override void DoContinuousWork(DataEventArgs dataEventArgs)
		{
		}

		/// <summary>
		/// The timestamp argument is not used; every resume discards the partial sweeps and
		/// restarts averaging from zero items.
		/// </summary>
		protected override ResultTuple DoResumeDataProcessing(long currentTimeStampInNanoSeconds)
		{
			this.rawDataPackets = new List<List<RawDataPacket<int>>>();
			this.from = new List<long>();
			// One buffer and one start timestamp per trigger setup, so indexes here line up with
			// triggerSetups and with the trigger index passed to DoTriggeredWork; without setups
			// both lists stay empty.
			if (this.triggerSetups != null)
			{
				for (int i = 0; i < this.triggerSetups.Count; i++)
				{
					this.rawDataPackets.Add(new List<RawDataPacket<int>>());
					this.from.Add(0);
				}
			}

			// Averagers exist only for the two averaging types, with one per mapped channel, all
			// using the current window count; any other type leaves the dictionary null.
			switch (this.SweepsSettings.AverageSettings.AverageType)
			{
				case AverageType.SumUp:
				case AverageType.AverageLastN:
				{
					this.averagerDictionary = new Dictionary<int, Averager>();
					foreach (var hwid in this.mapChannelIdToSegmentId.Keys)
					{
						this.averagerDictionary.Add(hwid,
							new Averager(this.SweepsSettings.AverageSettings.AverageType, this.SweepsSettings.AverageSettings.NumberOfAverageWindows));
					}
					break;
				}
				default:
				{
					this.averagerDictionary = null;
					break;
				}
			}

			ResetGui();
			this.sweepsViewModel.SweepsDisplayViewModel.OverviewOffline = false;
			this.sweepsViewModel.SweepsDisplayViewModel.ZoomOffline = false;
			this.sweepsViewModel.AverageDisplayViewModel.OverviewOffline = false;
			this.sweepsViewModel.AverageDisplayViewModel.ZoomOffline = false;
			return ResultTuple.CreateOkTuple();
		}

		/// <summary>
		/// Clears all four displays through UIAction, then zeroes the counters and sends a
		/// zero-count notification for every data setup, counting invalid headstages too.
		/// </summary>
		protected void ResetGui()
		{
			UIAction.Invoke(ClearAllData);

			if (GetInPortStreamSettings() != null)
			{
				if (GetTriggerInPortStreamSettings() != null)
				{
					this.sweepsViewModel.ResetSweepCounters();
					for (int i = 0; i < GetNumberOfDataSetups(true); i++)
					{
						OnEvtSweepNotification(new SweepNotificationEventArgs(0, ID, i));
					}
				}
			}
		}

		/// <summary>
		/// Accumulates packets for one trigger until the sweep window is covered, then emits the
		/// whole sweep and bumps that group's sweep counter.
		/// </summary>
		protected override void DoTriggeredWork(int triggerIndex, DataEventArgs data)
		{
			if (data is DataPacketEventArgs args)
			{
				int groupID;

				// An empty buffer means this packet opens a new sweep, so its From becomes the
				// window start.
				int count = this.rawDataPackets[triggerIndex].Count;
				if (count == 0)
				{
					// take first trigger as start
					this.from[triggerIndex] = args.DataPacket.From;
				}
				this.rawDataPackets[triggerIndex].Add(args.DataPacket);

				long to = args.DataPacket.To;
				long expectedTo = this.from[triggerIndex] + ((this.triggerSetups[triggerIndex].TriggerConfig1.PreTriggerTimeMilliSec + this.triggerSetups[triggerIndex].TriggerConfig1.PostTriggerTimeMilliSec) * 1000);

				// Completion needs an exact match: the window end is from + (pre + post) * 1000.
				// For example, with from 2,000,000, pre 20 and post 100, the sweep closes on the
				// packet whose To is 2,120,000.
				if (args.DataPacket.To == this.from[triggerIndex] + ((this.triggerSetups[triggerIndex].TriggerConfig1.PreTriggerTimeMilliSec + this.triggerSetups[triggerIndex].TriggerConfig1.PostTriggerTimeMilliSec) * 1000))
				{
					// Folds the buffered packets left to right into one packet, so the channel
					// samples end up in arrival order.
					RawDataPacket<int> rawDataPacket = this.rawDataPackets[triggerIndex][0];
					for (int i = 1; i < this.rawDataPackets[triggerIndex].Count; i++)
					{
						rawDataPacket = AddRawDataPackets(rawDataPacket, this.rawDataPackets[triggerIndex][i]);
					}
					HandleDataPacket(triggerIndex, rawDataPacket);
					// Clearing here makes the next packet for this trigger take the count == 0
					// path and start a fresh window.
					this.rawDataPackets[triggerIndex].Clear();
					// Counters are kept per group ID rather than per trigger index, so the index
					// is translated before it increments and reports.
					groupID = GetGroupID(triggerIndex);
					this.sweepsViewModel.IncrementSweepCounter(groupID);
					OnEvtSweepNotification(new SweepNotificationEventArgs(this.sweepsViewModel.GetSweepCounter(groupID), ID, groupID));
				}
			}
		}

		/// <summary>
		/// Concatenates two packets channel by channel, keyed by packet 1's channels. Example: 500
		/// samples then 300 samples give an 800-sample chunk that keeps packet 1's From and takes
		/// packet 2's Last flag. Packet 2 must hold every channel of packet 1, and channels found
		/// only in packet 2 are dropped.
		/// </summary>
		private RawDataPacket<int> AddRawDataPackets(RawDataPacket<int> rawDataPacket1, RawDataPacket<int> rawDataPacket2)
		{
			Dictionary<int, DataChunk<int>> dataSegments = new Dictionary<int, DataChunk<int>>();
			foreach (KeyValuePair<int, DataChunk<int>> kvp in rawDataPacket1.Data)
			{
				int lengthSegment1 = kvp.Value.Data.Length;
				int lengthSegment2 = rawDataPacket2.Data[kvp.Key].Data.Length;
				int[] samples = new int[lengthSegment1 + lengthSegment2];
				System.Array.Copy(kvp.Value.Data, 0, samples, 0, lengthSegment1);
				System.Array.Copy(rawDataPacket2.Data[kvp.Key].Data, 0, samples, lengthSegment1, lengthSegment2);
				dataSegments[kvp.Key] =
					new DataChunk<int>(kvp.Key, rawDataPacket1.From, rawDataPacket2.Data[kvp.Key].Last, samples);
			}
			// The merged packet spans packet 1's From to packet 2's To.
			RawDataPacket<int> rawDataPacket = new RawDataPacket<int>(rawDataPacket1.From, rawDataPacket2.To, dataSegments);
			return rawDataPacket;
		}

		/// <summary>
		/// The local named hwId holds the group ID for the trigger. Multi-linear layouts take their
		/// channel IDs from the input info stream entities of that group; other layouts take the
		/// hardware IDs of that array from the sweep port's layout.
		/// </summary>
		protected virtual void HandleDataPacket(int triggerIndex, RawDataPacket<int> rawDataPacket)
		{
			int hwId = GetGroupID(triggerIndex);
			List<int> hwids = GetInPortStreamSettings().MeaLayout.MultiWellInfo.MultiLinearLayoutInfo != null
				? ((InfoStreamAnalog)GetInPortStreamSettings().InfoStream).Entities.GetIDs(hwId)
				: sweepStreamSettings.MeaLayout.GetHardwareIDsForArray(hwId);

			HandleDataPacket(triggerIndex, hwids, rawDataPacket);
		}

		/// <summary>
		/// Emits one segment per mapped channel and, when averaging, updates that channel's
		/// averager and possibly sends its average.
		/// </summary>
		protected void HandleDataPacket(int triggerIndex, List<int> hwids, RawDataPacket<int> rawDataPacket)
		{
			foreach (int hwid in hwids)
			{
				// Channels without a segment ID are not in Snippets state, so they are neither
				// plotted nor sent.
				if (!this.mapChannelIdToSegmentId.ContainsKey(hwid))
					continue;

				var samples = new Dictionary<int, int[]> { [hwid] = rawDataPacket.Data[hwid].Data };

				int segId = this.mapChannelIdToSegmentId[hwid];
				// The segment timestamp is moved from the window start to the trigger point.
				// Example: From 2,000,000 with pre 20 gives 2,020,000.
				var from = rawDataPacket.From + (this.triggerSetups[triggerIndex].TriggerConfig1.PreTriggerTimeMilliSec * 1000);
				var isLast = rawDataPacket.Data[hwid].Last;
				DataSegment<int> dataSegment = new DataSegment<int>(segId, from, isLast, samples, 0);

				DataAverage<int> dataAverage = null;

				// The mean and standard deviation are cast to int, which truncates toward zero, so
				// 12.7 becomes 12 and -3.9 becomes -3.
				switch (this.SweepsSettings.AverageSettings.AverageType)
				{
					case AverageType.SumUp:
					case AverageType.AverageLastN:
					{
						this.averagerDictionary[hwid].AddItem(rawDataPacket.Data[hwid].Data);
						var mean = this.averagerDictionary[hwid].GetMean();
						var standardDeviation = this.averagerDictionary[hwid].GetStdDeviation(mean);
						// Unlike the segment, the average keeps the unshifted window start and
						// also carries the averager's item count.
						dataAverage = new DataAverage<int>(segId, rawDataPacket.From, rawDataPacket.To, isLast,
							Array.ConvertAll(mean, item => (int)item), Array.ConvertAll(standardDeviation, item => (int)item), this.averagerDictionary[hwid].GetNumberOfSamples());
						break;
					}
				}

				// Plotting happens before sending, so the display shows each sweep whether or not
				// its average is complete.
				PlotData(hwid, dataSegment, dataAverage);
				SendData(rawDataPacket.To, dataSegment);

				switch (this.SweepsSettings.AverageSettings.AverageType)
				{
					case AverageType.Disabled:
					{
						break;
					}
					case AverageType.SumUp:
					case AverageType.AverageLastN:
					{
						// An average is sent only once its averager reports completion; continue
						// then skips the progress event below, since SendData for the average
						// already sends progress.
						if (this.averagerDictionary[hwid].IsCompleted)
						{
							SendData(rawDataPacket.To, dataAverage);
							continue;
						}

						break;
					}
					default:
					{
						break;
					}
				}
				// Progress moves on the average port even when no average was sent. This covers
				// Disabled too, so consumers of the average stream are not left waiting.
				Ports.GetDataOutPort(EnStreamType.AverageSweep).SendEvtProgress(new ProgressEventArgs(rawDataPacket.To, this.averageStreamSettings.StreamID));
			}
		}

		/// <summary>
		/// Sends first-data, the segment, then progress, all stamped with the sweep's end time, on
		/// the sweep port.
		/// </summary>
		protected virtual void SendData(long to, DataSegment<int> dataSegment)
		{
			// new PRM inner mechanism
			Ports.GetDataOutPort(EnStreamType.Sweep).SendEvtFirstData(new ProgressEventArgs(to, this.sweepStreamSettings.StreamID));
			var e = new DataSegmentEventArgs(this.sweepStreamSettings.StreamID, dataSegment);
			Ports.GetDataOutPort(EnStreamType.Sweep).SendEvtNewDataSegments(e);
			Ports.GetDataOutPort(EnStreamType.Sweep).SendEvtProgress(new ProgressEventArgs(to, this.sweepStreamSettings.StreamID));
		}

		/// <summary>
		/// Same three-step order as the segment overload, but on the average port with the average
		/// stream ID.
		/// </summary>
		protected virtual void SendData(long to, DataAverage<int> dataAverage)
		{
			// new PRM inner mechanism
			Ports.GetDataOutPort(EnStreamType.AverageSweep).SendEvtFirstData(new ProgressEventArgs(to, this.averageStreamSettings.StreamID));
			var e = new DataAverageEventArgs(this.averageStreamSettings.StreamID, dataAverage);
			Ports.GetDataOutPort(EnStreamType.AverageSweep).SendEvtNewDataAverage(e);
			Ports.GetDataOutPort(EnStreamType.AverageSweep).SendEvtProgress(new ProgressEventArgs(to, this.averageStreamSettings.StreamID));
		}

		/// <summary>
		/// Progress from the triggered base logic goes only to the sweep port; HandleDataPacket
		/// advances the average port.
		/// </summary>
		protected override void HandleProgressForTriggeredInstrument(long progress)
		{
			Ports.GetDataOutPort(EnStreamType.Sweep).SendEvtProgress(new ProgressEventArgs(progress, this.sweepStreamSettings.StreamID));
		}

		/// <summary>
		/// Pushes the trigger choice for the selected array into the view model. Labels are
		/// collected only when exactly one trigger connection has a channel state map, and they
		/// serve only to check that trigger events exist.
		/// </summary>
		private void UpdateMultiIndependentWellInfo(DeviceID deviceID)
		{
			TriggerInPort triggerInPort = Ports.GetTriggerInPort();
			List<string> triggerLabels = new List<string>();
			List<StreamSettings> triggerStreamSettings = triggerInPort?.InPortStreamSettings;
			if (triggerStreamSettings != null && triggerInPort.NumberOfConnections == 1)
			{
				if (triggerInPort.InPortStreamSettings.First().ChannelStateMap != null)
				{
					foreach (KeyValuePair<int, InfoEvent> kvp in ((InfoStreamEvent)triggerInPort.InPortStreamSettings[0].InfoStream).Entities.GetItems().OrderBy(item => item.Key))
					{
						triggerLabels.Add(kvp.Value.Label);
					}
				}
			}

			// With no trigger events, or once EventEntityIDStart is -1 (the placeholder for no
			// entity), the view model is reset to an empty trigger state.
			if (triggerLabels.Count <= 0)
			{
				this.sweepsViewModel.InitEmptyTriggerStreamInfo();
				return;
			}

			if (this.triggerSetups == null || this.triggerSetups.Count <= 0)
				return;

			// Needs a trigger setup for the selected array that has at least one available trigger
			// stream; otherwise the view model is left as it is.
			int triggerIndex = GetTriggerIndex(this.selectedArrayIndex);
			if (triggerIndex < 0 ||
				this.triggerSetups[triggerIndex].AvailableTriggerStreams == null ||
				this.triggerSetups[triggerIndex].AvailableTriggerStreams.AvailableTriggerStreams == null ||
				this.triggerSetups[triggerIndex].AvailableTriggerStreams.AvailableTriggerStreams.Count <= 0)
				return;

			InfoStreamEvent infoStreamEvent = (InfoStreamEvent)triggerInPort.InPortStreamSettings.First().InfoStream;
			if (this.triggerSetups[triggerIndex].TriggerConfig1.EventEntityIDStart == -1)
			{
				this.sweepsViewModel.InitEmptyTriggerStreamInfo();
				return;
			}

			// The group shown is that of the chosen start entity, and the first available trigger
			// stream is passed along with it.
			int groupID = infoStreamEvent.Entities.GetItem(this.triggerSetups[triggerIndex].TriggerConfig1.EventEntityIDStart).GroupID;
			this.sweepsViewModel.InitTriggerStreamInfo(this.selectedArrayIndex, groupID, this.triggerSetups[triggerIndex].TriggerConfig1.EventEntityIDStart,
				this.triggerSetups[triggerIndex].AvailableTriggerStreams.AvailableTriggerStreams.First(), infoStreamEvent, deviceID);
		}

		/// <summary>
		/// Keeps the ports, trigger setups and GUI in step with changes to the electrode input.
		/// Outside a layout change, the common rebuild order is: reconcile the setup dictionary,
		/// clear the setups, build queues, setups and handlers, then rebuild the output info
		/// streams, the GUI and the trigger display. Later steps read what earlier ones produce.
		/// </summary>
		public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize, DeviceID deviceID)
		{
			// Started and Finished match no case in the switch below, so for them only this block
			// runs; Finished performs the full rebuild that was held back during the change.
			if (changedAction == EnStreamSettingsChangedAction.MeaLayoutChangeStarted)
			{
				this.inMeaLayoutChanged = true;
			}
			else if (changedAction == EnStreamSettingsChangedAction.MeaLayoutChangeFinished)
			{
				this.inMeaLayoutChanged = false;
				if (GetInPortStreamSettings() != null)
				{
					UpdateMultiWellInfo(deviceID, GetInPortStreamSettings().MeaLayout);
				}
				UpdateTriggerSetups();
				if (GetInPortStreamSettings() != null && GetTriggerInPortStreamSettings() != null)
				{
					InitTriggeredDataQueue();
					InitTriggerSetups();
					InitTriggerEventHandling();
				}
				UpdateInfoStreamForOutPorts();
				UpdateSweepGui();
				UpdatePreAndPostTrigger(deviceID);
			}

			switch (changedAction)
			{
				case EnStreamSettingsChangedAction.ConnectionAdded:
				case EnStreamSettingsChangedAction.Initialize:
					// Stored before anything else, because InitTriggerSetups reaches
					// GetTriggerEntitiesForArray, which reads this field.
					this.deviceID = deviceID;
					if (!this.inMeaLayoutChanged)
					{
						UpdateMultiWellInfo(deviceID, args.StreamSettings.MeaLayout);
						UpdateTriggerSetups();
					}
					UpdateChannelStateMap(args);
					UpdateMeaLayoutOfOutPorts(args);
					UpdateGainValues(args);
					if (!this.inMeaLayoutChanged && GetInPortStreamSettings() != null && GetTriggerInPortStreamSettings() != null)
					{
						InitTriggeredDataQueue();
						if (this.triggerSetups == null)
						{
							InitTriggerSetups();
						}
						InitTriggerEventHandling();
					}
					UpdateInfoStreamForOutPorts();
					// Registers the input with the progress handler so its progress takes part
					// from now on.
					this.progressHandler.AddStream(args.StreamSettings);
					UpdateSweepGui();
					UpdatePreAndPostTrigger(deviceID);
					break;
				// Change replaces the input's channel state map with a fresh copy each time,
				// whereas Edit and DSChange keep an existing map and only regenerate its
				// selection.
				case EnStreamSettingsChangedAction.Change:
					if (!this.inMeaLayoutChanged)
					{
						UpdateMultiWellInfo(deviceID, args.StreamSettings.MeaLayout);
					}
					List<StreamSettings> streamSettings = Ports.GetDataInPort(EnStreamType.Electrode).InPortStreamSettings.FindAll(s => s.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
					if (args.StreamSettings.ChannelStateMap == null)
					{
						streamSettings[0].ChannelStateMap = null;
					}
					else
					{
						streamSettings[0].ChannelStateMap = args.StreamSettings.ChannelStateMap.Copy();
						streamSettings[0].ChannelStateMap.GenerateMapWithSelection(args.StreamSettings.ChannelStateMap);
					}
					UpdateMeaLayoutOfInPort(args);
					UpdateMeaLayout(args);
					UpdateMeaLayoutOfOutPorts(args);
					// The setups are cleared here and not rebuilt in this case, so the info stream
					// and trigger display that follow use the defaults of 0 and 100.
					UpdateTriggerSetups();
					UpdateInfoStreamForOutPorts();
					UpdateSweepGui();
					UpdatePreAndPostTrigger(deviceID);
					break;
				// Edit reruns the whole chain but, during a layout change, skips every step that
				// reads trigger setups; the Finished action redoes them later.
				case EnStreamSettingsChangedAction.Edit:
					if (!this.inMeaLayoutChanged)
					{
						UpdateMultiWellInfo(deviceID, args.StreamSettings.MeaLayout);
					}
					UpdateChannelStateMap(args);
					UpdateMeaLayoutOfInPort(args);
					UpdateMeaLayout(args);
					UpdateMeaLayoutOfOutPorts(args);
					UpdateGainValues(args);
					if (!this.inMeaLayoutChanged)
					{
						UpdateTriggerSetups();
					}
					if (!this.inMeaLayoutChanged && GetInPortStreamSettings() != null && GetTriggerInPortStreamSettings() != null)
					{
						InitTriggeredDataQueue();
						InitTriggerSetups();
						InitTriggerEventHandling();
					}
					if (!this.inMeaLayoutChanged)
					{
						UpdateInfoStreamForOutPorts();
					}
					UpdateSweepGui();
					if (!this.inMeaLayoutChanged)
					{
						UpdatePreAndPostTrigger(deviceID);
					}
					this.progressHandler.UpdateDoesNotSendProgress(args.StreamSettings.StreamID, args.StreamSettings.DoesNotSendProgress);
					break;
				// Clears the sweep port's map and layout and drops the trigger setups, so no sweep
				// is built from a stream that is gone.
				case EnStreamSettingsChangedAction.ConnectionRemoved:
				case EnStreamSettingsChangedAction.Remove:
					DataOutPort sweepsOutPort = Ports.GetDataOutPort(EnStreamType.Sweep);
					sweepsOutPort.OutPortStreamSettings.ChannelStateMap = null;
					sweepsOutPort.OutPortStreamSettings.MeaLayout = null;
					if (!this.inMeaLayoutChanged)
					{
						UpdateTriggerSetups();
					}
					this.progressHandler.RemoveStream(args.StreamSettings.StreamID);
					break;
				// A channel selection change: the sweep port gets a copy of the new map and the
				// segments are rebuilt, so the set of sent channels follows the selection.
				case EnStreamSettingsChangedAction.DSChange:
					UpdateChannelStateMap(args);
					Ports.GetDataOutPort(EnStreamType.Sweep).OutPortStreamSettings.ChannelStateMap = args.StreamSettings.ChannelStateMap?.Copy();
					if (!this.inMeaLayoutChanged)
					{
						UpdateInfoStreamForOutPorts();
					}
					UpdateSweepGui();
					if (!this.inMeaLayoutChanged)
					{
						UpdatePreAndPostTrigger(deviceID);
					}
					break;
				// Pushes the new sample rate into every triggered data queue that already has a
				// stream, in both queue lists.
				case EnStreamSettingsChangedAction.DPChange:
					UpdateMeaLayout(args);
					UpdateMeaLayoutOfOutPorts(args);
					UpdateGainValues(args);
					UpdateInfoStreamForOutPorts();
					if (!this.inMeaLayoutChanged)
					{
						if (this.triggeredDataQueues1 != null)
						{
							foreach (TriggeredDataQueue triggeredDataQueue in this.triggeredDataQueues1)
							{
								if (triggeredDataQueue.GetStreamIDs().Any())
									triggeredDataQueue.SetSampleRate(args.StreamSettings.StreamID, ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler.GetSampleRate());
							}
						}

						if (this.triggeredDataQueues2 != null)
						{
							foreach (TriggeredDataQueue triggeredDataQueue in this.triggeredDataQueues2)
							{
								if (triggeredDataQueue.GetStreamIDs().Any())
									triggeredDataQueue.SetSampleRate(args.StreamSettings.StreamID, ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler.GetSampleRate());
							}
						}
					}
					break;
				// Copies the offset correction to the input and the sweep port, then recomputes
				// the gains, which also refreshes the calibration data.
				case EnStreamSettingsChangedAction.OffsetCorrection:
					((SampledDataStreamSettings)GetInPortStreamSettings()).Ge2100OffsetCorrection = ((SampledDataStreamSettings)args.StreamSettings).Ge2100OffsetCorrection;
					((SampledDataStreamSettings)Ports.GetDataOutPort(EnStreamType.Sweep).OutPortStreamSettings).Ge2100OffsetCorrection =
						((SampledDataStreamSettings)args.StreamSettings).Ge2100OffsetCorrection;
					UpdateGainValues(args);
					UpdateInfoStreamForOutPorts();
					break;
				// Sets only the offset correction on the ports and both displays, without
				// rebuilding calibration data or info streams.
				case EnStreamSettingsChangedAction.ChangeOffsetCorrection:
					SampledDataStreamSettings in_settings = (SampledDataStreamSettings)GetInPortStreamSettings();
					in_settings.Ge2100OffsetCorrection = ((SampledDataStreamSettings)args.StreamSettings).Ge2100OffsetCorrection;
					var out_settings = (SampledDataStreamSettings)Ports.GetDataOutPort(EnStreamType.Sweep).OutPortStreamSettings;
					out_settings.Ge2100OffsetCorrection = ((SampledDataStreamSettings)args.StreamSettings).Ge2100OffsetCorrection;
					this.sweepsViewModel.SweepsDisplayViewModel.GainValues.Ge2100OffsetCorrection = in_settings.Ge2100OffsetCorrection;
					this.sweepsViewModel.AverageDisplayViewModel.GainValues.Ge2100OffsetCorrection = in_settings.Ge2100OffsetCorrection;
					break;
				// Switches the displayed array; both the input entry and the sweep port record the
				// new index before the layout and trigger display refresh.
				case EnStreamSettingsChangedAction.ChangeAreaOfInterest:
					this.selectedArrayIndex = args.StreamSettings.SelectedArrayIndex;
					List<StreamSettings> inOutPortStreamSettings = Ports.GetDataInPort(EnStreamType.Electrode).InPortStreamSettings.FindAll(s => s.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
					inOutPortStreamSettings[0].SelectedArrayIndex = this.selectedArrayIndex;
					Ports.GetDataOutPort(EnStreamType.Sweep).OutPortStreamSettings.SelectedArrayIndex = this.selectedArrayIndex;
					UpdateSweepGui();
					if (!this.inMeaLayoutChanged)
					{
						UpdatePreAndPostTrigger(deviceID);
					}
					break;
			}

			notifyOutPort = true;
		}

		/// <summary>
		/// Drops the trigger setups and both queue lists and resets the sweep counters; callers
		/// rebuild afterward with the Init methods when both inputs exist.
		/// </summary>
		private void UpdateTriggerSetups()
		{
			this.triggerSetups = null;
			this.triggeredDataQueues1 = null;
			this.triggeredDataQueues2 = null;
			ClearSweep();
		}

		/// <summary>
		/// Builds one trigger setup per electrode group, in sorted group order, so list positions
		/// match GetTriggerIndex. Stored setups are reused only if they include the electrode
		/// stream and start on the current trigger stream; otherwise a default setup is created and
		/// stored under the same key.
		/// </summary>
		private void InitTriggerSetups()
		{
			StreamSettings electrodeStreamSettings = GetInPortStreamSettings();
			List<int> multiWellArrayIDs = ((InfoStreamAnalog)electrodeStreamSettings.InfoStream).Entities.GetGroupIDs();
			multiWellArrayIDs.Sort();

			StreamSettings eventStreamSettings = GetTriggerInPortStreamSettings();
			enEventSubType eventType = ((InfoStreamEvent)eventStreamSettings.InfoStream).DataSubType;
			bool isAnalogTrigger = eventType == enEventSubType.AnalogEvent_Falling_Edge ||
								   eventType == enEventSubType.AnalogEvent_Rising_Edge;

			List<int> arrayIDs = ((InfoStreamEvent)eventStreamSettings.InfoStream).Entities.GetGroupIDs();
			arrayIDs.Sort();

			this.triggerSetups = new List<TriggerSetup>();

			foreach (int arrayID in multiWellArrayIDs)
			{
				string serialNumber = GetSerialNumber(arrayID);
				List<int> triggerEventEntitiesIDs =
					GetTriggerEntitiesForArray(arrayIDs.Count, multiWellArrayIDs.Count, arrayID, isAnalogTrigger);

				triggerEventEntitiesIDs.Sort();

				if (this.SweepsSettings.TriggerSetupDictionary.ContainsKey(serialNumber))
				{
					if (this.SweepsSettings.TriggerSetupDictionary[serialNumber].TriggerStreamConfigurationCollection.Contains(electrodeStreamSettings.StreamID) &&
						(this.SweepsSettings.TriggerSetupDictionary[serialNumber].TriggerConfig1.EventStreamIDStart != null &&
						 this.SweepsSettings.TriggerSetupDictionary[serialNumber].TriggerConfig1.EventStreamIDStart.Equals(GetTriggerInPortStreamSettings().StreamID)))
					{
						// A stored entity that is not among the current ones is shifted by the
						// saved headstage offset. Example: stored 7, offset 4, first current
						// entity 12 gives 7 - 4 + 12 = 15. With no saved offset the stored setup
						// is dropped.
						if (!triggerEventEntitiesIDs.Contains(this.SweepsSettings.TriggerSetupDictionary[serialNumber].TriggerConfig1.EventEntityIDStart))
						{
							if (this.SweepsSettings.HeadstageOffsetDictionary.TryGetValue(serialNumber, out int headstageOffset))
							{
								this.SweepsSettings.TriggerSetupDictionary[serialNumber].TriggerConfig1.EventEntityIDStart = this.SweepsSettings.TriggerSetupDictionary[serialNumber].TriggerConfig1.EventEntityIDStart - headstageOffset + triggerEventEntitiesIDs.First();
							}
							else
							{
								this.SweepsSettings.TriggerSetupDictionary.Remove(serialNumber);
							}
						}
					}
					else
					{
						this.SweepsSettings.TriggerSetupDictionary.Remove(serialNumber);
					}
				}

				if (this.SweepsSettings.TriggerSetupDictionary.ContainsKey(serialNumber))
				{
					// Reused setups get a fresh available-stream list built from the current
					// trigger stream info.
					this.SweepsSettings.TriggerSetupDictionary[serialNumber].AvailableTriggerStreams = new TriggerStreamInfoList();
					this.SweepsSettings.TriggerSetupDictionary[serialNumber].AddAvailableTriggerStream(eventStreamSettings.StreamID, eventStreamSettings.StreamID.SourceInstrumentID, (InfoStreamEvent)eventStreamSettings.InfoStream);
					this.triggerSetups.Add(this.SweepsSettings.TriggerSetupDictionary[serialNumber]);
				}
				else
				{
					// New setups start on the first candidate entity, which is -1 when
					// GetTriggerEntitiesForArray finds none.
					TriggerSetup triggerSetup = new TriggerSetup()
					{
						TriggerConfig1 = new TriggerConfiguration("Sweep Trigger " + arrayID,
							EnTriggerType.PosEdge, (StreamID)null, (StreamID)null, 100, 0)
					};
					triggerSetup.AddContinuousStream(electrodeStreamSettings.StreamID);
					triggerSetup.SetTriggerConfiguration(electrodeStreamSettings.StreamID, false, true, 0);
					StreamID voltageStreamID = GetTriggerInPortStreamSettings().StreamID;
					triggerSetup.AddContinuousStream(voltageStreamID);
					triggerSetup.AddAvailableTriggerStream(voltageStreamID, voltageStreamID.SourceInstrumentID, new InfoStreamEvent());
					triggerSetup.TriggerConfig1.EventStreamIDStart = voltageStreamID;
					triggerSetup.TriggerConfig1.EventEntityIDStart = GetTriggerEntitiesForArray(arrayIDs.Count, multiWellArrayIDs.Count, arrayID, isAnalogTrigger).First();
					triggerSetup.SetTriggerConfiguration(voltageStreamID, false, true, 0);
					this.SweepsSettings.TriggerSetupDictionary.Add(serialNumber, triggerSetup);
					this.triggerSetups.Add(triggerSetup);
				}
			}

			// Records offsets only after all setups are resolved, so the next call can remap
			// stored entity IDs against the current ones.
			UpdateHeadstageOffset(multiWellArrayIDs, arrayIDs, isAnalogTrigger);

			ClearSweep();
		}

		/// <summary>
		/// Records each group's smallest trigger entity ID under its serial number. Every group
		/// needs a distinct serial, since Dictionary.Add throws ArgumentException on a repeated
		/// key.
		/// </summary>
		private void UpdateHeadstageOffset(List<int> multiWellArrayIDs, List<int> arrayIDs, bool isAnalogTrigger)
		{
			this.SweepsSettings.HeadstageOffsetDictionary.Clear();

			foreach (int arrayID in multiWellArrayIDs)
			{
				string serialNumber = GetSerialNumber(arrayID);
				List<int> triggerEventEntitiesIDs =
					GetTriggerEntitiesForArray(arrayIDs.Count, multiWellArrayIDs.Count, arrayID, isAnalogTrigger);
				triggerEventEntitiesIDs.Sort();
				this.SweepsSettings.HeadstageOffsetDictionary.Add(serialNumber, triggerEventEntitiesIDs.First());
			}
		}

		/// <summary>
		/// Lists the trigger entity IDs a group may use, and never returns an empty list, because
		/// -1 stands in for none. Analog triggers use every entity on the device types checked here
		/// and only the group's entities on other devices; digital triggers use every entity only
		/// when there is exactly one trigger group.
		/// </summary>
		private List<int> GetTriggerEntitiesForArray(int triggerEventsCount, int multiWellArrayCount, int arrayID, bool isAnalogTrigger)
		{
			List<int> triggerEventEntitiesIDs;
			if (isAnalogTrigger)
			{
				bool isMeaPlus = this.deviceID.IsMea21Device();
				if (isMeaPlus || this.deviceID.IsMea21LiteDevice())
				{
					triggerEventEntitiesIDs = ((InfoStreamEvent)GetTriggerInPortStreamSettings().InfoStream).Entities.GetItems().Count > 0 ? ((InfoStreamEvent)GetTriggerInPortStreamSettings().InfoStream).Entities.Select(e => e.ID).ToList() : new List<int>() { -1 };
				}
				else
				{
					triggerEventEntitiesIDs = ((InfoStreamEvent)GetTriggerInPortStreamSettings().InfoStream).Entities.GetItems(arrayID).Count > 0 ? ((InfoStreamEvent)GetTriggerInPortStreamSettings().InfoStream).Entities.GetItems(arrayID).Select(e => e.ID).ToList() : new List<int>() { -1 };
				}
			}
			else
			{
				if (triggerEventsCount == 1)
				{
					triggerEventEntitiesIDs = ((InfoStreamEvent)GetTriggerInPortStreamSettings().InfoStream).Entities.GetItems().Count > 0 ? ((InfoStreamEvent)GetTriggerInPortStreamSettings().InfoStream).Entities.Select(e => e.ID).ToList() : new List<int>() { -1 };
				}
				else
				{
					triggerEventEntitiesIDs = new List<int>() { -1 };
				}
			}
			return triggerEventEntitiesIDs;
		}

		/// <summary>
		/// Returns the key under which a group's trigger setup is stored: a headstage serial from
		/// the first channel of the group on multi-linear layouts, the array name on multi-array
		/// layouts, otherwise the MEA ID. Without an input layout it returns an empty string.
		/// </summary>
		protected string GetSerialNumber(int groupID)
		{
			StreamSettings eventStreamSettings = GetInPortStreamSettings();
			if (eventStreamSettings?.MeaLayout == null)
				return string.Empty;

			if (eventStreamSettings.MeaLayout.MultiWellInfo.MultiLinearLayoutInfo != null)
			{
				foreach (InfoChannel infoChannel in ((InfoStreamAnalog)eventStreamSettings.InfoStream).Entities)
				{
					if (infoChannel.GroupID == groupID)
						return eventStreamSettings.MeaLayout.MultiWellInfo.MultiLinearLayoutInfo.GetSerialNumberForHwID(infoChannel.ID);
				}
				return string.Empty;
			}
			
			if (eventStreamSettings.MeaLayout.GetNumberOfArrays() > 1)
				return eventStreamSettings.MeaLayout.GetArrayNameFromArrayIndex(groupID);
			return eventStreamSettings.MeaLayout.MeaID;
		}

		/// <summary>
		/// Converts a group ID into a trigger index through sorted group IDs. Example: groups {3,
		/// 1, 2} sort to [1, 2, 3], so group 2 gives 1; an unknown group gives -1.
		/// </summary>
		protected int GetTriggerIndex(int groupID)
		{
			List<int> arrayIDs = ((InfoStreamAnalog)GetInPortStreamSettings().InfoStream).Entities.GetGroupIDs();
			arrayIDs.Sort();
			int triggerIndex = arrayIDs.IndexOf(groupID);
			return triggerIndex;
		}

		/// <summary>
		/// The inverse of GetTriggerIndex; an index outside the group list throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		protected int GetGroupID(int triggerIndex)
		{
			List<int> arrayIDs = ((InfoStreamAnalog)GetInPortStreamSettings().InfoStream).Entities.GetGroupIDs();
			arrayIDs.Sort();
			return arrayIDs[triggerIndex];
		}
		
		/// <summary>
		/// Counts data setups. The result is -1 without an input, which makes callers' loops run
		/// zero times. Multi-linear layouts count headstage entries, and only valid serials unless
		/// withInvalid is set; other layouts count arrays.
		/// </summary>
		private int GetNumberOfDataSetups(bool withInvalid = false)
		{
			StreamSettings dataOutPortStreamSettings = GetInPortStreamSettings();

			if (dataOutPortStreamSettings == null)
				return -1;

			if (dataOutPortStreamSettings.MeaLayout?.MultiWellInfo.MultiLinearLayoutInfo?.MultiLinear == null)
			{
				return dataOutPortStreamSettings.MeaLayout.GetNumberOfArrays();
			}

			return dataOutPortStreamSettings.MeaLayout.MultiWellInfo.MultiLinearLayoutInfo.MultiLinear.Count(entry => withInvalid || Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(entry.Key));
		}

		/// <summary>
		/// The trigger-input counterpart of HandleInPortStreamSettingsChanged, with the same
		/// rebuild order, but it never asks for out-port notification. After the switch it
		/// refreshes the view model's trigger info unless a layout change is in progress.
		/// </summary>
		public override void HandleTriggerInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPorts, bool isFromDeserialize, DeviceID deviceID)
		{
			notifyOutPorts = false;
			if (changedAction == EnStreamSettingsChangedAction.MeaLayoutChangeStarted)
			{
				this.inMeaLayoutChanged = true;
			}
			else if (changedAction == EnStreamSettingsChangedAction.MeaLayoutChangeFinished)
			{
				this.inMeaLayoutChanged = false;
				if (GetInPortStreamSettings() != null)
				{
					UpdateMultiWellInfo(deviceID, GetInPortStreamSettings().MeaLayout);
				}
				UpdateTriggerSetups();
				if (GetInPortStreamSettings() != null && GetTriggerInPortStreamSettings() != null)
				{
					InitTriggeredDataQueue();
					InitTriggerSetups();
					InitTriggerEventHandling();
				}
				UpdateInfoStreamForOutPorts();
				UpdateSweepGui();
				UpdatePreAndPostTrigger(deviceID);
			}

			switch (changedAction)
			{
				case EnStreamSettingsChangedAction.ConnectionAdded:
				case EnStreamSettingsChangedAction.Initialize:
					this.deviceID = deviceID;
					if (!this.inMeaLayoutChanged && GetInPortStreamSettings() != null)
					{
						UpdateMultiWellInfo(deviceID, GetInPortStreamSettings().MeaLayout);
					}
					if (!this.inMeaLayoutChanged)
					{
						UpdateTriggerSetups();
					}
					if (!this.inMeaLayoutChanged && GetInPortStreamSettings() != null && GetTriggerInPortStreamSettings() != null)
					{
						InitTriggeredDataQueue();
						if (this.triggerSetups == null)
						{
							InitTriggerSetups();
						}
						InitTriggerEventHandling();
					}
					UpdateInfoStreamForOutPorts();
					UpdatePreAndPostTrigger(deviceID);
					this.progressHandler.AddStream(args.StreamSettings);
					break;
				case EnStreamSettingsChangedAction.Change:
					if (!this.inMeaLayoutChanged && GetInPortStreamSettings() != null)
					{
						UpdateMultiWellInfo(deviceID, GetInPortStreamSettings().MeaLayout);
					}
					UpdateTriggerSetups();
					if (!this.inMeaLayoutChanged && GetInPortStreamSettings() != null && GetTriggerInPortStreamSettings() != null)
					{
						InitTriggeredDataQueue();
						InitTriggerSetups();
						InitTriggerEventHandling();
					}
					UpdateInfoStreamForOutPorts();
					UpdateSweepGui();
					UpdatePreAndPostTrigger(deviceID);
					break;
				case EnStreamSettingsChangedAction.Edit:
					if (!this.inMeaLayoutChanged && GetInPortStreamSettings() != null)
					{
						UpdateMultiWellInfo(deviceID, GetInPortStreamSettings().MeaLayout);
					}
					if (!this.inMeaLayoutChanged)
					{
						UpdateTriggerSetups();
					}

					if (!this.inMeaLayoutChanged && GetInPortStreamSettings() != null && GetTriggerInPortStreamSettings() != null)
					{
						InitTriggeredDataQueue();
						InitTriggerSetups();
						InitTriggerEventHandling();
					}
					if (!this.inMeaLayoutChanged)
					{
						UpdateInfoStreamForOutPorts();
						UpdatePreAndPostTrigger(deviceID);
					}
					this.progressHandler.UpdateDoesNotSendProgress(args.StreamSettings.StreamID, args.StreamSettings.DoesNotSendProgress);
					break;
				case EnStreamSettingsChangedAction.ConnectionRemoved:
				case EnStreamSettingsChangedAction.Remove:
					UpdateTriggerSetups();
					this.progressHandler.RemoveStream(args.StreamSettings.StreamID);
					break;
				// Points each trigger setup at the first trigger entity whose group equals that
				// setup's index, or -1 when the group has none.
				case EnStreamSettingsChangedAction.ChangeTriggerAreaOfInterest:
					if (this.inMeaLayoutChanged)
						return;
					int triggerIndexAoiChange = 0;
					while (triggerIndexAoiChange < GetNumberOfDataSetups())
					{
						int groupID = ((InfoStreamEvent)args.StreamSettings.InfoStream).Entities.GetItems(triggerIndexAoiChange).Count > 0 ? ((InfoStreamEvent)args.StreamSettings.InfoStream).Entities.GetItems(triggerIndexAoiChange).First().ID : -1;
						this.triggerSetups[triggerIndexAoiChange].TriggerConfig1.EventEntityIDStart = groupID;
						triggerIndexAoiChange++;
					}
					break;
			}
			if (!this.inMeaLayoutChanged)
				UpdateMultiIndependentWellInfo(deviceID);
		}

		/// <summary>
		/// Removes all counters, both in the view model and for listeners, then re-creates one per
		/// data setup, counting invalid ones, and re-announces notification visibility; without
		/// both inputs it stops after the removal.
		/// </summary>
		private void ClearSweep()
		{
			this.sweepsViewModel.RemoveSweepCounters();
			if (EvtSweepNotificationRemoveCounters != null)
				EvtSweepNotificationRemoveCounters(base.ID.Instance);
			if (GetInPortStreamSettings() == null || (GetTriggerInPortStreamSettings() == null))
			{
				return;
			}
			sweepsViewModel.InitSweepCounter(GetNumberOfDataSetups(true), selectedArrayIndex);
			EvtSweepNotificationAddCounter?.Invoke(new SweepNotificationAddCounterEventArgs(ID, GetNumberOfDataSetups(true)));
			EvtSweepNotificationVisible?.Invoke(new StatusBarVisibleEventArgs(ID, SweepsSettings.IsNotificationVisibleInApplication));
		}

		/// <summary>
		/// Builds two queue lists with one queue per valid data setup, each registered with the
		/// input stream and its sample rate, or -1 when the rate is unknown.
		/// </summary>
		private void InitTriggeredDataQueue()
		{
			var externalStreamSampleRate = -1;
			this.triggeredDataQueues1 = new List<TriggeredDataQueue>();
			this.triggeredDataQueues2 = new List<TriggeredDataQueue>();
			for (int i = 0; i < GetNumberOfDataSetups(); i++)
			{
				this.triggeredDataQueues1.Add(new TriggeredDataQueue());
				this.triggeredDataQueues2.Add(new TriggeredDataQueue());
			}

			if (GetInPortStreamSettings() is SampledDataStreamSettings inSettings)
			{
				for (int i = 0; i < GetNumberOfDataSetups(); i++)
				{
					if (inSettings.PhysicalUnitInfoHandler != null)
					{
						this.triggeredDataQueues1[i].AddStream(inSettings.StreamID, inSettings.PhysicalUnitInfoHandler.GetSampleRate());
						this.triggeredDataQueues2[i].AddStream(inSettings.StreamID, inSettings.PhysicalUnitInfoHandler.GetSampleRate());
					}
					else
					{
						this.triggeredDataQueues1[i].AddStream(inSettings.StreamID, new Decimal(externalStreamSampleRate));
						this.triggeredDataQueues2[i].AddStream(inSettings.StreamID, new Decimal(externalStreamSampleRate));
					}
				}
			}
		}

		/// <summary>
		/// Copies unit handling, the selected array, an info stream copy and the offset correction
		/// into the matching input entry, found by stream GUID with the first match used.
		/// </summary>
		private void UpdateMeaLayout(StreamSettingsChangedEventArgs e)
		{
			List<StreamSettings> streamSettings = Ports.GetDataInPort(EnStreamType.Electrode).InPortStreamSettings.FindAll(s => s.StreamID.Guid.Equals(e.StreamSettings.StreamID.Guid));
			((SampledDataStreamSettings)streamSettings[0]).PhysicalUnitInfoHandler = ((SampledDataStreamSettings)e.StreamSettings).PhysicalUnitInfoHandler;
			this.selectedArrayIndex = e.StreamSettings.SelectedArrayIndex;
			streamSettings[0].SelectedArrayIndex = this.selectedArrayIndex;
			streamSettings[0].InfoStream = e.StreamSettings.InfoStream.Copy();
			((SampledDataStreamSettings)streamSettings[0]).Ge2100OffsetCorrection = ((SampledDataStreamSettings)e.StreamSettings).Ge2100OffsetCorrection;
		}

		private void UpdateMeaLayoutOfInPort(StreamSettingsChangedEventArgs e)
		{
			List<StreamSettings> streamSettings = Ports.GetDataInPort(EnStreamType.Electrode).InPortStreamSettings.FindAll(s => s.StreamID.Guid.Equals(e.StreamSettings.StreamID.Guid));
			streamSettings[0].MeaLayout = e.StreamSettings.MeaLayout;
		}

		/// <summary>
		/// Mirrors the input's map, layout, unit handling, selected array and offset correction
		/// onto both output ports. The settings in the event must be SampledDataStreamSettings,
		/// since the as-cast result is dereferenced.
		/// </summary>
		private void UpdateMeaLayoutOfOutPorts(StreamSettingsChangedEventArgs e)
		{
			var outSettings = Ports.GetDataOutPort(EnStreamType.Sweep);
			outSettings.OutPortStreamSettings.ChannelStateMap = e.StreamSettings.ChannelStateMap?.Copy();
			outSettings.OutPortStreamSettings.MeaLayout = e.StreamSettings.MeaLayout;

			var inSettings = e.StreamSettings as SampledDataStreamSettings;
			((SampledDataStreamSettings)outSettings.OutPortStreamSettings).PhysicalUnitInfoHandler = inSettings.PhysicalUnitInfoHandler;
			this.selectedArrayIndex = inSettings.SelectedArrayIndex;
			outSettings.OutPortStreamSettings.SelectedArrayIndex = this.selectedArrayIndex;
			((SampledDataStreamSettings)outSettings.OutPortStreamSettings).Ge2100OffsetCorrection = inSettings.Ge2100OffsetCorrection;

			var avgSettings = Ports.GetDataOutPort(EnStreamType.AverageSweep);
			avgSettings.OutPortStreamSettings.ChannelStateMap = e.StreamSettings.ChannelStateMap?.Copy();
			avgSettings.OutPortStreamSettings.MeaLayout = e.StreamSettings.MeaLayout;
			((SampledDataStreamSettings)avgSettings.OutPortStreamSettings).PhysicalUnitInfoHandler = inSettings.PhysicalUnitInfoHandler;
			avgSettings.OutPortStreamSettings.SelectedArrayIndex = this.selectedArrayIndex;
			((SampledDataStreamSettings)avgSettings.OutPortStreamSettings).Ge2100OffsetCorrection = inSettings.Ge2100OffsetCorrection;
		}

		/// <summary>
		/// The ADC step factor is the conversion factor divided by 1,000,000, applied the same way
		/// to both displays; calibration is recomputed only when unit information exists.
		/// </summary>
		private void UpdateGainValues(StreamSettingsChangedEventArgs e)
		{
			PhysicalUnitInfoHandler pu = ((SampledDataStreamSettings)e.StreamSettings).PhysicalUnitInfoHandler;
			if (pu != null)
			{
				this.sweepsViewModel.SweepsDisplayViewModel.ElectrodeSampleRate =
					((SampledDataStreamSettings)e.StreamSettings).PhysicalUnitInfoHandler.GetSampleRate();
				this.sweepsViewModel.SweepsDisplayViewModel.ElectrodeAdcStepFactor =
					((SampledDataStreamSettings)e.StreamSettings).PhysicalUnitInfoHandler.GetConversionFactor() /
					1000000;
				this.sweepsViewModel.AverageDisplayViewModel.ElectrodeSampleRate =
					((SampledDataStreamSettings)e.StreamSettings).PhysicalUnitInfoHandler.GetSampleRate();
				this.sweepsViewModel.AverageDisplayViewModel.ElectrodeAdcStepFactor =
					((SampledDataStreamSettings)e.StreamSettings).PhysicalUnitInfoHandler.GetConversionFactor() /
					1000000;

				CalculateCalibrationData();
			}
		}

		/// <summary>
		/// Rebuilds per-channel calibration from scratch for Snippets channels only, using each
		/// channel's conversion factor divided by 1,000,000 and its offset, so channels dropped
		/// from the selection lose their entries.
		/// </summary>
		private void CalculateCalibrationData()
		{
			SampledDataStreamSettings inSettings = GetInPortStreamSettings() as SampledDataStreamSettings;
			{
				PhysicalUnitInfoHandler pu = inSettings?.PhysicalUnitInfoHandler;
				if (pu != null && inSettings.ChannelStateMap != null)
				{
					// Reset!
					this.sweepsViewModel.SweepsDisplayViewModel.GainValues = new ElectrodeGains();
					this.sweepsViewModel.AverageDisplayViewModel.GainValues = new ElectrodeGains();

					foreach (KeyValuePair<int, ChannelStateMap.EnChannelState> kvp in inSettings.ChannelStateMap.ChannelIDs)
					{
						if (kvp.Value == ChannelStateMap.EnChannelState.Snippets)
						{
							var channel = (inSettings.InfoStream as InfoStreamAnalog).Entities[kvp.Key];

							this.sweepsViewModel.SweepsDisplayViewModel.GainValues.CalibrationData[kvp.Key] = new GalteLio.ChannelCalibrationData(channel.ConversionFactor / 1000000.0, channel.Offset);
							this.sweepsViewModel.AverageDisplayViewModel.GainValues.CalibrationData[kvp.Key] = new GalteLio.ChannelCalibrationData(channel.ConversionFactor / 1000000.0, channel.Offset);
						}
					}

					this.sweepsViewModel.SweepsDisplayViewModel.GainValues.Ge2100OffsetCorrection = ((SampledDataStreamSettings)GetInPortStreamSettings()).Ge2100OffsetCorrection;
					this.sweepsViewModel.AverageDisplayViewModel.GainValues.Ge2100OffsetCorrection = ((SampledDataStreamSettings)GetInPortStreamSettings()).Ge2100OffsetCorrection;
				}
			}
		}

		/// <summary>
		/// A null incoming map clears the input's map. Otherwise an existing map is kept and only
		/// its selection is regenerated, and a copy is made only when none exists yet.
		/// </summary>
		private void UpdateChannelStateMap(StreamSettingsChangedEventArgs e)
		{
			List<StreamSettings> streamSettings = Ports.GetDataInPort(EnStreamType.Electrode).InPortStreamSettings.FindAll(s => s.StreamID.Guid.Equals(e.StreamSettings.StreamID.Guid));
			if (e.StreamSettings.ChannelStateMap == null)
			{
				streamSettings[0].ChannelStateMap = null;
			}
			else
			{
				if (streamSettings[0].ChannelStateMap == null)
				{
					streamSettings[0].ChannelStateMap = e.StreamSettings.ChannelStateMap.Copy();
				}

				streamSettings[0].ChannelStateMap.GenerateMapWithSelection(e.StreamSettings.ChannelStateMap);
			}
		}

		/// <summary>
		/// Rebuilds the segment descriptions of both outputs and the channel-to-segment map from
		/// the input's Snippets channels. Segment IDs run from 0 in the channel map's enumeration
		/// order. Example: channel 5 Snippets, 8 off and 12 Snippets give {5: 0, 12: 1}.
		/// </summary>
		private void UpdateInfoStreamForOutPorts()
		{
			StreamSettings inStreamSettings = GetInPortStreamSettings();
			if (inStreamSettings == null)
				return;

			SampledDataStreamSettings settings = inStreamSettings as SampledDataStreamSettings;
			StreamItems<InfoSegment> sweepInfoStreamEntities = ((InfoStreamSegment)this.sweepStreamSettings.InfoStream).Entities;
			sweepInfoStreamEntities.Clear();
			((InfoStreamSegment)this.averageStreamSettings.InfoStream).Entities.Clear();

			// Cleared before the rebuild, so when the input has no valid channels the map stays
			// empty and HandleDataPacket sends nothing.
			this.mapChannelIdToSegmentId.Clear();

			SetInfoStreamLabel(this.sweepStreamSettings);
			SetInfoStreamLabel(this.averageStreamSettings);

			this.sweepStreamSettings.InfoStream.Stream = this.sweepStreamSettings.StreamID.Guid;
			this.sweepStreamSettings.InfoStream.SourceStream = settings.StreamID.Guid;
			this.sweepStreamSettings.InfoStream.StreamType = enStreamType.Segment;
			((InfoStreamSegment)this.sweepStreamSettings.InfoStream).DataSubType = enSegmentSubType.SweepStream;

			this.averageStreamSettings.InfoStream.Stream = this.averageStreamSettings.StreamID.Guid;
			this.averageStreamSettings.InfoStream.SourceStream = settings.StreamID.Guid;
			this.averageStreamSettings.InfoStream.StreamType = enStreamType.Segment;
			((InfoStreamSegment)this.averageStreamSettings.InfoStream).DataSubType = enSegmentSubType.AverageSweepStream;

			bool hasValidChannels = settings.ChannelStateMap != null &&
									settings.MeaLayout != null &&
									settings.InfoStream is InfoStreamAnalog infoStreamAnalog &&
									infoStreamAnalog.Entities.Any();
			
			if (hasValidChannels)
			{
				int segmentId = 0;
				foreach (KeyValuePair<int, ChannelStateMap.EnChannelState> kvp in settings.ChannelStateMap.ChannelIDs)
				{
					if (kvp.Value == ChannelStateMap.EnChannelState.Snippets)
					{
						InfoChannel infoChannel = new InfoChannel();
						infoChannel.Copy(((InfoStreamAnalog)settings.InfoStream).Entities.GetItem(kvp.Key));

						// Each segment takes its pre and post intervals from its group's trigger
						// setup, or 0 and 100 when no setups exist.
						InfoSegment infoSegment = new InfoSegment()
						{
							PreInterval = triggerSetups != null && GetTriggerInPortStreamSettings() != null ? triggerSetups[GetTriggerIndex(infoChannel.GroupID)]
								.TriggerConfig1.PreTriggerTimeMilliSec : 0,
							PostInterval = triggerSetups != null && GetTriggerInPortStreamSettings() != null ? triggerSetups[GetTriggerIndex(infoChannel.GroupID)]
								.TriggerConfig1.PostTriggerTimeMilliSec : 100,
							ID = segmentId,
							SegmentType = enSegmentType.Fixed,
							GroupID = infoChannel.GroupID,
							Label = infoChannel.Label,
							SourceChannels = { [kvp.Key] = infoChannel }
						};
						sweepInfoStreamEntities.Add(infoSegment);
						((InfoStreamSegment)this.averageStreamSettings.InfoStream).Entities.Add(infoSegment.Copy());
						this.mapChannelIdToSegmentId.Add(kvp.Key, segmentId);
						segmentId++;
					}
				}

				// Consumers are told of the new segments only when segments were rebuilt from
				// valid channels.
				DataOutPort settingsSweeps = Ports.GetDataOutPort(EnStreamType.Sweep);
				StreamSettingsChangedEventArgs sweepsStreamSettingsChangedEventArgs =
					new StreamSettingsChangedEventArgs(settingsSweeps.OutPortStreamSettings, settingsSweeps, EnStreamSettingsChangedAction.ChangeSweep);
				sweepsStreamSettingsChangedEventArgs.SourcePort.SendEvtStreamSettingsChanged(sweepsStreamSettingsChangedEventArgs);

				DataOutPort settingsAverage = Ports.GetDataOutPort(EnStreamType.AverageSweep);
				StreamSettingsChangedEventArgs averageStreamSettingsChangedEventArgs =
					new StreamSettingsChangedEventArgs(settingsAverage.OutPortStreamSettings, settingsAverage, EnStreamSettingsChangedAction.ChangeAverage);
				averageStreamSettingsChangedEventArgs.SourcePort.SendEvtStreamSettingsChanged(averageStreamSettingsChangedEventArgs);
			}
		}

		private void UpdateSweepGui()
		{
			UpdateMultiIndependentWellGuiLayout(this.selectedArrayIndex);
		}

		/// <summary>
		/// Picks pre and post from the selected array's setup, defaulting to 0 and 100, and pushes
		/// them with the display settings to both displays and the view model.
		/// </summary>
		private void UpdatePreAndPostTrigger(DeviceID deviceID)
		{
			long preTrigger = this.triggerSetups != null && GetTriggerInPortStreamSettings() != null && GetTriggerIndex(this.selectedArrayIndex) >= 0 ?
				this.triggerSetups[GetTriggerIndex(this.selectedArrayIndex)].TriggerConfig1.PreTriggerTimeMilliSec : 0,
				postTrigger = this.triggerSetups != null && GetTriggerInPortStreamSettings() != null && GetTriggerIndex(this.selectedArrayIndex) >= 0 ?
				this.triggerSetups[GetTriggerIndex(this.selectedArrayIndex)].TriggerConfig1.PostTriggerTimeMilliSec : 100;
			this.sweepsViewModel.SweepsDisplayViewModel.SetDisplaySettings(SweepsSettings.SweepsDisplaySettings);
			this.sweepsViewModel.SweepsDisplayViewModel.SetPreTrigger(preTrigger);
			this.sweepsViewModel.SweepsDisplayViewModel.SetPostTrigger(postTrigger);

			this.sweepsViewModel.AverageDisplayViewModel.SetDisplaySettings(SweepsSettings.AverageDisplaySettings);
			this.sweepsViewModel.AverageDisplayViewModel.SetPreTrigger(preTrigger);
			this.sweepsViewModel.AverageDisplayViewModel.SetPostTrigger(postTrigger);

			UpdateMultiIndependentWellInfo(deviceID);

			this.sweepsViewModel.UpdatePreAndPostTrigger(preTrigger, postTrigger);
			this.sweepsViewModel.UpdateAverageSettings(this.SweepsSettings.AverageSettings);
		}

		/// <summary>
		/// The argument is the selected array index, which picks the electrode layout to display;
		/// nothing happens without an input.
		/// </summary>
		private void UpdateMultiIndependentWellGuiLayout(int layout)
		{
			StreamSettings inStreamSettings = GetInPortStreamSettings();
			if (inStreamSettings == null)
				return;

			UpdateMultiIndependentWellGuiLayout(GetInPortStreamSettings().MeaLayout.GetDisplayElectrodeArrayLayout(layout));
		}

		private void UpdateMultiIndependentWellGuiLayout(DisplayElectrodeArrayLayout layout)
		{
			this.sweepsViewModel.SetLayout(layout);
		}

		/// <summary>
		/// Only the first electrode connection counts, and only once it carries an MEA layout;
		/// otherwise null, which most callers treat as not ready.
		/// </summary>
		protected StreamSettings GetInPortStreamSettings()
		{
			DataInPort settings = Ports.GetDataInPort(EnStreamType.Electrode);
			return settings.InPortStreamSettings.Count > 0 && settings.InPortStreamSettings[0].MeaLayout != null ? settings.InPortStreamSettings[0] : null;
		}

		/// <summary>
		/// Like GetInPortStreamSettings, a trigger connection counts only once its settings carry
		/// an MEA layout.
		/// </summary>
		protected StreamSettings GetTriggerInPortStreamSettings()
		{
			TriggerInPort settings = Ports.GetTriggerInPort();
			return settings.InPortStreamSettings.Count > 0 && settings.InPortStreamSettings[0].MeaLayout != null ? settings.InPortStreamSettings[0] : null;
		}

		/// <summary>
		/// Deserializes from the first child node of the given XML and replaces the whole settings
		/// object.
		/// </summary>
		public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles, string pathToCustomLayouts)
		{
			ResultTuple result = SweepsSettings.FromXmlString(XElement.Parse(xmlSettingsNodeString).FirstNode.ToString(), out SweepsSettings settings);
			this.SweepsSettings = settings;

			// An empty saved dictionary is replaced by a fresh empty one.
			if (this.SweepsSettings.TriggerSetupDictionary != null && !this.SweepsSettings.TriggerSetupDictionary.Any())
				this.SweepsSettings.TriggerSetupDictionary = new Dictionary<string, TriggerSetup>();

			base.UserDefinedInstrumentName = this.SweepsSettings.UserDefinedName;
			// The view model may not exist yet at this point, hence the null check.
			if (this.sweepsViewModel != null)   // at deserialization, VM is not available
			{
				this.sweepsViewModel.UserDefinedInstrumentName = this.SweepsSettings.UserDefinedName;
			}

			return result;
		}

		/// <summary>
		/// Replaces the handlers at one index for both trigger configs; the lists must already have
		/// been filled by the parameterless overload.
		/// </summary>
		private void InitTriggerEventHandling(int i)
		{
			FillInitTriggerEventHanding(i, 1, false);
			FillInitTriggerEventHanding(i, 2, false);
		}

		/// <summary>
		/// Rebuilds both handler lists from scratch, one entry per valid data setup, in trigger
		/// index order.
		/// </summary>
		private void InitTriggerEventHandling()
		{
			TriggerIntervalHandlers1 = new List<TriggerIntervalHandler>();
			TriggerIntervalHandlers2 = new List<TriggerIntervalHandler>();
			int triggerIndex = 0;
			while (triggerIndex < GetNumberOfDataSetups())
			{
				FillInitTriggerEventHanding(triggerIndex, 1, true);
				FillInitTriggerEventHanding(triggerIndex, 2, true);
				triggerIndex++;
			}
		}

		/// <summary>
		/// t selects config 1 or 2, and add chooses between appending and replacing at the index.
		/// Edge triggers get a sweep handler built from post then pre time, Bipolar gets a start
		/// handler, Toggle gets a toggle handler, and other types change nothing.
		/// </summary>
		private void FillInitTriggerEventHanding(int atriggerIndex, int t, bool add)
		{
			if (this.triggerSetups.Count == 0)
				return;

			TriggerConfiguration config = this.triggerSetups[atriggerIndex].TriggerConfig1;
			switch (t)
			{
				case 2:
					config = this.triggerSetups[atriggerIndex].TriggerConfig2;
					break;
			}

			switch (config.TriggerType)
			{
				case EnTriggerType.Bipolar:
				{
					if (t == 1)
					{
						if (add)
						{
							TriggerIntervalHandlers1.Add(new StartTriggerIntervalHandler());
						}
						else
						{
							TriggerIntervalHandlers1[atriggerIndex] = new StartTriggerIntervalHandler();
						}
					}
					else
					{
						if (add)
						{
							TriggerIntervalHandlers2.Add(new StartTriggerIntervalHandler());
						}
						else
						{
							TriggerIntervalHandlers2[atriggerIndex] = new StartTriggerIntervalHandler();
						}
					}

					break;
				}
				case EnTriggerType.PosEdge:
				case EnTriggerType.NegEdge:
				{
					if (t == 1)
					{
						if (add)
						{
							TriggerIntervalHandlers1.Add(new SweepTriggerIntervalHandler(
								this.triggerSetups[atriggerIndex].TriggerConfig1.PostTriggerTimeMilliSec,
								this.triggerSetups[atriggerIndex].TriggerConfig1.PreTriggerTimeMilliSec));
						}
						else
						{
							TriggerIntervalHandlers1[atriggerIndex] = new SweepTriggerIntervalHandler(
								this.triggerSetups[atriggerIndex].TriggerConfig1.PostTriggerTimeMilliSec,
								this.triggerSetups[atriggerIndex].TriggerConfig1.PreTriggerTimeMilliSec);
						}
					}
					else
					{
						if (add)
						{
							TriggerIntervalHandlers2.Add(new SweepTriggerIntervalHandler(
								this.triggerSetups[atriggerIndex].TriggerConfig2.PostTriggerTimeMilliSec,
								this.triggerSetups[atriggerIndex].TriggerConfig2.PreTriggerTimeMilliSec));
						}
						else
						{
							TriggerIntervalHandlers2[atriggerIndex] = new SweepTriggerIntervalHandler(
								this.triggerSetups[atriggerIndex].TriggerConfig2.PostTriggerTimeMilliSec,
								this.triggerSetups[atriggerIndex].TriggerConfig2.PreTriggerTimeMilliSec);
						}
					}

					break;
				}
				case EnTriggerType.Toggle:
				{
					if (t == 1)
					{
						if (add)
						{
							TriggerIntervalHandlers1.Add(new ToggleTriggerIntervalHandler());
						}
						else
						{
							TriggerIntervalHandlers1[atriggerIndex] = new ToggleTriggerIntervalHandler();
						}
					}
					else
					{
						if (add)
						{
							TriggerIntervalHandlers2.Add(new ToggleTriggerIntervalHandler());
						}
						else
						{
							TriggerIntervalHandlers2[atriggerIndex] = new ToggleTriggerIntervalHandler();
						}
					}

					break;
				}
			}
		}

		/// <summary>
		/// A null argument is ignored, so the clearing branch in ApplyTriggerEventInfo is not
		/// reached from here.
		/// </summary>
		public void SetTriggerEventInfo(TriggerStreamEntityInfo tsi)
		{
			if (tsi != null)
			{
				ApplyTriggerEventInfo(tsi);
			}
		}

		/// <summary>
		/// Rebuilds the output info streams, then points the selected array's config 1 at the
		/// chosen trigger entity and stream and rebuilds that index's handlers.
		/// </summary>
		private void ApplyTriggerEventInfo(TriggerStreamEntityInfo tsi)
		{
			UpdateInfoStreamForOutPorts();
			if (GetTriggerInPortStreamSettings() == null)
				return;
			if (this.triggerSetups == null)
				return;

			int index = GetTriggerIndex(this.selectedArrayIndex);
			if (tsi == null)
			{
				this.triggerSetups[index].TriggerConfig1.EventEntityIDStart = -1;
				this.triggerSetups[index].TriggerConfig1.EventStreamIDStart = null;
				this.triggerSetups[index].TriggerConfig1.InfoEventStart = null;
			}
			else
			{
				this.triggerSetups[index].TriggerConfig1.EventEntityIDStart = tsi.InfoEvent.ID;
				this.triggerSetups[index].TriggerConfig1.EventStreamIDStart = GetTriggerInPortStreamSettings().StreamID;
				this.triggerSetups[index].TriggerConfig1.InfoEventStart = tsi.InfoTriggerStream;
			}
			InitTriggerEventHandling(index);
		}

		/// <summary>
		/// With setups, the value is cast to int, stored in the selected array's config, and read
		/// back for the displays. Without setups, only the displays change.
		/// </summary>
		public void SetPreTrigger(long preTrigger)
		{
			if (GetTriggerInPortStreamSettings() != null && this.triggerSetups != null)
			{
				this.triggerSetups[GetTriggerIndex(this.selectedArrayIndex)].TriggerConfig1.PreTriggerTimeMilliSec =
					(int)preTrigger;
				UpdateTriggerEventInfo();

				this.sweepsViewModel.SweepsDisplayViewModel.SetPreTrigger(this.triggerSetups[GetTriggerIndex(this.selectedArrayIndex)].TriggerConfig1.PreTriggerTimeMilliSec);
				this.sweepsViewModel.AverageDisplayViewModel.SetPreTrigger(this.triggerSetups[GetTriggerIndex(this.selectedArrayIndex)].TriggerConfig1.PreTriggerTimeMilliSec);
				return;
			}

			this.sweepsViewModel.SweepsDisplayViewModel.SetPreTrigger(preTrigger);
			this.sweepsViewModel.AverageDisplayViewModel.SetPreTrigger(preTrigger);
		}

		/// <summary>
		/// Same as SetPreTrigger, but the value is stored without a cast.
		/// </summary>
		public void SetPostTrigger(long postTrigger)
		{
			if (GetTriggerInPortStreamSettings() != null && this.triggerSetups != null)
			{
				this.triggerSetups[GetTriggerIndex(this.selectedArrayIndex)].TriggerConfig1.PostTriggerTimeMilliSec =
					postTrigger;
				UpdateTriggerEventInfo();

				this.sweepsViewModel.SweepsDisplayViewModel.SetPostTrigger(this.triggerSetups[GetTriggerIndex(this.selectedArrayIndex)].TriggerConfig1.PostTriggerTimeMilliSec);
				this.sweepsViewModel.AverageDisplayViewModel.SetPostTrigger(this.triggerSetups[GetTriggerIndex(this.selectedArrayIndex)].TriggerConfig1.PostTriggerTimeMilliSec);
				return;
			}

			this.sweepsViewModel.SweepsDisplayViewModel.SetPostTrigger(postTrigger);
			this.sweepsViewModel.AverageDisplayViewModel.SetPostTrigger(postTrigger);
		}

		/// <summary>
		/// A pre or post change alters the segment intervals and the sweep handler window, so both
		/// are rebuilt for the selected index.
		/// </summary>
		private void UpdateTriggerEventInfo()
		{
			UpdateInfoStreamForOutPorts();
			if (GetTriggerInPortStreamSettings() != null)
			{
				if (this.triggerSetups != null)
				{
					int i = GetTriggerIndex(this.selectedArrayIndex);
					InitTriggerEventHandling(i);
				}
			}
		}

		/// <summary>
		/// Averagers are only created in DoResumeDataProcessing, so a new type or window count is
		/// applied to averagers at the next start or resume.
		/// </summary>
		public void SetAverageType(AverageType averageType)
		{
			this.SweepsSettings.AverageSettings.AverageType = averageType;
		}

		public void SetNumberOfAverageWindows(int numberOfAverageWindows)
		{
			this.SweepsSettings.AverageSettings.NumberOfAverageWindows = numberOfAverageWindows;
		}

		/// <summary>
		/// Relabels the sweep stream and tells consumers that the name changed; the average
		/// stream's label is not touched here.
		/// </summary>
		protected override void HandleUserDefinedInstrumentNameChanged()
		{
			this.sweepsViewModel.UserDefinedInstrumentName = UserDefinedInstrumentName;
			SampledDataStreamSettings sweepsStreamSettings = this.sweepStreamSettings;
			this.SetInfoStreamLabel(sweepsStreamSettings);

			DataOutPort sweepsPort = Ports.GetDataOutPort(EnStreamType.Sweep);
			if (sweepsPort != null)
			{
				StreamSettingsChangedEventArgs sweepsStreamSettingsChangedEventArgs =
					new StreamSettingsChangedEventArgs(sweepsPort.OutPortStreamSettings, sweepsPort, EnStreamSettingsChangedAction.UpdateUserDefinedName);
				sweepsPort.SendEvtStreamSettingsChanged(sweepsStreamSettingsChangedEventArgs);
			}
		}

		/// <summary>
		/// Listeners are notified before the setting is stored.
		/// </summary>
		internal void SetNotificationVisibility(bool isVisible)
		{
			OnEvtSweepNotificationVisible(new StatusBarVisibleEventArgs(ID, isVisible));
			this.SweepsSettings.IsNotificationVisibleInApplication = isVisible;
		}

		protected void OnEvtSweepNotification(SweepNotificationEventArgs obj)
		{
			EvtSweepNotification?.Invoke(obj);
		}

		private void OnEvtSweepNotificationVisible(StatusBarVisibleEventArgs obj)
		{
			EvtSweepNotificationVisible?.Invoke(obj);
		}

		/// <summary>
		/// Reconciles TriggerSetupDictionary keys with the current layout: headstage serials for
		/// multi-linear layouts, array names for multi-array layouts, and the MEA ID otherwise.
		/// Multi-well devices without multi-linear info are left as they are. The layout-kind flags
		/// are updated last, so the next call compares against this layout.
		/// </summary>
		private void UpdateMultiWellInfo(DeviceID deviceID, MeaLayout meaLayout)
		{
			if (deviceID == null)
				return;
			if (meaLayout == null)
				return;
			var isDeviceMultiWell = deviceID.HasVariantHeadstages();
			if (isDeviceMultiWell && meaLayout.MultiWellInfo.MultiLinearLayoutInfo == null)
			{
				return;
			}

			if (meaLayout.MultiWellInfo.MultiLinearLayoutInfo != null)
			{
				var isMultiLinearLayout = this.SweepsSettings.IsMultiLinearLayout;
				var entryNames = meaLayout.MultiWellInfo.MultiLinearLayoutInfo.MultiLinear.Keys.ToList();
				if (isMultiLinearLayout)
				{
					UpdateMultiWellDictionary(entryNames);
				}
				else
				{
					UpdateMultiWellDictionaryWithoutLinear(entryNames);
				}
			}
			else if (meaLayout.GetNumberOfArrays() > 1)
			{
				// Coming from a multi-array layout, existing setups are kept if the name set is
				// unchanged; if it differs, the dictionary is rebuilt from the new names with
				// empty setups.
				if (this.SweepsSettings.IsMultiWellLayout)
				{
					var oldEntryNames = this.SweepsSettings.TriggerSetupDictionary.Keys.ToList();
					var entryNames = meaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Select(e => e.ArrayName).ToList();
					UpdateMultiWellDictionary(entryNames);
					if (!oldEntryNames.OrderBy(x => x).SequenceEqual(entryNames.OrderBy(x => x)))
					{
						UpdateMultiWellDictionaryWithoutLinear(entryNames);
					}
				}
				else
				{
					var entryNames = meaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Select(e => e.ArrayName).ToList();
					UpdateMultiWellDictionaryWithoutLinear(entryNames);
				}
			}
			else
			{
				// A single array keeps its only stored setup under the new MEA ID; any other count
				// starts from one empty setup.
				this.SweepsSettings.TriggerSetupDictionary = this.SweepsSettings.TriggerSetupDictionary.Count != 1 
					? new Dictionary<string, TriggerSetup> { { meaLayout.MeaID, new TriggerSetup() } } 
					: new Dictionary<string, TriggerSetup> { { meaLayout.MeaID, this.SweepsSettings.TriggerSetupDictionary.Values.First() } };
			}
			this.SweepsSettings.IsMultiLinearLayout = meaLayout.MultiWellInfo.MultiLinearLayoutInfo != null;
			this.SweepsSettings.IsMultiWellLayout = meaLayout.GetNumberOfArrays() > 1;
		}

		/// <summary>
		/// Adds empty setups for valid serials that are missing; existing entries, including stale
		/// ones, are kept.
		/// </summary>
		private void UpdateMultiWellDictionary(List<string> entryNames)
		{
			foreach (var entryName in entryNames)
			{
				if (!Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(entryName))
					continue;

				if (!this.SweepsSettings.TriggerSetupDictionary.ContainsKey(entryName))
				{
					this.SweepsSettings.TriggerSetupDictionary.Add(entryName, new TriggerSetup());
				}
			}
		}

		/// <summary>
		/// Replaces the dictionary with one empty setup per valid serial, discarding all stored
		/// trigger settings.
		/// </summary>
		private void UpdateMultiWellDictionaryWithoutLinear(List<string> entryNames)
		{
			this.SweepsSettings.TriggerSetupDictionary = new Dictionary<string, TriggerSetup>();
			foreach (var entryName in entryNames)
			{
				if (!Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(entryName))
				{
					continue;
				}
				this.SweepsSettings.TriggerSetupDictionary.Add(entryName, new TriggerSetup());
			}
		}

		/// <summary>
		/// Sets only the average display's export directory.
		/// </summary>
		public void Initialize(string dataFilePath)
		{
			this.sweepsViewModel.AverageDisplayViewModel.ExportDataDirectory = dataFilePath;
		}

		/// <summary>
		/// Clears the overview and zoom displays of both sweeps and averages; ResetGui runs it
		/// through UIAction.
		/// </summary>
		private void ClearAllData()
		{
			this.sweepsViewModel.SweepsDisplayViewModel.SweepsOverviewDisplayViewModel.ClearAllData();
			this.sweepsViewModel.SweepsDisplayViewModel.SweepsZoomDisplayViewModel.ClearAllData();
			this.sweepsViewModel.AverageDisplayViewModel.SweepsOverviewDisplayViewModel.ClearAllData();
			this.sweepsViewModel.AverageDisplayViewModel.SweepsZoomDisplayViewModel.ClearAllData();
		}
	}
}
