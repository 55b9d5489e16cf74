/*
 * Shows one frame of a particle system's texture sheet. Reset copies the grid size and the current
 * frame from the system. Start replaces the frame index with one chosen by the current character
 * when one is loaded, then writes the grid back and fixes frameOverTime to that frame.
 */
using UnityEngine;

public class ParticleSystemSpriteSheetController : MonoBehaviour 
{
	public ParticleSystem pSystem;
	public bool setByLand = false;
	public ParticleSystemSpriteSheetLookup lookup = new ParticleSystemSpriteSheetLookup();

	void Reset () 
	{
		pSystem = GetComponent<ParticleSystem>();
		if(pSystem)
		{
			lookup.Rows = new Vector2(pSystem.textureSheetAnimation.numTilesX, pSystem.textureSheetAnimation.numTilesY);
			// Turns the normalized frame into a tile index: 0.5 on a 4x2 sheet gives 4.
			lookup.imageLookup = Mathf.RoundToInt(pSystem.textureSheetAnimation.frameOverTime.constantMax * pSystem.textureSheetAnimation.numTilesX * pSystem.textureSheetAnimation.numTilesY);
		}
	}

	void Start()
	{

		if(CharacterManager.CurrentCharacter.ID != CharacterManager.CharacterID.NotLoaded)
		{
			switch(CharacterManager.CurrentCharacter.ID)
			{
				case CharacterManager.CharacterID.L1_1:
					lookup.imageLookup = 0;
					break;
				case CharacterManager.CharacterID.L1_2:
					lookup.imageLookup = 1;
					break;
				case CharacterManager.CharacterID.L1_3:
					lookup.imageLookup = 2;
					break;
				case CharacterManager.CharacterID.L2_1:
					lookup.imageLookup = 3;
					break;
				case CharacterManager.CharacterID.L2_2:
					lookup.imageLookup = 4;
					break;
				case CharacterManager.CharacterID.L2_3:
					lookup.imageLookup = 5;
					break;
                case CharacterManager.CharacterID.LX_1:
                    lookup.imageLookup = 0;
                    break;
            }
		}


		if(pSystem)
		{
			var p = pSystem.textureSheetAnimation;
			
			p.numTilesX = (int)lookup.Rows.x;
			p.numTilesY = (int)lookup.Rows.y;
			
			// The reverse mapping: frame 3 on an 8-tile sheet becomes the constant 0.375 for every
			// particle.
			ParticleSystem.MinMaxCurve curve = new ParticleSystem.MinMaxCurve((float)lookup.imageLookup / ((float)p.numTilesX * (float)p.numTilesY));
			p.frameOverTime = curve;
		}
	}

	/// <summary>
	/// SetImage reruns Start, so a loaded character listed in the switch overrides the index passed
	/// here.
	/// </summary>
	public void SetImage(int index)
	{
		lookup.imageLookup = index;
		Start();
	}

	void Update () 
	{
	}
}

[System.Serializable]
public class ParticleSystemSpriteSheetLookup
{
	public Vector2 Rows;
	public int imageLookup = 0;
}
