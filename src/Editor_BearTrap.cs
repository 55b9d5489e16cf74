/*
 * Keeps a bait setting as a bit field beside the position and yaw, edits it with two toggles and
 * serialises it to a Hashtable. Bit value 1 backs CurrencyBait and bit value 2 backs FakeBait, so
 * the four toggle combinations give baitChoice values 0 to 3. ToDict always writes "p" and "bait",
 * and writes "r" only for a non-zero yaw. FillData reads whichever of those keys are present.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Editor_BearTrap : MonoBehaviour, IHandleCustom, CustomInspector
{
	public int baitChoice;

	public List<UnityEngine.Object> Temporaries = new List<UnityEngine.Object>();

	public void DrawTools(bool Selected)
	{
	}

	public bool CurrencyBait
	{
		get
		{
			return (this.baitChoice & 1) != 0;
		}
		set
		{
			if (value)
			{
				this.baitChoice |= 1;
			}
			else
			{
				// -2 has every bit set except bit 0, so this clears only the currency flag: a
				// baitChoice of 3 becomes 2.
				this.baitChoice &= -2;
			}
		}
	}

	public bool FakeBait
	{
		get
		{
			return (this.baitChoice & 2) != 0;
		}
		set
		{
			if (value)
			{
				this.baitChoice |= 2;
			}
			else
			{
				// -3 has every bit set except the bit of value 2, so this clears only the fake
				// flag: 3 becomes 1.
				this.baitChoice &= -3;
			}
		}
	}

	public float RectHeight
	{
		get
		{
			return 150f;
		}
	}

	public int Dependancy
	{
		get
		{
			return 2;
		}
	}

	public static int TypeID_Static
	{
		get
		{
			return 7;
		}
	}

	public int TypeID
	{
		get
		{
			return Editor_BearTrap.TypeID_Static;
		}
	}

	public virtual bool DrawData()
	{
		// Each toggle reads the current flag and writes the result back through its property. The
		// label below therefore shows the updated number in the same pass.
		this.CurrencyBait = UnityEngine.GUI.Toggle(new UnityEngine.Rect(5f, 5f, 200f, 20f), this.CurrencyBait, "Currency Bait");
		this.FakeBait = UnityEngine.GUI.Toggle(new UnityEngine.Rect(5f, 25f, 200f, 20f), this.FakeBait, "Fake Bait");
		UnityEngine.GUI.Label(new UnityEngine.Rect(5f, 50f, 200f, 20f), "Bait Type: " + this.baitChoice);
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
			hashtable.Add("r", base.transform.eulerAngles.y);
		}
		hashtable.Add("bait", this.baitChoice);
		return hashtable;
	}

	public void FillData(IDictionary dict)
	{
		if (dict.Contains("p"))
		{
			List<object> list = (List<object>)dict["p"];
			base.transform.position = new UnityEngine.Vector3(float.Parse(list[0].ToString()), float.Parse(list[1].ToString()), float.Parse(list[2].ToString()));
		}
		if (dict.Contains("r"))
		{
			base.transform.rotation = UnityEngine.Quaternion.Euler(0f, float.Parse(dict["r"].ToString()), 0f);
		}
		if (dict.Contains("bait"))
		{
			// If the stored text does not parse, TryParse sets baitChoice to 0, which clears both
			// flags.
			int.TryParse(dict["bait"].ToString(), out this.baitChoice);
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
