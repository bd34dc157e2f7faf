using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // A health boost, for a while: the pawn's maximum raised where the new
    // health is above it, the health filled, and the game's heal effect
    // fired; the maximum is put back when the time is out or the pawn dies.
    // One boost per pawn: a new one extends the old and refills the health.
    internal class HealthBoost : MonoBehaviour
    {
        static readonly Dictionary<Pawn, HealthBoost> Active = new Dictionary<Pawn, HealthBoost>();

        Pawn pawn;
        int bonus;
        float until;

        // Started on the host only.
        public static void Begin(Pawn pawn, int health, float duration)
        {
            if (!NetworkServer.active || pawn == null || pawn.Hurtbox == null || pawn.IsDead) return;
            PawnHurtbox box = pawn.Hurtbox;
            HealthBoost existing;
            if (Active.TryGetValue(pawn, out existing) && existing != null)
            {
                // Extending never shortens, and the bonus taken at the start is kept as it was.
                existing.until = Mathf.Max(existing.until, Time.time + duration);
                // Refills to the current maximum, not to the health asked for by the new boost.
                if (box.Health < box.MaxHealth) box.SvSetHealth(box.MaxHealth);
                return;
            }
            HealthBoost boost = new GameObject("MOD_HealthBoost").AddComponent<HealthBoost>();
            boost.pawn = pawn;
            boost.until = Time.time + duration;
            // e.g. a maximum of 100 and health 150 give a bonus of 50 and a maximum of 150; health
            // 80 gives no bonus.
            boost.bonus = Mathf.Max(0, health - box.MaxHealth);
            if (boost.bonus > 0) box.Network_maxHealth = box.MaxHealth + boost.bonus;
            // Never lowers the health; e.g. health 90, asked 80 and maximum 100 keeps 90.
            box.SvSetHealth(Mathf.Max(box.Health, Mathf.Min(health, box.MaxHealth)));
            // The game's own heal effect.
            try { box.RpcOnHeal(); } catch (System.Exception) { }
            Active[pawn] = boost;
            Plugin.Log.LogInfo(pawn.PlayerName + "'s health set to " + box.Health + "/" + box.MaxHealth + " for " + duration.ToString("0") + "s.");
        }

        void Update()
        {
            // Also ends when the host stops or the pawn is gone, with Restore then doing nothing.
            if (!NetworkServer.active || pawn == null) { Destroy(gameObject); return; }
            // Ends when the time is out or the pawn dies.
            if (pawn.IsDead || Time.time >= until) Destroy(gameObject);
        }

        void Restore()
        {
            if (bonus <= 0 || pawn == null || pawn.Hurtbox == null || !NetworkServer.active) return;
            PawnHurtbox box = pawn.Hurtbox;
            // Subtracts the bonus rather than storing the old maximum, so changes made meanwhile
            // are kept; floored at 1.
            box.Network_maxHealth = Mathf.Max(1, box.MaxHealth - bonus);
            bonus = 0;
            // Lowering the maximum doesn't clamp the health, so it is
            // clamped here.
            if (!pawn.IsDead && box.Health > box.MaxHealth) box.SvSetHealth(box.MaxHealth);
        }

        void OnDestroy()
        {
            try { Restore(); } catch (System.Exception e) { Plugin.Log.LogWarning("Couldn't put max health back: " + e.Message); }
            HealthBoost mine;
            // Removed only if the entry is still this boost.
            if (pawn != null && Active.TryGetValue(pawn, out mine) && mine == this) Active.Remove(pawn);
        }
    }
}
