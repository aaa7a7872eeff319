/// <summary>
/// The names of the trigger generator's ports: the data its timing follows and the triggers it
/// sends.
/// </summary>
internal static class OutputData
{
    internal const string OutputPortName1 = "Input Data";

    internal const string OutputPortName2 = "Trigger Events";
}
