/*
 * Holds one digital event rule: the channel it watches, how its bits are combined, and one state
 * per bit. It can save itself to and load itself from an XML element named "EventDefinition". The
 * element carries a Version attribute, with one child element per property and a "BitStates" list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Branelor.DigitalEventTool
{
	public class EventDefinition
	{
		/// <summary>
		/// sets defaults
		/// </summary>
		public EventDefinition()
		{
			// A new definition starts with EventID -1, AND mode and an empty bit list.
			EventID = -1;
			CombineMode = enCombineMode.AND;
			// Read appends to this list instead of replacing it, so loading into a new definition
			// starts with no states.
			BitStates = new List<enBitState>();
		}

		public int Version
		{
			get;
			set;
		}

		public int EventID
		{
			get;
			set;
		}

		public int DigitalChannelID
		{
			get;
			set;
		}

		public string Label
		{
			get;
			set;
		}

		public enCombineMode CombineMode
		{
			get;
			set;
		}

		/// <summary>
		/// digital value and if input is enabled
		/// </summary>
		public List<enBitState> BitStates
		{
			get;
			set;
		}

		private const int writeVersion = 1;
		private const string name = "EventDefinition";

		public void Write(XmlWriter writer)
		{
			writer.WriteStartElement(name);
			// The Version written is always writeVersion (1), not the Version property.
			writer.WriteAttributeString("Version", writeVersion.ToString());
			writer.WriteElementString("EventID", EventID.ToString());
			writer.WriteElementString("DigitalChannelID", DigitalChannelID.ToString());
			writer.WriteElementString("Label", Label);
			writer.WriteElementString("CombineMode", CombineMode.ToString());
			writer.WriteStartElement("BitStates");
			// Read ignores this Count and reads State elements until the closing BitStates tag.
			writer.WriteAttributeString("Count", BitStates.Count().ToString());
			// Order matters: the detector treats list index i as bit i of the channel value.
			for (int i = 0; i < BitStates.Count(); i++)
				writer.WriteElementString("State", BitStates[i].ToString());
			writer.WriteEndElement();
			writer.WriteEndElement();
		}

		public void Read(XmlReader reader)
		{
			// IsStartElement moves past whitespace and declarations to the first element, so
			// reader.Name can be checked here.
			reader.Read();
			reader.IsStartElement();
			if (name == reader.Name)
			{
				var version = reader.GetAttribute("Version");
				// A missing Version attribute is read as version 1.
				if (version == null)
					this.Version = 1;
				else
					this.Version = int.Parse(version);
			}
			else
			{
				throw new System.FieldAccessException("Cannot read EventDefinition");
			}
			// The loop ends at the closing EventDefinition tag. Empty elements such as <Label/>
			// are skipped and leave their defaults.
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement)
				{
					if (reader.Name == name)
						break;
				}
				else if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
				{
					if ("EventID" == reader.Name)
						EventID = int.Parse(reader.ReadString());
					else if ("DigitalChannelID" == reader.Name)
						DigitalChannelID = int.Parse(reader.ReadString());
					else if ("Label" == reader.Name)
						Label = reader.ReadString();
					else if ("CombineMode" == reader.Name)
						CombineMode = (enCombineMode)System.Enum.Parse(typeof(enCombineMode), reader.ReadString());
					else if ("BitStates" == reader.Name)
					{
						int i = 0;
						// At most 16 states are read. Any further State elements fall to the outer
						// loop, which ignores unknown names.
						while (reader.Read() && i < 16)
						{
							if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "BitStates")
								break;
							if ("State" == reader.Name)
							{
								// Enum.Parse matches member names, so renaming a member makes
								// stored definitions unreadable.
								enBitState value = (enBitState)System.Enum.Parse(typeof(enBitState), reader.ReadString());
								BitStates.Add(value);
								i++;
							}
						}
					}
				}				
			}
		}
	}

	/// <summary>
	/// Possible states of an input bit when event is detected
	/// </summary>
	public enum enBitState
	{
		Ignore,
		RisingEdge,
		FallingEdge
	}

	/// <summary>
	/// interogation mode for state changes/pattern
	/// </summary>
	public enum enCombineMode
	{
		/// <summary>
		/// OR makes the detector react to edges on the marked bits. AND makes it react to the level
		/// pattern.
		/// </summary>
		OR,
		AND
	}
}
