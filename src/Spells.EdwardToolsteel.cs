/*
 * Casts two Edward spells and shares their power scaling. EdwardShared turns the kit power
 * multiplier into damage scaling and into a partial gain for durations. Stone Spikes measures
 * clear ground ahead and schedules a row of spikes spaced by gap, each 0.06 seconds after the
 * last, with all of them sharing one hit set. It sends a single effect carrying yaw, reach, gap
 * and a boosted flag. Earth Hands gathers enemies near the aim point and sorts them nearest first.
 * It holds up to the configured count, damaging each at grab and again at release, and refunds the
 * cast when none is held.
 */
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>Shared by the Edward spells: their power multiplier.</summary>
    internal static class EdwardShared
    {
        public const string Wand = "Edward";

        public static float Mult(YAPYAP.Pawn p) { return EdwardKitPower.Mult(p, Wand); }

        /// <summary>Adds part k of the multiplier's gain to a duration factor.</summary>
        public static float Longer(YAPYAP.Pawn p, float k)
        {
            float m = Mult(p);
            // With m = 1.8 and k = 0.25 the factor is 1 + 0.8 × 0.25 = 1.2; a multiplier of 1 or
            // below leaves durations unchanged.
            return m > 1f ? 1f + (m - 1f) * k : 1f;
        }
    }

    /// <summary>Stone Spikes. Spikes rise from the ground in a row out to your aim.</summary>
    public class EdwardSpikesSpell : EdwardKitSpell
    {
        const int SpikesEffect = Fx.EdwardSpikesCode;

        protected override string Label { get { return "Stone Spikes"; } }

        protected override void Cast()
        {
            Vector3 eye, dir;
            Aim(out eye, out dir);

            var root = casterPawn.transform;
            Vector3 flat = EdwardKit.Flat(dir);

            // Not past a wall.
            Vector3 start = root.position + Vector3.up * 0.9f;
            float length = Mathf.Clamp(Cfg.EdwardSpikesLength.Value, 2f, 40f);
            // The row stops at the first blocking surface or the configured length, whichever is
            // shorter.
            float reach = Mathf.Min(length, Combat.FreeDistance(start, flat, length, 0.35f, root));
            // Less than 1.6 units of room is too short for even the first spike, so the cast is
            // refunded.
            if (reach < 1.6f) { Refund("a wall is right in front of you"); return; }

            float gap = Mathf.Clamp(Cfg.EdwardSpikesSpacing.Value, 0.5f, 4f);
            float radius = Mathf.Clamp(Cfg.EdwardSpikesRadius.Value, 0.3f, 4f);
            float m = EdwardShared.Mult(casterPawn);
            // Damage is scaled by the multiplier and rounded; 20 at m = 1.3 gives 26.
            int npcDmg = Mathf.RoundToInt(Mathf.Max(0, Cfg.EdwardSpikesEnemyDamage.Value) * m);
            int plDmg = Mathf.RoundToInt(Mathf.Max(0, Cfg.EdwardSpikesPlayerDamage.Value) * m);
            int propDmg = Mathf.RoundToInt(Mathf.Max(0, Cfg.EdwardSpikesPropDamage.Value) * m);
            float force = Mathf.Clamp(Cfg.EdwardSpikesForce.Value, 0f, 40f);

            var caster = NetworkcasterIdentity;
            // One set is shared by every spike's strike call, not one set per spike.
            var hitOnce = new System.Collections.Generic.HashSet<UnityEngine.Object>();
            Vector3 first = root.position + flat * 1.2f;
            // Spikes start 1.2 units out and repeat every gap. With reach 10 and gap 2 that is
            // floor(8.8 / 2) + 1 = 5 spikes, at 1.2, 3.2, 5.2, 7.2 and 9.2.
            int count = Mathf.Max(1, Mathf.FloorToInt((reach - 1.2f) / gap) + 1);
            for (int i = 0; i < count; i++)
            {
                // Each spike comes up a beat after the one before it, which is what makes it read as a wave.
                var at = EdwardKit.Floor(first + flat * (i * gap) + Vector3.up * 0.6f, root);
                // `at` is declared inside the loop body, so each delayed strike keeps its own
                // spike position.
                EdwardKitLater.Run(i * 0.06f, delegate
                {
                    EdwardKit.Strike(Combat.GatherSphere(caster, at + Vector3.up * 0.8f, radius, Combat.BreakValuables),
                        caster, (flat * 0.3f + Vector3.up).normalized, npcDmg, plDmg, propDmg, force, hitOnce);
                });
            }

            // 57.29578 converts radians to degrees; Atan2(x, z) measures yaw from +z, so a row
            // along +x gives 90.
            float yaw = Mathf.Atan2(flat.x, flat.z) * 57.29578f;
            // w is 1 when the multiplier boosts the spell, which Show reads back as q.w > 0.5.
            Send(SpikesEffect, root.position, new Quaternion(yaw, reach, gap, m > 1f ? 1f : 0f));
            Plugin.Log.LogInfo(string.Format("Stone Spikes: {0} spikes over {1:0.0} m.", count, reach));
        }

        protected override bool Show(int code, Vector3 pos, Quaternion q)
        {
            if (code != SpikesEffect) return false;
            Fx.PlaySound(CastSound, pos);
            EdwardFx.Spikes(pos, q.x, q.y, q.z, q.w > 0.5f, Impact);
            return true;
        }
    }

    /// <summary>Earth Hands. Hands of earth close round a few monsters and hold them where they stand.</summary>
    public class EdwardHandsSpell : EdwardKitSpell
    {
        const int HandEffect = Fx.EdwardHandsCode;
        const int HandsEffect = Fx.EdwardCircleCode;

        protected override string Label { get { return "Earth Hands"; } }

        protected override void Cast()
        {
            Vector3 eye, dir;
            Aim(out eye, out dir);

            float distance = Mathf.Clamp(Cfg.EdwardHandsRange.Value, 3f, 60f);
            // A monster hit centres the grab on it; otherwise the hit point is pulled 0.2 back and
            // dropped to the floor.
            var aimed = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, eye, dir, distance, 0.6f);
            Vector3 centre = aimed.Npc != null ? aimed.Npc.transform.position
                                               : EdwardKit.Floor(aimed.Point - dir * 0.2f, casterPawn.transform);

            float radius = Mathf.Clamp(Cfg.EdwardHandsRadius.Value, 1f, 15f);
            float m = EdwardShared.Mult(casterPawn);
            // A quarter of the power gain is added to the hold time.
            float seconds = Mathf.Clamp(Cfg.EdwardHandsSeconds.Value, 0.5f, 30f) * EdwardShared.Longer(casterPawn, 0.25f);
            // Damage is scaled by the multiplier, while the count cap of 1 to 20 is not.
            int dmg = Mathf.RoundToInt(Mathf.Max(0, Cfg.EdwardHandsDamage.Value) * m);
            int count = Mathf.Clamp(Cfg.EdwardHandsMax.Value, 1, 20);

            var found = Combat.FindEnemies(centre, radius);
            // Nearest first, so the cap keeps the monsters closest to the aim point.
            found.Sort(delegate(YAPYAP.NpcBehaviour a, YAPYAP.NpcBehaviour b)
            {
                float da = (a.transform.position - centre).sqrMagnitude;
                float db = (b.transform.position - centre).sqrMagnitude;
                return da.CompareTo(db);
            });

            var caster = NetworkcasterIdentity;
            int taken = 0;
            foreach (var npc in found)
            {
                // Only successful holds count toward the cap; skipped monsters use no slot.
                if (taken >= count) break;
                if (npc == null || npc.IsKilled || Combat.IsProtectedNpc(npc)) continue;
                if (Combat.LockedDoorBetween(centre + Vector3.up, npc.CenterPosition)) continue;

                // The tag is per monster, and a hold that NpcHold.Add refuses gets no damage and
                // no effect.
                string tag = "EdwardHands" + npc.netId;
                if (!NpcHold.Add(npc, tag, seconds)) continue;

                // The grab hits with no force; the release hit after the hold uses force 2 upward,
                // so a held monster takes dmg twice.
                EdwardKit.HitNpc(npc, dmg, Vector3.up, 0, caster);
                var held = npc;
                EdwardKitLater.Run(seconds, delegate
                {
                    if (held != null && !held.IsKilled) EdwardKit.HitNpc(held, dmg, Vector3.up, 2f, caster);
                });
                Send(HandEffect, npc.transform.position, new Quaternion(npc.netId, seconds, 0, 0));
                taken++;
            }

            // The refund comes only after the loop, when no monster was held at all.
            if (taken == 0) { Refund("no monster near where you aimed"); return; }
            // The circle effect gets the search radius in x and 1.2 in y.
            Send(HandsEffect, centre, new Quaternion(radius, 1.2f, 0, 0));
            Plugin.Log.LogInfo(string.Format("Earth Hands grabbed {0} monster(s) for {1:0.0}s.", taken, seconds));
        }

        protected override bool Show(int code, Vector3 pos, Quaternion q)
        {
            if (code == HandsEffect)
            {
                Fx.PlaySound(CastSound, pos);
                EdwardFx.Circle(pos, q.x, q.y, EdwardFx.Blue);
                return true;
            }
            if (code != HandEffect) return false;
            // Each hand effect is built from the monster id sent in x and the hold seconds in y.
            EdwardFx.Hands(pos, EdwardKit.Id(q.x), q.y, Impact);
            return true;
        }
    }
}
