/*
 * Finds the aimed point and drops it to the floor below. Every 0.25 s for the set duration, it
 * holds each living, unprotected NPC within the radius for 0.45 s. Each hold is refreshed before
 * it runs out, so a monster stays frozen while it stands in the mist and is released soon after it
 * leaves or the mist ends. The set counts distinct NPCs for the final log line.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Lingering Mist.  Plants down at range and freezes any monster that
    /// stands in it while it lasts.
    /// </summary>
    public class MuichiroMistSpell : SanjiKitSpell
    {
        private const int MistCode = Fx.MuichiroMistCode;

        protected override string Label => "Lingering Mist";

        protected override void Cast()
        {
            Vector3 aimOrigin;
            Vector3 aimDir;
            PokeAim.Get(casterPawn, out aimOrigin, out aimDir);
            Combat.TargetHit hit = Combat.CastForTarget(
                NetworkcasterIdentity, netIdentity,
                aimOrigin, aimDir,
                Mathf.Clamp(Cfg.MuichiroMistRange.Value, 2f, 60f), 0.3f);
            // On a miss, the point is moved 0.5 back toward the caster along the aim.
            Vector3 at = hit.Found ? hit.Point : hit.Point - aimDir * 0.5f;
            // The search for a floor goes down at most 8.
            Vector3 centre = Combat.FloorBelow(at, casterPawn.transform, 8f);

            float radius = Mathf.Clamp(Cfg.MuichiroMistRadius.Value, 1f, 25f);
            float seconds = Mathf.Clamp(Cfg.MuichiroMistSeconds.Value, 1f, 60f);

            HashSet<NpcBehaviour> held = new HashSet<NpcBehaviour>();
            SanjiKitRepeat.Run("MuichiroMist", 0f, 0.25f, seconds, delegate (int i)
            {
                foreach (NpcBehaviour npc in Combat.FindEnemies(centre + Vector3.up, radius))
                {
                    if (npc == null || npc.IsKilled || Combat.IsProtectedNpc(npc))
                    {
                        continue;
                    }

                    // The 0.45 s hold outlasts the 0.25 s tick, so it never lapses while the NPC
                    // stays inside. Only NPCs whose Add returns true are recorded, and the set
                    // ignores repeats.
                    if (NpcHold.Add(npc, "MuichiroMist", 0.45f))
                    {
                        held.Add(npc);
                    }
                }

                return true;
            }, delegate ()
            {
                Plugin.Log.LogInfo(string.Format("Lingering Mist held {0} monster(s).", held.Count));
            });

            Send(MistCode, centre, new Quaternion(radius, seconds, 0f, 0f));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != MistCode)
            {
                return false;
            }

            GameObject go = new GameObject("MOD_MuichiroMistFx");
            MuichiroMistFx fx = go.AddComponent<MuichiroMistFx>();
            // The data carries the radius in x and the duration in y.
            fx.Init(position, data.x, data.y, false);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }
}
