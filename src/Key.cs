/*
 * A key collectable that identities with any of the Hunter, ShockTrooper, Camouflage, Heavy or
 * Trooper flags may pick up. Pickpocketing it plays pickup animation 2 on the player instance and
 * raises OnItemPickup for one key.
 */
using UnityEngine;

public class Key : iCollectable {
	public Key () {
	}

    public bool AllowedToPickUp(EnemyIdentity i) {
        return (i & (EnemyIdentity.Hunter | EnemyIdentity.ShockTrooper | EnemyIdentity.Camouflage | EnemyIdentity.Heavy | EnemyIdentity.Trooper)) != 0;
    }

    public void OnInventorySelect() {

    }

	public void PickPocket (Player p) {
		if (Player.Instance) Player.Instance.DoPickupAnimation(2);
        if(Item.OnItemPickup != null) {
            Item.OnItemPickup(new ItemPickupEvent() { target = ItemType.Key, value = 1, TargetPos = -Vector3.one });
        }
	}
}
