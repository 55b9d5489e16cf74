/// <summary>
/// The same list as LBF_SortedList under its other name.
/// </summary>
public class DORBEDEX_SortedList<Value, Sorter> : LBF_SortedList<Value, Sorter> { public DORBEDEX_SortedList(SortOrder order) : base(order) { } }
