/*
 * Builds a lazily loaded map from name fragments to colour arrays, parsed from the ColorLookupData
 * text resource, and looks colours up by substring match on object names. GetSubbedColor
 * separately searches VertexColorSub children, including inactive ones, for ColorDataManager items
 * by tag.
 */
using UnityEngine;
using System.Collections.Generic;

public class SmashableColorLink : MonoBehaviour
{
	public Color[] colors = new Color[]
	{
		Color.green,
		new Color(0.1f, 0.7f, 0.01f),
		new Color(0.3f, 0.1f, 0.0f),
		new Color(0.05f, 0.5f, 0.05f),
		new Color(0.5f, 0.2f, 0.1f),
	};

	public static Dictionary<string, Color[]> colorLookup;
	public static bool imported = false;
	public static Dictionary<string, Color[]> ColorLookup
	{
		get
		{
			// The first read triggers Import, and assigning null through the setter makes the next
			// read import again.
			if(colorLookup == null)
				Import();
			return colorLookup;
		}
		set
		{
			colorLookup = value;
		}
	}

	public static Color[] LookupLink(string goName)
	{
		foreach(string str in ColorLookup.Keys)
		{
			// Returns the colours of the first key, in dictionary enumeration order, found inside
			// the name, or null when none match.
			if(goName.Contains(str))
				return ColorLookup[str];
		}
		return null;
	}

	public static ColorDataManager.Item GetSubbedColor(GameObject go, params string[] tags)
	{
		ColorDataManager.Item[] items = new ColorDataManager.Item[tags.Length];
		for(int i = 0; i < items.Length; i++)
		{
			items[i] = null;
		}
		foreach(VertexColorSub vc in go.GetComponentsInChildren<VertexColorSub>(true))
		{
			for(int i = 0; i < items.Length; i++)
			{
				// A later child matching the same tag overwrites an earlier one, and tags are then
				// checked in the order given, so the earliest tag with any match wins.
				if(vc.InitalKey.Contains(tags[i]))
					items[i] = vc.CDMItem;
			}
		}
		for(int i = 0; i < items.Length; i++)
		{
			if(items[i] != null)
				return items[i];
		}
		return null;
	}

	public static void Import()
	{
		Dictionary<string,Color[]> dictionary = new Dictionary<string, Color[]>();
		string dataString = Resources.Load<TextAsset>("ColorLookupData").text;
		List<string> lines = new List<string>();
		int lastIndex = 0;
		for(int i = 0; i < dataString.Length; i++)
		{
			// Each {...} block becomes one entry, and text outside braces is ignored.
			if(dataString[i] == '{')
			{
				lastIndex = i + 1;
			}
			else if(dataString[i] == '}')
				lines.Add(dataString.Substring(lastIndex, i - lastIndex));
		}
		string[] lineArray = lines.ToArray();
		string key = string.Empty;
		string valueString = string.Empty;
		foreach(string line in lineArray)
		{
			key = string.Empty;
			for(int i = 0; i < line.Length; i++)
			{
				// The loop does not stop at a match, so the key ends at the last colon in the
				// entry.
				if(line[i] == ':')
				{
					key = line.Substring(0, i);
					valueString = line.Substring(i + 1);
				}
			}
			if(key == string.Empty)
				continue;
			int pStart = 0;
			int cpStart = -1;
			int colorFloatOrder = 0;
			string colorString = string.Empty;
			List<Color> colors = new List<Color>(8);
			Color c = default(Color);
			for(int i = 0; i < valueString.Length; i++)
			{
				if(valueString[i] == ')')
				{
					// Starting at pStart + 1 skips the opening bracket, and after the first colour
					// it also skips the separator, so (1,0,0,1),(0,1,0,1) yields 1,0,0,1 then
					// 0,1,0,1.
					colorString = valueString.Substring(pStart + 1, i - pStart - 1);
					cpStart = -1;
					pStart = i + 1;
					colorFloatOrder = 0;
					for(int j = 0; j < colorString.Length; j++)
					{
						if(colorString[j] == ',')
						{
							// Values before each comma fill r, g and b in order. The text after
							// the last comma becomes alpha, and the invariant culture makes '.'
							// the decimal point.
							float val = float.Parse(colorString.Substring(cpStart + 1, j - cpStart - 1), System.Globalization.CultureInfo.InvariantCulture);
							switch(colorFloatOrder)
							{
								case 0:
									c.r = val;
									break;
								case 1:
									c.g = val;
									break;
								case 2:
									c.b = val;
									break;
							}
							cpStart = j;
							colorFloatOrder++;
						}
						else if(j == colorString.Length - 1)
						{
							c.a = float.Parse(colorString.Substring(cpStart + 1), System.Globalization.CultureInfo.InvariantCulture);
						}
					}
					colors.Add(c);
				}
			}
			// A repeated key keeps the colours from its last entry.
			if(!dictionary.ContainsKey(key))
				dictionary.Add(key, colors.ToArray());
			else
				dictionary[key] = colors.ToArray();
		}
		colorLookup = dictionary;
	}
}
