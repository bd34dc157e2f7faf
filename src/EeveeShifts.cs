using System;
using BepInEx.Configuration;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal static class EeveeAim
    {
        // The nearest teammate under the crosshair; null when nobody is there or the
        // shot stopped at the map first.
        public static Pawn Teammate(Spell spell, Pawn caster, float range)
        {
            Vector3 origin; Vector3 forward;
            PokeAim.Get(caster, out origin, out forward);
            Combat.TargetHit hit = Combat.CastForTarget(caster.netIdentity, spell.netIdentity, origin, forward, range, 0.4f);
            Pawn target = hit.Player != null ? hit.Player.GetComponentInParent<Pawn>() : null;
            // This rejects the caster, the dead, and any pawn carrying a PawnAIFollower.
            if (target == null || target == caster || target.IsDead || target.GetComponent<PawnAIFollower>() != null)
                return null;
            return target;
        }

        // Hand the teammate's caster one more spell, narrated by the caster Eevee
        // rather than by the borrowed card itself.
        public static void Double(Spell announcer, Pawn pawn, Spell cast)
        {
            // Null input or a spell DittoBorrow will not copy does nothing.
            if (pawn == null || cast == null || !DittoBorrow.Copyable(cast)) return;
            new GameObject("MOD_EeveeDouble").AddComponent<EeveeDoubleRunner>().Init(announcer, pawn, cast);
        }
    }

    // One frame behind the original cast; then the ordinary Ditto re-aim and
    // existing-status rules decide what, if anything, the teammate handles.
    internal class EeveeDoubleRunner : MonoBehaviour
    {
        private Spell announcer;
        private Pawn pawn;
        private Spell cast;
        private int frames;

        public void Init(Spell announcer, Pawn pawn, Spell cast)
        {
            this.announcer = announcer;
            this.pawn = pawn;
            this.cast = cast;
        }

        private void Update()
        {
            // The first Update only counts. The borrowed cast runs on the second, one frame after
            // the teammate's own cast.
            if (++frames < 2) return;
            try
            {
                GameObject card; int catalogued; string name;
                // This runs only on the server for a living teammate, and only if the card can be
                // both located and cast.
                if (NetworkServer.active && pawn != null && !pawn.IsDead && cast != null
                    && DittoBorrow.Locate(cast, out card, out catalogued, out name)
                    && DittoBorrow.Cast(pawn, card, catalogued, name))
                {
                    DittoCasts.Hush(announcer, pawn, card);
                    if (announcer != null)
                        announcer.RpcPlayEffect(
                            (SpellEffectType)Fx.EeveeHelpUsedCode, pawn.transform.position,
                            new Quaternion(pawn.netId, 0f, 0f, 0f));
                }
            }
            catch (Exception e) { Plugin.Log.LogError("Eevee double cast failed: " + e); }
            // This is one attempt only, whether it succeeded, found nothing or threw.
            Destroy(gameObject);
        }
    }
}
