using System.Collections.Generic;
using BepInEx.Logging;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using YAPYAP;

namespace JujutsuWand;

/// <summary>
/// The Monster picker and SERVER authority for the Shikamaru wand
/// </summary>
internal static class ShikamaruAim
{
    /// <summary>
    /// Unused by the methods shown here.
    /// </summary>
    private static readonly List<NpcBehaviour> HitBuffer = new(32);

    /// <summary>
    /// Choose the monster a shadow spell should take hold of: the Monster under the camera,
    /// otherwise the closest Monster in line of sight close to the aim
    /// </summary>
    public static NpcBehaviour Pick(Spell spell, Pawn caster, NetworkIdentity casterId, float range)
    {
        // eye and fwd are the caster's aim origin and direction; both the direct cast and the cone
        // test below are measured from them.
        PokeAim.Get(caster, out Vector3 eye, out Vector3 fwd);

        // A Monster the aim ray touches directly wins outright, before any cone search.
        NpcBehaviour look = Combat.CastForMonster(casterId, spell.netIdentity, eye, fwd, range, 1f).Npc;
        if (Usable(look)) { return look; }

        NpcBehaviour best = null;
        // Starts at float.MaxValue so the first Monster that passes every test becomes the best.
        float bestGap = float.MaxValue;

        foreach (NpcBehaviour npc in Combat.FindEnemies(eye, range))
        {
            if (!Usable(npc)) { continue; }

            Vector3 toIt = npc.CenterPosition - eye;
            float dist = toIt.magnitude;
            // A Monster almost at the eye gives no usable direction when divided by its distance,
            // so it is skipped. With a unit fwd, the 0.6 dot cut below keeps Monsters within about
            // 53 degrees of the aim.
            if (dist < 0.01f) { continue; }

            // Reach for roughly what the caster is looking at, not a Monster on the far side
            if (Vector3.Dot(toIt / dist, fwd) < 0.6f) { continue; }
            // Only Monsters with a clear line from the eye count.
            if (Combat.BlockedByWall(eye, npc.CenterPosition, caster.transform, npc.transform)) { continue; }

            // The nearest wins. On equal distances the one found first is kept, because the test
            // is strict.
            if (dist < bestGap)
            {
                bestGap = dist;
                best = npc;
            }
        }

        // Null when nothing qualifies; every caller refunds the charge on null.
        return best;
    }

    /// <summary>
    /// A legal target: alive, networked, holdable, not protected
    /// </summary>
    public static bool Usable(NpcBehaviour npc)
    {
        // Checked again before each use, because a held Monster can die or lose its network
        // identity mid-spell.
        return npc != null && !npc.IsKilled
            && npc.netIdentity != null
            && npc.npcToggler != null
            && !Combat.IsProtectedNpc(npc);
    }

    /// <summary>
    /// Tell every client a shadow effect has ended (0 possession, 1 neck bind). Server only
    /// </summary>
    public static void SendEnd(Spell spell, uint npcId, uint casterId, int kind)
    {
        // Only the server broadcasts. The spell can be gone by the time a runner is destroyed, and
        // then no end is sent.
        if (spell == null || !NetworkServer.active) { return; }
        try
        {
            // The ids travel as quaternion floats, which hold whole numbers exactly only up to
            // 16,777,216; HandleEnd rounds them back. kind goes in z.
            spell.RpcPlayEffect((SpellEffectType)Fx.ShikamaruEndCode, Vector3.zero, new Quaternion(npcId, casterId, kind, 0f));
        }
        catch (System.Exception ex) { Plugin.Log.LogWarning("Shikamaru Wand: couldn't end a shadow effect (" + ex.Message + ")."); }
    }

    /// <summary>
    /// Clients: act on a shadow end broadcast here instead of the stock handler
    /// </summary>
    public static bool HandleEnd(int code, Quaternion rotation)
    {
        // Other codes are left for the caller to pass on to the stock handler.
        if (code != Fx.ShikamaruEndCode) { return false; }
        Fx.ShikamaruEnd(
            (uint)Mathf.RoundToInt(rotation.x),
            (uint)Mathf.RoundToInt(rotation.y),
            Mathf.RoundToInt(rotation.z));
        return true;
    }

