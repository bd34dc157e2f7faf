/*
 * Tricks nearby monsters into attacking decoys of the caster. On the server the spell finds
 * monsters in range, keeps the nearest few, and hands them to a GenjutsuRunner. The runner spawns
 * one invulnerable decoy per monster, sets the monster's aggro on it, and reports each pair to
 * clients through SvIllusion. The runner renews the aggro until time runs out or no pair is left,
 * then removes its decoys when it is destroyed. If no decoy is made, the charge is refunded.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;
using Random = UnityEngine.Random;

namespace JujutsuWand
{
    /// <summary>
    /// Genjutsu: nearby monsters are deceived into fighting illusions of the caster instead of
    /// the player. With no monster nearby, the charge is returned.
    /// </summary>
    public class SasukeGenjutsuSpell : Spell
    {
        private const SpellEffectType IllusionEffect = (SpellEffectType)Fx.GenjutsuCode;

        public override bool IsInstantCast
        {
            get { return true; }
        }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
                return;

            try
            {
                // The search radius is at least 2.
                List<NpcBehaviour> enemies = Combat.FindEnemies(casterPawn.transform.position,
                    Mathf.Max(2f, Cfg.GenjutsuRadius.Value));
                Vector3 me = casterPawn.transform.position;
                // Monsters are sorted by squared distance, nearest first, so trimming keeps the
                // closest ones.
                enemies.Sort((a, b) => (a.transform.position - me).sqrMagnitude.CompareTo((b.transform.position - me).sqrMagnitude));
                // The list is cut to the configured maximum, which is at least 1. For example, 5
                // monsters with a maximum of 3 gives RemoveRange(3, 2).
                if (enemies.Count > Mathf.Max(1, Cfg.GenjutsuMaxIllusions.Value))
                    enemies.RemoveRange(Mathf.Max(1, Cfg.GenjutsuMaxIllusions.Value), enemies.Count - Mathf.Max(1, Cfg.GenjutsuMaxIllusions.Value));

                // Without monsters or without a decoy prefab, the runner is not started and got is
                // 0. The duration is clamped to between 2 and 120 seconds.
                int got = enemies.Count > 0 && GameParts.DecoyPrefab != null
                    ? GenjutsuRunner.Begin(this, casterPawn, NetworkcasterIdentity, enemies,
                    Mathf.Clamp(Cfg.GenjutsuDuration.Value, 2f, 120f))
                    : 0;

                if (got == 0)
                {
                    // The refund adds at least one charge and never goes past MaxCharges.
                    SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                    Plugin.Log.LogInfo("Genjutsu: no monsters nearby to trap, charge returned.");
                }
                else
                {
                    Plugin.Log.LogInfo("Genjutsu: " + got + " monster(s) are fighting illusions.");
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Genjutsu failed: " + ex);
            }
        }

        /// <summary>
        /// Called by the runner for each decoy made. x and y carry the decoy's and the monster's
        /// netIds as floats and z the duration.
        /// </summary>
        public void SvIllusion(Pawn decoy, NpcBehaviour npc, float duration)
        {
            RpcPlayEffect(IllusionEffect, decoy.transform.position,
                new Quaternion(decoy.netId, npc.netId, duration, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == IllusionEffect)
            {
                // The netIds are rounded back from floats before Fx.Illusion looks them up.
                Fx.Illusion((uint)Mathf.RoundToInt(rotation.x), (uint)Mathf.RoundToInt(rotation.y), rotation.z, position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// A server-side GameObject that holds the decoy and monster pairs for one cast and ties the
    /// decoys' lifetime to its own.
    /// </summary>
    internal class GenjutsuRunner : MonoBehaviour
    {
        private readonly List<Illusion> illusions = new List<Illusion>();
        private float until;
        /// <summary>
        /// nextLure starts at 0, so the first Update renews aggro at once.
        /// </summary>
        private float nextLure;

        private class Illusion
        {
            public Pawn Decoy;
            public NpcBehaviour Npc;
        }

        public static int Begin(SasukeGenjutsuSpell spell, Pawn caster, NetworkIdentity casterId,
            List<NpcBehaviour> enemies, float duration)
        {
            // This overload binds SvIllusion as the callback. The general one below accepts any
            // Spell and any show action.
            return Begin(spell, spell.SvIllusion, caster, casterId, enemies, duration);
        }

        public static int Begin(Spell spell, Action<Pawn, NpcBehaviour, float> show,
            Pawn caster, NetworkIdentity casterId, List<NpcBehaviour> enemies, float duration)
        {
            GenjutsuRunner runner = new GameObject("MOD_GenjutsuRunner").AddComponent<GenjutsuRunner>();
            runner.until = Time.time + duration;

            Vector3 origin = caster.transform.position;
            foreach (NpcBehaviour npc in enemies)
            {
                // Null or killed monsters are skipped and get no decoy.
                if (npc == null || npc.IsKilled) continue;
                Vector3 npos = npc.transform.position;

                // Place the decoy just beyond the monster, seen from the caster, a little to
                // either side.
                Vector3 toNpc = DomainHelpers.Flat(npos - origin);
                // side is horizontal and at right angles to the caster-to-monster line, scaled by
                // a random factor from -1 to 1. Because toNpc is not normalized, the combined
                // direction turns at most about 31 degrees (arctan 0.6) from straight behind the
                // monster. The decoy lands 2.6 units past the monster before it is put on the
                // floor.
                Vector3 side = Vector3.Cross(Vector3.up, toNpc) * Random.Range(-1f, 1f);
                Vector3 station;
                Decoys.OnFloor(npos + (toNpc + side * 0.6f).normalized * 2.6f, 2.5f, out station);

                // The decoy faces the monster, on the horizontal plane.
                Pawn decoy = Decoys.Spawn(station, Quaternion.LookRotation(DomainHelpers.Flat(npos - station)),
                    casterId, spell, 0f);
                // A failed spawn only skips this monster; the others still get decoys.
                if (decoy == null) continue;

                // Keep the decoy alive while it serves as bait.
                try
                {
                    // An invulnerability lock keeps the decoy from being killed by the monster it
                    // lures. Errors here are ignored so the pairing still happens.
                    if (decoy.Hurtbox != null) decoy.Hurtbox.SvIncreaseInvulnerableLocks();
                }
                catch (Exception) { }

                npc.OnAggro(decoy.netIdentity);
                runner.illusions.Add(new Illusion { Decoy = decoy, Npc = npc });
                show(decoy, npc, duration);
            }

            // With no pairs made, the runner destroys itself and the caller sees 0.
            if (runner.illusions.Count == 0) Destroy(runner.gameObject);
            return runner.illusions.Count;
        }

        private void Update()
        {
            // When time runs out or the server stops, Destroy leads to OnDestroy, which removes
            // the decoys.
            if (!NetworkServer.active || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            if (Time.time < nextLure) return;
            // Aggro is renewed every 0.6 seconds, so monsters keep targeting their decoys.
            nextLure = Time.time + 0.6f;

            try
            {
                int live = 0;
                foreach (var illusion in illusions)
                {
                    // A pair stops counting once either side is dead or gone.
                    if (illusion.Decoy == null || illusion.Decoy.IsDead || illusion.Npc == null || illusion.Npc.IsKilled)
                        continue;
                    illusion.Npc.OnAggro(illusion.Decoy.netIdentity);
                    live++;
                }
                // When every pair is gone, the runner ends early.
                if (live == 0) Destroy(gameObject);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Genjutsu failed: " + ex);
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            // Decoys are removed only on the server. Every Destroy path above ends here, so this
            // is where all cleanup happens.
            if (!NetworkServer.active) return;
            foreach (var illusion in illusions)
            {
                if (illusion.Decoy != null) Decoys.Remove(illusion.Decoy);
            }
            illusions.Clear();
        }
    }
}
