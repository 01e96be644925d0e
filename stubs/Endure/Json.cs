// Stand-in for EA Endure's Endure.Unity.Json: JSON text to and from dictionaries/lists, done by the MiniJSON stand-in.
namespace Endure.Unity
{
    public static class Json
    {
        public static string Serialize(object obj)
        {
            return MiniJSON.Json.Serialize(obj);
        }

        public static object Deserialize(string json)
        {
            return MiniJSON.Json.Deserialize(json);
        }
    }
}
