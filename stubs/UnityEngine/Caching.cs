// Stand-in for UnityEngine.Caching: the asset-bundle cache. Nothing is cached here (bundles are read from the server folder each time).
namespace UnityEngine
{
    public static class Caching
    {
        public static bool CleanCache() { return true; }
    }
}
