/*
 * Event arguments pairing a timestamp with an enDataQueueState value; DataQueue raises it with
 * timestamp 0 when its dispatch thread starts and when it finishes.
 */
using System;

namespace Branelor.DataStream
{
	#region DataQueueState

	public class DataQueueState : EventArgs
	{
		#region Properties

		public long TimeStamp { get; private set; }

		public enDataQueueState State { get; private set; }

		#endregion Properties

		#region Constructors

		public DataQueueState(long timeStamp, enDataQueueState state)
		{
			TimeStamp = timeStamp;
			State = state;
		}

		#endregion Constructors
	}

	#endregion DataQueueState
}
