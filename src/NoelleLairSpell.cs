/*
 * Runs a timed strike zone around the caster's position. Cast clamps radius and duration, starts a
 * NoelleLairRunner holding a reference back to the spell, and broadcasts the flood effect. On the
 * server, after a short wait, each tick gathers enemies inside, drops dead and friendly ones,
 * shuffles the rest, and hits up to a configured count. It can also damage objects at each hit
 * point and has the spell broadcast a spear effect there. Show on every client turns the two codes
 * into a flood or a spear.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ┌──────────────────────────────────────────────────────────────────
    // │  NoelleLairSpell   —  "竜の巣窟"   (C5 · Noelle Silva)
    // │  Dragon's Lair — a flood of water around the caster: while the
    // │  lair lasts, spears of water fall on monsters inside it.
    // └──────────────────────────────────────────────────────────────────
    //
    // ── HOW IT WORKS ──────────────────────────────────────────────────
    //   At a steady cadence the lair picks random enemy NPCs inside the
    //   area (friendly ones are left alone), up to a target count, and
    //   strikes each. Each strike can also damage breakable objects
    //   around the hit point.

    public class NoelleLairSpell : NoelleSpell
    {
        private const int LairFx = Fx.NoelleLairCode;
        private const int SpearFx = Fx.NoelleLairSpearCode;

        protected override string Label
        {
            get { return "Dragon's Lair"; }
        }

        protected override void Cast()
        {
            // Duration is clamped to 1–60 seconds and radius to 2–40.
            float seconds = Mathf.Clamp(Cfg.NoelleLairSeconds.Value, 1f,
                                        60f);
            float radius = Mathf.Clamp(Cfg.NoelleLairRadius.Value, 2f,
                                       40f);
            Vector3 center = casterPawn.transform.position;
            var go = new GameObject("MOD_NoelleLair");
            go.AddComponent<NoelleLairRunner>()
              .Init(this, NetworkcasterIdentity, center, radius, seconds);
            Send(LairFx, center,
                 new Quaternion(radius, seconds, 0f, 0f));
        }

        // A spear falling at one point — called by the runner, runs on
        // everyone.
        internal void Spear(Vector3 at)
        {
            // A spear needs only its position, so the rotation carries identity.
            Send(SpearFx, at, Quaternion.identity);
        }

        protected override bool Show(int code, Vector3 position,
                                     Quaternion data)
        {
            if (code == LairFx)
            {
                var flood = new GameObject("MOD_NoelleLairFx");
                flood.AddComponent<NoelleFloodFx>().Init(position, data.x,
                                                         data.y);
                Fx.PlaySound(CastSound, position);
                return true;
            }
            if (code == SpearFx)
            {
                var spear = new GameObject("MOD_NoelleSpearFx");
                spear.AddComponent<NoelleSpearFx>().Init(position);
                // Random.value lies in 0–1, so about 40% of spear effects play the impact sound;
                // each client rolls on its own.
                if (Random.value < 0.4f)
                {
                    Fx.PlaySound(Impact, position);
                }
                return true;
            }
            // Codes that are neither lair nor spear are left to other handlers.
            return false;
        }
    }

    // ┌──────────────────────────────────────────────────────────────────
    // │  NoelleLairRunner
    // ├──────────────────────────────────────────────────────────────────

    internal class NoelleLairRunner : MonoBehaviour
    {
        private NoelleLairSpell spell;
        private NetworkIdentity caster;
        private Vector3 center;
        private float radius;
        private float until;
        private float next;

        public void Init(NoelleLairSpell spell, NetworkIdentity caster,
                         Vector3 center, float radius, float seconds)
        {
            this.spell = spell;
            this.caster = caster;
            this.center = center;
            this.radius = radius;
            until = Time.time + seconds;
            // The first strike waits 0.5 seconds after the lair starts.
            next = Time.time + 0.5f;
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
            if (!Mirror.NetworkServer.active || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            if (Time.time < next)
            {
                return;
            }
            // The cadence is read from config on every tick and clamped to 0.1–10 seconds, so a
            // changed value applies from the next strike.
            next = Time.time + Mathf.Clamp(Cfg.NoelleLairStrikeEvery.Value,
                                           0.1f, 10f);
            List<NpcBehaviour> targets = Combat.FindEnemies(center, radius);
            // Null, dead and friendly NPCs are removed before any are chosen.
            targets.RemoveAll(n => n == null || n.IsKilled ||
                                   Combat.IsFriendlyNpc(n));
            // This is a Fisher–Yates shuffle: Random.Range with an int upper bound excludes it, so
            // j falls in 0..i and every order is equally likely. Index 0 needs no swap of its own,
            // so the loop stops there.
            for (int i = targets.Count - 1; i > 0; i--)
            {
                int j = Random.Range(0, i + 1);
                NpcBehaviour tmp = targets[i];
                targets[i] = targets[j];
                targets[j] = tmp;
            }
            // The count is clamped to 1–20 and then capped by the targets found. For example, a
            // config of 5 with 3 enemies strikes 3, and with no enemies it strikes none.
            int want = Mathf.Min(targets.Count,
                                 Mathf.Clamp(
                                     Cfg.NoelleLairTargetsPerStrike.Value, 1,
                                     20));
            for (int i = 0; i < want; i++)
            {
                NpcBehaviour npc = targets[i];
                // The position is read before the hit, so the smash and spear use where the NPC
                // stood when it was struck.
                Vector3 hit = npc.transform.position;
                // Negative damage config is floored at 0; the hit still lands with its upward
                // push.
                Combat.HitNpc(npc, Mathf.Max(0, Cfg.NoelleLairEnemyDamage.Value),
                              Vector3.up, 6f, caster);
                if (Cfg.NoelleLairPropDamage.Value > 0)
                {
                    // The object smash is centred half a unit above the NPC's position with a 1.2
                    // radius.
                    Combat.SmashObjects(caster,
                                        hit + Vector3.up * 0.5f, 1.2f,
                                        Cfg.NoelleLairPropDamage.Value, 4f);
                }
                // If the spell object is gone, strikes still happen but no spear effect is sent.
                if (spell != null)
                {
                    spell.Spear(hit);
                }
            }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }
}
