/*
 * Static hub for sign-in, screenshot sharing, achievements and leaderboards. The static
 * constructor builds the achievement table, and Init subscribes handlers to the FacebookManager,
 * GPGManager and EtceteraAndroidManager events, starts a silent sign-in and listens for
 * application pause. A share runs LoginFacebook, LoginSucceeded, PrepareShare and then
 * ShareSheet.Share, and ends when ShareComplete is raised by the share handlers or on resume.
 * Sign-in success and failure both lead to BrainCloudManager.Init.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using Prime31;
using UnityEngine.Events;

public static class SocialManager {
	static bool hasInit = false;
	public static bool deviceSignedIn = false;
	static List<UnityAction> onReadyQueue = new List<UnityAction>();
	/// <summary>
	/// Set by LoginFacebook when a login is started for a share. Together with cachedFileLoc, it
	/// lets LoginSucceeded resume that share, and both login handlers reset the two.
	/// </summary>
	static bool shareOnLogin = false;
	static string screenShotFilePath = string.Empty;

	static string ShareTitle = "S.O.C.K.S. Evidence";
	static string ShareDescription = "Find out what happens when a #littlebigfoot gets angry and releases his Inner Beast! Get in on the early access Beta for Google Play now! http://sharegame.example";
    static string cachedFileLoc = string.Empty;

	/// <summary>
	/// The argument is true when the share failed, and false on success or on returning to the app.
	/// </summary>
	public delegate void EventComplete(bool canceled);
	public static event EventComplete ShareComplete;

    /// <summary>
    /// True from when PrepareShare hands off to the share sheet until AppPause sees a resume, so a
    /// resume raises ShareComplete only after a share was started.
    /// </summary>
    static bool shareDialogOpened = false;

	public static GameAchievement[] Achievements;
	public static string PackLeaderBoardID;

	static System.Action promptCancel;

    /// <summary>
    /// Each read and write goes straight to SaveData, so the ++ in PrepareShare is one read
    /// followed by one write.
    /// </summary>
    public static int shareSheetOpens
    {
        get
        {
            return SaveData.Get<int>("ShareSheetOpens", 0);
        }
        set
        {
            SaveData.Set("ShareSheetOpens", value);
        }
    }

	#region Start up



	/// <summary>
	/// Runs before the first use of any SocialManager member, so Achievements exists before Init or
	/// any GameAchievement update. Each GameAchievement constructor loads its saved value and
	/// crystals at this point. Levels are listed by rising unlockValue, which GetCurrentUnlockLevel
	/// relies on when it returns the first level above the current value.
	/// </summary>
	static SocialManager() {
		Achievements = new GameAchievement[] {
			new GameAchievement("InnerBeast", new GameAchievement.GameAchievementPiece[] {
				new GameAchievement.GameAchievementPiece {
					unlockLookup = "Inner Beast I", unlockHint = "Upgrade the Inner Beast for the first time.", unlockValue = 1, crystalGain = 10,
					iOSLookup = "Achievement01", androidLookup = "CgkIvuvu_fEBEAIQAQ", amazonLookup = "Achievement01"
				},
				new GameAchievement.GameAchievementPiece {
					unlockLookup = "Inner Beast II", unlockHint = "Upgrade the Inner Beast 5 times.", unlockValue = 5, crystalGain = 20,
					iOSLookup = "Achievement02", androidLookup = "CgkIvuvu_fEBEAIQAg", amazonLookup = "Achievement02"
				},
				new GameAchievement.GameAchievementPiece {
					unlockLookup = "Inner Beast III", unlockHint = "Upgrade the Inner Beast 10 times.", unlockValue = 10, crystalGain = 30,
					iOSLookup = "Achievement03", androidLookup = "CgkIvuvu_fEBEAIQAw", amazonLookup = "Achievement03"
				}

			}),
			new GameAchievement("Hunter", new GameAchievement.GameAchievementPiece[] {
				new GameAchievement.GameAchievementPiece {
					unlockLookup = "Hunter 1", unlockHint = "Chow down on 100 Critters.", unlockValue = 100, crystalGain = 10,
					iOSLookup = "Achievement04", androidLookup = "CgkIvuvu_fEBEAIQBA", amazonLookup = "Achievement04"
				},
				new GameAchievement.GameAchievementPiece {
					unlockLookup = "Hunter II", unlockHint = "Scarf on 1000 Critters.", unlockValue = 1000, crystalGain = 20,
					iOSLookup = "Achievement05", androidLookup = "CgkIvuvu_fEBEAIQBQ", amazonLookup = "Achievement05"
				},
				new GameAchievement.GameAchievementPiece {
					unlockLookup = "Hunter III", unlockHint = "Devour 10000 Critters!", unlockValue = 10000, crystalGain = 30,
					iOSLookup = "Achievement06", androidLookup = "CgkIvuvu_fEBEAIQBg", amazonLookup = "Achievement06"
				}
			}),
			new GameAchievement("MakingFriends", new GameAchievement.GameAchievementPiece[] {
				new GameAchievement.GameAchievementPiece {
					unlockLookup = "Making Friends I", unlockHint = "Collect 3 Species.", unlockValue = 3, crystalGain = 50,
					iOSLookup = "Achievement08", androidLookup = "CgkIvuvu_fEBEAIQCA", amazonLookup = "Achievement08"
				},
				new GameAchievement.GameAchievementPiece {
					unlockLookup = "Making Friends II", unlockHint = "Collect 5 Species.", unlockValue = 5, crystalGain = 100,
					iOSLookup = "Achievement09", androidLookup = "CgkIvuvu_fEBEAIQDg", amazonLookup = "Achievement09"
				},
				new GameAchievement.GameAchievementPiece {
					unlockLookup = "Making Friends III", unlockHint = "Collect 10 Species.", unlockValue = 10, crystalGain = 150,
					iOSLookup = "Achievement10", androidLookup = "CgkIvuvu_fEBEAIQCQ", amazonLookup = "Achievement10"
				}
			}),
			new GameAchievement("LittleTerror", new GameAchievement.GameAchievementPiece[] {
				new GameAchievement.GameAchievementPiece {
					unlockLookup = "Little Terror I", unlockHint = "Destroy 50 bumbling enemies!", unlockValue = 50, crystalGain = 20,
					iOSLookup = "Achievement11", androidLookup = "CgkIvuvu_fEBEAIQCg", amazonLookup = "Achievement11"
				},
				new GameAchievement.GameAchievementPiece {
					unlockLookup = "Little Terror II", unlockHint = "Annihilate 500 meddlesome enemies!", unlockValue = 500, crystalGain = 30,
					iOSLookup = "Achievement12", androidLookup = "CgkIvuvu_fEBEAIQCw", amazonLookup = "Achievement12"
				},
				new GameAchievement.GameAchievementPiece {
					unlockLookup = "Little Terror III", unlockHint = "Obliterate 5000 oafish enemies!", unlockValue = 5000, crystalGain = 50,
					iOSLookup = "Achievement13", androidLookup = "CgkIvuvu_fEBEAIQDA", amazonLookup = "Achievement13"
				}
			})
		};
        // Base of the RecordingPackSize key, which gives the saved key PackSizeRecording.
        PackLeaderBoardID = "PackSize";
	}
		
	/// <summary>
	/// Repeat calls return at once because hasInit is set at the end, so each handler is subscribed
	/// a single time.
	/// </summary>
	public static void Init() {
		if (hasInit) {
			return;
		}
		OnScreenDebug.Log("Social Manager being INIT");

		// listen for session changes so we know when the user has successfully signed in or not
		FacebookManager.sessionOpenedEvent += LoginSucceeded;
		FacebookManager.shareDialogSucceededEvent += ShareSucceeded;
		FacebookManager.loginFailedEvent += LoginFailed;
		FacebookManager.gameDialogFailedEvent += ShareFailed;
		// A failed graph request is handled like a failed login, so it also drops any share that
		// was waiting on the login.
		FacebookManager.graphRequestFailedEvent += LoginFailed;
		FacebookManager.shareDialogFailedEvent += ShareFailed;

        FacebookCombo.init();

        GPGManager.authenticationSucceededEvent += AuthenticationSucceeded;
        GPGManager.authenticationFailedEvent += AuthenticationFailed; 

        if(promptCancel == null)
        {
            promptCancel = delegate ()
            {
                OnScreenDebug.Log("prompt cancelled?");
            };
        }

        EtceteraAndroidManager.promptCancelledEvent += promptCancel;

		// Starts a silent sign-in, whose result arrives through the GPGManager handlers subscribed
		// above.
		GameLogin();

		OnScreenDebug.Log("Social Manager INIT complete?");

		// Hooks the pause callback of the LevelPump object's subscriber, so that AppPause can
		// close out a share.
		LBF_Tools.Subscriber(LBF_Tools.LevelPump.gameObject).Event_OnApplicationPause += AppPause;

		hasInit = true;
	}

    static void AppPause(bool p)
    {
        // Only a resume (p false) is handled. If a share dialog is open, the resume counts as a
        // completed, not canceled, share, and the flag is cleared so later resumes raise nothing.
        if(!p)
        {
            if (shareDialogOpened)
            {
                if (ShareComplete != null)
                    ShareComplete(false);
                shareDialogOpened = false;
            }
        }
    }

	public static void DeviceSignIn(UnityAction OnComplete) {
	}


	#endregion

	/// <summary>
	/// Built from Application.persistentDataPath on first read and cached after that.
	/// </summary>
	public static string ScreenShotFilePath {
		get {
			if (screenShotFilePath == string.Empty) {
				screenShotFilePath = Application.persistentDataPath + "/CachedHulkScreenie.png";
			}
			return screenShotFilePath;
		}
	}

#region Facebook Functions
	/// <summary>
	/// With shareCalled true, the screenshot path is cached so that a successful login goes
	/// straight into PrepareShare. With false, any pending share is cleared.
	/// </summary>
	public static void LoginFacebook(bool shareCalled = false) {
		shareOnLogin = shareCalled;
		cachedFileLoc = shareCalled ? ScreenShotFilePath : string.Empty;
		FacebookCombo.loginWithPublishPermissions(new string[]{ "publish_actions" });
	}

	public static void LoginSucceeded() {
		OnScreenDebug.Log("FACEBOOK Login succeeded");
		// Shares only when the login came from LoginFacebook(true). The flags are then cleared so
		// a later session event does not share again.
		if (shareOnLogin) {
			PrepareShare(cachedFileLoc);
		}


		shareOnLogin = false;
		cachedFileLoc = string.Empty;
	}

	public static void LoginFailed(P31Error error) {
		OnScreenDebug.LogError("FACEBOOK error. Error: " + error.message);

		shareOnLogin = false;
		cachedFileLoc = string.Empty;
	}

	public static void ShareSucceeded(string postID) {
		OnScreenDebug.Log("Share Successful! PostID: " + postID);
        if (ShareComplete != null)
            ShareComplete(false);
	}

	public static void ShareFailed(P31Error error) {
		OnScreenDebug.LogError("Share Failed! Error: " + error.message);
        if (ShareComplete != null)
            ShareComplete(true);
	}

	public static void GameDialogSucceeded(Dictionary<string, object> dict) {
		OnScreenDebug.Log("Game Dialog Successful? This is mostly here to test if this is what's returned after posting an image");
	}

	/// <summary>
	/// A missing file logs and returns without raising ShareComplete for that attempt. Otherwise
	/// the open flag is set before the native call, so AppPause can report completion on resume,
	/// and the updated count is sent to analytics.
	/// </summary>
	public static void PrepareShare(string screenshotFileLocation) {
		if (!File.Exists(screenshotFileLocation)) {
			OnScreenDebug.LogError("there is no screenshot avaialable at path: " + screenshotFileLocation);
			return;
		}

		byte[] pngData = File.ReadAllBytes(screenshotFileLocation);

		shareDialogOpened = true;
        shareSheetOpens++;
        AnalyticsManager.LogEvent("Social Function", "Share Sheet Opens", "Count", shareSheetOpens);
        ShareSheet.Share(ShareTitle, ShareDescription, screenshotFileLocation);
	}

	public static void completionHandler(string error, object result) {
		if (error != null) {
			OnScreenDebug.LogError(error);
			return;
		}
		OnScreenDebug.Log(result.ToString());
	}
#endregion
		
	#region Achievements

	/// <summary>
	/// Persisted under AchievementNotification. GameAchievement's Value setter sets it true
	/// whenever a level threshold is crossed.
	/// </summary>
	public static bool NewAchievement {
		get {
			return SaveData.Get<bool>("AchievementNotification", false);
		}
		set {
			SaveData.Set("AchievementNotification", value);
		}
	}

	public static bool NewMessage {
		get {
			return MessagesScreen.newMessagesAvailable;
		}
	}

	#region New Achievement System

	/// <summary>
	/// Linear search by save name, which GameAchievement builds as the given name plus Achievement,
	/// so Hunter matches HunterAchievement. If nothing matches, the result is null.
	/// </summary>
	public static GameAchievement GetAchievement(string lookup) {
		for (int i = 0; i < Achievements.Length; i++) {
			if (Achievements[i].saveName == lookup + "Achievement") {
				return Achievements[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Gatherer has no entry in the table built by the static constructor, so it comes back null
	/// like any unmatched name.
	/// </summary>
	public static GameAchievement GetAchievement(AchievementEnum enumLookup) {
		string lookup = string.Empty;
		switch (enumLookup)
		{
			case AchievementEnum.InnerBeast:
				lookup = "InnerBeast";
				break;
			case AchievementEnum.Hunter:
				lookup = "Hunter";
				break;
			case AchievementEnum.Gatherer:
				lookup = "Gatherer";
				break;
			case AchievementEnum.MakingFriends:
				lookup = "MakingFriends";
				break;
			case AchievementEnum.LittleTerror:
				lookup = "LittleTerror";
				break;
					
		}
		return GetAchievement(lookup);
	}
		
	public static void UpdateAchievement(string lookup, float percentage) {
		if (percentage >= 100) {
			UnlockAchievement(lookup);
		}
	}
	public static void UnlockAchievement(string lookup) {
		PlayGameServices.unlockAchievement(lookup, true);
	}

    public static bool RecordingPackSize
    {
        get
        {
            return SaveData.Get<bool>(PackLeaderBoardID + "Recording", false);
        }
        set
        {
            SaveData.Set(PackLeaderBoardID + "Recording", value);
        }
    }

	#endregion

	#endregion
		
	#region leaderboards

		
	/// <summary>
	/// Sends the score together with the value SelleTra.GetLevel returns for the player's
	/// experience.
	/// </summary>
	public static void SubmitLeaderBoardScore(string lookup, int score) {
		BrainCloudManager.SubmitLeaderboardScore(lookup, score, SelleTra.GetLevel(PersistantPlayerData.Experience));
	}
	public static void ShowLeaderBoard(string lookup, bool socialBoard) {
		BrainCloudManager.RetrieveLeaderbordData(lookup, socialBoard);
	}

	/// <summary>
	/// Logs a ranked list, where rank is index plus one. It then fills the LeaderboardScreen found
	/// among the canvas's active children; if no such screen is found, the data is only logged. The
	/// social flag picks friend data over global data.
	/// </summary>
	public static void OpenLeaderBoardScreen(LeaderboardEntry[] leaderboard, bool isSocialBoard) {
		string message = "Leaderboard:";
		for (int i = 0; i < leaderboard.Length; i++) {
			message += "\n" + (i + 1) + " - " + leaderboard[i].playerName + ": " + leaderboard[i].score;
		}
		OnScreenDebug.Log(message);

		LeaderboardScreen screen = CanvasController.self.GetComponentInChildren<LeaderboardScreen>(false);
		Debug.Log(screen);
		if (screen) {
			if (!isSocialBoard) {
				screen.ReadInGlobalData(leaderboard);
			}
			else {
				screen.ReadInFriendData(leaderboard);
			}
		}
	}

		
	public static void ShowPlatformAchievements() {
		CanvasController.self.OpenPanel(CanvasController.ScreenType.Achievement);
	}
		
	#endregion
		
	#region Game Center Sign in
	/// <summary>
	/// A silent attempt with no sign-in UI; VisibleLogin is the prompting variant.
	/// </summary>
	public static void GameLogin() {
        PlayGameServices.attemptSilentAuthentication();
		
	}

	public static void VisibleLogin() {
		PlayGameServices.authenticate();
	}

    /// <summary>
    /// Both success overloads and the failure handler call BrainCloudManager.Init, so the backend
    /// starts whether or not sign-in works.
    /// </summary>
    public static void AuthenticationSucceeded()
    {
        OnScreenDebug.Log("GAMELOGIN SUCCEEDED");
		BrainCloudManager.Init();
		// the BrainCloud script will handle what happens now....
    }

    public static void AuthenticationSucceeded(string userID)
	{
		// Stored before the backend starts, so the ID is already set when BrainCloudManager.Init
		// runs.
		IDLookup.UserID = userID;
		OnScreenDebug.Log("GAMELOGIN SUCCEEDED, User ID: " + userID);
        BrainCloudManager.Init();
    }

    public static void AuthenticationFailed(string error)
    {
        OnScreenDebug.LogError("GAMELOGIN FAILED: " + error);
		BrainCloudManager.Init();
    }
    #endregion

	static void serviceNotReadyHandler(string error) {
		OnScreenDebug.LogError("AMAZON service NOT READY: " + error);
		BrainCloudManager.Init();
	}

	/// <summary>
	/// Starts the backend, then runs each queued action once and empties the queue so that none
	/// runs twice.
	/// </summary>
	static void serviceReadyHandler() {
		OnScreenDebug.Log("AMAZON service READY");
		BrainCloudManager.Init();
		if (onReadyQueue.Count > 0) {
			foreach (UnityAction action in onReadyQueue) {
				action();
			}
			onReadyQueue.Clear();
		}
	}
}
