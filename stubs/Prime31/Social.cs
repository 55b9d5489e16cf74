// Stand-in for the Prime31 social plugins (Facebook, FacebookCombo, FacebookManager, Play Game Services, GPGManager): never signed in; every sign-in ends through its failure event.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public class P31Error
	{
		public string message;
	}

	public class FacebookMeResult
	{
		public string id;
		public string email;
	}

	public class Facebook
	{
		public static Facebook instance = new Facebook();

		public void getMe(Action<string, FacebookMeResult> completionHandler) { if (completionHandler != null) completionHandler("Not signed in to Facebook", null); }
	}

	#pragma warning disable 0067, 0414
	public static class FacebookManager
	{
		public static event Action sessionOpenedEvent;
		public static event Action<string> shareDialogSucceededEvent;
		public static event Action<P31Error> loginFailedEvent;
		public static event Action<P31Error> gameDialogFailedEvent;
		public static event Action<P31Error> graphRequestFailedEvent;
		public static event Action<P31Error> shareDialogFailedEvent;

		/// A restart of the game starts with no handlers, as a new process does.
		static FacebookManager() { StandIn.ResetSteps.Add(() => { sessionOpenedEvent = null; shareDialogSucceededEvent = null; loginFailedEvent = null; gameDialogFailedEvent = null; graphRequestFailedEvent = null; shareDialogFailedEvent = null; }); }

		internal static void LoginFailed(string message) { if (loginFailedEvent != null) loginFailedEvent(new P31Error { message = message }); }
	}

	public static class GPGManager
	{
		public static event Action<string> authenticationSucceededEvent;
		public static event Action<string> authenticationFailedEvent;

		static GPGManager() { StandIn.ResetSteps.Add(() => { authenticationSucceededEvent = null; authenticationFailedEvent = null; }); }

		internal static void Failed(string error) { if (authenticationFailedEvent != null) authenticationFailedEvent(error); }
	}
	#pragma warning restore 0067, 0414

	public static class FacebookCombo
	{
		public static void init() { }
		/// <summary>
		/// The failure event fires inside this call, before it returns, and the permissions go
		/// unused; the plugin instead opens a sign-in dialog and reports the result later, so here
		/// a handler added only after the call never hears of it.
		/// </summary>
		public static void loginWithPublishPermissions(string[] permissions) { FacebookManager.LoginFailed("Facebook sign-in is not available"); }
		public static string getAccessToken() { return string.Empty; }
		public static bool isSessionValid() { return false; }
	}

	public class GPGPlayerInfo
	{
		public string playerId;
	}

	public static class PlayGameServices
	{
		public static void unlockAchievement(string achievementId, bool showsCompletionNotification) { }
		public static void attemptSilentAuthentication() { GPGManager.Failed("Play Games sign-in is not available"); }
		public static void authenticate() { GPGManager.Failed("Play Games sign-in is not available"); }
		public static bool isSignedIn() { return false; }
		public static string getAuthToken(string scope) { return null; }
		public static GPGPlayerInfo getLocalPlayerInfo() { return new GPGPlayerInfo(); }
	}
}
