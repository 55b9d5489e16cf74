/*
 * Emits sound rings that notify every `iCanHear` whose hearing circle overlaps the ring, and can
 * spawn a coloured ring or ping prefab to show the sound. A component instance under the player
 * turns run speed into a run ring, while the static methods serve any caller, such as cage alarms.
 * `CreateRingObject` builds a standalone, optionally static ring visual without notifying
 * listeners.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class CreateAudioRing : MonoBehaviour
{
	private Player p;

	public static float largeRingDefaultSize = 35f;

	public float AudioRange = 9f;

	public float NightRange = 13.5f;

	private void Start()
	{
		// Assumes the component sits directly under the player object.
		this.p = base.transform.parent.GetComponent<Player>();
	}

	public void CreateRunAudioRing()
	{
		bool playerInSilence = Player.Instance != null && SilenceVolume.IsInSilence(Player.Instance.transform.position);
		if (!playerInSilence && base.GetComponentInParent<Player>())
		{
			// Range is 9 by day and 13.5 at night, doubled when `InAbility` is 1. For example,
			// night plus ability gives 27.
			Player.Instance.UpdateRunRing(((!QuickGenerate.LevelInfo.isNight) ? this.AudioRange : this.NightRange) * (float)((Player.Instance.InAbility != 1) ? 1 : 2));
		}
	}

	/// <summary>
	/// Convenience overload: listeners are told the sound comes from the ring centre itself.
	/// </summary>
	public static void CreateRingWithRadius(float r, Vector3 position, bool CreateVisual, SoundType sType, float power = 1f, iCanHear Ignore = null, int ringType = 0, UnityAction<List<iCanHear>> actionToAffected = null)
	{
		CreateAudioRing.CreateRingWithRadius(r, position, position, CreateVisual, sType, power, Ignore, ringType, actionToAffected);
	}

	public static void CreateRingWithRadius(float r, Vector3 position, Vector3 Destintion, bool CreateVisual, SoundType sType, float power = 1f, iCanHear Ignore = null, int ringType = 0, UnityAction<List<iCanHear>> actionToAffected = null)
	{
		// Rings are suppressed entirely while `TutorialManager.Level` is below 100, and at
		// positions inside a silence volume.
		if (TutorialManager.Level < 100)
		{
			return;
		}
		if (SilenceVolume.IsInSilence(position))
		{
			return;
		}
		List<iCanHear> affected = new List<iCanHear>();
		LevelController.Iterate<iCanHear>(Ignore, delegate(iCanHear iter)
		{
			float recievingRadius = iter.RecievingRadius;
			float distance = Vector3.Distance(iter.transform.position, position);
			// Circle test between hearing radius R and ring radius r. A listener hears when one
			// circle contains the other, when both coincide, or when they overlap. For example,
			// with R 5 and r 40, distance 44 hears and distance 46 returns before being added.
			if (distance < Mathf.Abs(recievingRadius - r))
			{
				iter.RecieveWhistle(Destintion, power, sType);
			}
			else if (distance == 0f && recievingRadius == r)
			{
				iter.RecieveWhistle(Destintion, power, sType);
			}
			else
			{
				if (distance > recievingRadius + r)
				{
					return;
				}
				iter.RecieveWhistle(Destintion, power, sType);
			}
			affected.Add(iter);
		});
		if (actionToAffected != null)
		{
			actionToAffected(affected);
		}
		if (!CreateVisual)
		{
			return;
		}
		Color c = Color.white;
		float d = 1f;
		switch (sType)
		{
		case SoundType.LBFRoar:
		case SoundType.RockThrown:
		case SoundType.PlayerWhistle:
		case SoundType.ItemGotten:
			c = Color.yellow;
			break;
		case SoundType.TripWire:
		case SoundType.DogBark:
		case SoundType.DecoyCall:
			c = Color.red;
			// Alarm-like sounds always use ring type 2, overriding the caller's choice.
			ringType = 2;
			break;
		case SoundType.LBFFootstep:
			c.a = 0.7f;
			d = 2f;
			break;
		}
		if (sType == SoundType.TripWire)
		{
			AudioManager.PlaySoundEffect("AlarmTriggeredSFX", position, 1f);
		}
		string prefab_path = string.Empty;
		// Values outside 0–3 leave the prefab path empty.
		switch (ringType)
		{
		case 0:
			prefab_path = "AudioRing";
			break;
		case 1:
			prefab_path = "AudioPing";
			break;
		case 2:
			prefab_path = "AudioPing";
			break;
		case 3:
			prefab_path = "WhistlePing";
			break;
		}
		// Scale and particle size are the diameter, r × 2.
		GameObject ring = AssetCatalog.Instantiate(prefab_path, position + Vector3.up * 0.1f, Quaternion.identity, Vector3.one * r * 2f, false, 0, -1f);
		foreach (Transform child in ring.GetComponentsInChildren<Transform>())
		{
			child.gameObject.layer = 25;
		}
		ParticleSystem particles = ring.GetComponentInChildren<ParticleSystem>();
		if (particles)
		{
			particles.startSize = r * 2f;
			particles.startColor = c;
		}
	}

	public static GameObject CreateRingObject(float r, Vector3 position, Color ringColor, string prePath = "AudioRing", bool animate = false)
	{
		GameObject ring = AssetCatalog.Instantiate(prePath, position + Vector3.up * 0.1f, Quaternion.identity, Vector3.one * r * 2f, false, 0, 0f);
		foreach (Transform child in ring.GetComponentsInChildren<Transform>())
		{
			child.gameObject.layer = 25;
		}
		foreach (VertexColorSub vertexColorSub in ring.GetComponentsInChildren<VertexColorSub>())
		{
			vertexColorSub.Tint = ringColor;
		}
		ParticleSystem particles = ring.GetComponentInChildren<ParticleSystem>();
		if (particles)
		{
			particles.startSize = r * 2f;
			particles.startColor = ringColor;
		}
		// With `animate` false, every `Animation` component is disabled so the ring stays as a
		// static marker.
		if (!animate)
		{
			foreach (Animation animation in ring.GetComponentsInChildren<Animation>())
			{
				animation.enabled = false;
			}
		}
		return ring;
	}
}
