/*
 * Server-side behaviour and client-side effects for a set of wand spells on Mirror networking.
 * Each Spell subclass does its real work in OnSpellActivate only when NetworkServer.active, then
 * tells every client what to show through RpcPlayEffect, packing ids, seconds, flags or points
 * into the Quaternion argument. The overridden RPC handler unpacks them by effect code and passes
 * any other code to the base. Effects that last longer run on short-lived GameObjects.
 * HermioneLeviosaRunner steers a held NPC or rigidbody each frame and always ends through Finish,
 * while HermioneConfringoBlast waits out the bolt's travel time before dealing damage; both
 * subscribe to RoundEvents so a round change destroys them.
 */
using System.Collections.Generic;
using BepInEx.Logging;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;
using Object = UnityEngine.Object;

namespace JujutsuWand
{
/// <summary>
/// Holds a lifted monster or prop in front of the caster every frame, and drops it when stopped.
/// </summary>
internal class HermioneLeviosaRunner : MonoBehaviour
{
    /// <summary>
    /// Joined with the caster's netId to form the NpcHold key; Begin and OnDestroy build the same
    /// string, so the release matches the claim.
    /// </summary>
    private const string Key = "HermioneLeviosa";
    private HermioneLeviosaSpell spell;
    private Pawn caster;
    /// <summary>
    /// Kept apart from caster so OnDestroy can rebuild the hold key and Finish can still report
    /// after the caster object is gone.
    /// </summary>
    private uint casterId;
    private NetworkIdentity casterIdentity;
    private NpcBehaviour npc;
    private Rigidbody body;
    private bool hadGravity;
    private uint targetId;
    private float until;
    private float holdDist;
    /// <summary>
    /// The runner, not physics, owns an NPC's position: it is moved by MoveTowards while held and
    /// by the fall in Update, then pushed through MoveNpc.
    /// </summary>
    private Vector3 npcPos;
    /// <summary>
    /// Height of the NPC's center above its transform; Update subtracts it so the center, not the
    /// feet, sits at the aim point.
    /// </summary>
    private float centerOffset;
    private bool dropping;
    private float fallSpeed;
    /// <summary>
    /// Set by Drop: floor stops the fall and dropFrom is its start height, used to scale fall
    /// damage.
    /// </summary>
    private Vector3 floor;
    private float dropFrom;
    /// <summary>
    /// Set only by Finish, so finishing happens once; OnDestroy reads it to restore gravity when
    /// Finish never ran.
    /// </summary>
    private bool done;

    /// <summary>
    /// One runner per caster. Begin overwrites the entry, and OnDestroy removes it only while it
    /// still points at that runner, so destroying an older runner leaves a newer one registered.
    /// </summary>
    private static readonly Dictionary<Pawn, HermioneLeviosaRunner> Active = new Dictionary<Pawn, HermioneLeviosaRunner>();

    // the body this caster is holding (falling ones don't count, a new lift is fine then)
    public static HermioneLeviosaRunner For(Pawn caster)
    {
        // A runner that is already dropping is not returned.
        if (caster != null && Active.TryGetValue(caster, out var r) && r != null && !r.dropping) return r;
        return null;
    }

    /// <summary>
    /// Returns false only when the NPC can't be claimed in NpcHold; props take no claim. Hold
    /// distance is the current distance clamped: an NPC 1m away is held at 2.5m, one 12m away with
    /// range 8 at 8m.
    /// </summary>
    public static bool Begin(HermioneLeviosaSpell spell, Pawn caster, NpcBehaviour npc, Rigidbody body, float seconds)
    {
        // Claimed before the GameObject exists, so a refused claim leaves nothing to clean up.
        if (npc != null && !NpcHold.Add(npc, Key + ((NetworkBehaviour)caster).netId, 0f)) return false;
        var r = new GameObject("MOD_HermioneLeviosa").AddComponent<HermioneLeviosaRunner>();
        r.spell = spell;
        r.caster = caster;
        r.casterId = ((NetworkBehaviour)caster).netId;
        r.casterIdentity = ((NetworkBehaviour)caster).netIdentity;
        r.npc = npc;
        r.body = body;
        r.until = Time.time + seconds;
        // Only origin is used here, to measure the starting hold distance.
        PokeAim.Get(caster, out var origin, out var dir);
        if (npc != null)
        {
            r.targetId = ((NetworkBehaviour)npc).netId;
            r.npcPos = npc.transform.position;
            r.centerOffset = npc.CenterPosition.y - npc.transform.position.y;
            r.holdDist = Mathf.Clamp(Vector3.Distance(origin, npc.CenterPosition), 2.5f, Cfg.HermioneLeviosaRange.Value);
        }
        else
        {
            var id = body.GetComponentInParent<NetworkIdentity>();
            r.targetId = id != null ? id.netId : 0;
            r.hadGravity = body.useGravity;
            // Gravity is turned off so it doesn't fight the velocity Update sets each frame;
            // Finish turns it back on.
            body.useGravity = false;
            r.holdDist = Mathf.Clamp(Vector3.Distance(origin, body.worldCenterOfMass), 2f, Cfg.HermioneLeviosaRange.Value);
        }
        Active[caster] = r;
        // Either round event destroys the runner, and OnDestroy then releases the hold and the
        // Active entry.
        RoundEvents.Started += r.Abort;
        RoundEvents.Ended += r.Abort;
        Plugin.Log.LogInfo($"Leviosa: lifting {(npc != null ? npc.name : body.name)} for {seconds:0}s.");
        return true;
    }

