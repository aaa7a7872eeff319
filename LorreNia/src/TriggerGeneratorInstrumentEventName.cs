/// <summary>
/// The rest of the trigger generator: the name its events carry after the instrument's name.
/// </summary>
internal partial class TriggerGeneratorInstrument
{
    private const string EventName = " Trigger";
}
