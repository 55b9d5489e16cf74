// Stand-in for Unity's IMGUI (GUI, GUIStyle, GUIStyleState, TextAnchor), Gizmos and TouchScreenKeyboard: nothing draws; controls return the value they were given.
namespace UnityEngine {
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public static class GUI {
		public static Color color = Color.white;
		public static bool enabled = true;
		public static void BeginGroup(Rect position) { }
		public static void EndGroup() { }

		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
		public static bool Button(Rect position, string text) { return false; }
		public static bool Toggle(Rect position, bool value, string text) { return value; }
		public static string TextField(Rect position, string text) { return text; }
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