    /// <summary>
    /// Restore one charge when a shadow spell finds nothing to do
    /// </summary>
    public static void Refund(Spell spell, string what, string why)
    {
        if (spell == null) { return; }
        // Returns chargePerCast, at least 1, capped at MaxCharges. Example: 2 of 3 charges with
        // chargePerCast 2 gives min(3, 4) = 3. A chargePerCast of 0 still returns 1.
        spell.SetCurrentCharges(Mathf.Min(
            spell.MaxCharges,
            spell.currentCharges + Mathf.Max(1, spell.spellData != null ? spell.spellData.chargePerCast : 1)));
        Plugin.Log.LogInfo(what + ": " + why + ", charge returned.");
    }

    /// <summary>
    /// Put a monster where the shadow last said it was
    /// </summary>
    public static void Move(NpcBehaviour npc, Vector3 p, Quaternion rot)
    {
        // Transform and Rigidbody are both set, so the next physics step does not put the Monster
        // back where it was.
        npc.transform.SetPositionAndRotation(p, rot);
        Rigidbody body = npc.Rigidbody;
        if (body == null) { return; }
        body.position = p;
        body.rotation = rot;
        // Only a non-kinematic body keeps velocity between steps; left in place, it would carry
        // the Monster away from the set position.
        if (!body.isKinematic)
        {
            body.linearVelocity = Vector3.zero;
            body.angularVelocity = Vector3.zero;
        }
    }
}

/// <summary>
/// Shadow Possession, the server half. A shadow runs out toward the Monster under the aim and
/// closes over it; for the hold, walking around walks it and turning around turns it.
/// </summary>
public class ShikamaruPossessionSpell : Spell
{
    public override bool IsInstantCast => true;

    protected override void Awake()
    {
        if (spellData == null) { spellData = SpellDataStore.Get(this); }
        base.Awake();
    }

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();

        // Clients only run the base activation; picking, holding and refunds happen on the server.
        if (!NetworkServer.active || casterPawn == null) { return; }

        try
        {
            float range = Mathf.Clamp(Cfg.ShikamaruPossessionRange.Value, 3f, 80f);
            NpcBehaviour target = ShikamaruAim.Pick(this, casterPawn, NetworkcasterIdentity, range);
            if (target == null)
            {
                ShikamaruAim.Refund(this, "Shadow Possession", "no monster to catch");
                return;
            }

            float gap = Vector3.Distance(casterPawn.transform.position, target.transform.position);
            // Shadow travel time is distance over speed, with the speed floored at 1 m/s and the
            // result kept within 0.1 to 3 s. Example: 12 m at 8 m/s gives 1.5 s, and 40 m at 5 m/s
            // gives 8 s, clamped to 3.
            float travel = Mathf.Clamp(
                gap / Mathf.Max(1f, Cfg.ShikamaruPossessionShadowSpeed.Value),
                0.1f, 3f);
            float duration = Mathf.Clamp(Cfg.ShikamaruPossessionDuration.Value, 0.5f, 60f);

            // Packing: x is the Monster's netId, y the travel time, z the hold duration, w the
            // caster's netId. The client handler below reads the same slots.
            RpcPlayEffect(
                (SpellEffectType)Fx.ShikamaruShadowCode,
                target.transform.position,
                new Quaternion(target.netId, travel, duration, casterPawn.netId));

            // The runner lives on its own GameObject, so it carries on after this cast returns.
            new GameObject("MOD_ShikamaruPossession")
                .AddComponent<ShikamaruPossessionRunner>()
                .Init(this, casterPawn, target, travel, duration, range);

            Plugin.Log.LogInfo(string.Format("Shadow Possession: reaching for {0} ({1:0.#}m).",
                target.name, gap));
        }
        catch (System.Exception ex) { Plugin.Log.LogError("Shadow Possession failed: " + ex); }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if ((int)effectType == Fx.ShikamaruShadowCode)
        {
            Fx.ShikamaruShadow(
                Who.Named(rotation.w, NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null),
                (uint)Mathf.RoundToInt(rotation.w),
                (uint)Mathf.RoundToInt(rotation.x),
                rotation.y, rotation.z, 0.42f, 0);
            return;
        }
        // The end broadcast arrives through this spell's RPC too, so it must be caught before the
        // stock handler.
        if (ShikamaruAim.HandleEnd((int)effectType, rotation)) { return; }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}

