/// <summary>
/// How the trigger generator makes its triggers: at a fixed interval, at the times of a list, or
/// when the user asks for one.
/// </summary>
internal enum EnTimerTriggerMode
{
    Periodic,
    List,
    Manual
}
