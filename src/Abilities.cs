/*
 * Implements two Konan spells, each with a server-side runner. For Paper Dispersal, a cast on the
 * server either ends the running dispersal through its runner or starts a KonanDispersalRunner,
 * which is registered in KonanHost.Dispersed and shields and hides the pawn; an RPC then tells
 * every client to show the cloud and hide the pawn locally, and tells the owning client to start
 * flight. When the runner ends, it calls back into the spell to broadcast the reform. For Paper
 * Ocean, the spell broadcasts the field, and a KonanOceanRunner spawns tags on a timer, announces
 * each one through SvTag and detonates it after its fuse.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.SceneManagement;
using YAPYAP;
using NetworkIdentity = Mirror.NetworkIdentity;

namespace JujutsuWand
{
///<summary>
/// Paper Dispersal — Konan's body unfolds into paper. While it lasts she is shielded and
/// hidden on every client, and she flies. A second cast, her death or the timeout reforms her.
///</summary>
public class KonanPaperDispersalSpell : Spell
{
    /// <summary>
    /// Effect codes travel as SpellEffectType over RpcPlayEffect and are matched in the override
    /// below. The rotation quaternion is reused as a four-float payload, and its meaning depends on
    /// the code.
    /// </summary>
    private const int WingsFoldCode = 10803;
    private const int FoldCode = 10804;
    private const int ReformCode = 10805;

    public override bool IsInstantCast => true;

    protected override void Awake()
    {
        // spellData is filled from the store only when nothing has assigned it, and this happens
        // before base.Awake runs.
        if (spellData == null) spellData = SpellDataStore.Get(this);
        base.Awake();
    }

    private readonly FreeRecast free = new FreeRecast();

    public override void OnSpellDeactivate()
    {
        base.OnSpellDeactivate();
        // Restore runs after the base deactivation and closes the Save/Keep sequence that
        // OnSpellActivate opens for the same cast.
        free.Restore(this);
    }

    ///<summary>A second Q while she's already unfolded pulls her back in.</summary>
    public override bool CanCast()
    {
        // On the server, a pawn that is dispersed right now bypasses base.CanCast. The spell then
        // only has to be idle, off cooldown and initialized, so the base's other checks cannot
        // refuse the reforming press.
        if (Mirror.NetworkServer.active && NetworkcasterIdentity != null &&
            KonanHost.IsDispersed(NetworkcasterIdentity.GetComponent<Pawn>()))
            return !isCasting && !IsOnCooldown && isInitialized;
        return base.CanCast();
    }

    public override void OnSpellActivate()
    {
        free.Save(this);                       // a refused cast keeps its charge
        base.OnSpellActivate();
        // Everything below changes game state, so clients stop here and only react to the RPCs.
        if (!Mirror.NetworkServer.active || casterPawn == null) return;
        try
        {
            KonanHost.Hook();
            KonanDispersalRunner running;
            // A registered runner means she is dispersed now. The runner's OnDestroy removes the
            // entry, and a null entry falls through to a fresh start.
            if (KonanHost.Dispersed.TryGetValue(casterPawn, out running) && running != null)
            {
                // The second press takes her back early, at no charge.
                free.Keep(this);
                running.Reform("you reformed");
                return;
            }
            // Any wings she has out fold away first rather than stacking on the dispersal.
            if (KonanHost.HasWings(casterPawn))
            {
                KonanHost.ClearWings(casterPawn);
                // rotation.x carries the pawn's netId so that clients fold the wings of the right
                // pawn (see the RPC handler).
                RpcPlayEffect((SpellEffectType)WingsFoldCode, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, 0, 0, 0));
            }
            // For example, a configured 0 becomes 1 second and 300 becomes 120.
            float seconds = Mathf.Clamp(Cfg.KonanDispersalSeconds.Value, 1f, 120f);
            casterPawn.NotifyTeleported();      // an unfolding is not travel
            KonanDispersalRunner.Begin(this, casterPawn, seconds);
            // FoldCode payload: x is the duration, y is the flight speed clamped to 1–40 and z is
            // the climb clamped to 0.5–30. Clients read these values directly.
            RpcPlayEffect((SpellEffectType)FoldCode, casterPawn.transform.position,
                new Quaternion(seconds, Mathf.Clamp(Cfg.KonanDispersalSpeed.Value, 1f, 40f),
                               Mathf.Clamp(Cfg.KonanDispersalClimb.Value, 0.5f, 30f), 0));
            Plugin.Log.LogInfo($"Paper Dispersal for up to {seconds:0}s.");
        }
        catch (Exception ex) { Plugin.Log.LogError($"Paper Dispersal failed: {ex}"); }
    }

    ///<summary>Shows her reforming on every client.</summary>
    public void SvReform(Pawn pawn)
    {
        if (pawn == null) return;
        // x holds the pawn's netId, so clients resolve the pawn from the payload instead of from
        // the caster identity.
        RpcPlayEffect((SpellEffectType)ReformCode, pawn.transform.position,
            new Quaternion(pawn.netId, 0, 0, 0));
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        int code = (int)effectType;
        Pawn pawn = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
        // An x above 0.5 marks a netId payload. It is only read that way for Reform and WingsFold,
        // because for FoldCode x is the duration, which is at least 1. A netId of 0 falls back to
        // the caster's pawn, and a lookup that finds nothing also keeps the caster's pawn.
        // Example: netId 7 arrives as 7.0 and rounds to 7.
        if (rotation.x > 0.5f && (code == ReformCode || code == WingsFoldCode))
        {
            Pawn reader = SakuraHeal.PawnById(
                (uint)Mathf.RoundToInt((float)rotation.x));
            if (reader != null) pawn = reader;
        }
        if (code == FoldCode)
        {
            if (pawn == null) return;
            // Local visuals use the same duration as the server runner. The local hide lasts 2 s
            // past it and the camera hold 1 s past it, which leaves slack for the ReformCode RPC
            // to arrive and remove them.
            KonanCloudFx.Begin(pawn, rotation.x);
            LocalHide.Add(pawn, "KonanDispersal", rotation.x + 2f);
            // Camera and flight are only driven on the owning client; other clients just see the
            // cloud and the hidden body.
            if (pawn.isLocalPlayer)
            {
                ThirdPersonHold.Hold(pawn, "konan-paper", rotation.x + 1f);
                CrackFlight.Begin(pawn, rotation.x, rotation.y, rotation.z);
            }
            Fx.PlaySound(spellData != null ? spellData.startEvent : default(FMODUnity.EventReference), position);
            return;
        }
        if (code == ReformCode)
        {
            KonanCloudFx.Reform(pawn, position);
            LocalHide.Remove(pawn, "KonanDispersal");
            if (pawn != null && pawn.isLocalPlayer)
            {
                ThirdPersonHold.Release(pawn, "konan-paper");
                CrackFlight _cf = pawn.GetComponent<CrackFlight>();
                // Flight is only wound down when no mount is active for the pawn, which leaves a
                // mount's flight running.
                if (_cf != null && MountFx.For(pawn) == null) _cf.EndFlightSoon();
            }
            Fx.PlaySound(spellData != null ? spellData.startEvent : default(FMODUnity.EventReference), position);
            return;
        }
        if (code == WingsFoldCode)
        {
            KonanWingsFx.Fold(pawn);
            return;
        }
        // Codes not handled here fall through to the base spell's effects.
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}

///<summary>
/// Drives Paper Dispersal server-side: keeps her shielded and hidden until the time runs
/// out, she falls, or she is reformed.
///</summary>
internal class KonanDispersalRunner : MonoBehaviour
{
    /// <summary>
    /// A shared counter gives each runner its own shield key, e.g. KonanDispersal#1 and then #2. An
    /// older runner's cleanup therefore cannot remove a newer dispersal's shield.
    /// </summary>
    private static int nextId;

    private KonanPaperDispersalSpell spell;
    private Pawn pawn;
    private string key;
    private float until;
    /// <summary>
    /// hid records whether PlayerHide.Hide succeeded, so Show is only called for a hide that
    /// actually happened. done makes Reform and the cleanup run only once.
    /// </summary>
    private bool hid;
    private bool done;

    public static KonanDispersalRunner Begin(KonanPaperDispersalSpell spell, Pawn pawn,
        float seconds)
    {
        KonanDispersalRunner runner = new GameObject("MOD_KonanDispersal")
            .AddComponent<KonanDispersalRunner>();
        runner.spell = spell; runner.pawn = pawn;
        runner.key = "KonanDispersal#" + ++nextId;
        runner.until = Time.time + seconds;
        // This overwrites any earlier entry for the pawn; OnDestroy removes the entry only if it
        // still points at that runner.
        KonanHost.Dispersed[pawn] = runner;
        // The shield outlasts the timer by 2 s so it cannot lapse before Update ends the
        // dispersal; Reform removes it explicitly.
        PlayerShield.Add(pawn, runner.key, seconds + 2f);
        // The hide uses the fixed key that Restore passes to Show. If Hide throws, the dispersal
        // still runs with only the shield.
        try { PlayerHide.Hide(pawn, "KonanDispersal"); runner.hid = true; }
        catch (Exception ex) { Plugin.Log.LogWarning($"Paper Dispersal: couldn't hide the player: {ex.Message}"); }
        return runner;
    }

    private void Update()
    {
        if (done) return;
        // When the server stops, the runner leaves without reforming. done is set first, so
        // OnDestroy skips restoring too.
        if (!Mirror.NetworkServer.active) { done = true; Destroy(gameObject); return; }
        // A dead or destroyed pawn ends the dispersal before the timeout is checked.
        if (pawn == null || pawn.IsDead) { Reform("they fell"); return; }
        if (Time.time >= until) { Reform("time's up"); return; }
    }

    ///<summary>Ends the dispersal: shows her again and plays the reform.</summary>
    public void Reform(string why)
    {
        // Reform can be called from Update or from a second cast; once done is set, any later call
        // does nothing.
        if (done) return;
        done = true;
        // She is shown before the shield and RPC steps, so a failure in those steps cannot leave
        // her hidden.
        Restore();
        try
        {
            if (pawn != null)
            {
                PlayerShield.Remove(pawn, key);
                // A short shield while she takes shape again.
                PlayerShield.Add(pawn, key + "/landing", 0.75f);
                // If the spell is gone by now, the dispersal is still cleaned up and logged, but
                // no client effect is sent.
                if (spell != null) spell.SvReform(pawn);
            }
        }
        catch (Exception ex) { Plugin.Log.LogWarning($"Paper Dispersal: {ex.Message}"); }
        Plugin.Log.LogInfo($"Paper Dispersal over ({why}).");
        Destroy(gameObject);
    }

    private void Restore()
    {
        // Errors are swallowed so the reform and the destroy still go ahead. hid is cleared either
        // way, so Show is never retried.
        try { if (pawn != null && hid) PlayerHide.Show(pawn, "KonanDispersal"); }
        catch (Exception) { }
        hid = false;
    }

    private void OnDestroy()
    {
        // This covers the runner being destroyed without Reform while the server is still up. She
        // is shown and the main shield is removed, but no reform effect is sent.
        if (!done && Mirror.NetworkServer.active)
        {
            Restore();
            try { if (pawn != null) PlayerShield.Remove(pawn, key); } catch (Exception) { }
        }
        KonanDispersalRunner running;
        // The entry is only unregistered if it is still this runner, so a newer dispersal for the
        // same pawn stays registered.
        if (pawn != null && KonanHost.Dispersed.TryGetValue(pawn, out running) && running == this)
            KonanHost.Dispersed.Remove(pawn);
    }
}

///<summary>
/// Paper Ocean — Konan spreads the paper form out where she stands: for a few seconds a
/// sea of tags detonates across an area. Every tag is a plain blast on its own — players,
/// monsters and breakable valuables alike — shown as a tag first, then going off.
/// The tags roll and fire on the server; clients show the field and each tag.
///</summary>
public class KonanPaperOceanSpell : Spell
{
    private const int OceanCode = 10806;
    private const int TagCode = 10807;

    public override bool IsInstantCast => true;

    protected override void Awake()
    {
        if (spellData == null) spellData = SpellDataStore.Get(this);
        base.Awake();
    }

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        if (!Mirror.NetworkServer.active || casterPawn == null) return;
        try
        {
            float duration = Mathf.Clamp(Cfg.KonanOceanDuration.Value, 1f, 60f);
            float radius = Mathf.Clamp(Cfg.KonanOceanRadius.Value, 3f, 40f);
            // The centre snaps to the floor found within 3 units below a point half a unit above
            // her feet, so the field sits on the ground she stands on.
            Vector3 center = Combat.FloorBelow(casterPawn.transform.position + Vector3.up * 0.5f,
                casterPawn.transform, 3f);
            new GameObject("MOD_KonanOcean").AddComponent<KonanOceanRunner>()
                .Init(this, casterPawn, NetworkcasterIdentity, center, radius, duration);
            // Payload: x is the radius and y is the duration.
            RpcPlayEffect((SpellEffectType)OceanCode, center, new Quaternion(radius, duration, 0, 0));
            Plugin.Log.LogInfo($"Paper Ocean: a {radius:0}m sea of tags for {duration:0}s.");
        }
        catch (Exception ex) { Plugin.Log.LogError($"Paper Ocean failed: {ex}"); }
    }

    public void SvTag(Vector3 at, float fuse, float blastRadius)
    {
        // Payload: x is the fuse in seconds and y is the blast radius. The runner schedules the
        // actual blast separately.
        RpcPlayEffect((SpellEffectType)TagCode, at, new Quaternion(fuse, blastRadius, 0, 0));
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        int code = (int)effectType;
        if (code == OceanCode)
        {
            // The visuals last 0.8 s past the duration. This leaves room for tags whose fuse (up
            // to 0.55 s) is still burning when spawning stops.
            Fx.DomainDome(DomainStyle.PaperOcean, position, null,
                rotation.x, rotation.y + 0.8f);
            Fx.KonanOceanSea(position, rotation.x, rotation.y + 0.8f);
            Fx.PlaySound(spellData != null ? spellData.customEvent : default(FMODUnity.EventReference), position);
        }
        else if (code == TagCode)
        {
            // The game's explosion sound is used when it is set; otherwise the spell's impact
            // event plays.
            FMODUnity.EventReference sfx = !GameParts.ExplosionSfx.IsNull ? GameParts.ExplosionSfx
                : (spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference));
            Fx.KonanOceanTag(position, rotation.x, rotation.y, sfx);
        }
        else
        {
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}

///<summary>Drives Paper Ocean server-side: rolls and detonates tags for its length.</summary>
internal class KonanOceanRunner : MonoBehaviour
{
    /// <summary>
    /// A tag that has already been shown to clients and is waiting on its fuse: the point where it
    /// goes off and the Time.time when it does.
    /// </summary>
    private struct Pending { public Vector3 Point; public float At; }

    private KonanPaperOceanSpell spell;
    private Pawn caster;
    private NetworkIdentity casterId;
    private Vector3 center;
    private float radius, endsAt, nextTag;
    private int tags, hits;
    private readonly List<Pending> pending = new List<Pending>();

    public void Init(KonanPaperOceanSpell spell, Pawn caster, NetworkIdentity casterId,
        Vector3 center, float radius, float duration)
    {
        this.spell = spell; this.caster = caster; this.casterId = casterId;
        this.center = center; this.radius = radius;
        this.endsAt = Time.time + duration;
        // The first tag comes 0.55 s after the cast.
        this.nextTag = Time.time + 0.55f;
    }

    private void Update()
    {
        if (!Mirror.NetworkServer.active) { Destroy(gameObject); return; }
        // live only controls spawning new tags. Tags already pending still go off after she dies
        // or the time runs out.
        bool live = spell != null && caster != null && !caster.IsDead && Time.time <= endsAt;
        // This is read every frame, and the same value is used for the client tag and for the
        // damage.
        float blast = Mathf.Clamp(Cfg.KonanOceanBlastRadius.Value, 0.5f, 8f);
        try
        {
            if (live)
            {
                // Example: 4 blasts per second gives a 0.25 s gap. nextTag advances by the gap
                // rather than from the current time, so the rate holds on average.
                float gap = 1f / Mathf.Clamp(Cfg.KonanOceanBlastsPerSecond.Value, 0.5f, 25f);
                // A big delta won't stall into one burst of dozens.
                for (int guard = 0; Time.time >= nextTag && guard++ < 6; )
                {
                    // After a stall the backlog is not dropped. At most 6 tags spawn per frame and
                    // the rest follow in later frames; e.g. a 2 s stall at 4 per second owes 8
                    // tags, giving 6 now and the rest next frame.
                    nextTag += gap;
                    Vector3 p = PickPoint();
                    // The fuse is between 0.3 and 0.55 s, and the same value goes to clients so
                    // the shown tag and the blast line up.
                    float fuse = UnityEngine.Random.Range(0.3f, 0.55f);
                    pending.Add(new Pending { Point = p, At = Time.time + fuse });
                    spell.SvTag(p, fuse, blast);
                    tags++;
                }
            }
            // The loop runs backwards so RemoveAt keeps the remaining indices valid.
            for (int i = pending.Count - 1; i >= 0; i--)
            {
                if (Time.time < pending[i].At) continue;
                // Each blast is centred 0.4 units above its tag, and a negative configured damage
                // becomes 0.
                hits += Combat.BlastArea(casterId, pending[i].Point + Vector3.up * 0.4f,
                    blast, Mathf.Max(0, Cfg.KonanOceanEnemyDamage.Value),
                    Mathf.Max(0, Cfg.KonanOceanPlayerDamage.Value),
                    Mathf.Max(0, Cfg.KonanOceanPropDamage.Value), 9f, 0.7f);
                pending.RemoveAt(i);
            }
        }
        catch (Exception ex)
        {
            Plugin.Log.LogError($"Paper Ocean tag failed: {ex}");
            // Any failure drops the pending tags and stops spawning, so the runner destroys itself
            // below instead of failing every frame.
            pending.Clear(); live = false; endsAt = 0f;
        }

        // The runner only ends once spawning has stopped and every pending tag has gone off.
        if (!live && pending.Count == 0)
        {
            Plugin.Log.LogInfo($"Paper Ocean ended: {tags} tag(s) went off, {hits} hit(s).");
            Destroy(gameObject);
        }
    }

    ///<summary>Sometimes aims a tag at a monster inside the field, otherwise anywhere in it.</summary>
    private Vector3 PickPoint()
    {
        // AimAtMonsters is a probability clamped to 0–1. For example, 0.3 aims about three tags in
        // ten at a monster, when one is inside the field.
        if (UnityEngine.Random.value < Mathf.Clamp01(Cfg.KonanOceanAimAtMonsters.Value))
        {
            List<NpcBehaviour> alive = Combat.FindEnemies(center, radius);
            // A monster is kept only if its horizontal x/z distance from the centre is within the
            // radius, whatever its height.
            alive.RemoveAll(n => n == null || new Vector2(n.transform.position.x - center.x,
                n.transform.position.z - center.z).sqrMagnitude > radius * radius);
            if (alive.Count > 0)
            {
                NpcBehaviour n = alive[UnityEngine.Random.Range(0, alive.Count)];
                Vector2 wob = UnityEngine.Random.insideUnitCircle * 0.6f;
                // A wobble of up to 0.6 keeps repeated tags on one monster from landing on exactly
                // the same spot.
                return Floor(n.transform.position + new Vector3(wob.x, 0f, wob.y));
            }
        }
        // Otherwise the tag goes to a uniform random point in the disc of the field's radius.
        Vector2 jitter = UnityEngine.Random.insideUnitCircle * radius;
        return Floor(center + new Vector3(jitter.x, 0f, jitter.y));
    }

    ///<summary>Down onto the floor beneath a point, keeping its height near the field's.</summary>
    private Vector3 Floor(Vector3 p)
    {
        // The ray starts at the field's height plus 1.6, not at the point's own height, and
        // reaches 4 units down. A hit more than 2.5 away in height is put back at the field's
        // height. Example: centre y 0 and a hit at y -3 gives y 0.
        Vector3 f = Combat.FloorBelow(new Vector3(p.x, center.y + 1.6f, p.z), null, 4f);
        if (Mathf.Abs(f.y - center.y) > 2.5f) f.y = center.y;
        return f;
    }
}
}
