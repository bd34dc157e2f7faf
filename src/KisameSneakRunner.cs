/*
 * Holds the server-side state of one Shark Sneak per caster, with the entries kept in Active under
 * the caster's Pawn. Begin registers a runner and broadcasts mode-on. Each frame, Update ends the
 * sneak when the host stops, the caster dies or time runs out; otherwise it sinks the caster while
 * sprinting and surfaces them once sprinting stops. Sink adds a shield and hides the caster;
 * Surface undoes both, and each one broadcasts a dive effect. End runs once and surfaces first.
 * Round events end every runner, and OnDestroy cleans up even when the object is destroyed without
 * End.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal class KisameSneakRunner : MonoBehaviour
    {
        /// <summary>
        /// Returns null for a null pawn, and also when there is no entry, the runner object was
        /// destroyed, or it has already ended.
        /// </summary>
        public static KisameSneakRunner For(Pawn pawn)
        {
            if (pawn == null)
            {
                return null;
            }

            KisameSneakRunner run;
            if (Active.TryGetValue(pawn, out run) && run != null && !run.ended)
            {
                return run;
            }

            return null;
        }

        public static void Begin(KisameSharkSneakSpell spell, Pawn caster, float duration)
        {
            // The subscription to the round events happens once per process.
            if (!listening)
            {
                listening = true;
                RoundEvents.Started += EndAll;
                RoundEvents.Ended += EndAll;
            }

            GameObject go = new GameObject("MOD_KisameSneak");
            KisameSneakRunner r = go.AddComponent<KisameSneakRunner>();
            r.spell = spell;
            r.caster = caster;
            // The shield key includes the caster's netId, so Surface removes exactly the entry
            // Sink added.
            r.shieldKey = "KisameSneak#" + caster.netId.ToString();
            r.until = Time.time + duration;
            // This replaces any earlier entry for the caster. The spell ends a running sneak
            // instead of calling Begin again.
            Active[caster] = r;

            spell.SvMode(caster, true, duration);
        }

        void Update()
        {
            if (ended)
            {
                return;
            }

            if (!NetworkServer.active)
            {
                End("the host left");
                return;
            }

            if (caster == null || caster.IsDead)
            {
                End("you fell");
                return;
            }

            if (Time.time >= until)
            {
                End("time's up");
                return;
            }

            try
            {
                bool running = caster.Blackboard != null && caster.Blackboard.IsSprinting;

                if (running && !sunk)
                {
                    Sink();
                }
                else if (!running && sunk && Time.time - sunkSince > 0.25f)
                {
                    Surface();
                }
            }
            catch (Exception error)
            {
                Plugin.Log.LogError("Shark Sneak failed: " + error);
                End("error");
            }
        }

        void Sink()
        {
            sunk = true;
            sunkSince = Time.time;
            dives++;

            PlayerShield.Add(caster, shieldKey, 0f);

            try
            {
                PlayerHide.Hide(caster, "KisameSneak");
                // madeInvisible is set only if Hide did not throw, so Surface shows only a caster
                // it actually hid.
                madeInvisible = true;
            }
            catch (Exception error)
            {
                Plugin.Log.LogWarning("Shark Sneak: couldn't hide the caster: " + error.Message);
            }

            if (spell != null)
            {
                // The dive effect is sent the time left plus 0.5 s, and the client adds one more
                // second to its local hide.
                spell.SvDive(caster, true, until - Time.time + 0.5f);
            }
        }

        void Surface()
        {
            // sunk is cleared before the null check, so a missing caster cannot cause repeated
            // surface attempts.
            sunk = false;

            if (caster == null)
            {
                return;
            }

            PlayerShield.Remove(caster, shieldKey);

            try
            {
                if (madeInvisible)
                {
                    PlayerHide.Show(caster, "KisameSneak");
                }

                madeInvisible = false;
            }
            catch (Exception)
            {
            }

            if (spell != null)
            {
                spell.SvDive(caster, false, 0f);
            }
        }

        public void End(string why)
        {
            if (ended)
            {
                return;
            }

            ended = true;

            // Surfacing runs before the mode-off broadcast, so clients get the dive-off effect
            // before the mode-off effect.
            if (sunk)
            {
                Surface();
            }

            try
            {
                if (spell != null && caster != null && NetworkServer.active)
                {
                    spell.SvMode(caster, false, 0f);
                }
            }
            catch (Exception)
            {
            }

            KisameSneakRunner live;
            // The entry is removed only if it still belongs to this runner.
            if (caster != null && Active.TryGetValue(caster, out live) && live == this)
            {
                Active.Remove(caster);
            }

            Plugin.Log.LogInfo(string.Format("Shark Sneak over ({0}) after {1} dive(s).", why, dives));
            Destroy(gameObject);
        }

        static void EndAll()
        {
            List<KisameSneakRunner> live = new List<KisameSneakRunner>(Active.Values);
            foreach (KisameSneakRunner r in live)
            {
                if (r != null)
                {
                    r.End("the round changed");
                }
            }

            Active.Clear();
        }

        void OnDestroy()
        {
            // When the object is destroyed without End, the caster still surfaces, but no mode-off
            // effect is broadcast.
            if (!ended)
            {
                ended = true;
                if (sunk)
                {
                    Surface();
                }
            }

            KisameSneakRunner live;
            if (caster != null && Active.TryGetValue(caster, out live) && live == this)
            {
                Active.Remove(caster);
            }

            // This prunes entries whose Pawn or runner has been destroyed. They are collected
            // first because a Dictionary cannot be changed while it is being enumerated.
            List<Pawn> loose = new List<Pawn>();
            foreach (KeyValuePair<Pawn, KisameSneakRunner> pair in Active)
            {
                if (pair.Key == null || pair.Value == null)
                {
                    loose.Add(pair.Key);
                }
            }

            foreach (Pawn key in loose)
            {
                Active.Remove(key);
            }
        }

        static bool listening;

        static readonly Dictionary<Pawn, KisameSneakRunner> Active = new Dictionary<Pawn, KisameSneakRunner>();

        KisameSharkSneakSpell spell;

        Pawn caster;

        string shieldKey;

        float until;

        bool sunk;

        bool madeInvisible;

        float sunkSince;

        int dives;

        bool ended;
    }
}
