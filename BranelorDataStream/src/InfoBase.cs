using System;
using System.Xml;

namespace Branelor.DataStream
{
	/// <summary>
	/// Provides StreamInfo base class
	/// </summary>
	public abstract class InfoBase
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public InfoBase()
		{
			Label = "";
			ID = -1;
			GroupID = -1;
		}

		/// <summary>
		/// Gets published name
		/// </summary>
		public string Name { get { return this.name; } }

		/// <summary>
		/// Gets/sets ID
		/// </summary>
		public int ID { get; set; }

		/// <summary>
		/// Gets/sets group ID
		/// </summary>
		public int GroupID { get; set; }

		/// <summary>
		/// Gets version
		/// </summary>
		public int Version { get { return this.writeVersion; } }

		/// <summary>
		/// Gets/sets label
		/// </summary>
		public string Label { get; set; }

		/// <summary>
		/// Name and Version are not copied, because each subclass sets them in its constructor.
		/// </summary>
		public virtual void Copy(InfoBase info)
		{
			this.ID = info.ID;
			this.GroupID = info.GroupID;
			this.Label = info.Label;
		}

		/// <summary>
		/// Writes data to XML writer
		/// </summary>
		/// <param name="writer"></param>
		public abstract void Write(XmlWriter writer);

		/// <summary>
		/// Reads data from XML reader
		/// </summary>
		/// <param name="reader"></param>
		public abstract void Read(XmlReader reader);

		/// <summary>
		/// returns size of one data point (value) in bytes
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		protected int GetTypeSize(enRawDataType type)
		{
			// Signed and unsigned types of the same width share a size. String and Undefined give
			// -1, meaning no fixed size.
			switch (type)
			{
				case enRawDataType.Byte:
				case enRawDataType.SByte:
					return sizeof(byte);
				case enRawDataType.Short:
				case enRawDataType.UShort:
					return sizeof(short);
				case enRawDataType.Int:
				case enRawDataType.UInt:
					return sizeof(int);
				case enRawDataType.Long:
				case enRawDataType.ULong:
					return sizeof(long);
				case enRawDataType.Single:
					return sizeof(float);
				case enRawDataType.Double:
					return sizeof(double);
				case enRawDataType.String:
					return -1;
				case enRawDataType.Undefined:
					return -1;
			}
			// Reached only for enum values not listed above.
			throw new NotSupportedException("Unsupported data type.");
		}

		/// <summary>
		/// Published stream ID name
		/// </summary>
		protected string name = "";

		/// <summary>
		/// Serialization version identifier
		/// </summary>
		protected int writeVersion = 1;
	}

	/// <summary>
	/// Shared analog channel settings. A value of -1 or an empty string marks a field as unset.
	/// </summary>
	public abstract class InfoBaseAnalog : InfoBase
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public InfoBaseAnalog()
		{
			name = "InfoBaseAnalog";
			Unit = new Unit();
			RawDataType = enRawDataType.Undefined;
			ADZero = -1;
			ADCBits = -1;
			Tick = -1;
			LowPassFilterType = "";
			LowPassFilterOrder = -1;
			LowPassFilterCutOffFrequency = -1;
			HighPassFilterType = "";
			HighPassFilterOrder = -1;
			HighPassFilterCutOffFrequency = -1;
		}

		public override void Copy(InfoBase info)
		{
			// The cast throws if the info passed in is not an InfoBaseAnalog.
			InfoBaseAnalog infoBaseAnalog = (InfoBaseAnalog)info;
			base.Copy(infoBaseAnalog);
		
			// The unit is copied, not shared.
			Unit = new Unit(infoBaseAnalog.Unit);
			RawDataType = infoBaseAnalog.RawDataType;
			ADZero = infoBaseAnalog.ADZero;
			ADCBits = infoBaseAnalog.ADCBits;
			Tick = infoBaseAnalog.Tick;
			LowPassFilterType = infoBaseAnalog.LowPassFilterType;
			LowPassFilterOrder = infoBaseAnalog.LowPassFilterOrder;
			LowPassFilterCutOffFrequency = infoBaseAnalog.LowPassFilterCutOffFrequency;
			HighPassFilterType = infoBaseAnalog.HighPassFilterType;
			HighPassFilterOrder = infoBaseAnalog.HighPassFilterOrder;
			HighPassFilterCutOffFrequency = infoBaseAnalog.HighPassFilterCutOffFrequency;
		}

		/// <summary>
		/// Physical unit
		/// </summary>
		public Unit Unit { get; set; }

		/// <summary>
		/// Gets/sets the raw data type
		/// </summary>
		public enRawDataType RawDataType
		{
			get { return this.rawDataType; }
			// RawDataBytes is derived here on every set, so it always matches RawDataType.
			set { this.rawDataType = value; RawDataBytes = base.GetTypeSize(this.rawDataType); }
		}

		/// <summary>
		/// Gets/sets the ADZero
		/// </summary>
		public int ADZero { get; set; }

		/// <summary>
		/// Gets/sets the ADCBits
		/// </summary>
		public int ADCBits { get; set; }

		/// <summary>
		/// Gets/sets sample ticks and microsecond per tick
		/// </summary>
		public long Tick { get; set; }

		/// <summary>
		/// Gets/sets bytes per value
		/// </summary>
		public int RawDataBytes { get; private set; }

		/// <summary>
		/// Gets/sets HighPassFilterType
		/// </summary>
		public string HighPassFilterType { get; set; }

		/// <summary>
		/// Gets/sets HighPassFilterOrder
		/// </summary>
		public int HighPassFilterOrder { get; set; }

		/// <summary>
		/// Gets/sets HighPassFilterCutOffFrequency
		/// </summary>
		public decimal HighPassFilterCutOffFrequency { get; set; }

		/// <summary>
		/// Gets/sets LowPassFilterType
		/// </summary>
		public string LowPassFilterType { get; set; }

		/// <summary>
		/// Gets/sets LowPassFilterOrder
		/// </summary>
		public int LowPassFilterOrder { get; set; }

		/// <summary>
		/// Gets/sets LowPassFilterCutOffFrequency
		/// </summary>
		public decimal LowPassFilterCutOffFrequency { get; set; }

		/// <summary>
		/// Hidden variable raw data type
		/// </summary>
		private enRawDataType rawDataType;
	}
}
