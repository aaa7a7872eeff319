using System;
using System.Collections.Generic;

namespace Branelor.DigitalEventTool
{
	/// <summary>
	/// The base class for digital event tools (detection, generation)
	/// </summary>
	public class DigitalEventTool
	{
		/// <summary>
		/// Wires the settings events to the tool so that adding, changing or removing an event
		/// definition keeps one detector per digital channel in step with the settings.
		/// </summary>
		public DigitalEventTool(int id, string name, bool asynchron)
		{
			toolID = id;
			toolName = name;
			toolAsynchron = asynchron;
			NotifyProgess = false;

			Settings = new SettingsDigitalEventTool();
			// Subscriptions are made on this Settings instance; assigning a new object to Settings
			// later leaves the new one unwired.
			Settings.EvtReset += OnSettingsEvtReset;
            Settings.EvtInputStreamEntities += OnSettingsEvtInputStreamEntities;
			Settings.EvtSelectedChannels += OnSettingsEvtSelectedChannels;
			Settings.EvtAddEventDefinition += OnSettingsEvtAddEventDefinition;
			Settings.EvtSetEventDefinition += OnSettingsEvtSetEventDefinition;
			Settings.EvtRemoveEventDefinition += OnSettingsEvtRemoveEventDefinition;
		}

		/// <summary>
		/// Sets the data queue limit that is passed to the event detectors
		/// </summary>
		public void SetDataQueueLimit(bool enable, long maxItems)
		{
			toolQueueLimit = enable;
			toolQueueSize = maxItems;
		}
		
		public SettingsDigitalEventTool Settings
		{
			get;
			set;
		}

		#region Tool specific implementations

		public virtual void OnSettingsEvtReset(SettingsDigitalEventTool.ResetEventArgs obj)
		{
		}

		public virtual void OnSettingsEvtInputStreamEntities(SettingsDigitalEventTool.ResetEventArgs obj)
		{
			// An input stream with no entities leaves every definition without a channel, so all
			// of them are removed, which in turn tears down their detectors.
			if (Settings.InputStreamDigital.Entities.Count == 0)
				Settings.ClearEventDefinitions(); // event definitions without connected digital input become invalid and will be deleted
		}

		public virtual void OnSettingsEvtSelectedChannels(SettingsDigitalEventTool.ResetEventArgs obj)
		{
		}

		public virtual void OnSettingsEvtRemoveEventDefinition(SettingsDigitalEventTool.EventDefinitionEventArgs obj)
		{
			// Detectors are keyed by digital channel ID, so several event definitions on one
			// channel share a single detector.
			if (detectors.ContainsKey(obj.EventDefinition.DigitalChannelID))
			{
				detectors[obj.EventDefinition.DigitalChannelID].RemoveEventDefinition(obj.EventDefinition);
				// The detector is unhooked and stopped only once its last definition is gone, so
				// the remaining definitions on that channel keep running.
				if (!detectors[obj.EventDefinition.DigitalChannelID].HasDefinitions())
				{ // no event definitions that use that channel
					detectors[obj.EventDefinition.DigitalChannelID].EvtWatchdog -= OnDetectorEvtWatchdog;
					detectors[obj.EventDefinition.DigitalChannelID].EvtState -= OnDetectorEvtState;
					detectors[obj.EventDefinition.DigitalChannelID].EvtDetect -= OnDetectorEvtDetect;
					detectors[obj.EventDefinition.DigitalChannelID].Break();
					detectors.Remove(obj.EventDefinition.DigitalChannelID);
				}
			}
		}

		/// <summary>
		/// A changed definition is taken off detectors of other channels and given to the detector
		/// of its channel, which is created when missing.
		/// </summary>
		void OnSettingsEvtSetEventDefinition(SettingsDigitalEventTool.EventDefinitionEventArgs obj)
		{
			foreach (var key in new List<int>(detectors.Keys))
			{
				if (key == obj.EventDefinition.DigitalChannelID)
					continue;
				detectors[key].RemoveEventDefinition(obj.EventDefinition);
				if (!detectors[key].HasDefinitions())
				{ // no event definitions that use that channel
					detectors[key].EvtWatchdog -= OnDetectorEvtWatchdog;
					detectors[key].EvtState -= OnDetectorEvtState;
					detectors[key].EvtDetect -= OnDetectorEvtDetect;
					detectors[key].Break();
					detectors.Remove(key);
				}
			}
			UpdateEventDefinition(obj.EventDefinition);
		}

		void OnSettingsEvtAddEventDefinition(SettingsDigitalEventTool.EventDefinitionEventArgs obj)
		{
			UpdateEventDefinition(obj.EventDefinition);
		}

