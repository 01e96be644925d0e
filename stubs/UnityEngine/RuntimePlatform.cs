// Stand-in for UnityEngine.RuntimePlatform: the platforms Application.platform can name (Unity 4 values).
namespace UnityEngine
{
    public enum RuntimePlatform
    {
        WindowsPlayer = 2
    }
}
