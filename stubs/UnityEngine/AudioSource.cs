// Stand-in for UnityEngine.AudioSource: plays nothing.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
        }
    }
}
