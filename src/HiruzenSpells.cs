/*
 * Adds a thrown shuriken that splits into several. When the spell is cast, the server creates a
 * HiruzenShurikenRunner that picks a start point and a split point along the aim and broadcasts
 * the throw. When the shuriken reaches the split point, the runner chooses targets: the nearest
 * monsters ahead, else breakable props ahead, else points on surfaces across a fan. Each child
 * star gets its own landing time, and Update applies its damage when that time comes, not at the
 * split. Positions and times reach clients packed into RpcPlayEffect's quaternion.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

/*
 * Shuriken Shadow Clone: one shuriken goes out and, a few metres away, splits
 * into several that fan out toward the monsters ahead, or - when there are none -
 * at the breakable props ahead, or else across whatever surface lies ahead.
 */

namespace JujutsuWand
{
    /// <summary>
    /// Server side: casting starts a runner. Client side: the two effect codes replay the flight
    /// the runner broadcasts.
    /// </summary>
    public class HiruzenShurikenSpell : Spell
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
            try { HiruzenShurikenRunner.Begin(this, casterPawn, NetworkcasterIdentity); }
            catch (Exception e) { Plugin.Log.LogError("Shuriken Shadow Clone failed: " + e); }
        }

        public void SvThrow(Vector3 from, Vector3 split, float time)
        {
            // The split point goes in xyz and the flight time in w.
            RpcPlayEffect((SpellEffectType)Fx.HiruzenShurikenThrowCode, from, new Quaternion(split.x, split.y, split.z, time));
        }

        public void SvChild(Vector3 split, Vector3 end, float time, bool sticks)
        {
            // The sign of w carries the sticks flag, and clients take its absolute value as the
            // time. The runner clamps child times to at least 0.05, so w is never zero and its
            // sign always holds the flag.
            RpcPlayEffect((SpellEffectType)Fx.HiruzenShurikenChildCode, split, new Quaternion(end.x, end.y, end.z, sticks ? time : -time));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int kind = (int)effectType;
            if (kind == Fx.HiruzenShurikenThrowCode)
            {
                Fx.HiruzenShurikenThrow(PokeAim.StartPoint(this, position),
                    new Vector3(rotation.x, rotation.y, rotation.z), rotation.w);
                return;
            }
            if (kind == Fx.HiruzenShurikenChildCode)
            {
                Fx.HiruzenShurikenChild(position, new Vector3(rotation.x, rotation.y, rotation.z),
                    Mathf.Abs(rotation.w), rotation.w > 0f,
                    spellData != null ? spellData.impactEvent : default(EventReference));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>Drives a Shuriken Shadow Clone: the split, the stars' flight and the hits.</summary>
    internal class HiruzenShurikenRunner : MonoBehaviour
    {
        public static void Begin(HiruzenShurikenSpell spell, Pawn caster, NetworkIdentity casterId)
        {
            Vector3 eyes, aim;
            PokeAim.Get(caster, out eyes, out aim);

            float pawnScale = Mathf.Clamp(caster.transform.lossyScale.y, 0.2f, 3f);
            Vector3 from;
            Vector3 wandTip;
            // Starts at the wand tip when one is found. Otherwise it starts 0.4 of the pawn's
            // scale ahead of the eyes and 0.25 below them, with the scale clamped to 0.2..3.
            from = PokeAim.WandTip(spell, out wandTip) ? wandTip
                : eyes + aim * 0.4f * pawnScale - Vector3.up * 0.25f * pawnScale;

            float speed = Mathf.Clamp(Cfg.HiruzenShurikenSpeed.Value, 5f, 80f);
            float wantSplit = Mathf.Clamp(Cfg.HiruzenShurikenSplitDistance.Value, 1f, 12f);
            float room = Combat.FreeDistance(eyes, aim, wantSplit + 0.5f, 0.1f, caster.transform);
            // The split is measured from the eyes and kept short of walls. For example, with a
            // wanted 5: 5.5 metres of room gives 5, room 3 gives 2.6, and room 1 gives max(0.2,
            // 0.6) = 0.6.
            float splitDist = room > 1.2f ? Mathf.Min(wantSplit, room - 0.4f) : Mathf.Max(0.2f, room * 0.6f);
            Vector3 split = eyes + aim * splitDist;
            // For example, 5 metres at speed 20 takes 0.25 seconds, clamped to 0.08..0.6.
            float travel = Mathf.Clamp(Vector3.Distance(from, split) / speed, 0.08f, 0.6f);

            HiruzenShurikenRunner r = new GameObject("MOD_HiruzenShuriken").AddComponent<HiruzenShurikenRunner>();
            r.spell = spell;
            r.caster = caster;
            r.casterId = casterId;
            r.split = split;
            r.aim = aim;
            r.splitAt = Time.time + travel;
            // A hard stop 6 seconds after the split, even if some stars never landed.
            r.until = r.splitAt + 6f;
            r.count = Mathf.Clamp(Cfg.HiruzenShurikenCount.Value, 1, 20);
            r.range = Mathf.Clamp(Cfg.HiruzenShurikenRange.Value, 3f, 80f);
            r.speed = speed;

            spell.SvThrow(from, split, travel);
        }

        private HiruzenShurikenSpell spell;
        private Pawn caster;
        private NetworkIdentity casterId;
        private Vector3 split;
        private Vector3 aim;
        private float splitAt;
        private bool splitDone;
        private float until;
        private int count;
        private float range;
        private float speed;
        private int monsters;
        private int hits;
        private readonly List<Star> stars = new List<Star>();

        private class Star
        {
            public Vector3 End;
            public Vector3 Dir;
            public float At;
            public NpcBehaviour Npc;
            public NetworkPhysicsPropDestroy Prop;
            public bool Done;
        }

        private void Update()
        {
            if (!NetworkServer.active || spell == null) { Destroy(gameObject); return; }
            try
            {
                if (!splitDone)
                {
                    if (Time.time >= splitAt) Split();
                    return;
                }
                // left notes whether any star is still in flight. The runner ends when none is, or
                // when the hard stop passes.
                bool left = false;
                foreach (Star s in stars)
                {
                    if (s.Done) continue;
                    if (Time.time >= s.At) Land(s); else left = true;
                }
                if (!left || Time.time >= until)
                {
                    Plugin.Log.LogInfo("Shuriken Shadow Clone: " + stars.Count + " shuriken at " +
                        (monsters > 0 ? monsters + " monster(s)" : "what was ahead") + ", " + hits + " hit.");
                    Destroy(gameObject);
                }
            }
            catch (Exception e) { Plugin.Log.LogError("Shuriken Shadow Clone failed: " + e); Destroy(gameObject); }
        }

        /// <summary>
        /// Within 3 metres of the split point always counts. Beyond that, the point's horizontal
        /// direction must lie within 70 degrees of the flat aim, so something straight above or
        /// below is not ahead.
        /// </summary>
        private bool Ahead(Vector3 point, Vector3 flatAim)
        {
            Vector3 toPoint = point - split;
            if (toPoint.sqrMagnitude < 3f * 3f) return true;     // right beside the split point counts
            Vector3 flat = DomainHelpers.Flat(toPoint);
            return flat.sqrMagnitude > 0.0001f && Vector3.Angle(flat, flatAim) <= 70f;
        }

        private void Split()
        {
            splitDone = true;
            Transform me = caster != null ? caster.transform : null;
            Vector3 flatAim = DomainHelpers.Flat(aim);
            // Aiming straight up or down leaves no horizontal aim, so the caster's facing is used,
            // or world forward without a caster.
            if (flatAim.sqrMagnitude < 0.0001f)
                flatAim = me != null ? DomainHelpers.Flat(me.forward) : Vector3.forward;
            flatAim.Normalize();

            List<NpcBehaviour> npcs = new List<NpcBehaviour>();
            foreach (NpcBehaviour npc in Combat.FindEnemies(split, range))
            {
                if (!Ahead(npc.CenterPosition, flatAim)) continue;
                if (Combat.BlockedByWall(split, npc.CenterPosition, me, npc.transform)) continue;
                npcs.Add(npc);
            }
            // Nearest first, then trimmed to the star count. Stars later cycle through this list,
            // so 5 stars and 2 monsters send 3 at the nearest and 2 at the next.
            npcs.Sort(delegate(NpcBehaviour a, NpcBehaviour b)
            {
                return (a.CenterPosition - split).sqrMagnitude.CompareTo((b.CenterPosition - split).sqrMagnitude);
            });
            if (npcs.Count > count) npcs.RemoveRange(count, npcs.Count - count);
            monsters = npcs.Count;

            // No monsters in the cone: the stars go at the props - or the surface - instead.
            List<NetworkPhysicsPropDestroy> props = new List<NetworkPhysicsPropDestroy>();
            // Props are only gathered when no monster qualified. The Contains check drops a prop
            // that the sphere search returns more than once.
            if (npcs.Count == 0)
            {
                foreach (Combat.Victim v in Combat.GatherSphere(casterId, split, range, false))
                {
                    if (v.Prop == null || props.Contains(v.Prop)) continue;
                    if (!Combat.IsBreakable(v.Prop, false)) continue;
                    Vector3 mid = Transmute.BoundsOf(v.Prop.gameObject).center;
                    if (Ahead(mid, flatAim) && !Combat.BlockedByWall(split, mid, me, v.Prop.transform)) props.Add(v.Prop);
                }
                // The props were filtered by their bounds centre but are sorted by transform
                // position.
                props.Sort(delegate(NetworkPhysicsPropDestroy a, NetworkPhysicsPropDestroy b)
                {
                    return (a.transform.position - split).sqrMagnitude.CompareTo((b.transform.position - split).sqrMagnitude);
                });
                if (props.Count > count) props.RemoveRange(count, props.Count - count);
            }

            // The horizontal axis across the aim, used below to tilt each fan ray up or down.
            Vector3 side = Vector3.Cross(Vector3.up, flatAim).normalized;
            for (int i = 0; i < count; i++)
            {
                Star s = new Star();
                if (npcs.Count > 0)
                {
                    s.Npc = npcs[i % npcs.Count];
                    float npcScale = Mathf.Clamp(s.Npc.transform.lossyScale.y, 0.5f, 3f);
                    s.End = s.Npc.CenterPosition + UnityEngine.Random.insideUnitSphere * 0.25f * npcScale;
                }
                else if (props.Count > 0)
                {
                    s.Prop = props[i % props.Count];
                    s.End = Transmute.BoundsOf(s.Prop.gameObject).center + UnityEngine.Random.insideUnitSphere * 0.08f;
                }
                else
                {
                    // The surface fallback: a fan of rays across what lies ahead.
                    float yaw = count == 1 ? 0f
                        : Mathf.Lerp(-30f, 30f, (float)i / (count - 1)) + UnityEngine.Random.Range(-4f, 4f);
                    float pitch = UnityEngine.Random.Range(-8f, 5f);
                    Vector3 dir = Quaternion.AngleAxis(yaw, Vector3.up) * (Quaternion.AngleAxis(pitch, side) * aim);
                    float dist = Combat.FreeDistance(split, dir, range, 0.03f, me);
                    // Stops just short of the first surface, but never closer than 0.3 metres to
                    // the split point.
                    s.End = split + dir * Mathf.Max(0.3f, dist - 0.04f);
                }
                Vector3 d = s.End - split;
                // Falls back to the aim when the end point sits on the split point.
                s.Dir = d.sqrMagnitude > 0.0001f ? d.normalized : aim;
                // Flight time is clamped to 0.05..2.5 seconds. It is also the delay before Land
                // runs for this star.
                float time = Mathf.Clamp(d.magnitude / speed, 0.05f, 2.5f);
                s.At = Time.time + time;
                stars.Add(s);
                // Only surface stars stick, because they have neither a monster nor a prop to hit.
                spell.SvChild(split, s.End, time, s.Npc == null && s.Prop == null);
            }
        }

        private void Land(Star s)
        {
            s.Done = true;
            // Damage settings are read when each star lands, so a change mid-flight applies to it.
            // Negative values count as 0.
            int enemy = Mathf.Max(0, Cfg.HiruzenShurikenEnemyDamage.Value);
            int player = Mathf.Max(0, Cfg.HiruzenShurikenPlayerDamage.Value);
            int prop = Mathf.Max(0, Cfg.HiruzenShurikenPropDamage.Value);

            // A monster that is still alive and within 3 metres of the planned end point takes the
            // hit. One that died or moved farther away falls through to the sphere search at the
            // end point.
            if (s.Npc != null && !s.Npc.IsKilled && (s.Npc.CenterPosition - s.End).sqrMagnitude < 3f * 3f)
            {
                // Cleared before every hit, so several stars reaching the same monster in one
                // frame each call HitNpc with the flag reset.
                s.Npc.CollisionHitThisFrame = false;
                Combat.HitNpc(s.Npc, enemy, s.Dir, 3f, casterId);
                hits++;
                return;
            }
            if (s.Prop != null && Combat.IsBreakable(s.Prop, false))
            {
                Combat.DamageProp(s.Prop, prop, s.Dir * 2f, casterId);
                hits++;
                return;
            }
            // The fallback tries each victim within 0.6 metres of the end point and stops at the
            // first that Strike reports as hit, so each star scores at most one hit.
            foreach (Combat.Victim v in Combat.GatherSphere(casterId, s.End, 0.6f, false))
            {
                if (Combat.Strike(v, casterId, s.Dir, enemy, player, prop, 3f))
                { hits++; return; }
            }
        }
    }
}
