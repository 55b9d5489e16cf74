using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tints a particle system via updating its start color
/// 
/// warning, some inheritence features... self cleaning editor type object
/// </summary>
[ExecuteInEditMode][RequireComponent(typeof(ParticleSystem))]
public class ParticleTint : MonoBehaviour
{
	public Material MaterialRef;
	public string Atlas_Lookup;
	public string Inital;
	public string FallBack;
	public string ReadKey;
	public bool debug;
	ParticleSystem ps;	// cache
	string MatKey;

	string _Key = "------"; // read only
	List<string>Subs = new List<string>();

	private void Awake()
	{
		ps = GetComponent<ParticleSystem>();
	}

	/// <summary>
	/// This is Update, because despite being an editor item... we need to 
	/// update a bit at runtime some time
	/// 
	/// </summary>
	void OnUpdate()
	{
		if(debug)Debug.Log(Inital + ":" + _Key);
		// The sentinel "------" never equals a real key, so the first call after enable always
		// rebuilds.
		if (Inital != _Key)
		{
			if(debug)Debug.Log("Do Update");
			// Subscriptions and the shared material from the previous key are dropped before the
			// new key is read, so each rebuild holds one reference at most.
			for(int i = 0; i < Subs.Count; i++)UnSub(Subs[i]);
			Subs.Clear();
			VertexColorSub.MaterialManager.Release(MatKey);
			_Key = Inital;

			ReadKey = "L" + VertexColorSub.LandID;
			// Lookup key form is "L<land>_F<flavor>_<Inital>", for example "L03_F2_Smoke".
			ReadKey += "_F" + VertexColorSub.CurrentFlavor + "_" + Inital;
			
			ColorDataManager.Item item;
			// GetItem overwrites ReadKey with the name it actually matched.
			if (ColorDataManager.GetItem(ReadKey, out item, out ReadKey, false))
			{
				SetItemData(item);
			}
			else
			{
				if(debug)Debug.Log("Could not find " + ReadKey);
				
				ReadKey = FallBack;
				if (ColorDataManager.GetItem(ReadKey, out item, out ReadKey, false))
				{
					SetItemData(item);
				}
				else
				{
					// With neither key found, an empty item still runs SetItemData, so the
					// renderer texture is refreshed with no tint.
					var noSub = new ColorDataManager.Item(string.Empty);
					noSub.Name = "Empty";
					SetItemData(noSub);
					if(debug)Debug.Log("Could not find " + ReadKey);
				} 
			}
		}
	}

	private void SetItemData(ColorDataManager.Item i)
	{
		string[] Atlas = new string[0];
		if(!string.IsNullOrEmpty(Atlas_Lookup))
		{
			// Atlas_Lookup takes priority over the material texture name; both must read
			// "atlas_entry" because indexes 0 and 1 are used below.
			Atlas = Atlas_Lookup.Split('_');
		}
		else if(MaterialRef && MaterialRef.mainTexture)
		{
			Atlas = MaterialRef.mainTexture.name.Split('_');
		}

		// With no atlas name there is no texture to load, so no tint is applied either.
		if (Atlas.Length == 0)
			return;
		
		Sub(i.LastFullNameSearch);

		if (i.HasGroup)
		{
			var Gradient = ps.colorOverLifetime;
			var keys = Gradient.color.gradient.colorKeys;

			int a = 0;
			var GroupList = new List<ColorDataManager.Item>(i.Grouped);
			// Group colors are assigned to gradient keys in name order, not in the stored order.
			GroupList.Sort((ColorDataManager.Item x, ColorDataManager.Item y) => { return x.Name.CompareTo(y.Name); });
			// Only as many keys as both lists hold are recolored; any remaining keys take the last
			// group color, or white when the group is empty.
			for (a = 0; a < keys.Length && a < i.Grouped.Count; a++)
			{
				keys[a].color = GroupList[a].Color;
				Sub(GroupList[a].LastFullNameSearch);
			}
			Color last = Color.white;
			if(GroupList.Count > 0)
				last = GroupList[GroupList.Count - 1].Color;

			// do last fill
			for (; a < keys.Length; a++)
			{
				keys[a].color = last;
			}

			// System being shy about being set? .. One only?
			var temp = new UnityEngine.Gradient();
			temp.SetKeys(keys, ps.colorOverLifetime.color.gradient.alphaKeys);
			var col = ps.colorOverLifetime;
			col.color = new ParticleSystem.MinMaxGradient(temp);

		}
		else if (i.HasColor)
		{
			ps.startColor = i.Color;
		}

		// update renderer texture... 
		var mr = GetComponent<ParticleSystemRenderer>();
		AtlasManager.GetData(ref Atlas[0], ref Atlas[1], (Texture t, AtlasManager.AtlasInstance ai) =>
		{
			if (!mr)
				return;

			// MatKey is replaced with the key of the shared copy, which the next rebuild releases.
			mr.sharedMaterial = VertexColorSub.MaterialManager.GetItem(MaterialRef, MatKey, this, out MatKey);
			if(debug)Debug.Log(MatKey);
			mr.sharedMaterial.mainTexture = t;
		});
	}

	/// <summary>
	/// Forward Update as an editor process
	/// </summary>
	void OnEnable()
	{
		OnUpdate();
	}
	public void Sub(string Key)
	{
	}
	public void UnSub(string key)
	{
	}
}
