using Newtonsoft.Json;

namespace Daldevik.Utility.Extensions
{
    public static class JsonEx
    {
        /// <summary>
        /// Null settings use Newtonsoft's defaults.
        /// </summary>
        public static string JSerialize(this object o, JsonSerializerSettings settings = null)
        {
            return JsonConvert.SerializeObject(o, settings);
        }

        public static T JDeserialize<T>(this string json, JsonSerializerSettings settings = null)
        {
            return JsonConvert.DeserializeObject<T>(json, settings);
        }
    }
}
