/*
 * Runs three timed per-player effects: a server-side health boost, keyed infinite stamina, and a
 * grey look on other players. HealthBoost and GreyBodyFx each live on a new GameObject of their
 * own, tracked in a static per-pawn dictionary. A repeat call only pushes the end time later.
 * Update destroys the object when time runs out or the pawn dies, and OnDestroy undoes the effect.
 * StaminaBoost instead sits on the pawn itself and keeps one end time per key, switching infinite
 * stamina on for the first hold and off when none remain.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Raises a player's health for a while (server only). Any max health above the normal one is
    /// taken back when the boost ends.
    /// </summary>
    class HealthBoost : MonoBehaviour
    {
        /// <summary>
        /// One live boost per pawn. A destroyed entry compares equal to null under Unity's
        /// overloaded equality, which is why Begin also tests existing != null.
        /// </summary>
        static readonly Dictionary<Pawn, HealthBoost> Active = new Dictionary<Pawn, HealthBoost>();

        Pawn pawn;
        int bonus;
        /// <summary>
        /// Deadline in Time.time seconds.
        /// </summary>
        float until;

        public static void Begin(Pawn pawn, int health, float duration)
        {
            if (!NetworkServer.active || pawn == null || pawn.Hurtbox == null || pawn.IsDead) return;
            PawnHurtbox box = pawn.Hurtbox;

            // Already boosted: only extend it and top up.
            HealthBoost existing;
            // A repeat call adds no more bonus and ignores the new health value; it only extends
            // the deadline and heals to the current max.
            if (Active.TryGetValue(pawn, out existing) && existing != null)
            {
                existing.until = Mathf.Max(existing.until, Time.time + duration);
                if (box.Health < box.MaxHealth) box.SvSetHealth(box.MaxHealth);
                return;
            }

            HealthBoost boost = new GameObject("MOD_HealthBoost").AddComponent<HealthBoost>();
            boost.pawn = pawn;
            boost.until = Time.time + duration;
            // Only the amount above the current max becomes bonus. With max 100 and health 150,
            // bonus is 50, max becomes 150 and health is set to 150. With health 80, bonus is 0
            // and health is raised to at least 80 but never lowered.
            boost.bonus = Mathf.Max(0, health - box.MaxHealth);
            if (boost.bonus > 0) box.Network_maxHealth = box.MaxHealth + boost.bonus;
            box.SvSetHealth(Mathf.Max(box.Health, Mathf.Min(health, box.MaxHealth)));
            // A failing heal RPC is swallowed so the boost is still registered below.
            try { box.RpcOnHeal(); } catch (Exception) { }

            Active[pawn] = boost;
            Plugin.Log.LogInfo(string.Format("{0}'s health set to {1}/{2} for {3:0}s.", pawn.PlayerName, box.Health, box.MaxHealth, duration));
        }

        void Update()
        {
            if (!NetworkServer.active || pawn == null)
            {
                Destroy(gameObject);
                return;
            }
            // Destroying the object runs OnDestroy, which takes the bonus back.
            if (pawn.IsDead || Time.time >= until) Destroy(gameObject);
        }

        void Restore()
        {
            if (bonus <= 0 || pawn == null || pawn.Hurtbox == null || !NetworkServer.active) return;
            PawnHurtbox box = pawn.Hurtbox;
            // Takes back exactly what Begin added, floored at 1: max 150 with bonus 50 becomes
            // 100. Zeroing bonus keeps this from running twice.
            box.Network_maxHealth = Mathf.Max(1, box.MaxHealth - bonus);
            bonus = 0;
            if (!pawn.IsDead && box.Health > box.MaxHealth) box.SvSetHealth(box.MaxHealth);
        }

        void OnDestroy()
        {
            try { Restore(); }
            catch (Exception e) { Plugin.Log.LogWarning("Couldn't put max health back: " + e.Message); }

            HealthBoost current;
            // A newer boost for the same pawn may already own the entry, so only this object's own
            // entry is removed.
            if (pawn != null && Active.TryGetValue(pawn, out current) && current == this) Active.Remove(pawn);
        }
    }

    /// <summary>
    /// Infinite stamina for a while. Each key holds it until its own end time; it turns off when no
    /// key holds it any more.
    /// </summary>
    class StaminaBoost : MonoBehaviour
    {
        /// <summary>
        /// Key to end time. The two-argument Apply uses the empty string as its key.
        /// </summary>
        readonly Dictionary<string, float> holds = new Dictionary<string, float>();

        ControllerStaminaComponent stamina;
        bool on;

        public static void Apply(Pawn pawn, float duration)
        {
            Apply(pawn, duration, "");
        }

        public static void Apply(Pawn pawn, float duration, string key)
        {
            if (pawn == null) return;
            if (key == null) key = "";

            float end = Time.time + Mathf.Max(0f, duration);
            StaminaBoost boost = pawn.GetComponent<StaminaBoost>() ?? pawn.gameObject.AddComponent<StaminaBoost>();
            float held;
            // Only the empty key keeps the later end. A named key is overwritten even if that
            // shortens it: with a held end of 30 and a new end of 20, "" keeps 30 but "x" becomes
            // 20.
            if (key.Length == 0 && boost.holds.TryGetValue(key, out held)) end = Mathf.Max(held, end);
            boost.holds[key] = end;

            if (!boost.on)
            {
                boost.stamina = pawn.ControllerStateMachine != null && pawn.ControllerStateMachine.MoveJumpState != null
                    ? pawn.ControllerStateMachine.MoveJumpState.StaminaComponent : null;
                // With no stamina component, the holds are cleared and on stays false, so the next
                // Update finds no holds and disables the component.
                if (boost.stamina == null)
                {
                    Plugin.Log.LogWarning("Couldn't find your stamina to make it infinite.");
                    boost.holds.Clear();
                    return;
                }
                boost.Set(true);
            }
            // Update disables the component once all holds expire, so a new hold must switch it
            // back on.
            boost.enabled = true;
        }

        public static void Remove(Pawn pawn, string key)
        {
            StaminaBoost boost = pawn != null ? pawn.GetComponent<StaminaBoost>() : null;
            if (boost == null || key == null) return;
            boost.holds.Remove(key);
            // Removing the last key switches stamina off at once instead of waiting for Update.
            if (boost.holds.Count == 0) boost.Set(false);
        }

        void Set(bool value)
        {
            // Set calls SetInfiniteStamina only when the state actually changes.
            if (on == value) return;
            on = value;
            try
            {
                if (stamina != null) stamina.SetInfiniteStamina(value);
            }
            catch (Exception) { }
        }

        void Update()
        {
            if (holds.Count > 0)
            {
                float now = Time.time;
                // Expired keys are collected first because removing from a dictionary while
                // enumerating it throws.
                List<string> expired = null;
                foreach (KeyValuePair<string, float> hold in holds)
                {
                    if (now < hold.Value) continue;
                    if (expired == null) expired = new List<string>();
                    expired.Add(hold.Key);
                }
                if (expired != null)
                {
                    foreach (string key in expired) holds.Remove(key);
                }
            }
            if (holds.Count == 0)
            {
                Set(false);
                enabled = false;
            }
        }

        void OnDestroy()
        {
            Set(false);
        }
    }

    /// <summary>Shows another player in a flat grey for a while (not on the local player).</summary>
    class GreyBodyFx : MonoBehaviour
    {
        static readonly Dictionary<Pawn, GreyBodyFx> Active = new Dictionary<Pawn, GreyBodyFx>();

        Pawn pawn;
        Material material;
        float until;
        bool applied;

        public static void Apply(Pawn pawn, float duration)
        {
            // The local player is never greyed.
            if (pawn == null || pawn.isLocalPlayer || pawn.PawnMaterial == null) return;

            GreyBodyFx existing;
            if (Active.TryGetValue(pawn, out existing) && existing != null)
            {
                // A repeat call only extends the end time; the existing material is reused.
                existing.until = Mathf.Max(existing.until, Time.time + duration);
                return;
            }

            GreyBodyFx fx = new GameObject("MOD_GreyBody").AddComponent<GreyBodyFx>();
            fx.pawn = pawn;
            fx.until = Time.time + duration;
            fx.material = Fx.Solid(new Color(0.66f, 0.64f, 0.68f, 1f), 0.12f, false);
            try
            {
                pawn.PawnMaterial.SetOverrideMaterial(fx.material);
                fx.applied = true;
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Curse Mark: couldn't change the player's colour: " + e.Message);
            }
            Active[pawn] = fx;
        }

        void Update()
        {
            if (pawn == null || pawn.IsDead || Time.time >= until) Destroy(gameObject);
        }

        void OnDestroy()
        {
            try
            {
                // The override is reverted only if it was applied. The material is created per
                // effect, so it is destroyed here.
                if (applied && pawn != null && pawn.PawnMaterial != null) pawn.PawnMaterial.RevertOverrideMaterial(material);
            }
            catch (Exception) { }
            if (material != null) Destroy(material);

            GreyBodyFx current;
            if (pawn != null && Active.TryGetValue(pawn, out current) && current == this) Active.Remove(pawn);
        }
    }
}
