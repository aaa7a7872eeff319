/// <summary>
/// How often the periodic trigger repeats: without end, or a given number of times.
/// </summary>
internal enum EnTimerTriggerRepeatMode
{
    Infinite,
    Ntimes
}
