/// <summary>
/// Keeps a start flag and a time value under one lock, so one thread can set both together while
/// another reads them as a consistent pair through a tuple snapshot, and Reset returns them to
/// false and -1.
/// </summary>
class LockedState
{
    private readonly object timeLock;
    private int timeTrigger;
    private bool isStartCmd;

    public LockedState()
    {
        timeLock = new object();
        timeTrigger = -1;
    }

    public void SetValue(int time)
    {
        lock (timeLock)
        {
            timeTrigger = time;
            isStartCmd = true;
        }
    }

    public System.Tuple<bool, int> GetSnapshot()
    {
        System.Tuple<bool, int> retValue;
        lock (timeLock)
        {
            retValue = System.Tuple.Create(isStartCmd, timeTrigger);
        }
        return retValue;
    }

    public void Reset()
    {
        lock (timeLock)
        {
            isStartCmd = false;
            timeTrigger = -1;
        }

    }

}
