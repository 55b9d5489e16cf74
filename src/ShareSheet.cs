using UnityEngine;

public class ShareSheet : MonoBehaviour {
	static ShareSheet Instance;

	void Start() {
		if (Instance && Instance != this) {
			Destroy(this.gameObject);
			return;
		}

		if (!Instance) {
			this.name = "Share";
			DontDestroyOnLoad(this);
			//Create static reference as soon as this object is initialized
			Instance = this;
		}
	}

	private static AndroidJavaObject _Activity;

	private static AndroidJavaObject Activity {
		get {
			if (_Activity == null) {
				var  unityPlayerClass  =  new AndroidJavaClass("com.unity3d.player.UnityPlayer");
				_Activity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");   
			}
			return _Activity;
		}
	}

	private static AndroidJavaClass Class;


	public static void Share(string Title, string Text, string PathToImage) {
		SetupInstance();

		PathToImage = "file:///" + PathToImage;

		if (Class == null) {
			Class = new AndroidJavaClass("com.torlanex.ShareSheet");

		}

		Activity.Call("runOnUiThread", new AndroidJavaRunnable(() => {
			Class.CallStatic("Share", Activity, Title, Text, PathToImage);
		}));
	}

	static void SetupInstance() {
		//this could be done in Awake(), but for the sake of simplicity we'll do it on the first call instead
		if (Instance) {
			return; //we've already been setup, bail
		}

		var newObject = new GameObject("Share"); //create a new GameObject to parent us

		DontDestroyOnLoad(newObject); //don't destroy it when changing scenes, so we stick around

		Instance = newObject.AddComponent<ShareSheet>(); //set up our Instance
	}

	public void Result(string r) {
		Debug.Log("Share Result Recieved : " + r);
	}



}