    private void Abort()
    {
        // Unity's null check is true for a destroyed component, so an event arriving after
        // destruction does nothing.
        if (this != null) Object.Destroy(gameObject);
    }

    private Vector3 Want()
    {
        PokeAim.Get(caster, out var origin, out var dir);
        // The hold point stops 0.6 short of whatever blocks the aim line, but never closer than
        // 1.8: holdDist 6 with free 3 gives 2.4, and free 1 gives 1.8.
        float free = Combat.FreeDistance(origin, dir, holdDist, 0.4f, caster.transform);
        var point = origin + dir * Mathf.Max(1.8f, Mathf.Min(holdDist, free - 0.6f));
        // the lift rides above the wand, but never through a ceiling; caught under one it
        // settles in the open space below it instead
        float head = Combat.HeadroomAbove(point, caster.transform, 3f);
        // Lift setting 3 gives 1.5 up; with 1.2 of headroom it becomes 0.6.
        return point + Vector3.up * Mathf.Min(Mathf.Clamp(Cfg.HermioneLeviosaLift.Value, 0f, 4f) * 0.5f, Mathf.Max(0f, head - 0.6f));
    }

    public void Drop(string why)
    {
        // Runs once: later calls while falling or finished are ignored.
        if (dropping || done) return;
        dropping = true;
        Plugin.Log.LogInfo($"Leviosa: {why}.");
        // A prop finishes at once; Finish gives gravity back and lets physics drop it.
        if (body != null) { Finish(body.worldCenterOfMass); return; }
        // A dead or missing NPC can't fall, so it ends where it was held.
        if (npc == null || npc.IsKilled) { Finish(npcPos); return; }
        // Starts 0.2 above the held spot so the search for the floor begins from inside the NPC's
        // own space.
        floor = Combat.FloorBelow(npcPos + Vector3.up * 0.2f, npc.transform, 30f);
        dropFrom = npcPos.y;
        fallSpeed = 0f;
    }

