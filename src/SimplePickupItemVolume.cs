/*
 * A one-shot pickup volume: the first Player collider to enter gets a Throwable, or a
 * SpecialGroup01 when IsSpecialGroup is set. ContainsItem is then cleared, so later entries are
 * ignored.
 */
using UnityEngine;

public class SimplePickupItemVolume : MonoBehaviour, iTrigger {
	//Stores if the item is in the volume
	public bool ContainsItem = true;
	public bool IsSpecialGroup = true;

    public void TriggerEnter(Collider other) {
        if (!ContainsItem) return;
        Player p = other.GetComponent<Player>();
        if(p != null) {
            ContainsItem = false; 
            p.AddToInventory(IsSpecialGroup ? new Throwable.SpecialGroup01() : new Throwable());
        }
    }

	public void TriggerExit(Collider other) {
		
	}

}
