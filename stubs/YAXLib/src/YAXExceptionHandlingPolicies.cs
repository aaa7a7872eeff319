// Stand-in for YAXLib's YAXExceptionHandlingPolicies (YAXLib is not served by any registry here).
namespace YAXLib
{
    /// <summary>
    /// Which problems the serializer throws for. The default (0) throws for warnings and errors,
    /// which is what callers that pass no policy rely on.
    /// </summary>
    public enum YAXExceptionHandlingPolicies
    {
        ThrowWarningsAndErrors = 0,
        ThrowErrorsOnly
    }
}
