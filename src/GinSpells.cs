/*
 * Four server-cast spells. Shinso cuts a lane once through GinBlade.Cut. Butoren hands a
 * GinButorenRunner the job of stabbing at the caster's current aim over time. Snap Back finds a
 * surface ahead and tells the caster's own client to glide there. Shed gives the caster a shield
 * on the server and tells clients to hide and speed them. Each spell packs its effect data into
 * the Quaternion argument of RpcPlayEffect, and its RPC override unpacks only its own effect code,
 * passing every other code to the base handler.
 */
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// Shinso cuts through everything in a long lane; Butoren lands a run of stabs at your aim
// over a few seconds; Snap Back glides you to the wall you aim at; Shed hides you and
// speeds you up.
internal static class GinBlade
{
    // Cuts everything in the lane up to the first obstacle and returns where the lane ended.
    public static Vector3 Cut(NetworkIdentity caster, Vector3 origin, Vector3 dir, float range, float width,
        int npcDamage, int playerDamage, int propDamage, List<NpcBehaviour> cut)
    {
        // With no caster identity, null is passed as the transform.
        var self = caster != null ? caster.transform : null;
        float free = Combat.FreeDistance(origin, dir, range, 0.08f, self);
        var end = origin + dir * free;
        // The capsule starts 0.3 m ahead of the origin and its radius is half the width, but never
        // under 0.1 m.
        foreach (var v in Combat.GatherCapsule(caster, origin + dir * 0.3f, end,
            Mathf.Max(0.1f, width * 0.5f), false))
        {
            // The flag is cleared before striking, the same step Butoren takes before its HitNpc
            // call.
            if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
            // NPCs are added only when Strike reports a hit and a list was given; Shinso passes
            // null.
            if (Combat.Strike(v, caster, dir, npcDamage, playerDamage, propDamage, 6f)
                && v.Npc != null && cut != null)
                cut.Add(v.Npc);
        }
        // The lane end is returned whether or not anything was hit, and Shinso draws its effect to
        // it.
        return end;
    }
}

public class GinShinsoSpell : Spell
{
    private const int ShinsoEffect = Fx.GinShinsoCode;

    public override bool IsInstantCast => true;

    protected override void Awake()
    {
        if (spellData == null) spellData = SpellDataStore.Get(this);
        base.Awake();
    }

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        if (!NetworkServer.active || casterPawn == null) return;
        try
        {
            PokeAim.Get(casterPawn, out var o, out var d);
            float range = Mathf.Clamp(Cfg.GinShinsoRange.Value, 3f, 80f);
            var end = GinBlade.Cut(NetworkcasterIdentity, o, d, range,
                Mathf.Clamp(Cfg.GinShinsoWidth.Value, 0.1f, 3f),
                Mathf.Max(0, Cfg.GinShinsoEnemyDamage.Value),
                Mathf.Max(0, Cfg.GinShinsoPlayerDamage.Value),
                Mathf.Max(0, Cfg.GinShinsoPropDamage.Value), null);
            // The effect is drawn from the wand tip, or from the eye line when there is none.
            var tipPos = PokeAim.WandTip(this, out var tip) ? tip : o;
            // The lane end travels as the position and the start point in xyz; w is unused.
            RpcPlayEffect((SpellEffectType)ShinsoEffect, end,
                new Quaternion(tipPos.x, tipPos.y, tipPos.z, 0f));
        }
        catch (System.Exception e) { Plugin.Log.LogError("Shinso failed: " + e); }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if ((int)effectType == ShinsoEffect)
        {
            // Each client turns the packed point into its own start point for the effect.
            var o = PokeAim.StartPoint(this, new Vector3(rotation.x, rotation.y, rotation.z));
            var er = spellData != null ? spellData.impactEvent : new EventReference();
            // Shinso draws a wider blade line than Butoren's 0.035/0.14 stab.
            Fx.GinBladeStrike(o, position, 0.06f, 0.28f, false, er);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}

public class GinButorenSpell : Spell
{
    private const int StabEffect = Fx.GinButorenCode;

    public override bool IsInstantCast => true;

    protected override void Awake()
    {
        if (spellData == null) spellData = SpellDataStore.Get(this);
        base.Awake();
    }

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        if (!NetworkServer.active || casterPawn == null) return;
        try
        {
            var go = new GameObject("MOD_GinButoren");
            // The runner owns the stab loop; the spell is only used afterwards to send each stab's
            // RPC through SvStab.
            go.AddComponent<GinButorenRunner>().Init(this, casterPawn, NetworkcasterIdentity);
        }
        catch (System.Exception e) { Plugin.Log.LogError("Butoren failed: " + e); }
    }

