using Branelor.Tools;
using YAXLib;

namespace NorneMex.Utilities
{
    /// <summary>
    /// Writes objects to XML and reads them back with YAXLib; the work is done by
    /// Branelor.MeaConfigurations.YaxSerialization.
    /// </summary>
    public static class YaxSerialization
    {
        public static ResultTuple FromXmlString<T>(this string xmlString, out T obj, YAXExceptionHandlingPolicies exceptionHandlingPolicies = 0) where T : class, new()
        {
            return Branelor.MeaConfigurations.YaxSerialization.FromXmlString(xmlString, out obj, exceptionHandlingPolicies);
        }

        public static string ToXmlString<T>(this T obj)
        {
            return Branelor.MeaConfigurations.YaxSerialization.ToXmlString(obj);
        }
    }
}
