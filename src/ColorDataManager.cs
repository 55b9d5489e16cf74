/*
 * Keeps a tree of named color and atlas entries, addressed by paths whose segments are joined with
 * '_', built from JSON stored on a Resources prefab. Import parses that JSON into Items and caches
 * each item's full path; callers step it as a coroutine or let the first lookup drain it through
 * InstantInit. GetItem walks paths, AddColorAtPath and AddItemAtPath create missing nodes, and
 * Sub/Unsub attach handlers fired when Color or AtlasLookup actually change.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using MiniJSON;

public static class ColorDataManager
{
		public class Item
		{
				public string Name = string.Empty;
				/// <summary>
				/// Starts as an empty handler so Invoke works before any Sub call adds to it.
				/// </summary>
				public Action<Item> OnItemChange = (b) => {
				};

				//////CACHED SEARCH DATA
				string _LastFullNameSearch = string.Empty;

				public override string ToString ()
				{
						return string.Format ("[ FullPath : {0} Color : {1} Atlas : {2} ]", LastFullNameSearch, Color, _AtlasLookup);
				}

				/// <summary>
				/// Computed on first read by searching the tree, then cached; an item absent from
				/// the tree yields an empty string, which is not cached, so the search repeats on
				/// each read.
				/// </summary>
				public string LastFullNameSearch {
						get {
								if (string.IsNullOrEmpty (_LastFullNameSearch))
										_LastFullNameSearch = ColorDataManager.DoNameSearch (this);
								return _LastFullNameSearch;
						}
				}
				//////////////////////////////////////

				/// <summary>
				/// Has this item been expanded in the editor, this is just a helper flag
				/// has no meaning outside of the editor class
				/// </summary>
				public bool expanded = false;

				public List<Item> Grouped = new List<Item> ();
				//////DATA
				public bool HasGroup {
						get {
								return Grouped.Count > 0;
						}
				}

				public bool HasColor = false;
				/// <summary>
				/// The event fires only when the new value differs; FromHash writes the backing
				/// fields directly, so loading raises no events.
				/// </summary>
				public Color Color {
						get {
								return _Color;
						}
						set {
								var New = value != _Color;
								_Color = value;
								if (New)
										OnItemChange.Invoke (this);
						}
				}

				public bool HasTexture = false;
				Texture2D _Texure = null;
				string _AtlasLookup = string.Empty;
				public string AtlasLookup {
						get {
								return _AtlasLookup;
						}
						set {
								var New = value != _AtlasLookup;
								_AtlasLookup = value;
								if (New)
										OnItemChange.Invoke (this);
						}
				}
				///////////////////

				Color _Color = Color.white;
				/// <summary>
				/// A non-empty DefaultPath preloads the cached path, so LastFullNameSearch returns
				/// it without a tree search.
				/// </summary>
				public Item (string DefaultPath = "")
				{
						_LastFullNameSearch = DefaultPath;
				}

				public List<Color> GetColors ()
				{
						var Colors = new List<Color> ();
						for (int i = 0; i < Grouped.Count; i++)
								if (Grouped [i].HasColor) {
										Colors.Add (Grouped [i]._Color);
								}
						return Colors;
				}

				/// <summary>
				/// Integer Random.Range excludes the upper bound, so indexes 0 to Count-1 are
				/// possible and Grouped must be non-empty. An unnamed child reports its index as
				/// name, which Find accepts, so the built path resolves back to it.
				/// </summary>
				public Item GetRandom (out string name)
				{
						var ndex = UnityEngine.Random.Range (0, Grouped.Count);
						var find = Grouped [ndex];
						if (string.IsNullOrEmpty (find.Name))
								name = ndex.ToString ();
						else
								name = find.Name;

						return find;
				}

				/// <summary>
				/// A name match wins over an index: for "2" a child named "2" beats Grouped[2]. On
				/// failure Found is left unchanged, which the AddAtPath methods rely on.
				/// </summary>
				public bool Find (string name, ref Item Found)
				{
						for (int i = 0; i < Grouped.Count; i++)
								if (Grouped [i].Name == name) {
										Found = Grouped [i];
										return true;
								}
						int ndex = 0;

						if (int.TryParse (name, out ndex)) {
								if (Grouped.Count > ndex) {
										Found = Grouped [ndex];
										return true;
								} else
										return false;
						}
						return false;
				}

				public void FindFullPathNames ()
				{
						var s = LastFullNameSearch;
						for (int i = 0; i < Grouped.Count; i++) {
								Grouped [i].FindFullPathNames ();
						}
				}

				#region SERIALIZATION

				/// <summary>
				/// Colors are stored as four 0–255 byte values; "c", "g" and "a" are written only
				/// when present.
				/// </summary>
				public IDictionary ToHash (ref List<Texture2D> Texs)
				{
						Hashtable h = new Hashtable ();
						h.Add ("n", Name);
						if (HasColor) {
								Color32 c32 = _Color;
								h.Add ("c", new List<object> (){ c32.r, c32.g, c32.b, c32.a });

						} 


						if (Grouped.Count > 0) {
								var groups = new List<object> ();
								for (int i = 0; i < Grouped.Count; i++) {
										var g = Grouped [i].ToHash (ref Texs);
										groups.Add (g);
								}
								h.Add ("g", groups);
						}

						if (!string.IsNullOrEmpty (_AtlasLookup)) {
								h.Add ("a", _AtlasLookup);
						}

						return h;
				}

				/// <summary>
				/// "n" is required; a present "a" also sets HasTexture, and "c" must hold four
				/// integers in r, g, b, a order.
				/// </summary>
				public static Item FromHash (IDictionary data, ref Texture2D[] Texs)
				{
						Item New = new Item (string.Empty);
						New.Name = data ["n"].ToString ();

						if (data.Contains ("a")) {
								New._AtlasLookup = data ["a"].ToString ();
								New.HasTexture = true;
						}

						if (data.Contains ("c")) {
								New.HasColor = true;
								var cc = data ["c"] as IList;
								Color32 c32;
								c32.r = (byte)int.Parse (cc [0].ToString ());
								c32.g = (byte)int.Parse (cc [1].ToString ());
								c32.b = (byte)int.Parse (cc [2].ToString ());
								c32.a = (byte)int.Parse (cc [3].ToString ());
								New._Color = c32;
						}

						if (data.Contains ("g")) {
								var g = data ["g"] as IList;
								for (int i = 0; i < g.Count; i++) {
										New.Grouped.Add (FromHash (g [i] as IDictionary, ref Texs));
								}
						}

						return New;
				}
				#endregion
		}

		#region PUBLIC_METHODS
		static ColorDataManager ()
		{
				Import ();
		}

		static List<Item> _ColorData;

		static bool _IsInit = false;
		public static List<Item> ColorData {
				get {
						if (!_IsInit)
								InstantInit ();
						return _ColorData;
				}
		}

		public static void InstantInit ()
		{
				var i = Import ();
				
				while (i.MoveNext ()) {
				}
		}

		/// <summary>
		/// With FromSplash the prefab is loaded asynchronously into _Serialized; otherwise
		/// Serialized loads it synchronously on demand.
		/// </summary>
		public static IEnumerator Import (bool FromSplash = false)
		{
				List<Item> Items = new List<Item> ();

				if (FromSplash) {
						ResourceRequest r = Resources.LoadAsync<GameObject> ("ColorDataManager");
						yield return new AsyncOperationEO (r, 0, 0.33f);
						if (r.asset) {
								_Serialized = (r.asset as GameObject).GetComponent<ColorDataManagerObj> ();
						}
				}

				IList objects = null;
				#region STACK COROUTINE ITEM DATA

				var eo = Json.AsyncParser.BeginParse (Serialized.Data, (o) => {
						objects = (IList)o;
				}, 2);
				while (eo.MoveNext())
						yield return 0.66f;
				#endregion

			
				if (objects != null)
						for (int i = 0; i < objects.Count; i++) {
								Items.Add (Item.FromHash (objects [i] as IDictionary, ref Serialized.Lookup));
						}

				_ColorData = Items;
				// Must precede the path loop: FindFullPathNames leads to DoNameSearch, which would
				// otherwise call InstantInit and start Import again.
				_IsInit = true;

				for (int i = 0; i < Items.Count; i++)
						Items [i].FindFullPathNames ();
		}

		/// <summary>
		/// An item with no color but with children is swapped for a random child whose name extends
		/// the path; for "Tree" with children "Dark" and "Light", NewPath may become "Tree_Light".
		/// </summary>
		public static bool GetItem (string Name, out Item c, out string NewPath, bool getRandom = true)
		{
				if (!_IsInit)
						InstantInit ();
				NewPath = Name;
				c = GetItem (Name);
				if (c == null)
						return false;

				if (!c.HasColor && c.HasGroup)
						if (getRandom) {
								string name;
								c = c.GetRandom (out name);	
								NewPath = Name + "_" + name;
						}			
			
				return true;


		}

		/// <summary>
		/// Returns false if the path is missing, has no children, or none of its children has a
		/// color; Colors is never null.
		/// </summary>
		public static bool GetColors ( string Name, out List<Color> Colors)
		{
				if (!_IsInit)
						InstantInit ();
				Colors = new List<Color> ();
				var i = GetItem (Name);
				if (i == null)
						return false;
				if (!i.HasGroup) {
						return false;
				}
				Colors = i.GetColors ();
				return Colors.Count > 0;
		}

		public static ShaderQuality CurrentQuality;

		/// <summary>
		/// All three keywords are cleared before the chosen one is enabled. Shadow distance is
		/// restored because SetQualityLevel applies the level's own shadow settings. High maps to
		/// level 1, the rest to 0.
		/// </summary>
		public static void SetShaderQuality (ShaderQuality Quality)
		{
				Shader.DisableKeyword (ShaderQuality.Low.ToString ());
				Shader.DisableKeyword (ShaderQuality.Medium.ToString ());
				Shader.DisableKeyword (ShaderQuality.High.ToString ());

				var Dist = QualitySettings.shadowDistance;

				QualitySettings.SetQualityLevel (Quality == ShaderQuality.High ? 1 : 0);

				QualitySettings.shadowDistance = Dist;

				Shader.EnableKeyword (Quality.ToString ());

				CurrentQuality = Quality;
		}

		/// <summary>
		/// Finds or creates the root, then for each further segment moves to the matching child or
		/// adds one, so "A_B_C" creates whatever part of that chain is missing before the leaf's
		/// color is set.
		/// </summary>
		public static void AddColorAtPath (string Name, Color c)
		{
				if (!_IsInit)
						InstantInit ();
				if (string.IsNullOrEmpty (Name))
						return;
				var Names = Name.Split ('_');
				if (Names.Length == 0)
						return;

				int n = 0;
				var s = Names [n];

				Item i = null;
				for (int j = 0; j < ColorData.Count; j++)
						if (ColorData [j].Name == s) {
								i = ColorData [j];
								break;
						}

				if (i == null) {
						i = new Item ();
						i.Name = Names [n];
						ColorData.Add (i);
				}

				for (int j = 1; j < Names.Length; j++) {
						if (!i.Find (Names [j], ref i)) {
								var ni = new Item ();
								ni.Name = Names [j];
								i.Grouped.Add (ni);
								i = ni;
						}
				}

				i.Color = c;
				i.HasColor = true;
		}

		/// <summary>
		/// Same walk as AddColorAtPath, creating missing nodes, but sets no color.
		/// </summary>
		public static void AddItemAtPath (string Name)
		{
				if (!_IsInit)
						InstantInit ();
				if (string.IsNullOrEmpty (Name))
						return;
				var Names = Name.Split ('_');
				if (Names.Length == 0)
						return;

				int n = 0;
				var s = Names [n];

				Item i = null;
				for (int j = 0; j < ColorData.Count; j++)
						if (ColorData [j].Name == s) {
								i = ColorData [j];
								break;
						}

				if (i == null) {
						i = new Item ();
						i.Name = Names [n];
						ColorData.Add (i);
				}

				for (int j = 1; j < Names.Length; j++) {
						if (!i.Find (Names [j], ref i)) {
								var ni = new Item ();
								ni.Name = Names [j];
								i.Grouped.Add (ni);
								i = ni;
						}
				}

		
		}

		/// <summary>
		/// Does nothing when the path does not resolve; the handler is not kept for later.
		/// </summary>
		public static void Sub (string Name, Action<Item> Action)
		{
				var i = GetItem (Name);
				if (i != null)
						i.OnItemChange += Action;
		}

		public static void Unsub (string Name, Action<Item> Action)
		{
				var i = GetItem (Name);
				if (i != null)
						i.OnItemChange -= Action;
		}

		#endregion
		#region SERIALZIATION

		private static ColorDataManagerObj _Serialized;

		/// <summary>
		/// Loads the prefab synchronously when Import has not set it; the Unity null check also
		/// reloads after the object is destroyed.
		/// </summary>
		private static ColorDataManagerObj Serialized {
				get {
						
						if (!_Serialized)
								_Serialized = (Resources.Load<GameObject> ("ColorDataManager")).GetComponent<ColorDataManagerObj> ();
						
						return _Serialized;
				}
		}

		#endregion

		/// <summary>
		/// The first segment must name a root exactly; later ones match a child by name or, through
		/// Find, by index, so "Tree_2" can reach the third child of "Tree". Any unmatched segment
		/// returns null.
		/// </summary>
		static Item GetItem (string Name)
		{
				if (!_IsInit)
						InstantInit ();

				if (string.IsNullOrEmpty (Name))
						return null;
				Item Search = null;

				List<Item> Check = ColorData;
				foreach (var s in Name.GetSplit ('_')) {
						Item Parent = null;

						if (Search == null) {
								Check = ColorDataManager.ColorData;
						} else {		
								Check = Search.Grouped;
								Parent = Search;
								Search = null;
						}

						for (int i = 0; i < Check.Count; i++) {
								if (Check [i].Name == s) {
										Search = Check [i];				
										break;
								}
						}
						if (Search == null && (Parent == null || !Parent.Find (s, ref Search)))
								return null;
				}

				return Search;

		}

		static string DoNameSearch (Item item)
		{
				if (!_IsInit)
						InstantInit ();
				Stack<string> Path = new Stack<string> ();

				for (int i = 0; i < ColorData.Count; i++) {
						if (item == ColorData [i]) {
								Path.Push (item.Name);
								break;
						} else if (DoNameSearch_Rec (ColorData [i], item, ref Path)) {
								Path.Push (ColorData [i].Name);
								break;
						}
				}

				string FullPath = string.Empty;
				while (Path.Count > 0) {
						if (!string.IsNullOrEmpty (FullPath))
								FullPath += "_";
						FullPath += Path.Pop ();
				}

				return FullPath;
		}

		static bool DoNameSearch_Rec (Item Current, Item search, ref Stack<string> Path)
		{
				for (int i = 0; i < Current.Grouped.Count; i++) {
						if (search == Current.Grouped [i]) {
								Path.Push (search.Name);
								return true;
						}
						if (DoNameSearch_Rec (Current.Grouped [i], search, ref Path)) {
								Path.Push (Current.Grouped [i].Name);
								return true;
						}
				}
				return false;
		}
}
