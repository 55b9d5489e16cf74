/// <summary>
/// Kind of level pickup (Item.itemType, ItemPickupEvent.target).
/// </summary>
public enum ItemType {
	Bone,
	Cage,
	Crystal,
	Evidence,
	Key
}
