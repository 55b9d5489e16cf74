// Stand-in for the brainCloud client (BrainCloud.BrainCloudClient and the services the scripts call): an in-process server keeps profiles, identities, names, attributes and leaderboard scores in a file under the persistent data path (global entities in memory) and answers at once through the callbacks, with JSON shaped as brainCloud's ({"data":…,"status":200}).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using MiniJSON;
using UnityEngine;

namespace BrainCloud
{
	public delegate void SuccessCallback(string jsonResponse, object cbObject);
	public delegate void FailureCallback(int status, int reasonCode, string jsonError, object cbObject);

	public class BrainCloudClient
	{
		static BrainCloudClient instance;
		public static BrainCloudClient Instance { get { return instance ?? (instance = new BrainCloudClient()); } }

		public bool Authenticated { get { return Server.Session != null; } }
		public BrainCloudPlayerState PlayerStateService { get; } = new BrainCloudPlayerState();
		public BrainCloudPushNotification PushNotificationService { get; } = new BrainCloudPushNotification();
		public BrainCloudIdentity IdentityService { get; } = new BrainCloudIdentity();
		public BrainCloudSocialLeaderboard SocialLeaderboardService { get; } = new BrainCloudSocialLeaderboard();
		public BrainCloudGlobalEntity GlobalEntityService { get; } = new BrainCloudGlobalEntity();
	}

	/// <summary>The stand-in's server. Its data is kept in BrainCloudServer.json under the persistent data path, so a later
	/// run finds the same profiles. Every StandIn.Reset ends the session; a restart (keepSaveFile) keeps the data, a full
	/// Reset deletes it.</summary>
	internal static class Server
	{
		internal class Profile
		{
			public string Id;
			public string Name = string.Empty;
			public Dictionary<string, object> Attributes = new Dictionary<string, object>();
			public List<string> PushTokens = new List<string>();
		}

		class Identity
		{
			public Profile Profile;
			public string Secret;
		}

		internal static Profile Session;
		static readonly Dictionary<string, Identity> identities = new Dictionary<string, Identity>();
		static readonly Dictionary<string, List<Dictionary<string, object>>> boards = new Dictionary<string, List<Dictionary<string, object>>>();
		static int lastId;
		/// <summary>The file the data in memory was read from; null until read.</summary>
		static string loadedFrom;

		static string FilePath { get { return Path.Combine(StandIn.PersistentDataPath, "BrainCloudServer.json"); } }

		static Server()
		{
			StandIn.ResetSteps.Add(() => {
				Session = null;
				loadedFrom = null;
				if (!StandIn.restarting) File.Delete(FilePath);
			});
		}

		/// <summary>Board id to entries in posting order; an entry has "profile", "score" and "data".</summary>
		internal static Dictionary<string, List<Dictionary<string, object>>> Boards { get { Load(); return boards; } }

		internal static string NewId(string kind)
		{
			Load();
			return kind + "-" + (++lastId).ToString(CultureInfo.InvariantCulture);
		}

		static void Load()
		{
			if (loadedFrom == FilePath) return;
			loadedFrom = FilePath;
			identities.Clear();
			boards.Clear();
			lastId = 0;
			var d = File.Exists(loadedFrom) ? Json.Deserialize(File.ReadAllText(loadedFrom)) as Dictionary<string, object> : null;
			if (d == null) return;
			lastId = Convert.ToInt32(d["lastId"], CultureInfo.InvariantCulture);
			var profiles = new Dictionary<string, Profile>();
			foreach (var kv in (Dictionary<string, object>)d["profiles"]) {
				var p = (Dictionary<string, object>)kv.Value;
				profiles[kv.Key] = new Profile { Id = kv.Key, Name = (string)p["name"], Attributes = (Dictionary<string, object>)p["attributes"], PushTokens = ((List<object>)p["pushTokens"]).ConvertAll(t => (string)t) };
			}
			foreach (var kv in (Dictionary<string, object>)d["identities"]) {
				var i = (Dictionary<string, object>)kv.Value;
				identities[kv.Key] = new Identity { Profile = profiles[(string)i["profile"]], Secret = (string)i["secret"] };
			}
			foreach (var kv in (Dictionary<string, object>)d["boards"])
				boards[kv.Key] = ((List<object>)kv.Value).ConvertAll(o => {
					var e = (Dictionary<string, object>)o;
					return new Dictionary<string, object> { { "profile", profiles[(string)e["profile"]] }, { "score", (long)e["score"] }, { "data", e.GetValueOrDefault("data") } };
				});
		}

