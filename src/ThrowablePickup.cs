/*
 * Gives a player a Throwable when they walk into this pickup's trigger, unless they already hold
 * one. SetData registers the pickup under its level id, and OnDestroy removes it. EnvironmentPass
 * picks the item, loads its model asynchronously for the current land, and plays a spinning drop
 * animation on it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LG_V3;


public class ThrowablePickup : MonoBehaviour, IHaveID, iEnvironmentPass
{
	public int I_ID { get; private set; }
	
	private Throwable Item;

	public void OnTriggerEnter(Collider other)
	{
		Player p = other.gameObject.GetComponent<Player>();

		iCollectable ic;
		// Only a player who is not already holding a Throwable collects it.
		if (p && !p.InventoryContains<Throwable>(out ic))
		{
			p.AddToInventory(Item);
			LevelGenerator.CurrentLevelData.RemoveData(I_ID);
			AssetCatalog.Instantiate("Throwable_Pickup", transform.position, -1);
			AudioManager.PlaySoundEffect("PickupThrowableSFX", transform.position, 1);
			Destroy(gameObject);
		}
	}

	public void SetData(IDictionary Data)
	{
		I_ID = int.Parse(Data["I_id"].ToString());
		LevelGenerator.CurrentLevelData.RegisteredObjects.Add(I_ID, this);
	}

	public void OnDestroy()
	{
		LevelGenerator.CurrentLevelData.RegisteredObjects.Remove(I_ID);
	}

	public IEnumerator EnvironmentPass(string LandID, IDictionary Data)
	{
		// Integer Random.Range excludes the maximum, so the id is 100 or 101.
		Item = Throwable.GetWithID(100 + Random.Range(0, 2));

		ResourceRequest rr = Resources.LoadAsync<GameObject>(string.Format("Prefabs/Collectables/Throwables/{0}/{1}", LevelGenerator.CurrentLevelData.LandID, Item.ResourceGO_ID));
		
		yield return rr;
		
		// If the load fails, the pickup stays but shows no model.
		if (!rr.asset)
		{
			yield break;
		}
		
		GameObject go = Instantiate(rr.asset) as GameObject;
		
		GameObject holder = new GameObject("AnimHolder");
		holder.transform.position = transform.position + Vector3.up * .5f;
		holder.transform.SetParent(transform);
		
		go.transform.parent = holder.transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localEulerAngles = new Vector3(0, Random.Range(0, 360), 0);
		
		Animation anim = go.AddComponent<Animation>();
		anim.clip = global::Item.DropObject.transform.GetChild(0).GetComponentInChildren<Animation>().clip;
		// AddClip registers the borrowed clip under its name so Play can find it.
		anim.AddClip(anim.clip, anim.clip.name);
		anim.Play();
	}

	GameObject IHaveID.gameObject
	{
		get
		{
			return base.gameObject;
		}
	}
}
