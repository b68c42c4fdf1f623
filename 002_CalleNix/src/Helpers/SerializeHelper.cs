using CalleNix.Helpers;
using Newtonsoft.Json;

namespace CalleNix.Helpers
{
    public static class SerializeHelper
    {
        /// <summary>
        /// Thin wrappers over Json.NET's JsonConvert using its default settings, with no custom
        /// converters.
        /// </summary>
        public static string JsonSerialize(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
        public static T JsonDeserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
