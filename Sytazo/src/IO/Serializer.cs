using Newtonsoft.Json;

namespace Sytazo.IO
{
    /// <summary>
    /// JSON 序列化（Json.NET：认 [JsonProperty]，[DataContract] 类型认 [DataMember(Name)]）
    /// </summary>
    public static class Serializer
    {
        /// <summary>
        /// An extension on object, so it is offered on every value once Sytazo.IO is imported.
        /// </summary>
        public static string ToJson(this object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T ToObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
