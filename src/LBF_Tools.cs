using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Shared helpers, also reached as DORBEDEX_Tools. The GameObject and string helpers can be called
/// either as extensions or as LBF_Tools.X(go).
/// </summary>
public static class LBF_Tools {

	public enum GroundLayer {
		Pathing,
		DuckerShadow,
	}

	/// <summary>
	/// Marks an enum field to be drawn as a flags mask in the inspector.
	/// </summary>
	public class EnumFlagsAttribute : PropertyAttribute { }

	/// <summary>
	/// The constant acceleration of thrown objects: v*t + 0.5*a*t*t.
	/// </summary>
	public static readonly Vector3 a = new Vector3(0, -9.81f, 0);

	static MonoBehaviour _LevelPump;
	/// <summary>
	/// Coroutine host that survives scene loads; created on first use.
	/// </summary>
	public static MonoBehaviour LevelPump {
		get {
			if( _LevelPump == null ){
				GameObject go = new GameObject("LevelPump");
				UnityEngine.Object.DontDestroyOnLoad(go);
				_LevelPump = go.Subscriber();
			}
			return _LevelPump;
		}
	}

	static Canvas _CanvasInstance;
	/// <summary>
	/// World-space canvas of the current scene that indicators and floating text are parented to;
	/// created on first use and gone with the scene.
	/// </summary>
	public static Canvas CanvasInstance {
		get {
			if( _CanvasInstance == null ){
				GameObject go = new GameObject("WorldCanvas");
				_CanvasInstance = go.AddComponent<Canvas>();
				_CanvasInstance.renderMode = RenderMode.WorldSpace;
				go.AddComponent<GraphicRaycaster>();
			}
			return _CanvasInstance;
		}
	}

	/// <summary>
	/// Loads a resource asynchronously and hands it to onLoaded. A component type is taken from the
	/// prefab's root.
	/// </summary>
	public static IEnumerator StandardLoadRoutine<T>( string resourcePath, Action<T> onLoaded ) where T : UnityEngine.Object {
		bool component = typeof(Component).IsAssignableFrom(typeof(T));
		ResourceRequest rr = component ? Resources.LoadAsync<GameObject>(resourcePath) : Resources.LoadAsync<T>(resourcePath);
		yield return rr;
		T res = component && rr.asset != null ? (rr.asset as GameObject).GetComponent(typeof(T)) as T : rr.asset as T;
		if( res == null ){
			Debug.LogError("Failed to load " + resourcePath);
			yield break;
		}
		onLoaded(res);
	}

	/// <summary>
	/// Height above the ground at which each overlay layer is drawn.
	/// </summary>
	public static float GetLayerOffset( GroundLayer layer ){
		return layer == GroundLayer.Pathing ? 0.1f : 0.05f;
	}

	/// <summary>
	/// The launch velocity that reaches to from from in flightTime under a.
	/// </summary>
	public static Vector3 calculateBestThrowSpeed( Vector3 from, Vector3 to, float flightTime ){
		return (to - from) / flightTime - 0.5f * a * flightTime;
	}

	public static void INT_Destroy( UnityEngine.Object o ){
		if( Application.isPlaying ) UnityEngine.Object.Destroy(o);
		else UnityEngine.Object.DestroyImmediate(o);
	}

	/// <summary>
	/// The SubscribeEvents of go, added when missing.
	/// </summary>
	public static SubscribeEvents Subscriber( this GameObject go ){
		SubscribeEvents s = go.GetComponent<SubscribeEvents>();
		return s ? s : go.AddComponent<SubscribeEvents>();
	}

	public static SubscribeEventsUI SubscriberUI( GameObject go ){
		SubscribeEventsUI s = go.GetComponent<SubscribeEventsUI>();
		return s ? s : go.AddComponent<SubscribeEventsUI>();
	}

	/// <summary>
	/// The first behaviour on go implementing T, or null; the caller casts it with as.
	/// </summary>
	public static MonoBehaviour GetInterface<T>( this GameObject go ){
		foreach( MonoBehaviour mb in go.GetComponents<MonoBehaviour>() ) if( mb is T ) return mb;
		return null;
	}

	public static List<MonoBehaviour> GetInterfaces<T>( this GameObject go ){
		return Filter<T>( go.GetComponents<MonoBehaviour>() );
	}

	public static List<MonoBehaviour> GetInterfacesInChildren<T>( GameObject go, bool includeInactive ){
		return Filter<T>( go.GetComponentsInChildren<MonoBehaviour>(includeInactive) );
	}

	static List<MonoBehaviour> Filter<T>( MonoBehaviour[] all ){
		List<MonoBehaviour> res = new List<MonoBehaviour>();
		foreach( MonoBehaviour mb in all ) if( mb is T ) res.Add(mb);
		return res;
	}

	/// <summary>
	/// Draws from the level's generator, so a seed gives the same level; max is exclusive.
	/// </summary>
	public static int Range( System.Random random, int min, int max ){
		return random.Next(min, max);
	}

	public static float Round( float value, int digits ){
		return (float)Math.Round(value, digits);
	}

	/// <summary>
	/// 1 when targetDir lies to the right of fwd around up, -1 to the left, 0 when in line.
	/// </summary>
	public static float AngleDir( Vector3 fwd, Vector3 targetDir, Vector3 up ){
		float dir = Vector3.Dot(Vector3.Cross(fwd, targetDir), up);
		return dir > 0 ? 1f : dir < 0 ? -1f : 0f;
	}

	/// <summary>
	/// Bounds of the meshes under go, in go's local space; false when there are none.
	/// </summary>
	public static bool CalcBounds( GameObject go, out Bounds bounds ){
		bounds = new Bounds();
		bool found = false;
		foreach( MeshFilter mf in go.GetComponentsInChildren<MeshFilter>() ){
			if( mf.sharedMesh == null ) continue;
			Bounds mb = mf.sharedMesh.bounds;
			for( int i = 0; i < 8; i++ ){
				Vector3 e = mb.extents;
				Vector3 corner = mb.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
				Vector3 p = go.transform.InverseTransformPoint(mf.transform.TransformPoint(corner));
				if( found ) bounds.Encapsulate(p);
				else { bounds = new Bounds(p, Vector3.zero); found = true; }
			}
		}
		return found;
	}

	/// <summary>
	/// "hh:mm:ss", hours not wrapped at a day.
	/// </summary>
	public static string DateTimeStringFromSeconds( float seconds ){
		TimeSpan t = TimeSpan.FromSeconds(Math.Ceiling(Math.Max(0, seconds)));
		return string.Format("{0:00}:{1:00}:{2:00}", (int)t.TotalHours, t.Minutes, t.Seconds);
	}

	public static Quaternion GetRotation( Matrix4x4 m ){ return Quaternion.LookRotation(m.GetColumn(2), m.GetColumn(1)); }
	public static Vector3 GetScale( Matrix4x4 m ){ return new Vector3(m.GetColumn(0).magnitude, m.GetColumn(1).magnitude, m.GetColumn(2).magnitude); }
	public static Vector3 GetPosition( Matrix4x4 m ){ return m.GetColumn(3); }

	/// <summary>
	/// True when every bit of flag is set in flags.
	/// </summary>
	public static bool Has<T>( this T flags, T flag ) where T : struct, Enum {
		return flags.HasFlag(flag);
	}

	public static IEnumerable<string> GetSplit( this string s, char separator ){
		return s.Split(separator);
	}
}
