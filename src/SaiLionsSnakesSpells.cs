// Hidden developer spells: ink Lions and ink Snakes, drawn out of a scroll.
//
// INK LIONS: several lions leap out of the scroll a beat apart. Each runs toward
// a monster in front of the caster and bursts when it touches something, meets a
// wall, runs out of range or has run for too long, damaging everything around it.
//
// INK SNAKES: snakes go for the target under the crosshair. That is a monster, or
// a player when friendly fire is on, or else a breakable object. A monster is held
// and hit. A player is held in place and hit. An object is squeezed again and
// again until the hold ends. With no target the charge is returned.
//
// Each spell plays the scroll at the caster's chest before its effect
// (cast -> beast out -> effect).
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using YAPYAP;

namespace JujutsuWand
{
    internal static class SaiTiming
    {
        public const float LionLeave   = 0.55f;                      // lead time before a lion pounces out
        public const float LionStagger = 0.18f;                      // pounce apart, index i is LeaveAt + LionStagger * i
        public const float LionJump    = 0.35f;                      // length of the leap before the lion starts running
        public const float SnakesLeave = 0.55f;
        public const float SnakeSpeed  = 11f;   // m/s
        public const float MiceLeave   = 0.5f;
        public const float MouseSpeed  = 9f;

        // Spell-effect scrolls play at the caster's chest, not where the scroll falls:
        // the scroll goes to the target, the beasts come OUT of it.
        public static Vector3 ScrollCenter(Pawn pawn, out float yaw)
        {
            PokeAim.Get(pawn, out _, out var dir);            // the R2 cone direction
            var flat = DomainHelpers.Flat(dir);
            yaw = Mathf.Atan2(flat.x, flat.z) * Mathf.Rad2Deg; // flat yaw becomes the rotation Y
            float s = Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f);
            // in front of the chest, pulled back if a wall is closer than that
            var center = pawn.transform.position + flat * (0.95f * s) + Vector3.up * (0.95f * s);
            float clear = Combat.FreeDistance(pawn.transform.position + Vector3.up * (0.95f * s), flat, 0.95f * s, 0.15f, pawn.transform);
            if (clear < 0.95f * s)
                center = pawn.transform.position + flat * Mathf.Max(0.3f, clear - 0.2f) + Vector3.up * (0.95f * s);
            return center;
        }

