/*
 * Keeps the configuration of a digital event tool: the digital input stream, the event output
 * stream, the selected channels and the event definitions keyed by EventID. Adding, changing and
 * removing definitions each raise an event, so an owner can keep its detectors in step. A newly
 * added definition also gets an output entity. Changes to the input stream's entities are passed
 * on as EvtInputStreamEntities. Write and Read save and load all of this as XML, and Read raises
 * EvtReset when it is done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Branelor.DataStream;
using Branelor.InstrumentBase;

namespace Branelor.DigitalEventTool
{
	/// <summary>
	/// Use this class to manage the settings of your tool.
	/// </summary>
	public class SettingsDigitalEventTool : InstrumentBase.Settings
	{
		public SettingsDigitalEventTool()
		{
			InputStreamDigital = new InfoStreamAnalog(); // legacy
			// This subscription passes entity changes of the input stream on as
			// EvtInputStreamEntities.
			InputStreamDigital.EvtEntities += OnInputStreamDigitalEvtEntities;
			OutputStreamEvent = new InfoStreamEvent();
			// Each new settings object gets a fresh output stream ID; SetOutputStreamID replaces
			// it.
			OutputStreamEvent.Stream = Guid.NewGuid();
			OutputStreamEvent.StreamType = enStreamType.Event;
			OutputStreamEvent.DataSubType = enEventSubType.CustomEvent; // legacy
			OutputStreamEvent.SourceStream = InputStreamDigital.Stream;
			OutputStreamEvent.Label = "";
		}

		public InfoStreamAnalog InputStreamDigital // legacy
		{
			get;
			private set;
		}

		public InfoStreamEvent OutputStreamEvent
		{
			get;
			private set;
		}

		/// <summary>
		/// Reset tool, define the number of digital bits.
		/// </summary>
		/// <param name="digitalBits">number of digital bits</param>
		public void Initialize(int digitalBits)
		{
			// Removes definitions through the event path, so detectors and output entities are
			// dropped as well.
			ClearEventDefinitions();
			// Within this class, DigitalBits is only stored and saved.
			DigitalBits = digitalBits;
		}

		/// <summary>
		/// Present number of digital bits
		/// </summary>
		public int DigitalBits
		{
			get;
			private set;
		}

		#region setup
		public List<int> SelectableChannels
		{
			get { return InputStreamDigital.Entities.GetIDs(); }
		}

		public List<int> SelectedChannels
		{
			get
			{
				return selectedChannels;
			}
			// Only this setter raises EvtSelectedChannels. Changing the returned list in place, as
			// Read does, raises nothing.
			set
			{
				selectedChannels = value;
				EvtSelectedChannels?.Invoke(new ResetEventArgs(this));
			}
		}
		private List<int> selectedChannels = new List<int>();

		public bool SetInputStream(InfoStreamAnalog stream) // legacy
		{
			// Only analog streams of the Digital subtype are accepted. Otherwise false is returned
			// and the current stream is kept.
			if (stream.StreamType == enStreamType.Analog && stream.DataSubType == enAnalogSubType.Digital)
			{
				// The handler moves from the old stream to the new one, so only the new stream's
				// entity changes are passed on.
				InputStreamDigital.EvtEntities -= OnInputStreamDigitalEvtEntities;
				InputStreamDigital = stream;
				OutputStreamEvent.SourceStream = InputStreamDigital.Stream;
				OutputStreamEvent.Label = InputStreamDigital.Label + " Events";
				InputStreamDigital.EvtEntities += OnInputStreamDigitalEvtEntities;
				return true;
			}
			return false;
		}

		public void SetOutputStreamDataSubType(enEventSubType type) // legacy
		{
			OutputStreamEvent.DataSubType = type;
		}

		public void SetOutputStreamID(Guid stream)
		{
			OutputStreamEvent.Stream = stream;
		}

		private void OnInputStreamDigitalEvtEntities(InfoStreamBase.EntitiesEventArgs obj)
		{
			EvtInputStreamEntities?.Invoke(new ResetEventArgs(this));
		}

		public void RemoveInputStream()
		{
			// Existing definitions and output entities stay as they are; only the input stream and
			// the output's source link are reset.
			InputStreamDigital = new InfoStreamAnalog(); // legacy
			OutputStreamEvent.SourceStream = Guid.Empty;
		}
		
		public List<enCombineMode> SelectableCombineModes
		{
			get
			{
				// Gives the values in declaration order: OR, then AND.
				var list = new List<string>(Enum.GetNames(typeof(enCombineMode)));
				var combineModes = new List<enCombineMode>();
				for (int i = 0; i < list.Count; i++)
					combineModes.Add((enCombineMode)Enum.Parse(typeof(enCombineMode), list[i]));
				return combineModes;
			}
		}

		public void SetEventDefinition(EventDefinition eventDefinition)
		{
			// A definition whose channel is not in the input stream is dropped without any event
			// or error.
			if (InputStreamDigital.Entities.Contains(eventDefinition.DigitalChannelID))
			{
				// A known EventID replaces the definition and raises EvtSetEventDefinition. The
				// output entity created earlier is left unchanged.
				if (eventDefinitions.ContainsKey(eventDefinition.EventID))
				{
					eventDefinitions[eventDefinition.EventID] = eventDefinition;
					EvtSetEventDefinition?.Invoke(new EventDefinitionEventArgs(eventDefinition));
				}
				else
				{
					eventDefinitions.Add(eventDefinition.EventID, eventDefinition);
					// A new EventID gets an output entity built from its input channel, with
					// GroupID 1. The entity is added before EvtAddEventDefinition is raised.
					var info = new InfoEvent();
					info.ID = eventDefinition.EventID;
					info.GroupID = 1;
					info.Label = eventDefinition.Label;
					info.RawDataType = ((InfoBaseAnalog)InputStreamDigital.Entities.GetItem(eventDefinition.DigitalChannelID)).RawDataType;
					info.SourceChannels.Add(InputStreamDigital.Entities.GetItem(eventDefinition.DigitalChannelID).ID, InputStreamDigital.Entities.GetItem(eventDefinition.DigitalChannelID));
					OutputStreamEvent.Entities.Add(info);
					EvtAddEventDefinition?.Invoke(new EventDefinitionEventArgs(eventDefinition));
				}
			}
		}
		
		public void RemoveEventDefinition(EventDefinition eventDefinition)
		{
			RemoveEventDefinition(eventDefinition.EventID);
		}

		public void RemoveEventDefinition(int eventID)
		{
			if (eventDefinitions.ContainsKey(eventID))
			{
				// The event is raised before removal, so handlers can still find the definition
				// with GetEventDefinition.
				EvtRemoveEventDefinition?.Invoke(new EventDefinitionEventArgs(eventDefinitions[eventID]));
				eventDefinitions.Remove(eventID);
				OutputStreamEvent.Entities.Remove(eventID);
			}
		}

		public void ClearEventDefinitions()
		{
			// The keys are copied first because RemoveEventDefinition changes the dictionary
			// during the loop.
			var list = new List<int>(eventDefinitions.Keys);
			foreach (int key in list)
				RemoveEventDefinition(key);
		}

		public Dictionary<int, EventDefinition> GetEventDefinitions()
		{
			// This is the live dictionary, so changes made through it raise no events and create
			// no output entities.
			return eventDefinitions;
		}

		public EventDefinition GetEventDefinition(int eventID)
		{
			if (eventDefinitions.ContainsKey(eventID))
				return eventDefinitions[eventID];
			else
				return null;
		}

		public event Action<EventDefinitionEventArgs> EvtAddEventDefinition;
		public event Action<EventDefinitionEventArgs> EvtSetEventDefinition;
		public event Action<EventDefinitionEventArgs> EvtRemoveEventDefinition;
		public class EventDefinitionEventArgs : EventArgs
		{
			public EventDefinition EventDefinition { get; private set; }

			public EventDefinitionEventArgs(EventDefinition eventDefinition)
			{
				EventDefinition = eventDefinition;
			}
		}

		public class ResetEventArgs : EventArgs
		{
			public SettingsDigitalEventTool Settings { get; private set; }

			public ResetEventArgs(SettingsDigitalEventTool settings)
			{
				Settings = settings;
			}
		}
		public event Action<ResetEventArgs> EvtReset;
		public event Action<ResetEventArgs> EvtInputStreamEntities;
		public event Action<ResetEventArgs> EvtSelectedChannels;

		private Dictionary<int, EventDefinition> eventDefinitions = new Dictionary<int, EventDefinition>();
		#endregion

		#region Save/Load
		public void WriteTemplate(XmlWriter writer)
		{
			Write(writer);
		}

		public void ReadTemplate(XmlReader reader)
		{
			Read(reader);
		}

		private const int writeVersion = 1;
		private const string name = "SettingsDigitalEventTool";
		/// <summary>
		/// InputStream is written before EventDefinitions. Read needs this order, because a
		/// definition is accepted only if its channel is already loaded.
		/// </summary>
		public void Write(XmlWriter writer)
		{
			writer.WriteStartElement(name);
			writer.WriteAttributeString("Version", writeVersion.ToString());

			writer.WriteElementString("DigitalBits", DigitalBits.ToString());

			writer.WriteStartElement("SelectedChannels");
			writer.WriteAttributeString("Count", SelectedChannels.Count.ToString());
			for (int i = 0; i < SelectedChannels.Count; i++)
				writer.WriteElementString("ChID", SelectedChannels[i].ToString());
			writer.WriteEndElement();

			var inputStreamDigitalIDs = InputStreamDigital.Entities.GetIDs(); // legacy
			writer.WriteStartElement("InputStream");
			writer.WriteAttributeString("Count", inputStreamDigitalIDs.Count.ToString());
			foreach (int id in inputStreamDigitalIDs)
				InputStreamDigital.Entities.GetItem(id).Write(writer);
			writer.WriteEndElement();

			writer.WriteStartElement("OutputStream");
			OutputStreamEvent.Write(writer);
			writer.WriteEndElement();

			writer.WriteStartElement("EventDefinitions");
			writer.WriteAttributeString("Count", eventDefinitions.Keys.Count().ToString());
			foreach (var key in eventDefinitions.Keys)
				eventDefinitions[key].Write(writer);
			writer.WriteEndElement();

			writer.WriteEndElement();

		}

		public void Read(XmlReader reader)
		{
			// Notify stays cleared for the whole load and is set again just before EvtReset.
			Notify = false;

			// Channels and output entities are cleared first. Each old definition is then removed
			// through the event path.
			InputStreamDigital.Entities.Clear();
			OutputStreamEvent.Entities.Clear();
			ClearEventDefinitions();

            // The first entry is a start element with the matching name. It is only used for a check of the read attempt.
            reader.Read();
			reader.IsStartElement();
			if (name == reader.Name)
			{
				var version = reader.GetAttribute("Version");
				if (version == null)
					this.Version = 1;
				else
					this.Version = int.Parse(version);
			}
			else
			{
				throw new System.FieldAccessException("Cannot read SettingsDigitalEventTool");
			}

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement)
				{
					if (reader.Name == name)
						break;
				}
				else if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
				{
					if ("DigitalBits" == reader.Name)
						DigitalBits = int.Parse(reader.ReadString());

					else if ("SelectedChannels" == reader.Name)
					{
						// SelectedChannels is filled in place, so EvtSelectedChannels is not
						// raised during a load.
						SelectedChannels.Clear();
						while (reader.Read())
						{
							if (reader.NodeType == XmlNodeType.EndElement)
							{
								if (reader.Name == "SelectedChannels")
									break;
							}
							else if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
							{
								if ("ChID" == reader.Name)
									SelectedChannels.Add(int.Parse(reader.ReadString()));
							}
						}
					}
					else if ("InputStream" == reader.Name)
					{
						// The Count attribute decides how many channels are read; if it is
						// missing, none are read.
						int count = int.Parse(reader.GetAttribute("Count") ?? "0");
						for (int i = 0; i < count; i++)
						{
							var info = new InfoChannel();
							info.Read(reader);
							InputStreamDigital.Entities.Add(info);
						}
					}
					else if ("EventDefinitions" == reader.Name)
					{
						int count = int.Parse(reader.GetAttribute("Count") ?? "0");
						for (int i = 0; i < count; i++)
						{
							var eventDefinition = new EventDefinition();
							eventDefinition.Read(reader);
							// Definitions go through SetEventDefinition, so each one gets its
							// output entity and an add event, provided its channel was loaded
							// above.
							SetEventDefinition(eventDefinition);
						}
					}
				}
			}
			Notify = true;
			// One EvtReset at the end tells listeners that the whole configuration was replaced.
			EvtReset?.Invoke(new ResetEventArgs(this));
		}
		#endregion
	}
}
