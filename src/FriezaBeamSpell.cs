/*
 * Three spells share one pattern. OnSpellActivate does the game logic on the server and calls Send
 * with a custom effect code. Each class overrides the effect RPC to draw its own codes locally and
 * passes any other code to the base. Extra data rides in the Quaternion: the beam packs the wand
 * tip and width, the saucer packs its velocity and target id, and telekinesis packs the target id
 * and hold time. The saucer hands its flight to a runner. The runner moves it, deals damage, and
 * calls End when it stops.
 */
using BepInEx.Logging;
using FMODUnity;
using Mirror;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
public class FriezaBeamSpell : FriezaKitSpell
{
    /// <summary>
    /// Casting the Fx constant to the enum lets the RPC override compare effect codes directly.
    /// </summary>
    private const SpellEffectType BeamEffect = (SpellEffectType)Fx.FriezaBeamCode;

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        if (!NetworkServer.active || casterPawn == null) return;
        try
        {
            PokeAim.Get(casterPawn, out Vector3 origin, out Vector3 dir);
            float range = Mathf.Clamp(Cfg.FriezaBeamRange.Value, 3f, 120f);
            float width = Mathf.Clamp(Cfg.FriezaBeamWidth.Value, 0.05f, 3f);
            // The beam ends at the reach returned here, so Pierce damages only along origin to
            // end.
            float reach = FriezaKit.Reach(origin, dir, range, 0.1f, casterPawn.transform);
            Vector3 end = origin + dir * reach;
            // Negative configured damage becomes 0. The returned count is used only in the log.
            int pierced = FriezaKit.Pierce(NetworkcasterIdentity, origin, end, width,
                Mathf.Max(0, Cfg.FriezaBeamEnemyDamage.Value),
                Mathf.Max(0, Cfg.FriezaBeamPlayerDamage.Value),
                Mathf.Max(0, Cfg.FriezaBeamPropDamage.Value), 6f, true);
            // the laser runs from the wand's tip to the beam's end
            if (!PokeAim.WandTip(this, out Vector3 tip)) tip = origin;
            // Position carries the beam end. The rotation carries the tip in x, y, z and the width
            // in w.
            Send((int)BeamEffect, end, new Quaternion(tip.x, tip.y, tip.z, width));
            Plugin.Log.LogInfo("Death Beam pierced " + pierced + " thing(s).");
        }
        catch (System.Exception e) { Plugin.Log.LogError("Death Beam failed: " + e); }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if (effectType == BeamEffect)
        {
            // The packed tip is unpacked and passed through StartPoint to get where the drawn beam
            // begins.
            Fx.FriezaBeam(PokeAim.StartPoint(this, new Vector3(rotation.x, rotation.y, rotation.z)), position, rotation.w);
            PlayImpact(position);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}

public class FriezaSaucerSpell : FriezaKitSpell
{
    private const SpellEffectType SaucerEffect = (SpellEffectType)Fx.FriezaSaucerCode;
    private const SpellEffectType SaucerEndEffect = (SpellEffectType)Fx.FriezaSaucerEndCode;

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        if (!NetworkServer.active || casterPawn == null) return;
        try
        {
            PokeAim.Get(casterPawn, out Vector3 origin, out Vector3 dir);
            float maxDist = Mathf.Clamp(Cfg.FriezaSaucerRange.Value, 3f, 100f);
            // A monster along the aim is tried first. If there is none, the loop below picks a
            // fallback.
            NpcBehaviour target = Combat.CastForMonster(NetworkcasterIdentity, netIdentity, origin, dir, maxDist, 1.2f).Npc;
            if (target == null)
            {
                // The fallback is the nearest living, non-player monster within about 60 degrees
                // of the aim (dot >= 0.5) with a clear line. A monster 45 degrees off (cos about
                // 0.71) qualifies; one 70 degrees off (about 0.34) does not.
                float best = float.MaxValue;
                foreach (NpcBehaviour m in Combat.FindEnemies(casterPawn.transform.position, maxDist))
                {
                    if (m == null || m.IsKilled || Combat.IsPlayerControlled(m)) continue;
                    Vector3 to = m.CenterPosition - origin;
                    if (Vector3.Dot(to.normalized, dir) < 0.5f) continue;
                    if (Combat.BlockedByWall(origin, m.CenterPosition, casterPawn.transform, m.transform)) continue;
                    if (to.sqrMagnitude < best) { best = to.sqrMagnitude; target = m; }
                }
            }
            // start from the wand's tip when there is one
            Vector3 start = PokeAim.WandTip(this, out Vector3 tip) ? tip : origin + dir * 0.6f;
            // The clamped speed value, 2 to 60, becomes the runner's speed. Life, 0.5 to 15, is
            // its lifetime.
            float seconds = Mathf.Clamp(Cfg.FriezaSaucerSpeed.Value, 2f, 60f);
            float life = Mathf.Clamp(Cfg.FriezaSaucerSeconds.Value, 0.5f, 15f);
            GameObject obj = new GameObject("MOD_FriezaSaucer");
            obj.AddComponent<FriezaSaucerRunner>().Init(this, NetworkcasterIdentity, start, dir, target, seconds, life);
            // the direction scaled by the speed goes out with the target's id
            float sent = Mathf.Clamp(Cfg.FriezaSaucerSpeed.Value, 2f, 60f);
            // Velocity is dir times speed. With no target, w is 0.
            Send((int)SaucerEffect, start,
                new Quaternion(dir.x * sent, dir.y * sent, dir.z * sent,
                    target != null ? (float)target.netId : 0f));
        }
        catch (System.Exception e) { Plugin.Log.LogError("Death Saucer failed: " + e); }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        switch (effectType)
        {
            case SaucerEffect:
            {
                Vector3 velocity = new Vector3(rotation.x, rotation.y, rotation.z);
                // The receiver splits the velocity into direction and length. A speed of 20
                // arrives as length 20 and is used as is. A length under 1.5 falls back to the
                // local config speed.
                float length = velocity.magnitude;
                Fx.FriezaSaucer(PokeAim.StartPoint(this, position), length > 0.0001f ? velocity / length : velocity, FriezaKit.Id(rotation.w),
                    length >= 1.5f ? Mathf.Clamp(length, 2f, 60f)
                        : Mathf.Clamp(Cfg.FriezaSaucerSpeed.Value, 2f, 60f),
                    Mathf.Clamp(Cfg.FriezaSaucerSeconds.Value, 0.5f, 15f));
                return;
            }
            case SaucerEndEffect:
                // x is 1 when the saucer reached its target and 0 otherwise.
                Fx.FriezaSaucerEnd(position, rotation.x);
                PlayImpact(position);
                return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }

