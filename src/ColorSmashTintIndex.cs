/*
 * Groups child particle systems whose object names contain "_Tint" by the last digit of the name.
 * Tint then sets each group's start color from a color array, building the groups on Start or on
 * the first Tint call, whichever comes first.
 */
using UnityEngine;
using System.Collections.Generic;

public class ColorSmashTintIndex : MonoBehaviour 
{
	public Dictionary<int, List<ParticleSystem>> index;

	private bool hasInit = false;

	void Start()
	{
		if(!hasInit) {
			Init();
		}
	}

	void Init()
	{
		index = new Dictionary<int, List<ParticleSystem>>();
		
		ParticleSystem[] systems = GetComponentsInChildren<ParticleSystem>();
		
		foreach (ParticleSystem system in systems)
		{
			if(system.gameObject.name.Contains("_Tint"))
			{
				// The last character is the group number, stored zero-based, so "Spark_Tint3" goes
				// to key 2; a last character that is not a digit makes int.Parse throw.
				int indexValue = int.Parse(system.gameObject.name.Substring(system.gameObject.name.Length-1)) - 1;
				
				if(index.ContainsKey(indexValue)) {
					index[indexValue].Add(system);
				} else {
					index.Add(indexValue, new List<ParticleSystem>{ system });
				}
			}
		}

		hasInit = true;
	}

	public void Tint(string colorLookup)
	{
		Tint(SmashableColorLink.LookupLink(colorLookup));
	}

	public void Tint(Color[] colors)
	{
		if(colors == null) {
			return;
		}

		if(!hasInit)
		{
			Init();
		}

		for (int i = 0; i < index.Count; i++)
		{
			if(index.ContainsKey(i))
			{
				// Colors wrap around: with two colors, group 2 reuses colors[0] and group 3 reuses
				// colors[1].
				Color color = colors[i % colors.Length];

				foreach (ParticleSystem system in index[i])
				{
					system.startColor = color;
				}
			}
		}
	}

	void Update () 
	{
	
	}
}
