// Stand-in for UnityEngine.AndroidJavaObject, AndroidJavaClass and AndroidJavaRunnable (Unity engine): there is no device; each call is logged, a runnable passed to it is run (as runOnUiThread would), and GetStatic gives a stand-in object for object types, else the default.
namespace UnityEngine
{
	public delegate void AndroidJavaRunnable();

	public class AndroidJavaObject
	{
		string n;
		public AndroidJavaObject(string className, params object[] args) { n = className; }

		public void Call(string methodName, params object[] args) { Run(methodName, args); }
		public void CallStatic(string methodName, params object[] args) { Run(methodName, args); }
		public T GetStatic<T>(string fieldName)
		{
			return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(n + "." + fieldName) : default(T);
		}

		void Run(string m, object[] args)
		{
			Debug.Log("Android: " + n + "." + m + "(" + string.Join(", ", args) + ")");
			foreach (var a in args)
				(a as AndroidJavaRunnable)?.Invoke();
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
