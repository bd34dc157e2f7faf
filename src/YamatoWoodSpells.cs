/*
 * Runs three wood spells on the server and sends their visuals to every client. Each spell does
 * its work in OnSpellActivate only when the server is active and a caster pawn exists. Effect
 * parameters travel packed into the fields of a Quaternion, and each class's RPC override unpacks
 * its own codes and passes every other code to the base handler. Wood Barrage ranks its targets
 * and sends one tree effect per target. It then passes the same Target objects, delays included,
 * to YamatoBarrageRunner, which strikes them over the following frames. When a spell finds nothing
 * it can act on, it reports the reason through YamatoHelpers.GiveBack.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using YAPYAP;

// ====================================================================
//  The Mokuton set for the Yamato wand.
//
//  Wood Barrage raises a tree under every enemy, breakable prop and
//  (with friendly fire) player around the caster, enemies first, then
//  nearest first. Wood Clone Jutsu sends out wooden decoy clones through
//  the shared helper-army runner. Tailed Beast Suppression holds the
//  monster under the crosshair for the rest of the round; every such
//  hold is released when a round starts or ends.
// ====================================================================

namespace JujutsuWand
{
    // ---------------------------------------------------------------------
    //  Wood Barrage
    // ---------------------------------------------------------------------

    public class YamatoWoodBarrageSpell : Spell
    {
        private const int TreeEffect = Fx.YamatoTreeCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            // The lookup runs before base.Awake, so spellData is already set when the base runs.
            // The effect handler still falls back to a default EventReference if spellData stays
            // null.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Clients stop here. They only see the spell through the RPC effect handler below.
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                Vector3 casterPos = casterPawn.transform.position;
                // Config values are clamped, so a radius of 100 becomes 60 and a target cap of 0
                // becomes 1.
                float radius = Mathf.Clamp(Cfg.WoodBarrageRadius.Value, 1f, 60f);
                int maxTargets = Mathf.Clamp(Cfg.WoodBarrageMaxTargets.Value, 1, 32);

                List<YamatoBarrageRunner.Target> targets = new List<YamatoBarrageRunner.Target>();

                // enemies first
                var npcs = Combat.FindEnemies(casterPos, radius);
                for (int i = 0; i < npcs.Count; i++)
                {
                    NpcBehaviour npc = npcs[i];
                    // Enemies get rank 0 and a height from their object's size, and their strike
                    // point is the NPC's center rather than its feet.
                    Vector3 feet = YamatoHelpers.Feet(npc);
                    Combat.Victim v = new Combat.Victim
                    {
                        Npc = npc, Point = npc.CenterPosition, Root = npc.transform
                    };
                    // Distance is measured on the ground plane only, so height never affects order
                    // or delay. For example, feet at (3, 5, 4) with the caster at the origin gives
                    // 5.
                    float dist = new Vector2(feet.x - casterPos.x, feet.z - casterPos.z).magnitude;
                    targets.Add(new YamatoBarrageRunner.Target
                    {
                        Victim = v, Feet = feet,
                        Size = YamatoHelpers.Size(npc.gameObject).y, Rank = 0, Distance = dist
                    });
                }

                // then back-items and breakable props
                List<Combat.Victim> things = Combat.GatherSphere(
                    NetworkcasterIdentity, casterPos + Vector3.up, radius, Combat.BreakValuables);
                for (int i = 0; i < things.Count; i++)
                {
                    Combat.Victim v = things[i];
                    // NPCs were already added from FindEnemies. Skipping them here keeps an enemy
                    // from being listed, and struck, twice.
                    if (v.Npc != null) continue;

                    int rank;
                    Vector3 feet;
                    float size;
                    if (v.Prop != null)
                    {
                        if (!Combat.IsBreakable(v.Prop, Combat.BreakValuables)) continue;
                        rank = 1;
                        // the tree rises from the ground under the prop's bounds
                        Transform pt = v.Prop.transform;
                        Bounds b = Transmute.BoundsOf(v.Prop.gameObject);
                        // The tree starts 0.3 above the bottom of the prop's bounds, and
                        // GroundBelow then moves that point down to the ground. The prop's height
                        // is clamped to 0.3–3.
                        Vector3 raw = new Vector3(b.center.x, b.min.y + 0.3f, b.center.z);
                        feet = Combat.GroundBelow(raw, pt, 3f);
                        size = Mathf.Clamp(b.size.y, 0.3f, 3f);
                    }
                    else if (v.Player != null && Cfg.FriendlyFire.Value
                        && Cfg.WoodBarragePlayerDamage.Value > 0)
                    {
                        // Players are targets only when friendly fire is on and player damage is
                        // above zero. They get rank 2, after props. Their height is 1.8 times
                        // their scale clamped to 0.2–3, so a normal-scale pawn gives 1.8.
                        rank = 2;
                        Pawn pawn = v.Player.GetComponentInParent<Pawn>();
                        feet = pawn != null ? pawn.transform.position : v.Point;
                        size = 1.8f * (pawn != null
                            ? Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f) : 1f);
                    }
                    else continue;

                    float d = new Vector2(feet.x - casterPos.x, feet.z - casterPos.z).magnitude;
                    targets.Add(new YamatoBarrageRunner.Target
                    {
                        Victim = v, Feet = feet, Size = size, Rank = rank, Distance = d
                    });
                }

                // An empty list ends the cast before any effect or runner is created.
                if (targets.Count == 0)
                {
                    YamatoHelpers.GiveBack(this, "Wood Barrage", "nothing around you");
                    return;
                }

                // enemies, then closest first; cap the barrage
                targets.Sort(delegate(YamatoBarrageRunner.Target a, YamatoBarrageRunner.Target b)
                {
                    // Rank decides first, so an enemy 20 m away still sorts before a prop 2 m
                    // away. Within a rank, nearer targets come first.
                    if (a.Rank != b.Rank) return a.Rank.CompareTo(b.Rank);
                    return a.Distance.CompareTo(b.Distance);
                });
                // The cap is applied after sorting, so it drops the farthest and lowest-rank
                // targets. For example, 40 targets with a cap of 32 loses the last 8.
                if (targets.Count > maxTargets) targets.RemoveRange(maxTargets, targets.Count - maxTargets);

                // trees go out first, each one delayed by its distance
                for (int i = 0; i < targets.Count; i++)
                {
                    YamatoBarrageRunner.Target t = targets[i];
                    // The delay is written onto the shared Target, and the runner later strikes by
                    // this same value. A target 10 m away gets 0.05 + 0.35 = 0.4 s.
                    t.Delay = 0.05f + t.Distance * 0.035f;
                    // This sets the tree height per target. An enemy of size 2 gives 2.2. A prop
                    // of size 0.3 gives 1.1 after clamping. A player of size 1.8 gives 2.6.
                    float riseAt = t.Rank == 0
                        ? Mathf.Clamp(t.Size * 0.9f + 0.4f, 1.3f, 4f)
                        : Mathf.Clamp(t.Size + 0.8f, 1.1f, 3f);
                    // The Quaternion only carries numbers: x is the rise height and y is the
                    // delay. The handler below reads them back.
                    RpcPlayEffect((SpellEffectType)TreeEffect, t.Feet, new Quaternion(riseAt, t.Delay, 0f, 0f));
                }

                // The runner's clock starts here, right after the effects are sent, so each strike
                // lines up with its tree's delay.
                YamatoBarrageRunner.Begin(NetworkcasterIdentity, casterPos, targets);
                Plugin.Log.LogInfo($"Wood Barrage: {targets.Count} tree(s).");
            }
            catch (Exception e) { Plugin.Log.LogError("Wood Barrage failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == TreeEffect)
            {
                // The tree is drawn at the feet point, with the rise height and delay unpacked
                // from x and y.
                Fx.YamatoTree(position, rotation.x, rotation.y,
                    spellData != null ? spellData.impactEvent : default(EventReference));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Strikes each target once its tree has had time to rise, nearest first,
    // pushing it up and slightly away from where the caster stood.
    internal class YamatoBarrageRunner : MonoBehaviour
    {
        /// <summary>
        /// Target is a mutable class. Done is flipped by the runner, so each entry is struck at
        /// most once.
        /// </summary>
        public class Target
        {
            public Combat.Victim Victim;
            public Vector3 Feet;
            public float Size;
            public int Rank;
            public float Distance;
            public float Delay;
            public bool Done;
        }

        private NetworkIdentity caster;
        private Vector3 center;
        private List<Target> targets;
        private float start;
        /// <summary>
        /// hits counts only the strikes for which Combat.Strike returned true, and it is used only
        /// in the final log line.
        /// </summary>
        private int hits;

        public static void Begin(NetworkIdentity caster, Vector3 center, List<Target> targets)
        {
            // Each cast gets its own runner object, so overlapping barrages run independently.
            GameObject go = new GameObject("MOD_YamatoBarrage");
            YamatoBarrageRunner r = go.AddComponent<YamatoBarrageRunner>();
            r.caster = caster;
            r.center = center;
            r.targets = targets;
            r.start = Time.time;
        }

        void Update()
        {
            // If the server stops, the runner removes itself and any targets not yet struck are
            // dropped.
            if (!NetworkServer.active) { UnityEngine.Object.Destroy(gameObject); return; }

            bool pending = false;
            float elapsed = Time.time - start;
            for (int i = 0; i < targets.Count; i++)
            {
                Target t = targets[i];
                if (t.Done) continue;
                // A target is struck 0.08 s after its tree's delay. A delay of 0.4 s means a
                // strike 0.48 s after Begin. Until then, pending keeps the runner alive.
                if (elapsed < t.Delay + 0.08f) { pending = true; continue; }
                // Done is set before the strike, so a target whose strike throws is not retried on
                // later frames.
                t.Done = true;
                try
                {
                    // The push goes mostly up, with a quarter-weight lean away from the cast
                    // point. For away = (3, 0, 4), the lean is (0.15, 0, 0.2), and the normalized
                    // sum with up is about (0.15, 0.97, 0.19). Within 0.1 m horizontally, the push
                    // is straight up.
                    Vector3 away = t.Feet - center;
                    away.y = 0f;
                    Vector3 dir = (Vector3.up + (away.sqrMagnitude > 0.01f
                        ? away.normalized * 0.25f : Vector3.zero)).normalized;
                    if (Combat.Strike(t.Victim, caster, dir,
                        Mathf.Max(0, Cfg.WoodBarrageEnemyDamage.Value),
                        Mathf.Max(0, Cfg.WoodBarragePlayerDamage.Value),
                        Mathf.Max(0, Cfg.WoodBarragePropDamage.Value), 9f))
                        hits++;
                }
                catch (Exception e) { Plugin.Log.LogWarning("Wood Barrage: " + e.Message); }
            }

            // The runner destroys itself once no target is still waiting, on the same frame as the
            // last strike.
            if (!pending)
            {
                Plugin.Log.LogInfo($"Wood Barrage hit {hits} thing(s).");
                UnityEngine.Object.Destroy(gameObject);
            }
        }
    }

    // ---------------------------------------------------------------------
    //  Wood Clone Jutsu
    // ---------------------------------------------------------------------

    public class YamatoWoodCloneSpell : Spell, IHelperArmySpell
    {
        private const int SproutEffect = Fx.YamatoSproutCode;
        private const int CloneEffect = Fx.YamatoCloneDressCode;
        private const int SplintersEffect = Fx.YamatoCloneHitCode;
        private const int GoneEffect = Fx.YamatoCloneGoneCode;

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
                // The count is capped at 4, which matches the four entries in Distances.
                int count = Mathf.Clamp(Cfg.WoodCloneCount.Value, 1, 4);
                // The fan widens with the count: 1 or 2 clones give the 35° minimum, 3 give 37°,
                // and 4 give 55.5°.
                HelperArmySettings settings = new HelperArmySettings
                {
                    Label = "Wood Clone Jutsu",
                    Count = count,
                    Duration = Mathf.Clamp(Cfg.WoodCloneDuration.Value, 3f, 300f),
                    Damage = Mathf.Max(0, Cfg.WoodCloneDamage.Value),
                    PropDamage = Mathf.Max(0, Cfg.WoodClonePropDamage.Value),
                    HitsToBreak = Mathf.Max(1, Cfg.WoodCloneHitsToBreak.Value),
                    OpenTime = 0.6f,
                    RiseTime = 1.1f,
                    FanDegrees = Mathf.Max(35f, 18.5f * (count - 1)),
                    Distances = new[] { 2.6f, 2.2f, 1.6f, 1.2f }
                };

                // With no decoy prefab, Begin is never called. A Begin result of 0 also leads to
                // GiveBack.
                if (GameParts.DecoyPrefab == null
                    || HelperArmyRunner.Begin(this, settings, casterPawn, NetworkcasterIdentity) == 0)
                    YamatoHelpers.GiveBack(this, "Wood Clone Jutsu", "no room for the clones here");
            }
            catch (Exception e) { Plugin.Log.LogError("Wood Clone Jutsu failed: " + e); }
        }

        // helper spots: one sprout where each clone will rise
        public void SvHelperSpot(Vector3 at, float riseAt)
        {
            RpcPlayEffect((SpellEffectType)SproutEffect, at, new Quaternion(riseAt, 0f, 0f, 0f));
        }

        // dress-up: clients turn the decoy into a wood clone
        public void SvHelperDress(Pawn decoy, float duration, float rise)
        {
            // The decoy's netId rides in x as a float, and the client rounds it back with
            // RoundToInt. y carries the duration and z the rise time.
            RpcPlayEffect((SpellEffectType)CloneEffect, decoy.transform.position,
                new Quaternion(decoy.netId, duration, rise, 0f));
        }

        public void SvHelperHit(Vector3 at, Vector3 dir)
        {
            // Only the hit direction is sent, in x, y and z. w is unused.
            RpcPlayEffect((SpellEffectType)SplintersEffect, at, new Quaternion(dir.x, dir.y, dir.z, 0f));
        }

        public void SvHelperGone(uint decoyId, Vector3 at)
        {
            RpcPlayEffect((SpellEffectType)GoneEffect, at, new Quaternion(decoyId, 0f, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int code = (int)effectType;
            if (code == SproutEffect)
            {
                Fx.YamatoSprout(position, rotation.x);
                return;
            }
            if (code == CloneEffect)
            {
                // x, y and z are unpacked in the same order SvHelperDress packed them.
                Fx.YamatoWoodClone((uint)Mathf.RoundToInt(rotation.x), rotation.y, rotation.z);
                return;
            }
            if (code == SplintersEffect)
            {
                Vector3 dir = new Vector3(rotation.x, rotation.y, rotation.z);
                Fx.Smack(position, spellData != null ? spellData.impactEvent : default(EventReference));
                Fx.YamatoSplinters(position, dir, 8, 0.6f);
                return;
            }
            if (code == GoneEffect)
            {
                Fx.YamatoCloneGone((uint)Mathf.RoundToInt(rotation.x), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // ---------------------------------------------------------------------
    //  Tailed Beast Suppression
    // ---------------------------------------------------------------------

    public class YamatoSuppressionSpell : Spell
    {
        /// <summary>
        /// Each hold key is this prefix plus the NPC's netId, so the holds are per NPC and
        /// ReleasePrefix can find them all.
        /// </summary>
        public const string KeyPrefix = "YamatoSuppress:";

        private const int SuppressEffect = Fx.YamatoSuppressCode;

        /// <summary>
        /// This static flag makes Listen subscribe ReleaseAll only once, however many times the
        /// spell is cast.
        /// </summary>
        private static bool listening;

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
                // Subscribing on the first server cast comes before any hold is added, so every
                // hold has a release path.
                Listen();
                Vector3 aim, dir;
                PokeAim.Get(casterPawn, out aim, out dir);
                float range = Mathf.Clamp(Cfg.SuppressionRange.Value, 3f, 100f);
                // The range is clamped to 3–100. Only the NPC part of the cast result is used.
                NpcBehaviour npc = Combat.CastForMonster(NetworkcasterIdentity, netIdentity, aim, dir, range, 1f).Npc;
                if (npc == null || npc.IsKilled)
                {
                    YamatoHelpers.GiveBack(this, "Tailed Beast Suppression", "no monster under the crosshair");
                    return;
                }
                if (Combat.IsProtectedNpc(npc))
                {
                    YamatoHelpers.GiveBack(this, "Tailed Beast Suppression", "that one can't be locked away");
                    return;
                }

                // For example, netId 57 gives the key "YamatoSuppress:57".
                string key = KeyPrefix + npc.netId;
                // A second cast on a held NPC is turned away instead of adding a second hold.
                if (NpcHold.IsHeld(npc, key))
                {
                    // already held: don't stack another hold
                    YamatoHelpers.GiveBack(this, "Tailed Beast Suppression", "it's already locked in wood");
                    return;
                }

                // no timeout: the hold lasts until the round starts or ends
                if (!NpcHold.Add(npc, key, 0f))
                {
                    // When the hold fails, no effect is sent and nothing is logged as locked.
                    YamatoHelpers.GiveBack(this, "Tailed Beast Suppression", "that monster can't be held right now");
                    return;
                }
                // The prison effect is sent only after the hold succeeded. The NPC's netId rides
                // in x.
                RpcPlayEffect((SpellEffectType)SuppressEffect, npc.transform.position,
                    new Quaternion(npc.netId, 0f, 0f, 0f));
                Plugin.Log.LogInfo($"Tailed Beast Suppression: {npc.name} is locked in wood for the rest of the trial.");
            }
            catch (Exception e) { Plugin.Log.LogError("Tailed Beast Suppression failed: " + e); }
        }

        private static void Listen()
        {
            if (listening) return;
            listening = true;
            RoundEvents.Started += ReleaseAll;
            RoundEvents.Ended += ReleaseAll;
        }

        private static void ReleaseAll()
        {
            // The release runs only on the server. It frees every hold whose key starts with
            // KeyPrefix, whichever cast made it.
            if (NetworkServer.active) NpcHold.ReleasePrefix(KeyPrefix);
        }

        // the wooden prison around the held monster
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == SuppressEffect)
            {
                // The netId sent as a float in x is rounded back to an integer before it is cast
                // to uint.
                int netId = Mathf.RoundToInt(rotation.x);
                Fx.YamatoSuppress((uint)netId,
                    spellData != null ? spellData.impactEvent : default(EventReference));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
