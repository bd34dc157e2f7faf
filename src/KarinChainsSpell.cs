using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Karin's Adamantine Sealing Chains.
    //   • Instant cast.
    //   • Grabs the nearest monsters in range, optionally only those in line of
    //     sight, up to a configured number. It can deal some damage as it grabs them.
    //   • While held, a monster is frozen in place by NpcHold.
    //   • The chains release when the hold time runs out or the round starts or ends.
    //   • If nothing was caught, the charge is returned.
    public class KarinChainsSpell : Spell
    {
        private const int ChainsFx = Fx.KarinChainsBurstCode;
        private const int HoldFx = Fx.KarinChainCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server resolves targets and holds. Clients return here after the base
            // activation.
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                float radius = Mathf.Clamp(Cfg.KarinChainsRadius.Value, 1f, 60f);
                float seconds = Mathf.Clamp(Cfg.KarinChainsSeconds.Value, 0.5f, 60f);

                int maxTargets = Mathf.Clamp(Cfg.KarinChainsMaxTargets.Value, 1, 32);
                Vector3 me = casterPawn.transform.position;
                // Sight checks start from a point 1.2 above the caster's feet, not from the
                // ground.
                Vector3 eye = me + Vector3.up * 1.2f;

                var targets = new List<NpcBehaviour>();
                foreach (NpcBehaviour npc in Combat.FindEnemies(me, radius))
                {
                    // A monster without a netIdentity can't be named in the per-monster effect,
                    // which sends its netId.
                    if (npc == null || npc.netIdentity == null || Combat.IsProtectedNpc(npc)) continue;
                    if (Cfg.KarinChainsNeedSight.Value &&
                        Combat.BlockedByWall(eye, npc.CenterPosition, casterPawn.transform, npc.transform))
                        continue;
                    targets.Add(npc);
                }

                // Closest first if the cap matters.
                targets.Sort((a, b) => (a.transform.position - me).sqrMagnitude
                    .CompareTo((b.transform.position - me).sqrMagnitude));
                if (targets.Count > maxTargets) targets.RemoveRange(maxTargets, targets.Count - maxTargets);

                // Every cast gets its own key, so each cast's holds can be released without
                // touching other casts' holds.
                string key = KarinChainsRunner.NewKey();
                int dmg = Mathf.Max(0, Cfg.KarinChainsDamage.Value);

                var held = new List<NpcBehaviour>();
                foreach (NpcBehaviour npc in targets)
                {
                    // Add can refuse a monster. Refused ones are not damaged and do not count
                    // toward keeping the charge.
                    if (!NpcHold.Add(npc, key, seconds)) continue;
                    held.Add(npc);
                    if (dmg > 0)
                    {
                        Vector3 away = npc.transform.position - me;
                        away.y = 0f;
                        npc.CollisionHitThisFrame = false;
                        // A monster straight above or below the caster has no horizontal offset.
                        // Forward is used so a zero vector is never normalized.
                        Combat.HitNpc(npc, dmg, away.sqrMagnitude > 0.0001f ? away.normalized : Vector3.forward,
                            0f, NetworkcasterIdentity);
                    }
                }

                // The charge given back is chargePerCast, or at least 1, capped at MaxCharges. No
                // runner exists yet, so there is nothing to release.
                if (held.Count == 0)
                {
                    // Nothing there — don't waste the charge.
                    SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                    Plugin.Log.LogInfo("Adamantine Sealing Chains: no monster nearby, charge returned.");
                    return;
                }

                var go = new GameObject("MOD_KarinChains");
                var runner = go.AddComponent<KarinChainsRunner>();
                runner.Init(key, seconds);

                // One burst around the caster, then one chain per held monster.
                RpcPlayEffect((SpellEffectType)ChainsFx, me,
                    new Quaternion(casterPawn.netId, radius, 0f, 0f));

                foreach (NpcBehaviour t in held)
                {
                    // x is the caster's netId, y is the held monster's netId (rounded back to uint
                    // on receipt), z is the hold length.
                    RpcPlayEffect((SpellEffectType)HoldFx, t.CenterPosition,
                        new Quaternion(casterPawn.netId, t.netId, seconds, 0f));
                }

                Plugin.Log.LogInfo(string.Format("Adamantine Sealing Chains: holding {0} monster(s) for {1:0.#}s.", held.Count, seconds));
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError("Adamantine Sealing Chains failed: " + e);
            }
        }

        /// <summary>
        /// This runs on every client. Codes it doesn't own fall through to the base effects.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == (SpellEffectType)ChainsFx)
            {
                Fx.KarinChainsBurst(position, rotation.y,
                    spellData != null ? spellData.impactEvent : new EventReference());
                return;
            }
            if (effectType == (SpellEffectType)HoldFx)
            {
                Pawn caster = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                Fx.KarinChain(Who.Named(rotation.x, caster), position, (uint)Mathf.RoundToInt(rotation.y), rotation.z);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// Lives on the server for the length of the hold. Every monster has already been
    /// frozen by <see cref="NpcHold"/>. It outlives the caster so the monster always
    /// goes free, and it releases its holds when the window ends or the round starts or ends.
    /// </summary>
    internal class KarinChainsRunner : MonoBehaviour
    {
        /// <summary>
        /// The counter is static and shared by all casts: keys run "KarinChains#1", "#2", and so
        /// on.
        /// </summary>
        private static int counter;
        private string key;
        private float until;

        public static string NewKey() { counter++; return "KarinChains#" + counter; }

        public void Init(string key, float seconds)
        {
            this.key = key;
            // With a 5 s hold cast at t = 10, the runner ends at 15.5.
            until = Time.time + seconds + 0.5f; // a beat longer than the chains need
            // These are static events, so OnDestroy must unsubscribe. Otherwise they keep calling
            // a destroyed runner.
            RoundEvents.Started += End;
            RoundEvents.Ended += End;
        }

        private void End()
        {
            // This uses Unity's null check, so a runner that is already destroyed is not destroyed
            // again.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            // The runner also ends when this machine stops being the server, so holds are still
            // released.
            if (!NetworkServer.active || Time.time >= until) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= End;
            RoundEvents.Ended -= End;
            // Only this window's holds go — a second cast has its own key.
            if (key != null) NpcHold.ReleaseKey(key);
        }
    }
}
