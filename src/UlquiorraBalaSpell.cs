/*
 * A spell fires a burst of aimed shots from a runner created on the server. The runner fires one
 * shot every interval until its count runs out, the caster dies or is gone, the server stops, or a
 * round starts or ends. Each shot casts along the caster's aim and schedules sphere damage at the
 * target point, delayed by the travel time at 60 units per second. It then sends an RPC that packs
 * the start point into a quaternion, and clients unpack it to play the shot effect.
 */
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Cero de la Bala: a burst of aimed charge shots — each one hits whatever it reaches.</summary>
    public class UlquiorraBalaSpell : Spell
    {
        private const SpellEffectType BalaEffect = (SpellEffectType)Fx.UlquiorraBalaCode;

        public override bool IsInstantCast
        {
            get
            {
                return true;
            }
        }

        protected override void Awake()
        {
            if (spellData == null)
            {
                // Fills in missing spell data before base.Awake runs.
                spellData = SpellDataStore.Get(this);
            }
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Clients run only the base activation; the runner and its damage exist only on the
            // server.
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }
            try
            {
                GameObject go = new GameObject("MOD_UlquiorraBala");
                UlquiorraBalaRunner r = go.AddComponent<UlquiorraBalaRunner>();
                // Shots are clamped to 1–20 and the interval to 0.05–1 s.
                r.Init(this, casterPawn, NetworkcasterIdentity,
                    Mathf.Clamp(Cfg.UlquiorraBalaShots.Value, 1, 20),
                    Mathf.Clamp(Cfg.UlquiorraBalaEvery.Value, 0.05f, 1f));
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError("Bala failed: " + e);
            }
        }

        public void SendShot(Vector3 from, Vector3 to)
        {
            // The quaternion only carries the start point in x, y and z, with w set to 0; it isn't
            // used as a rotation.
            RpcPlayEffect(BalaEffect, to, new Quaternion(from.x, from.y, from.z, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == BalaEffect)
            {
                // Unpacks the start point that SendShot stored in the rotation.
                Vector3 from = new Vector3(rotation.x, rotation.y, rotation.z);
                Vector3 to = position;
                Fx.UlquiorraBala(from, to, (spellData != null ? spellData.impactEvent : default(EventReference)));
            }
            else
            {
                // Every other effect type goes to the base handler.
                base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
            }
        }
    }

    internal class UlquiorraBalaRunner : MonoBehaviour
    {
        private UlquiorraBalaSpell spell;
        private Pawn caster;
        private NetworkIdentity casterId;
        private int left;
        private float every;
        /// <summary>
        /// Absolute Time.time of the next shot.
        /// </summary>
        private float next;

        public void Init(UlquiorraBalaSpell spell, Pawn caster, NetworkIdentity id, int shots, float every)
        {
            this.spell = spell;
            this.caster = caster;
            this.casterId = id;
            this.left = shots;
            this.every = every;
            this.next = Time.time; // the first one goes off right away
            // Unsubscribed in OnDestroy, so a destroyed runner isn't called again.
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        private void Stop()
        {
            // The Unity null check skips a runner that has already been destroyed.
            if (this != null)
            {
                Destroy(gameObject);
            }
        }

        private void Update()
        {
            if (!NetworkServer.active || caster == null || caster.IsDead || left <= 0)
            {
                Destroy(gameObject);
                return;
            }
            if (Time.time < next)
            {
                return;
            }
            next = Time.time + every;
            // The count drops before the try block, so a shot that throws still uses up one of the
            // shots.
            left--;
            try
            {
                Vector3 origin;
                Vector3 dir;
                PokeAim.Get(caster, out origin, out dir);
                Combat.TargetHit hit = Combat.CastForTarget(casterId, (spell != null ? spell.netIdentity : null), origin, dir,
                    Mathf.Clamp(Cfg.UlquiorraBalaRange.Value, 3f, 80f), 0.4f);
                // On a miss, the end point is pulled back 0.2 along the aim.
                Vector3 dest = hit.Found ? hit.Point : hit.Point - dir * 0.2f;
                // The parity of the remaining count alternates the side. Example: with 5 shots,
                // left 4 gives +0.25 to the right, and left 3 gives −0.25.
                Vector3 from = OrihimeKit.Chest(caster) + dir * 0.5f + caster.transform.right * (left % 2 == 0 ? 0.25f : -0.25f);
                // Example: a 30 m shot applies its damage after 0.5 s.
                float delayed = Vector3.Distance(from, dest) / 60f; // matched to the effect

                // Copied into a local so that the delayed callback captures this value.
                NetworkIdentity id = casterId;
                OrihimeLater.Run(delayed, "Bala", delegate()
                {
                    OrihimeKit.StrikeAll(Combat.GatherSphere(id, dest, 0.8f, false), null, id, from,
                        Mathf.Max(0, Cfg.UlquiorraBalaEnemyDamage.Value),
                        Mathf.Max(0, Cfg.UlquiorraBalaPlayerDamage.Value),
                        Mathf.Max(0, Cfg.UlquiorraBalaPropDamage.Value),
                        8f);
                });
                if (spell != null)
                {
                    spell.SendShot(from, dest);
                }
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogWarning("Bala: a shot failed (" + e.Message + ").");
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }
}
