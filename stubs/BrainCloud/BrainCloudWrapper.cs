// Stand-in for BrainCloudWrapper (brainCloud client for Unity): authentication through the in-process stand-in server.
using BrainCloud;
using UnityEngine;

public class BrainCloudWrapper
{
	public static string PREFS_ANONYMOUS_ID = "brainCloud.anonymousId";

	static BrainCloudWrapper instance;
	public static BrainCloudWrapper Instance { get { return GetInstance(); } }
	public static BrainCloudWrapper GetInstance() { return instance ?? (instance = new BrainCloudWrapper()); }
	public static void Initialize() { GetInstance(); }

	public BrainCloudClient Client { get { return BrainCloudClient.Instance; } }

	/// <summary>The anonymous id is made once and kept in PlayerPrefs, as the wrapper does.</summary>
	public void AuthenticateAnonymous(SuccessCallback success, FailureCallback failure)
	{
		string id = PlayerPrefs.GetString(PREFS_ANONYMOUS_ID, string.Empty);
		if (id == string.Empty) {
			id = Server.NewId("anonymous");
			PlayerPrefs.SetString(PREFS_ANONYMOUS_ID, id);
		}
		Server.Authenticate("Anonymous", id, string.Empty, true, success, failure);
	}

	public void AuthenticateUniversal(string userId, string password, bool forceCreate, SuccessCallback success, FailureCallback failure)
	{
		Server.Authenticate("Universal", userId, password, forceCreate, success, failure);
	}
}
