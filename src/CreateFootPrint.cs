/*
 * Handles footstep animation events: plays a hero-specific step sound, shakes the camera on heavy
 * steps, and drops a footprint or "stinky" print. Prefabs, the last print and the `followed` mode
 * are static, so all instances share them. Both prefabs load asynchronously in `Start`, and until
 * a prefab arrives, steps still play sound but leave no print.
 */
using System;
using UnityEngine;

public class CreateFootPrint : MonoBehaviour
{
	[Flags]
	public enum EventAllow
	{
		LBF = 1,
		BF = 2,
		Sneak = 4
	}

	/// <summary>
	/// Event fires only when every flag here is also set in the static `RenderType`, which defaults
	/// to `LBF`.
	/// </summary>
	public CreateFootPrint.EventAllow ThisRenderType;

	private static GameObject FootPrintPrefab;

	private static GameObject StinkyPrintPrefab;

	/// <summary>
	/// Shared spacing reference: a new print is skipped within `minPrintDist` of the previous one.
	/// </summary>
	private static Transform lastPrint;

	public static bool followed;

	public static CreateFootPrint.EventAllow RenderType = CreateFootPrint.EventAllow.LBF;

	public float minPrintDist = 1f;

	public void Start()
	{
		string file_path = "Prefabs/Gameplay/Footprint";
		base.StartCoroutine(LBF_Tools.StandardLoadRoutine<GameObject>(file_path, delegate(GameObject go)
		{
			CreateFootPrint.FootPrintPrefab = go;
		}));
		string file_path2 = "Prefabs/Gameplay/Stankprint";
		base.StartCoroutine(LBF_Tools.StandardLoadRoutine<GameObject>(file_path2, delegate(GameObject go)
		{
			CreateFootPrint.StinkyPrintPrefab = go;
		}));
	}

	public void CreateFootprint(AnimationEvent animationEvent)
	{
		if ((CreateFootPrint.RenderType & this.ThisRenderType) != this.ThisRenderType || !base.GetComponentInParent<Player>())
		{
			return;
		}
		int intParameter = animationEvent.intParameter;
		// The event's int marks heavy steps when above 1, and its parity chooses the foot.
		if (intParameter > 1 && CameraController.Instance)
		{
			CameraController.Instance.CameraShake(1f);
		}
		string heroPrefix;
		string stepKind;
		int clipNumber;
		if (!Player.Instance.IsHulking && Player.Instance.InAbility != 1)
		{
			// Each `HeroLookup` row holds prefix and clip-count pairs for footstep, hulkstep and
			// sneakstep. A `HeroID` beyond the table falls back to row 0.
			heroPrefix = ((Player.HeroID >= AudioManager.HeroLookup.GetLength(0)) ? AudioManager.HeroLookup[0, 0] : AudioManager.HeroLookup[Player.HeroID, 0]);
			stepKind = "Footstep";
			// Integer `Random.Range` excludes its upper bound, so with a count of 4 the clip
			// number is 1–4, giving names like "Footstep3SFX" after the prefix.
			clipNumber = UnityEngine.Random.Range(0, (Player.HeroID >= AudioManager.HeroLookup.GetLength(0)) ? int.Parse(AudioManager.HeroLookup[0, 1]) : int.Parse(AudioManager.HeroLookup[Player.HeroID, 1])) + 1;
		}
		else if (Player.Instance.IsHulking)
		{
			heroPrefix = ((Player.HeroID >= AudioManager.HeroLookup.GetLength(0)) ? AudioManager.HeroLookup[0, 2] : AudioManager.HeroLookup[Player.HeroID, 2]);
			stepKind = "Hulkstep";
			clipNumber = UnityEngine.Random.Range(0, (Player.HeroID >= AudioManager.HeroLookup.GetLength(0)) ? int.Parse(AudioManager.HeroLookup[0, 3]) : int.Parse(AudioManager.HeroLookup[Player.HeroID, 3])) + 1;
		}
		else
		{
			heroPrefix = ((Player.HeroID >= AudioManager.HeroLookup.GetLength(0)) ? AudioManager.HeroLookup[0, 4] : AudioManager.HeroLookup[Player.HeroID, 4]);
			stepKind = "Sneakstep";
			clipNumber = UnityEngine.Random.Range(0, (Player.HeroID >= AudioManager.HeroLookup.GetLength(0)) ? int.Parse(AudioManager.HeroLookup[0, 5]) : int.Parse(AudioManager.HeroLookup[Player.HeroID, 5])) + 1;
		}
		// Steps play at 0.3 volume unless the player is running or hulking.
		AudioManager.PlaySoundEffect(heroPrefix + stepKind + clipNumber + "SFX", base.transform.position, (!Player.Instance.IsRunning && !Player.Instance.IsHulking) ? 0.3f : 1f);
		if (CreateFootPrint.lastPrint != null && Vector3.Distance(base.transform.position, CreateFootPrint.lastPrint.position) < this.minPrintDist)
		{
			return;
		}
		if (CreateFootPrint.followed && !CreateFootPrint.StinkyPrintPrefab)
		{
			return;
		}
		if (!CreateFootPrint.followed && !CreateFootPrint.FootPrintPrefab)
		{
			return;
		}
		RaycastHit raycastHit;
		// Casts 20 units down from 10 above the foot against the "Trap" layer, so no print lands
		// on a pitfall.
		if (Physics.Raycast(base.transform.position + Vector3.up * 10f, Vector3.down, out raycastHit, 20f, LayerMask.GetMask(new string[]
		{
			"Trap"
		})) && raycastHit.transform.GetComponent<Pitfall>())
		{
			return;
		}
		Matrix4x4 parentRotation = Matrix4x4.TRS(Vector3.zero, base.transform.parent.rotation, Vector3.one);
		GameObject footprint = UnityEngine.Object.Instantiate<GameObject>((!CreateFootPrint.followed) ? CreateFootPrint.FootPrintPrefab : CreateFootPrint.StinkyPrintPrefab);
		// Example: int 3 is odd and above 1, so the print sits 1 unit to the parent's left and is
		// scaled (-2, 2, 2), mirrored for the other foot.
		footprint.transform.position = base.transform.position + parentRotation.MultiplyPoint3x4(Vector3.right * (float)((intParameter <= 1) ? 0.5f : 1f) * (float)((intParameter % 2 == 0) ? 1 : -1));
		footprint.transform.localScale = Vector3.one * (float)((intParameter <= 1) ? 1 : 2);
		footprint.transform.localScale = new Vector3((float)((intParameter % 2 == 0) ? 1 : -1) * footprint.transform.localScale.x, footprint.transform.localScale.y, footprint.transform.localScale.z);
		footprint.transform.forward = base.transform.forward;
		if (CreateFootPrint.followed)
		{
			Renderer printRenderer = footprint.GetComponentInChildren<Renderer>();
			if (printRenderer)
			{
				// Stinky prints get a green tint and a "StinkyFeet" effect parented to the print.
				printRenderer.material.SetColor("_TintColor", new Color(0f, 0.8f, 0f, 0.8f));
			}
			try
			{
				GameObject stinkyFeet = AssetCatalog.Instantiate("StinkyFeet", footprint.transform.position, Quaternion.identity, -1f);
				if (stinkyFeet)
				{
					stinkyFeet.transform.parent = footprint.transform;
				}
			}
			catch
			{
				Debug.LogError("No StinkyFeet entry in AssetCatalog?");
			}
		}
		CreateFootPrint.lastPrint = footprint.transform;
	}
}
