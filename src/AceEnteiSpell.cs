using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Great Flame Commandment: a sun grows over the caster's hand while it charges, then it is
    // thrown after the crosshair, blasts where it lands and leaves a burning area.
    public class AceEnteiSpell : AceSpell
    {
        // ToF 20505 — sun grows in his hand: caster, charge, _, _
        // ToF 20506 — sun flies: start x,y,z, (travel seconds + radius*10 * 100)
        protected override bool PlayAce(int code, Vector3 position, Quaternion data)
        {
            if (code == Fx.AceEnteiChargeCode)
            {
                Fx.AceSunGrow(Named(data.x), data.y);
                Sound(position);
                return true;
            }
            if (code == Fx.AceEnteiThrowCode)
            {
                // The hundreds over ten give the radius and the rest gives the travel seconds,
                // which stay under 100 because travel is capped at 8. For example, 3001.5 leaves
                // intro = 3 (radius) and r = 1.5 (travel).
                float intro = Mathf.Floor(data.w / 100f) / 10f;
                float r = data.w - Mathf.Floor(data.w / 100f) * 100f;
                Fx.AceFireball(this, new Vector3(data.x, data.y, data.z), position, r,
                               Mathf.Max(1f, intro), 2.4f, false);
                return true;
            }
            return false;
        }
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                float charge = Mathf.Clamp(Cfg.AceEnteiCharge.Value, 0.2f, 5);
                Pawn pawn = casterPawn;
                NetworkIdentity caster = NetworkcasterIdentity;
                // Pawn and caster are taken now, because the throw runs only after the charge
                // delay.
                Send(Fx.AceEnteiChargeCode, pawn.transform.position, new Quaternion(pawn.netId, charge, 0, 0));
                OnePieceLater.Run(charge, delegate { Throw(pawn, caster); });
            }
            catch (System.Exception e) { Plugin.Log.LogError("Great Flame Commandment failed: " + e); }
        }
        void Throw(Pawn pawn, NetworkIdentity caster)
        {
            if (pawn == null || pawn.IsDead) return;   // he died charging it; the sun is gone
            Vector3 eye, fwd;
            PokeAim.Get(pawn, out eye, out fwd);
            float range = Mathf.Clamp(Cfg.AceEnteiRange.Value, 3, 100);
            Combat.TargetHit hit = Combat.CastForTarget(caster, null, eye, fwd, range, 0.5f);
            // With nothing found, the sun lands 0.5 m short of the end of the ray.
            Vector3 target = hit.Found ? hit.Point : hit.Point - fwd * 0.5f;
            Vector3 start = pawn.transform.position + Vector3.up * 2.8f;   // above him, where it grew
            float speed = Mathf.Clamp(Cfg.AceEnteiSpeed.Value, 2, 80);
            // Travel time is distance over speed, kept within 0.1–8 s; 20 m at 10 m/s takes 2 s.
            float travel = Mathf.Clamp(Vector3.Distance(start, target) / speed, 0.1f, 8);
            float radius = Mathf.Clamp(Cfg.AceEnteiRadius.Value, 1, 15);
            DelayedBlast b = new GameObject("MOD_AceEntei").AddComponent<DelayedBlast>();
            b.Init(caster, target, travel, radius,
                   Mathf.Max(0, Cfg.AceEnteiEnemyDamage.Value), Mathf.Max(0, Cfg.AceEnteiPlayerDamage.Value),
                   Mathf.Max(0, Cfg.AceEnteiPropDamage.Value), 20f, "Great Flame Commandment");
            // right after the blast the area burns
            OnePieceLater.Run(travel + 0.05f, delegate { AceBurn.Area(this, target, radius, caster); });
            // Radius in tenths times 100 plus travel time: radius 3 and 1.5 s pack to 3001.5.
            Send(Fx.AceEnteiThrowCode, target, new Quaternion(start.x, start.y, start.z, travel + Mathf.Round(radius * 10) * 100));
        }
    }
}
