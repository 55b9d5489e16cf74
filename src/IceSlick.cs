/*
 * Shows one random child look, spawns particles and a sound, then stuns pathing units entering its
 * trigger until its game-time life runs out, when it fades and destroys itself. Setup must run
 * first, since active stays false until then.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class IceSlick : MonoBehaviour
{
    public bool active;
    float lifeTime = 5f;
    public static IceSlick lastSlick = null;
    static int FadeHash = Animator.StringToHash("Fade");
    static float slipAnimTime = 2.709f;

    public void Setup(float time)
    {
        this.lifeTime = time;
        //set up graphics
        int choice = Random.Range (0, transform.childCount);
        // Enables exactly one child, because Random.Range with ints excludes the upper bound.
        for (int i = 0; i < transform.childCount; ++i)
            transform.GetChild (i).gameObject.SetActive (i == choice);
        try {
            var particles = AssetCatalog.Instantiate ("IceBoost_PS", transform.position, transform.rotation, -1f);
            particles.transform.parent = transform;
        } catch {
            Debug.LogError (@"No Ice Boost Particle System at IceBoost_PS in AssetCatalog");
        }

        AudioManager.PlaySoundEffect ("LBFIcePatchSFX", transform.position, 1f);
        // Static pointer to the newest slick; Close clears it only if no newer slick has replaced
        // it.
        lastSlick = this;
        active = true;
    }

    void Close()
    {
        // Cleared first so units entering during the 0.75s fade are not stunned.
        active = false;
        if (lastSlick == this)
            lastSlick = null;
        GetComponentInChildren<Animator> (false).SetTrigger (FadeHash);
        StartCoroutine (DelayedDestroy (0.75f));
    }

    IEnumerator DelayedDestroy(float time)
    {
        yield return new WaitForSeconds (time);
        Destroy (gameObject);
    }

    void Update()
    {
        if (lifeTime > 0) {
			lifeTime -= TimeController.DeltaTime (TimeController.Game);
            // lifeTime then stays at or below zero, so Close runs only once.
            if (lifeTime <= 0)
                Close ();
        }
    }

    void OnTriggerEnter(Collider col)
    {
        if (!active || !col.GetComponent<AIPather> ())
            return;
        // The stun lasts the smallest whole number of slip animations covering the remaining life:
        // lifeTime 5 gives 2.709*2 = 5.418, and 2.709 or less left gives 2.709.
        float animTimeModifier = slipAnimTime;
        if (animTimeModifier < lifeTime)
            while (animTimeModifier < lifeTime)
                animTimeModifier += slipAnimTime;
        col.GetComponent<AIPather> ().SurfaceStun (transform.position, "ICE", animTimeModifier);
       
    }

    void OnTriggerExit(Collider col)
    {
        if (!active || !col.GetComponent<AIPather> ())
            return;
    }
}
