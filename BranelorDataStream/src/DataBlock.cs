using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.DataStream
{
	/// <summary>
	/// Samples are stored flat and time major: Dims[0] is time, Dims[1] is column and Dims[2] is
	/// row.
	/// </summary>
	public class DataBlock<T>
	{
		//meta class is supposed to cover ideally everything needed to use the data.
		//all read/write methods should prefrably work on this class accordingly

		public DataBlock()
		{
			Meta = new DataBlockMeta();
			// All three dims are zero here, which IsEmpty reports as empty.
			Dims = new int[3];
			Data = new T[0];
		}

		public DataBlock(int[] dims, DataBlockMeta meta)
		{
			// Meta is deep copied, so later edits to the caller's meta do not reach this block.
			Meta = new DataBlockMeta(meta);

			// The product of the dims is not checked for overflow, so very large dims can give a
			// wrong array size.
			if (dims.Length != 3 || dims[0] <= 0 || dims[1] <= 0 || dims[2] <= 0)
				throw new ArgumentException("three dimensions greater zero required");

			Dims = new int[dims.Length];
			dims.CopyTo(Dims, 0);
			Data = new T[Dims[0] * Dims[1] * Dims[2]];
		}

		public DataBlock(T[] inData, int[] dims, DataBlockMeta meta)
			: this(dims, meta)
		{
			if (inData.Length != Data.Length)
				throw new ArgumentException("dimensions do not match data-source");

			inData.CopyTo(Data, 0);
		}

		/// <summary>
		/// Wraps inData without copying, and stores meta by reference as well. Changes made through
		/// the caller's array show up in this block.
		/// </summary>
		public DataBlock(ref T[] inData, int[] dims, DataBlockMeta meta)
		{
			Meta = meta;
			if (dims.Length != 3 || dims[0] <= 0 || dims[1] <= 0 || dims[2] <= 0)
				throw new ArgumentException("three dimensions greater zero required");

			// Example: dims {10,4,3} need exactly 120 elements.
			if (dims[0] * dims[1] * dims[2] != inData.Length)
				throw new ArgumentException("dimensions do not match data-source");

			Dims = new int[dims.Length];
			dims.CopyTo(Dims, 0);
			Data = inData;
		}

		public DataBlock(DataBlock<T> sourceBlock)
			: this(sourceBlock.Dims, sourceBlock.Meta)
		{
			sourceBlock.Data.CopyTo(Data, 0);
		}

		/// <summary>
		/// Gets a single data point in data container
		/// </summary>
		/// <param name="index"></param>
		/// <param name="col"></param>
		/// <param name="row"></param>
		/// <returns></returns>
		public T Get(int index, int col, int row)
		{
			// time major data bins
			return Data[Dims[2] * ((Dims[1] * index) + col) + row];
		}

		/// <summary>
		/// Gets a trace from the frame (0..Dims[0])
		/// </summary>
		/// <remarks>
		/// Slower implementation due to cache miss
		/// </remarks>
		public T[] Get(int col, int row)
		{
			// time major data bins
			T[] trace = new T[Dims[0]];
			// Each step jumps a whole frame (Dims[1]*Dims[2] elements), so the reads are far apart
			// in memory.
			for (int index = 0; index < Dims[0]; ++index)
			{
				// Example: with dims {10,4,3}, col 1, row 2 and index 5, the position is 2 + 3*1 +
				// 12*5 = 65.
				trace[index] = Data[row + Dims[2] * col + (Dims[1] * Dims[2]) * index];
			}
			return trace;
		}

		/// <summary>
		/// Gets a data trace (precatching)
		/// </summary>
		/// <param name="col"></param>
		/// <param name="row"></param>
		/// <param name="trace"></param>
		public void Get(int col, int row, ref T[] trace)
		{
			// The buffer is reused only when its length already matches. Otherwise a new array is
			// assigned through the ref parameter.
			if (trace.Length != Dims[0])
			{
				trace = new T[Dims[0]];
			}

			// time major data bins
			int baseIndex = row + Dims[2] * col;
			int stride = Dims[1] * Dims[2];
			for (int index = 0; index < Dims[0]; ++index)
			{
				// precached
				trace[index] = Data[baseIndex + (stride * index)];
			}
		}


		/// <summary>
		/// Gets a frame
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public T[] Get(int index)
		{
			// time major data bins
			T[] frame = new T[Dims[1] * Dims[2]];
			// One frame is contiguous because time is the outermost dimension, so a single copy is
			// enough.
			Array.Copy(Data, index * Dims[1] * Dims[2], frame, 0, frame.Length);

			return frame;
		}

		/// <summary>
		/// Gets a frame.
		/// </summary>
		/// <remarks>
		/// Keeps allocated memory if sizes are matching
		/// </remarks>
		/// <param name="index"></param>
		public void Get(int index, ref T[] frame)
		{
			// The frame buffer is reused when its length already matches.
			if (frame.Length != Dims[1] * Dims[2])
			{
				frame = new T[Dims[1] * Dims[2]];
			}

			Array.Copy(Data, index * Dims[1] * Dims[2], frame, 0, frame.Length);
		}

		/// <summary>
		/// Get a 2d frame
		/// </summary>
		/// <param name="index"></param>
		public T[,] Get2D(int index)
		{
			T[,] frame2d = new T[Dims[1], Dims[2]];

			for (int col = 0; col < Dims[1]; ++col)
			{
				for (int row = 0; row < Dims[2]; ++row)
				{
					// time major data bins
					frame2d[col, row] = Get(index, col, row);
				}
			}

			return frame2d;
		}

		public void Get2D(int index, ref T[,] frame)
		{
			// The buffer is replaced when either of its lengths differs from Dims[1] or Dims[2].
			if (frame.GetLength(0) != Dims[1] || frame.GetLength(1) != Dims[2])
			{
				frame = new T[Dims[1], Dims[2]];
			}

			for (int col = 0; col < Dims[1]; ++col)
			{
				for (int row = 0; row < Dims[2]; ++row)
				{
					frame[col, row] = Get(index, col, row);
				}
			}
		}

		/// <summary>
		/// Gets a rectangular frame
		/// </summary>
		/// <param name="frame"></param>
		/// <returns></returns>
		public DataBlock<T> Get(Frame frame)
		{
			// The frame bounds are one based and inclusive, so Width and Height give the sub-block
			// column and row counts.
			int[] newDims = new int[] { Dims[0], frame.Width, frame.Height };
			DataBlockMeta newMeta = new DataBlockMeta()
			{
				From = Meta.From,
				To = Meta.To,
				Tick = Meta.Tick,
				Region = frame
			};
			DataBlock<T> dataBlock = new DataBlock<T>(newDims, newMeta);

			// Left and Top are shifted by 1 to address this block, because the region coordinates
			// are one based.
			for (int left = frame.Left; left <= frame.Right; left++)
			{
				for (int top = frame.Top; top <= frame.Bottom; top++)
				{
					// time major data bins
					dataBlock.Set(left - frame.Left, top - frame.Top, Get(left - 1, top - 1));
				}
			}
			return dataBlock;
		}

		/// <summary>
		/// Sets a frame
		/// </summary>
		/// <param name="index"></param>
		public void Set<R>(int index, R[] frame)
		{
			// time major data bins
			Array.Copy(frame, 0, Data, index * Dims[1] * Dims[2], frame.Length);
		}

		/// <summary>
		/// Sets an data point
		/// </summary>
		/// <param name="index"></param>
		/// <param name="col"></param>
		/// <param name="row"></param>
		/// <param name="value"></param>
		public void Set(int index, int col, int row, T value)
		{
			// time major data bins
			Data[Dims[2] * ((Dims[1] * index) + col) + row] = value;
		}

		/// <summary>
		/// Sets a trace
		/// </summary>
		/// <param name="col"></param>
		/// <param name="row"></param>
		/// <param name="trace"></param>
		public void Set(int col, int row, T[] trace)
		{
			// A trace must cover the whole time axis.
			if (Dims[0] != trace.Length)
				throw new ArgumentException("DataBlock.Set trace length sould be equal to data block Dim[0]");

			// time major data bins
			int baseIndex = row + Dims[2] * col;
			int stride = Dims[1] * Dims[2];
			for (int index = 0; index < Dims[0]; ++index)
			{
				Data[baseIndex + (stride * index)] = trace[index];
			}
		}

		/// <summary>
		/// Resizes the DataBlock by reallocating the buffer when size has changed
		/// </summary>
		/// <param name="dims"></param>
		public void Resize(int[] dims)
		{
			// reallocation only when dimensions are changing
			if (Dims[0] != dims[0] || Dims[1] != dims[1] || Dims[2] != dims[2])
			{
				// The old contents are dropped, and the new buffer is all default values. The dims
				// array is stored by reference.
				Data = new T[dims[0] * dims[1] * dims[2]];
				Dims = dims;
			}
		}

		/// <summary>
		/// Check if block is not containing valid Dim entries
		/// </summary>
		/// <returns></returns>
		public bool IsEmpty()
		{
			// Only a block whose dims are all zero counts as empty, as long as the dims are never
			// negative.
			return Dims.Sum() == 0;
		}

		private T[] data;

		public int[] Dims { get; protected set; }
		public T[] Data { get { return data; } protected set { data = value; } }

		public DataBlockMeta Meta { get; set; }
	}
}
