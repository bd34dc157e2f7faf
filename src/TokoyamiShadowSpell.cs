using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Dark Shadow.
    ///
    /// Tokoyami sending his shadow along the sight line up to the first obstacle,
    /// sweeping whatever it finds on the way. In the fight it is a shove with a black
    /// trail behind it.
    /// </summary>
    public class TokoyamiShadowSpell : HeroSpell
    {
        /// <summary>
        /// Send and OnFx pair on this code, so the two must stay equal.
        /// </summary>
        private const int ShadowLungeCode = Fx.TokoyamiShadowCode;

        protected override string Label { get { return "Dark Shadow"; } }

        protected override void Cast()
        {
            Vector3 eye, fwd;
            Aim(out eye, out fwd);
            Transform t = casterPawn.transform;
            Vector3 chest = t.position + Vector3.up * 1.2f;

            float range = Mathf.Clamp(Cfg.TokoyamiShadowRange.Value, 2f, 40f);
            float travel = Combat.FreeDistance(chest, fwd, range, 0.4f, t);

            // The shadow stops 0.2 m short of the obstacle, but always travels at least 1 m, even
            // when the obstacle is closer.
            Vector3 at = chest + fwd * Mathf.Max(1f, travel - 0.2f);

            // A fresh set for each cast.
            HeroUtil.Sweep(NetworkcasterIdentity,
                chest, at, 1f,
                Mathf.Max(0, Cfg.TokoyamiShadowEnemyDamage.Value),
                Mathf.Max(0, Cfg.TokoyamiShadowPlayerDamage.Value),
                Mathf.Max(0, Cfg.TokoyamiShadowPropDamage.Value),
                Mathf.Clamp(Cfg.TokoyamiShadowForce.Value, 0f, 40f),
                0.2f, new HashSet<Object>());

            // The caster's netId travels as a float, and clients turn it back into a pawn with
            // Named.
            Send(ShadowLungeCode, at, new Quaternion((float)casterPawn.netId, 0f, 0f, 0f));
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            // Returning false leaves other codes to be handled elsewhere.
            if (code != ShadowLungeCode) return false;
            Pawn caster = Named(q.x);
            if (caster != null) Fx.TokoyamiLunge(caster, pos, CastSound, Impact);
            return true;
        }
    }

    /// <summary>
    /// Shadow Grab.
    ///
    /// Tokoyami reaching a shadow out and taking whatever it finds: the monster under the
    /// crosshair is held in shadow for a few seconds, which buys a window to step away or
    /// to run, and takes damage when the hold ends.
    ///
    /// A monster that cannot be held cannot be grabbed, and the cast is refunded.
    /// </summary>
    public class TokoyamiGrabSpell : HeroSpell
    {
        private const int ShadowGrabCode = Fx.TokoyamiGrabCode;

        protected override string Label { get { return "Shadow Grab"; } }

        protected override void Cast()
        {
            Vector3 eye, fwd;
            Aim(out eye, out fwd);

            Combat.TargetHit target = Combat.CastForMonster(NetworkcasterIdentity, netIdentity,
                eye, fwd, Mathf.Clamp(Cfg.TokoyamiGrabRange.Value, 2f, 60f), 0.6f);

            YAPYAP.NpcBehaviour npc = target.Npc;
            float seconds = Mathf.Clamp(Cfg.TokoyamiGrabSeconds.Value, 0.5f, 30f);

            // Protected monsters are rejected before any hold is tried. The hold key carries the
            // monster's netId. Every failure refunds the cast.
            if (npc == null || npc.netIdentity == null || Combat.IsProtectedNpc(npc)
                || !NpcHold.Add(npc, "TokoyamiGrab" + npc.netId, seconds))
            {
                Refund("no monster that can be held under the crosshair");
                return;
            }

            Mirror.NetworkIdentity attacker = NetworkcasterIdentity;
            int dmg = Mathf.Max(0, Cfg.TokoyamiGrabEnemyDamage.Value);
            // Damage lands when the hold time ends, using the attacker and amount taken at cast
            // time.
            HeroKit.Later(seconds, delegate
            {
                // There is no damage if the monster was killed or destroyed meanwhile, or if the
                // amount is 0.
                if (npc != null && !npc.IsKilled && dmg > 0)
                    HeroKit.HitMonster(npc, dmg, Vector3.up, 1f, HeroUtil.Live(attacker), true);
            }, false);

            Send(ShadowGrabCode, HeroUtil.Center(npc),
                new Quaternion((float)npc.netId, seconds, (float)casterPawn.netId, 0f));
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code != ShadowGrabCode) return false;
            // The netId sent as a float is rounded back to an integer before lookup.
            Fx.TokoyamiGrab((uint)Mathf.RoundToInt(q.x), q.y, Named(q.z), pos, CastSound);
            return true;
        }
    }

    /// <summary>
    /// Black Ankh.
    ///
    /// Tokoyami wrapping himself in darkness: for a while the damage he takes is scaled
    /// down to a configured fraction.
    /// </summary>
    public class TokoyamiAnkhSpell : HeroSpell
    {
        private const int ShadowAnkhCode = Fx.TokoyamiAnkhCode;

        protected override string Label { get { return "Black Ankh"; } }

        protected override void Cast()
        {
            float seconds = Mathf.Clamp(Cfg.TokoyamiAnkhSeconds.Value, 1f, 120f);
            // The fraction is kept between 0 and 1: 0.25 means a quarter of the damage is taken.
            HeroKit.Guard(casterPawn, "TokoyamiAnkh",
                Mathf.Clamp01(Cfg.TokoyamiAnkhDamageTaken.Value), seconds);

            Send(ShadowAnkhCode, casterPawn.transform.position,
                new Quaternion((float)casterPawn.netId, seconds, 0f, 0f));
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code != ShadowAnkhCode) return false;
            Pawn caster = Named(q.x);
            if (caster != null) Fx.TokoyamiArmor(caster, q.y, CastSound);
            return true;
        }
    }
}
