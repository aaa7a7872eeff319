/*
 * Event arguments for one watchdog tick of a DataQueue: the queue's name, a timestamp that grows
 * by WatchdogTick per tick, and the item count read under the queue lock.
 */
using System;

namespace Branelor.DataStream
{
	#region DataQueueWatchdog

	public class DataQueueWatchdog : EventArgs
	{
		#region Properties

		public string DataQueueName { get; private set; }

		public long TimeStamp { get; private set; }

		public long DataQueueSize { get; private set; }

		#endregion Properties

		#region Constructors

		public DataQueueWatchdog(string dataQueueName, long timeStamp, long dataQueueSize)
		{
			DataQueueName = dataQueueName;
			TimeStamp = timeStamp;
			DataQueueSize = dataQueueSize;
		}

		#endregion Constructors
	}

	#endregion DataQueueWatchdog
}
