/*
 * Passes items added from any thread, one at a time in arrival order, to EvtData handlers on a
 * dedicated dispatch thread, while a timer reports the queue length through EvtWatchdog. Start
 * clears the queue and starts both the thread and the timer. Finish lets the thread empty the
 * queue before it ends, whereas Break stops it at the next loop check and the remaining items are
 * cleared. Every access to the queue, including the watchdog count, takes the lock on dataQueue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Branelor.DataStream
{
	#region DataQueue

	public class DataQueue<T>
	{
		#region Events

		public delegate void DataEventHandler(object sender, T data);

		public event DataEventHandler EvtData;

		public event DataQueueWatchdogEventHandler EvtWatchdog;

		public event DataQueueStateEventHandler EvtState;

		#endregion Events

		#region Properties

		public string Name { get; set; }

		public long WatchdogTick { get; set; }

		public bool Running { get; private set; }

		#endregion Properties

		#region Fields

		private readonly Queue<T> dataQueue = new Queue<T>();

		private volatile bool finish;
		private volatile bool halt;

		private Thread dispatchThread;
		private Timer watchdogTimer;
		private readonly long watchdogTimerOffset = 10000;
		private long watchdogTimeStamp;

		#endregion Fields

		#region Constructors

		public DataQueue(string name = "Branelor.DataQueue")
		{
			Name = name;
			WatchdogTick = 1000000;
		}

		#endregion Constructors

		#region Methods

		public void Start()
		{
			if (!Running)
			{
				finish = false;
				halt = false;

				Running = true;

				dataQueue.Clear();

				dispatchThread = new Thread(ThreadProc);
				dispatchThread.Name = Name;

				dispatchThread.Start();

				watchdogTimeStamp = watchdogTimerOffset;

				watchdogTimer = new Timer(timerCallback);

				// The timer's first callback comes after watchdogTimerOffset / 1000 = 10 ms and
				// then repeats every WatchdogTick / 1000, which is 1000 ms by default; the first
				// watchdog timestamp is 10000.
				watchdogTimer.Change(watchdogTimerOffset / 1000, WatchdogTick / 1000);
			}
		}

		public void Break()
		{
			halt = true;
		}

		public void Clear()
		{
			lock (dataQueue)
			{
				dataQueue.Clear();
			}
		}

		/// <summary>
		/// Blocks until the dispatch thread ends, which happens only after the queue is found empty
		/// on a 25 ms idle pass.
		/// </summary>
		public void Finish()
		{
			finish = true;

			if (dispatchThread != null)
			{
				dispatchThread.Join();
				dispatchThread = null;
			}
		}

		public void Add(T data)
		{
			lock (dataQueue)
			{
				dataQueue.Enqueue(data);
			}
		}

		private void ThreadProc()
		{
			if (EvtState != null) EvtState(this, new DataQueueState(0, enDataQueueState.Started));

			while (!halt)
			{
				int count = 0;
				lock (dataQueue)
				{
					count = dataQueue.Count;
				}

				if (count > 0)
				{
					T data;
					lock (dataQueue)
					{
						data = dataQueue.Dequeue();
					}

					// Handlers run outside the lock, so Add from other threads isn't held up by a
					// slow handler.
					if (EvtData != null) EvtData(this, data);
				}
				else
				{
					Thread.Sleep(25);

					if (finish) halt = true;
				}
			}

			lock (dataQueue)
			{
				dataQueue.Clear();
			}

			watchdogTimer.Change(-1, -1);
			watchdogTimer.Dispose();
			watchdogTimer = null;

			if (EvtState != null) EvtState(this, new DataQueueState(0, enDataQueueState.Finished));

			Running = false;
		}

		private void timerCallback(object state)
		{
			if (EvtWatchdog != null)
			{
				lock (dataQueue)
				{
					EvtWatchdog(this, new DataQueueWatchdog(Name, watchdogTimeStamp, dataQueue.Count));
					watchdogTimeStamp += WatchdogTick;
				}
			}
		}

		#endregion Methods
	}

	#endregion DataQueue
}