    private void Update()
    {
        if (done) return;
        // Server-only: on a client, or once the server stops, the runner removes itself.
        if (!NetworkServer.active) { Object.Destroy(gameObject); return; }
        try
        {
            if (dropping)
            {
                if (npc == null || npc.IsKilled) { Finish(npcPos); return; }
                // Speed grows by 22 per second each frame, and the step is clamped so the NPC
                // never passes the floor.
                fallSpeed += 22f * Time.deltaTime;
                npcPos.y = Mathf.Max(floor.y, npcPos.y - fallSpeed * Time.deltaTime);
                HermioneShared.MoveNpc(npc, npcPos);
                if (npcPos.y <= floor.y + 0.01f)
                {
                    // Damage grows by a quarter per metre fallen, capped at double: base 10 with a
                    // 2m fall gives 15, and a 6m fall gives 20.
                    float fall = Mathf.Max(0, dropFrom - floor.y);
                    int dmg = Mathf.RoundToInt(Mathf.Max(0, Cfg.HermioneLeviosaFallDamage.Value) * Mathf.Clamp(1f + fall / 4f, 1f, 2f));
                    HermioneShared.Hit(npc, dmg, Vector3.down, 0f, casterIdentity);
                    Finish(npc.CenterPosition);
                }
                return;
            }
            // A dead caster or the time limit starts the fall; the next frames run the dropping
            // branch.
            if (caster == null || caster.IsDead) { Drop("the caster fell"); return; }
            if (Time.time >= until) { Drop("time's up"); return; }
            var want = Want();
            float speed = Mathf.Clamp(Cfg.HermioneLeviosaSpeed.Value, 1f, 40f);
            if (npc != null)
            {
                if (npc.IsKilled) { Finish(npcPos); return; }
                // Targets the feet position that puts the NPC's center at the aim point, moving at
                // most speed × deltaTime per frame.
                var target = want - Vector3.up * centerOffset;
                npcPos = Vector3.MoveTowards(npcPos, target, speed * Time.deltaTime);
                HermioneShared.MoveNpc(npc, npcPos);
            }
            else if (body != null)
            {
                // Velocity is six times the offset, capped at 1.5 × speed: 2m off with speed 5
                // gives 12, cut to 7.5. Spin is damped by 0.92 per frame.
                var goal = (want - body.worldCenterOfMass) * 6f;
                body.linearVelocity = Vector3.ClampMagnitude(goal, speed * 1.5f);
                body.angularVelocity *= 0.92f;
            }
            else Finish(want);
        }
        catch (System.Exception e)
        {
            // Any error ends the runner, and OnDestroy still releases the hold and restores
            // gravity.
            Plugin.Log.LogError($"Leviosa failed: {e}");
            Object.Destroy(gameObject);
        }
    }

    // one path out of it, whichever way it ends
    private void Finish(Vector3 at)
    {
        if (done) return;
        done = true;
        if (body != null)
        {
            // Gravity on plus a downward push starts the fall at once.
            body.useGravity = true;
            body.linearVelocity = Vector3.down * 4f;
            var pb = body.GetComponentInParent<NetworkPhysicsPropDestroy>();
            float shatterMass = Mathf.Max(0f, Cfg.HermioneLeviosaHeavyMass.Value);
            // Only a breakable prop, not already destroyed and at least the configured mass, is
            // armed to shatter on landing; an existing lander component is reused rather than
            // added twice.
            if (pb != null && !pb.isDestroyed && Combat.IsBreakable(pb, Combat.BreakValuables) && body.mass >= shatterMass)
            {
                var lander = body.gameObject.GetComponent<HermioneShatterOnLanding>() ?? body.gameObject.AddComponent<HermioneShatterOnLanding>();
                lander.Arm(pb, casterIdentity, Mathf.Max(0, Cfg.HermioneLeviosaShatterDamage.Value), 2f, 3f);
            }
        }
        // The drop report is sent after the body state is set, and a failure there doesn't stop
        // the destroy below.
        try { if (spell != null) spell.SvDropped(targetId, casterId, at); }
        catch (System.Exception) { /* the effect can't be sent, the drop itself still happened */ }
        Object.Destroy(gameObject);
    }

    private void OnDestroy()
    {
        RoundEvents.Started -= Abort;
        RoundEvents.Ended -= Abort;
        // Clears the entry only while it still points at this runner, so a newer lift by the same
        // caster stays registered.
        if (caster != null && Active.TryGetValue(caster, out var r) && r == this) Active.Remove(caster);
        if (npc != null) NpcHold.Release(npc, Key + casterId);
        // When done is set, Finish has already restored gravity.
        if (body != null && !done) body.useGravity = true;
    }
}

/// <summary>
/// Confringo! : an explosion where the line of sight ends, burning every monster caught in it.
/// </summary>
public class HermioneConfringoSpell : Spell
{
    public override bool IsInstantCast => true;

