// Stand-in for Unity's IMGUI (GUI, GUIStyle, GUIStyleState, TextAnchor), Gizmos and TouchScreenKeyboard: nothing draws; each OnGUI pass records the controls' texts (StandIn.GuiTexts), and the control the host clicked by its text (StandIn.ClickGui) takes the click; other controls return the value they were given.
using System.Collections.Generic;

namespace UnityEngine {
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public static class GUI {
		public static Color color = Color.white;
		public static bool enabled = true;
		public static void BeginGroup(Rect position) { }
		public static void EndGroup() { }

		public static void Label(Rect position, string text) { siDrawn.Add(text); }
		public static void Label(Rect position, string text, GUIStyle style) { siDrawn.Add(text); }
		public static bool Button(Rect position, string text) { return Clicked(text); }
		public static bool Toggle(Rect position, bool value, string text) { return Clicked(text) ? !value : value; }
		public static string TextField(Rect position, string text) { siDrawn.Add(text); return text; }

		internal static string siPending, siClick;
		static List<string> siDrawn = new List<string>();
		internal static List<string> siLast = new List<string>();

		static GUI() { StandIn.ResetSteps.Add(() => { siPending = siClick = null; siDrawn = new List<string>(); siLast = new List<string>(); enabled = true; color = Color.white; }); }

		/// The first enabled control with the clicked text takes the click, once.
		static bool Clicked(string text)
		{
			siDrawn.Add(text);
			if (!enabled || siClick == null || text != siClick) return false;
			siClick = null;
			return true;
		}

		internal static void SiBeginPass() { siClick = siPending; siPending = null; siDrawn = new List<string>(); }
		internal static void SiEndPass() { siLast = siDrawn; siClick = null; }
	}

	public class GUIStyle {
		public TextAnchor alignment;
		public GUIStyleState normal = new GUIStyleState();
	}

	public class GUIStyleState {
		public Color textColor;
	}

	public static class Gizmos {
		public static Color color = Color.white;
		public static void DrawSphere(Vector3 center, float radius) { }
	}

	/// The on-screen keyboard; there is none, so a test or the example types into the one
	/// the game opened (StandInLast) by setting text and then done or wasCanceled.
	public class TouchScreenKeyboard {
		public static TouchScreenKeyboard StandInLast;
		public string text;
		public bool done, wasCanceled;

		public static TouchScreenKeyboard Open(string text) {
			return StandInLast = new TouchScreenKeyboard { text = text };
		}
	}
}
