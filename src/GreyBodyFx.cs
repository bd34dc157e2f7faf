/*
 * Temporarily swaps a remote player's body material for a flat grey one, then puts the original
 * back. Apply either extends the timer of the effect already on that pawn or creates a hidden
 * object carrying this component, which installs the override. Update destroys that object once
 * the pawn is gone or dead or the time runs out. OnDestroy then reverts the override, frees the
 * material and clears the shared per-pawn entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    //   ____          ____           _        _____
    //  / ___|_ __ ___| __ )  ___   __| |_   _|  ___|_  __
    // | |  _| '__/ _ \  _ \ / _ \ / _` | | | | |_  \ \/ /
    // | |_| | | |  __/ |_) | (_) | (_| | |_| |  _|  >  <
    //  \____|_|  \___|____/ \___/ \__,_|\__, |_|   /_/\_\
    //                                   |___/  Makes the player grey.
    internal class GreyBodyFx : MonoBehaviour
    {
        private Pawn pawn;
        private Material material;
        private float until;
        private bool applied;
        /// <summary>
        /// Holds one live effect per pawn, so Apply can extend the current effect on repeated casts
        /// instead of stacking overrides.
        /// </summary>
        private static readonly Dictionary<Pawn, GreyBodyFx> Active = new Dictionary<Pawn, GreyBodyFx>();
        public static void Apply(Pawn pawn, float duration)
        {
            if ((UnityEngine.Object)pawn == (UnityEngine.Object)null || pawn.isLocalPlayer ||
                (UnityEngine.Object)pawn.PawnMaterial == (UnityEngine.Object)null)
            {
                return;
            }

            GreyBodyFx existing;
            // The null check catches an entry whose object was destroyed but never removed; such
            // an entry falls through and is replaced below.
            if (Active.TryGetValue(pawn, out existing) && (UnityEngine.Object)existing != (UnityEngine.Object)null)
            {
                // Max keeps the longer timer: with until at 10, time at 5 and duration 3, the new
                // value 8 loses and until stays 10.
                existing.until = Mathf.Max(existing.until, Time.time + duration);
                return;
            }

            GreyBodyFx fx = new GameObject("MOD_GreyBody").AddComponent<GreyBodyFx>();
            fx.pawn = pawn;
            fx.until = Time.time + duration;
            fx.material = Fx.Solid(new Color(0.66f, 0.64f, 0.68f, 1f), 0.12f, false);
            try
            {
                pawn.PawnMaterial.SetOverrideMaterial(fx.material);
                // Set only after the override succeeded, so OnDestroy never reverts an override
                // that was never applied.
                fx.applied = true;
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Curse Mark: couldn't change the player's colour: " + e.Message);
            }

            Active[pawn] = fx;
        }

        private void Update()
        {
            if ((UnityEngine.Object)pawn == (UnityEngine.Object)null || pawn.IsDead || Time.time >= until)
            {
                Destroy((UnityEngine.Object)gameObject);
            }
        }

        private void OnDestroy()
        {
            try
            {
                if (applied && (UnityEngine.Object)pawn != (UnityEngine.Object)null &&
                    (UnityEngine.Object)pawn.PawnMaterial != (UnityEngine.Object)null)
                {
                    pawn.PawnMaterial.RevertOverrideMaterial(material);
                }
            }
            catch (Exception) { }

            if ((UnityEngine.Object)material != (UnityEngine.Object)null)
            {
                Destroy((UnityEngine.Object)material);
            }

            GreyBodyFx cur;
            if ((UnityEngine.Object)pawn != (UnityEngine.Object)null && Active.TryGetValue(pawn, out cur) &&
                (UnityEngine.Object)cur == (UnityEngine.Object)this)
            {
                // Removing the entry only when it is this instance keeps a newer effect for the
                // same pawn registered.
                Active.Remove(pawn);
            }
        }
    }
}