		protected virtual void UpdateEventDefinition(EventDefinition eventDefinition)
		{
			// prepare event detectors
			if (!detectors.ContainsKey(eventDefinition.DigitalChannelID))
			{
				// Each detector gets the tool name plus the channel ID, e.g. "Tool 3", so
				// detectors of one tool can be told apart.
				var detector = new EventDetector(toolID, toolName + " " + eventDefinition.DigitalChannelID, toolAsynchron);
				detector.SetDataQueueLimit(toolQueueLimit, toolQueueSize);
				detector.DigitalChannelID = eventDefinition.DigitalChannelID;
				// The channel entity must be an InfoBaseAnalog, otherwise the cast throws; Tick is
				// the time step added per sample during detection.
				detector.Tick = ((Branelor.DataStream.InfoBaseAnalog)Settings.InputStreamDigital.Entities.GetItem(eventDefinition.DigitalChannelID)).Tick;
				detector.EvtWatchdog += OnDetectorEvtWatchdog;
				detector.EvtState += OnDetectorEvtState;
				detector.EvtDetect += OnDetectorEvtDetect;
				detector.SetEventDefinition(eventDefinition);
				detectors.Add(eventDefinition.DigitalChannelID, detector);
			}
			else
				detectors[eventDefinition.DigitalChannelID].SetEventDefinition(eventDefinition);
		}
		#endregion

		#region Lifetime
		public virtual void Start()
		{
			foreach(int key in detectors.Keys)
			{
				// Tick is read again on start because the channel settings may have changed since
				// the detector was created.
				detectors[key].Tick = ((Branelor.DataStream.InfoBaseAnalog)Settings.InputStreamDigital.Entities.GetItem(key)).Tick;
				detectors[key].Start();
			}
		}

		public virtual void Break()
		{
			foreach (var detector in detectors.Values)
				detector.Break();
		}

		public virtual void SetTimeStamp(long timeStamp)
		{
		}
		#endregion

		#region tool work
		public void Work(Branelor.DataStream.RawDataPacket<uint> packet)
		{
			// Detectors only look through the dictionary's values for their own channel ID, so the
			// key 1 carries no meaning.
			var packets = new Dictionary<int, Branelor.DataStream.RawDataPacket<uint>>();
			packets.Add(1, packet); // dummy

			foreach (var key in detectors.Keys)
				detectors[key].DoWork(packets);

			if (NotifyProgess)
			{ // produce dummy event to keep overall progress monitoring alive
				if (Settings.OutputStreamEvent.Entities.Count > 0)
				{
					var dummyEvent = new Branelor.DataStream.DataEvent<uint>(-1, packet.To, 0, false, new uint[] { 0 });
					EvtDetect?.Invoke(new DetectEventArgs(Settings.OutputStreamEvent.Stream, dummyEvent));
				}
			}
		}

		private void OnDetectorEvtWatchdog(Branelor.InstrumentBase.WatchdogEventArgs obj)
		{
			EvtWatchdog?.Invoke(obj);
		}

		protected virtual void OnDetectorEvtDetect(EventDetector.DetectEventArgs obj)
		{
			EvtDetect?.Invoke(new DetectEventArgs(Settings.OutputStreamEvent.Stream, obj.DataEvent));
		}

		public class DetectEventArgs
		{
			public DetectEventArgs(Guid stream, Branelor.DataStream.DataEvent<uint> dataEvent)
			{
				Stream = stream;
				DataEvent = dataEvent;
			}

			public Guid Stream { get; private set; }
			public Branelor.DataStream.DataEvent<uint> DataEvent { get; private set; }
		}
		private void OnDetectorEvtState(object sender, Branelor.InstrumentBase.Instrument<uint>.StateEventArgs e)
		{
		}

		public event Action<Branelor.InstrumentBase.WatchdogEventArgs> EvtWatchdog;
		public event Action<DetectEventArgs> EvtDetect;

		/// <summary>
		/// Used to enable or disable notification regarding overall processing progress
		/// </summary>
		public bool NotifyProgess { get; set; }
		#endregion

		#region Prerequisites for digital events
		public virtual void SetDigitalBits(int count)
		{
			// Initialize removes the stored definitions through the remove events, so existing
			// detectors are torn down as well.
			Settings.Initialize(count);
		}
		#endregion

		#region Members
		/// <summary>
		/// The unique identifier (internal use)
		/// </summary>
		protected int toolID;
		/// <summary>
		/// The label used for display
		/// </summary>
		protected string toolName;
		/// <summary>
		/// Set to true if the tool should run asynchron
		/// </summary>
		protected bool toolAsynchron;
		
		private bool toolQueueLimit;
		private long toolQueueSize;

		private readonly Dictionary<int, EventDetector> detectors = new Dictionary<int, EventDetector>();
		#endregion
	}
}
