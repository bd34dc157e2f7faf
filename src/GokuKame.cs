/*
 * Runs the Kamehameha beam. The cast spawns a GokuKameRunner that waits out a charge time and then
 * fires. During the beam it re-aims from the caster every 0.15 s and damages along a line until
 * the beam time ends. One effect carries the timings, a packed range and width value, and the
 * caster netId to clients.
 */
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    public class GokuKamehamehaSpell : GokuKitSpell
    {
        const int GokuKameFx = Fx.GokuKameCode;

        protected override string Label { get { return "Kamehameha"; } }

        protected override void Cast()
        {
            float wind = Mathf.Clamp(Cfg.GokuKamehamehaChargeSeconds.Value, 0f, 5f);
            float burn = Mathf.Clamp(Cfg.GokuKamehamehaBeamSeconds.Value, 0.15f, 8f);
            float range = Mathf.Clamp(Cfg.GokuKamehamehaRange.Value, 3f, 80f);
            float width = Mathf.Clamp(Cfg.GokuKamehamehaWidth.Value, 0.2f, 4f);
            GameObject host = new GameObject("MOD_GokuKame");
            host.AddComponent<GokuKameRunner>().Init(casterPawn, NetworkcasterIdentity,
                wind, burn, range, width);
            Send(GokuKameFx, casterPawn.transform.position,
                new Quaternion(wind, burn, range + Mathf.Round(width * 10f) * 1000f,
                    casterPawn.netId));
        }

        protected override bool Effect(int code, Vector3 position, Quaternion q)
        {
            if (code != GokuKameFx)
            {
                return false;
            }
            // Takes floor(z/1000)/10 and the remainder. For 15040 these are 1.5 and 40.
            float range = Mathf.Floor(q.z / 1000f) / 10f;
            float width = q.z - Mathf.Floor(q.z / 1000f) * 1000f;
            GokuFx.Kamehameha(Named(q.w), q.x, q.y, width, Mathf.Max(0.2f, range), Impact);
            return true;
        }
    }

    class GokuKameRunner : MonoBehaviour
    {
        Pawn caster;
        NetworkIdentity casterId;
        float fireAt;
        float endAt;
        float range;
        float width;
        float next;

        public void Init(Pawn caster, NetworkIdentity casterId, float charge, float beam,
            float range, float width)
        {
            this.caster = caster;
            this.casterId = casterId;
            // The beam timeline runs from fireAt to endAt, and the first damage tick is due at
            // fireAt itself.
            fireAt = Time.time + charge;
            endAt = fireAt + beam;
            this.range = range;
            this.width = width;
            next = fireAt;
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
            // Ends on server stop, caster death or destruction, or once the beam time has passed.
            if (!NetworkServer.active || caster == null || caster.IsDead || Time.time > endAt)
            {
                Destroy(gameObject);
                return;
            }
            if (Time.time < next)
            {
                return;
            }
            // Ticks advance in fixed 0.15 s steps. A 1 s beam ticks at 0, 0.15 … 0.9 s, which is
            // seven ticks, and a late frame catches up one tick per frame.
            next += 0.15f;
            Vector3 head;
            Vector3 dir;
            PokeAim.Get(caster, out head, out dir);
            // The far point comes from BeamEnd with a probe of 0.4 × width and the caster's
            // transform.
            Vector3 stop = GokuKit.BeamEnd(head, dir, range, width * 0.4f, caster.transform);
            // Damage runs along a line starting 0.4 m ahead of the head, with half the width as
            // its radius.
            GokuKit.HitLine(casterId, head + dir * 0.4f, stop, width * 0.5f,
                GokuKit.Scaled(Mathf.Max(0, Cfg.GokuKamehamehaEnemyDamage.Value), caster, "Goku"),
                GokuKit.Scaled(Mathf.Max(0, Cfg.GokuKamehamehaPlayerDamage.Value), caster, "Goku"),
                Mathf.Max(0, Cfg.GokuKamehamehaPropDamage.Value), 4f);
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }
}
