/*
 * A throwable rock that serves both as a level pickup and as an inventory item. When a Player
 * touches it, a new Throwable is added to inventory, the rock's level record is removed, and the
 * rock is destroyed. Selecting the inventory item toggles camera drag forwarding. Dragging
 * computes an aim point up to 25 units from the holder and draws the predicted arc. Releasing
 * throws the rock using the player's LastThrowInfo unless it was cancelled. In flight, Update
 * integrates projectile motion through the recorded velocity changes and, at the final time,
 * notifies the hit object or emits a sound ring before destroying itself.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class RockController : MonoBehaviour, iCollectable, IHaveID {
    #region Basic Declarations
    private Player.ThrowHitInfo AnimateInfo;
    private float ThrownTimer;
    private bool isThrown = false;
    private int VelocityIndex;
    private Vector3 CurrentVelocity;

    private bool isActivated;

    public int I_ID { get; private set; }

    public bool IsHeld { get { return isActivated; } }
    #endregion

    private Vector3 CalculatedPosition;
    public Player Container;

    void Update()
    {
        if (!isThrown)
            return;

        float t = TimeController.DeltaTime(TimeController.Game);
        ThrownTimer += t;
        // At the end of the flight the timer is clamped and the landing is reported. Destroy is
        // deferred by Unity, so the rest of this Update still runs.
        if(ThrownTimer > AnimateInfo.FinalTime)
        {
            ThrownTimer = AnimateInfo.FinalTime;
            isThrown = false;
            if (AnimateInfo.Collided != null)
                AnimateInfo.Collided.ObjectThrown(this, transform.position);
            else
                CreateAudioRing.CreateRingWithRadius(20, transform.position, true, SoundType.RockThrown, 1.0f);
            Kill();
        }

        // Constant-acceleration step: p += v·t + ½·a·t², then v += a·t.
        transform.position += CurrentVelocity * t + 0.5f * LBF_Tools.a * t * t;
        CurrentVelocity += LBF_Tools.a * t;
        // For each recorded change whose time has passed, motion restarts from its stored position
        // and velocity and integrates only the leftover time. For example, a change at 1.0 with
        // the timer at 1.02 integrates 0.02 from that point.
        while(AnimateInfo.VelocityChanges[VelocityIndex].time < ThrownTimer)
        {
            t = ThrownTimer - AnimateInfo.VelocityChanges[VelocityIndex].time;
            transform.position = AnimateInfo.VelocityChanges[VelocityIndex].position;
            CurrentVelocity = AnimateInfo.VelocityChanges[VelocityIndex].velocity;
            transform.position += CurrentVelocity * t + 0.5f * LBF_Tools.a * t * t;
            CurrentVelocity += LBF_Tools.a * t;
            VelocityIndex++;
        }
    }

    public void OnDestroy()
    {
        LG_V3.LevelGenerator.CurrentLevelData.RegisteredObjects.Remove(I_ID);
    }

    public void Kill()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Enemies can never pick the rock up, and pickpocketing it does nothing.
    /// </summary>
    public bool AllowedToPickUp(EnemyIdentity i) { return false; }
    public void PickPocket(Player p) { }

    public void OnInventorySelect()
    {
        if (!isActivated)
        {
            CameraController.Instance.SetForwardingPointer("Rock Throw", new CameraController.CameraForwardPointer()
            {
                Drag = CacheThrowPosition,
                EndDrag = ThrowRock
            });
            Player.Instance.ClearPath(true);
            // isActivated toggles, so selecting the item a second time removes the drag
            // forwarding.
            isActivated = true;
        }
        else
        {
            CameraController.Instance.ClearForwarding("Rock Throw");
            isActivated = false;
        }
    }

    private bool CacheThrowPosition(UnityEngine.EventSystems.PointerEventData p)
    {
        Ray r = CameraController.Instance.CreateInputRay(p.position);
        
            Vector2 ScreenDirection;
            Vector2 pos = p.position;
            // The pointer is mapped to 0..1, both axes are flipped, and the result is scaled to
            // -1..1. The screen centre gives (0,0); pixel (0,0) gives (1,1), which is normalised
            // to about (0.707, 0.707).
            ScreenDirection = new Vector2(pos.x / Screen.width, p.position.y / Screen.height);
            ScreenDirection.y = 1 - ScreenDirection.y;
        ScreenDirection.x = 1 - ScreenDirection.x;
        ScreenDirection = ScreenDirection * 2 - Vector2.one;
            if (ScreenDirection.sqrMagnitude > 1)
                ScreenDirection.Normalize();
            CalculatedPosition = new Vector3(ScreenDirection.x, 0, ScreenDirection.y);
            // The aim direction is turned through the camera's gamepad helper, scaled to at most
            // 25 units, and offset from the holder's position.
            CalculatedPosition = CameraController.Instance.GamePadTransformHelper.TransformDirection(CalculatedPosition) * 25;
            CalculatedPosition += Container.transform.position;

            Player.Instance.DrawPhysicsLine(CalculatedPosition);
        return true;
    }

    public bool ThrowRock(UnityEngine.EventSystems.PointerEventData p)
    {
        // A cancelled throw only clears the inventory highlight, and the rock stays in inventory.
        if (!Player.Instance.LastThrowInfo.Cancel)
        {
            CacheThrowPosition(p);
            Thrown(Player.Instance.LastThrowInfo);
            Container.RemoveFromInventory(this);
        }
        else
            Container.InvIndicator.ClearActive();
        CameraController.Instance.ClearForwarding("Rock Throw");
        // Drag time scale is restored whether or not the rock was thrown.
        TimeController.Drag_TimeScale = 1f;
        isActivated = false;
        return true;
    }

    public void OnTriggerEnter(Collider other)
    {
        Player p = other.gameObject.GetComponent<Player>();
        
        if (p)
        {
            Container = p;
            // The inventory receives a new Throwable, not this object, and this pickup is then
            // destroyed.
            p.AddToInventory(new Throwable());
            LG_V3.LevelGenerator.CurrentLevelData.RemoveData(I_ID);
            GetComponent<Renderer>().enabled = false;
            GetComponent<Collider>().enabled = false;

            Destroy(gameObject);
        }
    }

    public void Thrown(Player.ThrowHitInfo hitinfo)
    {
        AnimateInfo = hitinfo;
        isThrown = true;
        ThrownTimer = 0;
        // Entry 0 is the launch state, so index 1 is the next pending change.
        CurrentVelocity = AnimateInfo.VelocityChanges[0].velocity;
        transform.position = AnimateInfo.VelocityChanges[0].position;
        VelocityIndex = 1;
        // The collider is turned off so the rock in flight cannot trigger a pickup.
        GetComponent<Collider>().enabled = false;
        GetComponent<Renderer>().enabled = true;
    }

    public void SetData(System.Collections.IDictionary Data)
    {
        I_ID = int.Parse(Data["I_id"].ToString());
        LG_V3.LevelGenerator.CurrentLevelData.RegisteredObjects.Add(I_ID, this);
    }

    GameObject IHaveID.gameObject { get { return gameObject; } }
}
