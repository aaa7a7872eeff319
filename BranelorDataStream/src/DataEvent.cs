/*
 * Describes a timed event with an ID, a start timestamp, a duration, a Last flag and an Info array
 * of struct values; SetLast is the only change possible after construction.
 */
namespace Branelor.DataStream
{
	#region DataEvent

	public class DataEvent<T> where T : struct
	{
		public const int ProgressEventID = -1;

		#region Properties

		public int EventID { get; private set; }

		public long TimeStamp { get; private set; }

		public long Duration { get; private set; }

		public bool Last { get; private set; }

		public T[] Info { get; private set; }

		#endregion Properties

		#region Constructors

		/// <summary>
		/// The default form is a progress event with no timestamp or duration (both -1) and a
		/// one-element Info holding default(T).
		/// </summary>
		public DataEvent()
		{
			EventID = ProgressEventID;
			Last = false;
			TimeStamp = -1;
			Duration = -1;
			Info = new T[1];
		}

		public DataEvent(int id, long timeStamp, long duration, bool last, T[] info)
		{
			EventID = id;
			TimeStamp = timeStamp;
			Duration = duration;
			Last = last;
			Info = info;
		}

		/// <summary>
		/// Event without information: Info is empty.
		/// </summary>
		public DataEvent(int id, long timeStamp, long duration, bool last)
			: this(id, timeStamp, duration, last, new T[0])
		{
		}

		/// <summary>
		/// Instant event: Duration is 0 and Last is false.
		/// </summary>
		public DataEvent(int id, long timeStamp, T[] info)
		{
			EventID = id;
			TimeStamp = timeStamp;
			Duration = 0;
			Last = false;
			Info = info;
		}

		#endregion Constructors

		#region Methods

		public void SetLast()
		{
			Last = true;
		}

		#endregion Methods
	}

	#endregion DataEvent
}
