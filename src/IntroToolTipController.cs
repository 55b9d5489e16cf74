/*
 * Shows onboarding tips that became relevant since the player's experience was last seen. Start
 * compares the saved experience point with the current one and picks tips unlocked between them.
 * It then shows the first tip and offers a Next button when there are several. OnDisable saves the
 * point so those tips are not shown again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class IntroToolTipController : MonoBehaviour {

	[Serializable]
	public class ToolTipInstance
	{
		public string name;
		
		public string description;
		
		public LG_V3.LevelGenerationDependanies dependency;

		/// <summary>
		/// Negative means the tip unlocks through its dependency flags; zero or more is an
		/// experience value that unlocks it instead.
		/// </summary>
		public int backupUnlockPoint = -1;
	}

	public Text titleText;
	public Text descText;
	public Button nextButton;

	public ToolTipInstance[] tips = new ToolTipInstance[0];

	private ToolTipInstance[] shownTips = new ToolTipInstance[0];
	private int currentTip = -1;

	/// <summary>
	/// Static so it outlives scene reloads; -1 means not yet loaded this session.
	/// </summary>
	private static int lastPoint = -1;

	void Start () 
	{

		Debug.Log ("ToolTipSaved = " + SaveData.Get<int> ("ToolTipLast", 0));

		if (lastPoint == -1)
		{
			// A saved 0 is treated the same as nothing saved.
			lastPoint = SaveData.Get<int> ("ToolTipLast", 0);	
			if (lastPoint == 0)
			{
				lastPoint = -1;
			}
		}

		int currentPoint = PersistantPlayerData.Experience;

		Debug.Log(lastPoint + " => " + currentPoint);


		if (lastPoint != currentPoint)
		{
			//Find Differences
				
					LG_V3.LevelGenerationDependanies previousDepAt = SelleTra.DependanciesAt(lastPoint);
					LG_V3.LevelGenerationDependanies currentDepAt = SelleTra.DependanciesAt(currentPoint);
				
				List<ToolTipInstance> newTips = new List<ToolTipInstance>();

				for(int i = 0; i < tips.Length;i++)
				{
					if (tips[i].backupUnlockPoint < 0)
					{
						// Flag tips count as new when a dependency is absent at the old point but
						// present at the new one.
						if ((tips[i].dependency & previousDepAt) == 0 && (tips[i].dependency & currentDepAt) != 0)
						{
							newTips.Add(tips[i]);
						}
					}
					else if (tips[i].backupUnlockPoint > lastPoint && tips[i].backupUnlockPoint <= currentPoint) 
					{
						// The range is half-open: with lastPoint 10 and current 25, a tip at 20 or
						// 25 shows, one at 10 does not.
						newTips.Add(tips[i]);
					}

				}

				shownTips = newTips.ToArray();

				Debug.Log (shownTips.Length);

				// A single tip needs no Next button; several tips cycle endlessly through it.
				if(shownTips.Length > 1)
				{
					nextButton.gameObject.SetActive(true);
					nextButton.onClick.AddListener(
						delegate()
						{
							CycleNextTip();
						}
					);
				}
				else
				{
					nextButton.gameObject.SetActive(false);
				}

			if(shownTips.Length > 0)
			{
				CycleNextTip();
			}
			else
			{
				//There are no tips to show so kill.
				lastPoint = currentPoint;
				gameObject.SetActive(false);
			}

			// The seen point advances before the panel is dismissed, so closing it in any way
			// marks these tips as seen.
			lastPoint = currentPoint;
		
		}
		else
		{
			gameObject.SetActive(false);
		}
	}

	public void CycleNextTip()
	{
		// currentTip starts at -1, so the first call shows index 0; it needs at least one shown
		// tip, because modulo by zero throws.
		currentTip = (currentTip + 1) % shownTips.Length;

		titleText.text = shownTips[currentTip].name;

		descText.text = shownTips[currentTip].description;


	}

	void OnDisable()
	{
		//If we exit the app OnDisable gets called and we want to save which one the user has seen even if they never clicked 'ok'
		if (lastPoint > -1)
		{
			// -1 is never written, so a session that never loaded a point keeps the old save.
			SaveData.Set ("ToolTipLast", lastPoint);
		}
	}
}