    internal void End(Vector3 at, bool hitTarget)
    {
        // Unity's null check skips the call when the spell was destroyed before the runner
        // finished. Send errors are ignored.
        if (this == null) return;
        try { Send((int)SaucerEndEffect, at, new Quaternion(hitTarget ? 1f : 0f, 0f, 0f, 0f)); }
        catch (System.Exception) { }
    }
}

// server-side steering and timing; clients render their own copy of the same path
internal class FriezaSaucerRunner : MonoBehaviour
{
    private FriezaSaucerSpell spell;
    private NetworkIdentity caster;
    private Transform casterRoot;
    private Vector3 pos;
    private Vector3 dir;
    private NpcBehaviour target;
    private float speed;
    private float until;
    private float nextCut;
    private Vector3 lastCut;
    private int npcDmg;
    private int playerDmg;
    private int propDmg;
    /// <summary>
    /// Holds everything already hit, so each victim takes damage at most once per saucer.
    /// </summary>
    private readonly HashSet<Object> seen = new HashSet<Object>();

    public void Init(FriezaSaucerSpell spell, NetworkIdentity caster, Vector3 start, Vector3 dir, NpcBehaviour target, float speed, float seconds)
    {
        this.spell = spell;
        this.caster = caster;
        casterRoot = caster != null ? caster.transform : null;
        pos = start;
        // Cuts sweep from lastCut to the current position, so the first cut starts at the launch
        // point.
        lastCut = start;
        this.dir = dir.normalized;
        this.target = target;
        this.speed = speed;
        until = Time.time + seconds;
        npcDmg = Mathf.Max(0, Cfg.FriezaSaucerEnemyDamage.Value);
        playerDmg = Mathf.Max(0, Cfg.FriezaSaucerPlayerDamage.Value);
        propDmg = Mathf.Max(0, Cfg.FriezaSaucerPropDamage.Value);
        RoundEvents.Started += Stop;
        RoundEvents.Ended += Stop;
    }

    // the round changed: the saucer's gone, no cut after it
    private void Stop()
    {
        if (this != null) Destroy(gameObject);
    }

