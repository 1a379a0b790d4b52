// Stand-in for Pathfinding's JsonFx reader and writer (not here): hands on to Newtonsoft.Json; enums are written by name, as JsonFx does.
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Pathfinding.Serialization.JsonFx
{
    public static class JsonReader
    {
        public static T Deserialize<T>(string value) => JsonConvert.DeserializeObject<T>(value);
    }

    public static class JsonWriter
    {
        public static string Serialize(object value) => JsonConvert.SerializeObject(value, new StringEnumConverter());
    }
}
