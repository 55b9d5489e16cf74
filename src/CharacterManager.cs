/*
 * Holds the fixed roster of playable characters, their saved progress and the currently selected
 * character. The static constructor builds every CharacterInfo into InfoDefinitions. Init then
 * reads the "CharacterData" save entry through LoadHash, which fills each definition's state and
 * registers the same objects in InfoLookup, and hooks Save onto SaveData.PreSave so CreateHash
 * writes them back. Each CharacterInfo owns an ordered list of TrainInfo entries. An entry's
 * in-progress training lives in GlobalTimer under a key built from the character and ability IDs,
 * and only its finished flag is saved. Training completes lazily whenever Set or TrainTimeLeft
 * sees that enough time has elapsed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static class CharacterManager
{	
	/// <summary>
	/// The integer values are the keys used in saved data and in TrainInfo timer keys, so
	/// renumbering members would detach existing saves and timers. NotLoaded means no character is
	/// selected yet and has no definition.
	/// </summary>
	public enum CharacterID
	{
		NotLoaded = -1,
		L1_1 = 0,
		L1_2 = 1,
		L1_3 = 2,
		L2_1 = 3,
		L2_2 = 4,
		L2_3 = 5,
		LX_1 = 6,
		LX_2 = 7,
	}
	/// <summary>
	/// Combines definition data set once in the static constructor with mutable progress: the
	/// unlock flag, the completed level count and training state. The same instance is shared by
	/// InfoDefinitions and InfoLookup, so a change made through either is seen by both.
	/// </summary>
	public class CharacterInfo
	{
		internal CharacterID ID;
		
		internal LandID HomeLand = LandID.None;
		internal int LevelRequirement = 0;
		/// <summary>
		/// Lower values sort first; GetSelectionPriority adds penalties on top of this base.
		/// </summary>
		internal int SelectionPriority = 100;
		
		internal string SubFolder = string.Empty;
		internal string Name = string.Empty;
		internal string SubName = string.Empty;
		internal string LockedBio = string.Empty;
		internal string UnlockedBio = string.Empty;
		
		public delegate bool ShowCheck(CharacterInfo ci);
		internal ShowCheck CanShowInSelection;
		
		internal int PurchaseCost = 0;
		internal int ExperienceGainOnPurchase = 0;
		internal bool _IsUnlocked = false;
		public int LevelsComplete { get; private set; }
		
		internal IDictionary FlavorLookup = new Hashtable();
		
		/// <summary>
		/// Order matters: SetData matches saved training entries to this list by position, so
		/// reordering entries would hand saved trained flags to different abilities.
		/// </summary>
		internal List<TrainInfo> TrainData = new List<TrainInfo>();
		
		
		/// <summary>
		/// Restores progress from one saved character hash. Unlocked is true whenever key "u" is
		/// present, whatever its value, and LevelsComplete is overwritten only when "l" exists.
		/// Each TrainInfo gets the saved entry at its index, or null when the save has fewer
		/// entries. Set also binds each TrainInfo to this owner, which its timer key needs.
		/// </summary>
		public void SetData(IDictionary Data)
		{
			_IsUnlocked = Data.Contains("u");
			if(Data.Contains("l"))
			{
				LevelsComplete = int.Parse(Data["l"].ToString());
			}
			
			List<object> TData = new List<object>();
			if(Data.Contains("TData"))
			{
				TData = (List<object>)Data["TData"];
			}
			int i;
			// Looping over TrainData rather than the saved list means extra saved entries are
			// ignored, while every TrainInfo is still bound through Set even without saved data.
			for(i=0;i<TrainData.Count;i++)
			{
				if(i < TData.Count)
				{
					TrainData[i].Set((IDictionary)TData[i],this);
				}
				else
				{
					TrainData[i].Set(null,this);
				}
			}
		}
		/// <summary>
		/// Inverse of SetData: "TData" holds one hash per TrainInfo in list order and "l" is always
		/// written. "u" appears only when unlocked, because SetData tests its presence alone.
		/// </summary>
		public IDictionary GetHash()
		{
			Hashtable H = new Hashtable();
			
			List<object> TData = new List<object>();
			int i;
			for(i=0;i<TrainData.Count;i++)
			{
				TData.Add(TrainData[i].Get());
			}
			H.Add("TData",TData);
			
			H.Add("l",LevelsComplete);
			if(_IsUnlocked)
			{
				H.Add("u",1);
			}
			
			return H;
		}
		
		public bool IsUnlocked
		{
			get{return _IsUnlocked;}
		}
		/// <summary>
		/// Returns the experience reward for the caller to grant; the purchase cost is not charged
		/// here.
		/// </summary>
		public int Unlock()
		{
			_IsUnlocked = true;
			return ExperienceGainOnPurchase;
		}
		/// <summary>
		/// Returns the trained flag of the first entry with this ability, or false when the
		/// character lacks that ability.
		/// </summary>
		public bool TrainedAbility(AbilityManager.AbilityID id)
		{
			int i;
			for(i=0;i<TrainData.Count;i++)
			{
				if(TrainData[i].ID == id)
				{
					return TrainData[i].IsTrained;
				}
			}
			return false;
		}
		
		
		public TrainInfo GetTrainData(int indexID)
		{
			if(indexID < TrainData.Count && indexID >= 0)
			{
				return TrainData[indexID];
			}
			return null;
		}
		
		public void CompletedLevel()
		{
			LevelsComplete++;
		}
		
		/// <summary>
		/// Values go through ToString and int.Parse, so both boxed ints and numeric strings work; a
		/// land name missing from the table yields 0.
		/// </summary>
		public int FlavorFor(string LandID)
		{
			if(FlavorLookup.Contains(LandID))
			{
				return int.Parse(FlavorLookup[LandID].ToString());
			}
			return 0;
		}
		public string GetCharSelection()
		{
			return "Heros/"+SubFolder+"/Selection";
		}
		
		
		/// <summary>
		/// Only the first untrained entry in list order is considered. The method returns null when
		/// that entry's level is above the player's, or when it is already training and
		/// AllowTraining is false, without checking later entries. It also returns null when every
		/// entry is trained or the list is empty.
		/// </summary>
		public TrainInfo IsTrainAvailable(bool AllowTraining = false)
		{
			int i;
			for(i=0;i<TrainData.Count;i++)
			{
				if(!TrainData[i].IsTrained)
				{
					if(TrainData[i].IsLocked)
					{
						return null;
					}
					if(TrainData[i].IsTraining && !AllowTraining)
					{
						return null;
					}
					return TrainData[i];
				}
			}
			return null;
		}
		
		/// <summary>
		/// When every entry is trained, this returns the last index rather than a past-the-end
		/// value; for an empty list that is -1.
		/// </summary>
		public int GetNextTrainIndex()
		{
			
			int i;
			for(i=0;i<TrainData.Count;i++)
			{
				if(!TrainData[i].IsTrained)
				{
					return i;
				}
			}
			return TrainData.Count-1;
		}
		
		/// <summary>
		/// Each of two conditions adds 1000, so unavailable characters sort after available ones.
		/// Example: Wendigo has base 3 and LevelRequirement 6. While it is locked and the player is
		/// level 4, the result is 3 + 1000 + 1000 = 2003.
		/// </summary>
		public int GetSelectionPriority()
		{
			int pr = SelectionPriority;
			if(!IsUnlocked)
			{
				pr += 1000;
			}
			
			if(LevelRequirement > SelleTra.GetLevel(PersistantPlayerData.Experience))
			{
				pr += 1000;
			}
			return pr;
		}
	
		/// <summary>
		/// One trainable ability: its required level, cost, duration and reward, plus the trained
		/// flag. While training is in progress, its start is held in GlobalTimer under TimerKey
		/// rather than in this object.
		/// </summary>
		public class TrainInfo
		{
			
			public int Level = 0;
			public int Cost = 0;
			public int ExperienceGainOnTrain = 0;
			public float Time = 0;
			public AbilityManager.AbilityID ID;
			
			bool _IsTrained = false;
			
			private CharacterInfo Owner;
			
			/// <summary>
			/// Built from the owner and ability numbers; for example, owner L1_3 gives "2_"
			/// followed by the ability's value. Owner is assigned only in Set, so Set must run
			/// before any timer member is used.
			/// </summary>
			private string TimerKey
			{
				get{return ((int)Owner.ID) +"_"+((int)ID);}
			}
			
			/// <summary>
			/// Removes the timer first, so IsTraining turns false and the entry cannot be completed
			/// a second time through the timer.
			/// </summary>
			private int Train()
			{
				GlobalTimer.Remove(TimerKey);
				_IsTrained = true;
				// Moves the tutorial from step 2010 to 2050 when training finishes at that step.
				if(TutorialManager.Level == 2010)
				{
					TutorialManager.Level = 2050;
				}
				return ExperienceGainOnTrain;
			}
			
			/// <summary>
			/// Only the finished flag is saved; unfinished training resumes from GlobalTimer.
			/// </summary>
			public IDictionary Get()
			{
				Hashtable H = new Hashtable();
				if(_IsTrained)
				{
					H.Add("i",1);
				}
				return H;
			}
			
			public void Set(IDictionary Data, CharacterInfo Owner)
			{
				this.Owner = Owner;
				
				// Hulk entries count as trained from the start, even with null data.
				if(ID == AbilityManager.AbilityID.Hulk)
				{
					_IsTrained = true;
				}
				
				// With null data, only the owner binding and the Hulk rule apply, so a pending
				// timer is not checked here.
				if(Data == null){return;}
				
				if(Data.Contains("i"))
				{
					_IsTrained = true;
				}
				// Completes training whose duration passed while nothing was checking; for
				// example, Time 7200 with 8000 elapsed finishes at load.
				if(!_IsTrained && IsTraining)
				{
					if(GlobalTimer.GetTimeSinceLastSet(TimerKey) >= Time)
					{
						Train();
					}
				}
			}
			
			/// <summary>
			/// Finishes immediately, whatever time has elapsed, and returns the experience reward;
			/// any cost is left to the caller.
			/// </summary>
			public int Expidite()
			{
				return Train();
			}
			
			/// <summary>
			/// Also completes the training as a side effect once the duration has passed. Example:
			/// with Time 7200 and 7000 elapsed it returns 200; at 7200 or more it calls Train and
			/// returns 0.
			/// </summary>
			public float TrainTimeLeft()
			{
				float Diff = GlobalTimer.GetTimeSinceLastSet(TimerKey);
				if(Diff >= Time)
				{
					Train();
					return 0;
				}
				return Time - Diff;
			}
			
			/// <summary>
			/// IsTraining stays true from here until Train removes the key.
			/// </summary>
			public void BeginTraining()
			{
				GlobalTimer.SetUseTime(TimerKey);
			}
			
			public bool IsTrained
			{
				get{return _IsTrained;}
			}
			
			public bool IsTraining
			{
				get{return GlobalTimer.Has(TimerKey);}
			}
			
			public bool IsLocked
			{
				get{return Level > SelleTra.GetLevel(PersistantPlayerData.Experience);}
			}
		}
	}
	
	
	/// <summary>
	/// Builds all definitions into a local dictionary before publishing it, then loads saved state.
	/// </summary>
	static CharacterManager()
	{
		InfoLookup = new Dictionary<CharacterID, CharacterInfo>();
		
		Dictionary<CharacterID,CharacterInfo> IDs = new Dictionary<CharacterID, CharacterInfo>();
		
		// Training Time values are compared directly with GlobalTimer.GetTimeSinceLastSet; here
		// 5*60 = 300, against 6*60*60 = 21600 for the last ability.
		IDs.Add(CharacterID.L1_1, new CharacterInfo()
			{
				ID = CharacterID.L1_1,
				HomeLand = LandID.Land01,
				Name = "Bigfoot",
				SubName = "Species 42",
				LevelRequirement = 0,
				CanShowInSelection = (CharacterInfo ci)=>
				{
					return true;
				},
				SelectionPriority = 1,
				SubFolder="L1_1",
				PurchaseCost = 0,
				ExperienceGainOnPurchase = 0,
				FlavorLookup = new Hashtable()
				{
					{"Land01", 0},{"Land02", 0}
				},
				TrainData = new List<CharacterInfo.TrainInfo>()
				{
					new CharacterInfo.TrainInfo()
					{
						// Every character's first entry is this zero-cost, zero-level, zero-time
						// Hulk ability, which Set marks trained automatically.
						ID = AbilityManager.AbilityID.Hulk,
						Cost = 0,
						Level = 0,
						Time = 0,
					},
					new CharacterInfo.TrainInfo()
					{
						ID = AbilityManager.AbilityID.Invisible,
						Cost =100,
						Level = 3,
						Time = 5*60,
						ExperienceGainOnTrain = 25,
					},
					new CharacterInfo.TrainInfo()
					{
						ID = AbilityManager.AbilityID.CallOfWild,
						Cost = 200,
						Level = 13,
						Time = 6*60*60,
						ExperienceGainOnTrain = 50,
					}
				},
				LockedBio = "He may be Little, but he's got a big appetite for revenge! At least when he’s not distracted with eating cute bunnies.",
				UnlockedBio = "He may be Little, but he's got a big appetite for revenge! At least when he’s not distracted with eating cute bunnies.",
			});
		// LevelRequirement -1 never equals a player level, so IsNewCharacterAvailable never
		// reports this character.
		IDs.Add(CharacterID.L1_2, new CharacterInfo()
			{
				ID = CharacterID.L1_2,
				HomeLand = LandID.Land01,
				Name = "Sasquatch",
					SubName = "Species 45",
					LevelRequirement = -1,
					CanShowInSelection = (CharacterInfo ci)=>
						{
							// Hidden from selection until unlocked.
							return ci.IsUnlocked;
						},
					SelectionPriority = 2,
					SubFolder="L1_2",
					PurchaseCost = 0,
					ExperienceGainOnPurchase = 0,
				FlavorLookup = new Hashtable()
				{
					{"Land01", 1},{"Land02", 0}
				},
				TrainData = new List<CharacterInfo.TrainInfo>()
				{
					new CharacterInfo.TrainInfo()
					{
						ID = AbilityManager.AbilityID.Hulk,
						Cost = 0,
						Level = 0,
						Time = 0,
					},
					new CharacterInfo.TrainInfo()
					{
						ID = AbilityManager.AbilityID.Invisible,
						Cost =100,
						Level = 4,
						Time = 2*60*60,
						ExperienceGainOnTrain = 25,
					},
					new CharacterInfo.TrainInfo()
					{
						ID = AbilityManager.AbilityID.CallOfWild,
						Cost = 200,
						Level = 13,
						Time = 6*60*60,
						ExperienceGainOnTrain = 50,
					}
				},
				LockedBio = "Rumor has it this hairy Canadian won't apologize for munching on critters.",
				UnlockedBio = "Taller than some and stranger than most. This hairy beast just wants to get the maple syrup out of his fur.",
			});
		IDs.Add(CharacterID.L1_3, new CharacterInfo()
			{
				ID = CharacterID.L1_3,
				HomeLand = LandID.Land01,
				Name = "Wendigo",
					SubName = "Species 48",
					LevelRequirement = 6,
					CanShowInSelection = (CharacterInfo ci)=>
						{
							return true;
						},
					SelectionPriority = 3,
					SubFolder="L1_3",
					PurchaseCost = 500,
					ExperienceGainOnPurchase = 100,
				FlavorLookup = new Hashtable()
				{
					{"Land01", 2},{"Land02", 0}
				},
				TrainData = new List<CharacterInfo.TrainInfo>()
				{
					new CharacterInfo.TrainInfo()
					{
						ID = AbilityManager.AbilityID.Hulk,
						Cost = 0,
						Level = 0,
						Time = 0,
					},
					new CharacterInfo.TrainInfo()
					{
						ID = AbilityManager.AbilityID.Invisible,
						Cost =100,
						Level = 4,
						Time = 2*60*60,
						ExperienceGainOnTrain = 25,
					},
					new CharacterInfo.TrainInfo()
					{
						ID = AbilityManager.AbilityID.CallOfWild,
						Cost = 200,
						Level = 13,
						Time = 6*60*60,
						ExperienceGainOnTrain = 50,
					}
				},
				LockedBio = "A little known mystical forest spirit with a sorted past.",
				UnlockedBio = "Nobody knows whats going on under that skull. It's probably just butterflies and cannibalistic thoughts.",
		});
		IDs.Add(CharacterID.L2_1, new CharacterInfo()
			{
				ID = CharacterID.L2_1,
				HomeLand = LandID.Land02,
				Name = "Yeti",
				SubName = "Species 33",
				LevelRequirement = 5,
				CanShowInSelection = (CharacterInfo ci)=>
					{
						return true;
					},
				SelectionPriority = 4,
				SubFolder="L2_1",
				PurchaseCost = 250,
				ExperienceGainOnPurchase = 50,
				FlavorLookup = new Hashtable()
				{
					{"Land01", 0},{"Land02", 0}
				},
				TrainData = new List<CharacterInfo.TrainInfo>()
				{
					new CharacterInfo.TrainInfo()
					{
						ID = AbilityManager.AbilityID.Hulk,
						Cost = 0,
						Level = 0,
						Time = 0,
					},
					new CharacterInfo.TrainInfo()
					{
						ID = AbilityManager.AbilityID.IceSlick,
						Cost =100,
						Level = 6,
						Time = 2*60*60,
						ExperienceGainOnTrain = 25,
					},
					new CharacterInfo.TrainInfo()
					{
						ID = AbilityManager.AbilityID.CallOfWild,
						Cost = 200,
						Level = 13,
						Time = 6*60*60,
						ExperienceGainOnTrain = 50,
					}
				},
				LockedBio = "The world's reigning snowball fight champion.",
				UnlockedBio = "Always stirring up trouble down the mountain, and a fine purveyor of lemon flavored snowcones!",
		});
		IDs.Add(CharacterID.L2_2, new CharacterInfo()
			{
				ID = CharacterID.L2_2,
				HomeLand = LandID.Land02,
				Name = "Meh-Teh",
					SubName = "Species 34",
					LevelRequirement = 7,
					CanShowInSelection = (CharacterInfo ci)=>
						{
							return true;
						},
					SelectionPriority = 5,
					SubFolder="L2_2",
					PurchaseCost = 250,
					ExperienceGainOnPurchase = 50,
				FlavorLookup = new Hashtable()
				{
					{"Land01", 0},{"Land02", 1}
				},
				TrainData = new List<CharacterInfo.TrainInfo>()
				{
					new CharacterInfo.TrainInfo()
					{
						ID = AbilityManager.AbilityID.Hulk,
						Cost = 0,
						Level = 0,
						Time = 0,
					},
					new CharacterInfo.TrainInfo()
					{
						ID = AbilityManager.AbilityID.IceSlick,
						Cost =100,
						Level = 6,
						Time = 2*60*60,
						ExperienceGainOnTrain = 25,
					},
					new CharacterInfo.TrainInfo()
					{
						ID = AbilityManager.AbilityID.CallOfWild,
						Cost = 200,
						Level = 13,
						Time = 6*60*60,
						ExperienceGainOnTrain = 50,
					}
				},
				LockedBio = "This gentle giant is bringing back the mustache. Stay frosty big guy!",
				UnlockedBio = "This big fella is a lover and a fighter. And that lady tickler is spectacular.",
		});
		
		IDs.Add (CharacterID.L2_3, new CharacterInfo()
			{
				ID = CharacterID.L2_3,
				HomeLand = LandID.Land02,
				Name = "Urayuli",
					SubName = "Species 38",
					LevelRequirement = 7,
				SelectionPriority = 6,
					CanShowInSelection = (CharacterInfo ci)=>
						{
							return true;
						},
					SubFolder="L2_3",
					PurchaseCost = 500,
					ExperienceGainOnPurchase = 100,
				FlavorLookup = new Hashtable()
				{
					{"Land01", 0},{"Land02", 2}
				},
				TrainData = new List<CharacterInfo.TrainInfo>()
				{
					new CharacterInfo.TrainInfo()
					{
						ID = AbilityManager.AbilityID.Hulk,
						Cost = 0,
						Level = 0,
						Time = 0,
					},
					new CharacterInfo.TrainInfo()
					{
						ID = AbilityManager.AbilityID.IceSlick,
						Cost =100,
						Level = 6,
						Time = 2*60*60,
						ExperienceGainOnTrain = 25,
					},
					new CharacterInfo.TrainInfo()
					{
						ID = AbilityManager.AbilityID.CallOfWild,
						Cost = 200,
						Level = 13,
						Time = 6*60*60,
						ExperienceGainOnTrain = 50,
					}
				},
				LockedBio = "This icy mountain menace just wants an ice palace of his own. He just won't let it go...",
				UnlockedBio = "With frozen nipples so hard they cut diamonds, this chilly character’s icy touch won’t be thawed.",
	});
		
		// LX_1 and LX_2 set no HomeLand, so theirs stays LandID.None.
		IDs.Add (CharacterID.LX_1, new CharacterInfo()
			{
				ID = CharacterID.LX_1,			
				Name = "Escaped Experiment",
				SubName = "Species 42X",
				LevelRequirement = 4,
				CanShowInSelection = (CharacterInfo ci)=>
					{
						return true;
					},
				SelectionPriority = 7,
				SubFolder="LX_1",
				PurchaseCost = 1000,
				ExperienceGainOnPurchase = 50,
				FlavorLookup = new Hashtable()
				{
					{"Land01", 0},{"Land02", 0}
				},
				TrainData = new List<CharacterInfo.TrainInfo>()
					{
						new CharacterInfo.TrainInfo()
						{
							ID = AbilityManager.AbilityID.Hulk,
							Cost = 0,
							Level = 0,
							Time = 0,
						},
						new CharacterInfo.TrainInfo()
						{
							ID = AbilityManager.AbilityID.Decoy,
							Cost =100,
							Level = 5,
							Time = 2*60*60,
							ExperienceGainOnTrain = 25,
						},
						new CharacterInfo.TrainInfo()
						{
							ID = AbilityManager.AbilityID.CallOfWild,
							Cost = 200,
							Level = 13,
							Time = 6*60*60,
							ExperienceGainOnTrain = 50,
						}
					},
				LockedBio = "Streaking through the forest on a mission of naked revenge.",
				UnlockedBio = "This naked creature was held captive in a S.O.C.K.S. laboratory for far too long. Now he's out, naked and ready for some payback and free hugs.",
	});
		IDs.Add (CharacterID.LX_2, new CharacterInfo()
			{
				ID = CharacterID.LX_2,			
				Name = "Little Polygon",
				SubName = "Species 1010011 1001011",
				CanShowInSelection = (CharacterInfo ci)=>
					{
						// Shown once unlocked, or once the level returned by SelleTra.GetLevel(-1)
						// reaches LevelRequirement (3).
						return 
						ci.IsUnlocked ||
						(SelleTra.GetLevel(-1) >= ci.LevelRequirement);
					},
						LevelRequirement = 3,
				SelectionPriority = 8,
				SubFolder="LX_2",
				PurchaseCost = 25,
				ExperienceGainOnPurchase = 5,
				FlavorLookup = new Hashtable()
				{
					{"Land01", 0},{"Land02", 0}
				},
				TrainData = new List<CharacterInfo.TrainInfo>()
					{
						new CharacterInfo.TrainInfo()
						{
							ID = AbilityManager.AbilityID.Hulk,
							Cost = 0,
							Level = 0,
							Time = 0,
						},
						new CharacterInfo.TrainInfo()
						{
							ID = AbilityManager.AbilityID.Decoy,
							Cost =100,
							Level = 5,
							Time = 2*60*60,
							ExperienceGainOnTrain = 25,
						},
						new CharacterInfo.TrainInfo()
						{
							ID = AbilityManager.AbilityID.CallOfWild,
							Cost = 200,
							Level = 13,
							Time = 6*60*60,
							ExperienceGainOnTrain = 50,
						}
					},
				LockedBio = "This glitch won't be contained! Get him now while we're in beta before this glitch gets fixed.",
				UnlockedBio = "A glitch in the system. Contained in the code until now by S.O.C.K.S. scientists, but now he's out and ready to cause a digital mess.",
	});
		
		InfoDefinitions = IDs;
		
		// Must follow the assignment above: LoadHash fills InfoLookup from InfoDefinitions, and
		// SetCharacter rejects IDs missing from it.
		Init ();
	}
	
	/// <summary>
	/// A current ID that is unknown or not yet loaded yields a new blank CharacterInfo from
	/// GetInfo, not null.
	/// </summary>
	public static CharacterInfo CurrentCharacter
	{
		get{return GetInfo(_CurrentCharacter);}
	}
	
	private static void Init()
	{
		if(_CurrentCharacter != CharacterID.NotLoaded){return;}
		//Character Data
		LoadHash(SaveData.Get<IDictionary>("CharacterData",new Hashtable()));
		
		// Makes the starter character available even on a new save; the experience returned by
		// Unlock is discarded.
		if(!InfoLookup[CharacterID.L1_1].IsUnlocked)
		{
			InfoLookup[CharacterID.L1_1].Unlock();
		}
		
		// Save runs on every PreSave event, so character state is written as part of each save.
		SaveData.PreSave += Save;
	}
	
	private static void Save()
	{
		SaveData.Set("CharacterData",CreateHash());
	}
	
	/// <summary>
	/// Locked characters are left out, so their LevelsComplete and training progress are not
	/// written. Each unlocked character is stored under its numeric ID, and "l" holds the selected
	/// character's ID.
	/// </summary>
	private static IDictionary CreateHash()
	{
		Hashtable H = new Hashtable();
		
		foreach(KeyValuePair<CharacterID, CharacterInfo> Entry in InfoLookup)
		{
			if(Entry.Value.IsUnlocked)
			{
				H.Add((int)Entry.Key, Entry.Value.GetHash());
			}
		}
		
		H.Add("l",(int)_CurrentCharacter);
		
		return H;
	}
	
	/// <summary>
	/// Enum.GetValues includes NotLoaded, but it has no definition and is skipped. A character
	/// missing from the save gets an empty hash, so it becomes locked and its training entries
	/// receive null data.
	/// </summary>
	private static void LoadHash(IDictionary hash)
	{
		InfoLookup.Clear();
		CharacterID[] IDs = (CharacterID[])System.Enum.GetValues(typeof(CharacterID));
		int i;
		string S;
		for(i=0;i<IDs.Length;i++)
		{
			S = ((int)IDs[i]).ToString();
			if(InfoDefinitions.ContainsKey(IDs[i]))
			{
				InfoDefinitions[IDs[i]].SetData(hash.Contains(S)?hash[S] as IDictionary: new Hashtable());
				InfoLookup.Add(IDs[i],InfoDefinitions[IDs[i]]);
			}
		}
		
		Debug.Log (InfoDefinitions.ContainsKey(CharacterID.L2_3));
		
		// This top-level "l" is the selected character, distinct from the "l" inside each
		// character hash. Without it, L1_1 is chosen, and SetCharacter ignores an ID that has no
		// definition.
		if(hash.Contains("l"))
		{
			SetCharacter((CharacterID)(int.Parse(hash["l"].ToString())));
		}
		else
		{
			SetCharacter(CharacterID.L1_1);
		}
		
	}
	
	
	
	/// <summary>
	/// Unlocked characters with at least one completed level go into an LBF_SortedList keyed by
	/// LevelsComplete, using its descending option, and the first of them are copied out. The array
	/// length is the smaller of amount and the number of matches, so it can be shorter than asked
	/// for, or empty.
	/// </summary>
	public static CharacterInfo[] GetFavorites(int amount)
	{
		List<CharacterInfo> Infos = AllCharacters;
		LBF_SortedList<CharacterInfo, int> Sorted = new LBF_SortedList<CharacterInfo, int>(LBF_SortedList<CharacterInfo, int>.SortOrder.Decending);
		
		foreach(CharacterInfo CI in Infos)
		{
			if(CI.IsUnlocked && CI.LevelsComplete > 0)
			{
				Sorted.Add (CI,CI.LevelsComplete);
			}
		}
		
		Debug.Log (Sorted.Count+":"+amount);
		
		CharacterInfo[] Chars = new CharacterInfo[Sorted.Count>=amount?amount:Sorted.Count];
		
		int i = 0;
		foreach(CharacterInfo CI in Sorted)
		{
			if(i >= Chars.Length)
			{
				break;
			}
			Chars[i] = CI;
			i++;
		}
		
		return Chars;
	}

	/// <summary>
	/// Reads InfoDefinitions rather than InfoLookup. With fillWithDefault, an unknown ID gives a
	/// new blank CharacterInfo instead of null.
	/// </summary>
	public static CharacterInfo GetInfo(CharacterID id, bool fillWithDefault = true)
	{
		if(InfoDefinitions.ContainsKey(id))
		{
			return InfoDefinitions[id];
		}
		return fillWithDefault?new CharacterInfo():null;
	}
	
	/// <summary>
	/// Returns a new list on each call, so callers may change it without affecting InfoLookup; the
	/// CharacterInfo objects inside are shared.
	/// </summary>
	public static List<CharacterInfo> AllCharacters
	{
		get
		{
			List<CharacterInfo> aux = new List<CharacterInfo>();
			foreach(KeyValuePair<CharacterID, CharacterInfo> Entry in InfoLookup)
			{
				aux.Add(Entry.Value);
			}
			return aux;
		}
	}
	
	/// <summary>
	/// Calls the per-character check without AllowTraining, so an ability already in training does
	/// not count; locked characters are ignored.
	/// </summary>
	public static bool IsTrainAvailable
	{
		get
			{
			foreach(KeyValuePair<CharacterID, CharacterInfo> Entry in InfoLookup)
			{
				if(Entry.Value.IsUnlocked && 
				   null != Entry.Value.IsTrainAvailable())
				{
					return true;
				}
			}
			return false;
		}
	}
	/// <summary>
	/// Uses exact equality, so this is true only at a player level that matches some character's
	/// requirement, not at later levels.
	/// </summary>
	public static bool IsNewCharacterAvailable
	{
		get
		{
			int Lvl = SelleTra.GetLevel(PersistantPlayerData.Experience);
			
			foreach(KeyValuePair<CharacterID, CharacterInfo> Entry in InfoLookup)
			{
				if(Entry.Value.LevelRequirement == Lvl)
				{
					return true;
				}
			}
			
			return false;
		}
	}
	
	/// <summary>
	/// Raised by SetCharacter. Any access to this class runs the static constructor first, so its
	/// initial SetCharacter call finishes before a handler can be attached.
	/// </summary>
	public static System.Action OnCharacterChange;
	private static CharacterID _CurrentCharacter = CharacterID.NotLoaded;
	private static Dictionary<CharacterID, CharacterInfo> InfoLookup = new Dictionary<CharacterID, CharacterInfo>();
	private static Dictionary<CharacterID, CharacterInfo> InfoDefinitions;
	/// <summary>
	/// Unknown IDs are ignored without raising the event; selecting the same ID again still raises
	/// it.
	/// </summary>
	public static void SetCharacter(CharacterID id)
	{
		if(!InfoDefinitions.ContainsKey(id)){return;}
		_CurrentCharacter = id;
		if(OnCharacterChange != null)
		{
			OnCharacterChange();
		}
	}
	
	public static string GetResourcePath(CharacterID id, string Name)
	{
		return GetResourcePath(GetInfo(id),Name);
	}
	
	/// <summary>
	/// An unknown ID reaches here with default info, whose empty SubFolder yields "Heros//"
	/// followed by Name.
	/// </summary>
	public static string GetResourcePath(CharacterInfo info, string Name)
	{
		return string.Format("Heros/{0}/{1}",info.SubFolder,Name);
	}
}