		/// <summary>Written after every change.</summary>
		internal static void Save()
		{
			var profiles = new Dictionary<string, object>();
			var ids = new Dictionary<string, object>();
			foreach (var kv in identities) {
				Profile p = kv.Value.Profile;
				profiles[p.Id] = new Dictionary<string, object> { { "name", p.Name }, { "attributes", p.Attributes }, { "pushTokens", p.PushTokens } };
				ids[kv.Key] = new Dictionary<string, object> { { "profile", p.Id }, { "secret", kv.Value.Secret } };
			}
			var saved = new Dictionary<string, object>();
			foreach (var kv in boards)
				saved[kv.Key] = kv.Value.ConvertAll(e => (object)new Dictionary<string, object> { { "profile", ((Profile)e["profile"]).Id }, { "score", e["score"] }, { "data", e.GetValueOrDefault("data") } });
			File.WriteAllText(FilePath, Json.Serialize(new Dictionary<string, object> { { "lastId", lastId }, { "profiles", profiles }, { "identities", ids }, { "boards", saved } }));
		}

		internal static void Ok(SuccessCallback success, object data, object cbObject)
		{
			if (success != null) success(Json.Serialize(new Dictionary<string, object> { { "data", data }, { "status", 200 } }), cbObject);
		}

		internal static void Fail(FailureCallback failure, int status, int reasonCode, string message, object cbObject)
		{
			if (failure != null)
				failure(status, reasonCode, Json.Serialize(new Dictionary<string, object> { { "reason_code", reasonCode }, { "status", status }, { "status_message", message } }), cbObject);
		}

		/// <summary>Calls other than authentication need a session: without one they fail with NO_SESSION.</summary>
		internal static bool InSession(FailureCallback failure, object cbObject)
		{
			if (Session != null) return true;
			Fail(failure, 403, 40304, "No session", cbObject);
			return false;
		}

		internal static void Authenticate(string type, string id, string secret, bool forceCreate, SuccessCallback success, FailureCallback failure)
		{
			Load();
			Identity identity;
			bool created = false;
			if (!identities.TryGetValue(type + ":" + id, out identity)) {
				if (!forceCreate || string.IsNullOrEmpty(id)) {
					Fail(failure, 202, 40208, "Missing identity", null);
					return;
				}
				identity = new Identity { Profile = new Profile { Id = NewId("profile") }, Secret = secret };
				identities[type + ":" + id] = identity;
				created = true;
				Save();
			} else if (identity.Secret != secret) {
				Fail(failure, 403, 40307, "Token does not match user", null);
				return;
			}
			Session = identity.Profile;
			Ok(success, new Dictionary<string, object> { { "profileId", Session.Id }, { "playerName", Session.Name }, { "newUser", created ? "true" : "false" } }, null);
		}

		/// <summary>Attaches an identity to the session's profile; one that belongs to another profile fails.</summary>
		internal static void Attach(string type, string id, string secret, SuccessCallback success, FailureCallback failure, object cbObject)
		{
			if (!InSession(failure, cbObject)) return;
			Identity identity;
			if (identities.TryGetValue(type + ":" + id, out identity) && identity.Profile != Session) {
				Fail(failure, 409, 40211, "Identity belongs to another profile", cbObject);
				return;
			}
			identities[type + ":" + id] = new Identity { Profile = Session, Secret = secret };
			Save();
			Ok(success, null, cbObject);
		}
	}

	public class BrainCloudPlayerState
	{
		public void UpdatePlayerName(string playerName, SuccessCallback success = null, FailureCallback failure = null, object cbObject = null)
		{
			if (!Server.InSession(failure, cbObject)) return;
			Server.Session.Name = playerName ?? string.Empty;
			Server.Save();
			Server.Ok(success, new Dictionary<string, object> { { "playerName", Server.Session.Name } }, cbObject);
		}

