/*
 * Connects the game to brainCloud and to Android push and local notifications. Init wires the GCM
 * callbacks, initializes brainCloud and logs in anonymously, registers for push, and schedules
 * timed local notifications, which are rescheduled whenever the app resumes. Account methods
 * attach Facebook, Google or generated universal credentials, which persist through SaveData along
 * with notification flags and scheduled ids. Incoming local notifications are matched to
 * NotificationTemplates by lookup to grant gems and to change which reminders get scheduled next.
 * Leaderboard, message and profanity results are parsed by MiniJSON's async parser in coroutines
 * on DORBEDEX_Tools.LevelPump and handed to UI screens.
 */
using Prime31;
using MiniJSON;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Events;
using BrainCloud;
using BrainCloud.Common;
using BrainCloud.LitJson;
using System;

public class BrainCloudManager : MonoBehaviour {
    /// <summary>
    /// AddAccountToProfile only handles Facebook and GooglePlay; the other values fall through its
    /// switch and do nothing.
    /// </summary>
    public enum AccountType
    {
        Facebook,
        Twitter,
        GooglePlay,
        iOS
    };
    //here's where all the notifications live for easy editing, rescheduling, or updating. only work for the android build
    public static List<NotificationData> NotificationTemplates = new List<NotificationData>
    {
        new NotificationData("ReturnInitial",   "Your Pack is Lost!",   "Your Pack is Lost!",               "Your Pack is relying on you! Come back now for 250 Gems!", 250,    72),
        new NotificationData("ReturnRepeat",    "Your Pack is Lost!",   "Your Pack is Lost!",               "Your Pack is relying on you! Come back now for 25 Gems!",   25,    72),
        new NotificationData("CheckUp",         "Discover New Characters!",    "Discover New Characters!",         "Have you collected any new species yet?",                    0,    48),
        new NotificationData("PleaseBuyStuff",  "Discover New Species!",       "Discover New Species!",            "Collect new species and play in their worlds! Here's 250 gems to get you started!",                    250,    168)
    }; 
    
    /// <summary>
    /// Keys read from the GCM message bundle; when a title, subtitle or ticker key is absent, the
    /// message value is used in its place.
    /// </summary>
    private static string TitleKey = "title";
    private static string SubtitleKey = "subtitle";
    private static string TickerKey = "tickerText";
    private static string MessageKey = "message";

    /// <summary>
    /// Lowercase fragments that DoProfanityCheck matches as substrings, read through the cached
    /// copy in SimpleBlockList.
    /// </summary>
    static List<string> fullBlockStringFragments = new List<string>()
    {
        "fuck",
        "shit",
        "cock",
        "fag",
        "faggot",
        "pussy",
        "bitch",
        "cunt",
        "goddamn",
        "damn"
    };
    /// <summary>
    /// Built on the first read of SimpleBlockList and kept from then on, so later edits to
    /// fullBlockStringFragments are not seen.
    /// </summary>
    static string[] cachedSBlockList = null;

    #region Private Storage
    /// <summary>
    /// Universal-identity credentials persisted in SaveData. They stay empty until
    /// GenerateBCcredentials runs, and AttemptAuthentication picks universal login when UserID is
    /// non-empty.
    /// </summary>
    private static string UserID { get{ return SaveData.Get("BCID", string.Empty); } set{ SaveData.Set("BCID", value); } }
    private static string UserPW { get { return SaveData.Get("BCPW", string.Empty); } set { SaveData.Set("BCPW", value); } }
    /// <summary>
    /// Reading returns the locally saved name. Assigning sends the name to brainCloud first and
    /// only stores it in the success callback, so the getter keeps returning the old name until the
    /// server replies, and a failed call leaves it unchanged.
    /// </summary>
    public static string UserName { 
        get{ return SaveData.Get("BCName", string.Empty); } 
        set
        { 
            BrainCloudClient.Instance.PlayerStateService.UpdatePlayerName(
                value,
                delegate (string json, object cbObject)
                {
                    // This runs before the SaveData write below, so UserName here is still the
                    // previous name; an empty previous name means this is the first name ever set.
                    if (UserName == string.Empty)
                    {
                        if (NameEntryScreen.firstOpen)
                        {
                            AnalyticsManager.LogEvent("Name Set", "Set On First Prompt", "User Data", 1);
                            NameEntryScreen.firstOpen = false;
                        }
                        else
                        {
                            AnalyticsManager.LogEvent("Name Set", "Set After First Prompt", "User Data", 1);
                        }
                    }
                    else
                    {
                        AnalyticsManager.LogEvent("Name Set", "Changed", "User Data", 1);
                    }
                    SaveData.Set("BCName", value);
                    OnScreenDebug.Log("Updated name to: " + value);

                    // Pack size recording is on only while a non-empty name is stored.
                    SocialManager.RecordingPackSize = (value != string.Empty);

                    LeaderboardScreen.RefreshBoard();
                },
                FailureCallback
            ); 
        } 
    }
    //aims to see if we need to BrainCloud register or have a user
    public static bool LoggedIn { get { return BrainCloudWrapper.Instance.Client.Authenticated; } }
    /// <summary>
    /// Persisted flags that drive RefreshTimedNotifications and RecieveNotification;
    /// PleasePurchaseAvailable defaults to true and the others to false.
    /// </summary>
    private static bool RegisteredForPush { get { return SaveData.Get("BCRegister", false); } set { SaveData.Set("BCRegister", value); } }
    public static bool rewardedFirstReturn { get { return SaveData.Get("ReturnInitialUsed", false); } set { SaveData.Set("ReturnInitialUsed", value); } }
    public static bool hasScheduledCheck { get { return SaveData.Get("ScheduledInitialCheckUp", false); } set { SaveData.Set("ScheduledInitialCheckUp", value); } }
    public static bool scoutCheckAvailable { get { return SaveData.Get("ScoutCheckUpAvailable", false); } set { SaveData.Set("ScoutCheckUpAvailable", value); } }
    public static bool f2pBaitAvailable { get { return SaveData.Get("PleasePurchaseAvailable", true); } set { SaveData.Set("PleasePurchaseAvailable", value); } }
    #endregion

