/*
 * The caster's cast starts or extends a server-side runner that keeps a wind crescent beside the
 * caster and, on a repeating timer, hits the nearest visible enemy within reach, then sends an
 * effect so the slash is drawn. Effect data is packed into a Quaternion: for the summon, the
 * caster's netId and the duration; for a shot, the start point, with the landing point sent as the
 * effect position. Runners are kept one per caster, so casting again only pushes the end time
 * later and swaps in the new spell. Round start or end, the caster's death, timeout or the server
 * stopping destroys the runner, and OnDestroy then unsubscribes it and clears its registry entry.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Spirit of Zephyr: a wind crescent beside the caster that slashes nearby foes.</summary>
    /// <remarks>
    /// The crescent stays with the caster for the configured time (casting again extends it) and
    /// strikes the nearest enemy in reach every few seconds. It ends with the round.
    /// </remarks>
    public class YunoZephyrSpell : NoelleSpell
    {
        protected override string Label { get { return "Spirit of Zephyr"; } }

        protected override void Cast()
        {
            // A config of 1 becomes 3 s and one of 1000 becomes 600 s.
            float seconds = Mathf.Clamp(Cfg.YunoZephyrSeconds.Value, 3f, 600f);
            YunoZephyrRunner.Begin(this, casterPawn, seconds);
            // The netId rides in x and the duration in y; Show reads them back as data.x and
            // data.y.
            Send(Fx.YunoZephyrCode, casterPawn.transform.position,
                new Quaternion(casterPawn.netId, seconds, 0f, 0f));
        }

        /// <summary>A short crescent: the crest out from the caster, then landing on its foe.</summary>
        internal void Shot(Vector3 from, Vector3 to)
        {
            // Only the start point is packed (w unused); the landing point travels as the effect
            // position, so Show can rebuild both.
            Send(Fx.YunoZephyrShotCode, to, new Quaternion(from.x, from.y, from.z, 0f));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code == Fx.YunoZephyrCode)
            {
                Pawn caster = CasterNamed(data.x);
                // With no caster found for that netId the crescent is not drawn, though the cast
                // sound still plays.
                if (caster != null)
                    YunoZephyrFx.Begin(caster, data.y);
                Fx.PlaySound(CastSound, position);
                return true;
            }
            if (code == Fx.YunoZephyrShotCode)
            {
                new GameObject("MOD_YunoZephyrShot")
                    .AddComponent<YunoCrescentFx>().Init(new Vector3(data.x, data.y, data.z), position);
                Fx.PlaySound(Impact, position);
                return true;
            }
            // Any other code is left unhandled here.
            return false;
        }
    }

    /// <summary>The windy crescent at the caster's side, and the slashes it draws.</summary>
    internal class YunoZephyrRunner : MonoBehaviour
    {
        /// <summary>
        /// One runner per caster; an entry can point to an already destroyed runner, which Unity's
        /// null check in Begin treats as absent.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<Pawn, YunoZephyrRunner> Active =
            new System.Collections.Generic.Dictionary<Pawn, YunoZephyrRunner>();

        /// <summary>Keeps the crescent attending <paramref name="caster"/> for another <paramref name="seconds"/>.</summary>
        public static void Begin(YunoZephyrSpell spell, Pawn caster, float seconds)
        {
            YunoZephyrRunner existing;
            if (Active.TryGetValue(caster, out existing) && existing != null)
            {
                // Max keeps the later end: with 100 s left, a 30 s recast changes nothing.
                existing.until = Mathf.Max(existing.until, Time.time + seconds);
                existing.spell = spell;
                return;
            }
            var go = new GameObject("MOD_YunoZephyr");
            var runner = go.AddComponent<YunoZephyrRunner>();
            runner.spell = spell;
            runner.caster = caster;
            runner.until = Time.time + seconds;
            // The first slash comes 0.8 s after the first cast; a recast does not reset this
            // timer.
            runner.nextShot = Time.time + 0.8f;
            Active[caster] = runner;
            RoundEvents.Started += runner.Stop;
            RoundEvents.Ended += runner.Stop;
        }

        private YunoZephyrSpell spell;
        private Pawn caster;
        private float until;
        private float nextShot;

        /// <summary>The crescent's place: at the caster's side and head height.</summary>
        public static Vector3 Spot(Pawn caster, float t)
        {
            Vector3 forward = NoelleKit.Flat(caster.transform.forward);
            Vector3 side = Vector3.Cross(Vector3.up, forward);
            // The crescent bobs 0.12 m around 2.1 m high, sits 0.75 m to the caster's right
            // (Cross(up, forward)) and 0.35 m behind.
            return caster.transform.position + Vector3.up * (2.1f + Mathf.Sin(t * 2.2f) * 0.12f)
                + side * 0.75f - forward * 0.35f;
        }

        private void Stop()
        {
            // Unity's null check keeps an already destroyed runner, still reached through the
            // round events, from being destroyed again.
            if (this != null)
                Destroy(gameObject);
        }

        private void Update()
        {
            // Runs only on the server; clients never search for or hit foes.
            if (!NetworkServer.active || caster == null || caster.IsDead || Time.time >= until || spell == null)
            {
                Destroy(gameObject);
                return;
            }
            if (Time.time < nextShot)
                return;
            // The timer resets before the search, so a beat without a target still waits a full
            // interval (0.2 to 20 s).
            nextShot = Time.time + Mathf.Clamp(Cfg.YunoZephyrShotEvery.Value, 0.2f, 20f);

            Vector3 at = Spot(caster, Time.time);
            // The search starts at the crescent's spot, not the caster, and reaches 2 to 60 m.
            NpcBehaviour foe = Combat.NearestEnemy(at, Mathf.Clamp(Cfg.YunoZephyrReach.Value, 2f, 60f),
                needSight: true, casterRoot: caster.transform);
            if (foe == null || foe.IsKilled)
                return;
            Vector3 to = foe.CenterPosition;
            Vector3 along = (to - at).normalized;
            // Negative damage is raised to 0; the slash direction becomes the knockback with force
            // 8.
            Combat.HitNpc(foe, Mathf.Max(0, Cfg.YunoZephyrEnemyDamage.Value), along, 8f,
                caster.netIdentity);
            if (Cfg.YunoZephyrPropDamage.Value > 0)
                Combat.SmashObjects(caster.netIdentity, to, 1.2f, Cfg.YunoZephyrPropDamage.Value, 4f);
            spell.Shot(at, to);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            YunoZephyrRunner me;
            // The entry is removed only if it still points to this runner.
            if (caster != null && Active.TryGetValue(caster, out me) && me == this)
                Active.Remove(caster);
        }
    }
}
