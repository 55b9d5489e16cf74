using UnityEngine;

/// <summary>
/// this is an unique case... v's cause it will directly affect our mesh
/// 
/// there is a deal here about local submission... but lets not deal with that
/// </summary>
[ExecuteInEditMode]
public class VetrexColorSubReference : MonoBehaviour
{
	public Mesh ReferenceMesh;
	public int StartIndex;
	public int EndIndex;
	public string ForcedName;			// if set use alternative to landID
	public string InitalKey;
	public string Fallback;
	public string ReadKey;
	public bool debug;
	
	/// <summary>
	/// This sentinel starts out unequal to any real key.
	/// </summary>
	string CachedKey = "------";	// make the compair fail, so we can update at the right time
	void Start()
	{
		UpdateColor();
	}

	public void Sub(string Key)
	{
	}
	public void UnSub(string Key)
	{

	}

	void UpdateColor()
	{
		CachedKey = InitalKey;
		// use the direct data we have for now
		var WalkKey = "L" + VertexColorSub.LandID;
		ColorDataManager.Item item;
		
		if (!string.IsNullOrEmpty(ForcedName))
		{
			WalkKey = ForcedName + "_" + InitalKey;
		}
		else
		{

			// Same form as VertexColorSub: "L<land>_F<flavor>_<InitalKey>".
			WalkKey += "_F" + VertexColorSub.CurrentFlavor + "_" + InitalKey;
		}

		if(debug)Debug.Log("Doing Update");
		if (ColorDataManager.GetItem(WalkKey, out item, out WalkKey, true))
		{
			Sub(WalkKey);
			ReadKey = WalkKey;
			UpdateColor(item);
		}
		else
		{
			if(debug)Debug.Log("Could not find " + WalkKey);
			
			WalkKey = Fallback;
			// try fallback
			if (ColorDataManager.GetItem(WalkKey, out item, out WalkKey, true))
			{
				Sub(WalkKey);
				ReadKey = WalkKey;
				UpdateColor(item);
			}
			else
			{
				// When nothing matches, the range is painted white and ReadKey is cleared.
				UpdateColor(new ColorDataManager.Item(string.Empty));
				ReadKey = string.Empty;
				if(debug)Debug.Log("Could not find " + WalkKey);
			}
		}
	}
	

	void UpdateColor(ColorDataManager.Item item)
	{
		if(!ReferenceMesh)
			return;
		// one central color...
		var c = ReferenceMesh.colors32;
		Color32 newC = (Color32)(item.HasColor ? item.Color : Color.white);

		// EndIndex is exclusive, and both bounds must lie within the mesh's vertex color array.
		for (int i = StartIndex; i < EndIndex; i++)
		{
			c[i] = newC;
		}
		
		ReferenceMesh.colors32 = c;
	}
}