    /// <summary>
    /// Set at the end of Init so repeated calls return early instead of adding duplicate GCM and
    /// event handlers.
    /// </summary>
    public static bool hasInit = false;
    /// <summary>
    /// Hour-of-day window, 10 to 17, that RefreshNotifcation moves scheduled notifications into.
    /// </summary>
    private static float EarlyLimit = 10;
    private static float LateLimit = 17;

    /// <summary>
    /// Wires the GCM error, message and registration callbacks, initializes brainCloud and logs in
    /// anonymously, then hooks app resume and local-notification receipt before scheduling the
    /// timed notifications.
    /// </summary>
    public static void Init()
    {
        if (hasInit == true)
        { return; }

        //setup push notifications
        GCM.Initialize();

        // listen for any errors that GCM might encounter
        GCM.SetErrorCallback( ( errorMessage ) => {
            OnScreenDebug.LogError( "GCM Error: " + errorMessage );
        } );


        // GCM sends a Dictionary<string,object> so we can get a full list of the
        // data sent with the push. You can also get the raw notification back by hooking into the
        // etceteraManager.notificationReceivedEvent
        GCM.SetMessageCallback( bundle => {
            // Each field starts empty and falls back to the message value when its own key is
            // missing; for example, a bundle holding only message uses that text for title,
            // subtitle and ticker.
            string title = string.Empty;
            string subtitle = string.Empty;
            string ticker = string.Empty;
            bool hasMessage = bundle.ContainsKey( MessageKey );

            if ( bundle.ContainsKey( TitleKey ))
            {
                title = bundle[TitleKey].ToString();
            }
            else if ( hasMessage )
            {
                title = bundle[MessageKey].ToString();
            }
            if ( bundle.ContainsKey( SubtitleKey ) )
            {
                subtitle = bundle[SubtitleKey].ToString();
            }
            else if (hasMessage)
            {
                subtitle = bundle[MessageKey].ToString();
            }
            if ( bundle.ContainsKey( TickerKey ) )
            {
                ticker = bundle[TickerKey].ToString();
            }
            else if (hasMessage)
            {
                ticker = bundle[MessageKey].ToString();
            }

            // A delay of 0 shows the push contents at once as a local notification.
            EtceteraAndroid.scheduleNotification( new AndroidNotificationConfiguration( 0, title, subtitle, ticker ) );
        } );


        // GCM is a fully token based system. You get a registration Id after registering the device and GCM.registrationId will contain
        // the value if you ever need it later
        GCM.SetRegisteredCallback( ( registrationId ) => {
            OnScreenDebug.Log( "Registering Notifications for " + registrationId );
            // Hands the GCM registration id to brainCloud so that server pushes can reach this
            // device.
            BrainCloudClient.Instance.PushNotificationService.RegisterPushNotificationDeviceToken( Platform.GooglePlayAndroid, registrationId, SuccesCallback, FailureCallback, null );
        } );

        OnScreenDebug.Log("INITING BrainCloud");

        BrainCloudWrapper.Initialize();

        // Anonymous login runs on each Init; stored universal credentials are only used by
        // AttemptAuthentication.
        BrainCloudWrapper.GetInstance().AuthenticateAnonymous(SuccesCallback, FailureCallback);

        // Registration is requested at most once per install, because RegisterForPushNotifications
        // persists the flag right after asking GCM.
        if(RegisteredForPush == false)
        {
            RegisterForPushNotifications();
        }

        // On resume, the timed notifications are rescheduled relative to the current time.
        DORBEDEX_Tools.Subscriber(DORBEDEX_Tools.LevelPump.gameObject).Event_OnApplicationPause += delegate(bool paused)
        {
            if (paused == false)
            {
                RefreshTimedNotifications();
            }
        };

        // the notificationReceivedEvent wil get fired any time a notification is received to any activity while the app is running
        EtceteraAndroidManager.notificationReceivedEvent += ( notification ) => {
            // Empty strings are ignored. A non-empty string is treated as a lookup and matched
            // against NotificationTemplates, which is the value RefreshNotifcation stores in
            // extraData.
            if (notification != string.Empty)
            {
                RecieveNotification(notification);
                OnScreenDebug.Log("Recieved Notification? " + notification);
            }
        };

        // Also schedules at startup, since the pause handler only fires on later resumes.
        RefreshTimedNotifications();
        OnScreenDebug.Log("BrainCloud Init Complete?");
        hasInit = true;
    }
    #region Account/Profile Stuff
    /// <summary>
    /// Attaches an external identity to the current brainCloud profile and, where needed, creates
    /// universal credentials from that account's id so later launches can log in with them.
    /// </summary>
    public static void AddAccountToProfile(AccountType type)
    {
        BrainCloudClient client = BrainCloudWrapper.Instance.Client;
        switch(type)
        {
            case AccountType.Facebook:
                // getMe is asynchronous, so the identity attach and the credential generation
                // happen in its callback, after this method has returned.
                Facebook.instance.getMe((string res, FacebookMeResult deets) =>
                {
                    client.IdentityService.AttachFacebookIdentity(deets.id, FacebookCombo.getAccessToken(), SuccesCallback, FailureCallback);

                    // Credentials are generated from the Facebook email only when no universal id
                    // exists yet.
                    if(UserID == string.Empty)
                    {
                        GenerateBCcredentials(deets.email);
                    }
                });
                break;
            case AccountType.GooglePlay:
                client.IdentityService.AttachGoogleIdentity(PlayGameServices.getLocalPlayerInfo().playerId, PlayGameServices.getAuthToken("oauth2:profile"), SuccesCallback, FailureCallback);
                // Unlike the Facebook path, this runs synchronously and replaces any stored
                // credentials with the Play player id and a new password.
                GenerateBCcredentials(PlayGameServices.getLocalPlayerInfo().playerId);
                break;
        }
    } 
    public static void AuthenticateThroughProfile(AccountType type, string userID, string userPasscode = "")
    {
    }

