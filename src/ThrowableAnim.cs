/*
 * Plays back a precomputed throw on a spawned object. Thrown seeds position and velocity from the
 * first recorded velocity change, and Update integrates constant acceleration in game time until
 * FinalTime. On arrival it snaps to the destination, notifies the receiver that was hit or emits
 * an audio ring, plays the break sound, lets the item spawn its debris and destroys itself.
 */
using UnityEngine;

public class ThrowableAnim : MonoBehaviour {
    Throwable.ThrowHitInfo AnimateInfo;
    float ThrownTimer;

    int VelocityIndex;
    Vector3 CurrentVelocity;

    Throwable Item;

    public void Thrown(Throwable.ThrowHitInfo hitinfo, Throwable Item) {
        this.Item = Item;
        AnimateInfo = hitinfo;
        ThrownTimer = 0;

        CurrentVelocity = AnimateInfo.VelocityChanges[0].velocity;
        transform.position = AnimateInfo.VelocityChanges[0].position;

        VelocityIndex = 1;
    }

    private void Update() {
        if (ThrownTimer == AnimateInfo.FinalTime) {
            return;
        }

        float dt = TimeController.DeltaTime(TimeController.Game);

        // dt is clamped so the timer lands on FinalTime instead of passing it, which is what
        // triggers the arrival branch.
        if(ThrownTimer + dt > AnimateInfo.FinalTime) {
            dt = AnimateInfo.FinalTime - ThrownTimer;
        }

        ThrownTimer += dt;

        if (ThrownTimer == AnimateInfo.FinalTime) {
            ThrownTimer = AnimateInfo.FinalTime;
            transform.position = AnimateInfo.Destination;
            if (Item != null) {
                if(AnimateInfo.Collided != null) {
                    AnimateInfo.Collided.ObjectThrown(Item, transform.position);
                } else {
                    CreateAudioRing.CreateRingWithRadius(23, transform.position, true, SoundType.RockThrown, 2, null);
                }

                AudioManager.PlaySoundEffect("ThrowableBreakSFX", transform.position, 1f);
                Item.OnKill(transform.position);
                Destroy(gameObject);
            }
            Player.Instance.OnThrowHit();
        } else {
            transform.position += CurrentVelocity * dt + 0.5f * DORBEDEX_Tools.a * dt * dt;
            CurrentVelocity += DORBEDEX_Tools.a * dt;
        }

        // Once the timer passes a recorded change, motion restarts from that record's position and
        // velocity for the leftover time: a change at 0.30 with the timer at 0.32 integrates 0.02.
        while (AnimateInfo.VelocityChanges[VelocityIndex].time < ThrownTimer) {

            dt = ThrownTimer - AnimateInfo.VelocityChanges[VelocityIndex].time;
            transform.position = AnimateInfo.VelocityChanges[VelocityIndex].position;
            CurrentVelocity = AnimateInfo.VelocityChanges[VelocityIndex].velocity;

            transform.position += CurrentVelocity * dt + 0.5f * DORBEDEX_Tools.a * dt * dt;
            CurrentVelocity += DORBEDEX_Tools.a * dt;

            VelocityIndex++;
        }
    }
}