    public void SvStab(Vector3 from, Vector3 to)
    {
        // Called on the server by the runner, once per stab.
        RpcPlayEffect((SpellEffectType)StabEffect, to, new Quaternion(from.x, from.y, from.z, 0f));
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if ((int)effectType == StabEffect)
        {
            var o = PokeAim.StartPoint(this, new Vector3(rotation.x, rotation.y, rotation.z));
            var er = spellData != null ? spellData.impactEvent : new EventReference();
            Fx.GinBladeStrike(o, position, 0.035f, 0.14f, false, er);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}

// Lands the stabs on the server, spread over the configured seconds, and draws each one
// from the wand to wherever it actually ended.
internal class GinButorenRunner : MonoBehaviour
{
    private GinButorenSpell spell;
    private Pawn caster;
    private Mirror.NetworkIdentity casterId;
    private int left;
    private float every, next;

    public void Init(GinButorenSpell spell, Pawn caster, Mirror.NetworkIdentity casterId)
    {
        this.spell = spell;
        this.caster = caster;
        this.casterId = casterId;
        // Example: 6 stabs over 3 s gives a stab every 0.5 s.
        left = Mathf.Clamp(Cfg.GinButorenStabs.Value, 1, 30);
        every = Mathf.Clamp(Cfg.GinButorenSeconds.Value, 0.1f, 6f) / left;
        // Starting at the current time makes the first stab land on the runner's first Update.
        next = Time.time;
        RoundEvents.Started += Stop;
        RoundEvents.Ended += Stop;
    }

    private void Stop()
    {
        if (this != null) Destroy(gameObject);
    }

    private void Update()
    {
        // The burst ends early when the caster dies or disappears.
        if (!NetworkServer.active || caster == null || caster.IsDead || left <= 0)
        {
            Destroy(gameObject);
            return;
        }
        // A long frame lands every stab that came due during it. Example: with every at 0.1 s, a
        // 0.25 s frame fires two or three stabs.
        while (left > 0 && Time.time >= next)
        {
            next += every;
            left--;
            Stab();
        }
    }

    private void Stab()
    {
        try
        {
            // Aim is read fresh for each stab, so the burst follows where the caster is looking
            // now.
            PokeAim.Get(caster, out var o, out var d);
            // A little jitter, so the stabs don't all land on the same spot.
            d = Quaternion.AngleAxis(Random.Range(-4f, 4f), Vector3.up) * d;
            float range = Mathf.Clamp(Cfg.GinButorenRange.Value, 2f, 30f);
            var hit = Combat.CastForTarget(casterId, spell != null ? spell.netIdentity : null,
                o, d, range, 0.35f);
            // The effect ends at hit.Point even when nothing was hit.
            var end = hit.Point;
            if (hit.Npc != null)
            {
                hit.Npc.CollisionHitThisFrame = false;
                Combat.HitNpc(hit.Npc, Mathf.Max(0, Cfg.GinButorenEnemyDamage.Value), d, 4f,
                    casterId);
            }
            else if (hit.Player != null)
            {
                // A player is struck with player damage only; the NPC and prop amounts are zero.
                Combat.Strike(new Combat.Victim { Player = hit.Player, Point = hit.Point,
                        Root = hit.Player.transform },
                    casterId, d, 0, Mathf.Max(0, Cfg.GinButorenPlayerDamage.Value), 0, 3f);
            }
            else
            {
                // With no NPC or player hit, the nearest breakable within 0.6 m of the hit point
                // takes prop damage.
                var prop = Combat.NearestBreakable(hit.Point, 0.6f, Combat.BreakValuables);
                if (prop != null)
                    Combat.DamageProp(prop, Mathf.Max(0, Cfg.GinButorenPropDamage.Value),
                        d * 3f, casterId);
            }
            var from = spell != null && PokeAim.WandTip(spell, out var tip) ? tip : o;
            if (spell != null) spell.SvStab(from, end);
        }
        catch (System.Exception e)
        {
            // A failed stab is only logged. left was already decremented, so it still counts
            // toward the total.
            Plugin.Log.LogWarning("Butoren stab failed: " + e.Message);
        }
    }

    private void OnDestroy()
    {
        RoundEvents.Started -= Stop;
        RoundEvents.Ended -= Stop;
    }
}

public class GinSnapSpell : Spell
{
    private const int SnapEffect = Fx.GinSnapCode;

    public override bool IsInstantCast => true;

    protected override void Awake()
    {
        if (spellData == null) spellData = SpellDataStore.Get(this);
        base.Awake();
    }

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        if (!NetworkServer.active || casterPawn == null) return;
        try
        {
            PokeAim.Get(casterPawn, out var o, out var d);
            float range = Mathf.Clamp(Cfg.GinSnapRange.Value, 3f, 60f);
            float free = Combat.FreeDistance(o, d, range, 0.1f, casterPawn.transform);
            // Example: with a range of 20, a free distance of 19.97 counts as "no wall"; anything
            // under 1.5 m counts as too close. Both cases refund and stop.
            if (free >= range - 0.05f || free < 1.5f)
            {
                MayuriKit.Refund(this, "Snap Back",
                    free < 1.5f ? "the wall is too close" : "no wall in range");
                return;
            }
            var anchor = o + d * free;
            // Arrives just on the near side of what you shot, at foot height rather than
            // eyeline, so the teleport clears the surface either way.
            var arrive = anchor - d * 0.8f - Vector3.up * 1.2f;
            float speed = Mathf.Clamp(Cfg.GinSnapSpeed.Value, 4f, 50f);
            // Example: 10 m at speed 20 is 0.5 s, plus 0.4 s gives 0.9 s, kept within 0.3..4 s.
            float effectSecs = Mathf.Clamp(
                Vector3.Distance(casterPawn.transform.position, arrive) / speed + 0.4f, 0.3f, 4f);
            casterPawn.NotifyTeleported();
            // The glide speed and the flight time in tenths of a second share w.
            RpcPlayEffect((SpellEffectType)SnapEffect, anchor,
                new Quaternion(arrive.x, arrive.y, arrive.z,
                    speed + Mathf.Round(effectSecs * 10f) * 1000f));
        }
        catch (System.Exception e) { Plugin.Log.LogError("Snap Back failed: " + e); }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if ((int)effectType == SnapEffect)
        {
            // Decoding 9020 gives floor(9.02) = 9, so 0.9 s of flight, and 9020 − 9000 = 20 for
            // the speed.
            float flight = Mathf.Floor(rotation.w / 1000f) / 10f;
            float speed = rotation.w - Mathf.Floor(rotation.w / 1000f) * 1000f;
            var pawn = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
            // Only the caster's own client moves the pawn; every client draws the line and plays
            // the sound.
            if (pawn != null && pawn.isLocalPlayer)
                MayuriMover.Begin(pawn, new Vector3(rotation.x, rotation.y, rotation.z), speed, flight);
            Fx.GinSnapLine(this, pawn, position, flight);
            FMODUnity.EventReference er;
            if (spellData != null) er = spellData.impactEvent;
            else er = new FMODUnity.EventReference();
            Fx.PlaySound(er, position);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}

public class GinShedSpell : Spell
{
    private const int ShedEffect = Fx.GinShedCode;

    public override bool IsInstantCast => true;

    protected override void Awake()
    {
        if (spellData == null) spellData = SpellDataStore.Get(this);
        base.Awake();
    }

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        if (!NetworkServer.active || casterPawn == null) return;
        try
        {
            float seconds = Mathf.Clamp(Cfg.GinShedSeconds.Value, 0.5f, 15f);
            // The shield is added on the server for the same seconds the clients hide and speed
            // the caster.
            PlayerShield.Add(casterPawn, "GinShed", seconds);
            // x carries the caster netId, y the duration, z the speed multiplier kept within 1..4,
            // and w the caster's yaw for the effect.
            RpcPlayEffect((SpellEffectType)ShedEffect, casterPawn.transform.position,
                new Quaternion(casterPawn.netId, seconds,
                    Mathf.Clamp(Cfg.GinShedSpeed.Value, 1f, 4f),
                    casterPawn.transform.eulerAngles.y));
        }
        catch (System.Exception e) { Plugin.Log.LogError("Shed failed: " + e); }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if ((int)effectType == ShedEffect)
        {
            // The caster is looked up from the netId in x, with no fallback pawn, unlike Uzumaki.
            var who = Who.Named(rotation.x, null);
            // Hiding and the speed boost apply only on the caster's own client; the visual effect
            // plays on every client.
            if (who != null && who.isLocalPlayer)
            {
                LocalHide.Add(who, "GinShed", rotation.y);
                SpeedBoost.Apply(who, "GinShed", rotation.z, rotation.y);
            }
            Fx.GinShed(who, position, rotation.w, rotation.y);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}