/// <summary>
/// Runs one possession: the shadow closes over the target, then for the hold the caster's
/// movement steers it, and releases it when the hold ends
/// </summary>
internal class ShikamaruPossessionRunner : MonoBehaviour
{
    /// <summary>
    /// Which caster is holding which Monster, so a neck bind can find it
    /// </summary>
    private static readonly Dictionary<uint, NpcBehaviour> Holding = new();

    /// <summary>
    /// The Monster a caster is currently possessing, if it is still usable
    /// </summary>
    public static NpcBehaviour HeldBy(Pawn caster)
    {
        // Gives null for a Monster that died or stopped being usable while held.
        if (caster == null || !Holding.TryGetValue(caster.netId, out NpcBehaviour npc)) { return null; }
        return ShikamaruAim.Usable(npc) ? npc : null;
    }

    private ShikamaruPossessionSpell spell;
    private Pawn caster;
    private uint casterId;
    private NpcBehaviour npc;
    private uint npcId;
    private string key;
    private float travel, duration, range;
    private float t;
    private bool caught;

    private Vector3 casterStart, npcStart;
    private float casterYaw0, npcYaw0;

    public void Init(ShikamaruPossessionSpell spell, Pawn caster, NpcBehaviour npc,
        float travel, float duration, float range)
    {
        this.spell = spell;
        this.caster = caster;
        this.casterId = caster.netId;
        this.npc = npc;
        this.npcId = npc.netId;
        this.travel = travel;
        this.duration = duration;
        this.range = range;
        // The instance id makes the hold key unique to this runner, so releasing it does not drop
        // another spell's hold on the same Monster.
        this.key = "ShikamaruPossess" + GetInstanceID();

        // A round starting or ending tears the runner down; OnDestroy unsubscribes.
        RoundEvents.Started += End;
        RoundEvents.Ended += End;
    }

    private void End()
    {
        // Unity's null check: does nothing once this runner is already destroyed.
        if (this != null) { Destroy(gameObject); }
    }

