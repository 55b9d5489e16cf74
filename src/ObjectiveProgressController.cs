/*
 * Lays out a row of cage icons between a left and a right end piece, one per NumberOfLBF in the
 * current level data, and tracks how many are freed. Start runs Initialize, which zeroes the count
 * and calls InitIcons, then subscribes to item pickups so Cage pickups raise the freed count.
 * InitIcons restores the saved layout, clones middle pieces and icons, applies the level's
 * already-collected count and starts a staged reveal coroutine. Every change to freed goes through
 * its setter, which refreshes cage images, animators, the count text and the complete icon, then
 * raises OnObjectiveProgressChange.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class ObjectiveProgressController : MonoBehaviour
{
	public delegate void EventListener(ObjectiveProgressEvent e);
	public event EventListener OnObjectiveProgressChange;

	public RectTransform cagedIconPrefab;
	public RectTransform leftPiece, midPiece, rightPiece;
	public Image freedIconPrefab;
	public List<Image> cages = new List<Image>();
	public List<Image> landPieces = new List<Image>();
	public float midDistFix = -5, rightDistFix = -5, freedYDelta = -5;
	public RectTransform completeIcon;
	public Text text;

	int iconCount;

	public float initialDelay = 1, cageDelay = 0.5f;

	/// <summary>
	/// The setter clamps to 0..iconCount and does nothing unless the clamped value differs, so
	/// setting 5 with 3 icons stores 3, and setting 3 again raises no event.
	/// </summary>
	public int freed
	{
		get { return _freed; }
		set 
		{
			int f = Mathf.Clamp(value, 0, iconCount);

			if (_freed != f)
			{
				ObjectiveProgressEvent evt = new ObjectiveProgressEvent();
				// Captured before _freed is overwritten, so currentValue is the old count and
				// targetValue the new one.
				evt.currentValue = _freed;
				evt.targetValue = f;
				_freed = f;

				if (freedIconPrefab != null)
				{
					Sprite spr = freedIconPrefab.sprite;
					for (int i = 0; i < _freed; i++)
					{
						if (cages[i].sprite != spr && cages[i].enabled)
						{
							cages[i].enabled = false;
						}
					}
				}

				if (_freed == cages.Count && completeIcon != null)
				{
					completeIcon.gameObject.SetActive(true);
				}

				for (int i = 0; i < cages.Count; i++)
				{
					if (!cages[i]) continue;
					var animator = cages[i].GetComponent<Animator>();
					if (i < _freed)
					{
						animator.Rebind();
						animator.enabled = false;
					}
					else
					{
						// Only the first unfreed cage idles; with 1 of 3 freed, cage 1 gets DoIdle
						// true and cage 2 false.
						animator.SetBool(DoIdleHash, i == _freed);
					}
				}

				if (text != null)
				{
					text.text = _freed + "/" + iconCount;
				}

				if (OnObjectiveProgressChange != null) OnObjectiveProgressChange(evt);
			}
		}
	}

	int _freed;

	// Use this for initialization
	void Start () 
	{
		Initialize();
		// Paired with the removal in OnDestroy so the static event stops calling this controller
		// once it is destroyed.
		Item.OnItemPickup += OnItemPickup;
	}

	void OnDestroy()
	{
		Item.OnItemPickup -= OnItemPickup;
	}

	public void Initialize()
	{
		// Runs before InitIcons reads the new level, so the clamp here uses the previous
		// iconCount.
		freed = 0;
		InitIcons();
	}

	static readonly int DoIdleHash = Animator.StringToHash("DoIdle");

	bool finishedInit = false;

	bool layoutSaved = false;
	Vector3 leftStartPos, rightStartPos, midStartPos, iconStartPos;
	List<GameObject> layoutClones = new List<GameObject>();

	/// <summary>
	/// The first call only records the start positions; later calls restore them and destroy the
	/// clones from the previous layout, removing their images from landPieces so a re-init neither
	/// stacks offsets nor keeps stale images.
	/// </summary>
	void ResetLayout()
	{
		if (!layoutSaved)
		{
			leftStartPos = leftPiece.position;
			rightStartPos = rightPiece.position;
			midStartPos = midPiece.position;
			iconStartPos = cagedIconPrefab.position;
			layoutSaved = true;
			return;
		}

		leftPiece.position = leftStartPos;
		rightPiece.position = rightStartPos;
		midPiece.position = midStartPos;
		cagedIconPrefab.position = iconStartPos;

		for (int i = 0; i < layoutClones.Count; i++)
		{
			if (!layoutClones[i]) continue;
			Image img = layoutClones[i].GetComponent<Image>();
			if (img != null) landPieces.Remove(img);
			Destroy(layoutClones[i]);
		}
		layoutClones.Clear();
	}

	void InitIcons()
	{
		// Without level data, iconCount keeps its previous value.
		if (LG_V3.LevelGenerator.CurrentLevelData != null)
		{
			iconCount = LG_V3.LevelGenerator.CurrentLevelData.NumberOfLBF;
		}

		if (text != null)
		{
			text.text = _freed + "/" + iconCount;
		}

		ResetLayout();

		leftPiece.gameObject.SetActive(true);
		rightPiece.gameObject.SetActive(true);
		float scaleX = rightPiece.lossyScale.x;
		float posY = cagedIconPrefab.position.y;
		cagedIconPrefab.gameObject.SetActive(true);
		
		// Midpoint of the end pieces, taken before the branch below moves them, so icon positions
		// are centred on the original span.
		Vector2 middle = leftPiece.position + (rightPiece.position - leftPiece.position) / 2;

		if (!landPieces.Contains(leftPiece.GetComponent<Image>())) landPieces.Add(leftPiece.GetComponent<Image>());
		if (!landPieces.Contains(rightPiece.GetComponent<Image>())) landPieces.Add(rightPiece.GetComponent<Image>());

		// The template icon's own image is always the first cage; clones are appended after it.
		cages = new List<Image> { cagedIconPrefab.GetComponentInChildren<Image>() };

		if (iconCount == 1)
		{
			cagedIconPrefab.position = new Vector3(middle.x, posY, cagedIconPrefab.position.z);
		}
		else if (iconCount == 2)
		{
			// Two icons sit half a middle-piece width either side of the midpoint.
			cagedIconPrefab.position = new Vector3(middle.x - midPiece.rect.width * scaleX / 2, posY, leftPiece.position.z);

			RectTransform rightIcon = ((GameObject)Instantiate(cagedIconPrefab.gameObject, new Vector3(middle.x + midPiece.rect.width * scaleX / 2, posY, rightPiece.position.z), Quaternion.identity)).GetComponent<RectTransform>();
			rightIcon.parent = this.transform;
			rightIcon.localScale = Vector3.one;

			cages.Add(rightIcon.GetComponentInChildren<Image>());
			layoutClones.Add(rightIcon.gameObject);
		}
		else if (iconCount > 2)
		{
			// Each end moves outward by half of (iconCount - 2) middle widths. Example: 4 icons,
			// width 100, scale 1 gives left -100, first icon at middle - 150, and right +100 plus
			// rightDistFix + 2 * midDistFix.
			leftPiece.position = new Vector3(leftPiece.position.x - midPiece.rect.width * scaleX * (iconCount - 2) / 2, leftPiece.position.y, leftPiece.position.z);
			cagedIconPrefab.position = new Vector3(middle.x - midPiece.rect.width * scaleX * (iconCount - 1) / 2, posY, leftPiece.position.z);

			rightPiece.position = new Vector3(rightPiece.position.x + midPiece.rect.width * scaleX * (iconCount - 2) / 2 + rightDistFix + midDistFix * (iconCount - 2), rightPiece.position.y, rightPiece.position.z);
			midPiece.position = new Vector3(midPiece.position.x - midPiece.rect.width * scaleX * (iconCount - 2) / 2, midPiece.position.y, midPiece.position.z);

			if (!landPieces.Contains(midPiece.GetComponent<Image>())) landPieces.Add(midPiece.GetComponent<Image>());

			// Creates iconCount - 2 middle pieces, each stepped one width plus midDistFix from the
			// shifted midPiece, with a cage above each; together with the template and the right
			// icon this gives iconCount cages.
			for (int i = 0; i < iconCount - 2; i++)
			{
				RectTransform mid = ((GameObject)Instantiate(midPiece.gameObject, midPiece.transform.position, Quaternion.identity)).GetComponentInChildren<RectTransform>();
				mid.parent = midPiece.transform.parent;
				// Moving clones to the front of the sibling order draws them behind later
				// siblings.
				mid.SetAsFirstSibling();
				mid.localScale = Vector3.one;
				mid.gameObject.SetActive(true);
				mid.transform.position = new Vector3(mid.position.x + mid.rect.width * scaleX * i + midDistFix * i, mid.position.y, mid.position.z); 

				landPieces.Add(mid.GetComponent<Image>());
				layoutClones.Add(mid.gameObject);

				RectTransform newCagedIcon = ((GameObject)Instantiate(cagedIconPrefab.gameObject, new Vector3(mid.position.x, posY, mid.position.z), Quaternion.identity)).GetComponent<RectTransform>();
				newCagedIcon.parent = this.transform;
				newCagedIcon.localScale = Vector3.one;

				cages.Add(newCagedIcon.GetComponentInChildren<Image>());
				layoutClones.Add(newCagedIcon.gameObject);
			}

			RectTransform rightCagedIcon = ((GameObject)Instantiate(cagedIconPrefab.gameObject, new Vector3(middle.x + midPiece.rect.width * scaleX * (iconCount - 1) / 2, posY, rightPiece.position.z), Quaternion.identity)).GetComponent<RectTransform>();
			rightCagedIcon.parent = midPiece.transform.parent;
			rightCagedIcon.localScale = Vector3.one;

			cages.Add(rightCagedIcon.GetComponentInChildren<Image>());
			layoutClones.Add(rightCagedIcon.gameObject);
		}
		
		// The template middle piece stays hidden; only its clones show.
		midPiece.gameObject.SetActive(false);

		if (completeIcon != null)
		{
			Vector3 pos = leftPiece.position + (rightPiece.position - leftPiece.position) / 2;
			completeIcon.position = new Vector3(pos.x, completeIcon.position.y, pos.z);
			completeIcon.gameObject.SetActive(false);
			completeIcon.SetAsLastSibling();
		}
		else
		{
			// Fallback: the first child whose name contains "complete" or "Complete" and has a
			// RectTransform is stored in completeIcon, so later inits take the branch above.
			for (int i = 0; i < transform.childCount; i++)
			{
				if (transform.GetChild(i).name.Contains("complete") || transform.GetChild(i).name.Contains("Complete"))
				{
					completeIcon = transform.GetChild(i).GetComponent<RectTransform>();

					if (completeIcon != null)
					{
						Vector3 pos = leftPiece.position + (rightPiece.position - leftPiece.position) / 2;
						completeIcon.position = new Vector3(pos.x, completeIcon.position.y, pos.z);
						completeIcon.gameObject.SetActive(false);
						completeIcon.SetAsLastSibling();

						break;
					}
				}
			}	
		}

		// Goes through the setter, so the already-collected count is clamped and raises the
		// progress event.
		freed += LG_V3.LevelGenerator.CurrentLevelData.NumberOfLBF_Collected;
		
		UpdateIcons();

		finishedInit = true;
		StartCoroutine(DelayedStartup());
	}

	/// <summary>
	/// Hides the piece container and all cages, waits initialDelay, then shows freed cages with
	/// their animators off. After cageDelay it reveals the rest one per cageDelay, each with a
	/// sound named by position, so index 2 plays "Objective3SFX".
	/// </summary>
	IEnumerator DelayedStartup()
	{
		midPiece.transform.parent.gameObject.SetActive(false);
		
		for (int i = 0; i < cages.Count; i++)
		{
			cages[i].enabled = false;
		}

		yield return new WaitForSeconds(initialDelay);
		
		midPiece.transform.parent.gameObject.SetActive(true);
		AudioManager.PlaySoundEffect("Objective0SFX", transform.position, 1);
		
		for (int i = 0; i < freed; i++)
		{
			cages[i].enabled = true;
			cages[i].GetComponent<Animator>().enabled = false;
		}

		yield return new WaitForSeconds(cageDelay);

		for (int i = freed; i < cages.Count; i++)
		{
			cages[i].enabled = true;
			var anim = cages[i].GetComponent<Animator>();
			anim.Rebind();
			AudioManager.PlayDelayedSoundEffect("Objective" + (i + 1) + "SFX", transform.position, 0.1f, 1);
			anim.SetBool(DoIdleHash, freed == i);
			
			yield return new WaitForSeconds(cageDelay);
		}
	}

	public void OnItemPickup(ItemPickupEvent e)
	{
		// Negative values are ignored, and only Cage pickups count; the float value is truncated
		// to int.
		if (e.value < 0) return;

		if (e.target == ItemType.Cage)
		{
			freed += (int)e.value;
		}
	}

	/// <summary>
	/// Any cage whose image is disabled is re-enabled and given the freed prefab's height, size and
	/// sprite. In InitIcons it runs right after the freed setter has disabled the freed cages,
	/// turning exactly those into freed icons.
	/// </summary>
	public void UpdateIcons()
	{
		Debug.Log("Icons updated");
		
		if (freedIconPrefab != null)
		{
			Debug.Log("prefabs not null, cage count: " + cages.Count);
			Sprite spr = freedIconPrefab.sprite;
			for (int i = 0; i < cages.Count; i++)
			{
				Debug.Log("Checking cage #" + i + ": " + cages[i].enabled);
				// just unlocked, change cage icon
				if (cages[i].enabled == false)
				{
					Debug.Log("Setting cage icon?");
					// change icon
					cages[i].enabled = true;
					
					RectTransform trans = cages[i].GetComponent<RectTransform>();
					trans.position = new Vector3(trans.position.x, freedIconPrefab.rectTransform.position.y, trans.position.z);
					
					trans.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, freedIconPrefab.GetComponent<RectTransform>().rect.width);
					trans.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, freedIconPrefab.GetComponent<RectTransform>().rect.height);
					
					cages[i].sprite = spr;
				}
			}
		}
	}

	/// <summary>
	/// Only colours change, so the enabled flags that the freed setter and UpdateIcons rely on stay
	/// intact.
	/// </summary>
	public void HideIcons()
	{
		for (int i = 0; i < cages.Count; i++)
		{
			cages[i].color = Color.clear;
		}

		for (int i = 0; i < landPieces.Count; i++)
		{
			landPieces[i].color = Color.clear;
		}
	}

	public void ShowIcons()
	{
		for (int i = 0; i < cages.Count; i++)
		{
			cages[i].color = Color.white;
		}

		for (int i = 0; i < landPieces.Count; i++)
		{
			landPieces[i].color = Color.white;
		}
	}

	/// <summary>
	/// Returns the first freed cage whose sprite is null, or the controller's own position if there
	/// is none.
	/// </summary>
	public Vector3 GetLastOpenedPos()
	{		
		for (int i = 0; i < _freed; i++)
		{
			if (cages[i].sprite == null) return cages[i].transform.position;
		}

		return transform.position;
	}
}
