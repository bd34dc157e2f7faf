/*
 * Holds two defensive spells. Take The Hit picks the teammate under the crosshair and starts a
 * KirishimaGuardLink. The link's PlayerHits filter blocks damaging hits that have an attacker on
 * that teammate, replays them on the guard and flashes a tether effect. Unbreakable stacks a
 * shield, KirishimaSteady's no-knockback filter and a damage multiplier for one clamped duration.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Take The Hit: absorb one teammate's hits for a while.</summary>
    public class KirishimaGuardSpell : HeroSpell
    {
        protected override string Label => "Take The Hit";

        protected override void Cast()
        {
            Pawn ally = HeroKit.AimedTeammate(casterPawn, NetworkcasterIdentity,
                Mathf.Clamp(Cfg.KirishimaGuardRange.Value, 2f, 80f));
            if (ally == null) { Refund("no teammate under the crosshair"); return; }
            float seconds = Mathf.Clamp(Cfg.KirishimaGuardSeconds.Value, 1f, 120f);
            KirishimaGuardLink.Begin(this, casterPawn, ally, seconds);
            Send(Fx.KirishimaGuardCode, ally.transform.position, new Quaternion(casterPawn.netId, ally.netId, seconds, 0f));
            Plugin.Log.LogInfo($"Take The Hit: hits on {ally.PlayerName} go to {casterPawn.PlayerName} for {seconds:0}s.");
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            // Both codes carry the guard's netId in x and the teammate's in y; y is rounded back
            // to a uint id.
            if (code == Fx.KirishimaGuardCode) { Fx.KirishimaLink(Named(q.x), SakuraHeal.PawnById((uint)Mathf.RoundToInt(q.y)), q.z, CastSound); return true; }
            if (code == Fx.KirishimaGuardHitCode) { Fx.KirishimaLinkFlash(Named(q.x), SakuraHeal.PawnById((uint)Mathf.RoundToInt(q.y)), Impact); return true; }
            return false;
        }
    }

    internal class KirishimaGuardLink : MonoBehaviour
    {
        /// <summary>
        /// Static and true only while a redirected hit is applied, so no link redirects it again,
        /// which stops a guard's hit from bouncing to another guard.
        /// </summary>
        static bool passing;
        /// <summary>
        /// Each key gets a new serial, so the filter an old link removes in its deferred OnDestroy
        /// is never the replacement link's filter.
        /// </summary>
        static int serials;
        string mateKey;
        YAPYAP.Spell spell;
        Pawn guard, mate;
        float until;
        string key;

        public static void Begin(YAPYAP.Spell spell, Pawn guard, Pawn mate, float seconds)
        {
            string mateFull = "KirishimaGuard_" + mate.netId, full;
            // Keeps one link per teammate by destroying any existing link for the same mate first.
            foreach (KirishimaGuardLink old in FindObjectsByType<KirishimaGuardLink>(FindObjectsSortMode.None))
            {
                if (old != null && old.mateKey == mateFull) { Destroy(old.gameObject); }
            }
            var link = new GameObject("MOD_KirishimaGuard").AddComponent<KirishimaGuardLink>();
            link.spell = spell; link.guard = guard; link.mate = mate;
            link.until = Time.time + seconds; link.key = full = mateFull + "#" + (++serials); link.mateKey = mateFull;
            PlayerHits.AddFilter(full, 50, link.OnHit);
            RoundEvents.Started += link.Stop; RoundEvents.Ended += link.Stop;
        }

        void OnHit(PlayerHits.Hit hit)
        {
            // Hits with no attacker id or no damage pass unchanged, as do hits while the guard is
            // dead or has no hurtbox.
            if (passing || hit.Pawn != mate || hit.AttackerId == 0 || guard == null || guard.IsDead || guard.Hurtbox == null || hit.Damage <= 0) { return; }
            hit.Blocked = true;
            int damage = hit.Damage; float force = hit.ImpactForce;
            Vector3 dir = hit.Direction; var attacker = hit.Attacker;
            HeroKit.Later(0f, () =>
            {
                if (guard == null || guard.IsDead || guard.Hurtbox == null) { return; }
                passing = true;
                try { Combat.HitPlayer(guard.Hurtbox, damage, force, dir, HeroUtil.Live(attacker)); }
                finally { passing = false; }
            });
            // Any exception from the effect call is caught, so it never escapes the filter after
            // the hit is already blocked.
            try { if (spell != null) { spell.RpcPlayEffect((SpellEffectType)Fx.KirishimaGuardHitCode, mate.transform.position, new Quaternion(guard.netId, mate.netId, 0f, 0f)); } }
            catch (System.Exception) { }
        }

        void Stop()
        {
            if (this != null) { Destroy(gameObject); }
        }

        void Update()
        {
            // Runs on the server only and ends when either pawn is gone or dead or time is up.
            // OnDestroy then drops the filter.
            if (!NetworkServer.active || guard == null || guard.IsDead || mate == null || mate.IsDead || Time.time >= until) { Destroy(gameObject); }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Stop; RoundEvents.Ended -= Stop; PlayerHits.RemoveFilter(key);
        }
    }

    /// <summary>Unbreakable: a shield, no knockback and a damage boost for a while.</summary>
    public class KirishimaUnbreakableSpell : HeroSpell
    {
        protected override string Label => "Unbreakable";

        protected override void Cast()
        {
            float seconds = Mathf.Clamp(Cfg.KirishimaUnbreakableSeconds.Value, 1f, 60f);
            PlayerShield.Add(casterPawn, "KirishimaUnbreakable", seconds);
            KirishimaSteady.Add(casterPawn, "KirishimaUnbreakable", seconds);
            // The boost is clamped to 1..5, so it never lowers the caster's damage.
            HeroKit.AddPower(casterPawn, "KirishimaUnbreakable",
                Mathf.Clamp(Cfg.KirishimaUnbreakableDamageBoost.Value, 1f, 5f), seconds);
            Send(Fx.KirishimaUnbreakableCode, casterPawn.transform.position, new Quaternion(casterPawn.netId, seconds, 0f, 0f));
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code != Fx.KirishimaUnbreakableCode) { return false; }
            Pawn pawn = Named(q.x);
            if (pawn != null) { Fx.KirishimaRockSkin(pawn, q.y, true, CastSound); }
            return true;
        }
    }
}
