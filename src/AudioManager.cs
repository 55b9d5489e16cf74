/*
 * Holds a singleton, created on first use of Instance, that owns two looping sources: one for
 * music and one for ambience. It survives scene changes and moves to the main camera each frame.
 * Music for a lookup is picked at random from TrackLookup and cached in LoadedTracks. Ambience is
 * chosen from a land ID and a day or night flag. Mute flags persist in SaveData, stop or restart
 * the matching source, and notify MuteUpdate listeners. Sound effects are spawned from
 * AssetCatalog. After every scene load past index 0, a handler is registered on the loading screen
 * to pick that scene's music.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AudioManager : MonoBehaviour 
{
	/// <summary>
	/// Becomes true once Instance has built the object.
	/// </summary>
	public static bool initialized = false;
	private static AudioManager _instance;
	public AudioSource mainSource;
	public AudioSource ambientSource;
	public AudioClip mainTrack;
	public AudioClip ambientTrack;

	public delegate void AudioEvent();
	/// <summary>
	/// Raised after either mute flag is set.
	/// </summary>
	public static AudioEvent MuteUpdate;

	/// <summary>
	/// Maps a sound lookup to name fragments that select it in PlayDestructibleSFX.
	/// </summary>
	public static Dictionary<string, string[]> DestructibleTagLookup = new Dictionary<string, string[]> {
		{ "DestructionWoodSFX", new string[] { "Wood", "Tree" } },
		{ "DestructionRockSFX", new string[] { "Rock" } },
		{ "DestructionMetalSFX", new string[] { "SOCKS", "Crate","Dome","Coil","Panel","Tank", "Metal" } }
	};

	private string mainLookup;
	private string ambientLookup;

	/// <summary>
	/// Each key lists Resources paths; one is picked at random whenever the music switches to that
	/// key.
	/// </summary>
	public static Dictionary<string, string[]> TrackLookup = new Dictionary<string, string[]>
	{
		{ "LevelSelectIntro", new string[] { "Audio/lbf_menumusic" } },
		{ "LevelSelect", new string[] { "Audio/lbf_menumusic2" } },
		{ "Sneak", new string[] { "Audio/lbf_sneaktheme1", "Audio/lbf_sneaktheme2", "Audio/lbf_sneaktheme3" } },
		{ "Chase", new string[] { "Audio/lbf_chasetheme1", "Audio/lbf_chasetheme2", "Audio/lbf_chasetheme3" } }
	};

	/// <summary>
	/// Holds arrays parallel to TrackLookup, filled lazily. They are created inside Instance, which
	/// SetMainTrack touches before reading them.
	/// </summary>
	public static Dictionary<string, AudioClip[]> LoadedTracks;

	public static Dictionary<string, string> AmbientLookup = new Dictionary<string, string>
	{
		{ "Land01Day", "Audio/Land01/Ambient/lbf_ambience_forestday" },
		{ "Land01Night", "Audio/Land01/Ambient/lbf_ambience_forestnight" },
		{ "Land02Day", "Audio/Land02/Ambient/lbf_ambience_himalayasday" },
		{ "Land02Night", "Audio/Land02/Ambient/lbf_ambience_himalayasnight" }
	};


	public static string[,] HeroLookup = 
	{
		{ "LBF", "4", "LBF", "4", "LBF", "4" }
	};

	/// <summary>
	/// Unity's null test also rebuilds the manager if its object was destroyed. DontDestroyOnLoad
	/// keeps the sources alive across scenes.
	/// </summary>
	public static AudioManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new GameObject("Audio Manager", typeof(AudioManager)).GetComponent<AudioManager>();

				GameObject source = new GameObject("Main Audio Source");
				source.transform.parent = _instance.transform;
				_instance.mainSource = source.AddComponent<AudioSource>();
				_instance.mainSource.loop = true;

				source = new GameObject("Ambient Audio Source");
				source.transform.parent = _instance.transform;
				_instance.ambientSource = source.AddComponent<AudioSource>();
				_instance.ambientSource.loop = true;

				DontDestroyOnLoad(_instance);
				initialized = true;

				LoadedTracks = new Dictionary<string, AudioClip[]>();
				foreach (string track in TrackLookup.Keys)
					LoadedTracks.Add(track, new AudioClip[TrackLookup[track].Length]);
			}
			return _instance;
		}
	}

	/// <summary>
	/// The flag persists in SaveData. Unmuting plays whatever clip mainSource already has.
	/// </summary>
	public static bool MuteMusic
	{
		get
		{
			return SaveData.Get<bool>("musicMuted", false);
		}
		set
		{
			Debug.Log("Muting music? " + value);
			SaveData.Set("musicMuted", value);
			if (value)
			{
				StopMainTrack();
			}
			else
			{
				Instance.mainSource.Play();
			}
			if (MuteUpdate != null)
				MuteUpdate();
		}
	}

	/// <summary>
	/// Ambience follows this flag, not the music flag.
	/// </summary>
	public static bool MuteSFX
	{
		get
		{
			return SaveData.Get<bool>("sfxMuted", false);
		}
		set
		{
			Debug.Log("Muting sfx? " + value);
			SaveData.Set("sfxMuted", value);
			if (value)
			{
				StopAmbientTrack();
			}
			else
			{
				Instance.ambientSource.Play();
			}
			if (MuteUpdate != null)
				MuteUpdate();
		}
	}



	/// <summary>
	/// Asking for the current lookup only resumes playback if it stopped, so the random pick is not
	/// redone. An unknown lookup is logged and the current music keeps playing.
	/// </summary>
	public static void SetMainTrack(string lookup)
	{
		if (Instance.mainLookup == lookup)
		{
			if (!Instance.mainSource.isPlaying && !MuteMusic)
			{
				Instance.mainSource.Play();
			}
			return;
		}

		if (TrackLookup.ContainsKey(lookup))
		{
			// Random.Range with int bounds excludes the upper bound, so "Sneak" picks an index
			// from 0 to 2.
			int trackIndex = Random.Range(0, TrackLookup[lookup].Length);
			if (LoadedTracks[lookup][trackIndex] == null)
			{
				LoadedTracks[lookup][trackIndex] = Resources.Load<AudioClip>(TrackLookup[lookup][trackIndex]);
			}

			Instance.mainTrack = LoadedTracks[lookup][trackIndex];
			Instance.mainSource.clip = Instance.mainTrack;

			if (!MuteMusic)
				Instance.mainSource.Play();

			Instance.mainLookup = lookup;
		}
		else
		{
			Debug.LogError("No Audio lookup for " + lookup );
		}
	}

	public static void SetAmbient(string landID, bool isNight)
	{
		// For example, "Land01" at night becomes "Land01Night". Ambient clips are not cached and
		// are loaded on each change.
		string lookup = landID+(isNight ? "Night" : "Day");
		if (Instance.ambientLookup == lookup)
		{
			if (!Instance.ambientSource.isPlaying && !MuteSFX)
			{
				Instance.ambientSource.Play();
			}
			return;
		}

		if (AmbientLookup.ContainsKey(lookup))
		{
			Instance.ambientTrack = Resources.Load<AudioClip>(AmbientLookup[lookup]);
			Instance.ambientSource.clip = Instance.ambientTrack;

			if (!MuteSFX)
				Instance.ambientSource.Play();

			Instance.ambientLookup = lookup;
		}
		else
		{
			Debug.LogError("No Ambient lookup for " + lookup);
		}
	}

	public static void StopMainTrack()
	{
		Instance.mainSource.Stop();
	}

	public static void StopAmbientTrack()
	{
		Instance.ambientSource.Stop();
	}

	/// <summary>
	/// Any exception from the lookup or the spawn is reported as a missing entry. The multiplier
	/// scales the volume the spawned prefab already has.
	/// </summary>
	public static void PlaySoundEffect(string AClookup, Vector3 position,float volumeMultiplier = 1f)
	{
		if (MuteSFX)
			return;
		
		{
			
			AudioSource source = null;
			try
			{
				var x = AssetCatalog.Instantiate(AClookup, position, -1f);
				source = x.GetComponent<AudioSource>();
				if(source)
				{
					source.volume *= volumeMultiplier;
				}
			}
			catch
			{
				Debug.LogError("Asset Catalog does not contain Audio Clip lookup for " + AClookup);
			}

		}
	}

	/// <summary>
	/// The mute flag is checked when the sound plays, not when it is scheduled.
	/// </summary>
	public static void PlayDelayedSoundEffect(string AClookup, Vector3 position, float delay,float volumeMultiplier)
	{
		Instance.StartCoroutine(Instance.DelayedSFX(AClookup, position, delay, volumeMultiplier));
	}

	IEnumerator DelayedSFX(string lookup, Vector3 position, float delay, float volumeMultiplier)
	{
		yield return new WaitForSeconds(delay);
		PlaySoundEffect(lookup, position, volumeMultiplier);
	}


	/// <summary>
	/// Every fragment of every group is tested case-sensitively, and a later match overwrites an
	/// earlier one, so at most one sound plays.
	/// </summary>
	public static void PlayDestructibleSFX(string goName, Vector3 position)
	{
		string lookup = string.Empty;
		foreach (string audioLookup in DestructibleTagLookup.Keys)
		{
			foreach (string matLookup in DestructibleTagLookup[audioLookup])
			{
				if (goName.Contains(matLookup))
				{
					lookup = audioLookup;
				}
			}
		}

		if (lookup != string.Empty)
			PlaySoundEffect(lookup, position, 1f);
	}

	/// <summary>
	/// The default range of -1 keeps the prefab's own 3D settings. Any other value makes the sound
	/// fully 3D, with linear falloff up to that range.
	/// </summary>
	public static void AttachSoundEffect(string AClookup, Vector3 position, Transform tParent, float range =-1, float volumeMultiplier = 1f)
	{
		if (MuteSFX)
			return;

		{

			AudioSource source = null;
			try
			{
				var x = AssetCatalog.Instantiate(AClookup, position, -1f);
				source = x.GetComponent<AudioSource>();
				if(source)
				{	source.volume *= volumeMultiplier;
					source.transform.parent = tParent;
					source.transform.position = position;

					if ( range != -1)
					{	source.maxDistance = range;
						source.spatialBlend = 1;
						source.rolloffMode = AudioRolloffMode.Linear;
					}

				}
			}
			catch
			{
				Debug.LogError("Asset Catalog does not contain Audio Clip lookup for " + AClookup);
			}

		}

	}

	/// <summary>
	/// Keeps the child music and ambient sources at the camera's position.
	/// </summary>
	void Update()
	{
		if (Camera.main)
		{
			transform.position = Camera.main.transform.position;
		}
	}

	/// <summary>
	/// Scene 2 starts the Sneak music and the ambience for the current level. Scene 1 switches to
	/// the level-select music unless a lookup containing "LevelSelect", including the intro, is
	/// already set.
	/// </summary>
	void OnLevelLoaded(int i)
	{
		if (i == 2)
		{	SetMainTrack("Sneak");
			SetAmbient(LG_V3.LevelGenerator.CurrentLevelData.LandID, QuickGenerate.LevelInfo.isNight);
		}
		else if ( i == 1 )
		{
			if ( !Instance.mainLookup.Contains("LevelSelect") )
				SetMainTrack("LevelSelect");
		}
	}

	/// <summary>
	/// Scene 0 registers no handler.
	/// </summary>
	void OnLevelWasLoaded (int i)
	{
		if ( i > 0 )
			StartCoroutine( LateLevelLoadRegister( i ) );
	}


	/// <summary>
	/// The handler is added a frame after the scene loads, a new one on every load: the loading
	/// screen clears its handlers once they have run.
	/// </summary>
	IEnumerator LateLevelLoadRegister( int i )
	{
		yield return null;

		// The captured index lets the handler know which scene triggered it.
		LevelLoadMenuController.OnLevelLoaded += delegate { OnLevelLoaded( i ); };

	}



}
