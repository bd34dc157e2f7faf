using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// ---------------- Flash Rasengan ---------------

/// <summary>
/// The Flash Rasengan. It picks the nearest monster the cast reaches for, holds it, and teleports the caster above it
/// (or beside it when there is no room overhead). Once the caster comes down, a shockwave hurts the monster and
/// everything caught around it.
/// </summary>
public class MinatoFlashRasenganSpell : Spell
{
    private const int EffectFlashOrb = 10104;
    private const int EffectFlashImpact = 10105;

    public override bool IsInstantCast => true;

    protected override void Awake()
    {
        if (spellData == null) spellData = SpellDataStore.Get(this);
        base.Awake();
    }

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        // Only the server resolves the cast; clients just run the base activation.
        if (!NetworkServer.active || casterPawn == null) return;

        try
        {
            // A caster already mid-strike gets the charge back rather than starting a second
            // runner.
            if (MinatoFlashRunner.IsStriking(casterPawn)) { GiveBack("you're already mid-strike"); return; }
            if (casterPawn.IsExtracted) { GiveBack("you've already left the dungeon"); return; }

            float range = Mathf.Clamp(Cfg.MinatoFlashRange.Value, 3f, 200f);
            var npc = FindTarget(range);
            if (npc == null) { GiveBack("no monster in front of you"); return; }

            var root = casterPawn.transform;
            float scale = Mathf.Clamp(root.lossyScale.y, 0.2f, 3f);
            var bounds = Transmute.BoundsOf(npc.gameObject);
            var monsterFloor = Combat.FloorBelow(bounds.center, root, 8f);
            // A floor found above the body centre is replaced by the bottom of its bounds.
            if (monsterFloor.y > bounds.center.y) monsterFloor = new Vector3(bounds.center.x, bounds.min.y, bounds.center.z);
            // The top sits at least 0.4 above the floor, so a very flat monster still gets room to
            // land on.
            float monsterTop = Mathf.Max(bounds.max.y, monsterFloor.y + 0.4f);

            // The caster is set down above the monster when there is enough headroom over it, otherwise beside it.
            var anchor = new Vector3(bounds.center.x, monsterTop + 0.1f, bounds.center.z);
            float headroom = Combat.HeadroomAbove(anchor, root, 6f);
            // Headroom must fit the scaled 1.9 body plus 0.2; the hover is capped at 1.4 × scale,
            // and below 0.3 the caster goes beside it instead.
            float clearance = Mathf.Min(1.4f * scale, headroom - 1.9f * scale - 0.2f);

            var pos = root.position;
            bool overhead = clearance >= 0.3f;
            Vector3 goal = overhead ? anchor + Vector3.up * clearance : MinatoMarks.Beside(npc.netIdentity, pos, root);
            // The shield lasts 3 s, past the runner's 1.4 s limit; the runner removes it when it
            // ends.
            PlayerShield.Add(casterPawn, MinatoFlashRunner.ShieldKey(casterPawn), 3f);
            // Protected monsters are never held; held records whether the runner must release one.
            bool held = !Combat.IsProtectedNpc(npc) && NpcHold.Add(npc, MinatoFlashRunner.HoldKey(casterPawn, npc), 2.2f);

            casterPawn.SvTeleport(goal, true, true);
            MinatoFlashRunner.Begin(this, casterPawn, NetworkcasterIdentity, npc, held, monsterTop, overhead, bounds.center, Mathf.Max(bounds.extents.x, bounds.extents.z) + 1.2f * scale);
            // The rotation carries the start position in x, y, z and whether the caster went above
            // in w; the effect handler reads them back.
            RpcPlayEffect((YAPYAP.SpellEffectType)EffectFlashOrb, goal, new Quaternion(pos.x, pos.y, pos.z, overhead ? 1f : 0f));
            Plugin.Log.LogInfo($"Flash Rasengan: flashed {Vector3.Distance(pos, goal):0.#}m to {(overhead ? "above" : "in front of")} {npc.name}.");
        }
        catch (Exception ex) { Plugin.Log.LogError("Flash Rasengan failed: " + ex); }
    }

    private void GiveBack(string why)
    {
        // The refund is at least one charge and never lifts charges above MaxCharges.
        SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData != null ? spellData.chargePerCast : 1)));
        Plugin.Log.LogInfo("Flash Rasengan: " + why + ", charge returned.");
    }

    private static bool Usable(NpcBehaviour npc)
    {
        return npc != null && !npc.IsKilled && npc.netIdentity != null && npc.gameObject.activeInHierarchy
            && !Combat.IsFriendlyNpc(npc) && !Combat.IsProtectedNpc(npc);
    }

    private NpcBehaviour FindTarget(float range)
    {
        PokeAim.Get(casterPawn, out var origin, out var aim);
        // A monster hit directly by the aim cast wins; the cone search runs only when it misses.
        var hit = Combat.CastForMonster(NetworkcasterIdentity, netIdentity, origin, aim, range, 0.6f);
        if (Usable(hit.Npc)) return hit.Npc;
        NpcBehaviour best = null;
        float bestScore = float.MaxValue;
        foreach (var npc in Combat.FindEnemies(casterPawn.transform.position, range))
        {
            if (!Usable(npc)) continue;
            var toTarget = npc.CenterPosition - origin;
            float dist = toTarget.magnitude;
            if (dist < 0.1f) continue;
            float angle = Vector3.Angle(aim, toTarget);
            if (angle > 40f) continue;
            if (Combat.BlockedByWall(origin, npc.CenterPosition, casterPawn.transform, npc.transform)) continue;
            // Nearer and more centred wins: 10 m at 30° scores 20, the same as 20 m straight
            // ahead.
            float score = dist * (1f + angle / 30f);
            if (score < bestScore) { bestScore = score; best = npc; }
        }
        return best;
    }

    /// <summary>Server: have every client show the impact burst.</summary>
    public void SvImpact(Vector3 floor, float radius)
    {
        // The radius travels in the rotation's x, since the RPC carries only a position and a
        // rotation.
        RpcPlayEffect((YAPYAP.SpellEffectType)EffectFlashImpact, floor, new Quaternion(radius, 0f, 0f, 0f));
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(YAPYAP.SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        int kind = (int)effectType;
        if (kind == EffectFlashOrb)
        {
            var caster = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
            Fx.YellowFlash(new Vector3(rotation.x, rotation.y, rotation.z), position);
            Fx.PlaySound(spellData != null ? spellData.customEvent : default, position);
            if (caster != null)
            {
                MinatoHeldOrbFx.Begin(caster, Fx.MinatoLightness);
                // Only the owning client moves its own body, so the drop runs just for the local
                // player.
                if (caster.isLocalPlayer) MinatoFlashMove.Begin(caster, rotation.w > 0.5f);
            }
            return;
        }
        if (kind == EffectFlashImpact)
        {
            var caster = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
            if (caster != null) MinatoHeldOrbFx.End(caster);
            Fx.MinatoFlashImpact(position, rotation.x, spellData != null ? spellData.impactEvent : default);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}

// ---------------- server-side state for the flash rasengan ---------------

/// <summary>
/// The server's watch over a caster mid-flash. After a short moment it strikes when the caster is beside the monster,
/// or, when set above it, once they come down over it to its top or onto ground, or when its time runs out. The strike
/// releases the hold, hurts the monster and sets off a shockwave at the floor beneath it.
/// </summary>
internal class MinatoFlashRunner : MonoBehaviour
{
    private const float MaxTime = 1.4f;

    private MinatoFlashRasenganSpell spell;
    private Pawn caster;
    private NetworkIdentity casterId;
    private NpcBehaviour npc;

    private bool held;
    private float top;          // the monster's top
    private bool above;         // the caster was set above it rather than beside it
    private Vector3 center;
    private float reach;         // its footprint, for working out whether the caster has come down over it
    private float t;
    private float doneAt = -1f;

    private static readonly HashSet<Pawn> Striking = new HashSet<Pawn>();

    public static string ShieldKey(Pawn p) => "MinatoFlash#" + (p != null ? (uint)p.netId : 0u);

    public static string HoldKey(Pawn caster, NpcBehaviour n) =>
        "MinatoFlash#" + (caster != null ? (uint)caster.netId : 0u) + "#" + (n != null ? (uint)n.netId : 0u);

    public static bool IsStriking(Pawn p)
    {
        // Casters destroyed without their runner's OnDestroy are pruned so they do not linger.
        Striking.RemoveWhere(x => x == null);
        return p != null && Striking.Contains(p);
    }

    public static void Begin(MinatoFlashRasenganSpell spell, Pawn caster, NetworkIdentity casterId, NpcBehaviour npc,
        bool held, float top, bool above, Vector3 center, float reach)
    {
        var go = new GameObject("MOD_MinatoFlashRunner");
        var r = go.AddComponent<MinatoFlashRunner>();
        r.spell = spell;
        r.caster = caster;
        r.casterId = casterId;
        r.npc = npc;
        r.held = held;
        r.top = top;
        r.above = above;
        r.center = center;
        r.reach = Mathf.Max(1f, reach);
        Striking.Add(caster);
    }

    private void Update()
    {
        // Losing the server or the caster ends the runner; OnDestroy releases the hold and the
        // shield.
        if (!NetworkServer.active || caster == null || caster.IsDead) { Destroy(gameObject); return; }
        t += Time.deltaTime;

        if (doneAt >= 0f)
        {
            // After the strike the runner lingers 0.6 s before it is destroyed and the shield
            // comes off.
            if (t >= doneAt + 0.6f) Destroy(gameObject);
            return;
        }

        bool strike = false;
        // The first 0.2 s are skipped so the teleport has landed before the caster's position is
        // read.
        if (t >= 0.2f)
        {
            var pos = caster.transform.position;
            if (!above)
                strike = true;                                   // beside it: already on the ground
            else
            {
                var flat = pos - center; flat.y = 0f;
                bool over = flat.sqrMagnitude <= reach * reach;
                // Above the monster, the strike waits until the caster is within its footprint and
                // down to 0.35 over its top or near the ground.
                if (over && (pos.y <= top + 0.35f || NearGround(pos))) strike = true;
            }
        }
        if (strike || t >= MaxTime) Strike();
    }

    /// <summary>Something of the world, not a player or a monster, is just under the caster's feet.</summary>
    private bool NearGround(Vector3 p)
    {
        foreach (var h in Physics.RaycastAll(p + Vector3.up * 0.3f, Vector3.down, 0.85f, ~0, QueryTriggerInteraction.Ignore))
        {
            var c = h.collider;
            if (c == null) continue;
            if (c.transform.IsChildOf(caster.transform)) continue;
            if (Combat.IsPlayerRagdoll(c)) continue;
            if (c.GetComponentInParent<Pawn>() != null || c.GetComponentInParent<NpcBehaviour>() != null) continue;
            return true;
        }
        return false;
    }

    private void Strike()
    {
        // Set before any work so a throwing strike still never runs twice.
        doneAt = t;
        try
        {
            bool hit = npc != null && !npc.IsKilled && npc.gameObject.activeInHierarchy;
            var monster = hit ? npc.CenterPosition : caster.transform.position + Vector3.up * 0.5f;
            var floor = Combat.FloorBelow(monster, caster.transform, 6f);
            if (floor.y > monster.y) floor = monster;       // nothing under it (a window, a hole): burst where it is

            // The hold is released before the hit so the knockback can move the monster.
            Release();
            float force = Mathf.Clamp(Cfg.MinatoFlashForce.Value, 0f, 100f);
            if (hit)
            {
                var flat = DomainHelpers.Flat(npc.CenterPosition - caster.transform.position);
                var dir = (flat.sqrMagnitude > 0.0001f ? flat.normalized * 0.5f : Vector3.zero) + Vector3.up * 0.4f;
                Combat.HitNpc(npc, Mathf.Max(0, Cfg.MinatoFlashTargetDamage.Value), dir.normalized, force * 2f, casterId);
                // The flag is cleared after the direct hit, leaving the shockwave free to hit the
                // same monster in this frame.
                npc.CollisionHitThisFrame = false;
            }
            float radius = Mathf.Clamp(Cfg.MinatoFlashRadius.Value, 1f, 30f);
            int area = Combat.BlastArea(casterId, floor + Vector3.up * 0.5f, radius,
                Mathf.Max(0, Cfg.MinatoFlashEnemyDamage.Value), Mathf.Max(0, Cfg.MinatoFlashPlayerDamage.Value),
                Mathf.Max(0, Cfg.MinatoFlashPropDamage.Value), force, 0.8f);
            if (spell != null) spell.SvImpact(floor, radius);
            Plugin.Log.LogInfo($"Flash Rasengan landed{(hit ? " on " + npc.name : "")}, the shockwave hit {area} thing(s).");
        }
        catch (Exception ex) { Plugin.Log.LogError("Flash Rasengan failed: " + ex); }
    }

    private void Release()
    {
        if (!held) return;
        held = false;
        try { if (npc != null) NpcHold.Release(npc, HoldKey(caster, npc)); }
        catch (Exception) { }
    }

    private void OnDestroy()
    {
        Release();
        Striking.Remove(caster);
        try { if (caster != null && NetworkServer.active) PlayerShield.Remove(caster, ShieldKey(caster)); } catch (Exception) { }
    }
}

// ---------------- client-side drop from above ---------------

/// <summary>
/// On the local player's client, makes the caster briefly invulnerable and, when they were set above the monster,
/// holds them in the air for a moment and then drives them straight down until they land on something or time runs out.
/// </summary>
[DefaultExecutionOrder(-1000)]
internal class MinatoFlashMove : MonoBehaviour
{
    private Pawn pawn;
    private Rigidbody body;
    private ControllerMovementComponent movement;
    private float t;

    public static void Begin(Pawn pawn, bool above)
    {
        if (pawn == null) return;
        // Invulnerability covers the 1.3 s drop plus a second, even when there is no drop.
        if (pawn.Hurtbox != null) pawn.Hurtbox.InvulnerableTime = Time.time + MaxTime + 1f;
        if (!above) return;
        // A repeat cast reuses the component and restarts its timers.
        var mv = pawn.GetComponent<MinatoFlashMove>() ?? pawn.gameObject.AddComponent<MinatoFlashMove>();
        mv.Setup(pawn);
    }

    private void Setup(Pawn pawn)
    {
        this.pawn = pawn;
        body = pawn.ControllerStateMachine != null ? pawn.ControllerStateMachine.Rigidbody : null;
        movement = pawn.ControllerStateMachine != null && pawn.ControllerStateMachine.MoveJumpState != null
            ? pawn.ControllerStateMachine.MoveJumpState.MovementComponent : null;
        t = 0f;
        landed = false;
        stuckFor = 0f;
    }

    private const float Hang = 0.22f;       // a moment in the air before the drop
    private const float SlamSpeed = 20f;
    private const float MaxTime = 1.3f;

    private bool landed;
    private float landedAt;
    private float stuckFor;

    private void FixedUpdate()
    {
        if (pawn == null || body == null || pawn.IsDead) { Destroy(this); return; }
        t += Time.fixedDeltaTime;

        if (body.isKinematic)
        {
            // Something else has taken the body over; give up shortly rather than fight it.
            stuckFor += Time.fixedDeltaTime;
            if (stuckFor > 0.2f || t >= MaxTime) Destroy(this);
            return;
        }
        // After landing the component stays 0.1 s more, then hands control back.
        if (landed) { if (t > landedAt + 0.1f) Destroy(this); return; }   // a beat on the ground before carrying on

        var target = Vector3.zero;
        if (t >= Hang)
        {
            if (OnSomething() || t >= MaxTime) { Land(); return; }
            target = Vector3.down * SlamSpeed;
        }
        body.linearVelocity = target;
        try
        {
            if (movement != null)
            {
                // The controller's walking goal is zeroed so it does not pull against the set
                // velocity.
                movement._goalVel = Vector3.zero;                                      // no walking momentum of its own
                if (movement._groundingComponent != null) movement._groundingComponent.ForceUngrounded();
            }
        }
        catch (Exception) { movement = null; }
        // Gravity is cancelled so the body holds still while hanging and falls at exactly
        // SlamSpeed.
        if (body.useGravity) body.AddForce(-Physics.gravity, ForceMode.Acceleration);   // cancel gravity; the velocity is set directly
    }

    private bool OnSomething()
    {
        // The probe looks 1.5 steps ahead: at 50 Hz, 0.3 + 20 × 0.02 × 1.5 = 0.9, so the fall
        // stops before passing through a floor.
        float drop = 0.3f + SlamSpeed * Time.fixedDeltaTime * 1.5f;
        foreach (var h in Physics.RaycastAll(body.position + Vector3.up * 0.25f, Vector3.down, drop, ~0, QueryTriggerInteraction.Ignore))
        {
            if (h.collider == null) continue;
            if (h.collider.transform.IsChildOf(pawn.transform)) continue;   // their own body
            if (Combat.IsPlayerRagdoll(h.collider)) continue;
            return true;
        }
        return false;
    }

    private void Land()
    {
        landed = true;
        landedAt = t;
        body.linearVelocity = Vector3.zero;
        try { if (movement != null) movement._goalVel = Vector3.zero; } catch (Exception) { }
    }
}

// ---------------- delayed burst ---------------

/// <summary>A burst left behind to go off a moment later. Server only.</summary>
internal class DelayedBlast : MonoBehaviour
{
    private NetworkIdentity caster;
    private Vector3 point;
    private float at;
    private float radius;
    private int npcDamage, playerDamage, propDamage;
    private float force;
    private string label;

    public void Init(NetworkIdentity caster, Vector3 point, float delay, float radius, int npcDamage, int playerDamage, int propDamage, float force, string label)
    {
        this.caster = caster;
        this.point = point;
        this.radius = radius;
        this.npcDamage = npcDamage;
        this.playerDamage = playerDamage;
        this.propDamage = propDamage;
        this.force = force;
        this.label = label;
        at = Time.time + delay;
    }

    private void Update()
    {
        if (!NetworkServer.active) { Destroy(gameObject); return; }
        if (Time.time < at) return;
        try
        {
            // The fixed 0.3 is passed where the rasengan's shockwave passes 0.8.
            int area = Combat.BlastArea(caster, point, radius, npcDamage, playerDamage, propDamage, force, 0.3f);
            Plugin.Log.LogInfo(label + " hit " + area + " thing(s).");
        }
        catch (Exception ex) { Plugin.Log.LogError(label + " failed: " + ex); }
        // The burst goes off once, and the object is removed whether it succeeded or failed.
        Destroy(gameObject);
    }
}
