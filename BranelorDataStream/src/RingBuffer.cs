/*
 * Keeps a fixed number of DataChunk slots in circular order, overwriting the oldest once full, and
 * serves samples by timestamp. A chunk starting at TimeStamp with n samples covers TimeStamp to
 * TimeStamp + (n - 1) * Tick, and readFrom and readTo track the span currently held. Every field
 * is read and written under syncLock, while Write raises EvtNewData after releasing it. The
 * parameterless constructor leaves zero slots, where Write stores nothing until Reset gives a
 * size.
 */
using System;
using System.Linq;

namespace Branelor.DataStream
{
	#region RingBuffer

	public class RingBuffer<T> where T : struct
	{
		#region Events

		public class NewDataEventArgs : EventArgs
		{
			public long From { get; }
			public long To { get; }

			public NewDataEventArgs(long from, long to)
			{
				From = from;
				To = to;
			}
		}

		public delegate void NewDataEventHandler(object sender, NewDataEventArgs e);

		public event NewDataEventHandler EvtNewData;

		#endregion Events

		#region Properties

		public int Size
		{
			get
			{
				lock (syncLock)
				{
					return buffer.Length;
				}
			}
		}

		public long Tick
		{
			get
			{
				lock (syncLock)
				{
					return tick;
				}
			}
		}

		public long From
		{
			get
			{
				lock (syncLock)
				{
					return readFrom;
				}
			}
		}

		public long To
		{
			get
			{
				lock (syncLock)
				{
					return readTo;
				}
			}
		}

		#endregion Properties

		#region Fields

		private DataChunk<T>[] buffer;

		private long readFrom;
		private long readTo;

		/// <summary>
		/// Set once writeIndex first wraps; from then on the slot at writeIndex holds the oldest
		/// chunk.
		/// </summary>
		private bool firstPassFinished;

		private int writeIndex;

		private object syncLock;
		/// <summary>
		/// Caches the chunk that answered the last single-sample Read, together with its covered
		/// range; Reset clears it.
		/// </summary>
		private DataChunk<T> lastReadDataChunk;
		private long lastReadDataChunkFrom;
		private long lastReadDataChunkTo;
		private long    tick;

		#endregion Fields

		#region Constructors

		public RingBuffer()
		{
			buffer = new DataChunk<T>[0];
			syncLock = new object();
		}

		public RingBuffer(int size, long     tick)
			: this()
		{
			Reset(size, tick);
		}

		#endregion Constructors

		#region Methods

		public void Reset()
		{
			lock (syncLock)
			{
				Reset(buffer.Length, Tick);
			}
		}

		public void Reset(int size, long tick)
		{
			lock (syncLock)
			{
				buffer = new DataChunk<T>[size];
				// Empty chunks at timestamp 0 fill every slot, so the scans in Read never meet a
				// null.
				for (int i = 0; i < buffer.Length; ++i) buffer[i] = new DataChunk<T>(0, 0, false, new T[0]);
				firstPassFinished = false;
				writeIndex = 0;
				readFrom = 0;
				this.tick = tick;
				readTo = 0;
				lastReadDataChunk = null;
			}
		}

		public void Write(DataChunk<T> chunk)
		{
			long from = -1;
			long to = -1;

			lock (syncLock)
			{
				if (buffer.Length == 0) return;

				buffer[writeIndex] = chunk;

				writeIndex++;

				if (writeIndex >= buffer.Length)
				{
					writeIndex = 0;
					if (!firstPassFinished) firstPassFinished = true;
				}

				if (firstPassFinished) readFrom = buffer[writeIndex].TimeStamp;
				else readFrom = buffer[0].TimeStamp;

				// For example, a chunk at 1000 with 100 samples and Tick 10 gives readTo 1000 +
				// 1000 - 10 = 1990, the time of its final sample.
				readTo = chunk.TimeStamp + chunk.Data.Length * Tick - Tick;

				from = readFrom;
				to = readTo;
			}

			// The handler is copied before the null check so an unsubscribe on another thread
			// can't null it between the check and the call.
			var hNewData = EvtNewData;
			if (hNewData == null) return;
			hNewData(this, new NewDataEventArgs(from, to));
		}

		public DataChunk<T> GetCurrentChunk()
		{
			lock (syncLock)
			{
				if (writeIndex > 0) return buffer[writeIndex - 1];

				if (firstPassFinished) return buffer[buffer.Length - 1];

				return null;
			}
		}

		/// <summary>
		/// Second most recent chunk; after a wrap, writeIndex 1 points back to the last slot.
		/// </summary>
		public DataChunk<T> GetPreviousChunk()
		{
			lock (syncLock)
			{
				if (writeIndex > 1) return buffer[writeIndex - 2];

				if (writeIndex == 1 && firstPassFinished) return buffer[buffer.Length - 1];

				if (writeIndex == 0)
				{
					if (firstPassFinished) return buffer[buffer.Length - 2];
				}

				return null;
			}
		}

		/// <summary>
		/// Returns null if the range leaves readFrom..readTo; otherwise it copies (to - from) /
		/// Tick samples starting at from, so the sample at to is excluded: from 1000, to 1050 and
		/// Tick 10 give five samples. After the chunk holding from, it reads on through the
		/// following slots, wrapping to slot 0.
		/// </summary>
		public T[] Read(long from, long to)
		{
			lock (syncLock)
			{
				if (from < readFrom) return null;
				if (to > readTo) return null;
				int numPoints = (int)((to - from) / Tick);
				T[] data = new T[numPoints];
				int sourceIndex = -1;
				long sourcePoint = -1;
				long currFrom = -1;
				long currTo = -1;
				for (int i = 0; i < buffer.Length; ++i)
				{
					currFrom = buffer[i].TimeStamp;
					currTo = currFrom + buffer[i].Data.Length * Tick - Tick;
					if (currFrom <= from && currTo >= from)
					{
						sourceIndex = i;
						sourcePoint = (from - currFrom) / Tick;
						break;
					}
				}

				for (int j = 0; j < numPoints; ++j)
				{
					data[j] = buffer[sourceIndex].Data[sourcePoint];
					sourcePoint += 1;
					if (sourcePoint >= buffer[sourceIndex].Data.Length)
					{
						sourceIndex += 1;
						sourcePoint = 0;
						if (sourceIndex >= buffer.Length) sourceIndex = 0;
					}
				}

				return data;
			}
		}

		public T Read(long timeStamp)
		{
			lock (syncLock)
			{
				if (lastReadDataChunk != null && lastReadDataChunkFrom <= timeStamp && lastReadDataChunkTo >= timeStamp)
				{
					// Integer division rounds down, so with the chunk at 1000 and Tick 10,
					// timestamp 1035 returns sample 3.
					var sourcePoint = (timeStamp - lastReadDataChunkFrom) / Tick;
					return lastReadDataChunk.Data[sourcePoint];
				}

				for (int i = 0; i < buffer.Length; ++i)
				{
					var currFrom = buffer[i].TimeStamp;
					var currTo = currFrom + buffer[i].Data.Length * Tick - Tick;
					if (currFrom <= timeStamp && currTo >= timeStamp)
					{
						lastReadDataChunk = buffer[i];
						lastReadDataChunkFrom = currFrom;
						lastReadDataChunkTo = currTo;
						var sourcePoint = (timeStamp - currFrom) / Tick;
						return buffer[i].Data[sourcePoint];
					}
				}

				return default(T);
			}
		}

		#endregion Methods
	}

	#endregion RingBuffer
}
