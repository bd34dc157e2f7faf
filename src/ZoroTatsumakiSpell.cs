/*
 * Tatsumaki's cast and its client effect. Cast gathers everything in a sphere around the caster,
 * skips targets behind walls, strikes each one with a spinning upward force and queues a delayed
 * hold for each NPC it hits. Send then passes the radius to clients, where Show, matched on its
 * own code, builds the twister effect and plays the cast sound.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Tatsumaki. A whirlwind around Zoro - everything in it is thrown up in a
    /// spin, and enemies are held in place shortly after.</summary>
    public class ZoroTatsumakiSpell : SanjiKitSpell
    {
        private const int Tatsumaki = Fx.ZoroTatsumakiCode;

        protected override string Label { get { return "Tatsumaki"; } }

        protected override void Cast()
        {
            // The centre sits 0.8 above the feet, and the same point is used for the wall checks.
            Vector3 center = casterPawn.transform.position + Vector3.up * 0.8f;
            float radius = Mathf.Clamp(Cfg.ZoroTatsumakiRadius.Value, 1f, 15f);
            float lift = Mathf.Clamp(Cfg.ZoroTatsumakiLift.Value, 0f, 80f);
            float stun = Mathf.Clamp(Cfg.ZoroTatsumakiStunSeconds.Value, 0f, 10f);
            int hits = 0;

            foreach (var v in Combat.GatherSphere(NetworkcasterIdentity, center, radius, Combat.BreakValuables))
            {
                if (Combat.BlockedByWall(center, v.Point, casterPawn.transform, v.Root)) continue;

                // Spinning: sideways and up, not straight off the ground.
                Vector3 sideways = Vector3.Cross(Vector3.up, SanjiKit.Flat(v.Point - center));
                // sideways is perpendicular to up and to the flat offset, so the push goes around
                // the caster; the sum is normalized, so force gives only a direction.
                Vector3 force = (Vector3.up * 1.6f + sideways * 0.6f).normalized;
                if (!Combat.Strike(v, NetworkcasterIdentity, force,
                    Mathf.Max(0, Cfg.ZoroTatsumakiEnemyDamage.Value),
                    Mathf.Max(0, Cfg.ZoroTatsumakiPlayerDamage.Value),
                    Mathf.Max(0, Cfg.ZoroTatsumakiPropDamage.Value), lift)) continue;

                // Only targets the strike accepted are counted, and an NPC stun also needs a stun
                // time above 0.
                hits++;
                if (v.Npc == null || stun <= 0f || v.Npc.IsKilled || Combat.IsProtectedNpc(v.Npc)) continue;

                // Held in place a moment after the throw.
                NpcBehaviour npc = v.Npc;
                // The callback returns false, so the hold is applied once.
                SanjiKitRepeat.Run("ZoroTatsumakiLand", 0.6f, 1f, 0f, i =>
                {
                    if (npc != null && !npc.IsKilled) NpcHold.Add(npc, "ZoroTatsumaki", stun);
                    return false;
                });
            }

            Send(Tatsumaki, casterPawn.transform.position, new Quaternion(radius, 0f, 0f, 0f));
            Plugin.Log.LogInfo($"Tatsumaki: {hits} hit(s).");
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != Tatsumaki) return false;
            new GameObject("MOD_ZoroTatsumakiFx").AddComponent<ZoroTwisterFx>().Init(position, data.x);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }
}
