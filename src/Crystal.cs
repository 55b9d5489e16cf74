/*
 * A crystal collectable that any enemy identity may pick up; pickpocketing it only raises
 * OnItemPickup for one crystal, if anything is subscribed.
 */
using UnityEngine;

public class Crystal : iCollectable {
	public Crystal() {

	}
    public bool AllowedToPickUp(EnemyIdentity i) {
        return true;
    }

    /// <summary>
    /// Called when this object is selected from an inventory
    /// </summary>
    public void OnInventorySelect() {
    }




    public void PickPocket(Player p) {
        if (Item.OnItemPickup != null) {
            Item.OnItemPickup(new ItemPickupEvent() { target = ItemType.Crystal, value = 1, TargetPos = -Vector3.one });
        }
    }
}