		public void UpdateAttributes(string jsonAttributes, bool wipeExisting, SuccessCallback success = null, FailureCallback failure = null, object cbObject = null)
		{
			if (!Server.InSession(failure, cbObject)) return;
			var attributes = Json.Deserialize(jsonAttributes) as Dictionary<string, object>;
			if (attributes == null) {
				Server.Fail(failure, 400, 40001, "Invalid attributes", cbObject);
				return;
			}
			if (wipeExisting) Server.Session.Attributes.Clear();
			foreach (var kv in attributes) Server.Session.Attributes[kv.Key] = kv.Value;
			Server.Save();
			Server.Ok(success, new Dictionary<string, object> { { "attributes", Server.Session.Attributes } }, cbObject);
		}

		public void GetAttributes(SuccessCallback success = null, FailureCallback failure = null, object cbObject = null)
		{
			if (!Server.InSession(failure, cbObject)) return;
			Server.Ok(success, new Dictionary<string, object> { { "attributes", Server.Session.Attributes } }, cbObject);
		}
	}

	public class BrainCloudPushNotification
	{
		public void RegisterPushNotificationDeviceToken(BrainCloud.Common.Platform platform, string token, SuccessCallback success = null, FailureCallback failure = null, object cbObject = null)
		{
			if (!Server.InSession(failure, cbObject)) return;
			Server.Session.PushTokens.Add(platform + ":" + token);
			Server.Save();
			Server.Ok(success, null, cbObject);
		}
	}

	public class BrainCloudIdentity
	{
		public void AttachFacebookIdentity(string facebookId, string authenticationToken, SuccessCallback success = null, FailureCallback failure = null, object cbObject = null)
		{
			Server.Attach("Facebook", facebookId, authenticationToken, success, failure, cbObject);
		}

		public void AttachGoogleIdentity(string googleId, string authenticationToken, SuccessCallback success = null, FailureCallback failure = null, object cbObject = null)
		{
			Server.Attach("Google", googleId, authenticationToken, success, failure, cbObject);
		}

		public void AttachUniversalIdentity(string userId, string password, SuccessCallback success = null, FailureCallback failure = null, object cbObject = null)
		{
			Server.Attach("Universal", userId, password, success, failure, cbObject);
		}
	}

	public class BrainCloudSocialLeaderboard
	{
		public enum SortOrder { HIGH_TO_LOW, LOW_TO_HIGH }

		/// <summary>Each profile keeps its highest score on a board, with the extra data posted with it.</summary>
		public void PostScoreToLeaderboard(string leaderboardId, long score, string jsonOtherData, SuccessCallback success = null, FailureCallback failure = null, object cbObject = null)
		{
			if (!Server.InSession(failure, cbObject)) return;
			List<Dictionary<string, object>> board;
			if (!Server.Boards.TryGetValue(leaderboardId, out board)) Server.Boards[leaderboardId] = board = new List<Dictionary<string, object>>();
			var entry = board.Find(e => e["profile"] == Server.Session);
			if (entry == null) board.Add(entry = new Dictionary<string, object> { { "profile", Server.Session }, { "score", long.MinValue } });
			// Every board here keeps only a profile's highest score, whatever type the board would
			// have on brainCloud, where a board can also keep the last, lowest or summed value.
			if (score > (long)entry["score"]) {
				entry["score"] = score;
				entry["data"] = string.IsNullOrEmpty(jsonOtherData) ? null : Json.Deserialize(jsonOtherData);
				Server.Save();
			}
			Server.Ok(success, null, cbObject);
		}

		static List<Dictionary<string, object>> Sorted(string leaderboardId, bool highToLow)
		{
			List<Dictionary<string, object>> board;
			if (!Server.Boards.TryGetValue(leaderboardId, out board)) return new List<Dictionary<string, object>>();
			return (highToLow ? board.OrderByDescending(e => (long)e["score"]) : board.OrderBy(e => (long)e["score"])).ToList();
		}

		/// <summary>With no friends, the social board holds only the player's own entry; replaceName shows it as "You".</summary>
		public void GetSocialLeaderboard(string leaderboardId, bool replaceName, SuccessCallback success = null, FailureCallback failure = null, object cbObject = null)
		{
			if (!Server.InSession(failure, cbObject)) return;
			var list = new List<object>();
			foreach (var e in Sorted(leaderboardId, true)) {
				var p = (Server.Profile)e["profile"];
				if (p != Server.Session) continue;
				list.Add(new Dictionary<string, object> { { "playerId", p.Id }, { "score", e["score"] }, { "data", e.GetValueOrDefault("data") }, { "playerName", replaceName ? "You" : p.Name }, { "pictureUrl", null } });
			}
			Server.Ok(success, new Dictionary<string, object> { { "social_leaderboard", list } }, cbObject);
		}

