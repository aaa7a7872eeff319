namespace LorreNia.SolveNex
{
    /// <summary>
    /// Looks up the program's resource names by their number. The table of names is not part of
    /// the source: a number stands for itself, so a resource looked up by it is not found and the
    /// caller keeps its own default.
    /// </summary>
    internal static class ResourceStrings
    {
        internal static string LookupString(int id)
        {
            return id.ToString();
        }
    }
}
