// Stand-in for UnityEngine.AndroidJavaClass: a Java class seen from a device without the game's plug-ins (see AndroidJavaObject).
namespace UnityEngine
{
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