        // How far a beast has to RUN from A to B along the NavMesh, around walls
        // rather than through them (corners included).
        public static float WalkDistance(Vector3 from, Vector3 to, NavMeshPath path)
        {
            try
            {
                if (NavMesh.SamplePosition(from, out var fs, 3f, NavMesh.AllAreas) &&
                    NavMesh.SamplePosition(to, out var fe, 4f, NavMesh.AllAreas) &&
                    NavMesh.CalculatePath(fs.position, fe.position, NavMesh.AllAreas, path) &&
                    path.status != NavMeshPathStatus.PathInvalid)
                {
                    var corners = path.corners;
                    if (corners != null && corners.Length > 1)
                    {
                        float d = 0f;
                        for (int i = 1; i < corners.Length; i++) d += Vector3.Distance(corners[i - 1], corners[i]);
                        // PathPartial carries no trailing corner to the target, so close it
                        // in a straight line or the distance comes out short.
                        if (path.status == NavMeshPathStatus.PathPartial) d += Vector3.Distance(corners[corners.Length - 1], to);
                        return d;
                    }
                }
            }
            catch (Exception) { }
            // Any failure to sample either end, compute a path or read its corners lands here, so
            // the caller always gets a positive estimate: 10 m apart gives 13.
            return Vector3.Distance(from, to) * 1.3f; // no navigable route: allow extra time
        }
    }

    // ----------------------------------------------------------------- lions --
    // Hidden developer: ink Lions.
    public class SaiLionsSpell : Spell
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
                int count = Mathf.Clamp(Cfg.SaiLionsCount.Value, 1, 6);
                float range = Mathf.Clamp(Cfg.SaiLionsRange.Value, 3f, 80f);
                // All lions bolt out of the same scroll, at the caster's chest.
                var center = SaiTiming.ScrollCenter(casterPawn, out var yaw);      // scroll height, facing the caster
                var dir = Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
                var who = casterPawn.transform.position;
                // Targets: monsters (NPCs) only, forward cone, nearest first, sight-checked.
                var found = new List<NpcBehaviour>();
                foreach (var npc in Combat.FindEnemies(who, range))
                {
                    if (Combat.IsPlayerControlled(npc)) continue;             // never another player's bodysnatched puppet
                    var to = npc.CenterPosition - who; to.y = 0f;
                    if (to.sqrMagnitude > 0.01f && Vector3.Angle(dir, to) > 75f) continue; // in front of the caster only
                    if (Combat.BlockedByWall(center, npc.CenterPosition, casterPawn.transform, npc.transform)) continue;
                    found.Add(npc);
                }
                found.Sort((a, b) => {
                    var da = (a.CenterPosition - who).sqrMagnitude;
                    var db = (b.CenterPosition - who).sqrMagnitude;
                    return da.CompareTo(db);
                });

                // scroll -> beasts out -> effect: the scroll's timing runs until just after the last lion leaves.
                float impactAt = SaiTiming.LionLeave + (count - 1) * SaiTiming.LionStagger + 0.2f;
                RpcPlayEffect(SaiEffects.Scroll, center,
                    new Quaternion(yaw, 0f, impactAt, count));
                SaiLionRunner.Begin(this, base.NetworkcasterIdentity, casterPawn, center, yaw, found, count, range);
                Plugin.Log.LogInfo($"Super Beasts: {count} lion(s), {found.Count} monster(s) in front.");
            }
            catch (Exception e) { Plugin.Log.LogError("Super Beasts Imitating Drawing failed: " + e); }
        }

        // Server -> clients: a lion pounces out of the scroll (towards its target if it has one).
        public void SvLionLeaps(int lionId, Vector3 start, Vector3 land, uint targetId, float speed)
        {
            // The RPC has only a Quaternion to carry data, so x/z hold the landing point, z the
            // speed, and w packs targetId * 16 + a 4-bit lion id. Example: target 5, lion 3 gives
            // 83; the client reads 83 >> 4 = 5 and 83 & 15 = 3. A float holds integers exactly
            // only up to 2^24, so large net ids lose their low bits once multiplied by 16.
            RpcPlayEffect(SaiEffects.LionLeaps, start,
                new Quaternion(land.x, land.z, speed, (float)targetId * 16f + (lionId & 0x0F)));
        }

        // Server -> clients: a lion bursts.
        public void SvLionSplash(int lionId, Vector3 at)
        {
            RpcPlayEffect(SaiEffects.LionSplash, at, new Quaternion(lionId & 0x0F, 0, 0, 0));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == SaiEffects.Scroll)
            {
                Fx.SaiScroll(position, rotation.x, Mathf.RoundToInt(rotation.y), rotation.z, Mathf.RoundToInt(rotation.w));
                return;
            }
            if (effectType == SaiEffects.LionLeaps)
            {
                // Rounding undoes float drift before the bit fields are split; the packing in
                // SvLionLeaps must stay in step with this.
                int packed = Mathf.RoundToInt(rotation.w);
                uint targetId = (uint)(packed >> 4);
                // Only x and z of the landing point travel over the wire, so the height is found
                // again by dropping from just above the scroll height.
                var land = Combat.FloorBelow(new Vector3(rotation.x, position.y + 0.2f, rotation.y), null, 4f);
                Fx.SaiLion(packed & 0x0F, targetId, position, land, Mathf.Clamp(rotation.z, 2f, 60f));
                return;
            }
            if (effectType == SaiEffects.LionSplash)
            {
                int lionId = Mathf.RoundToInt(rotation.x);
                Fx.SaiLionSplash(lionId, position, spellData == null ? default : spellData.impactEvent);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Server side of the ink Lions. Each lion leaps out of the scroll, then runs
    // in a straight line toward its monster (or along its heading if it has none),
    // following the floor. It bursts when it touches a monster or breakable object,
    // when a wall is right ahead, when it has run its range, or 5 s after landing;
    // the burst damages everything around it.
    internal class SaiLionRunner : MonoBehaviour
    {
        private static int nextLion;

        private class Lion
        {
            public int Id;
            public Vector3 Start, Land, Pos, Heading;
            public NpcBehaviour Target;
            public float LeaveAt, LandAt, Travelled;
            public bool Launched, Done;
        }

        private SaiLionsSpell spell;
        private NetworkIdentity caster;
        private Transform casterRoot;
        private readonly List<Lion> lions = new List<Lion>();
        private float range, speed, scale;
        private int splashes;

        // The lions start side by side across the front of the scroll.
        public static void Begin(SaiLionsSpell spell, NetworkIdentity caster, Pawn pawn,
            Vector3 center, float yaw, List<NpcBehaviour> targets, int n, float range)
        {
            var go = new GameObject("MOD_SaiLions");
            var runner = go.AddComponent<SaiLionRunner>();
            runner.spell = spell; runner.caster = caster; runner.casterRoot = pawn.transform;
            runner.range = range;
            runner.speed = Mathf.Clamp(Cfg.SaiLionsSpeed.Value, 2f, 60f);
            runner.scale = Mathf.Clamp(pawn.transform.lossyScale.y, 0.3f, 3f);
            var fwd = Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
            var right = Quaternion.Euler(0f, yaw, 0f) * Vector3.right;
            for (int i = 0; i < n; i++)
            {
                // Offsets are centred on zero: with 3 lions spread is -1, 0, 1, and with 4 it is
                // -1.5, -0.5, 0.5, 1.5.
                float spread = (i - (n - 1) * 0.5f);
                // The id is masked to 4 bits to fit the packed RPC field, so ids repeat every 16
                // lions across casts.
                var l = new Lion { Id = nextLion++ & 0x0F, Start = center + right * spread * 0.38f * runner.scale,
                    Target = targets.Count > 0 ? targets[i % targets.Count] : null,
                    LeaveAt = Time.time + SaiTiming.LionLeave + i * SaiTiming.LionStagger };
                var heading = (l.Target != null ? DomainHelpers.Flat(l.Target.CenterPosition - l.Start)
                                                : (Vector3)(Quaternion.Euler(0f, spread * 14f, 0f) * fwd));
                l.Heading = heading; // initial: straight at the target; Step() refreshes each frame if there is one
                l.Land = SaiLand(l.Start, heading, runner.scale, runner.casterRoot);
                runner.lions.Add(l);
            }
        }

        // Where a lion comes down: up to 1.2 m (scaled) ahead along its heading, less if
        // something is in the way, on the floor below that point.
        public static Vector3 SaiLand(Vector3 start, Vector3 heading, float scale, Transform ignore)
        {
            float lift = 1.2f * scale;
            float clear = Combat.FreeDistance(start, heading, lift, 0.2f, ignore);
            // Lands 0.3 m short of any obstacle, yet always at least 0.2 m out and never past the
            // full lift.
            float landDist = Mathf.Min(lift, Mathf.Max(0.2f, clear - 0.3f));
            return Combat.FloorBelow(start + heading * landDist + Vector3.up * 0.2f, ignore, 4f);
        }

        private void Update()
        {
            if (!NetworkServer.active || spell == null) { Destroy(gameObject); return; }
            float dt = Time.deltaTime;
            bool any = false;
            foreach (var lion in lions)
            {
                if (lion.Done) continue;
                any = true;
                try
                {
                    if (!lion.Launched)
                    {
                        if (Time.time < lion.LeaveAt) continue; // still waiting in the scroll
                        lion.Launched = true; lion.LandAt = Time.time + SaiTiming.LionJump;
                        // The server skips the leap arc and puts the lion straight at its landing
                        // point; only clients animate the jump.
                        lion.Pos = lion.Land;
                        spell.SvLionLeaps(lion.Id, lion.Start, lion.Land, lion.Target != null ? lion.Target.netId : 0u, speed);
                        continue;
                    }
                    // Still in the air until the leap is over.
                    if (Time.time < lion.LandAt) continue;
                    Step(lion, dt);
                }
                catch (Exception e) { Plugin.Log.LogError("Ink lion failed: " + e); lion.Done = true; }
            }
            // The runner removes itself once every lion is done, including lions that threw and
            // were marked done.
            if (!any) Destroy(gameObject);
        }

        // Straight toward the target if there is one (refreshed every frame), else along the last heading.
        private void Step(Lion lion, float dt)
        {
            var heading = lion.Heading;
            if (lion.Target != null && !lion.Target.IsKilled)
            {
                var to = lion.Target.CenterPosition - lion.Pos; to.y = 0f;
                // Within 0.2 m horizontally the previous heading is kept, so normalising a
                // near-zero vector cannot flip the lion around.
                if (to.sqrMagnitude > 0.04f) heading = to.normalized;
                lion.Heading = heading;
            }
            // A monster or breakable object touching the lion sets it off.
            var feet = lion.Pos + Vector3.up * (0.6f * scale);
            foreach (var v in Combat.GatherSphere(caster, feet, 0.6f * scale, Combat.BreakValuables))
                if ((v.Npc != null && !Combat.IsPlayerControlled(v.Npc)) || (v.Prop != null && Combat.IsBreakable(v.Prop, Combat.BreakValuables)))
                { Splash(lion, lion.Pos); return; }
            // Straight ahead across open ground, never through a wall.
            float step = speed * dt;
            // The probe looks a little past this frame's step so a lion bursts just before a wall
            // rather than inside it.
            float clear = Combat.FreeDistance(feet, heading, step + 0.35f * scale, 0.25f * scale, casterRoot);
            if (clear < step + 0.3f * scale) { Splash(lion, lion.Pos + heading * Mathf.Max(0f, clear - 0.2f)); return; }
            lion.Pos += heading * step;
            // Follow the floor within a few metres below, unless it is a step too high.
            var at = Combat.FloorBelow(lion.Pos + Vector3.up * 0.9f, casterRoot, 3f);
            // A floor more than 0.85 m above the current height is ignored, so the lion does not
            // climb onto ledges.
            if (at.y < lion.Pos.y + 0.85f) lion.Pos.y = at.y;
            lion.Travelled += step;
            // The 5 s limit counts from landing, not from leaving the scroll.
            if (lion.Travelled >= range || Time.time - lion.LandAt > 5f) Splash(lion, lion.Pos); // it ends where it gives up
        }

        private void Splash(Lion lion, Vector3 at)
        {
            lion.Done = true;
            // Radius and damage come from the spell's config section.
            int cultist = Combat.BlastArea(caster, at + Vector3.up * (0.6f * scale),
                Mathf.Clamp(Cfg.SaiLionsRadius.Value, 0.5f, 10f),
                Cfg.SaiLionsEnemyDamage.Value, Cfg.SaiLionsPlayerDamage.Value, Cfg.SaiLionsPropDamage.Value,
                10f, 0.35f);
            splashes++;
            spell.SvLionSplash(lion.Id, at);
            if (cultist > 0) Plugin.Log.LogInfo($"Ink lion splashed {cultist} thing(s).");
        }
    }

    // ----------------------------------------------------------------- snakes --
    // Hidden developer: ink Snakes.
    public class SaiSnakesSpell : Spell
    {
        private static int nextCast;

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
                // Target: the monster under the crosshair (preferred), else the player, else a
                // breakable prop.
                PokeAim.Get(casterPawn, out var origin, out var lineDir);
                float range = Mathf.Max(3f, Cfg.SaiSnakesRange.Value);
                var cast = Combat.CastForMonster(base.NetworkcasterIdentity, base.netIdentity, origin, lineDir, range, 1.2f);
                var npc = cast.Npc;
                // A monster with no network identity cannot be named to clients by netId, so it is
                // dropped as a target.
                if (npc != null && (npc.netIdentity == null || Combat.IsPlayerControlled(npc))) npc = null; // local object, or a bodysnatched puppet
                Pawn victim = null;
                if (npc == null && Cfg.FriendlyFire.Value)
                {
                    var hit = Combat.CastForTarget(base.NetworkcasterIdentity, base.netIdentity, origin, lineDir, range, 0.6f);
                    if (hit.Player != null)
                    {
                        victim = hit.Player.GetComponentInParent<Pawn>();
                        if (victim == casterPawn || (victim != null && victim.IsDead)) victim = null;
                    }
                }
                NetworkPhysicsPropDestroy prop = null;
                if (npc == null && victim == null)
                {
                    prop = cast.Obstacle != null ? cast.Obstacle.GetComponentInParent<NetworkPhysicsPropDestroy>() : null;
                    if (prop == null || prop.netIdentity == null || !Combat.IsBreakable(prop, Combat.BreakValuables)) prop = null;
                }
                if (npc == null && victim == null && prop == null)
                {
                    // The charge spent on this cast is refunded, at least 1, and never above
                    // MaxCharges.
                    SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                    Plugin.Log.LogInfo("Ink Snakes: no monster or breakable object under the crosshair, charge returned.");
                    return;
                }

                var center = SaiTiming.ScrollCenter(casterPawn, out var yaw);
                // Priority is monster, then player, then prop; at least one is non-null here
                // because of the early return above.
                var target = npc != null ? npc.transform.position : victim != null ? victim.transform.position : prop.transform.position;
                var flat = (target - center); flat.y = 0f;
                // The snakes arrive after flat / SnakeSpeed seconds, capped at 4 s.
                float arrive = SaiTiming.SnakesLeave + Mathf.Min(4f, flat.magnitude / SaiTiming.SnakeSpeed);
                // How long the target is held.
                float hold = Mathf.Clamp(Cfg.SaiSnakesHoldSeconds.Value, 0.5f, 60f);
                uint targetId = npc != null ? npc.netId : victim != null ? victim.netId : prop.netId;
                // Cast ids stay in 1..4000000 so castId * 2 + 1 still fits the float w field
                // exactly, below 2^24.
                int castId = (nextCast++ % 4000000) + 1;
                // Snake scrolls use fixed timing: 0.85 s and a count of 3.
                RpcPlayEffect(SaiEffects.Scroll, center, new Quaternion(yaw, 1f, 0.85f, 3f));
                RpcPlayEffect(SaiEffects.Snakes, target,
                    new Quaternion(targetId, hold, arrive, castId * 2 + (victim != null ? 1 : 0)));
                // Server-side: wrap, hold and damage.
                SaiSnakesRunner.Begin(this, castId, npc, victim, prop, base.NetworkcasterIdentity, arrive, hold);
                Plugin.Log.LogInfo("Ink Snakes on " + (npc != null ? npc.name : victim != null ? victim.PlayerName : prop.name) + ".");
            }
            catch (Exception e) { Plugin.Log.LogError("Ink Snakes failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == SaiEffects.Scroll)
            {
                Fx.SaiScroll(position, rotation.x, Mathf.RoundToInt(rotation.y), rotation.z, Mathf.RoundToInt(rotation.w));
                return;
            }
            if (effectType == SaiEffects.Snakes)
            {
                // w carries castId * 2 + (1 when the target is a player).
                var start = NetworkcasterIdentity != null ? NetworkcasterIdentity.transform.position : position;
                // Integer division drops the player flag bit and recovers castId.
                int castId = Mathf.RoundToInt(rotation.w) / 2;
                uint targetId = (uint)Mathf.RoundToInt(rotation.x);
                Fx.SaiSnakes(castId, targetId, start, position, rotation.z, rotation.y, spellData == null ? default : spellData.impactEvent);
                return;
            }
            if (effectType == SaiEffects.SnakesDone)
            {
                // every snake of this cast wraps no more.
                SaiSnakesFx.EndFor(Mathf.RoundToInt(rotation.x));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }

        // Server -> clients: the wrap has ended.
        public void SvSnakesDone(int castId, Vector3 at)
        {
            RpcPlayEffect(SaiEffects.SnakesDone, at, new Quaternion(castId, 0f, 0f, 0f));
        }
    }

    // Server side of Ink Snakes: at the arrival time it holds and hits the monster
    // (or holds the player in place and hits them), squeezes a prop repeatedly while
    // the wrap lasts, and releases the hold when this component is destroyed.
    internal class SaiSnakesRunner : MonoBehaviour
    {
        private const float SqueezeEvery = 1.2f; // s between prop hits while held

        private SaiSnakesSpell spell;
        private int castId;
        private NpcBehaviour npc;
        private Pawn victim;
        private NetworkPhysicsPropDestroy prop;
        private NetworkIdentity caster;
        private float arriveAt, until, hold, nextSqueeze;
        private bool wrapped;
        private string key;

        public static void Begin(SaiSnakesSpell spell, int castId, NpcBehaviour npc, Pawn victim, NetworkPhysicsPropDestroy prop,
            NetworkIdentity caster, float arrive, float hold)
        {
            var go = new GameObject("MOD_SaiSnakes");
            var runner = go.AddComponent<SaiSnakesRunner>();
            runner.spell = spell; runner.castId = castId;
            runner.npc = npc; runner.victim = victim; runner.prop = prop; runner.caster = caster; runner.hold = hold;
            runner.arriveAt = Time.time + arrive; runner.until = runner.arriveAt + hold;
            // a new key per cast, so two holds on one victim keep their own timers
            uint tag = npc != null ? npc.netId : victim != null ? victim.netId : prop.netId;
            // Time.frameCount makes the key differ between casts on one target in different
            // frames.
            runner.key = "SaiSnakes:" + tag + ":" + Time.frameCount;
        }

        private void Update()
        {
            // The runner ends when no target is left or the held monster is killed; OnDestroy then
            // releases the hold.
            if (!NetworkServer.active || (npc == null && victim == null && prop == null) ||
                (npc != null && npc.IsKilled))
            { Destroy(gameObject); return; }
            // A wrap on a prop ends with the prop: once it has broken, end the effect on the clients.
            if (prop != null && !Combat.IsBreakable(prop, Combat.BreakValuables))
            {
                if (spell != null) spell.SvSnakesDone(castId, prop.transform.position);
                Destroy(gameObject); return;
            }

            if (!wrapped)
            {
                if (Time.time < arriveAt) return;
                // Setting nextSqueeze to now means a prop is squeezed on the first wrapped frame.
                wrapped = true; nextSqueeze = Time.time;
                try
                {
                    int hp = Mathf.Max(0, Cfg.SaiSnakesDamage.Value);
                    int onProps = Mathf.Max(0, Cfg.SaiSnakesPropDamage.Value);
                    if (npc != null)
                    {
                        NpcHold.Add(npc, key, hold);
                        if (hp > 0) Combat.HitNpc(npc, hp, Vector3.up, 0f, caster);
                        if (onProps > 0) Combat.SmashObjects(caster, npc.CenterPosition, 1.3f, onProps, 3f);
                    }
                    else if (victim != null && !victim.IsDead)
                    {
                        // A player hold is given its whole duration up front and is not released
                        // on destroy; only monster holds carry a key.
                        GameParts.HoldInPlace(victim, hold);
                        if (hp > 0 && victim.Hurtbox != null) Combat.HitPlayer(victim.Hurtbox, hp, 0f, Vector3.up, caster, false);
                    }
                }
                catch (Exception e) { Plugin.Log.LogError("Ink Snakes failed: " + e); Destroy(gameObject); }
                return;
            }

            if (prop != null && Time.time >= nextSqueeze)
            {
                nextSqueeze = Time.time + SqueezeEvery;
                try
                {
                    if (Combat.IsBreakable(prop, Combat.BreakValuables))
                        Combat.DamageProp(prop, Mathf.Max(1, Cfg.SaiSnakesPropDamage.Value), Vector3.down, caster);
                }
                catch (Exception) { prop = null; } // the prop is gone mid-squeeze
            }
            if (Time.time >= until) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            // The key ties release to this cast, so a later hold on the same monster keeps its own
            // timer.
            if (npc != null && key != null) NpcHold.Release(npc, key);
        }
    }
}
