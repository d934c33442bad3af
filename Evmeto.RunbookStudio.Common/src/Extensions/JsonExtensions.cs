using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Common.Extensions
{
    /// <summary>
    /// Newtonsoft.Json shortcuts for stored settings and for the JSON text that Azure keeps as
    /// variable and job parameter values.
    /// </summary>
    public static class JsonExtensions
    {
        public static string SerializeObject(this object value, JsonSerializerSettings settings = null)
        {
            return JsonConvert.SerializeObject(value, settings);
        }

        public static T DeserializeObject<T>(this string value)
        {
            return JsonConvert.DeserializeObject<T>(value);
        }

        /// <summary>
        /// Writes a single value as JSON text, e.g. 5 gives 5 and "abc" gives "\"abc\"".
        /// </summary>
        public static string ToJsonValue(this object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// Reads JSON text into a plain value: string, long, double, bool, DateTime, null, or a
        /// JToken for objects and arrays. Text that is not valid JSON is returned as it is.
        /// </summary>
        public static object FromJsonString(this string json)
        {
            if (json == null)
            {
                return null;
            }

            try
            {
                return JsonConvert.DeserializeObject(json);
            }
            catch (JsonReaderException)
            {
                return json;
            }
        }
    }
}
