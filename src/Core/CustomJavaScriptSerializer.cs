using Newtonsoft.Json;

namespace Core
{
    /// <summary>
    /// Reads the JSON that the cached profiles are stored as. A RedisValue converts to string, so the
    /// same method serves a cache read and a string.
    /// </summary>
    public static class CustomJavaScriptSerializer
    {
        public static T Deserialize<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