    private void Update()
    {
        // Losing server status destroys the runner without sending an end effect.
        if (!NetworkServer.active) { Destroy(gameObject); return; }
        if (Time.time >= until) { Finish(false); return; }

        // While the target lives, the saucer turns toward it by deltaTime times 8 of the remaining
        // angle. At 60 fps that is about 13% per frame.
        bool tracking = target != null && !target.IsKilled;
        if (tracking)
        {
            Vector3 to = target.CenterPosition - pos;
            if (to.sqrMagnitude > 0.0001f)
                dir = Vector3.Slerp(dir, to.normalized, Mathf.Clamp01(Time.deltaTime * 8f)).normalized;
        }

        float step = speed * Time.deltaTime;
        float free = Combat.FreeDistance(pos, dir, step + 0.15f, 0.15f, casterRoot);
        // If the clear distance is shorter than this frame's step, the saucer stops 0.05 short of
        // the obstacle, does a final cut, and ends as a miss.
        if (free < step)
        {
            pos += dir * Mathf.Max(0f, free - 0.05f);
            Cut();
            Finish(false);
            return;
        }
        pos += dir * step;
        // Cutting every 0.08 seconds sweeps the whole path since the last cut, so lower frame
        // rates leave no gaps.
        if (Time.time >= nextCut)
        {
            nextCut = Time.time + 0.08f;
            Cut();
        }

        // Coming within 0.9 of the target counts as a hit. If a cut already damaged it, the damage
        // is skipped, but the saucer still ends as a hit.
        if (tracking && (target.CenterPosition - pos).sqrMagnitude < 0.9f * 0.9f)
        {
            if (seen.Add(target))
                FriezaKit.HitFresh(target, npcDmg, dir + Vector3.up * 0.2f, 8f, true, caster);
            Finish(true);
        }
    }

    // hits everything in the capsule swept since the last cut, each only once
    private void Cut()
    {
        foreach (Combat.Victim victim in Combat.GatherCapsule(caster, lastCut, pos, 0.55f, Combat.BreakValuables))
        {
            if (!seen.Add(victim.Key)) continue;
            if (victim.Npc != null) FriezaKit.HitFresh(victim.Npc, npcDmg, dir, 6f, true, caster);
            else Combat.Strike(victim, caster, dir, npcDmg, playerDmg, propDmg, 6f);
        }
        // Moving the sweep start means the next cut covers only new path.
        lastCut = pos;
    }

    private void Finish(bool hitTarget)
    {
        // Only Finish sends the end effect. Stop and the server check destroy the runner without
        // it.
        if (spell != null) spell.End(pos, hitTarget);
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        RoundEvents.Started -= Stop;
        RoundEvents.Ended -= Stop;
    }
}

public class FriezaTelekinesisSpell : FriezaKitSpell
{
    private const SpellEffectType LiftEffect = (SpellEffectType)Fx.FriezaTelekinesisCode;
    private const SpellEffectType SlamEffect = (SpellEffectType)Fx.FriezaTelekinesisSlamCode;

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        if (!NetworkServer.active || casterPawn == null) return;
        try
        {
            PokeAim.Get(casterPawn, out Vector3 origin, out Vector3 dir);
            float maxDist = Mathf.Clamp(Cfg.FriezaTelekinesisRange.Value, 2f, 80f);
            NpcBehaviour target = Combat.CastForMonster(NetworkcasterIdentity, netIdentity, origin, dir, maxDist, 0.8f).Npc;
            // The cast is refunded when there is no target, or when the target is protected or
            // player-controlled.
            if (target == null || Combat.IsProtectedNpc(target) || Combat.IsPlayerControlled(target))
            {
                FriezaKit.Refund(this, "Telekinesis: no monster under the crosshair that can be lifted");
                return;
            }
            float lift = Mathf.Clamp(Cfg.FriezaTelekinesisLiftSeconds.Value, 0.1f, 5f);
            FriezaTelekinesisRunner runner = new GameObject("MOD_FriezaTelekinesis").AddComponent<FriezaTelekinesisRunner>();
            // If Init returns false, the runner's object is removed and the cast is refunded.
            if (!runner.Init(this, NetworkcasterIdentity, target, FriezaKit.Flat(dir), lift))
            {
                Destroy(runner.gameObject);
                FriezaKit.Refund(this, "Telekinesis: that monster can't be held");
                return;
            }
            // x carries the target's netId. y carries the hold time plus an extra 0.3 for the
            // client effect.
            Send((int)LiftEffect, target.CenterPosition,
                new Quaternion((float)target.netId, lift + 0.3f, 0f, 0f));
        }
        catch (System.Exception e) { Plugin.Log.LogError("Telekinesis failed: " + e); }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        switch (effectType)
        {
            case LiftEffect:
                Fx.FriezaTelekinesis(FriezaKit.Id(rotation.x), position, rotation.y);
                Fx.PlaySound(spellData != null ? spellData.startEvent : default(EventReference), position);
                return;
            case SlamEffect:
                // The slam effect is drawn 0.3 above the sent point.
                FriezaKitBurst.At(position + Vector3.up * 0.3f, 1.6f, Fx.FriezaPurple, 30);
                PlayImpact(position);
                return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }

    internal void Slam(Vector3 at)
    {
        // Guarded like End: the call is skipped when the spell is gone, and send errors are
        // ignored.
        if (this == null) return;
        try { Send((int)SlamEffect, at, Quaternion.identity); }
        catch (System.Exception) { }
    }
}
}
