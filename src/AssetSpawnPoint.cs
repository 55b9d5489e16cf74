/*
 * On Start, optionally spawns the catalog asset named by assetLabel at this transform's world
 * position.
 */
using UnityEngine;

public class AssetSpawnPoint : MonoBehaviour
{
	public string assetLabel = string.Empty;
	public bool spawnOnStart = true;
	public float overrideTime = -1;
	
	void Start() 
	{
		if(spawnOnStart)
		{
			SpawnObject();
		}
	}

	void SpawnObject()
	{
		if(assetLabel != string.Empty)
		{
			AssetCatalog.Instantiate(assetLabel, transform.position, overrideTime);
		}
	}
}