		/// <summary>startIndex and endIndex are ranks counted from 0, both included.</summary>
		public void GetGlobalLeaderboardPage(string leaderboardId, SortOrder sort, int startIndex, int endIndex, bool includeLeaderboardSize, SuccessCallback success = null, FailureCallback failure = null, object cbObject = null)
		{
			if (!Server.InSession(failure, cbObject)) return;
			var all = Sorted(leaderboardId, sort == SortOrder.HIGH_TO_LOW);
			var list = new List<object>();
			for (int i = Math.Max(0, startIndex); i <= endIndex && i < all.Count; i++) {
				var p = (Server.Profile)all[i]["profile"];
				list.Add(new Dictionary<string, object> { { "playerId", p.Id }, { "score", all[i]["score"] }, { "data", all[i].GetValueOrDefault("data") }, { "rank", i + 1 }, { "name", p.Name }, { "pictureUrl", null } });
			}
			var data = new Dictionary<string, object> { { "leaderboardId", leaderboardId }, { "moreBefore", startIndex > 0 && all.Count > 0 }, { "moreAfter", endIndex < all.Count - 1 }, { "leaderboard", list } };
			if (includeLeaderboardSize) data["leaderboardSize"] = all.Count;
			Server.Ok(success, data, cbObject);
		}
	}

	public class BrainCloudGlobalEntity
	{
		/// <summary>Stand-in only: the global entities the server holds (e.g. news: "entityId", "entityType" "newsmessage",
		/// "updatedAt", "data" with "title", "message"…). The game only reads them; tests may add some. A full StandIn.Reset empties it.</summary>
		public static readonly List<Dictionary<string, object>> StandInEntities = new List<Dictionary<string, object>>();

		static BrainCloudGlobalEntity() { StandIn.ResetSteps.Add(() => { if (!StandIn.restarting) StandInEntities.Clear(); }); }

		/// <summary>where: top-level fields that must be equal; orderBy: fields with 1 (ascending) or -1 (descending).</summary>
		public void GetList(string where, string orderBy, int maxReturn, SuccessCallback success = null, FailureCallback failure = null, object cbObject = null)
		{
			if (!Server.InSession(failure, cbObject)) return;
			var w = Json.Deserialize(where) as Dictionary<string, object> ?? new Dictionary<string, object>();
			var o = Json.Deserialize(orderBy) as Dictionary<string, object> ?? new Dictionary<string, object>();
			// Only plain equality on top-level fields is matched here, with each value compared as
			// text; brainCloud reads the where clause as a MongoDB-style query, so operators or
			// dotted paths such as "data.title" match nothing in this stub.
			var found = StandInEntities.Where(e => w.All(kv => e.ContainsKey(kv.Key) && Convert.ToString(e[kv.Key], CultureInfo.InvariantCulture) == Convert.ToString(kv.Value, CultureInfo.InvariantCulture)));
			var sorted = found.OrderBy(e => e, Comparer<Dictionary<string, object>>.Create((a, b) => {
				foreach (var kv in o) {
					int c = Compare(a.GetValueOrDefault(kv.Key), b.GetValueOrDefault(kv.Key));
					if (c != 0) return Convert.ToDouble(kv.Value, CultureInfo.InvariantCulture) < 0 ? -c : c;
				}
				return 0;
			}));
			var list = sorted.Take(Math.Max(0, maxReturn)).Cast<object>().ToList();
			Server.Ok(success, new Dictionary<string, object> { { "entityList", list }, { "entityListCount", list.Count } }, cbObject);
		}

		static int Compare(object a, object b)
		{
			double x, y;
			string sa = Convert.ToString(a, CultureInfo.InvariantCulture), sb = Convert.ToString(b, CultureInfo.InvariantCulture);
			if (double.TryParse(sa, NumberStyles.Float, CultureInfo.InvariantCulture, out x) && double.TryParse(sb, NumberStyles.Float, CultureInfo.InvariantCulture, out y)) return x.CompareTo(y);
			return string.CompareOrdinal(sa, sb);
		}
	}
}

namespace BrainCloud.Common
{
	public enum Platform { GooglePlayAndroid }
}

namespace BrainCloud.LitJson
{
	/// <summary>The scripts import this namespace but take no type from it.</summary>
	internal static class StandInNamespace { }
}