    protected override void Awake()
    {
        // Falls back to the stored data when none is assigned, before base.Awake runs.
        if (spellData == null) spellData = SpellDataStore.Get(this);
        base.Awake();
    }

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        // Damage runs only on the server; clients only see it through the RPC.
        if (!NetworkServer.active || casterPawn == null) return;
        try
        {
            PokeAim.Get(casterPawn, out var origin, out var look);
            // "where the line of sight ends": a target, a wall or the range counts
            var cast = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, origin, look,
                Mathf.Clamp(Cfg.HermioneConfringoRange.Value, 3f, 100f), 0.4f);
            // With no target found, the point is pulled 0.3 back toward the caster so the blast
            // sits in front of the wall or range end.
            var point = cast.Found ? cast.Point : cast.Point - look * 0.3f;
            var tip = PokeAim.WandTip(this, out var tipPoint) ? tipPoint : origin;
            // Travel time is distance over speed: 20m at speed 10 takes 2s, and the result stays
            // within 0.05 to 5 seconds.
            float travel = Mathf.Clamp(Vector3.Distance(tip, point) / Mathf.Clamp(Cfg.HermioneConfringoSpeed.Value, 2f, 100f), 0.05f, 5f);
            new GameObject("MOD_HermioneConfringo").AddComponent<HermioneConfringoBlast>().Init(this, NetworkcasterIdentity, point, travel);
            // Packs the wand tip into x, y, z and the travel time into w, unpacked by the handler
            // below.
            RpcPlayEffect((SpellEffectType)Fx.HermioneConfringoCode, point, new Quaternion(tip.x, tip.y, tip.z, travel));
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError($"Confringo failed: {e}");
        }
    }

    public void SvBurning(uint npcId, float seconds, Vector3 at)
    {
        // Packs the NPC id into x and burn seconds into y; the burn handler rounds x back to an
        // id.
        RpcPlayEffect((SpellEffectType)Fx.HermioneBurnCode, at, new Quaternion(npcId, seconds, 0f, 0f));
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if ((int)effectType == Fx.HermioneConfringoCode)
        {
            // Rebuilds the start point from the tip the server packed into x, y, z.
            Vector3 tip = PokeAim.StartPoint(this, new Vector3(rotation.x, rotation.y, rotation.z));
            Vector3 spot = position;
            float t = rotation.w;
            Fx.HermioneConfringo(tip, spot, t, spellData != null ? spellData.impactEvent : default(EventReference));
            return;
        }
        if ((int)effectType == Fx.HermioneBurnCode)
        {
            HermioneFlamesFx.Attach((uint)Mathf.RoundToInt(rotation.x), rotation.y, Fx.HermioneFireHot, Fx.HermioneFireDeep);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}

/// <summary>
/// The bolt lands on its travel time, then everything standing in the way catches fire.
/// </summary>
internal class HermioneConfringoBlast : MonoBehaviour
{
    private HermioneConfringoSpell spell;
    private NetworkIdentity caster;
    private Vector3 point;
    /// <summary>
    /// Time.time when the blast goes off, set by Init as now plus travel.
    /// </summary>
    private float at;

    public void Init(HermioneConfringoSpell spell, NetworkIdentity caster, Vector3 point, float travel)
    {
        this.spell = spell;
        this.caster = caster;
        this.point = point;
        at = Time.time + travel;
        RoundEvents.Started += Stop;
        RoundEvents.Ended += Stop;
    }

    private void Stop()
    {
        if (this != null) Object.Destroy(gameObject);
    }

    private void Update()
    {
        if (!NetworkServer.active) { Object.Destroy(gameObject); return; }
        // Waits out the travel time so the blast lands when the bolt does.
        if (Time.time < at) return;
        try
        {
            float radius = Mathf.Clamp(Cfg.HermioneConfringoRadius.Value, 0.5f, 10f);
            // Searched half a unit wider than the blast, so monsters at its edge are still found
            // and can be set on fire.
            var npcs = Combat.FindEnemies(point, radius + 0.5f);
            // clear each monster's hit-this-frame flag so the blast can still reach it
            foreach (var n in npcs) n.CollisionHitThisFrame = false;
            // Returns the number of things hit, which is used only for the log.
            int affected = Combat.BlastArea(caster, point, radius,
                Mathf.Max(0, Cfg.HermioneConfringoEnemyDamage.Value),
                Mathf.Max(0, Cfg.HermioneConfringoPlayerDamage.Value),
                Mathf.Max(0, Cfg.HermioneConfringoPropDamage.Value), 7f, 1.5f);
            float burn = Mathf.Clamp(Cfg.HermioneConfringoBurnSeconds.Value, 0f, 20f);
            foreach (var npc in npcs)
            {
                // A burn time of 0 turns burning off entirely.
                if (npc == null || npc.IsKilled || burn <= 0f) continue;
                HermioneBurn.Ignite(npc, caster,
                    burn, Mathf.Max(0, Cfg.HermioneConfringoBurnDamage.Value), 0.5f);
                if (spell != null) spell.SvBurning(npc.netId, burn, npc.CenterPosition);
            }
            Plugin.Log.LogInfo($"Confringo: {affected} thing(s) caught in the blast, {npcs.Count} monster(s) set on fire.");
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError($"Confringo blast failed: {e}");
        }
        // Destroyed after one blast whether it worked or threw.
        Object.Destroy(gameObject);
    }

    private void OnDestroy()
    {
        RoundEvents.Started -= Stop;
        RoundEvents.Ended -= Stop;
    }
}

/// <summary>
/// Revelio! : outlines every monster and every other living player within range, for the caster only.
/// </summary>
public class HermioneRevelioSpell : Spell
{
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
            // Both settings are clamped so an extreme config value can't reach zero or a huge
            // area.
            float radius = Mathf.Clamp(Cfg.HermioneRevelioRadius.Value, 2f, 200f);
            float seconds = Mathf.Clamp(Cfg.HermioneRevelioSeconds.Value, 0.5f, 60f);
            Vector3 caster = casterPawn.transform.position;
            uint casterId = casterPawn.netId;
            // one pulse from the caster's side reaches every machine on its own
            RpcPlayEffect((SpellEffectType)Fx.HermioneRevelioPulseCode, caster, new Quaternion(radius, casterId, 0f, 0f));

            int monsters = 0;
            foreach (var npc in Combat.FindEnemies(caster, radius))
            {
                if (npc.netIdentity == null) continue;
                // w of 0 marks a monster; z carries the caster's id so only their machine draws
                // it.
                RpcPlayEffect((SpellEffectType)Fx.HermioneRevelioMarkCode, npc.CenterPosition, new Quaternion(npc.netId, seconds, casterId, 0f));
                monsters++;
            }
            int players = 0;
            foreach (var p in ShadowHelpers.Players())
            {
                if (p == null || p == casterPawn || p.IsDead) continue;
                // Compares squared distances, avoiding a square root: radius 10 admits players
                // within 100 squared units.
                if ((p.transform.position - caster).sqrMagnitude > radius * radius) continue;
                // w of 1 marks a player, outlined differently in the handler.
                RpcPlayEffect((SpellEffectType)Fx.HermioneRevelioMarkCode, p.transform.position, new Quaternion(p.netId, seconds, casterId, 1f));
                players++;
            }
            Plugin.Log.LogInfo($"Revelio: {monsters} monster(s) and {players} player(s) outlined.");
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError($"Revelio failed: {e}");
        }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if ((int)effectType == Fx.HermioneRevelioPulseCode)
        {
            // a pulse at the caster, seen and heard on every machine
            Fx.HermioneRevelioPulse(position, rotation.x);
            Fx.PlaySound(spellData != null ? spellData.startEvent : default(EventReference), position);
            return;
        }
        if ((int)effectType == Fx.HermioneRevelioMarkCode)
        {
            // the outline appears on the caster's own machine, and nowhere else
            var subject = HermioneShared.ById(rotation.z);
            // Every machine gets the mark, but only the one whose local player is the caster draws
            // it.
            if (subject == null || !subject.isLocalPlayer) return;
            uint targetId = (uint)Mathf.RoundToInt(rotation.x);
            // Checks against 0.5 because w arrives as a float.
            if (rotation.w > 0.5f) Fx.HermioneOutlinePlayer(targetId, rotation.y);
            else SaiRevealFx.Reveal(targetId, rotation.y, Fx.HermioneBlue);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}

/// <summary>
/// Alohomora! : a line from the casting spot to the exit, shown for a while.
/// </summary>
public class HermioneAlohomoraSpell : Spell
{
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
            // Prefers the caster identity's transform, falling back to the pawn's.
            var from = NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : casterPawn.transform;
            var kind = ExitRoute.Find(from, out var route);
            // Needs at least two points to draw a line; otherwise the charge is refunded.
            if (kind == ExitRoute.Kind.None || route == null || route.Length < 2)
            {
                HermioneShared.Refund(this, "Alohomora", "no way to the exit found from here");
                return;
            }
            var sent = HermioneShared.Resample(route, 1.5f, 80);
            // Sent under two effect codes, one to start the route and one per point; the handler
            // below matches them by the rounded id in x.
            HermioneShared.SendRoute(this, Fx.HermioneRouteCode, Fx.HermioneRoutePointCode, HermioneShared.NewId(), sent,
                Mathf.Clamp(Cfg.HermioneAlohomoraSeconds.Value, 2f, 120f), 0);
            Plugin.Log.LogInfo($"Alohomora: the way to the exit ({kind}, {sent.Length} points).");
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError($"Alohomora failed: {e}");
        }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if ((int)effectType == Fx.HermioneRouteCode)
        {
            // Unpacks the four numbers SendRoute put in x to w, rounding those that are whole
            // numbers.
            HermioneRouteFx.Begin(Mathf.RoundToInt(rotation.x), Mathf.RoundToInt(rotation.y), rotation.z,
                Mathf.RoundToInt(rotation.w));
            Fx.PlaySound(spellData != null ? spellData.startEvent : default(EventReference), position);
            return;
        }
        if ((int)effectType == Fx.HermioneRoutePointCode)
        {
            HermioneRouteFx.Point(Mathf.RoundToInt(rotation.x), Mathf.RoundToInt(rotation.y), position);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}

/// <summary>
/// Turns the clock back for its caster only: back to where they stood some seconds ago, with the
/// health they had then if it was more. Everyone else stays where they are. When the wand doesn't
/// recharge on its own, a new round refills its charges.
/// </summary>
public class HermioneTimeTurnerSpell : Spell
{
    /// <summary>
    /// Every live instance, so the static round-start Refill can reach all wands.
    /// </summary>
    private static readonly List<HermioneTimeTurnerSpell> Live = new List<HermioneTimeTurnerSpell>();
    /// <summary>
    /// Static, so Refill is subscribed once no matter how many spells wake.
    /// </summary>
    private static bool hooked;

    public override bool IsInstantCast => true;

    protected override void Awake()
    {
        if (spellData == null) spellData = SpellDataStore.Get(this);
        // Drops destroyed instances before adding, so the list doesn't grow with dead entries.
        Live.RemoveAll(s => s == null);
        Live.Add(this);
        if (!hooked)
        {
            hooked = true;
            RoundEvents.Started += Refill;
        }
        HermioneTimeRecorder.Ensure();
        base.Awake();
    }

    // a new round, every charge back on every wand that exists (server only)
    private static void Refill()
    {
        // Runs only when the recharge setting is 0 or less, which is the case where the wand
        // doesn't recharge on its own.
        if (!NetworkServer.active || Cfg.HermioneTimeTurnerRecharge.Value > 0f) return;
        Live.RemoveAll(s => s == null);
        foreach (var spell in Live)
        {
            // A failure on one wand is caught, so the remaining wands still refill.
            try { if (spell.isInitialized && spell.currentCharges < spell.MaxCharges) spell.SetCurrentCharges(spell.MaxCharges); }
            catch (System.Exception) { /* a wand dying mid-round */ }
        }
    }

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        if (!NetworkServer.active || casterPawn == null) return;
        try
        {
            float seconds = Mathf.Clamp(Cfg.HermioneTimeTurnerSeconds.Value, 1f, 25f);
            // With no recorded past yet for the caster, the charge is refunded instead.
            if (!HermioneTimeRecorder.Then(casterPawn, seconds, out var spot, out int hp))
            {
                HermioneShared.Refund(this, "Time-Turner", "there's no past to go back to yet");
                return;
            }
            Vector3 from = casterPawn.transform.position;
            // The position is read before the teleport, so the effect can show both ends.
            casterPawn.SvTeleport(spot, false, false);
            // health comes back to what it was then, never lower than it is now
            var hurt = casterPawn.Hurtbox;
            // Capped at max health: 80 recorded with 50 now and max 100 gives 80, and a lower
            // recorded value leaves health as it is.
            if (hurt != null && hp > hurt.Health) hurt.SvSetHealth(Mathf.Min(hp, hurt.MaxHealth));
            RpcPlayEffect((SpellEffectType)Fx.HermioneTimeTurnerCode, from,
                new Quaternion(spot.x, spot.y, spot.z, casterPawn.netId));
            Plugin.Log.LogInfo($"Time-Turner: back {seconds:0}s ({Vector3.Distance(from, spot):0.#}m), health {hp}.");
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError($"Time-Turner failed: {e}");
        }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if ((int)effectType == Fx.HermioneTimeTurnerCode)
        {
            var caster = HermioneShared.ById(rotation.w);
            // the spot it left and the spot it's at now, both known on every machine
            Vector3 spot = position;
            Vector3 dest = new Vector3(rotation.x, rotation.y, rotation.z);
            // Lets the effect play differently on the caster's own machine.
            bool mine = caster != null && caster.isLocalPlayer;
            Fx.HermioneTimeTurner(spot, dest, mine, spellData != null ? spellData.startEvent : default(EventReference));
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}
}
