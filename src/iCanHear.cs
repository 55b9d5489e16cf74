/*
 * A listener within RecievingRadius takes whistles by power and SoundType, or stuns.
 */
using UnityEngine;

public interface iCanHear {
	float RecievingRadius { get; }
	Transform transform { get; }
	void RecieveWhistle(Vector3 position, float power, SoundType sType);
	void AudioStun(Vector3 position, float killRadius, float time);
}
