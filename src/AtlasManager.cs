/*
 * Loads sprite atlases from Resources, each as a JSON sprite table plus a texture, and gives
 * callers the texture and the rectangle of a named sprite. GetData answers at once from
 * LoadedAtlases, joins a pending LoadRequest for the same atlas, or starts RequestLoad, which runs
 * as a coroutine in play mode and synchronously otherwise. Unload bumps UnloadCount so loads in
 * flight abandon their work and report nulls.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using MiniJSON;

public class AtlasManager
{
		[Serializable]
		public class AtlasInstance
		{
				
				public string Name;
				public Rect Size = new Rect ();

				public IDictionary ToDict ()
				{
						Hashtable h = new Hashtable ();
						h.Add ("n", Name);
						h.Add ("sx", Size.x);
						h.Add ("sy", Size.y);
						h.Add ("sw", Size.width);
						h.Add ("sh", Size.height);
						return h;
				}

				/// <summary>
				/// Missing keys leave fields at their defaults, so an entry without "sw" gets width
				/// 0; values pass through ToString and float.Parse.
				/// </summary>
				public static AtlasInstance FromDict (IDictionary d)
				{
						var Info = new AtlasInstance (){ Size = new Rect () };
						if (d.Contains ("n"))
								Info.Name = d ["n"].ToString ();
						if (d.Contains ("sx"))
								Info.Size.x = float.Parse (d ["sx"].ToString ());
						if (d.Contains ("sy"))
								Info.Size.y = float.Parse (d ["sy"].ToString ());
						if (d.Contains ("sw"))
								Info.Size.width = float.Parse (d ["sw"].ToString ());
						if (d.Contains ("sh"))
								Info.Size.height = float.Parse (d ["sh"].ToString ());
						return Info;
				}
		}

		[Serializable]
		public class AtlasInstanceCollection
		{
				public Texture2D t = null;
				public string Name;
				public List<AtlasInstance> SpriteInfo = new List<AtlasInstance> ();

				public IDictionary ToDict ()
				{
						Hashtable h = new Hashtable ();
						h.Add ("n", Name);
						List<object> sinfo = new List<object> ();
						foreach (var s in SpriteInfo)
								sinfo.Add (s.ToDict ());
						h.Add ("s", sinfo);
						return h;
				}

				public static AtlasInstanceCollection FromDict (IDictionary d, Texture2D tex)
				{
						var New = new AtlasInstanceCollection ();
						if (d.Contains ("n"))
								New.Name = d ["n"].ToString ();
						if (d.Contains ("s")) {
								var s  = (IList)d ["s"];
								for (int i = 0; i < s.Count; i++) {
										New.SpriteInfo.Add (AtlasInstance.FromDict ((IDictionary)s [i]));
								}
						}
						New.t = tex;
						return New;
				}
		}

		/// <summary>
		/// Gathers every lookup waiting on one atlas so the assets load once however many callers
		/// ask.
		/// </summary>
		private class LoadRequest
		{
				public string Altas;
				List<LoadRequestCallback> Callbacks = new List<LoadRequestCallback> ();

				class LoadRequestCallback
				{
						public string name;
						public Action<Texture, AtlasInstance> OnComplete = null;
				}

				/// <summary>
				/// Callers asking for the same sprite name share one entry, their handlers chained
				/// with +=, so one Finish reaches all of them.
				/// </summary>
				public void AddToCallback (string name, Action<Texture, AtlasInstance> Onresult)
				{
						for (int i = 0; i < Callbacks.Count; i++) {
								if (Callbacks [i].name == name) {
										Callbacks [i].OnComplete += Onresult;
										return;
								}
						}
						Callbacks.Add (new LoadRequestCallback (){ name = name, OnComplete = Onresult });
				}

				/// <summary>
				/// On success each entry is replayed through GetData; on failure handlers get nulls
				/// and the list is emptied, so a request finished as deleted twice notifies its
				/// callers once.
				/// </summary>
				public void Finish (bool deleted)
				{
						for (int i = 0; i < Callbacks.Count; i++) {
								if (deleted) {
										Callbacks [i].OnComplete.Invoke (null, null);
								} else {
										string[] names = new string[]{ Altas, Callbacks [i].name };
										GetData (ref names [0], ref names [1], Callbacks [i].OnComplete);
								}
						}
						if (deleted)
								Callbacks.Clear ();
				}
		}

		public static List<AtlasInstanceCollection> LoadedAtlases = new List<AtlasInstanceCollection> ();
		static List<LoadRequest> CurrentRequests = new List<LoadRequest> ();
		/// <summary>
		/// Generation counter that RequestLoad copies at start and treats any later change as an
		/// unload during the load.
		/// </summary>
		private static int UnloadCount = 0;

		/// <summary>
		/// Checks only loaded atlases and applies no FilterName, so it returns false while an atlas
		/// is still loading.
		/// </summary>
		public static bool HasData (string atlas, string name)
		{

				for (int i = 0; i < LoadedAtlases.Count; i++) {
						if (LoadedAtlases [i].Name == atlas) {
								for (int j = 0; j < LoadedAtlases[i].SpriteInfo.Count; j++) {
										if (LoadedAtlases [i].SpriteInfo [j].Name == name) {
												return true;
										}
								}
								return false;
						}
				}
				return false;

		}

		/// <summary>
		/// Both strings are ref because FilterName may rewrite them for the caller. Only the first
		/// atlas with a matching Name is searched; a missing sprite there gets nulls at once.
		/// </summary>
		public static void GetData (ref string atlas, ref string name, Action<Texture, AtlasInstance> OnLoad)
		{
				FilterName (ref atlas, ref name);

				for (int i = 0; i < LoadedAtlases.Count; i++) {
						if (LoadedAtlases [i].Name == atlas) {
								for (int j = 0; j < LoadedAtlases[i].SpriteInfo.Count; j++) {
										if (LoadedAtlases [i].SpriteInfo [j].Name == name) {
												OnLoad.Invoke (LoadedAtlases [i].t, LoadedAtlases [i].SpriteInfo [j]);
												return;
										}
								}
								OnLoad.Invoke (null, null);
								return;
						}
				}

				for (int i = 0; i < CurrentRequests.Count; i++) {
						if (CurrentRequests [i].Altas == atlas) {
								CurrentRequests [i].AddToCallback (name, OnLoad);
								return;
						}
				}
				// The instant path contains no yield, so one MoveNext runs the whole load and
				// fires the callback before GetData returns.
				if (!Application.isPlaying) {
						var R = RequestLoad (atlas, name, OnLoad, true);
						R.MoveNext ();
				} else
						DORBEDEX_Tools.LevelPump.StartCoroutine (RequestLoad (atlas, name, OnLoad));
		}

		/// <summary>
		/// Redirects the listed sprite names from atlas "AL01" to atlas "AS"; other pairs pass
		/// through unchanged.
		/// </summary>
		static void FilterName (ref string atlas, ref string name)
		{
				if (atlas == "AL01" && name=="TreeTrunk") {
						atlas = "AS";
				} else if (atlas == "AL01" && name=="BrickRed") {
						atlas = "AS";
				} else if (atlas == "AL01" && name=="PineTree") {
						atlas = "AS";
				} else if (atlas == "AL01" && name=="Rock") {
						atlas = "AS";
				} else if (atlas == "AL01" && name=="Foliage") {
						atlas = "AS";
				} else if (atlas == "AL01" && name=="GrassTufts") {
						atlas = "AS";
				} else if (atlas == "AL01" && name=="DirtPatch") {
						atlas = "AS";
				} else if (atlas == "AL01" && name=="WoodPlanks") {
						atlas = "AS";
				}
		}

		public static void Unload ()
		{
				var pending = CurrentRequests.ToArray ();
				CurrentRequests.Clear ();
				foreach (var cr in pending)
						cr.Finish (true);
				LoadedAtlases.Clear ();
				Resources.UnloadUnusedAssets ();
				UnloadCount++;
		}

		public static bool IsLoading {
				get {
						return CurrentRequests.Count > 0;
				}
		}

		static IEnumerator RequestLoad (string atlas, string name, Action<Texture, AtlasInstance> OnLoad, bool instant = false)
		{
				var S = UnloadCount;
				var lr = new LoadRequest (){ Altas = atlas };
				lr.AddToCallback (name, OnLoad);
				CurrentRequests.Add (lr);

				TextAsset ta;

				if (!instant) {
						ResourceRequest rr = Resources.LoadAsync<TextAsset> ("Atlases/" + atlas + "_Data");
						yield return rr;
						ta = rr.asset as TextAsset;
				} else {
						ta = Resources.Load<TextAsset> ("Atlases/" + atlas + "_Data");
				}

				// Checked after each await point, so an Unload during the yield or a missing asset
				// ends the request with nulls.
				if (S != UnloadCount || !ta) {
						lr.Finish (true);
						CurrentRequests.Remove (lr);
						yield break;
				}

				IDictionary d = null;
				if (!instant) {
						var wait = Json.AsyncParser.BeginParse (ta.text, (a) => {
								d = (IDictionary)a;
						}, 2);

						// Parsing advances one step per frame and stops early on Unload; the next
						// check then catches it.
						while (wait.MoveNext() && S == UnloadCount)
								yield return 0;


				} else {
						d = (IDictionary)Json.Deserialize (ta.text);
				}

				if (S != UnloadCount || d == null) {
						lr.Finish (true);
						CurrentRequests.Remove (lr);
						yield break;
				}

				Texture2D t = null;
				if (!instant) {
						ResourceRequest rr = Resources.LoadAsync<Texture2D> ("Atlases/" + atlas);
						yield return rr;
						t = rr.asset as Texture2D;
				} else {
						t = Resources.Load<Texture2D> ("Atlases/" + atlas);
				}

				if (S != UnloadCount || t == null) {
						Resources.UnloadUnusedAssets ();
						lr.Finish (true);
						CurrentRequests.Remove (lr);
						yield break;
				}

				// The atlas must be added before Finish(false), or GetData would find this request
				// still in CurrentRequests and queue the callback on it again.
				LoadedAtlases.Add (AtlasInstanceCollection.FromDict (d, t));
				lr.Finish (false);
				CurrentRequests.Remove (lr);
		}
}
