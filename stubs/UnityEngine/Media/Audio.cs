// Stand-in for the UnityEngine audio types (Unity engine): AudioSource keeps its clip, settings and playing state; nothing is heard and clips do not elapse.
namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic, Linear, Custom }

	public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21, XMA = 22, VAG = 23, AUDIOQUEUE = 24 }

	public class AudioClip : Object
	{
		public float length;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1, spatialBlend, maxDistance = 500;
		public bool loop, mute, playOnAwake = true;
		public AudioRolloffMode rolloffMode;

		/// <summary>True from Play (with a clip) until Stop.</summary>
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = clip != null; }
		public void PlayDelayed(float delay) { Play(); }
		public void Stop() { isPlaying = false; }
	}
}
