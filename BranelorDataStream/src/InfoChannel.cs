/*
 * Describes one analog channel by adding a conversion factor, an offset and an electrode group to
 * the shared analog settings. Copy fills fields one by one. Write puts every field as a child of a
 * single element named after the class. Read expects the reader to sit just before that element.
 * It walks the child elements until the matching end tag and assigns the ones it knows.
 */
using System;
using System.Xml;
using System.Globalization;

namespace Branelor.DataStream
{
	/// <summary>
	/// Provides information for a single channel
	/// </summary>
	public class InfoChannel : InfoBaseAnalog
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public InfoChannel()
		{
			// The version goes out as the Version attribute; name gives both the element name
			// written and the name Read requires.
			this.writeVersion = 2;
			this.name = "InfoChannel";
			ConversionFactor = 0;
			Offset = 0;
			ElectrodeGroup = 0;
			// The default unit is volts with exponent -9; Read replaces it only when a
			// UnitExponent element is found.
			Unit = new Unit(enUnit.V, -9);
		}

		public override void Copy(InfoBase info)
		{
			// The cast throws if info is not an InfoChannel; the base copy handles the shared and
			// analog fields, including a new Unit, before the three channel fields.
			InfoChannel infoChannel = (InfoChannel)info;
			base.Copy(infoChannel);

			this.ConversionFactor = infoChannel.ConversionFactor;
			this.Offset = infoChannel.Offset;
			this.ElectrodeGroup = infoChannel.ElectrodeGroup;
		}

		/// <summary>
		/// Returns a new instance filled through Copy(InfoBase), so Unit is a separate object.
		/// </summary>
		public InfoChannel Copy()
		{
			InfoChannel infoChannel = new InfoChannel();
			infoChannel.Copy(this);
			return infoChannel;
		}

		/// <summary>
		/// Gets/sets the ConversionFactor
		/// </summary>
		public long ConversionFactor { get; set; }

		/// <summary>
		/// Gets/sets the Offset
		/// </summary>
		public int Offset { get; set; }

		/// <summary>
		/// Gets/sets ElectrodeGroup
		/// </summary>
		public int ElectrodeGroup { get; set; }

		/// <summary>
		///  Writes data to XML writer 
		/// </summary>
		/// <param name="writer"></param>
		public override void Write(XmlWriter writer)
		{
			writer.WriteStartElement(name);
			writer.WriteAttributeString("Version", writeVersion.ToString());
			writer.WriteElementString("ID", ID.ToString());
			writer.WriteElementString("GroupID", GroupID.ToString());
			writer.WriteElementString("Label", Label);
			writer.WriteElementString("Tick", Tick.ToString());
			writer.WriteElementString("UnitExponent", this.Unit.Exponent.ToString());
			writer.WriteElementString("UnitType", this.Unit.Type.ToString());
			writer.WriteElementString("RawDataType", RawDataType.ToString());
			writer.WriteElementString("ADZero", ADZero.ToString());
			writer.WriteElementString("ADCBits", ADCBits.ToString());
			writer.WriteElementString("HighPassFilterType", HighPassFilterType);
			writer.WriteElementString("HighPassFilterOrder", HighPassFilterOrder.ToString());
			// Decimal cutoff frequencies are written in invariant culture, so Read parses them the
			// same way on any locale.
			writer.WriteElementString("HighPassFilterCutOffFrequency", HighPassFilterCutOffFrequency.ToString(CultureInfo.InvariantCulture));
			writer.WriteElementString("LowPassFilterType", LowPassFilterType);
			writer.WriteElementString("LowPassFilterOrder", LowPassFilterOrder.ToString());
			writer.WriteElementString("LowPassFilterCutOffFrequency", LowPassFilterCutOffFrequency.ToString(CultureInfo.InvariantCulture));
			writer.WriteElementString("ConversionFactor", ConversionFactor.ToString());
			writer.WriteElementString("ElectrodeGroup", ElectrodeGroup.ToString());
			writer.WriteElementString("Offset", Offset.ToString());
			writer.WriteEndElement();
		}

		/// <summary>
		/// Read data from XML reader
		/// </summary>
		/// <param name="reader"></param>
		public override void Read(XmlReader reader)
		{
			// consider dispatcher pattern when there are more fields
			reader.Read();
			// Moves the reader to the next content node; the name comparison below then decides
			// whether this is the channel's element.
			reader.IsStartElement();
			if (this.name != reader.Name)
				throw new FieldAccessException("Cannot read " + this.name);

			// The attribute is parsed only so that a malformed value throws; its number does not
			// change how fields are read.
			string version = reader.GetAttribute("Version");
			if (version != null)
			{
				int.Parse(version);
			}
			// int.MaxValue marks that no UnitExponent was seen; unitType stays NoUnit if only the
			// exponent appears.
			int unitExponent = int.MaxValue; enUnit unitType = enUnit.NoUnit;
			while (reader.Read())
			{
				// Stops at this channel's own end tag, so elements after it are left for the
				// caller.
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == this.name)
					break;

				// Empty elements and unknown names leave the field unchanged.
				if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
				{
					// ReadString returns the element text. A parse failure throws with earlier
					// fields already assigned. Setting RawDataType also recomputes RawDataBytes
					// through its setter.
					if ("ID" == reader.Name)
						ID = int.Parse(reader.ReadString());
					else if ("GroupID" == reader.Name)
						GroupID = int.Parse(reader.ReadString());
					else if ("Label" == reader.Name)
						Label = reader.ReadString();
					else if ("Tick" == reader.Name)
						Tick = long.Parse(reader.ReadString());
					else if ("UnitExponent" == reader.Name)
						unitExponent = int.Parse(reader.ReadString());
					else if ("UnitType" == reader.Name)
						unitType = (enUnit)Enum.Parse(typeof(enUnit), reader.ReadString());
					else if ("RawDataType" == reader.Name)
						RawDataType = (enRawDataType)Enum.Parse(typeof(enRawDataType), reader.ReadString());
					else if ("ADZero" == reader.Name)
						ADZero = int.Parse(reader.ReadString());
					else if ("ADCBits" == reader.Name)
						ADCBits = int.Parse(reader.ReadString());
					else if ("HighPassFilterType" == reader.Name)
						HighPassFilterType = reader.ReadString();
					else if ("HighPassFilterOrder" == reader.Name)
						HighPassFilterOrder = int.Parse(reader.ReadString());
					else if ("HighPassFilterCutOffFrequency" == reader.Name)
						HighPassFilterCutOffFrequency = decimal.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
					else if ("LowPassFilterType" == reader.Name)
						LowPassFilterType = reader.ReadString();
					else if ("LowPassFilterOrder" == reader.Name)
						LowPassFilterOrder = int.Parse(reader.ReadString());
					else if ("LowPassFilterCutOffFrequency" == reader.Name)
						LowPassFilterCutOffFrequency = decimal.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
					else if ("ConversionFactor" == reader.Name)
						ConversionFactor = long.Parse(reader.ReadString());
					else if ("ElectrodeGroup" == reader.Name)
						ElectrodeGroup = int.Parse(reader.ReadString());
					else if ("Offset" == reader.Name)
						Offset = int.Parse(reader.ReadString());
				}
			}
			// The unit is rebuilt only when an exponent was read; for example, UnitExponent 3 with
			// no UnitType gives NoUnit with exponent 3.
			if (unitExponent != int.MaxValue)
				Unit = new Unit(unitType, unitExponent);
		}
	}


	
}
