namespace Branelor.ProcessCommunication.Pipes
{
    /// <summary>
    /// The names of the pipes the programs talk over, each named from the side that writes it.
    /// </summary>
    public static class PipeNames
    {
        public const string VideoControlOutgoing = "BranelorVideoControlOutgoing";

        public const string VideoControlIncoming = "BranelorVideoControlIncoming";
    }
}
