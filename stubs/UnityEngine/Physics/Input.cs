// Stand-in for UnityEngine.Input, Touch and TouchPhase (Unity engine): keys, mouse, touches and axes come from state a test or the example sets.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position, deltaPosition;
		public TouchPhase phase;
		public int tapCount;
		public float deltaTime;
	}

	/// Down and Up edges hold for the frame after the change and clear at the end of it (before LateUpdate).
	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static Touch[] current = new Touch[0];

		static Input()
		{
			StandIn.FrameSteps.Add(() => { down.Clear(); up.Clear(); });
			StandIn.ResetSteps.Add(() => { held.Clear(); down.Clear(); up.Clear(); axes.Clear(); current = new Touch[0]; mousePosition = Vector3.zero; acceleration = Vector3.zero; mouseScrollDelta = Vector2.zero; });
		}

		public static Vector3 mousePosition { get; private set; }
		public static Vector3 acceleration { get; set; }
		public static Vector2 mouseScrollDelta { get; set; }
		public static bool multiTouchEnabled { get; set; } = true;
		public static bool touchSupported => true;
		public static int touchCount => current.Length;
		public static Touch[] touches => (Touch[])current.Clone();
		public static Touch GetTouch(int index) => current[index];

		public static bool GetKey(KeyCode key) => held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		public static bool GetKeyUp(KeyCode key) => up.Contains(key);
		public static bool GetKey(string name) => GetKey(Key(name));
		public static bool GetKeyDown(string name) => GetKeyDown(Key(name));
		public static bool GetKeyUp(string name) => GetKeyUp(Key(name));
		public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
		/// <summary>
		/// An axis never set reads 0 here. Unity throws an ArgumentException for an axis name that
		/// is not set up.
		/// </summary>
		public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;
		/// <summary>
		/// This returns the same set value as GetAxis. Unity's raw value differs from GetAxis by
		/// skipping smoothing, which is never applied here.
		/// </summary>
		public static float GetAxisRaw(string axisName) => GetAxis(axisName);

		/// Unity's key names: "a", "1", "up", "escape", "f1", "mouse 0".
		static KeyCode Key(string name)
		{
			string n = name.ToLowerInvariant();
			if (n.Length == 1 && char.IsDigit(n[0])) return KeyCode.Alpha0 + (n[0] - '0');
			if (n == "up" || n == "down" || n == "left" || n == "right") n += "arrow";
			KeyCode k;
			// Enum.TryParse also accepts numeric text, so a name of two or more digits, such as
			// "12", gives the key with that enum value here, where Unity throws.
			if (Enum.TryParse(n.Replace(" ", ""), true, out k)) return k;
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}

		// Stand-in only: set by the example or a test.
		public static void StandInSetKey(KeyCode key, bool pressed)
		{
			if (pressed && held.Add(key)) down.Add(key);
			else if (!pressed && held.Remove(key)) up.Add(key);
		}

		public static void StandInSetMouse(Vector2 position, int button, bool pressed)
		{
			mousePosition = position;
			StandInSetKey(KeyCode.Mouse0 + button, pressed);
		}

		public static void StandInSetTouches(params Touch[] touches) => current = touches ?? new Touch[0];
		public static void StandInSetAxis(string axisName, float value) => axes[axisName] = value;
	}
}
