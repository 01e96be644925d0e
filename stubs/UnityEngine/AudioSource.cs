// Stand-in for UnityEngine.AudioSource: keeps the clip, volume and what was played; plays nothing.
// A clip started with Play counts as playing until its length has passed (or forever when looping) or Stop.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        private bool _playing;
        private float _startTime;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }

        // The last clip and volume given to PlayOneShot.
        public AudioClip lastOneShotClip { get; private set; }
        public float lastOneShotVolume { get; private set; }

        public bool isPlaying
        {
            get
            {
                if (!_playing) return false;
                if (loop || clip == null) return true;
                return Time.time - _startTime < clip.length;
            }
        }

        public void Play()
        {
            _playing = clip != null;
            _startTime = Time.time;
        }

        public void Stop() { _playing = false; }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            lastOneShotClip = clip;
            lastOneShotVolume = volumeScale;
        }
    }
}
