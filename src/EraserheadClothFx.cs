using UnityEngine;
using Mirror;
using YAPYAP;
using FMODUnity;

namespace JujutsuWand
{
    // A cloth band from the caster's hand, in two forms. The slam: the band streaks to the target,
    // coils into a spiral round it and lands with a dust ring, a burst, a camera shake and the
    // impact sound. The swing: the band runs from his hand to an anchor while he swings.
    internal class EraserheadClothFx : HeroAnim
    {
        private Pawn caster;
        private Transform npc;
        private Vector3 at;
        private bool swing;
        private bool slammed;
        private EventReference impact;
        private LineRenderer band;
        private LineRenderer coil;

        // The streak and the spiral, out of his hand. npc null = end in open space.
        public void InitSlam(Pawn caster, Transform npc, Vector3 at, EventReference impact)
        {
            this.caster = caster;
            this.npc = npc;
            this.at = at;
            this.impact = impact;
            band = Line("band", 16, false);
            coil = Line("coil", 40, false);
            // Slam timeline in seconds: reach by 0.15, coil 0.15 to 0.35, impact at 0.5, fade 0.6
            // to 0.9.
            Begin(0.9f);
        }

        // The band from his hand to the anchor.
        public void InitSwing(Pawn caster, Vector3 anchor, float seconds)
        {
            this.caster = caster;
            this.at = anchor;
            this.swing = true;
            band = Line("band", 16, false);
            Begin(Mathf.Clamp(seconds, 0.3f, 6f));
        }

        private Vector3 Hand()
        {
            // Without a caster the band starts at its own end point.
            return caster != null ? Bones.Hand(caster, false) : at;
        }

        protected override void Tick(float k)
        {
            // Aims 1 unit above the npc's origin and follows it as it moves.
            Vector3 tgt = npc != null ? npc.position + Vector3.up * 1f : this.at;
            Vector3 from = Hand();
            float a = Mathf.Clamp01(t / 0.15f);
            // The swing fades over its last 0.2 s; the slam fades linearly from 0.6 s, e.g. 0.5 at
            // 0.75 s.
            float fade = swing ? Mathf.Clamp01((life - t) / 0.2f) : (t > 0.6f ? 1f - (t - 0.6f) / 0.3f : 1f);
            Vector3 head = Vector3.Lerp(from, tgt, a);
            for (int i = 0; i < band.positionCount; i++)
            {
                float f = i / (float)(band.positionCount - 1);
                // Sag eases off as the head arrives; the slam adds up to 0.18 more, gone by 0.3 s.
                float flutter = (1f - a) * 0.5f + (swing ? 0f : Mathf.Max(0f, 0.3f - t) * 0.6f);
                // Sin(πf) keeps both ends pinned to hand and head; the ripple dies once a reaches
                // 1.
                band.SetPosition(i, Vector3.Lerp(from, head, f) + Vector3.down * (Mathf.Sin(f * Mathf.PI) * flutter) + Vector3.up * (Mathf.Sin(f * 18f + t * 30f) * 0.03f * (1f - a)));
            }
            Fx.SetLine(band, Fx.EraserCloth, 0.95f * fade, 0.07f);
            // The swing never creates a coil, so it must stop here.
            if (swing)
                return;
            float uncoil = Mathf.Clamp01((t - 0.15f) / 0.2f);
            for (int i = 0; i < coil.positionCount; i++)
            {
                // Scaling by uncoil bunches every point at the spiral's start, then unrolls three
                // turns 0.55 wide and 1.2 tall.
                float f = i / (float)(coil.positionCount - 1) * uncoil;
                float ang = f * Mathf.PI * 6f;
                coil.SetPosition(i, tgt + new Vector3(Mathf.Cos(ang) * 0.55f, (f - 0.5f) * 1.2f, Mathf.Sin(ang) * 0.55f));
            }
            Fx.SetLine(coil, Fx.EraserCloth, uncoil > 0f ? 0.9f * fade : 0f, 0.08f);
            // The impact fires once, on the first tick at or after 0.5 s.
            if (!slammed && t >= 0.5f)
            {
                slammed = true;
                // Lands at the npc's feet, not at the raised aim point.
                Vector3 p = npc != null ? npc.position : at;
                HeroDraw.Ring(p + Vector3.up * 0.05f, Vector3.up, 0.2f, 2f, new Color(0.7f, 0.65f, 0.6f, 1f), 0.15f, 0.45f);
                HeroDraw.Burst(p + Vector3.up * 0.2f, new Color(0.6f, 0.56f, 0.52f, 0.8f), 18, 3f, 0.15f, 0.6f, 2f);
                Fx.Shake(p, 8f, 0.2f);
                Fx.PlaySound(impact, p);
            }
        }
    }
}
