using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// A reward shown as sprites flying from "StartPosition" to "EndPosition", or else to the HUD counter
/// registered for its type in DefaultDestination, which counts up as they land. itemData keys:
/// "Count" (int, float or string), "StartPosition" and "EndPosition" (Vector3), "OnComplete"
/// (UnityAction, run when the last sprite lands), "NoText" (bool: no "+Count" label),
/// "SpriteLookupChild" (a prefab shown on each sprite).
/// </summary>
public class RewardItem : ScriptableObject
{
	public enum ItemType
	{
		Bone,
		Bones,
		Crystal,
		HardCurrency,
		Experience,
		EXP,
		CleanSRP_Exp,
		PackMember,
		Package,
		Character,
	}

	/// <summary>
	/// The HUD counter of each counter type (Bone, Crystal, Experience, PackMember); ShowData
	/// registers itself here.
	/// </summary>
	public static Dictionary<ItemType, ShowData> DefaultDestination = new Dictionary<ItemType, ShowData>();

	/// <summary>
	/// Per counter type, the amount still flying, which its counter does not show yet.
	/// </summary>
	static Dictionary<ItemType, int> inFlight = new Dictionary<ItemType, int>();

	const int MaxSprites = 10;
	const float Stagger = 0.08f;
	const float FlightTime = 0.6f;

	public ItemType myType;
	public Dictionary<string, object> itemData;

	public event Action<RewardItem> OnFinish;

	/// <summary>
	/// The data is copied, since callers reuse one dictionary for several items.
	/// </summary>
	public static RewardItem CreateItem(ItemType type, Dictionary<string, object> data)
	{
		return new RewardItem() { myType = type, itemData = new Dictionary<string, object>(data) };
	}

	/// <summary>
	/// paid: the caller has already added the reward to the player's totals; otherwise it is added
	/// here, at once, so it is kept even if the flight never ends. host runs the flight, which starts
	/// after delay seconds.
	/// </summary>
	public void GenerateSprites(bool paid, MonoBehaviour host, float delay = 0)
	{
		object value;
		int count = itemData.TryGetValue("Count", out value) ? (int)Convert.ToSingle(value, CultureInfo.InvariantCulture) : 1;
		ItemType counter = CounterType(myType);
		if (!paid)
			Pay(counter, count);

		ShowData destination = null;
		if (!itemData.ContainsKey("EndPosition") && DefaultDestination.TryGetValue(counter, out destination) && destination)
		{
			inFlight[counter] = InFlight(counter) + count;
			ShowCounter(counter, destination);
		}
		else
			destination = null;
		host.StartCoroutine(Fly(count, counter, destination, delay));
	}

	IEnumerator Fly(int count, ItemType counter, ShowData destination, float delay)
	{
		if (delay > 0)
			yield return new WaitForSeconds(delay);

		object value;
		Transform canvas = CanvasController.self ? CanvasController.self.transform : null;
		Vector3 centre = canvas ? canvas.position : Vector3.zero;
		Vector3 start = itemData.TryGetValue("StartPosition", out value) ? (Vector3)value : centre;
		Vector3 end = itemData.TryGetValue("EndPosition", out value) ? (Vector3)value : destination ? destination.transform.position : centre;
		GameObject child = itemData.TryGetValue("SpriteLookupChild", out value) ? Resources.Load<GameObject>(value.ToString()) : null;

		int n = Mathf.Clamp(count, 1, MaxSprites);
		GameObject[] sprites = new GameObject[n];
		for (int i = 0; i < n; i++)
		{
			sprites[i] = new GameObject(myType + "Reward", typeof(RectTransform), typeof(Image));
			sprites[i].transform.SetParent(canvas, false);
			sprites[i].transform.position = start;
			if (child)
				Instantiate(child).transform.SetParent(sprites[i].transform, false);
		}
		if (!(itemData.TryGetValue("NoText", out value) && (bool)value))
		{
			Text label = new GameObject("Count", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
			label.transform.SetParent(sprites[0].transform, false);
			label.text = "+" + count;
		}

		// Each sprite lands with its share of the count, so the counter reaches the total with the last.
		int landed = 0;
		float time = 0;
		while (landed < n)
		{
			yield return null;
			time += Time.deltaTime;
			for (int i = 0; i < n; i++)
			{
				if (ReferenceEquals(sprites[i], null))
					continue;
				float t = Mathf.Clamp01((time - i * Stagger) / FlightTime);
				if (sprites[i])
				{
					sprites[i].transform.position = Vector3.Lerp(start, end, t * t);
					if (t < 1)
						continue;
					Destroy(sprites[i]);
				}
				sprites[i] = null;
				int share = count * (landed + 1) / n - count * landed / n;
				landed++;
				if (!ReferenceEquals(destination, null))
				{
					inFlight[counter] = InFlight(counter) - share;
					if (destination)
						ShowCounter(counter, destination);
				}
			}
		}

		if (itemData.TryGetValue("OnComplete", out value) && value is UnityAction)
			((UnityAction)value)();
		if (OnFinish != null)
			OnFinish(this);
	}

	/// <summary>
	/// The counter a type lands on; Character has none.
	/// </summary>
	static ItemType CounterType(ItemType type)
	{
		switch (type)
		{
			case ItemType.Bones:
				return ItemType.Bone;
			case ItemType.HardCurrency:
				return ItemType.Crystal;
			case ItemType.EXP:
			case ItemType.CleanSRP_Exp:
				return ItemType.Experience;
			case ItemType.Package:
				return ItemType.PackMember;
			default:
				return type;
		}
	}

	static void Pay(ItemType counter, int count)
	{
		switch (counter)
		{
			case ItemType.Bone:
				PersistantPlayerData.SoftTotal += count;
				break;
			case ItemType.Crystal:
				PersistantPlayerData.HardTotal += count;
				break;
			case ItemType.Experience:
				PersistantPlayerData.AddToExperience(count);
				break;
			case ItemType.PackMember:
				PersistantPlayerData.TribeCount += count;
				break;
		}
	}

	static int Total(ItemType counter)
	{
		switch (counter)
		{
			case ItemType.Bone:
				return PersistantPlayerData.SoftTotal;
			case ItemType.Crystal:
				return PersistantPlayerData.HardTotal;
			case ItemType.Experience:
				return PersistantPlayerData.Experience;
			case ItemType.PackMember:
				return PersistantPlayerData.TribeCount;
			default:
				return 0;
		}
	}

	static int InFlight(ItemType counter)
	{
		int amount;
		inFlight.TryGetValue(counter, out amount);
		return amount;
	}

	/// <summary>
	/// The counter shows the total less what is still flying, and ignores save changes until
	/// nothing is.
	/// </summary>
	static void ShowCounter(ItemType counter, ShowData destination)
	{
		int flying = InFlight(counter);
		destination.disableUpdates = flying > 0;
		destination.UpdateText(Total(counter) - flying);
	}
}