    /// <summary>
    /// Picks a login path in this order: stored universal credentials, then a signed-in Play Games
    /// account, then a valid Facebook session, and finally anonymous login.
    /// </summary>
    public static void AttemptAuthentication()
    {
        if (UserID != string.Empty)
        {
            BrainCloudWrapper.GetInstance().AuthenticateUniversal(UserID, UserPW, false, SuccesCallback, FailureCallback);
            return;
        }

        //no casual ID, check if they're logged in on any of the accounts
        if (PlayGameServices.isSignedIn())
        {
            // On the Google path, AddAccountToProfile stores new credentials synchronously, so the
            // universal login below uses the Play player id and the freshly generated password.
            BrainCloudManager.AddAccountToProfile(AccountType.GooglePlay);
            BrainCloudWrapper.GetInstance().AuthenticateUniversal(UserID, UserPW, false, SuccesCallback, FailureCallback);
            return;
        }

        if (FacebookCombo.isSessionValid())
        {
            BrainCloudManager.AddAccountToProfile(AccountType.Facebook);
            BrainCloudWrapper.GetInstance().AuthenticateUniversal(UserID, UserPW, false, SuccesCallback, FailureCallback);
            return;
        }

        BrainCloudWrapper.GetInstance().AuthenticateAnonymous(SuccesCallback, FailureCallback);
    }

