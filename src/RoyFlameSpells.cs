/*
 * Runs Roy's spells on the server and plays their effects on clients. RoySmotherRunner is a
 * per-monster component that, every frame, reapplies a short hold and a damage tick. It stops when
 * its timer runs out, the monster dies, the server stops, or a round starts or ends. RoyFlareSpell
 * sends one effect whose Quaternion carries the caster, duration and light range, and each client
 * builds a flare object from it. RoyAlchemySpell picks visible monsters nearest-first, schedules a
 * delayed fire pillar under each and sends one effect per pillar, whose delay field also picks the
 * pillar that plays the cast sound.
 */
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.VFX;
using YAPYAP;
using Random = UnityEngine.Random;

namespace JujutsuWand
{
    // Server-side smother: keeps a monster gasping (short holds) and
    // burning until the time's out, it dies or the round changes.
    internal class RoySmotherRunner : MonoBehaviour
    {
        private NpcBehaviour npc;
        private NetworkIdentity caster;
        private float until;
        private float nextGasp;
        private float nextHurt;
        private string key;

        /// <summary>
        /// Call this straight after AddComponent: the timer and key are set here, and the round
        /// hooks added here are removed in OnDestroy. nextGasp and nextHurt start at 0, so the
        /// first Update holds and hurts at once.
        /// </summary>
        public void Init(NpcBehaviour npc, NetworkIdentity caster, float seconds)
        {
            this.npc = npc;
            this.caster = caster;
            until = Time.time + seconds;
            key = "RoySmother" + npc.netId;
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill()
        {
            // Unity's null check is false for a destroyed component, so an event arriving after
            // destruction does not call Destroy again.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            if (!NetworkServer.active || npc == null || npc.IsKilled || Time.time > until)
            {
                Destroy(gameObject);
                return;
            }
            if (Time.time >= nextGasp)
            {
                // The gasp period is clamped to 0.2–10 s and the hold to 0.1–5 s. With a period of
                // 1 and a hold of 0.5, the monster is held for half of every second.
                nextGasp = Time.time + Mathf.Clamp(Cfg.RoySmotherEvery.Value, 0.2f, 10f);
                NpcHold.Add(npc, key, Mathf.Clamp(Cfg.RoySmotherHold.Value, 0.1f, 5f));
            }
            if (Time.time >= nextHurt)
            {
                // Damage ticks on a fixed 0.6 s beat, separate from the gasp timing, and negative
                // configured damage becomes 0.
                nextHurt = Time.time + 0.6f;
                EdwardKit.HitNpc(npc, Mathf.Max(0, Cfg.RoySmotherDamage.Value), Vector3.up, 0f, caster);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            // Releasing by this key frees the monster at once, even if the last hold still had
            // time to run.
            if (npc != null) NpcHold.Release(npc, key);
        }
    }

    // ===================== Roy — Flare =====================

    public class RoyFlareSpell : EdwardKitSpell
    {
        private const int FlareFx = Fx.RoyFlareCode;

        protected override string Label => "Flare";

        protected override void Cast()
        {
            float secs = Mathf.Clamp(Cfg.RoyFlareSeconds.Value, 2f, 120f);
            Transform cast = casterPawn.transform;
            // Headroom is measured from head height (1.6) up to at most 4. For example, headroom 2
            // gives range 1.6 and an orb 3.2 above the feet, an open ceiling gives 3.6 clamped to
            // 3.5, and a ceiling lower than 0.7 clears gives the 0.3 floor.
            float range = Combat.HeadroomAbove(cast.position + Vector3.up * 1.6f, cast, 4f) - 0.4f;
            if (range < 0.3f) range = 0.3f;
            float height = Mathf.Clamp(range, 0.3f, 3.5f); // how far up the held orb hangs
            Vector3 anchor = cast.position + Vector3.up * (1.6f + height);
            // The Quaternion is just four floats: x is the caster netId, y the seconds (2–120), z
            // the light range (3–60), and w is unused. Show reads them back in that order.
            Send(FlareFx, anchor, new Quaternion(
                casterPawn.netId,
                secs,
                Mathf.Clamp(Cfg.RoyFlareLightRange.Value, 3f, 60f),
                0f));
        }

        protected override bool Show(int code, Vector3 pos, Quaternion q)
        {
            // Returning false leaves effect codes this spell doesn't own to other handlers.
            if (code != FlareFx) return false;
            Fx.PlaySound(CastSound, pos);

            Pawn caster = CasterNamed(q.x);
            GameObject go = new GameObject("MOD_RoyFlare");
            go.AddComponent<RoyFlareFx>().Init(
                caster != null ? caster.transform : null, pos, q.y, q.z);
            // The caster's own client gets no marker; everyone else gets one at the orb tied to
            // the caster's transform, with q.y seconds passed in.
            if (caster != null && !caster.isLocalPlayer)
                EdwardKitMarker.Show(pos, caster.transform, q.y, RoyFx.Flame);
            return true;
        }
    }

    // ===================== Roy — Flame Alchemy =====================

    public class RoyAlchemySpell : EdwardKitSpell
    {
        private const int PillarFx = Fx.RoyAlchemyCode;

        protected override string Label => "Flame Alchemy";

        protected override void Cast()
        {
            Transform cast = casterPawn.transform;
            Vector3 eye = casterPawn.LookOrigin;
            float range = Mathf.Clamp(Cfg.RoyAlchemyRange.Value, 3f, 80f);

            List<NpcBehaviour> found = Combat.FindEnemies(cast.position, range);
            // Sorting nearest to the eye first means that, once max is reached, the pillars have
            // gone to the closest visible monsters.
            found.Sort((a, b) =>
            {
                Vector3 da = a.transform.position - eye;
                Vector3 db = b.transform.position - eye;
                return da.sqrMagnitude.CompareTo(db.sqrMagnitude);
            });

            int max = Mathf.Clamp(Cfg.RoyAlchemyMax.Value, 1, 40);
            NetworkIdentity caster = NetworkcasterIdentity;
            int dmg = Mathf.Max(0, Cfg.RoyAlchemyEnemyDamage.Value);
            int propDmg = Mathf.Max(0, Cfg.RoyAlchemyPropDamage.Value);
            float radius = Mathf.Clamp(Cfg.RoyAlchemyRadius.Value, 0.5f, 5f);
            int count = 0;

            foreach (NpcBehaviour npc in found)
            {
                // count grows only when a pillar is actually sent, so dead or walled-off monsters
                // don't use up the cap.
                if (count >= max) break;
                if (npc == null || npc.IsKilled) continue;
                // no fire through walls — skip monsters we can't actually see
                if (Combat.BlockedByWall(eye, npc.CenterPosition, cast, npc.transform)) continue;

                // staggered so they erupt in a wave instead of all at once
                float delay = 0.35f + count * 0.12f;
                // The floor is taken now as a fallback. Pillar delays run 0.35, 0.47, 0.59 s for
                // count 0, 1, 2.
                Vector3 floor = EdwardKit.Floor(npc.transform.position + Vector3.up * 0.3f, npc.transform);
                NpcBehaviour target = npc;
                EdwardKitLater.Run(delay, () =>
                {
                    // If the monster is gone by the time the pillar fires, it erupts at the
                    // cast-time floor instead of following the monster.
                    Vector3 at = target != null ? target.transform.position : floor;
                    // the pillar is fire — hits whoever stands in it
                    foreach (Combat.Victim v in Combat.GatherCapsule(caster,
                                 at + Vector3.up * 0.3f, at + Vector3.up * 3f, radius, Combat.BreakValuables))
                    {
                        if (v.Player != null) continue; // fire doesn't burn the Flame Master
                        if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                        Combat.Strike(v, caster, Vector3.up, dmg, 0, propDmg, 4f);
                        if (v.Npc != null)
                            EdwardKitDot.Apply(v.Npc, "RoyBurn", 5, 0.5f, 3f, caster);
                    }
                });
                // The payload is x the monster netId, y the delay and z the radius, which is what
                // Show unpacks.
                Send(PillarFx, floor, new Quaternion(npc.netId, delay, radius, 0f));
                count++;
            }

            // nothing to turn to fire — hand the charge back
            if (count == 0)
            {
                // With count 0 the charge is refunded, so no effect or log line goes out.
                Refund("no monster in sight");
                return;
            }
            Plugin.Log.LogInfo($"Flame Alchemy: {count} pillar(s) of fire.");
        }

        protected override bool Show(int code, Vector3 pos, Quaternion q)
        {
            // Delays are 0.35 for the first pillar and 0.47 or more after it, so the 0.4 test
            // below picks out only the count-0 pillar.
            if (code != PillarFx) return false;
            // one sting covers the lot: only the first pillar plays the
            // cast sound, from the caster when there is one
            if (q.y < 0.4f)
                Fx.PlaySound(CastSound, NetworkcasterIdentity != null
                    ? NetworkcasterIdentity.transform.position : pos);

            GameObject go = new GameObject("MOD_RoyPillar");
            // The pillar effect gets the monster id from q.x, the floor position, the delay, the
            // radius and the impact sound.
            go.AddComponent<RoyPillarFx>().Init(EdwardKit.Id(q.x), pos, q.y, q.z, Impact);
            return true;
        }
    }
}
