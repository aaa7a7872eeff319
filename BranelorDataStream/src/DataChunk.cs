/*
 * Carries one block of struct samples with an ID, a start timestamp and a Last flag; after
 * construction only SetLast can change a value.
 */
namespace Branelor.DataStream
{
	#region DataChunk

	public class DataChunk<T> where T : struct
	{
		#region Properties

		public long TimeStamp { get; private set; }

		public int ID { get; private set; }

		public bool Last { get; private set; }

		public T[] Data { get; private set; }

		#endregion Properties

		#region Constructors

		/// <summary>
		/// Marks an unset chunk: ID and TimeStamp are -1 and Data is null.
		/// </summary>
		public DataChunk()
		{
			ID = -1;
			TimeStamp = -1;
			Data = null;
		}

		public DataChunk(int id, long timeStamp, bool last, T[] data)
		{
			ID = id;
			TimeStamp = timeStamp;
			Last = last;
			Data = data;
		}

		#endregion Constructors

		#region Methods

		public void SetLast()
		{
			Last = true;
		}

		#endregion Methods
	}

	#endregion DataChunk
}
