/*
 * Holds the color tree's JSON text and a texture array on a prefab component.
 */
using UnityEngine;

public class ColorDataManagerObj : MonoBehaviour
{
		public string Data;
		public Texture2D[] Lookup = new Texture2D[0];
}