    private void Update()
    {
        // Each exit goes through OnDestroy, which releases the hold and broadcasts the end.
        if (!NetworkServer.active || caster == null || caster.IsDead || npc == null || npc.IsKilled)
        {
            Destroy(gameObject);
            return;
        }

        t += Time.deltaTime;
        try
        {
            if (!caught)
            {
                // Nothing happens until the shadow has arrived. Then a Monster more than 1.3 ×
                // range away (26 m at a 20 m range) has escaped, and that returns no charge.
                if (t < travel) { return; }

                // The Monster runs for it while the shadow runs at it
                if (Vector3.Distance(caster.transform.position, npc.transform.position) > range * 1.3f)
                {
                    Plugin.Log.LogInfo("Shadow Possession: the monster got away, the shadow missed.");
                    Destroy(gameObject);
                    return;
                }
                // The hold runs one second past the possession, so it cannot lapse before this
                // runner releases it.
                if (!NpcHold.Add(npc, key, duration + 1f))
                {
                    ShikamaruAim.Refund(spell, "Shadow Possession", npc.name + " can't be held");
                    Destroy(gameObject);
                    return;
                }

                caught = true;
                // Snapshots taken at the catch; Follow applies the caster's change since this
                // moment.
                casterStart = caster.transform.position;
                npcStart = npc.transform.position;
                casterYaw0 = caster.transform.eulerAngles.y;
                npcYaw0 = npc.transform.eulerAngles.y;
                // One entry per caster: a newer possession overwrites the older one.
                Holding[casterId] = npc;

                Plugin.Log.LogInfo(string.Format("Shadow Possession: caught {0} for {1:0.#}s.",
                    npc.name, duration));
                // Steering begins on the next frame.
                return;
            }

            // t counts from spawn, so the whole life is travel plus duration.
            if (t >= travel + duration) { Destroy(gameObject); return; }

            // The caster's own walking and turning move the Monster
            Follow();
        }
        catch (System.Exception ex)
        {
            Plugin.Log.LogError("Shadow Possession failed: " + ex);
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Drive the Monster with the caster's own walk: the caster's horizontal offset and yaw
    /// change since the catch are re-keyed onto the Monster's start, one clamped step at a
    /// time, kept on the NavMesh and out of walls
    /// </summary>
    private void Follow()
    {
        Vector3 walked = caster.transform.position - casterStart;
        walked.y = 0f;

        Vector3 now = npc.transform.position;
        Vector3 wanted = npcStart + walked;
        wanted.y = now.y;
        // DeltaAngle takes the short way round. A caster turning from 350 to 10 degrees turns the
        // Monster by +20, not −340.
        Quaternion rot = Quaternion.Euler(0f,
            npcYaw0 + Mathf.DeltaAngle(casterYaw0, caster.transform.eulerAngles.y), 0f);

        Vector3 step = wanted - now;
        step.y = 0f;
        // Under 0.02 m of drift, only the pose is reasserted.
        if (step.sqrMagnitude < 0.0004f) { ShikamaruAim.Move(npc, now, rot); return; }
        // At most 0.6 m per frame, so a fast caster leaves the Monster trailing behind and
        // catching up.
        step = Vector3.ClampMagnitude(step, 0.6f);

        // The step must land on the NavMesh within 0.8 m, and rise or drop no more than 1.2 m;
        // otherwise the Monster stays put but still turns.
        if (!NavMesh.SamplePosition(now + step, out NavMeshHit hit, 0.8f, NavMesh.AllAreas) ||
            Mathf.Abs(hit.position.y - now.y) > 1.2f)
        {
            ShikamaruAim.Move(npc, now, rot);
            return;
        }
        // Walls are tested 0.6 m above the feet, between the current spot and the sampled one.
        if (Combat.BlockedByWall(now + Vector3.up * 0.6f, hit.position + Vector3.up * 0.6f, null, npc.transform))
        {
            ShikamaruAim.Move(npc, now, rot);
            return;
        }
        // The sampled NavMesh height replaces wanted.y.
        ShikamaruAim.Move(npc, hit.position, rot);
    }

    private void OnDestroy()
    {
        RoundEvents.Started -= End;
        RoundEvents.Ended -= End;

        // Only removed while it still points at this Monster, so an older runner ending does not
        // clear a newer possession.
        if (Holding.TryGetValue(casterId, out NpcBehaviour held) && held == npc)
        {
            Holding.Remove(casterId);
        }
        if (npc != null) { NpcHold.Release(npc, key); }
        // Sent even when the catch never happened, so clients clear the shadow in every case.
        ShikamaruAim.SendEnd(spell, npcId, casterId, 0);
    }
}

/// <summary>
/// Shadow Neck Bind, the server half. A shadow clamps onto the monster under the aim by the
/// neck, holds it and strangles it
/// </summary>
public class ShikamaruNeckBindSpell : Spell
{
    /// <summary>
    /// Counts casts to make each neck bind's hold key unique.
    /// </summary>
    private static int casts;
    public override bool IsInstantCast => true;

    protected override void Awake()
    {
        if (spellData == null) { spellData = SpellDataStore.Get(this); }
        base.Awake();
    }

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();

        if (!NetworkServer.active || casterPawn == null) { return; }

        try
        {
            float range = Mathf.Clamp(Cfg.ShikamaruNeckBindRange.Value, 3f, 80f);
            // Bind what the possession is holding before looking for anything else under the aim
            NpcBehaviour target = ShikamaruPossessionRunner.HeldBy(casterPawn)
                               ?? ShikamaruAim.Pick(this, casterPawn, NetworkcasterIdentity, range);
            if (target == null)
            {
                ShikamaruAim.Refund(this, "Shadow Neck Bind", "no monster to bind");
                return;
            }

            float duration = Mathf.Clamp(Cfg.ShikamaruNeckBindDuration.Value, 0.5f, 30f);
            string key = "ShikamaruNeck" + (++casts);

            // The hold is taken before any effect or runner. If it fails, only the refund happens.
            // It lasts half a second past the bind.
            if (!NpcHold.Add(target, key, duration + 0.5f))
            {
                ShikamaruAim.Refund(this, "Shadow Neck Bind", target.name + " can't be held");
                return;
            }

            // Packing: x is the Monster's netId, y the duration, w the caster's netId.
            RpcPlayEffect(
                (SpellEffectType)Fx.ShikamaruNeckCode,
                target.transform.position,
                new Quaternion(target.netId, duration, 0f, casterPawn.netId));

            new GameObject("MOD_ShikamaruNeckBind")
                .AddComponent<ShikamaruNeckRunner>()
                .Init(this, target, NetworkcasterIdentity, casterPawn.netId, key, duration);

            Plugin.Log.LogInfo(string.Format("Shadow Neck Bind: {0} for {1:0.#}s.", target.name, duration));
        }
        catch (System.Exception ex) { Plugin.Log.LogError("Shadow Neck Bind failed: " + ex); }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if ((int)effectType == Fx.ShikamaruNeckCode)
        {
            Pawn pawn = Who.Named(rotation.w, NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null);
            uint monster = (uint)Mathf.RoundToInt(rotation.x);
            float duration = rotation.y;
            Fx.ShikamaruNeck(pawn, (uint)Mathf.RoundToInt(rotation.w), monster, duration,
                spellData != null ? spellData.impactEvent : default);
            return;
        }
        if (ShikamaruAim.HandleEnd((int)effectType, rotation)) { return; }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}

/// <summary>
/// Runs one neck bind: ticks strangling damage credited to the caster until the
/// shadow lets go
/// </summary>
internal class ShikamaruNeckRunner : MonoBehaviour
{
    public const float Tick = 0.5f;

    private ShikamaruNeckBindSpell spell;
    private NpcBehaviour npc;
    private uint npcId;
    private NetworkIdentity caster;
    private uint casterId;
    private string key;
    private float duration;
    private float t;
    /// <summary>
    /// Equal to FirstSqueeze.
    /// </summary>
    private float next = 0.6f; // the first squeeze lands as the chains set
    private float owed;        // damage not yet sent, carried not dropped
    public const float FirstSqueeze = 0.6f;

    public void Init(ShikamaruNeckBindSpell spell, NpcBehaviour npc, NetworkIdentity caster,
        uint casterId, string key, float duration)
    {
        this.spell = spell;
        this.npc = npc;
        this.npcId = npc.netId;
        this.caster = caster;
        this.casterId = casterId;
        this.key = key;
        this.duration = duration;
        RoundEvents.Started += End;
        RoundEvents.Ended += End;
    }

    private void End()
    {
        if (this != null) { Destroy(gameObject); }
    }

    private void Update()
    {
        // The duration check comes before t advances, so the bind ends on the first frame after
        // the duration has run out.
        if (!NetworkServer.active || npc == null || npc.IsKilled || t >= duration)
        {
            Destroy(gameObject);
            return;
        }

        t += Time.deltaTime;
        if (t < next) { return; }
        // At most one tick per frame; next moves by Tick each time.
        next += Tick;

        try
        {
            // A negative damage setting counts as 0. Example: 3 per second owes 1.5 a tick, so
            // hits go 1, 2, 1, 2 and average 3 a second. The 0.0001 lets a float sum like 1.9999
            // count as 2.
            owed += Mathf.Max(0, Cfg.ShikamaruNeckBindDamagePerSecond.Value) * Tick;
            // Hits are integral: send what is owed and carry the fraction
            int hit = Mathf.FloorToInt(owed + 0.0001f);
            if (hit <= 0) { return; }
            owed -= hit;
            npc.CollisionHitThisFrame = false;
            // Damage is credited to the caster's identity.
            Combat.HitNpc(npc, hit, Vector3.up, 0f, caster);
        }
        catch (System.Exception ex)
        {
            Plugin.Log.LogError("Shadow Neck Bind failed: " + ex);
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        RoundEvents.Started -= End;
        RoundEvents.Ended -= End;
        if (npc != null) { NpcHold.Release(npc, key); }
        ShikamaruAim.SendEnd(spell, npcId, casterId, 1);
    }
}
