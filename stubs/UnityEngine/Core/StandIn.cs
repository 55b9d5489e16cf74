// Stand-in only (no Unity counterpart): drives the engine stand-in for the example and the tests — frames, scenes, reset, folders; and UnityEngine.Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class StandIn
	{
		/// Every log line (warnings and errors with their prefix), for tests to read.
		public static readonly List<string> Log = new List<string>();
		/// URLs given to Application.OpenURL.
		public static readonly List<string> OpenedUrls = new List<string>();
		public static SystemLanguage SystemLanguage = SystemLanguage.English;

		/// Run once a frame after Update and the coroutines, before LateUpdate.
		internal static readonly List<Action> FrameSteps = new List<Action>();
		/// Run by Reset, after every object is destroyed.
		internal static readonly List<Action> ResetSteps = new List<Action>();

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<(Object obj, double at)> doomed = new List<(Object, double)>();
		internal static bool loading, endPhase = true, inStep;
		static readonly List<string> sceneNames = new List<string>();
		static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		internal static Scene active = new Scene(-1, "");
		static string pendingScene;

		/// Live scene objects (not prefab templates), in creation order.
		internal static IEnumerable<GameObject> AllObjects { get { foreach (GameObject g in objects.ToArray()) if (!g.siDestroyed) yield return g; } }

		static string resourcesRoot, dataPath;

		/// Default: the nearest src/Resources folder above the program's folder.
		public static string ResourcesRoot
		{
			get
			{
				for (string d = AppContext.BaseDirectory; resourcesRoot == null && d != null; d = Path.GetDirectoryName(d))
					if (Directory.Exists(Path.Combine(d, "src", "Resources"))) resourcesRoot = Path.Combine(d, "src", "Resources");
				return resourcesRoot;
			}
			set { resourcesRoot = value; Resources.SiClear(); }
		}

		/// Default: one folder for the game under the user's local application data, kept from run to run as
		/// Application.persistentDataPath is. The tests set a temporary one first.
		public static string PersistentDataPath
		{
			get { if (dataPath == null) PersistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "standin-game"); return dataPath; }
			set { dataPath = value; Directory.CreateDirectory(value); PlayerPrefs.siStore = null; }
		}

		/// When set, UnityEngine.Random starts from this seed at every Reset, so a run repeats (the tests set it).
		/// Unset, each start draws a seed of its own, as Unity does.
		public static int? RandomSeed;

		/// True while a Reset with keepSaveFile runs its steps: a restart keeps what the device and the servers hold.
		internal static bool restarting;

		/// Destroys every object, stops everything and starts time again. PlayerPrefs: the file is deleted, or with
		/// keepSaveFile re-read (a restart of the game). Registered scenes are kept.
		public static void Reset(bool keepSaveFile = false)
		{
			restarting = keepSaveFile;
			foreach (GameObject g in AllObjects) if (g.transform.siParent == null) Kill(g);
			foreach (GameObject g in objects) { g.siDestroyed = true; foreach (Component c in g.siComps) c.siDestroyed = true; }
			objects.Clear(); behaviours.Clear(); coroutines.Clear(); doomed.Clear();
			Resources.SiClear();
			Time.siTime = Time.siUnscaled = Time.siFixed = Time.siLevelLoad = 0; Time.frameCount = 0; Time.timeScale = 1f; Time.fixedDeltaTime = 0.02f;
			if (!keepSaveFile) File.Delete(Path.Combine(PersistentDataPath, "PlayerPrefs.json"));
			PlayerPrefs.siStore = null;
			Log.Clear(); OpenedUrls.Clear();
			active = new Scene(-1, ""); pendingScene = null; loading = inStep = false; endPhase = true;
			Random.StandInReset(); Object.SiResetIds();
			foreach (Action a in ResetSteps.ToArray()) a();
			restarting = false;
			ResetGameStatics();
		}

		/// A restart of the game clears its static state, as Unity's domain reload does: every static field of the
		/// game's assembly ("Game") goes back to its default, then each static constructor runs again. Unity runs them
		/// lazily, so a type's constructor runs here after those of the game's types it uses (read from its code).
		static void ResetGameStatics()
		{
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (asm.GetName().Name != "Game") continue;
				var types = new List<Type>();
				foreach (Type t in asm.GetTypes())
				{
					if (t.ContainsGenericParameters) continue;
					types.Add(t);
					foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (!f.IsLiteral && !f.IsInitOnly) f.SetValue(null, null);
				}
				var done = new HashSet<Type>();
				foreach (Type t in types) RunStaticConstructor(t, done);
			}
		}

		static void RunStaticConstructor(Type t, HashSet<Type> done)
		{
			if (t.TypeInitializer == null || !done.Add(t)) return;
			foreach (Type d in TypesUsedBy(t)) if (d != t && d.Assembly == t.Assembly && !d.ContainsGenericParameters) RunStaticConstructor(d, done);
			// ConstructorInfo.Invoke skips a static constructor that has run already; a direct call runs it again.
			var m = new System.Reflection.Emit.DynamicMethod("cctor", null, Type.EmptyTypes, t.Module, true);
			System.Reflection.Emit.ILGenerator il = m.GetILGenerator();
			il.Emit(System.Reflection.Emit.OpCodes.Call, t.TypeInitializer);
			il.Emit(System.Reflection.Emit.OpCodes.Ret);
			try { m.Invoke(null, null); } catch (Exception e) { Debug.LogException(e.InnerException ?? e); }
		}

		/// The types whose members the static constructor, and the methods of its own type that it calls, touch: every
		/// four bytes of their code that read as a field or method token are resolved.
		static IEnumerable<Type> TypesUsedBy(Type t)
		{
			var seen = new HashSet<MethodBase> { t.TypeInitializer };
			var todo = new Stack<MethodBase>(seen);
			var used = new HashSet<Type>();
			while (todo.Count > 0)
			{
				byte[] il = todo.Pop().GetMethodBody()?.GetILAsByteArray() ?? new byte[0];
				for (int i = 0; i + 4 <= il.Length; i++)
				{
					int token = BitConverter.ToInt32(il, i), table = token >> 24;
					if (table != 0x04 && table != 0x06 && table != 0x0A) continue;
					MemberInfo mi;
					try { mi = t.Module.ResolveMember(token); } catch (Exception) { continue; }
					if (mi?.DeclaringType == null) continue;
					used.Add(mi.DeclaringType);
					if (mi.DeclaringType == t && mi is MethodBase mb && seen.Add(mb)) todo.Push(mb);
				}
			}
			return used;
		}

		/// The host clicks the IMGUI control with this text in the next OnGUI pass: that GUI.Button returns true, that
		/// GUI.Toggle the flipped value.
		public static void ClickGui(string text) => GUI.siPending = text;

		/// The texts of the IMGUI labels, buttons, toggles and text fields drawn in the last OnGUI pass.
		public static IReadOnlyList<string> GuiTexts => GUI.siLast;

		public static void RegisterScene(string name, Action builder)
		{
			if (!builders.ContainsKey(name)) sceneNames.Add(name);
			builders[name] = builder;
		}

		public static void StepSeconds(float seconds) => Step((int)Math.Ceiling(seconds * 30f - 1e-4));

		public static void Step(int frames = 1)
		{
			for (int i = 0; i < frames; i++)
			{
				inStep = true; endPhase = false;
				Time.frameCount++;
				Time.siTime += Time.FrameLength * Time.timeScale;
				Time.siUnscaled += Time.FrameLength;
				MonoBehaviour[] bs = behaviours.ToArray();
				foreach (MonoBehaviour b in bs) if (b.siLive && !b.siDestroyed && !b.siStarted) { b.siStarted = true; Call(b, "Start"); }
				Time.siInFixed = true;
				for (; Time.siFixed + Time.fixedDeltaTime <= Time.siTime + 1e-6; Time.siFixed += Time.fixedDeltaTime) Each(bs, "FixedUpdate");
				Time.siInFixed = false;
				Each(bs, "Update");
				RunCoroutines(false);
				foreach (Action a in FrameSteps.ToArray()) try { a(); } catch (Exception e) { Debug.LogException(e); }
				Each(bs, "LateUpdate");
				GUI.SiBeginPass();
				Each(bs, "OnGUI");
				GUI.SiEndPass();
				endPhase = true;
				RunCoroutines(true);
				for (bool any = true; any;)
				{
					any = false;
					foreach (var d in doomed.ToArray())
						if (d.at <= Time.siTime + 1e-6) { doomed.Remove(d); Object.DestroyImmediate(d.obj); any = true; }
				}
				objects.RemoveAll(g => g.siDestroyed);
				behaviours.RemoveAll(b => b.siDestroyed);
				inStep = false;
				if (pendingScene != null) { string s = pendingScene; pendingScene = null; LoadScene(s); }
			}
		}

		static void Each(MonoBehaviour[] bs, string message) { foreach (MonoBehaviour b in bs) if (b.siLive && b.siStarted && !b.siDestroyed) Call(b, message); }

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in coroutines.ToArray()) if (c.Ready(endOfFrame)) c.Resume();
			coroutines.RemoveAll(c => c.done);
		}

		/// What SceneManager.LoadScene does: at the end of the current frame (at once outside a frame), destroy every
		/// object not kept by DontDestroyOnLoad, run the scene's builder, wake its objects, send OnLevelWasLoaded.
		internal static void LoadScene(string name)
		{
			if (inStep) { pendingScene = name; return; }
			if (!builders.TryGetValue(name, out Action build))
			{ Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered (StandIn.RegisterScene)."); return; }
			foreach (GameObject g in AllObjects) if (g.transform.siParent == null && !g.siKeep) Kill(g);
			active = new Scene(sceneNames.IndexOf(name), name);
			Time.siLevelLoad = Time.siTime;
			loading = true;
			try { build(); } finally { loading = false; }
			foreach (GameObject g in AllObjects) if (g.transform.siParent == null) Wake(g);
			foreach (MonoBehaviour b in behaviours.ToArray()) if (b.siLive && !b.siDestroyed) Call(b, "OnLevelWasLoaded", active.buildIndex, true, out _);
		}

		internal static void LoadScene(int index)
		{
			if (index >= 0 && index < sceneNames.Count) LoadScene(sceneNames[index]);
			else Debug.LogError("Scene with build index " + index + " couldn't be loaded.");
		}

		/// Sends OnApplicationPause(paused) to every enabled script, as when the app goes to or comes back from the background.
		public static void ApplicationPause(bool paused) => SendAll("OnApplicationPause", paused);

		internal static void SendAll(string message, object arg)
		{
			foreach (MonoBehaviour b in behaviours.ToArray()) if (b.siLive && !b.siDestroyed) Call(b, message, arg, true, out _);
		}

		// ---- objects: waking, sleeping, destroying ----
		internal static void Wake(GameObject g) { if (!loading && g.activeInHierarchy) Live(g, true); }

		/// g's active-in-hierarchy changed: wake (Awake, OnEnable) or put to sleep (OnDisable, coroutines stopped) its scripts and its active children's.
		internal static void Live(GameObject g, bool on)
		{
			if (on && loading) return;
			foreach (Component c in g.siComps.ToArray())
				if (c is MonoBehaviour m) { if (on) m.SiWake(); else m.SiSleep(true); }
			foreach (Transform ch in g.transform.siChildren.ToArray()) if (ch.siGo.siActive) Live(ch.siGo, on);
		}

		internal static void Kill(GameObject g)
		{
			if (g.siDestroyed) return;
			if (g.activeInHierarchy) Live(g, false);
			g.transform.Detach();
			Bury(g);
		}

		static void Bury(GameObject g)
		{
			foreach (Component c in g.siComps.ToArray()) Bury(c);
			g.siDestroyed = true;
			foreach (Transform ch in g.transform.siChildren.ToArray()) Bury(ch.siGo);
		}

		static void Bury(Component c)
		{
			if (c is MonoBehaviour m)
			{
				m.SiSleep(true);
				if (m.siAwoken) Call(m, "OnDestroy");
			}
			c.siDestroyed = true;
			c.OnStandInDestroyed();
		}

		internal static void Kill(Component c)
		{
			if (c.siDestroyed) return;
			Bury(c);
			c.siGo.siComps.RemoveAll(x => ReferenceEquals(x, c));
		}

		// ---- messages by reflection ----
		static readonly Dictionary<(Type, string), MethodInfo[]> methods = new Dictionary<(Type, string), MethodInfo[]>();

		/// The methods named name with 0 or 1 parameter on the script's type and its bases up to MonoBehaviour, any visibility, most derived first.
		static MethodInfo[] Methods(Type t, string name)
		{
			if (methods.TryGetValue((t, name), out MethodInfo[] r)) return r;
			var l = new List<MethodInfo>();
			for (Type x = t; x != null && x != typeof(MonoBehaviour); x = x.BaseType)
				foreach (MethodInfo m in x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) l.Add(m);
			return methods[(t, name)] = l.ToArray();
		}

		internal static bool Call(MonoBehaviour target, string name) => Call(target, name, null, false, out _);

		/// Calls the message: with an argument, a method taking it (or one taking nothing); without, a method taking nothing.
		/// An exception is logged, as Unity does. A returned IEnumerator (IEnumerator Start) runs as a coroutine.
		internal static bool Call(MonoBehaviour target, string name, object arg, bool hasArg, out object result)
		{
			result = null;
			MethodInfo found = null;
			object[] args = null;
			foreach (MethodInfo m in Methods(target.GetType(), name))
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 1 && hasArg && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg))) { found = m; args = new[] { arg }; break; }
				if (ps.Length == 0 && found == null) found = m;
			}
			if (found == null) return false;
			try { result = found.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			if (result is IEnumerator routine && target.siGo.activeInHierarchy) Coroutine.Start(target, routine, null);
			return true;
		}
	}

	public static class Time
	{
		internal const float FrameLength = 1f / 30f;
		internal static double siTime, siUnscaled, siFixed, siLevelLoad;
		internal static bool siInFixed;

		public static float time => (float)siTime;
		public static float deltaTime => siInFixed ? fixedDeltaTime : FrameLength * timeScale;
		public static float smoothDeltaTime => deltaTime;
		public static float unscaledDeltaTime => FrameLength;
		public static float unscaledTime => (float)siUnscaled;
		public static float realtimeSinceStartup => (float)siUnscaled;
		public static float timeSinceLevelLoad => (float)(siTime - siLevelLoad);
		public static float fixedTime => (float)siFixed;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; internal set; }
	}
}
