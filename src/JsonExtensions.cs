/*
 * Serializes any object to JSON with Newtonsoft.Json's default settings.
 */
namespace IntelligentPlanning
{
    public static class JsonExtensions
    {
        public static string ToJson(this object value)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(value);
        }
    }
}
