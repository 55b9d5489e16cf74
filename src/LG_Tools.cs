/*
 * Helpers for square level templates stored as text. LG_Tools converts between an int grid and
 * rows of one character per cell. SerializedPiece wraps one saved piece: its mask, object data,
 * dependency bits and difficulty, and isValid filters pieces on these. AtlasInstance captures a
 * renderer's mesh and material. LBF_SortedList keeps values in a linked list ordered by a key, and
 * places each new entry by walking from where the previous insertion stopped.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;

public static class LG_Tools {
	/// <summary>
	/// Cell values 0 to 9 are written as their digit; larger values need an entry here, so 10
	/// becomes 'A'.
	/// </summary>
	static Dictionary<int, char> IdOverflow = new Dictionary<int, char>() {{10, 'A'}};
	static Dictionary<char, int> IdOverflowReversed;
	
	/// <summary>
	/// Builds the reverse map once so GetInt can turn 'A' back into 10; entries added to IdOverflow
	/// work in both directions.
	/// </summary>
	static LG_Tools() {
		IdOverflowReversed = new Dictionary<char, int>();
		foreach (var keypair in IdOverflow) IdOverflowReversed.Add(keypair.Value, keypair.Key);
	}
	
	/// <summary>
	/// Writes TemplateSize rows of TemplateSize characters, with the splitter between rows and none
	/// after the last. A 2x2 mask {{1,0},{10,3}} with "|" gives "10|A3".
	/// </summary>
	public static string MaskToString( int[,] Mask , string splitter = "\n", int TemplateSize = 12){
		StringBuilder b = new StringBuilder();
		for( int i = 0 ; i < TemplateSize ; i ++ ){
			for( int j = 0 ; j < TemplateSize ; j ++ ){
				b.Append(GetChar(Mask[i,j]));
			}
			if( i != TemplateSize - 1) b.Append(splitter);
		}
		return b.ToString();
	}
	
	public static int[,] StringToMask( string s , string splitter = "\n", int TemplateSize = 12){
		int[,] Mask = new int[TemplateSize, TemplateSize];
		// Empty entries are dropped, so doubled splitters add no blank rows. Fewer than
		// TemplateSize rows, or shorter rows, make the indexing below throw.
		string[] lines = s.Split( new string[]{splitter}, StringSplitOptions.RemoveEmptyEntries );
		// Empty or splitter-only input yields an all-zero grid.
		if (lines.Length < 1) return new int[TemplateSize, TemplateSize];
		for( int i = 0 ; i < TemplateSize ; i ++ ){
			for( int j = 0 ; j < TemplateSize ; j ++ ){
				Mask[i,j] = GetInt(lines[i][j]);
			}
		}
		return Mask;
	}
	
	private static char GetChar( int i ){
		if( i < 10 ) return i.ToString()[0];
		// Unknown values log an error and fall back to '0', so that cell reads back as 0.
		if (!IdOverflow.ContainsKey(i)) {
			Debug.LogError("Unsupported ID !! " + i);
			return '0';
		}
		return IdOverflow[i];
	}
	
	private static int GetInt( char c ){
		int ID;
		if( int.TryParse(c.ToString(), out ID)) return ID;
		
		if (IdOverflowReversed.ContainsKey(c)) return IdOverflowReversed[c];
		
		Debug.LogError("Unsupported ID! " + c);
		return 0;
	}
}

/// <summary>
/// One saved level piece. Its mask text is parsed on demand, and object counts are tallied when the
/// piece is created.
/// </summary>
public class SerializedPiece{
	public string serializedMask = string.Empty;
	string _ShapeMask = string.Empty;
	int _Len=-1;
	public int Difficulty;
	public int Dependancies;
	public string Name = "Unknown";
	public List<object> ObjectData;
	
	public SerializedPiece(){
	
	}
	
	/// <summary>
	/// The grid side is the width of the first "|"-separated row, so "10|A3" gives 2. It is
	/// measured once and cached in _Len, where -1 means not yet measured.
	/// </summary>
	int Length { get{
			if( _Len == -1){
				_Len = serializedMask.Split( '|' )[0].Length;
			}
			return _Len;
	} }
	
	/// <summary>
	/// Parsed again on every access.
	/// </summary>
	public int[,] GroundMask { get { return LG_Tools.StringToMask( serializedMask, "|", Length ); } }
	
	public string ShapeMask {
		get {
			// Computed on first use and cached; every nonzero cell becomes 1, so "10|A3" yields
			// "10|11".
			if( _ShapeMask == string.Empty ){
				int[,] mask = LG_Tools.StringToMask( serializedMask, "|", Length );
				for( int i = 0 ; i < Length ; i ++ ){
					for( int j = 0 ; j < Length ; j ++ ){
						if( mask[i,j] > 0 ) mask[i,j] = 1;
					}
				}
				_ShapeMask = LG_Tools.MaskToString( mask, "|", Length );
			}
			return _ShapeMask;
		}
	}
	
	public int Count_LBF { get; private set;}
	public int Count_Enemies { get; private set;}
	public int Count_Evidence { get; private set;}
	
	public static SerializedPiece Create(object obj, string Name){
		SerializedPiece p = Create(obj);
		p.Name = Name;
		return p;
	}
	
	/// <summary>
	/// Returns null for non-dictionary input and needs the keys "m" and "d". It counts object IDs:
	/// 10 as LBF, 0 to 5 as enemies and 11 as evidence; other IDs are not counted.
	/// </summary>
	public static SerializedPiece Create(object obj){
		var dict = obj as IDictionary;
		if (dict == null) return null;
	
		SerializedPiece o = new SerializedPiece();
		o.serializedMask = dict["m"].ToString();
		o.ObjectData = (List<object>)dict["d"];
		for (int i = 0; i < o.ObjectData.Count; i ++){
			IDictionary data = o.ObjectData[i] as IDictionary;
			int ID = int.Parse(data["i"].ToString());
			if( ID == 10) o.Count_LBF ++;
			else if( ID < 6 && ID >= 0 ) o.Count_Enemies ++;
			else if( ID == 11) o.Count_Evidence ++;
		}
		// "D" may be a list whose entries are ORed together, so [1, 4] gives 5, or a single
		// number.
		if (dict.Contains ("D")){
			if (dict["D"] is IList) {
				var DependancyList = (IList)dict["D"];
				for (int i = 0 ; i < DependancyList.Count; i ++){
					o.Dependancies |= (int.Parse(DependancyList[i].ToString()));
				}
			} else {
				o.Dependancies = int.Parse(dict["D"].ToString());
			}
		}
		if (dict.Contains ("h")) o.Difficulty = int.Parse(dict["h"].ToString());
		
		return o;
	}
	
	public IDictionary ToDict(){
		Hashtable h = new Hashtable();
		h.Add("m", serializedMask);
		// The MiniJSON round trip builds new nested objects, so the dictionary shares no lists
		// with ObjectData.
		h.Add("d", MiniJSON.Json.Deserialize(MiniJSON.Json.Serialize(ObjectData)));
		h.Add("D", Dependancies);
		h.Add("h", Difficulty);
		return h;
	}
	
	
	/// <summary>
	/// Passes when the piece's difficulty is at most the given one and every bit of its
	/// Dependancies is also set in the given mask. Piece bits 5 pass against 7 but fail against 6,
	/// since 5 &amp; 6 is 4.
	/// </summary>
	public bool isValid( int Difficulty, int Dependancies ){
		if( this.Difficulty > Difficulty ) return false;
		return this.Dependancies == ( Dependancies & this.Dependancies );
	}
	
	/// <summary>
	/// The copy goes through ToDict and Create, so Name resets to "Unknown" and the counts are
	/// recomputed.
	/// </summary>
	public static SerializedPiece Copy( SerializedPiece p ){
		return Create(p.ToDict());
	}
	
}





/// <summary>
/// MeshID and Mat stay unset when the filter has no mesh or the renderer has no material. IsValid
/// also requires a main texture.
/// </summary>
public class AtlasInstance{
	public Renderer Renderer;
	public MeshFilter Filter;
	public int MeshID;
	public Material Mat;
	public AtlasInstance( MeshFilter mf, Renderer mr){
		Renderer = mr;
		Filter = mf;
		if( mf.sharedMesh ) MeshID = mf.sharedMesh.GetInstanceID();
		if( mr.sharedMaterial ) Mat = mr.sharedMaterial;
	}
	public bool IsValid { get { return Mat && Filter && Renderer && Filter.sharedMesh && Mat.mainTexture; } }
}



public class LBF_SortedList<Value, Sorter> : IEnumerable{

	public struct ListSortItem{
		public Value Object;
		public Sorter Sorter;
		public ListSortItem( Value o, Sorter value){ Object = o; Sorter = value; }
	}
	
	/// <summary>
	/// Each value is the comparison result, current key against new key, that moves the search
	/// forward. With Decending, larger keys come first; with Acending, smaller keys come first.
	/// </summary>
	public enum SortOrder{
		Acending = -1,
		Decending = 1,
	}
	
	LinkedList<ListSortItem> SortedList = new LinkedList<ListSortItem>();
	SortOrder Order;
	/// <summary>
	/// An insertion cursor kept between Add calls, so each search starts where the previous one
	/// stopped; Clear resets it.
	/// </summary>
	LinkedListNode< ListSortItem > Current;
	
	public LBF_SortedList( SortOrder order ){ Order = order; }
	
	public LinkedList<ListSortItem> GetInnerList() { return SortedList; }
	
	public int Count { get { return SortedList.Count; } }
	public bool Contains( Value t ){
		foreach (var item in SortedList) if( item.Object.Equals(t) ) return true;
		return false;
	}
	public void Clear(){ Current = null; SortedList.Clear(); }
	
	/// <summary>
	/// Both throw when the list is empty, since First and Last are then null.
	/// </summary>
	public Value First { get { return SortedList.First.Value.Object; } }
	public Value Last { get { return SortedList.Last.Value.Object; } }
	
	/// <summary>
	/// The walk direction is fixed by the first comparison, and the walk stops at an equal key or
	/// where the comparison flips. In a Decending list [9,5,2] starting at 9, adding 4 passes 9 and
	/// 5, stops at 2 and inserts before it.
	/// </summary>
	public LinkedListNode< ListSortItem > Add( Value t, Sorter sort ){
		var x = new ListSortItem( t, sort);
		if( SortedList.Count == 0 ) return SortedList.AddFirst( x );
		
		if( Current == null ) Current = SortedList.First;
		
		// -2 means no comparison has been made yet.
		int EntryCompare = -2;
		int current_c = 0;
		while( Current != null ){
			current_c = Comparer<Sorter>.Default.Compare( Current.Value.Sorter, x.Sorter );
			if( EntryCompare == -2 ) EntryCompare = current_c;
			if( current_c == 0 ) break;
			if( current_c != EntryCompare ) break;
			
			if( current_c == (int)Order ) Current = Current.Next;
			else Current = Current.Previous;
		}
		// An equal key inserts after the match. A walk that runs off either end inserts at that
		// end.
		if( current_c == 0 ) return SortedList.AddAfter( Current, x);
		if( current_c == (int)Order ) {
			if( Current == null ) return SortedList.AddLast(x);
			return SortedList.AddAfter( Current, x );
		}
		else {
			if( Current == null ) return SortedList.AddFirst(x);
			return SortedList.AddBefore( Current, x );
		}
	}
	
	/// <summary>
	/// Typed, so foreach with var gives Value.
	/// </summary>
	public SortedListEnum GetEnumerator(){ return new SortedListEnum( SortedList ); }
	IEnumerator IEnumerable.GetEnumerator(){ return GetEnumerator(); }
	
	/// <summary>
	/// CurrentNode null means before the start, so the first MoveNext goes to the head and Reset
	/// restarts.
	/// </summary>
	public class SortedListEnum:IEnumerator{
		public LinkedList<ListSortItem> values;
		LinkedListNode<ListSortItem > CurrentNode;
		
		public SortedListEnum( LinkedList<ListSortItem> list ){ values = list; }
		
		object IEnumerator.Current { get { return Current; } }
		public bool MoveNext(){
			if( CurrentNode != null ) CurrentNode = CurrentNode.Next;
			else CurrentNode = values.First;
			return CurrentNode != null;
		}
		public void Reset(){ CurrentNode = null; }
		
		public Value Current{
			get { if( CurrentNode == null ) throw new InvalidOperationException();
				return CurrentNode.Value.Object;
			}
		}
	
	}
		/// <summary>
		/// Copies the values in list order through the typed enumerator.
		/// </summary>
		public Value[] ToArray(){
			Value[] newArray = new Value[Count];
			int index = 0;
			foreach (Value item in this) {
				newArray[index] = item;
				index++;
			}
			return newArray;
		}	
}
