using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// --- Telekinesis: the server half. The lift, the hold, the throw, the two-stage slam.
internal class FriezaTelekinesisRunner : MonoBehaviour
{
    /// <summary>
    /// Lasts 0.3 s. The same value also sets the minimum lift height and the downward tilt of the
    /// landing hit, so changing it changes those too.
    /// </summary>
    public const float ThrowSeconds = 0.3f;

    // One lift a time per monster. A second grab on one already in the air does nothing.
    private static readonly HashSet<YAPYAP.NpcBehaviour> Lifting = new HashSet<YAPYAP.NpcBehaviour>();

    private string Key;
    private FriezaTelekinesisSpell spell;
    private NetworkIdentity caster;
    private YAPYAP.NpcBehaviour npc;
    private Vector3 dir;
    private Vector3 ground, top, landing;
    private float lift, t;
    private bool throwing, done, held;

    public bool Init(FriezaTelekinesisSpell spell, NetworkIdentity caster,
        YAPYAP.NpcBehaviour npc, Vector3 dir, float lift)
    {
        this.spell = spell; this.caster = caster; this.npc = npc; this.dir = dir; this.lift = lift;
        ground = npc.transform.position;
        // One that died since last time has no Destroy on its body, and without this its
        // object sits here forever. That object is what holds it in this set.
        Lifting.RemoveWhere(n => n == null);

        // One lift a time per NPC. Without this, mashing the back button raced two lifts on
        // one NPC -- each runner thinks it released what it took, and whoever goes first
        // frees the NPC the second one is still holding. The client's cooldown did not stop
        // it: Start is a Command, which is not rate limited at all.
        if (Lifting.Contains(npc)) return false;

        Key = HoldKeys.New("FriezaTelekinesis");
        // Hold it on the ground first, so it takes the slot before anything can move it.
        if (!NpcHold.Add(npc, Key)) return false;
        held = true;
        Lifting.Add(npc);

        // How far up it can go, so nobody gets put through the ceiling.
        float headroom = Combat.HeadroomAbove(ground + Vector3.up * 0.5f, npc.transform);
        // Stops 1.5 below the ceiling, between 0.3 and 1.8 up. Headroom 2.5 gives 1.0, headroom 5
        // gives 1.8, and headroom 1 gives 0.3.
        top = ground + Vector3.up * Mathf.Clamp(headroom - 1.5f, ThrowSeconds, 1.8f);

        // Any round start or end ends the lift. OnDestroy then puts the NPC back and drops the
        // hold.
        RoundEvents.Started += Stop; RoundEvents.Ended += Stop;
        return true;
    }

    private void Stop()
    {
        // The round events can fire after the component is gone. This is Unity's destroyed-object
        // check.
        if (this == null) return;
        Destroy(gameObject);
    }

    private void Update()
    {
        // Destroying is enough here, because OnDestroy releases the hold and the set entry.
        if (!NetworkServer.active || npc == null || npc.IsKilled) { Destroy(gameObject); return; }
        t += Time.deltaTime;

        // Stage 1: lift straight up off whatever it was on.
        if (t < lift)
        {
            // Eases in and out. The sine adds a wobble of up to 0.04.
            float p = Mathf.SmoothStep(0f, 1f, t / lift);
            FriezaKit.MoveNpc(npc, Vector3.Lerp(ground, top, p) + Vector3.up * (Mathf.Sin(t * 12f) * 0.04f));
            return;
        }

        // Stage 2: throw. It lands on the floor it was thrown at and never off the end
        // of a cliff.
        if (!throwing)
        {
            throwing = true;
            float dist = Mathf.Clamp(Cfg.FriezaTelekinesisThrowDistance.Value, 1f, 40f);
            float free = Combat.FreeDistance(top, dir, dist, 0.5f, npc.transform);
            landing = ground;
            // Walks back from the farthest free point 1 unit at a time. It takes the first floor
            // that top can see. With free 4.1 it tries 3.5, 2.5, 1.5 and 0.5, and if none fits it
            // lands back at ground.
            for (float d = Mathf.Max(0f, free - 0.6f); d >= 0f; d--)
            {
                if (Decoys.OnFloor(ground + dir * d, 2.5f, out Vector3 f)
                    && !Combat.BlockedByWall(top, f + Vector3.up, npc.transform))
                { landing = f; break; }
                if (d < 1f) break;
            }
        }
        // k² speeds it up toward the landing. The sine adds an arc that peaks 0.5 up halfway
        // through.
        float k = Mathf.Clamp01((t - lift) / ThrowSeconds);
        Vector3 at = Vector3.Lerp(top, landing, k * k) + Vector3.up * (Mathf.Sin(k * Mathf.PI) * 0.5f);
        FriezaKit.MoveNpc(npc, at);
        if (k >= 1f) Land();
    }

    private void Land()
    {
        if (done) return;
        done = true;
        FriezaKit.MoveNpc(npc, landing);
        // Drops the lift hold before the stun hold is taken under its own key. OnDestroy does not
        // release the stun, because done is set.
        NpcHold.Release(npc, Key);

        // The real hit, on landing.
        int dmg = Mathf.Max(0, Cfg.FriezaTelekinesisEnemyDamage.Value);
        FriezaKit.HitFresh(npc, dmg, dir + Vector3.down * ThrowSeconds, 0f, true, caster);

        float stun = Mathf.Clamp(Cfg.FriezaTelekinesisStunSeconds.Value, 0f, 10f);
        if (stun > 0f) NpcHold.Add(npc, Key + "Stun", stun);

        Combat.SmashObjects(caster, landing + Vector3.up * 0.6f,
            2.2f, 60, 8f);
        if (spell != null) spell.Slam(landing);
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        RoundEvents.Started -= Stop; RoundEvents.Ended -= Stop;
        // Only a runner that claimed the NPC clears it. One refused in Init must not free another
        // runner's entry.
        if (held && npc != null) Lifting.Remove(npc);
        // If the runner is killed mid-lift (caster died), put it back down.
        if (npc != null && held && !done)
        {
            // A dead NPC is not moved, but its hold is still released.
            if (!npc.IsKilled) FriezaKit.MoveNpc(npc, ground);
            NpcHold.Release(npc, Key);
        }
    }
}
