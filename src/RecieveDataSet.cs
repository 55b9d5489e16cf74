/*
 * Applies one entry of the dictionary received through UIDataSet to this object: its text, its
 * text color or its active state, chosen by type. A missing key changes nothing.
 */
using UnityEngine;
using System.Collections;

public class RecieveDataSet : MonoBehaviour {
	
	public enum Type
	{
		TextSet, TextColor, ActivateIfBool
	}
	
	public Type type;
	public string key;
	
	public void UIDataSet(System.Collections.IDictionary data)
	{
		if(data.Contains(key))
		{
			switch (type)
			{
				case Type.TextColor:
					// The value is unboxed directly, so it must be a Color here and a bool for
					// ActivateIfBool.
					Color c = (Color)data[key];
					GetComponent<UnityEngine.UI.Text>().color = c;
					break;
				case Type.TextSet:
					string s = data[key].ToString();
					GetComponent<UnityEngine.UI.Text>().text = s;
					break;
				case Type.ActivateIfBool:
					bool b = (bool)data[key];
					gameObject.SetActive(b);
					break;
			}
					
		}
	}
}
