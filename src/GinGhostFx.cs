/*
 * Two timed particle effects built on MayuriAnim. One sends pale motes rising around a living
 * pawn; the other drops venom from an NPC that is looked up by id each frame. Each Tick returns
 * false as soon as its target is missing or dead, and true otherwise.
 */
using UnityEngine;

namespace JujutsuWand {
    // Follows a specific pawn. Stops being valid if they do.
    internal class GinGhostFx : MayuriAnim {
        YAPYAP.Pawn pawn;
        ParticleSystem motes;

        public void Init(YAPYAP.Pawn pawn, float seconds) {
            this.pawn = pawn;
            motes = Particles("motes", 160, -0.05f);
            Begin(seconds);
        }

        protected override bool Tick(float k, float dt) {
            if (pawn == null || pawn.IsDead) {
                return false;
            }
            // Nothing is drawn for the local player while in first person.
            if (pawn.isLocalPlayer && Bones.InFirstPerson(pawn)) {
                // Returns true so the effect keeps running, and emission resumes once the view
                // changes.
                return true;
            }
            // Emits at most one mote per frame, with chance dt·60. That is certain at 60 fps or
            // slower, so the rate tops out near 60 per second.
            if (UnityEngine.Random.value < dt * 60f) {
                Vector3 at = pawn.transform.position + new Vector3(UnityEngine.Random.Range(-0.4f, 0.4f),
                    UnityEngine.Random.Range(0.1f, 1.9f), UnityEngine.Random.Range(-0.4f, 0.4f));
                Fx.Emit(motes, at, Vector3.up * 0.3f, UnityEngine.Random.Range(0.06f, 0.14f), 0.8f,
                        new Color(0.85f, 0.9f, 1f, 0.6f));
            }
            return true;
        }
    }

    // Venom drips off a poisoned NPC until it dies or the time runs out.
    internal class GinPoisonFx : MayuriAnim {
        uint npcId;
        ParticleSystem drops;

        public void Init(uint npcId, float seconds) {
            this.npcId = npcId;
            drops = Particles("drops", 120, 0.8f);
            // Duration is kept between 0.5 and 60 seconds.
            Begin(Mathf.Clamp(seconds, 0.5f, 60f));
        }

        protected override bool Tick(float k, float dt) {
            // Looked up by id on every frame rather than held as a reference.
            YAPYAP.NpcBehaviour npc = MayuriKit.NpcById(npcId);
            if (npc == null || npc.IsKilled) {
                return false;
            }
            // About 25 drops per second at normal frame rates.
            if (UnityEngine.Random.value < dt * 25f) {
                Fx.Emit(drops, npc.CenterPosition + UnityEngine.Random.insideUnitSphere * 0.4f,
                        Vector3.down * 0.3f, UnityEngine.Random.Range(0.06f, 0.12f), 0.9f, Fx.GinVenom);
            }
            return true;
        }
    }
}
