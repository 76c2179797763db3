// Stand-in for SimpleJson (bundled with the game): DeserializeObject<T> handed on to Newtonsoft.Json.

namespace SimpleJson
{
    public static partial class SimpleJson
    {
        public static T DeserializeObject<T>(string json)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
        }
    }
}
