/*
 * Draws a wire from the caster's wand tip, or chest, to an anchor point. The wire shoots out in
 * 0.08 s, holds, and in its last 0.2 s its near end slides to the anchor.
 */
using UnityEngine;

namespace JujutsuWand {
    // A wire straightening between you and a point.
    internal class GinSnapFx : MayuriAnim {
        YAPYAP.Spell spell;
        YAPYAP.Pawn pawn;
        Vector3 anchor;
        LineRenderer line;
        ParticleSystem chips;

        public void Init(YAPYAP.Spell spell, YAPYAP.Pawn pawn, Vector3 anchor, float time) {
            this.spell = spell;
            this.pawn = pawn;
            this.anchor = anchor;
            line = Line("line", 2);
            chips = Particles("chips", 40, 1f);
            // A single burst of 12 chips at the anchor when the wire is made.
            for (int i = 0; i < 12; i++) {
                Fx.Emit(chips, anchor, UnityEngine.Random.onUnitSphere * 3f, UnityEngine.Random.Range(0.04f, 0.1f),
                        0.6f, new Color(0.5f, 0.45f, 0.4f, 1f));
            }
            // The extra 0.2 s is the retract window, which Tick measures from life − 0.2.
            Begin(Mathf.Clamp(time, 0.3f, 4f) + 0.2f);
        }

        protected override bool Tick(float k, float dt) {
            // Re-read every frame so the wire follows the wand. Without a tip it falls back to 1.3
            // units above the pawn, and without a pawn to the anchor.
            Vector3 from = PokeAim.WandTip(spell, out Vector3 tip)
                ? tip
                : (pawn != null ? pawn.transform.position + Vector3.up * 1.3f : anchor);
            // The wire reaches out to the anchor, then retracts at the end.
            float reach = Mathf.Clamp01(t / 0.08f);
            float retract = Mathf.Clamp01((t - (life - 0.2f)) / 0.2f);
            Vector3 tipReach = Vector3.Lerp(from, anchor, reach);
            Vector3 tipBack = Vector3.Lerp(from, anchor, retract);
            line.SetPosition(0, tipBack);
            line.SetPosition(1, tipReach);
            Fx.SetLine(line, Fx.GinSteel, 1f - retract * 0.5f, 0.05f);
            return true;
        }
    }
}
