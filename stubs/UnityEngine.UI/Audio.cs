// Stand-in for the Unity engine's audio: nothing is heard; a source keeps its clip and settings and
// plays for the clip's length on the stand-in clock (looping until stopped).
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        private float _startedAt = -1f;
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;

        public bool isPlaying
        {
            get { return _startedAt >= 0f && clip != null && (loop || Time.time - _startedAt < clip.length || Time.time == _startedAt); }
        }

        public void Play() { _startedAt = Time.time; }
        public void Stop() { _startedAt = -1f; }
    }
}
