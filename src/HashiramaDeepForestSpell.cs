/*
 * Grows a temporary wood on the server at the aimed ground, then tangles and hurts the monsters
 * inside it. Activation casts for an aim point and finds the floor under it, falling back to the
 * caster's spot when there is no floor or it lies more than 8 m below. Place packs the trunks with
 * rejection tests, and each tree is broadcast with a delay that grows with its distance from the
 * centre. Monsters in the area then get a hold keyed by cast number and netId, a tangle effect and
 * delayed damage, all timed to the same outward wave. If no trunk fits, the cast is handed to
 * YamatoHelpers.GiveBack and nothing else happens.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>
/// Grows a small wood from the ground where the caster aims. Monsters caught in the spread
/// are tangled up for a moment and hurt.
/// </summary>
public class HashiramaDeepForestSpell : Spell
{
    private const int TreeEffect = Fx.HashiramaTreeCode;
    private const int TangleEffect = Fx.HashiramaTangleCode;

    // Counts casts so holds from two woods never share a key.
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
            PokeAim.Get(casterPawn, out Vector3 fire, out Vector3 aim);
            Transform root = casterPawn.transform;
            NetworkIdentity caster = NetworkcasterIdentity;
            float range = Mathf.Clamp(Cfg.HashiramaForestRange.Value, 3f, 60f);

            // Aim point first, then the ground under it.
            var aimHit = Combat.CastForTarget(caster, netIdentity, fire, aim, range, 0f);
            // Steps 0.3 m back along the aim and 0.3 m up, so the downward probe starts just short
            // of the surface that was hit.
            Vector3 c = aimHit.Point - aim * 0.3f + Vector3.up * 0.3f;
            Vector3 center = Combat.FloorBelow(c, root, 12f);
            // The fallback also applies when the floor is more than 8 m below the caster's feet.
            if (center == c || center.y < root.position.y - 8f)
            {
                // Nothing to stand on (open sky, a sheer cliff): grow where the caster is.
                Vector3 probe = root.position + Vector3.up * 0.5f;
                center = Combat.FloorBelow(probe, root, 3f);
                if (center == probe) center = root.position;
            }

            float radius = Mathf.Clamp(Cfg.HashiramaForestRadius.Value, 3f, 25f);
            int want = Mathf.Clamp(Cfg.HashiramaForestTrees.Value, 1, 40);
            float seconds = Mathf.Clamp(Cfg.HashiramaForestSeconds.Value, 3f, 120f);
            bool blocking = Cfg.HashiramaForestBlocks.Value;

            var trees = Place(center, radius, want, root);
            if (trees.Count == 0)
            {
                // Returns before any effect, hold or damage is issued.
                YamatoHelpers.GiveBack(this, "Deep Forest", "no room for trees there");
                return;
            }

            foreach (Tree t in trees)
            {
                // Outward wave: nearer the middle first.
                float delay = 0.05f + HashiramaHelpers.Flat(t.Feet, center) / radius * 0.6f + UnityEngine.Random.Range(0f, 0.12f);
                // Packing: x is trunk radius, y is height, z is delay, and w is the duration,
                // negated when not blocking; seconds is at least 3, so its sign is always
                // readable.
                RpcPlayEffect((SpellEffectType)TreeEffect, t.Feet,
                    new Quaternion(t.Radius, t.Height, delay, blocking ? seconds : -seconds));
            }

            // Increments the shared counter and uses the new value as this cast's id.
            int castId = nextCast = nextCast + 1;
            float tangleTime = Mathf.Clamp(Cfg.HashiramaForestTangleSeconds.Value, 0f, 30f);
            int damage = Mathf.Max(0, Cfg.HashiramaForestTangleDamage.Value);

            int tangled = 0;
            // A little past the edge so monsters at the rim count.
            foreach (NpcBehaviour npc in Combat.FindEnemies(center, radius + 3f))
            {
                if (npc == null || npc.netIdentity == null) continue;
                Vector3 p = npc.transform.position;
                float d = HashiramaHelpers.Flat(p, center);
                // The search circle is 3 m wider than the wood, so this narrower test keeps only
                // monsters within radius + 0.5 m flat and within 3.5 m of the centre's height.
                if (d > radius + 0.5f || Mathf.Abs(p.y - center.y) > 3.5f) continue;
                // The same wave timing as the trees without the random part: with radius 10, a
                // monster 5 m out is reached at 0.45 s.
                float arrive = 0.15f + d / radius * 0.6f;

                // The hold lasts tangleTime plus arrive so it still runs its full length after the
                // wood reaches the monster; the effect and the count follow only if NpcHold.Add
                // succeeds.
                if (tangleTime > 0f && !Combat.IsProtectedNpc(npc)
                    && NpcHold.Add(npc, $"HashiramaForest#{castId}:{npc.netId}", tangleTime + arrive))
                {
                    RpcPlayEffect((SpellEffectType)TangleEffect, YamatoHelpers.Feet(npc),
                        new Quaternion(npc.netId, tangleTime, arrive, 0f));
                    tangled++;
                }
                // Damage is scheduled whether or not the tangle applied.
                if (damage > 0)
                {
                    NpcBehaviour target = npc;
                    HashiramaLater.Run(arrive + 0.2f, "Deep Forest", () =>
                    {
                        // Rechecked when the callback fires, since the monster may be gone or dead
                        // by then.
                        if (target != null && !target.IsKilled) Combat.HitNpc(target, damage, Vector3.up, 0f, caster);
                    });
                }
            }

            Plugin.Log.LogInfo($"Deep Forest: {trees.Count} tree(s) for {seconds:0}s{(blocking ? "" : " (not solid)")}, {tangled} monster(s) tangled.");
        }
        catch (Exception ex) { Plugin.Log.LogError($"Deep Forest failed: {ex}"); }
    }

    private struct Tree { public Vector3 Feet; public float Radius; public float Height; }

    /// <summary>
    /// Packs up to `want` trunks around the centre. Not simple scatter: rejection keeps them off
    /// anything already placed and off players and monsters, and the outward spiral fills the
    /// middle first so a failed attempt at the edge is the one that drops.
    /// </summary>
    private static List<Tree> Place(Vector3 center, float radius, int want, Transform root)
    {
        var trees = new List<Tree>();
        var blockers = new List<Vector3>();
        // Every living pawn counts as a blocker, wherever it is.
        foreach (Pawn p in UnityEngine.Object.FindObjectsByType<Pawn>(FindObjectsSortMode.None))
            if (p != null && !p.IsDead) blockers.Add(p.transform.position);

        var npcs = new List<KeyValuePair<Vector3, float>>();
        foreach (NpcBehaviour n in Combat.FindEnemies(center, radius + 5f))
        {
            if (n == null) continue;
            Vector3 s = YamatoHelpers.Size(n.gameObject);
            // Each monster's footprint radius is half its larger horizontal size.
            npcs.Add(new KeyValuePair<Vector3, float>(n.transform.position, Mathf.Max(s.x, s.z) * 0.5f));
        }

        // 14 tries per wanted tree: the first want tries follow the spiral and the rest are random
        // spots within 95% of the radius.
        int attempts = want * 14;
        for (int i = 0; i < attempts && trees.Count < want; i++)
        {
            Vector2 offset;
            if (i < want)
            {
                // Golden-angle spiral: even spread, and the first trunks land near the middle.
                float f = (i + 0.5f) / want;
                // 2.39996 rad is the golden angle; the sqrt(f) radius spreads points evenly by
                // area. With want = 4, the first point sits about 0.33 of the radius out, give or
                // take 0.6 m of jitter.
                float ang = i * 2.39996f;
                offset = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * radius * 0.92f * Mathf.Sqrt(f)
                    + UnityEngine.Random.insideUnitCircle * 0.6f;
            }
            else offset = UnityEngine.Random.insideUnitCircle * radius * 0.95f;

            Vector3 probe = new(center.x + offset.x, center.y + 1.6f, center.z + offset.y);
            Vector3 feet = Combat.FloorBelow(probe, root, 4.5f);
            // Rejects a spot with no floor within 4.5 m, or a floor more than 2.6 m above or below
            // the centre.
            if (feet == probe || Mathf.Abs(feet.y - center.y) > 2.6f) continue;

            float trunkRadius = UnityEngine.Random.Range(0.45f, 0.75f);

            bool taken = false;
            foreach (Vector3 b in blockers)
                if (Mathf.Abs(b.y - feet.y) < 3f && HashiramaHelpers.Flat(b, feet) < trunkRadius + 1.35f) { taken = true; break; }
            if (taken) continue;

            foreach (KeyValuePair<Vector3, float> n in npcs)
                if (Mathf.Abs(n.Key.y - feet.y) < 3f && HashiramaHelpers.Flat(n.Key, feet) < trunkRadius + n.Value + 0.5f) { taken = true; break; }
            if (taken) continue;

            foreach (Tree placed in trees)
                if (HashiramaHelpers.Flat(placed.Feet, feet) < placed.Radius + trunkRadius + 1.25f) { taken = true; break; }
            if (taken) continue;

            // Skip spots with too little headroom or inside a wall.
            float head = Combat.HeadroomAbove(feet + Vector3.up * 0.3f, root, 14f) + 0.3f;
            if (head < 2.4f || HashiramaHelpers.InsideWall(feet, trunkRadius, 2f, root)) continue;

            // Height is 7 to 10 m at random, capped at 0.15 m below the measured headroom.
            trees.Add(new Tree { Feet = feet, Radius = trunkRadius, Height = Mathf.Min(head - 0.15f, UnityEngine.Random.Range(7f, 10f)) });
        }
        return trees;
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        switch ((int)effectType)
        {
            case TreeEffect:
                // The sign of w carries whether the tree blocks; its magnitude is the lifetime.
                Fx.HashiramaTree(position, rotation.x, rotation.y, rotation.z, Mathf.Abs(rotation.w), rotation.w > 0f,
                    spellData != null ? spellData.impactEvent : default);
                return;
            case TangleEffect:
                // The monster's netId comes back from the packed float by rounding.
                Fx.HashiramaTangle((uint)Mathf.RoundToInt(rotation.x), rotation.y, rotation.z);
                return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}
