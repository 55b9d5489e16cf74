// Stand-in for UnityEngine.Screen, ScreenOrientation and SleepTimeout (Unity engine): a screen whose size a test or the example sets (default 1280x720, 320 dpi).
namespace UnityEngine
{
	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }

	public sealed class SleepTimeout
	{
		public const int NeverSleep = -1, SystemSetting = -2;
	}

	public static class Screen
	{
		static Screen() { StandIn.ResetSteps.Add(() => { StandInSetSize(1280, 720); orientation = ScreenOrientation.LandscapeLeft; sleepTimeout = SleepTimeout.SystemSetting; fullScreen = true; }); }

		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;
		public static float dpi => 320f;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static bool fullScreen { get; set; } = true;

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			StandInSetSize(width, height);
			fullScreen = fullscreen;
		}

		// Stand-in only.
		public static void StandInSetSize(int w, int h)
		{
			width = w;
			height = h;
		}
	}
}
