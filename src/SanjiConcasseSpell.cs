/*
 * Concasse, a leaping heel drop. The host moves the landing point forward along the flat aim,
 * drops it onto the floor and tells clients where the caster lands. A timed callback then damages
 * everything in the radius and holds nearby monsters in place. The caster's client moves its pawn
 * to the landing point, and every client plays the heel effect.
 */
using System.Linq;
using BepInEx;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    public class SanjiConcasseSpell : SanjiKitSpell
    {
        private const int ConcasseCode = Fx.SanjiConcasseCode;

        protected override string Label => "Concasse";

        protected override void Cast()
        {
            Vector3 from = casterPawn.transform.position;
            Vector3 forward = SanjiKit.FlatAim(casterPawn);
            // The leap is capped at 12 units. The floor search starts one unit above that point
            // and looks down 4.
            Vector3 end = SanjiKit.ReachAlong(
                from, forward,
                Mathf.Clamp(Cfg.SanjiConcasseLeap.Value, 0f, 12f),
                casterPawn.transform);
            end = Combat.FloorBelow(end + Vector3.up, casterPawn.transform, 4f);

            float radius = Mathf.Clamp(Cfg.SanjiConcasseRadius.Value, 0.5f, 12f);
            float stun = Mathf.Clamp(Cfg.SanjiConcasseStunSeconds.Value, 0f, 15f);
            NetworkIdentity caster = NetworkcasterIdentity;
            Transform root = casterPawn.transform;

            casterPawn.NotifyTeleported();
            // x carries the caster's net id and y the radius for the clients' effect.
            Send(ConcasseCode, end, new Quaternion(casterPawn.netId, radius, 0f, 0f));

            SanjiKitRepeat.Run("SanjiConcasse", 0.4f, 1f, 0f, delegate (int index)
            {
                Vector3 hit = end + Vector3.up * 0.5f;
                int victims = SanjiKit.Burst(caster, hit, radius,
                    Mathf.Max(0, Cfg.SanjiConcasseEnemyDamage.Value),
                    Mathf.Max(0, Cfg.SanjiConcassePlayerDamage.Value),
                    Mathf.Max(0, Cfg.SanjiConcassePropDamage.Value), 6f, 0.6f, null);

                int stunned = 0;
                if (stun > 0f)
                {
                    foreach (NpcBehaviour npc in Combat.FindEnemies(hit, radius))
                    {
                        if (npc == null || npc.IsKilled || Combat.IsProtectedNpc(npc)
                            || Combat.BlockedByWall(hit, npc.CenterPosition, root, npc.transform))
                        {
                            continue;
                        }

                        // Only holds that NpcHold accepts are counted. Protected monsters and
                        // those behind walls are skipped before this.
                        if (NpcHold.Add(npc, "SanjiConcasse", stun))
                        {
                            stunned++;
                        }
                    }
                }

                Plugin.Log.LogInfo("Concasse: " + victims + " hit(s), " + stunned + " stunned.");
                return false;
            }, null);
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != ConcasseCode)
            {
                return false;
            }

            Pawn pawn = CasterNamed(data.x);
            if (pawn != null && pawn.isLocalPlayer)
            {
                Vector3 from = pawn.transform.position;
                // Only the local caster is moved, and only when more than about 0.7 units away
                // (0.5 squared). Speed covers the gap in 0.35 s but never drops below 4: 7 units
                // gives 20, 1 unit gives 4.
                if ((from - position).sqrMagnitude > 0.5f)
                {
                    SanjiKitMover.Begin(pawn, position + Vector3.up * 0.1f,
                        Mathf.Max(4f, Vector3.Distance(from, position) / 0.35f), 0.5f);
                }
            }

            new GameObject("MOD_SanjiConcasseFx").AddComponent<SanjiHeelFx>().Init(pawn, position, data.y, Impact);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }
}
