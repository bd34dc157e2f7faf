using System;
using UnityEngine;
using Mirror;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Jujutsu Sensei: Exploding Blood — spits her blood at the target, where it
    /// detonates and burns whatever it splashed; Demon Kick — throws her leg at everything around
    /// her, sending it flying; Shrink — makes her own body small and light, and snaps back; Purifying
    /// Flame — lets a friend borrow her flame, healing them and quickening them; Awakened Form —
    /// sheds the restraint, worth more power and less to hurt her, and burns what is around her.
    /// </summary>
    public class NezukoBloodSpell : DemonSlayerSpell
    {
        private const int Code = Fx.NezukoBloodCode;

        protected override string Label { get { return "Exploding Blood"; } }

        protected override void Cast()
        {
            PokeAim.Get(casterPawn, out Vector3 eye, out Vector3 forward);
            Combat.TargetHit aim = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, eye, forward,
                Mathf.Clamp(Cfg.NezukoBloodRange.Value, 3f, 80f), 0.5f);
            // When nothing is hit, the burst sits 0.3m back along the aim from the end point.
            Vector3 aimed = aim.Found ? aim.Point : aim.Point - forward * 0.3f;
            Vector3 from = Tip(eye);
            // The blood travels at 18 m/s, held to 0.08..3s: a 9m shot lands after 0.5s, and
            // anything past 54m after 3s.
            float delay = Mathf.Clamp(Vector3.Distance(from, aimed) / 18f, 0.08f, 3f);
            float radius = Mathf.Clamp(Cfg.NezukoBloodRadius.Value, 0.5f, 10f);
            // The runner deals the damage on the server. The Send only drives the visuals on
            // clients.
            new GameObject("MOD_NezukoBlood").AddComponent<NezukoBloodRunner>()
                .Init(NetworkcasterIdentity, aimed, delay, radius);
            // w carries delay and radius packed by DemonSlayerShared.Pack. Show unpacks them in the same order
            // with DemonSlayerShared.Unpack.
            Send(Code, aimed, new Quaternion(from.x, from.y, from.z, DemonSlayerShared.Pack(delay, radius)));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != Code) { return false; }
            float delay, radius; DemonSlayerShared.Unpack(data.w, out delay, out radius);
            Vector3 start = PokeAim.StartPoint(this, new Vector3(data.x, data.y, data.z));
            new GameObject("MOD_NezukoBloodFx").AddComponent<NezukoBloodFx>()
                .Init(start, position, delay, radius, Impact);
            Fx.PlaySound(CastSound, start);
            return true;
        }
    }

    /// <summary>The burst of the blood once it has landed.</summary>
    internal class NezukoBloodRunner : MonoBehaviour
    {
        private NetworkIdentity caster;
        private Vector3 point;
        private float at;
        private float radius;

        public void Init(NetworkIdentity caster, Vector3 point, float delay, float radius)
        {
            this.caster = caster;
            this.point = point;
            this.radius = radius;
            // Fires once, delay seconds after Init, then destroys itself whether or not the burst
            // threw.
            at = Time.time + delay;
            // Round start or end removes a burst still waiting. OnDestroy unsubscribes both
            // handlers.
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        /// <summary>
        /// The Unity null check skips a call arriving after the object is already destroyed.
        /// </summary>
        private void Stop() { if (this != null) { Destroy(gameObject); } }

        private void Update()
        {
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            if (Time.time < at) { return; }
            try
            {
                foreach (Combat.Victim v in Combat.GatherSphere(caster, point, radius, Combat.BreakValuables))
                {
                    // The push is tilted up by half a unit before normalising, so victims are
                    // lifted as well as thrown outward.
                    Vector3 outward = (v.Point - point + Vector3.up * 0.5f).normalized;
                    Combat.Strike(v, caster, outward,
                        Mathf.Max(0, Cfg.NezukoBloodEnemyDamage.Value), Mathf.Max(0, Cfg.NezukoBloodPlayerDamage.Value),
                        Mathf.Max(0, Cfg.NezukoBloodPropDamage.Value), 10f);
                    // Burn goes only on NPCs still alive after the hit, and its duration is held
                    // to 0..60s.
                    if (v.Npc != null && !v.Npc.IsKilled)
                    {
                        DemonSlayerDot.Add(v.Npc, "NezukoBurn", Cfg.NezukoBloodBurnPerSecond.Value,
                            Mathf.Clamp(Cfg.NezukoBloodBurnSeconds.Value, 0f, 60f), caster, 1);
                    }
                }
            }
            catch (System.Exception ex) { Plugin.Log.LogWarning("Exploding Blood: the burst failed (" + ex.Message + ")."); }
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }
}
