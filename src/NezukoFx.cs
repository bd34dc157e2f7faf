/*
 * Holds this character's pink palette and one-shot helpers, plus a component that throws blood
 * drops from caster to target. Kick and Puff only fire the shared arc, burst, sound and shake
 * helpers. NezukoBloodFx moves six drops along an arc over travel seconds from Tick, triggers one
 * landing burst when progress reaches 1, then keeps emitting flame puffs at the landing spot.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Nezuko's FX: pink flame colours, kick slash, and a poof that uses the game's own
    /// when available and falls back to a pink burst</summary>
    internal static class NezukoFx
    {
        public static readonly Color Pink = new Color(1.00f, 0.42f, 0.70f, 1);
        public static readonly Color Hot = new Color(1.00f, 0.78f, 0.90f, 1);
        public static readonly Color Blood = new Color(0.70f, 0.04f, 0.12f, 1);
        public static readonly Color Leaf = new Color(0.35f, 0.75f, 0.35f, 1);

        public static Color Flame()
        {
            // Weighted pick: below 0.25 gives Hot (25%), below 0.80 Pink (55%), the rest the
            // magenta tone (20%).
            float r = Random.value;
            if (r < 0.25f) return Hot;
            if (r < 0.80f) return Pink;
            return new Color(0.95f, 0.25f, 0.55f, 1); // magenta slip: never goes red or orange
        }

        public static void Kick(Vector3 at, Vector3 fwd, float reach, FMODUnity.EventReference impact)
        {
            // A near-zero fwd is replaced by world forward so Cross still yields a side vector;
            // right is flat since it is perpendicular to up.
            var right = Vector3.Cross(Vector3.up, fwd.sqrMagnitude > 0.0001f ? fwd.normalized : Vector3.forward);
            // The arc starts 0.3 reach behind the hit point, tilted slightly upward; the burst
            // sits 0.2 reach ahead.
            DemonSlayerArc.Play(at - fwd * reach * 0.30f, (fwd + Vector3.up * 0.3f).normalized, right, reach * 0.55f, 160f, Pink, Hot, 0.35f, 0.35f);
            DemonSlayerBurst.Play(at + fwd * reach * 0.2f, 1.2f, Pink, Hot, 26, 5f, 0.4f, 0.12f);
            Fx.PlaySound(impact, at);
            Fx.Shake(at, 8f, 0.2f);
        }

        public static void Puff(Vector3 at, float size)
        {
            // GamePoof reports whether it played; only on false does the pink burst stand in.
            if (!Fx.GamePoof(at, size)) DemonSlayerBurst.Play(at, size, Pink, Hot, 18, 2.5f, -0.2f, 0.2f);
        }
    }

    /// <summary>blood drops arc from the caster to the target, burst the instant they land, then flames linger there</summary>
    internal class NezukoBloodFx : DemonSlayerFx
    {
        private Vector3 from, to;
        private float travel, radius;
        private FMODUnity.EventReference impact;
        private ParticleSystem trail;
        private bool burst;
        private readonly System.Collections.Generic.List<Transform> drops = new System.Collections.Generic.List<Transform>();
        private readonly System.Collections.Generic.List<Vector3> offsets = new System.Collections.Generic.List<Vector3>();

        public void Init(Vector3 from, Vector3 to, float travel, float radius, FMODUnity.EventReference impact)
        {
            // travel is floored at 0.05 because Tick divides by it; life adds 1.4 s so flames can
            // linger after the burst.
            this.from = from; this.to = to; this.travel = Mathf.Max(0.05f, travel); this.radius = radius; this.impact = impact;
            life = this.travel + 1.4f;
            for (int i = 0; i < 6; i++)
            {
                drops.Add(DemonSlayerKit.Shape(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * Random.Range(0.09f, 0.16f), NezukoFx.Blood, mats).transform);
                offsets.Add(Random.insideUnitSphere * 0.35f);
            }
            trail = Fx.NewParticles(transform, "trail", 220, 0.2f);
            Hook();
        }

        protected override void Tick(float k)
        {
            float d = Mathf.Clamp01(t / travel);
            for (int i = 0; i < drops.Count; i++)
            {
                if (drops[i] == null) continue;
                // Each later drop trails by 0.03 of the path: when d reaches 1 and the burst hides
                // them, drop 5 is still at 0.85.
                float lag = Mathf.Clamp01(d - i * 0.03f);
                // Sin(lag·π) is 0 at both ends and 1 midway, so the path bulges 0.8 up and each
                // drop's random spread vanishes at caster and target.
                var p = Vector3.Lerp(from, to, lag) + Vector3.up * Mathf.Sin(lag * Mathf.PI) * 0.8f + offsets[i] * Mathf.Sin(lag * Mathf.PI);
                drops[i].position = p;
                drops[i].gameObject.SetActive(!burst);
                if (!burst && trail != null && Random.value < 0.6f) Fx.Emit(trail, p, Random.insideUnitSphere * 0.3f, 0.07f, 0.35f, NezukoFx.Blood);
            }
            // The burst flag makes the landing burst, sound, shake and optional game poof run
            // once; from then on the drops are deactivated.
            if (!burst && d >= 1f)
            {
                burst = true;
                DemonSlayerBurst.Play(to, radius, NezukoFx.Pink, NezukoFx.Hot, 70, 5.5f, -0.6f, 0.3f);
                Fx.PlaySound(impact, to);
                Fx.Shake(to, Mathf.Max(8f, radius * 4f), 0.25f);
                if (Cfg.GameEffects.Value) Fx.GamePoof(to, 0.6f);
            }
            if (burst && trail != null)
            {
                // lingering flames at the landing spot: up to 3 puffs per tick, thinning out over 1.3 s
                for (int i = 0; i < 3; i++)
                {
                    float fade = 1f - Mathf.Clamp01((t - travel) / 1.3f);
                    if (Random.value < fade)
                        Fx.Emit(trail, to + new Vector3(Random.Range(-1f, 1f), 0, Random.Range(-1f, 1f)) * radius * 0.7f,
                            Vector3.up * Random.Range(1f, 2.5f), Random.Range(0.12f, 0.28f), 0.5f, NezukoFx.Flame());
                }
            }
        }
    }
}
