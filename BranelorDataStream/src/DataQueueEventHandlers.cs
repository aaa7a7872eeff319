namespace Branelor.DataStream
{
    /// <summary>
    /// state delegate
    /// </summary>
    public delegate void DataQueueStateEventHandler(object sender, DataQueueState msg);

    /// <summary>
    /// watchdog delegate
    /// </summary>
    public delegate void DataQueueWatchdogEventHandler(object sender, DataQueueWatchdog msg);
}
