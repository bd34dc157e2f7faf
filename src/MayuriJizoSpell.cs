/*
 * Holds five instant-cast spells that share one pattern. Awake fills spellData from
 * SpellDataStore. OnSpellActivate works only on the server, applies the effect, and sends
 * RpcPlayEffect with a custom effect code and four numbers packed into a Quaternion. Each client's
 * overridden RPC handler dispatches on that code to Fx and hands unknown codes to the base. Bomb
 * Doll and Liquid Body pass their ongoing state to MonoBehaviour runners, which destroy themselves
 * on RoundEvents. The runners report back through the spell's SvMove, SvBoom and SvEnd, which
 * broadcast further RPCs. Superhuman Drug instead registers a TrickRoom zone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// ASHISOGI JIZO. A slash in a cone in front of the caster. Anything
    /// in the cone is struck, and struck monsters are paralyzed in place
    /// for Cfg.MayuriJizoSeconds.
    /// </summary>
    public class MayuriJizoSpell : Spell
    {
        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            // spellData is filled from the store before base.Awake runs, so a spell added from
            // code still has its data.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server decides hits and holds; on clients the cast ends here.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 eye, fwd;
                PokeAim.Get(casterPawn, out eye, out fwd);
                Vector3 flat = MayuriKit.FlatAim(casterPawn);
                float range = Mathf.Clamp(Cfg.MayuriJizoRange.Value, 1f, 15f);
                // The clamped angle becomes a cosine below and is tested against the aim, so it
                // works as the half-width of the cone. At 180 no victim is excluded by direction.
                float angle = Mathf.Clamp(Cfg.MayuriJizoAngle.Value, 5f, 180f);
                float seconds = Mathf.Clamp(Cfg.MayuriJizoSeconds.Value, 0.5f, 30f);
                Vector3 chest = casterPawn.transform.position + Vector3.up * 1f;
                int paded = 0;
                // For example, an angle of 45 gives a cosine of about 0.707. A victim 60 degrees
                // off the aim has a dot of 0.5 and is skipped.
                float cos = Mathf.Cos(angle * Mathf.Deg2Rad);
                // The sphere is centred half the range ahead of the chest, with radius 0.6 ×
                // range. It therefore reaches from 0.1 × range behind the chest to 1.1 × range
                // ahead. With range 10 the centre is 5 m out and the radius is 6 m, and the cone
                // test then trims the sides.
                foreach (Combat.Victim v in Combat.GatherSphere(
                    NetworkcasterIdentity, chest + flat * range * 0.5f,
                    range * 0.6f, false))
                {
                    // The offset is flattened, so height differences never count against the cone.
                    Vector3 to = MayuriKit.Flat(v.Point - chest);
                    // A victim within 0.5 m horizontally has a squared length of 0.25 or less and
                    // is always struck. Its tiny offset gives no dependable direction.
                    if (to.sqrMagnitude > 0.25f
                        && Vector3.Dot(to.normalized, flat) < cos) continue;
                    if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                    // The && chain runs left to right, so NpcHold.Add is reached only after Strike
                    // returns true and the monster is alive and not protected. Players and props
                    // are struck but never held.
                    if (Combat.Strike(v, NetworkcasterIdentity, flat,
                        Mathf.Max(0, Cfg.MayuriJizoEnemyDamage.Value),
                        Mathf.Max(0, Cfg.MayuriJizoPlayerDamage.Value),
                        Mathf.Max(0, Cfg.MayuriJizoPropDamage.Value),
                        2f)
                        && v.Npc != null && !v.Npc.IsKilled
                        && !Combat.IsProtectedNpc(v.Npc)
                        && NpcHold.Add(v.Npc, "MayuriJizo", seconds))
                    {
                        // The monster's netId travels as a float in x and the hold seconds in y.
                        // The handler rounds x back to find the monster.
                        RpcPlayEffect(
                            (SpellEffectType)Fx.MayuriParalyzedCode,
                            v.Npc.CenterPosition,
                            new Quaternion(v.Npc.netId, seconds, 0f, 0f));
                        paded++;
                    }
                }
                // The slash effect is sent once per cast, even when nothing was hit. The flat
                // aim's x and z ride in x and y, with range and angle in z and w.
                RpcPlayEffect((SpellEffectType)Fx.MayuriJizoCode, chest,
                    new Quaternion(flat.x, flat.z, range, angle));
                // The log line appears only when at least one monster was held.
                if (paded > 0)
                    Plugin.Log.LogInfo("Ashisogi Jizo: " + paded
                        + " monster(s) paralyzed for " + seconds.ToString(
                            "0") + "s.");
            }
        catch (Exception ex) { Plugin.Log.LogError("Ashisogi Jizo failed: " + ex); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int t = (int)effectType;
            if (t == Fx.MayuriJizoCode)
            {
                // The aim direction is rebuilt with y set to zero, matching the flat aim it was
                // packed from.
                Fx.MayuriJizoSlash(position,
                    new Vector3(rotation.x, 0f, rotation.y), rotation.z,
                    rotation.w, spellData != null ? spellData.impactEvent : default(EventReference));
                return;
            }
            if (t == Fx.MayuriParalyzedCode)
            {
                // Rounding undoes the float carriage of the netId from the server.
                Fx.MayuriParalyzed(
                    (uint)Mathf.RoundToInt(rotation.x), rotation.y);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                effectType, position, rotation);
        }
    }

    /// <summary>
    /// BOMB DOLL. Only cast when a monster is in range. For a few seconds
    /// the doll hops toward the nearest monster; once it is close, or when
    /// its time runs out, it explodes.
    /// </summary>
    public class MayuriDollSpell : Spell
    {
        public override bool IsInstantCast { get { return true; } }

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
                Vector3 here = casterPawn.transform.position;
                float range = Mathf.Clamp(Cfg.MayuriDollRange.Value, 3f, 100f);
                // Without a monster in range the cast is refunded and no doll is spawned.
                if (Combat.NearestEnemy(here, range, false, null) == null)
                {
                    MayuriKit.Refund(this, "Bomb Doll", "no monster near");
                    return;
                }
                Vector3 aim = MayuriKit.FlatAim(casterPawn);
                Vector3 floor;
                // The doll is placed on the floor 1.2 m ahead. Failing that it goes on the floor
                // under the caster, and failing both at the caster's position.
                if (!Decoys.OnFloor(here + aim * 1.2f, 2f, out floor)
                    && !Decoys.OnFloor(here, 2f, out floor)) floor = here;
                // The id ties spawn, move and boom effects on clients to the same doll, since
                // several can exist at once.
                int id = MayuriKit.NewId();
                GameObject keeper = new GameObject("MOD_MayuriDoll");
                keeper.AddComponent<MayuriDollRunner>().Init(
                    this, NetworkcasterIdentity, floor, range, id);
                // The client gets the clamped lifetime plus one second, while the runner's
                // deadline uses no extra second. z carries the yaw so the doll can face along the
                // aim.
                RpcPlayEffect((SpellEffectType)Fx.MayuriDollSpawnCode, floor,
                    new Quaternion((float)id,
                        Mathf.Clamp(Cfg.MayuriDollSeconds.Value, 1f, 60f) + 1f,
                        Quaternion.LookRotation(aim).eulerAngles.y, 0f));
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Bomb Doll failed: " + ex);
            }
        }

        /// <summary>The doll's hops, to every client.</summary>
        public void SvMove(int id, Vector3 at)
        {
            RpcPlayEffect((SpellEffectType)Fx.MayuriDollMoveCode, at,
                new Quaternion((float)id, 0f, 0f, 0f));
        }

        /// <summary>The boom, to every client.</summary>
        public void SvBoom(int id, Vector3 at, float radius)
        {
            RpcPlayEffect((SpellEffectType)Fx.MayuriDollBoomCode, at,
                new Quaternion((float)id, radius, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int t = (int)effectType;
            // Every doll effect code carries the id in x, so it is read once for all three
            // branches.
            int id = Mathf.RoundToInt(rotation.x);
            if (t == Fx.MayuriDollSpawnCode)
            {
                Fx.MayuriDoll(id, position, rotation.y, rotation.z);
                return;
            }
            if (t == Fx.MayuriDollMoveCode)
            {
                Fx.MayuriDollMove(id, position);
                return;
            }
            if (t == Fx.MayuriDollBoomCode)
            {
                Fx.MayuriDollBoom(id, position, rotation.y,
                    spellData != null ? spellData.impactEvent : default(EventReference));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                effectType, position, rotation);
        }
    }

    /// <summary>The hop-and-boom state machine, server side; it ends
    /// with the round.</summary>
    internal class MayuriDollRunner : MonoBehaviour
    {
        private MayuriDollSpell spell;
        private NetworkIdentity caster;
        private Vector3 pos;
        private float range;
        private int id;
        private float until, nextPath, nextSend;
        private Vector3[] path;
        private int index;
        private NpcBehaviour target;
        /// <summary>
        /// Set by Stop and Boom; the next Update then destroys the runner instead of acting.
        /// </summary>
        private bool done;

        public void Init(MayuriDollSpell spell, NetworkIdentity caster,
            Vector3 start, float range, int id)
        {
            this.spell = spell;
            this.caster = caster;
            this.pos = start;
            this.range = range;
            this.id = id;
            // The deadline is fixed here, so a config change after the cast does not shorten or
            // lengthen a running doll.
            this.until = Time.time + Mathf.Clamp(
                Cfg.MayuriDollSeconds.Value, 1f, 60f);
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        private void Stop()
        {
            done = true;
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            if (!NetworkServer.active || done) { Destroy(gameObject); return; }
            // When time runs out the doll explodes wherever it stands, even with no monster near.
            if (Time.time >= until) { Boom(); return; }
            // Track the nearest live monster, re-picking every second.
            if (target == null || target.IsKilled || Time.time >= nextPath)
            {
                // The target and path are refreshed every second even if the monster is unchanged.
                // The corner index restarts at 1 for StepAlong.
                nextPath = Time.time + 1f;
                target = Combat.NearestEnemy(pos, range, false, null);
                // With no monster in range the path is null. The doll then stands still until a
                // target appears or the deadline passes.
                path = target != null
                    ? MalfoyShared.Path(pos, target.transform.position) : null;
                index = 1;
            }
            // Closeness is measured horizontally only. A monster 1 m to the side and 3 m above has
            // a flat distance of 1, which is under 1.4, so the doll explodes.
            if (target != null
                && MayuriKit.Flat(target.CenterPosition - pos).magnitude < 1.4f)
            {
                Boom();
                return;
            }
            if (path != null)
            {
                // Speed is clamped to 1–20 m/s and scaled by frame time, so the movement per
                // second does not depend on frame rate.
                pos = MalfoyShared.StepAlong(path, ref index, pos,
                    Mathf.Clamp(Cfg.MayuriDollSpeed.Value, 1f, 20f) * Time.deltaTime);
            }
            // Position updates go out at most four times a second; clients only see these samples.
            if (Time.time >= nextSend)
            {
                nextSend = Time.time + 0.25f;
                if (spell != null) spell.SvMove(id, pos);
            }
        }

        private void Boom()
        {
            // done is set before the blast, so the runner cannot act again before the Destroy
            // takes effect.
            done = true;
            try
            {
                float radius = Mathf.Clamp(Cfg.MayuriDollRadius.Value, 0.5f, 12f);
                if (target != null && !target.IsKilled)
                    target.CollisionHitThisFrame = false;
                // The blast centre is lifted 0.4 m above the doll's floor position.
                Combat.BlastArea(caster, pos + Vector3.up * 0.4f, radius,
                    Mathf.Max(0, Cfg.MayuriDollEnemyDamage.Value),
                    Mathf.Max(0, Cfg.MayuriDollPlayerDamage.Value),
                    Mathf.Max(0, Cfg.MayuriDollPropDamage.Value), 14f, 0.5f);
                // SvBoom sits inside the try, so if BlastArea throws, clients get no boom effect;
                // the runner is still destroyed below.
                if (spell != null) spell.SvBoom(id, pos, radius);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("Bomb Doll blast failed: " + ex.Message);
            }
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            // The round events are static, so unsubscribing keeps them from calling Stop on a dead
            // runner.
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }

    /// <summary>
    /// LIQUID BODY. The caster becomes a puddle for a few seconds:
    /// hidden, shielded, faster, and seen in third person.
    /// </summary>
    public class MayuriLiquidSpell : Spell
    {
        public override bool IsInstantCast { get { return true; } }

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
                float seconds = Mathf.Clamp(Cfg.MayuriLiquidSeconds.Value,
                    0.5f, 60f);
                // The server-side state starts before the RPC, so the hide and shield are in place
                // when clients get the start effect.
                MayuriLiquidRunner.Begin(this, casterPawn, seconds);
                // w = 1 marks a start and SvEnd sends w = 0; the handler splits on 0.5. x is the
                // netId, y the seconds and z the speed clamped to 1–4.
                RpcPlayEffect((SpellEffectType)Fx.MayuriLiquidCode, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, seconds,
                        Mathf.Clamp(Cfg.MayuriLiquidSpeed.Value, 1f, 4f), 1f));
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Liquid Body failed: " + ex);
            }
        }

        /// <summary>Ends the puddle, to every client.</summary>
        public void SvEnd(Pawn pawn)
        {
            // An end carries zero seconds; only x and w are read on this branch.
            RpcPlayEffect((SpellEffectType)Fx.MayuriLiquidCode, pawn.transform.position,
                new Quaternion(pawn.netId, 0f, 1f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.MayuriLiquidCode)
            {
                // If the netId matches no pawn on this client, the effect is dropped.
                Pawn pawn = Who.Named(rotation.x, null);
                if (pawn == null) return;
                if (rotation.w > 0.5f)
                {
                    // Hide, speed boost and third-person view apply only on the client that owns
                    // the pawn. The puddle visual is shown on every client.
                    if (pawn.isLocalPlayer)
                    {
                        LocalHide.Add(pawn, "MayuriLiquid", rotation.y);
                        SpeedBoost.Apply(pawn, "MayuriLiquid", rotation.z,
                            rotation.y);
                        ThirdPersonHold.Hold(pawn, "MayuriLiquid", rotation.y);
                    }
                    Fx.MayuriPuddle(pawn, rotation.y);
                }
                else
                {
                    // Each local change is undone under the same key it was added with.
                    if (pawn.isLocalPlayer)
                    {
                        LocalHide.Remove(pawn, "MayuriLiquid");
                        SpeedBoost.Remove(pawn, "MayuriLiquid");
                        ThirdPersonHold.Release(pawn, "MayuriLiquid");
                    }
                    Fx.MayuriPuddleEnd(pawn);
                }
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                effectType, position, rotation);
        }
    }

    /// <summary>Keeps a liquid-bodied person in their puddle for the
    /// few seconds, and ends it however the state dies.</summary>
    internal class MayuriLiquidRunner : MonoBehaviour
    {
        private MayuriLiquidSpell spell;
        private Pawn pawn;
        private float until;
        private const string Key = "MayuriLiquid";

        // Re-cast extends the running puddle instead of starting a
        // second runner for the same person.
        private static readonly Dictionary<Pawn, MayuriLiquidRunner> Active =
            new Dictionary<Pawn, MayuriLiquidRunner>();

        public static void Begin(MayuriLiquidSpell spell, Pawn pawn,
            float seconds)
        {
            MayuriLiquidRunner run;
            // The run != null test skips an entry whose runner object was already destroyed. Such
            // a case falls through to a fresh runner.
            if (Active.TryGetValue(pawn, out run) && run != null)
            {
                // A re-cast keeps the later of the two end times, so a shorter re-cast never cuts
                // the puddle short. The shield is still re-added for the new seconds.
                run.until = Mathf.Max(run.until, Time.time + seconds);
                PlayerShield.Add(pawn, Key, seconds);
                return;
            }
            GameObject keeper = new GameObject("MOD_MayuriLiquid");
            MayuriLiquidRunner r = keeper.AddComponent<MayuriLiquidRunner>();
            r.spell = spell;
            r.pawn = pawn;
            r.until = Time.time + seconds;
            Active[pawn] = r;
            // Hide and shield share the key that OnDestroy uses to undo them.
            PlayerHide.Hide(pawn, Key);
            PlayerShield.Add(pawn, Key, seconds);
            RoundEvents.Started += r.Stop;
            RoundEvents.Ended += r.Stop;
        }

        private void Stop()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            // The puddle ends on losing server status, a missing or dead pawn, or the deadline.
            if (!NetworkServer.active || pawn == null || pawn.IsDead
                || Time.time >= until) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            // Without a pawn there is nothing to show, unshield or broadcast.
            if (pawn == null) return;
            MayuriLiquidRunner me;
            // The entry is removed only while it still points at this runner, so a newer runner
            // for the pawn is not dropped.
            if (Active.TryGetValue(pawn, out me) && me == this)
                Active.Remove(pawn);
            PlayerHide.Show(pawn, Key);
            PlayerShield.Remove(pawn, Key);
            try
            {
                // The end broadcast lets clients undo the hide, boost and third-person view they
                // applied.
                if (spell != null && NetworkServer.active) spell.SvEnd(pawn);
            }
            catch (Exception) { /* round is over; nothing here matters */ }
        }
    }

    /// <summary>
    /// SUPERHUMAN DRUG. Lays a Trick Room dome under the caster's feet;
    /// monsters inside it are slowed for a while.
    /// </summary>
    public class MayuriDrugSpell : Spell
    {
        public override bool IsInstantCast { get { return true; } }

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
                float secs = Mathf.Clamp(Cfg.MayuriDrugSeconds.Value, 1f, 120f);
                float radius = Mathf.Clamp(Cfg.MayuriDrugRadius.Value, 2f, 40f);
                // The dome stands on the floor under you and reaches up to
                // the ceiling above, between 2.5 and 12 metres high.
                Vector3 chest = casterPawn.transform.position + Vector3.up * 0.3f;
                // The floor is searched at most 3 m down from a point 0.3 m above the caster's
                // feet.
                Vector3 floor = Combat.FloorBelow(chest, casterPawn.transform, 3f);
                // Headroom is probed from 0.3 m above the floor, and 0.3 is added back to measure
                // from the floor itself. For example, a ceiling 4 m up gives 3.7 + 0.3 = 4 m. An
                // open room probed to 12 gives 12.3, which is clamped to 12.
                float height = Mathf.Clamp(Combat.HeadroomAbove(
                    floor + Vector3.up * 0.3f, casterPawn.transform, 12f) + 0.3f,
                    2.5f, 12f);
                // Monster speed inside the zone is the clamped factor, from 0.02 to 1; 1 leaves
                // them unslowed.
                TrickRoom.Add(TrickRoom.NewId(), floor, radius, height, secs,
                    Mathf.Clamp(Cfg.MayuriDrugEnemySpeed.Value, 0.02f, 1f), 1f);
                // Ensure follows each Add, so the zone has its server-side driver.
                TrickRoomServer.Ensure();
                // Only the radius and seconds reach clients; the dome height stays on the server.
                RpcPlayEffect((SpellEffectType)Fx.MayuriDrugCode, floor,
                    new Quaternion(radius, secs, 0f, 0f));
                Plugin.Log.LogInfo("Superhuman Drug: monsters slowed within "
                    + radius.ToString("0") + "m for " + secs.ToString("0") + "s.");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Superhuman Drug failed: " + ex);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.MayuriDrugCode)
            {
                Fx.MayuriDrugCloud(position, rotation.x, rotation.y);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                effectType, position, rotation);
        }
    }
}
