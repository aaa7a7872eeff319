// Stand-in for YAXLib's YAXExceptionTypes (YAXLib is not served by any registry here).
namespace YAXLib
{
    /// <summary>
    /// How grave a missing member is when it is read back.
    /// </summary>
    public enum YAXExceptionTypes
    {
        Error,
        Warning,
        Ignore
    }
}
