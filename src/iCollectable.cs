/// <summary>
/// A pickable item: enemy pick-up rule, inventory selection and pickpocketing.
/// </summary>
public interface iCollectable {
	bool AllowedToPickUp(EnemyIdentity i);
	void OnInventorySelect();
	void PickPocket(Player p);
}
