/*
 * Saves and loads a placed trip wire's position, yaw, length, animation offset and animation clip.
 * The clip is written by name and loaded back from the Resources folder "Animation/Tripwire/". On
 * load, the clip and the length fall back to their defaults when their keys are missing. On save,
 * every value except the position is written only when it differs from its default.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Editor_TripWire : MonoBehaviour, IHandleCustom, CustomInspector
{
	private AnimationClip CurrentAnimation;

	private float OffsetAnimation;

	private float Length = 8f;

	public List<UnityEngine.Object> Temporaries = new List<UnityEngine.Object>();

	public void DrawTools(bool Selected)
	{
	}

	public float RectHeight
	{
		get
		{
			return 100f;
		}
	}

	public int Dependancy
	{
		get
		{
			return 1;
		}
	}

	public static int TypeID_Static
	{
		get
		{
			return 17;
		}
	}

	public int TypeID
	{
		get
		{
			return Editor_TripWire.TypeID_Static;
		}
	}

	public virtual bool DrawData()
	{
		return false;
	}

	public IDictionary ToDict()
	{
		Hashtable hashtable = new Hashtable();
		hashtable.Add("p", new List<object>
		{
			(int)base.transform.position.x,
			(int)base.transform.position.y,
			(int)base.transform.position.z
		});
		if (base.transform.eulerAngles.y != 0f)
		{
			hashtable.Add("r", (int)base.transform.eulerAngles.y);
		}
		// The clip is saved only when it is set and differs from TripWire.Default. A default or
		// missing clip therefore loads back as TripWire.Default.
		if (this.CurrentAnimation != TripWire.Default && this.CurrentAnimation != null)
		{
			hashtable.Add("a", this.CurrentAnimation.name);
		}
		// The comparison is done as a double; 8f converts exactly to 8.0, so only lengths other
		// than 8 are written.
		if (this.Length != 8.0)
		{
			hashtable.Add("l", this.Length);
		}
		if (this.OffsetAnimation != 0f)
		{
			hashtable.Add("o", this.OffsetAnimation);
		}
		return hashtable;
	}

	public void FillData(IDictionary dict)
	{
		if (dict.Contains("p"))
		{
			List<object> list = (List<object>)dict["p"];
			base.transform.position = new UnityEngine.Vector3(float.Parse(list[0].ToString()), float.Parse(list[1].ToString()), float.Parse(list[2].ToString()));
		}
		if (dict.Contains("l"))
		{
			this.Length = float.Parse(dict["l"].ToString());
		}
		else
		{
			// Unlike "o", a missing "l" resets the length to 8 instead of keeping the old value.
			this.Length = 8f;
		}
		if (dict.Contains("r"))
		{
			// Setting eulerAngles with x and z at 0 gives a pure yaw rotation.
			base.transform.eulerAngles = new UnityEngine.Vector3(0f, float.Parse(dict["r"].ToString()), 0f);
		}
		if (dict.Contains("a"))
		{
			// Resources.Load returns null when no clip of that name exists in the folder, which
			// leaves CurrentAnimation null.
			this.CurrentAnimation = UnityEngine.Resources.Load<AnimationClip>("Animation/Tripwire/" + dict["a"].ToString());
		}
		else
		{
			this.CurrentAnimation = TripWire.Default;
		}
		if (dict.Contains("o"))
		{
			this.OffsetAnimation = float.Parse(dict["o"].ToString());
		}
	}

	public void AddTemporary(UnityEngine.Object o)
	{
		this.Temporaries.Add(o);
	}

	public void OnDestroy()
	{
		int i = 0;
		while (i < this.Temporaries.Count)
		{
			UnityEngine.Object.DestroyImmediate(this.Temporaries[i]);
			i++;
		}
	}
}
