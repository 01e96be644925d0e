// Stand-in for the Facebook Unity SDK's Facebook.HttpMethod: the graph call methods that the game uses.
namespace Facebook
{
    public enum HttpMethod
    {
        GET,
        DELETE,
    }
}