    /// <summary>
    /// Pushes a serialized save blob as the player's SaveData attribute; calls made while not
    /// authenticated are dropped, not queued.
    /// </summary>
    public static void UpdateSaveData(string jsonData)
    {
        if(BrainCloudWrapper.Instance.Client.Authenticated)
        {
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                { "SaveData", jsonData }
            };
            BrainCloudWrapper.Instance.Client.PlayerStateService.UpdateAttributes(MiniJSON.Json.Serialize(data), false, SuccesCallback, FailureCallback);
            OnScreenDebug.Log("Data pushed to Cloud");
        }
    }
    /// <summary>
    /// Requests the player attributes; the private overload below handles the reply.
    /// </summary>
    public static void LoadInSaveData()
    {
        BrainCloudWrapper.Instance.Client.PlayerStateService.GetAttributes(LoadInSaveData, FailureCallback);
    }
    private static void LoadInSaveData(string json, object cbObject)
    {
        // Walks data.attributes of the reply; if any of these nested objects is absent, the
        // as-cast yields null and the next index throws.
        Dictionary<string, object> valuesFromCloud = ((MiniJSON.Json.Deserialize(json) as Dictionary<string, object>)["data"] as Dictionary<string, object>)["attributes"] as Dictionary<string, object>;

        // Local save data is replaced only when the cloud sets OverrideDeviceData and its text
        // form is exactly "true"; otherwise the cloud copy is ignored.
        if (valuesFromCloud.ContainsKey("OverrideDeviceData") && valuesFromCloud["OverrideDeviceData"].ToString() == "true")
        {
            SaveData.OverrideSaveData(valuesFromCloud["SaveData"].ToString());
        }
    }

    /// <summary>
    /// The 16 random bytes become 32 hex characters: BitConverter gives pairs joined by dashes,
    /// such as 0A-FF-..., and the dashes are stripped. The id and password are saved locally before
    /// the attach call, so they persist even if brainCloud rejects it.
    /// </summary>
    public static void GenerateBCcredentials(string userID)
    {

        UserID = userID;
        byte[] pwBytes = new byte[16];
        new RNGCryptoServiceProvider().GetBytes(pwBytes);
        UserPW = BitConverter.ToString(pwBytes).Replace("-", string.Empty);
        BrainCloudClient.Instance.IdentityService.AttachUniversalIdentity(UserID, UserPW, SuccesCallback, FailureCallback);
    }

    public static void RetrieveIdentiesToAddFacebook(string json, object cbObject) {
        DORBEDEX_Tools.LevelPump.StartCoroutine(MiniJSON.Json.AsyncParser.BeginParse(json, delegate (object hash)
        {
            IDictionary meta = hash as IDictionary;
            if (meta.Contains("data") && (meta["data"] as IDictionary).Contains("identities") && ((meta["data"] as IDictionary)["identities"] as IDictionary).Contains("facebook"))
            {
                return;
            }
        }, 2.0f));
    }
    /// <summary>
    /// Callback for an identities query. It attaches the Play Games identity only when the reply
    /// lists identities and none of them is google, then creates universal credentials if none
    /// exist yet.
    /// </summary>
    public static void RetrieveIdentiesToAddGoogle(string json, object cbObject)
    {
        DORBEDEX_Tools.LevelPump.StartCoroutine(MiniJSON.Json.AsyncParser.BeginParse(json, delegate (object hash)
        {
            IDictionary meta = hash as IDictionary;
            if (meta.Contains("data") && (meta["data"] as IDictionary).Contains("identities"))
            {
                if (((meta["data"] as IDictionary)["identities"] as IDictionary).Contains("google"))
                {
                    return;
                }
                BrainCloudWrapper.GetInstance().Client.IdentityService.AttachGoogleIdentity(PlayGameServices.getLocalPlayerInfo().playerId, PlayGameServices.getAuthToken("oauth2:profile"), SuccesCallback, FailureCallback);
                if (UserID == string.Empty)
                {
                    GenerateBCcredentials(PlayGameServices.getLocalPlayerInfo().playerId);
                }
            }
        }, 2.0f));
    }

    #endregion

    #region Notifications!

    /// <summary>
    /// Walks every template and reschedules it when its flag allows. Because RefreshNotifcation
    /// cancels the old id first, each call restarts the countdown from now, so a player who keeps
    /// returning keeps pushing the return reminders forward.
    /// </summary>
    public static void RefreshTimedNotifications()
    {
        EtceteraAndroid.checkForNotifications();
        for (int i = 0; i < NotificationTemplates.Count; i++)
        {
            NotificationData notify = NotificationTemplates[i];
            switch(notify.lookup)
            {
                // The first return reminder is used until its reward is claimed; after that,
                // ReturnRepeat takes over.
                case "ReturnInitial":
                    if (!rewardedFirstReturn)
                    {
                        RefreshNotifcation(notify);
                    }
                    break;
                case "ReturnRepeat":
                    if (rewardedFirstReturn)
                    {
                        RefreshNotifcation(notify);
                    }
                    break;
                case "ScoutCheckUp":
                    // One-off entries are scheduled only when no id is stored, so resuming the app
                    // does not push them back.
                    if (scoutCheckAvailable && notify.regID == -1)
                    {
                        RefreshNotifcation(notify);
                    }
                    break;
                case "CheckUp":
                    if (!hasScheduledCheck && notify.regID == -1)
                    {
                        RefreshNotifcation(notify);
                    }
                    break;
                case "PleaseBuyStuff":
                    if (f2pBaitAvailable && notify.regID == -1)
                    {
                        RefreshNotifcation(notify);
                    }
                    break;
                // Lookups without a case of their own are rescheduled on every refresh.
                default:
                    RefreshNotifcation(notify);
                    break;
            }
        }
    }
    /// <summary>
    /// Replaces any scheduled instance of the template with one that fires hoursTilUse from now,
    /// moved into the 10 to 17 window, and stores the new id in SaveData through regID.
    /// </summary>
    public static void RefreshNotifcation(NotificationData notification)
    {
        Debug.Log("Refreshing notification: " + notification.lookup);
        if (notification.regID != -1)
        {
            EtceteraAndroid.cancelNotification(notification.regID);
        }

        DateTime targetTime = DateTime.Now.AddHours(notification.hoursTilUse);
        // Holds hours; it is turned into seconds when the configuration is built.
        float minsTilUsePrecise = notification.hoursTilUse;
        //now since we're going to use hours away, we have to check if the late or early limits are hit
        if (targetTime.Hour < EarlyLimit)
        {
            // Minutes are kept: a target at 03:40 gets 10 - 3 = 7 more hours and lands at 10:40.
            minsTilUsePrecise += (EarlyLimit - targetTime.Hour);
        }
        else if (targetTime.Hour > LateLimit)
        {
            // A target at 20:00 gets 24 - 20 + 10 = 14 more hours and lands at 10:00 the next day;
            // 72 hours from 20:00 therefore becomes 86 hours, or 309600 seconds. Hour 17 itself is
            // kept, so the latest delivery time is 17:59.
            minsTilUsePrecise += (24 - targetTime.Hour + EarlyLimit);
        }
        AndroidNotificationConfiguration notificationconfig = new AndroidNotificationConfiguration((long)(minsTilUsePrecise * 60 * 60), notification.title, notification.descriptionText, notification.tickerText);
        // The lookup travels with the notification so RecieveNotification can identify it when it
        // is received.
        notificationconfig.extraData = notification.lookup;
        notification.regID = EtceteraAndroid.scheduleNotification(notificationconfig);
        OnScreenDebug.Log("Scheduled notification: " + notification.lookup + " to fire in " + (long)(notification.hoursTilUse * 60 * 60) + " seconds");
    }

    /// <summary>
    /// Credits gems and advances the notification state for each template whose lookup matches; a
    /// lookup that matches nothing only logs the analytics event.
    /// </summary>
    public static void RecieveNotification(string lookup)
    {
        //see if we can find out which one it was
        for (int i = 0; i < NotificationTemplates.Count; i++)
        {
            NotificationData notification = NotificationTemplates[i];
            if (notification.lookup == lookup)
            {
                if(notification.gemReward > 0)
                {
                    // Gems build up in LevelSelectScreen.notificationRewards rather than being
                    // granted here.
                    LevelSelectScreen.notificationRewards.crystalsToReward += notification.gemReward;
                }
                switch (notification.lookup)
                {
                    case "ReturnInitial":
                        rewardedFirstReturn = true;
                        DeregisterNotification(notification.lookup);
                        // Index 1 is ReturnRepeat only because of list order, so reordering
                        // NotificationTemplates changes which reminder follows the first return.
                        RefreshNotifcation(NotificationTemplates[1]);
                        break;
                    case "ScoutCheckUp":
                        // Clearing the availability flag stops RefreshTimedNotifications from
                        // scheduling this one again.
                        scoutCheckAvailable = false;
                        DeregisterNotification(notification.lookup);
                        break;
                    case "PleaseBuyStuff":
                        f2pBaitAvailable = false;
                        DeregisterNotification(notification.lookup);
                        break;
                    // ReturnRepeat keeps its state here, so the next refresh schedules it again.
                    default:
                        break;
                }
            }
        }
        AnalyticsManager.LogEvent("Push Notification", lookup + " Recieved", "Retention");
    }

    /// <summary>
    /// The flag is persisted right after registration is requested, before GCM reports success, so
    /// Init does not retry on later launches even if registration fails.
    /// </summary>
    public static void RegisterForPushNotifications()
    {
        GCM.Register(new string[] { "YOUR_GCM_SENDER_ID" });
        RegisteredForPush = true;
    }

    /// <summary>
    /// Cancels any scheduled instance of each template with this lookup and marks it unscheduled
    /// with -1.
    /// </summary>
    static void DeregisterNotification(string lookup)
    {
        for (int i = 0; i < NotificationTemplates.Count; i++)
        {
            if (NotificationTemplates[i].lookup == lookup)
            {
                if (NotificationTemplates[i].regID != -1)
                {
                    EtceteraAndroid.cancelNotification(NotificationTemplates[i].regID);
                }
                NotificationTemplates[i].regID = -1;
            }
        }
    }
    #endregion

    #region LeaderBoards
    /// <summary>
    /// The level goes into the score's extra JSON as {"level": n}, which the retrieval callbacks
    /// read back into LeaderboardEntry.level.
    /// </summary>
    public static void SubmitLeaderboardScore(string lookup, int score, int level)
    {
        Debug.Log("Sumbitting score " + score + " with level " + level + " to board " + lookup);
        BrainCloudWrapper.Instance.Client.SocialLeaderboardService.PostScoreToLeaderboard(lookup, score, "{ \"level\": " + level + "}", SuccesCallback, FailureCallback);
    }

    /// <summary>
    /// Social boards return the friends view through SocialLeaderboardRetrieved; global boards
    /// fetch rows 0 to 200, highest first, through GlobalLeaderboardRetrieved.
    /// </summary>
    public static void RetrieveLeaderbordData(string lookup, bool socialBoard)
    {
        if(socialBoard)
        {
            BrainCloudWrapper.Instance.Client.SocialLeaderboardService.GetSocialLeaderboard(lookup, true, SocialLeaderboardRetrieved, FailureCallback);
        }
        else
        {
            BrainCloudWrapper.Instance.Client.SocialLeaderboardService.GetGlobalLeaderboardPage(lookup, BrainCloudSocialLeaderboard.SortOrder.HIGH_TO_LOW, 0, 200, false, GlobalLeaderboardRetrieved, FailureCallback);
        }
    }

    /// <summary>
    /// Parses the global page with MiniJSON's async parser in a coroutine and opens the leaderboard
    /// screen in non-social mode.
    /// </summary>
    public static void GlobalLeaderboardRetrieved(string json, object cbObject)
    {
        OnScreenDebug.Log("GlobalLeaderBoard Data Retrieved: " + json + "\n");

        //still not in the case where everything was fully parsed
        DORBEDEX_Tools.LevelPump.StartCoroutine(MiniJSON.Json.AsyncParser.BeginParse(json, delegate (object hash)
        {
            OnScreenDebug.Log("LeaderBoard Data Parsed");

            IDictionary dict = (IDictionary)hash;
            //first we get the bundle of data without restraint
            if (dict.Contains("data") && ((IDictionary)dict["data"]).Contains("leaderboard"))
            {
                //we set some temp arrays to hold first the list of leaders, secondly freidns
                //he re's where we can restrict it if we want to just have global names, but right now GLOBAL should give you the same info
                List<object> globalLeaderBoard = ((IDictionary)dict["data"])["leaderboard"] as List<object>;

                List<LeaderboardEntry> globalEntries = new List<LeaderboardEntry>();

                OnScreenDebug.Log("LeaderBoard Data Prepared: " + globalLeaderBoard?.Count + " entries");


                if (globalLeaderBoard != null)
                {
                    for (int i = 0; i < globalLeaderBoard.Count; i++)
                    {
                        IDictionary leader = (IDictionary)globalLeaderBoard[i];
                        LeaderboardEntry entry = new LeaderboardEntry();
                        // A row with name and score is added as it is. A row without them is kept
                        // only when its playerId equals the stored anonymous id, and it is shown
                        // as You; other rows are dropped. Int64.Parse throws on a non-numeric
                        // score, and a level that fails to parse stays 0.
                        if (leader.Contains("name") && leader.Contains("score"))
                        {
                            entry.playerName = leader["name"].ToString();
                            entry.score = Int64.Parse(leader["score"].ToString());
                            if (leader.Contains("data") && leader["data"] != null)
                            {
                                IDictionary data = (IDictionary)leader["data"];
                                Int32.TryParse(data["level"].ToString(), out entry.level);
                            }
                            globalEntries.Add(entry);
                        }
                        else if (leader.Contains("playerId") && leader["playerId"].ToString() == PlayerPrefs.GetString(BrainCloudWrapper.PREFS_ANONYMOUS_ID))
                        {
                            entry.playerName = "You";
                            entry.score = Int64.Parse(leader["score"].ToString());
                            globalEntries.Add(entry);

                        }
                    }
                    SocialManager.OpenLeaderBoardScreen(globalEntries.ToArray(), false);
                }
                else
                {
                    OnScreenDebug.LogError("no leaderboard data? Ya mighta screwed up with this wierd ass coding Robin");
                }
            }

        }, 2.0f));
    }

    /// <summary>
    /// Unlike the global handler, this adds every social row; name, score and level are left unset
    /// when they are absent.
    /// </summary>
    static void SocialLeaderboardRetrieved(string json, object cbObject)
    {
        OnScreenDebug.Log("SocialLeaderBoard Data Retrieved: " + json + "\n");

        //still not in the case where everything was fully parsed
        DORBEDEX_Tools.LevelPump.StartCoroutine(MiniJSON.Json.AsyncParser.BeginParse(json, delegate (object hash)
        {
            IDictionary dict = (IDictionary)hash;
            //first we get the bundle of data without restraint
            if (dict.Contains("data") && ((IDictionary)dict["data"]).Contains("social_leaderboard"))
            {
                List<object> socialBoard = ((IDictionary)dict["data"])["social_leaderboard"] as List<object>;
                List<LeaderboardEntry> leadersList = new List<LeaderboardEntry>();
                if (socialBoard != null)
                {
                    for (int i = 0; i < socialBoard.Count; i++)
                    {
                        IDictionary leader = (IDictionary)socialBoard[i];
                        LeaderboardEntry entry = new LeaderboardEntry();
                        if (leader.Contains("playerName"))
                        {
                            entry.playerName = leader["playerName"].ToString();
                        }

                        if (leader.Contains("score"))
                        {
                            entry.score = Int64.Parse(leader["score"].ToString());
                        }
                        if (leader.Contains("data") && leader["data"] != null)
                        {
                            IDictionary data = (IDictionary)leader["data"];
                            Int32.TryParse(data["level"].ToString(), out entry.level);
                        }
                        leadersList.Add(entry);

                    }
                    SocialManager.OpenLeaderBoardScreen(leadersList.ToArray(), true);
                }
                else
                {
                    OnScreenDebug.LogError("no leaderboard data? Ya mighta screwed up with this wierd ass coding Robin");
                }
            }

        }, 2.0f));
    }
    #endregion

    #region Environment Interactions
    //here's where we get crap FROM braincloud. that is... storage & notifications
    public static void GetMessages()
    {
        // Requests up to 100 global entities of type newsmessage, sorted by updatedAt with the
        // oldest first.
        string context = "{ \"entityType\" : \"newsmessage\" }";
        string sort = "{ \"updatedAt\" : 1 }";

        BrainCloudWrapper.Instance.Client.GlobalEntityService.GetList(context, sort, 100, MessageSuccessCallback, FailureCallback);
    }

    /// <summary>
    /// Builds a MessageStructure from each entity's data object, copying only the keys that are
    /// present and taking notificationID from entityId, then hands the array to MessagesScreen.
    /// Entities whose data is not an object are skipped.
    /// </summary>
    public static void MessageSuccessCallback(string json, object cbObject)
    {
        UnityEngine.Debug.Log("Message Recieved: " + json);
        DORBEDEX_Tools.LevelPump.StartCoroutine(MiniJSON.Json.AsyncParser.BeginParse(json, delegate (object hash)
        {
            IDictionary dict = (hash as IDictionary);
            if(dict.Contains("data"))
            {
                dict = (dict["data"] as IDictionary);
                if (dict.Contains("entityList"))
                {
                    List<object> messageList = dict["entityList"] as List<object>;

                    List<MessageStructure> messages = new List<MessageStructure>();
                    foreach(object message in messageList)
                    {
                        // dict is reused here, so from this line on it refers to the entity's data
                        // and no longer to the response.
                        dict = ((message as IDictionary)["data"] as IDictionary);
                        if (dict != null)
                        {
                            MessageStructure entry = new MessageStructure();
                            if (dict.Contains("title"))
                            {
                                entry.title = dict["title"].ToString();
                            }
                            if (dict.Contains("message"))
                            {
                                entry.message = dict["message"].ToString();
                            }
                            if (dict.Contains("url"))
                            {
                                entry.url = dict["url"].ToString();
                            }
                            if (dict.Contains("urltext"))
                            {
                                entry.urlText = dict["urltext"].ToString();
                            }
                            if (dict.Contains("iconlocation"))
                            {
                                entry.iconLocation = dict["iconlocation"].ToString();
                            }
                            if ((message as IDictionary).Contains("entityId"))
                            {
                                UnityEngine.Debug.Log("entityId:" + (message as IDictionary)["entityId"].ToString());
                                entry.notificationID = (message as IDictionary)["entityId"].ToString();
                            }
                            messages.Add(entry);
                        }
                    }
                    MessagesScreen.LoadInMessages(messages.ToArray());
                }
            }

        }, 2.0f));
    }
    #endregion

    #region Profanity Filter
    /// <summary>
    /// Copies the fragment list into an array on first access and returns that same array
    /// afterwards.
    /// </summary>
    public static string[] SimpleBlockList
    {
        get
        {
            if (cachedSBlockList == null)
            {
                cachedSBlockList = new string[fullBlockStringFragments.Count];
                int index = 0;
                for (int i = 0; i < fullBlockStringFragments.Count; i++)
                {
                    cachedSBlockList[index] = fullBlockStringFragments[i];
                    index++;
                }
            }
            return cachedSBlockList;
        }
    }

    /// <summary>
    /// Counts the fragments found anywhere in the lowercased text, including inside longer words,
    /// then wraps the count in a JSON reply shaped like a brainCloud response so
    /// ProfanityCheckReturn can read it the same way. Each fragment counts once however often it
    /// appears, and overlapping fragments each add to the count.
    /// </summary>
    public static void DoProfanityCheck(string s, UnityAction<bool> onComplete, UnityAction onFailure)
    {
        int foundProfanties = 0;
        string line = s.ToLower();
        for (int i = 0; i < SimpleBlockList.Length; i++)
        {
            if (line.Contains(SimpleBlockList[i]))
            {
                foundProfanties++;
            }
        }
        // The count is written as a JSON string and parsed back with TryParse.
        string dictae = "{\"status\" : 200, \"data\" : { \"foundCount\": \"" + foundProfanties + "\" } }";
        ProfanityCheckReturn(dictae, null, onComplete);
    }

    /// <summary>
    /// Passes the result through the async parser, so completeAction fires in a later coroutine
    /// step and not during DoProfanityCheck. It receives true when zero fragments were found, and
    /// also true when the count is missing or cannot be parsed.
    /// </summary>
    static void ProfanityCheckReturn(string json, object cbObject, UnityAction<bool> completeAction)
    {
        BrainCloudManager.SuccesCallback(json, cbObject);
        DORBEDEX_Tools.LevelPump.StartCoroutine(MiniJSON.Json.AsyncParser.BeginParse(json, delegate (object hash)
        {
            IDictionary dict = (hash as IDictionary);
            if (dict.Contains("data"))
            {
                dict = (dict["data"] as IDictionary);
                if (dict.Contains("foundCount"))
                {
                    int foundWords = 0;
                    if (Int32.TryParse(dict["foundCount"].ToString(), out foundWords))
                    {
                        completeAction.Invoke(foundWords == 0);
                        return;
                    }
                }
            }
            completeAction.Invoke(true);
            return;
        }, 2.0f));
    }

    #endregion

    #region Callback Handlers
    /// <summary>
    /// Shared success handler for brainCloud calls; it only logs.
    /// </summary>
    public static void SuccesCallback(string json, object cbObject)
    {
        OnScreenDebug.Log("BC call Success: " + json);
    }

    /// <summary>
    /// Shared failure handler; it logs the response body and ignores the status and reason codes.
    /// </summary>
    public static void FailureCallback(int statusCode, int reasonCode, string json, object cbObject)
    {
        OnScreenDebug.LogError("BC call Failure?! " + json);
    }
    #endregion
}
/// <summary>
/// One local notification template. Its scheduled id is persisted under lookup + NotID, so
/// templates that share a lookup also share that id.
/// </summary>
public class NotificationData{
    public string lookup;
    public string title;
    public string tickerText;
    public string descriptionText;
    public int gemReward;
    public float hoursTilUse;
    /// <summary>
    /// Reads and writes SaveData on every access, so the id survives restarts; -1 means nothing is
    /// scheduled.
    /// </summary>
    public int regID { get { return SaveData.Get(lookup + "NotID", -1); } set { SaveData.Set(lookup + "NotID", value); } }
    /// <summary>
    /// devTitle becomes lookup, name the title, popupText the ticker text and description the body;
    /// reward is the gems credited on receipt and hoursTilNotify the base delay before the
    /// time-window adjustment.
    /// </summary>
    public NotificationData(string devTitle, string name, string popupText, string description, int reward, float hoursTilNotify)
    {
        lookup = devTitle;
        title = name;
        tickerText = popupText;
        descriptionText = description;
        gemReward = reward;
        hoursTilUse = hoursTilNotify;
    }
}
