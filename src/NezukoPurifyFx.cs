/*
 * Builds two pink flame effects around pawns: a short burst that spirals flames up a target, with
 * a thread from the caster, and a lasting one that follows a pawn with rising flames, coiling
 * vines and a horn. Each Init stores its pawns, builds its particle system and lines, and calls
 * Hook last. After that, Tick or Emit re-places every piece each frame from the pawn's current
 * transform and the progress value k.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Pink flames spiral up around the target, with a wavering thread drawn to it from the caster that fades out over the effect's life.</summary>
    internal class NezukoPurifyFx : DemonSlayerFx
    {
        /// <summary>
        /// When this becomes null, Tick destroys the whole effect object.
        /// </summary>
        private Pawn target;
        private Pawn caster;
        private ParticleSystem ps;
        private LineRenderer thread;

        public void Init(Pawn target, Pawn caster)
        {
            this.target = target; this.caster = caster; life = 1.6f;
            ps = Fx.NewParticles(transform, "flames", 200, -0.5f);
            // The thread exists only when a caster is given, so Tick checks both the line and the
            // caster before drawing it.
            if (caster != null)
                thread = DemonSlayerKit.Line(transform, "thread", 16, false);
            Hook();
        }

        protected override void Tick(float k)
        {
            if (target == null)
            { Destroy(gameObject); return; }
            Vector3 feet = target.transform.position;
            for (int i = 0; i < 3; i++)
            {
                // Three flames sit 2.1 rad apart and rise from 0 to 2 over and over, staggered by
                // a third of a cycle. The ring narrows from 0.6 at the feet to 0.2 at the top. For
                // example, at t=0.5 and i=1, up = Repeat(1.13,1)*2 = 0.26 and the radius is about
                // 0.55.
                float a = t * 9f + i * 2.1f;
                float up = Mathf.Repeat(t * 1.6f + i * 0.33f, 1f) * 2f;
                Vector3 p = feet + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * Mathf.Lerp(0.6f, 0.2f, up / 2f)
                          + Vector3.up * up;
                // Emission stops once k reaches 0.8, so the last flames can finish before the
                // effect ends.
                if (k < 0.8f)
                    Fx.Emit(ps, p, Vector3.up * 0.6f, Random.Range(0.12f, 0.24f), 0.45f, NezukoFx.Flame());
            }
            if (thread != null && caster != null)
            {
                // The thread runs from 1.2 above the caster to 1 above the target's feet.
                Vector3 a = caster.transform.position + Vector3.up * 1.2f;
                Vector3 b = feet + Vector3.up;
                for (int i = 0; i < thread.positionCount; i++)
                {
                    // u runs 0 to 1 along the points. The sine arch lifts the middle by 0.4, and a
                    // fresh 0.04 jitter each frame makes the thread waver.
                    float u = i / (float)(thread.positionCount - 1);
                    thread.SetPosition(i, Vector3.Lerp(a, b, u)
                        + Vector3.up * Mathf.Sin(u * Mathf.PI) * 0.4f + Random.insideUnitSphere * 0.04f);
                }
                // Alpha is 0.8*(1-k), so it reaches 0.4 at k=0.5 and fades to nothing as k nears
                // 1.
                Fx.SetLine(thread, NezukoFx.Pink, 0.8f * (1f - k), 0.08f);
            }
        }
    }

    /// <summary>Flames rise around the pawn, three vines coil up its body and a small horn sits on its head (hidden for the local player) while the effect lasts.</summary>
    internal class NezukoAwakenFx : DemonSlayerFollow
    {
        /// <summary>
        /// Holds three lines, each drawn as its own helix around the pawn.
        /// </summary>
        private readonly System.Collections.Generic.List<LineRenderer> vines = new System.Collections.Generic.List<LineRenderer>();
        private Transform horn;

        public void Init(Pawn pawn, float seconds)
        {
            Begin(pawn, seconds, 260, -0.6f);
            for (int i = 0; i < 3; i++)
                vines.Add(DemonSlayerKit.Line(transform, "vine" + i, 18, false));
            horn = DemonSlayerKit.Shape(transform, PrimitiveType.Capsule, Vector3.zero,
                new Vector3(0.06f, 0.12f, 0.06f), NezukoFx.Pink, mats).transform;
            // Gives a one-off puff at chest height when the effect starts.
            NezukoFx.Puff(pawn.transform.position + Vector3.up, 1.3f);
        }

        protected override void Emit(Vector3 feet, float k)
        {
            // There is an 80% chance per call to spawn one flame inside a 0.8-wide column that is
            // 1.6 tall.
            if (Random.value < 0.8f)
                Fx.Emit(ps, feet + new Vector3(Random.Range(-0.4f, 0.4f), Random.Range(0f, 1.6f), Random.Range(-0.4f, 0.4f))
                           , Vector3.up * Random.Range(0.8f, 2f), Random.Range(0.12f, 0.26f), 0.4f, NezukoFx.Flame());
            // vis stays at 1 until k passes about 0.83 and then drops to 0 at k=1. For example,
            // k=0.9 gives (0.1)*6 = 0.6.
            float vis = Mathf.Clamp01((1f - k) * 6f);
            for (int v = 0; v < vines.Count; v++)
            {
                LineRenderer lr = vines[v];
                for (int i = 0; i < lr.positionCount; i++)
                {
                    float u = i / (float)(lr.positionCount - 1);
                    // Each vine turns 7 rad, about 1.1 turns, over 1.8 of height. The vines are
                    // offset 2.1 rad from each other and the helix rotates 1.5 rad per unit of t.
                    float a = u * 7f + v * 2.1f + t * 1.5f;
                    lr.SetPosition(i, feet + new Vector3(Mathf.Cos(a) * 0.45f, u * 1.8f, Mathf.Sin(a) * 0.45f));
                }
                Fx.SetLine(lr, NezukoFx.Leaf, 0.6f * vis, 0.04f);
            }
            if (horn != null)
            {
                horn.position = feet + Vector3.up * 2.05f + pawn.transform.forward * 0.05f;
                horn.rotation = pawn.transform.rotation * Quaternion.Euler(-15f, 0f, 0f);
                // The horn is hidden for the local player and once the vines have almost faded.
                horn.gameObject.SetActive(!pawn.isLocalPlayer && vis > 0.05f);
            }
        }
    }
}
