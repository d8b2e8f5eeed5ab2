// Stand-in for the ServiceStack client library (not served here): only the members the suite calls.
using Newtonsoft.Json;

namespace ServiceStack
{
    public static class JsonExtensions
    {
        public static string ToJson<T>(this T obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }
}

namespace ServiceStack.Text
{
    public static class JsonSerializer
    {
        public static T DeserializeFromString<T>(string value)
        {
            return string.IsNullOrEmpty(value) ? default(T) : JsonConvert.DeserializeObject<T>(value);
        }
    }
}

namespace ServiceStack.DataAnnotations
{
    // The suite imports this namespace (VTS.Client DTOs) but uses none of its attributes.
    internal static class NamespaceMarker
    {
    }
}
