// Stand-in for the JSON reader the game ships (Json.JsonParser): hands on to System.Text.Json.
namespace Json
{
    public static class JsonParser
    {
        public static IDictionary<string, object> FromJson(string json)
        {
            return System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, object>>(json);
        }
    }
}
