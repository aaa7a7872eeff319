/*
 * Turns YAXLib deserialization failures into a Tools.ResultTuple holding a success flag and a
 * readable message, so callers check a result rather than catch exceptions. The two FromXmlString
 * overloads differ only in what they return and what they pass out: the object or the result. The
 * second overload also reports missing attributes separately. ToXmlString goes the other way, and
 * it has no error handling.
 */
using YAXLib;

namespace Branelor.MeaConfigurations
{
    public static class YaxSerialization
    {
        /// <summary>
        /// exceptionHandlingPolicies is passed straight to the serializer. Exceptions that are not
        /// YAXException types are not caught here.
        /// </summary>
        public static T FromXmlString<T>(string xmlString, out Tools.ResultTuple result, YAXExceptionHandlingPolicies exceptionHandlingPolicies = 0) where T : class, new()
        {
            YAXSerializer serializer = new YAXSerializer(typeof(T), exceptionHandlingPolicies);

            // The result stays null on every failure path, so callers can also check the returned
            // object.
            T obj = null;
            try
            {
                object res = serializer.Deserialize(xmlString);
                if (res != null)
                {
                    result = new Tools.ResultTuple(true, "OK");
                    obj = res as T;
                }
                else
                {
                    result = new Tools.ResultTuple(false, "Deserialize failed");
                }
            }
            catch (YAXElementMissingException e)
            {
                result = new Tools.ResultTuple(false, "Missing Element: " + e.ElementName);
            }
            catch (YAXBadlyFormedXML e)
            {
                result = new Tools.ResultTuple(false, "File format error: Badly formed XML: " + e.Message);
            }
            catch (YAXException e)
            {
                result = new Tools.ResultTuple(false, "Could not load xml file. File is not compatible\n" + e.Message);
            }

            return obj;
        }

        /// <summary>
        /// Returns the status and passes the object out. obj is set to null before deserializing,
        /// so on failure it is null rather than left unassigned.
        /// </summary>
        public static Tools.ResultTuple FromXmlString<T>(string xmlString, out T obj, YAXExceptionHandlingPolicies exceptionHandlingPolicies = 0) where T : class, new()
        {
            YAXSerializer serializer = new YAXSerializer(typeof(T), exceptionHandlingPolicies);
            Tools.ResultTuple resultTuple;

            obj = null;
            try
            {
                object result = serializer.Deserialize(xmlString);
                if (result != null)
                {
                    resultTuple = new Tools.ResultTuple(true,"OK");
                    obj = result as T;
                }
                else
                {
                    resultTuple = new Tools.ResultTuple(false, "Deserialize of " + typeof(T) + " failed");
                }
            }
            catch (YAXElementMissingException e)
            {
                resultTuple = new Tools.ResultTuple(false, "Missing element in XML file: " + e.ElementName);
            }
            catch (YAXAttributeMissingException e)
            {
                resultTuple = new Tools.ResultTuple(false, "Missing attribute in XML file: " + e.Message);
            }
            catch (YAXBadlyFormedXML e)
            {
                resultTuple = new Tools.ResultTuple(false, "File format error: Badly formed XML: " + e.Message);
            }
            catch (YAXException e)
            {
                resultTuple = new Tools.ResultTuple(false, "Could not load XML file. File is not compatible\n" + e.Message);
            }

            return resultTuple;
        }

        /// <summary>
        /// Uses the serializer's default options. Any serialization exception goes straight to the
        /// caller.
        /// </summary>
        public static string ToXmlString<T>(T obj)
        {
            YAXSerializer serializer = new YAXSerializer(typeof(T));
            string xmlString = serializer.Serialize(obj);
            return xmlString;
        }
    }
}
