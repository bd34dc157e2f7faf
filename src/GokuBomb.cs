/*
 * Runs Spirit Bomb. The cast spawns a GokuBombRunner and sends a charge effect carrying the
 * wind-up, radius and caster netId. When the charge time is up, the runner aims from the caster's
 * head, picks an impact point, and schedules the ball's damage after the flight time. It then
 * sends a throw effect with the hand point and a packed flight-time and radius value. The runner
 * also ends without throwing if the caster dies, the server stops, or a round starts or ends.
 */
using System;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    public class GokuSpiritBombSpell : GokuKitSpell
    {
        internal const int GokuBombFx = Fx.GokuBombChargeCode;
        internal const int GokuBombAt = Fx.GokuBombThrowCode;

        protected override string Label { get { return "Spirit Bomb"; } }

        protected override void Cast()
        {
            float wind = Mathf.Clamp(Cfg.GokuSpiritBombChargeSeconds.Value, 0.5f, 15f);
            float radius = Mathf.Clamp(Cfg.GokuSpiritBombRadius.Value, 1f, 20f);
            GameObject host = new GameObject("MOD_GokuBomb");
            host.AddComponent<GokuBombRunner>().Init(this, casterPawn, NetworkcasterIdentity,
                wind, radius);
            Send(GokuBombFx, casterPawn.transform.position,
                new Quaternion(wind, radius, casterPawn.netId, 0f));
            Plugin.Log.LogInfo(string.Format("Spirit Bomb gathering for {0:0.#}s.", wind));
        }

        protected override bool Effect(int code, Vector3 position, Quaternion q)
        {
            if (code == GokuBombFx)
            {
                // q.z holds the caster netId, which Named resolves to a pawn; x and y are the
                // wind-up and radius.
                GokuFx.BombCharge(Named(q.z), q.x, q.y);
                return true;
            }
            if (code == GokuBombAt)
            {
                // Splits w back into its thousands part and the remainder. For w = 4002.5 these
                // are 4 and 2.5.
                float travel = Mathf.Floor(q.w / 1000f);
                float radius = q.w - travel * 1000f;
                GokuFx.BombThrow(new Vector3(q.x, q.y, q.z), position, radius,
                    Mathf.Max(1f, travel), Impact);
                return true;
            }
            return false;
        }
    }

    class GokuBombRunner : MonoBehaviour
    {
        GokuSpiritBombSpell spell;
        Pawn caster;
        NetworkIdentity casterId;
        float throwAt;
        float radius;

        public void Init(GokuSpiritBombSpell spell, Pawn caster, NetworkIdentity casterId,
            float charge, float radius)
        {
            this.spell = spell;
            this.caster = caster;
            this.casterId = casterId;
            this.radius = radius;
            throwAt = Time.time + charge;
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        void Stop()
        {
            if (this != null)
            {
                Destroy(gameObject);
            }
        }

        void Update()
        {
            // A dead or missing caster cancels the bomb before it is thrown.
            if (!NetworkServer.active || caster == null || caster.IsDead)
            {
                Destroy(gameObject);
                return;
            }
            if (Time.time < throwAt)
            {
                return;
            }
            try
            {
                Vector3 head;
                Vector3 dir;
                PokeAim.Get(caster, out head, out dir);
                // The ball is held over the head rather than in front of it, because by now
                // it's as big as several heads.
                Vector3 hand = caster.transform.position + Vector3.up * (2.6f + radius * 0.25f);
                Combat.TargetHit was = Combat.CastForTarget(casterId,
                    spell != null ? spell.netIdentity : null, head, dir,
                    Mathf.Clamp(Cfg.GokuSpiritBombRange.Value, 5f, 100f), 0.6f);
                // With no target found, the end point is pulled back 0.5 m along the aim.
                Vector3 at = was.Found ? was.Point : was.Point - dir * 0.5f;
                // Flight time is the distance divided by the clamped speed, kept between 0.2 and 9
                // s. 30 m at speed 10 gives 3 s.
                float travel = Mathf.Clamp(Vector3.Distance(hand, at)
                    / Mathf.Clamp(Cfg.GokuSpiritBombSpeed.Value, 2f, 60f), 0.2f, 9f);
                // The closure captures these locals rather than the runner, which is destroyed at
                // the end of this Update before the delayed hit runs.
                Pawn c = caster;
                NetworkIdentity id = casterId;
                float r = radius;
                GokuKit.Later(travel, () =>
                {
                    // Player and enemy damage pass through Scaled with the "Goku" key, so an
                    // active Kaio-ken boost applies.
                    int hit = GokuKit.HitBall(id, at, r,
                        GokuKit.Scaled(Mathf.Max(0, Cfg.GokuSpiritBombEnemyDamage.Value), c, "Goku"),
                        GokuKit.Scaled(Mathf.Max(0, Cfg.GokuSpiritBombPlayerDamage.Value), c, "Goku"),
                        Mathf.Max(0, Cfg.GokuSpiritBombPropDamage.Value), 14f, 0.5f);
                    Plugin.Log.LogInfo(string.Format("Spirit Bomb hit {0} thing(s).", hit));
                });
                if (spell != null)
                {
                    spell.Send(GokuSpiritBombSpell.GokuBombAt, at,
                        new Quaternion(hand.x, hand.y, hand.z, travel + Mathf.Round(radius) * 1000f));
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Spirit Bomb throw failed: " + e);
            }
            // The runner is removed after one throw attempt, whether it succeeded or threw.
            Destroy(gameObject);
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }
}
