using System.Collections;

/// <summary>
/// A level-editor component: draws its options and round-trips its level piece data.
/// </summary>
public interface CustomInspector {
	float RectHeight { get; }
	int Dependancy { get; }
	int TypeID { get; }
	bool DrawData();
	IDictionary ToDict();
	void FillData(IDictionary dict);
	void AddTemporary(UnityEngine.Object o);
	void OnDestroy();
}
