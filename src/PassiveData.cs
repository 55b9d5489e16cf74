/*
 * Collects play statistics for a level, converts them to and from a bracketed key:value text form,
 * and turns them into an end-of-level score. One shared object is reached through Instance, which
 * Deserialize can replace. BeginRecord must run after a level has been generated, because it
 * counts critters and zones from the current level data; it also subscribes to AI state changes to
 * count chases and escapes. Elapsed time builds up in minutes across BeginRecord/EndRecord spans
 * and SaveAndContinue checkpoints, and CalcTimeScore adds the span still in progress.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class PassiveData
{
	public static PassiveData instance;

	private int critterTotal = -1;

	public int critterKillCount;
	public int humanKillCount;
	public int chaseCount;
	public int escapeCount;
	public int boostUseCount;
	public int hazardsDestroyed;
	public float propertyDamage;
	private int zoneCount = -1;

	private int critterMultiplier = 1;
	private int humanMultiplier = 5;
	private int hazardMultiplier = 2;
	private float propertyMultiplier = 0.15f;

	private float elapsedTime = 0;
	private bool recording = false;

	private int trackingSeek = 0;

	private DateTime startTime;

	public PassiveData()
	{
		startTime = DateTime.UtcNow;
	}

	public static PassiveData Instance
	{
		get{
			if(instance == null)
			   instance = new PassiveData();
			return instance;
		}
		set{instance = value;}
	}

	public void BeginRecord()
	{
		if(!recording)
		{
			startTime = DateTime.UtcNow;
			recording = true;
			AIBase.OnActorStateChange += OnAIBaseStateChange;

			// The -1 value means not yet counted, so the total is taken once and later BeginRecord
			// calls keep it; critterKillCount is added on top, so 8 critters found plus 2 already
			// killed gives 10.
			if(critterTotal == -1)
			{
				GameObject objectHolder = LG_V3.LevelGenerator.CurrentLevelData.LevelObjects;
				critterTotal = 0;
				for(int i = 0; i < objectHolder.transform.childCount; i++)
				{
					if( objectHolder.transform.GetChild(i).GetComponent<SquirrelController>())
					critterTotal++;
				}

				critterTotal += critterKillCount;
			}

			if(zoneCount == -1)
			{
				zoneCount = LG_V3.LevelGenerator.CurrentLevelData.NumberOfLBF;
			}
		}
	}
	
	public void EndRecord()
	{
		if(recording)
		{
			elapsedTime += (float) DateTime.UtcNow.Subtract(startTime).TotalMinutes;
			recording = false;
			AIBase.OnActorStateChange -= OnAIBaseStateChange;
		}
	}

	public void SaveAndContinue()
	{
		// Banks the current span without stopping, so a save taken now includes time up to this
		// moment; resetting startTime keeps the same minutes from being added twice.
		elapsedTime += (float)DateTime.UtcNow.Subtract(startTime).TotalMinutes;
		startTime = DateTime.UtcNow;
	}

	void OnAIBaseStateChange(AIBaseEvent e)
	{
		// Only real transitions count, so an event whose state matches the actor's State is
		// ignored; an escape is a move to Idle while the actor's State is Seeking.
		if(e.actor.State != e.state)
		{
			if(e.state == AIBase.GenericStateAI.Chasing)
			{
				chaseCount++;
			}
			else if (e.state == AIBase.GenericStateAI.Idle && e.actor.State == AIBase.GenericStateAI.Seeking)
			{
				escapeCount++;
			}

			if(e.state == AIBase.GenericStateAI.Seeking || (e.state == AIBase.GenericStateAI.Chasing && e.actor.State == AIBase.GenericStateAI.Idle)){
				trackingSeek++;
			}
			else if(e.state == AIBase.GenericStateAI.Idle)
				{
				trackingSeek--;
			}
		}
	}

	void OnDestroy()
	{
		EndRecord();
	}

	/// <summary>
	/// Writes one bracketed block per stat, such as "[cKill:3][hKill:1]"; critterTotal and
	/// zoneCount are left out, so a restored object starts them at -1 and BeginRecord counts them
	/// again.
	/// </summary>
	public string Serialize()
	{
		string data = string.Empty;

		data += "[cKill:"+critterKillCount+"]" + "[hKill:"+humanKillCount+"]";
		data += "[cCount:"+chaseCount+"]" + "[eCount:"+escapeCount+"]" + "[bCount:" + boostUseCount +"]";
		data += "[pDamage:"+propertyDamage +"]";
		data += "[eTime:"+elapsedTime +"]";
		data += "[hDestroyed:"+hazardsDestroyed +"]";

		return data;
	}
	/// <summary>
	/// Unknown keys are skipped, and a value that fails to parse leaves its field at 0 because
	/// TryParse writes 0 on failure. When setInstance is true, the running span restarts now, so
	/// time before the load is not counted.
	/// </summary>
	public static PassiveData Deserialize(string data, bool setInstance = true)
	{
		PassiveData d = new PassiveData();

		string[] blocks = ParseOutBlocks(data);
		string key = string.Empty;
		string value = string.Empty;
		int colon = 0;
		foreach(string block in blocks)
		{
			for(int i = 0; i < block.Length; i++)
			{
				if(block[i] == ':')
				{
					colon = i;
					key = block.Substring(0, colon);
					value = block.Substring(colon + 1);
					break;
				}
			}

			switch (key)
			{
				case "cKill":
				int.TryParse(value, out d.critterKillCount);
				break;
				case "hKill":
				int.TryParse(value, out d.humanKillCount);
				break;
				case "cCount":
				int.TryParse(value, out d.chaseCount);
				break;
				case "eCount":
				int.TryParse(value, out d.escapeCount);
				break;
				case "bCount":
				int.TryParse(value, out d.boostUseCount);
				break;
				case "eTime":
				float.TryParse(value, out d.elapsedTime);
				break;
				case "pDamage":
				float.TryParse(value, out d.propertyDamage);
				break;
				case "hDestroyed":
				int.TryParse(value, out d.hazardsDestroyed);
				break;
			}
		}

		if(setInstance)
		{
			d.startTime = DateTime.UtcNow;
			if(instance != null)
				instance.EndRecord();
			Instance = d;
		}
		return d;
	}

	public void OnGui()
	{
		GUI.Label(new Rect(5,75,400,600), "Critters Killed: " + critterKillCount + "/" + critterTotal 
		          + "\nHumans Killed: " + humanKillCount 
		          + "\nTimes Chased: " + chaseCount 
		          + "\nTimes Escaped Detection: " + escapeCount
		          + "\nBoosts used: " + boostUseCount
		          + "\nHazards Destroyed: " + hazardsDestroyed
		          + "\nMinutes since start: " + (elapsedTime + (float) DateTime.UtcNow.Subtract(startTime).TotalMinutes) + " for \"size\" "+ zoneCount
					+ "\nProperty Damage: " + propertyDamage
		          );
	}


	public struct CalculatedScores
	{
		public int critterScore;
		public int humanScore;
		public int speedScore;
		public int damageScore;
		public int sneakScore;
		public int escapeScore;
		public int boostScore;
		public int hazardScore;

		public int total;
	}

	public CalculatedScores CalculateScores()
	{
		CalculatedScores scores;
		scores = new CalculatedScores();

		// Critter points are given only when every counted critter was killed; 10 of 10 with
		// multiplier 1 gives 10, while 9 of 10 gives 0.
		scores.critterScore = critterKillCount != critterTotal ? 0 : critterKillCount * critterMultiplier;
		scores.humanScore = humanKillCount * humanMultiplier;
		scores.speedScore = (int)CalcTimeScore();
		// A property damage of 100 times 0.15 gives 15; the cast truncates toward zero.
		scores.damageScore = (int)(propertyDamage * propertyMultiplier);
		// The sneak bonus of 10 needs no chases and no escapes, and the escape bonus of 3 needs no
		// chases and at least one escape, so the two are never both paid.
		scores.sneakScore = (chaseCount != 0 || escapeCount != 0) ? 0 : 10;
		scores.escapeScore = (chaseCount != 0 || escapeCount <= 0) ? 0 : 3;
		scores.boostScore = boostUseCount != 0 ? 0 : 5;
		scores.hazardScore = hazardsDestroyed * hazardMultiplier;

		scores.total = scores.critterScore + scores.humanScore + scores.speedScore + scores.damageScore + scores.sneakScore
			+scores.escapeScore + scores.boostScore + scores.hazardScore;


		return scores;
	}

	/// <summary>
	/// Gives a fixed bonus when total minutes, including the span in progress, stay within the
	/// limit for the level's zone count. With two zones, 0.8 minutes earns 10 and 1.2 minutes earns
	/// 0. Zone counts outside 1 to 4, including the unset -1, use the largest limit.
	/// </summary>
	public float CalcTimeScore()
	{
		float sizeFactor = 0;
		float result = 0;
		switch(zoneCount)
		{
		case 1: // tiny
			sizeFactor = 0.5f;
			result = 5.0f;
			break;
		case 2: // small
			sizeFactor = 1f;
			result = 10f;
			break;
		case 3: // medium
			sizeFactor = 1.5f;
			result = 15f;
			break;
		case 4: // large
			sizeFactor = 2f;
			result = 20f;
			break;
		case 5: //hungarian horntail
			sizeFactor = 2f;
			result = 30f;
			break;
		default:
			sizeFactor = 2f;
			result = 30f;
			break;
		}
		return elapsedTime + (recording ? (float) DateTime.UtcNow.Subtract(startTime).TotalMinutes : 0) <= sizeFactor ? result : 0;
	}

	/// <summary>
	/// Returns the contents of each top-level bracket pair without its brackets, and nested
	/// brackets stay inside the content; "[a:1][b:[x]]" gives "a:1" and "b:[x]". Text outside
	/// brackets is ignored.
	/// </summary>
	public static string[] ParseOutBlocks(string toParse)
	{
		List<string> blocks = new List<string>();
		int startIndex = 0;

		int nestCounter = -1;
		for(int i = 0; i < toParse.Length; i++)
		{
			if(toParse[i] == '[')
			{
				if(nestCounter == -1)
				{
					startIndex = i;
				}

				nestCounter++;
			}
			else if (toParse[i] == ']')
			{
				if(nestCounter == 0)
				{
					blocks.Add(toParse.Substring(startIndex + 1, Mathf.Max(0, i- startIndex - 1)));
				}

				nestCounter--;
			}

		}

		return blocks.ToArray();
	}
}
