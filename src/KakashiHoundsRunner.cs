using System;
using BepInEx.Logging;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // WHAT: Ninja Hounds holds ONE monster (or, without one, one breakable prop) for the cast's
    // duration while a ring of hounds bites at it from all sides.
    // WHY: the bites are real damage, so monsters die and props crack; when the ring ends the
    // spell is told where it finished.
    internal class KakashiHoundsRunner : MonoBehaviour
    {
        /// <summary>
        /// Seconds the hounds take to come up; no bite lands before this plus 0.1 s.
        /// </summary>
        public const float Emerge = 0.55f;

        /// <summary>
        /// Shared across casts so two rings on the same target still get distinct hold keys.
        /// </summary>
        static int serial;
        KakashiHoundsSpell spell;
        NpcBehaviour npc;
        NetworkPhysicsPropDestroy prop;
        NetworkIdentity caster;
        int castId;
        string key;
        float until, interval;
        float[] nextBite;
        int bites;
        bool ended;

        public static void Begin(KakashiHoundsSpell spell, int castId, NpcBehaviour npc,
            NetworkPhysicsPropDestroy prop, NetworkIdentity caster, int count, float duration, float interval)
        {
            KakashiHoundsRunner h = new GameObject("MOD_KakashiHounds").AddComponent<KakashiHoundsRunner>();
            h.spell = spell;
            h.castId = castId;
            h.npc = npc;
            h.prop = prop;
            h.caster = caster;
            // The target's netId alone would clash; e.g. npc 42 cast twice gives
            // "KakashiHounds:42:0" and "KakashiHounds:42:1".
            h.key = "KakashiHounds:" + (npc != null ? npc.netId : prop.netId) + ":" + (serial++);
            h.until = Time.time + duration;
            h.interval = interval;
            h.nextBite = new float[count];
            for (int i = 0; i < count; i++)
                h.nextBite[i] = Time.time + Emerge + 0.1f + i * 0.17f;
            // The hold outlasts the ring by 0.2 s so the monster is not let go before Finish
            // releases it by key.
            if (npc != null) NpcHold.Add(npc, h.key, duration + 0.2f);
        }

        Vector3 Center()
        {
            if (npc != null) return npc.CenterPosition;
            return prop != null ? Transmute.BoundsOf(prop.gameObject).center : transform.position;
        }

        void Update()
        {
            if (!NetworkServer.active || spell == null) { Finish(false); return; }
            // A dead monster or a prop that no longer breaks ends the ring early and still reports
            // back.
            if (npc != null ? npc.IsKilled : !Combat.IsBreakable(prop, false)) { Finish(true); return; }
            if (Time.time >= until) { Finish(true); return; }

            try
            {
                Vector3 center = Center();
                for (int i = 0; i < nextBite.Length; i++)
                {
                    if (Time.time < nextBite[i]) continue;
                    // Each hound's next bite is jittered by 15% either way so the ring does not
                    // bite in lockstep.
                    nextBite[i] = Time.time + interval * UnityEngine.Random.Range(0.85f, 1.15f);
                    // Snap at the middle from around it - hounds closing in rather than one lump.
                    float ang = (float)i / nextBite.Length * Mathf.PI * 2f + Mathf.PI * 0.25f;
                    // The direction points inward from the hound's slot with a slight upward lift;
                    // the quarter-turn offset keeps the first hound off the x axis.
                    Vector3 dir = (-new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) + Vector3.up * 0.15f).normalized;
                    if (npc != null)
                        Combat.HitNpc(npc, Mathf.Max(0, Cfg.KakashiHoundsBiteDamage.Value), dir, 2f, caster);
                    else if (Combat.IsBreakable(prop, false))
                        Combat.DamageProp(prop, Mathf.Max(1, Cfg.KakashiHoundsPropBiteDamage.Value), dir * 2f, caster);
                    bites++;

                    // Stop as soon as the bites have killed or broken the target.
                    if (npc != null ? npc.IsKilled : !Combat.IsBreakable(prop, false)) { Finish(true); return; }
                }
                // The runner follows the target so Finish reports where the ring actually ended.
                transform.position = center;
            }
            catch (Exception ex) { Plugin.Log.LogError("Ninja Hounds failed: " + ex); Finish(true); }
        }

        void Finish(bool tell)
        {
            // Finish can be reached from several checks in one frame and then again from
            // OnDestroy; the flag makes the release and report happen once.
            if (ended) return;
            ended = true;
            if (npc != null) NpcHold.Release(npc, key);
            if (tell && spell != null && NetworkServer.active) spell.SvHoundsDone(castId, transform.position);
            Plugin.Log.LogInfo("Ninja Hounds: " + bites + " bite(s).");
            Destroy(gameObject);
        }

        void OnDestroy()
        {
            // Covers destruction from outside Finish, such as a scene change, so the hold is still
            // released.
            if (ended) return;
            ended = true;
            if (npc != null) NpcHold.Release(npc, key);
        }
    }
}
