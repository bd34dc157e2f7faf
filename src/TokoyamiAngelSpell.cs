/*
 * Two Tokoyami spells pack their parameters into the four float slots of a Quaternion and send
 * them under an effect code. Each OnFx unpacks the slots and returns true only for the codes it
 * owns. The Fallen Angel cast clamps its config values and sends them; on receipt, flight starts
 * only on the client that controls the named hero, while the wings play everywhere. The Abyssal
 * Black Hole cast starts a TokoyamiAbyssRunner and sends the start effect. The runner is a
 * standalone GameObject that ticks while the server is active and sends one claw effect through
 * the spell for each hit.
 */
using System;
using Mirror;
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>Soul Speaker <c>The Fallen Angel</c>: free flight (effect 21204).</summary>
    public class TokoyamiAngelSpell : HeroSpell
    {
        private const int AngelCode = Fx.TokoyamiAngelCode;

        protected override string Label => "Fallen Angel";

        protected override void Cast()
        {
            // Clamped to 1..120 s, and the speed and climb caps below are clamped the same way, so
            // a config value of 500 seconds still sends 120.
            float seconds = Mathf.Clamp(Cfg.TokoyamiAngelSeconds.Value, 1f, 120f);
            casterPawn.NotifyTeleported();
            // x caster netId, y flight seconds, z speed cap, w climb cap.
            Send(AngelCode, casterPawn.transform.position,
                new Quaternion(casterPawn.netId, seconds,
                    Mathf.Clamp(Cfg.TokoyamiAngelSpeed.Value, 1f, 40f),
                    Mathf.Clamp(Cfg.TokoyamiAngelClimb.Value, 0.5f, 30f)));
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            // Returning false lets other handlers claim codes this spell doesn't own.
            if (code != AngelCode) return false;
            YAPYAP.Pawn hero = Named(q.x);
            // The code is still consumed when the hero can't be found, so nothing else plays it.
            if (hero == null) return true;
            // Flight starts only on the client controlling the hero, while the wings below run on
            // every client.
            if (hero.isLocalPlayer) CrackFlight.Begin(hero, q.y, q.z, q.w);
            Fx.TokoyamiWings(hero, q.y, CastSound);
            return true;
        }
    }

    /// <summary>Soul Speaker <c>The Abyssal Black Hole</c>.
    /// Every tick the nearest few monsters are struck.</summary>
    public class TokoyamiAbyssSpell : HeroSpell
    {
        private const int AbyssCode = Fx.TokoyamiAbyssCode;
        private const int ClawCode = Fx.TokoyamiAbyssStrikeCode;

        protected override string Label => "Abyssal Black Hole";

        protected override void Cast()
        {
            float seconds = Mathf.Clamp(Cfg.TokoyamiAbyssSeconds.Value, 1f, 60f);
            // The damage loop is started before the start effect is sent.
            TokoyamiAbyssRunner.Begin(this, casterPawn, seconds);
            Send(AbyssCode, casterPawn.transform.position,
                new Quaternion(casterPawn.netId, seconds, 0f, 0f));
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code == AbyssCode)
            {
                YAPYAP.Pawn hero = Named(q.x);
                if (hero != null) Fx.TokoyamiAbyss(hero, q.y, CastSound);
                return true;
            }
            if (code == ClawCode)
            {
                // Strike packs the flat push direction into x..z and the caster netId into w.
                Fx.TokoyamiClaw(Named(q.w), pos, new Vector3(q.x, q.y, q.z), Impact);
                return true;
            }
            return false;
        }
    }

    /// <summary>Server loop for <c>The Abyssal Black Hole</c>.</summary>
    internal class TokoyamiAbyssRunner : MonoBehaviour
    {
        private const int ClawCode = Fx.TokoyamiAbyssStrikeCode;

        private YAPYAP.Spell spell;
        private YAPYAP.Pawn caster;
        private Mirror.NetworkIdentity casterId;
        private float until;
        private float next;

        public static void Begin(YAPYAP.Spell spell, YAPYAP.Pawn caster, float seconds)
        {
            // Each cast gets its own GameObject, so overlapping casts run independent loops.
            TokoyamiAbyssRunner runner = new GameObject("MOD_TokoyamiAbyss")
                .AddComponent<TokoyamiAbyssRunner>();
            runner.spell = spell;
            runner.caster = caster;
            runner.casterId = caster.netIdentity;
            runner.until = Time.time + seconds;
            // The first strike lands 0.6 s after the cast, not on the first frame.
            runner.next = Time.time + 0.6f;
            // Either round event tears the runner down, and OnDestroy removes both handlers again.
            RoundEvents.Started += runner.Stop;
            RoundEvents.Ended += runner.Stop;
        }

        private void Stop()
        {
            // Unity's overloaded null check skips Destroy when the runner is already destroyed.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            // Any of these ends the loop for good. On a client NetworkServer.active is false, so
            // the runner removes itself at once.
            if (!NetworkServer.active || caster == null || caster.IsDead || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            if (Time.time < next) return;
            // The next tick is scheduled from now, clamped to 0.15..5 s, so a late frame delays
            // the cycle instead of firing a burst.
            next = Time.time + Mathf.Clamp(Cfg.TokoyamiAbyssEvery.Value, 0.15f, 5f);

            float radius = Mathf.Clamp(Cfg.TokoyamiAbyssRadius.Value, 1f, 25f);
            // Distances and push directions are measured from one metre above the caster.
            Vector3 pull = caster.transform.position + Vector3.up;

            System.Collections.Generic.List<YAPYAP.NpcBehaviour> near =
                HeroUtil.Monsters(pull, radius, true, caster.transform);
            // Sorting nearest first lets the cap below pick the closest. Monsters at 4, 1, 6 and 2
            // m are struck at 1, 2 and 4 m, and the one at 6 m is spared this tick.
            near.Sort((a, b) =>
                (a.transform.position - pull).sqrMagnitude
                .CompareTo((b.transform.position - pull).sqrMagnitude));

            // Negative config damage becomes 0.
            int enemyDamage = Mathf.Max(0, Cfg.TokoyamiAbyssEnemyDamage.Value);
            int playerDamage = Mathf.Max(0, Cfg.TokoyamiAbyssPlayerDamage.Value);
            int propDamage = Mathf.Max(0, Cfg.TokoyamiAbyssPropDamage.Value);

            int struck = 0;
            int cap = 3;
            foreach (YAPYAP.NpcBehaviour monster in near)
            {
                if (struck >= cap) break;
                Vector3 at = HeroUtil.Center(monster);
                Vector3 away = at - pull;
                // The offset is flattened so the push is horizontal. A monster straight above or
                // below has no flat offset and is pushed along the caster's facing.
                away.y = 0f;
                Vector3 dir = away.sqrMagnitude > 0.0001f
                    ? away.normalized : caster.transform.forward;
                // A 0.3 upward lift is added to the push.
                HeroKit.HitMonster(monster, enemyDamage, dir + Vector3.up * 0.3f, 4f, casterId, true);
                HeroUtil.Smash(casterId, at, 1.2f, 0, playerDamage, propDamage, 3f, 0.2f);
                Strike(at, away);
                struck++;
            }

            // Nothing left to eat: the funnel bites the nearest valuable instead.
            if (struck == 0)
            {
                // This branch is also taken when no monster was in range at all. A wall between
                // the pull point and the prop cancels the hit.
                YAPYAP.NetworkPhysicsPropDestroy prop =
                    Combat.NearestBreakable(pull, radius, Combat.BreakValuables);
                if (prop != null && !Combat.BlockedByWall(pull,
                        prop.transform.position, caster.transform, prop.transform))
                {
                    Combat.DamageProp(prop, propDamage,
                        (prop.transform.position - pull).normalized * 3f, casterId);
                    Strike(prop.transform.position, prop.transform.position - pull);
                }
            }
        }

        /// <summary>
        /// Sends the claw effect through the spell's RPC with the caster netId in w. Errors are
        /// swallowed so one failed send doesn't stop the tick.
        /// </summary>
        private void Strike(Vector3 at, Vector3 away)
        {
            try
            {
                if (spell != null)
                    spell.RpcPlayEffect((YAPYAP.SpellEffectType)ClawCode, at,
                        new Quaternion(away.x, away.y, away.z, caster.netId));
            }
            catch (System.Exception) { }
        }

        /// <summary>
        /// Runs on every destroy path, Stop or the Update checks, so the static round events never
        /// keep a destroyed runner.
        /// </summary>
        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }
}
