/*
 * Something that can die; the cause of death decides whether it may.
 */
using UnityEngine;

public interface iKillable {
	Transform transform { get; }
	bool CanBeKilledBySource(CauseOfDeath cod);
	void Kill(CauseOfDeath cod, Vector3 source);
}
