/*
 * Aratame works outward from the caster's position within a clamped radius: it heals living
 * players, holds monsters through NpcHold and force-unlocks locked doors that are not frozen and
 * need no key. Each affected target gets a Reform effect, and the whole area gets one Aratame
 * effect. OnFx turns those codes back into sound and visuals, and the totals are logged.
 */
using System;
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>
    /// Aratame: every living player within the radius is healed, monsters within it are held in
    /// place for a while, and locked doors within it that need no key are unlocked.
    /// </summary>
    public class UraharaAratameSpell : SoulReaperSpell
    {
        protected override string Label => "Aratame";

        protected override void Cast()
        {
            YAPYAP.Pawn pawn = casterPawn;
            Vector3 point = pawn.transform.position;
            // The radius is clamped to 2–40 and compared as a square to avoid a square root; with
            // radius 10, a player 10.5 m away gives 110.25 > 100 and is skipped.
            float radius = Mathf.Clamp(Cfg.UraharaAratameRadius.Value, 2f, 40f);
            int heal = Mathf.Max(0, Cfg.UraharaAratameHeal.Value);
            int gathered = 0;

            foreach (YAPYAP.Pawn mate in ShadowHelpers.Players())
            {
                if (mate == null || mate.IsDead) continue;
                if ((mate.transform.position - point).sqrMagnitude > radius * radius) continue;
                SoulReaperShared.Heal(mate, heal);
                gathered++;
                // The Quaternion's y is 0 here, 1 for monsters and 2 for doors; OnFx rounds q.y to
                // tell the three kinds of Reform effect apart.
                Send(Fx.UraharaReformCode, mate.transform.position, new Quaternion((float)mate.netId, 0f, 0f, 0f));
            }

            float hold = Mathf.Clamp(Cfg.UraharaAratameHoldSeconds.Value, 0f, 20f);
            int held = 0;
            // A hold of 0.1 s or less skips the monster pass entirely, so held stays 0.
            if (hold > 0.1f)
            {
                foreach (YAPYAP.NpcBehaviour npc in Combat.FindEnemies(point, radius))
                {
                    if (!NpcHold.Add(npc, "UraharaAratame", hold)) continue;
                    held++;
                    // Every monster is held, but only the first six get an effect.
                    if (held <= 6) Send(Fx.UraharaReformCode, npc.transform.position,
                        new Quaternion(0f, 1f, 0f, 0f));
                }
            }

            int unlocked = 0;
            if (Cfg.UraharaAratameUnlocks.Value)
            {
                YAPYAP.LockableDoor[] doors = UnityEngine.Object.FindObjectsByType<YAPYAP.LockableDoor>(
                    FindObjectsSortMode.None);
                foreach (YAPYAP.LockableDoor door in doors)
                {
                    if (door == null || !door.IsLocked || door.Frozen) continue;
                    if (door.lockState.needsKey) continue; // a key is the sanctioned way through
                    if ((door.transform.position - point).sqrMagnitude > radius * radius) continue;
                    // Each door has its own try block, so one failure is logged and the rest are
                    // still tried; unlocked counts only successes.
                    try
                    {
                        door.ServerForceUnlock();
                        unlocked++;
                        Send(Fx.UraharaReformCode, door.transform.position + Vector3.up,
                            new Quaternion(0f, 2f, 0f, 0f));
                    }
                    catch (Exception e)
                    {
                        Plugin.Log.LogWarning("Aratame: a door couldn't be unlocked (" + e.Message + ").");
                    }
                }
            }

            // q.x carries the radius, which OnFx passes on as the area's size.
            Send(Fx.UraharaAratameCode, point, new Quaternion(radius, (float)pawn.netId, 0f, 0f));
            Plugin.Log.LogInfo("Aratame: healed " + gathered + " player(s), held " + held +
                               " monster(s), unlocked " + unlocked + " door(s).");
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code == Fx.UraharaAratameCode)
            {
                Fx.PlaySound(CastSound, pos);
                Fx.UraharaAratame(pos, q.x);
                return true;
            }
            if (code == Fx.UraharaReformCode) { Fx.UraharaReform(pos, Mathf.RoundToInt(q.y)); return true; }
            // Codes this spell doesn't own return false.
            return false;
        }
    }
}
