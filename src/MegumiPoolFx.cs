/*
 * Shadow-themed effects built from primitives, lines and particles. MegumiShadow caches its
 * materials in static fields, building each on first use, and can hide a decoy pawn. MegumiPoolFx
 * and MegumiHandSignFx each draw once in Init, then advance their own clock in Update, redraw, and
 * destroy their object when time runs out. The pool scales everything by one strength that eases
 * in over 0.3 s and out over the last 0.4 s. The hand sign also ends if its pawn is gone, follows
 * the hands for 1.3 s and bursts into motes at 0.8 s.
 */
using TMPro;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Shared shadow look: lazily built materials, colours and decoy hiding.
    internal static class MegumiShadow
    {
        public static readonly Color Violet = new Color(0.6f, 0.35f, 1f, 1f);
        public static readonly Color DeepViolet = new Color(0.2f, 0.07f, 0.4f, 1f);
        public static readonly Color InkColor = new Color(0.025f, 0.02f, 0.045f, 1f);

        /// <summary>
        /// Each getter rebuilds its material when the cached one is null, which also covers a
        /// destroyed material, since a destroyed UnityEngine.Object compares equal to null.
        /// </summary>
        private static Material ink;
        private static Material white;
        private static Material glow;
        private static Material ivory;
        private static Shader lit;
        /// <summary>
        /// Set after the first lookup so a missing URP Lit shader is searched for only once; lit
        /// then stays null and every later Make falls back to a solid.
        /// </summary>
        private static bool litChecked;

        public static Material Ink
        {
            get
            {
                if (ink == null)
                    ink = Make(InkColor, new Color(0.1f, 0.03f, 0.22f, 1f), 0.92f);
                return ink;
            }
        }

        public static Material White
        {
            get
            {
                if (white == null)
                    white = Make(new Color(0.88f, 0.88f, 0.94f, 1f),
                        new Color(0.3f, 0.26f, 0.45f, 1f), 0.6f);
                return white;
            }
        }

        public static Material Glow
        {
            get
            {
                // Glow is built with Fx.Solid instead of Make, so it is a solid even when URP Lit
                // exists.
                if (glow == null)
                    glow = Fx.Solid(new Color(0.78f, 0.55f, 1f, 1f), 3f, false);
                return glow;
            }
        }

        public static Material Ivory
        {
            get
            {
                if (ivory == null)
                    ivory = Make(new Color(0.72f, 0.68f, 0.84f, 1f),
                        new Color(0.18f, 0.12f, 0.3f, 1f), 0.5f);
                return ivory;
            }
        }

        // A URP Lit material when the shader is there, else a plain solid.
        private static Material Make(Color baseColor, Color emission, float smoothness)
        {
            if (!litChecked)
            {
                litChecked = true;
                lit = Shader.Find("Universal Render Pipeline/Lit");
            }
            if (lit == null)
                return Fx.Solid(baseColor, 0.2f, false);

            // HideAndDontSave keeps these materials out of the hierarchy and out of saved scenes.
            var mat = new Material(lit)
            {
                name = "MOD_MegumiShadow",
                hideFlags = HideFlags.HideAndDontSave
            };
            // Each property is set only if the shader has it, so a Lit variant lacking one keeps
            // its default.
            if (mat.HasProperty("_BaseColor"))
                mat.SetColor("_BaseColor", baseColor);
            if (mat.HasProperty("_Smoothness"))
                mat.SetFloat("_Smoothness", smoothness);
            if (mat.HasProperty("_Metallic"))
                mat.SetFloat("_Metallic", 0.15f);
            if (mat.HasProperty("_EmissionColor"))
            {
                // URP Lit ignores _EmissionColor unless the _EMISSION keyword is on; the realtime
                // emissive flag lets the emission feed realtime global illumination.
                mat.EnableKeyword("_EMISSION");
                mat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
                mat.SetColor("_EmissionColor", emission);
            }
            return mat;
        }

        // Hides a decoy pawn's renderers (particles excepted), name tag and
        // follow light.
        public static void HideDecoy(Pawn pawn)
        {
            if (pawn == null) return;
            // Any exception while hiding is caught and dropped, so whatever was hidden before it
            // stays hidden.
            try
            {
                // Only active children are searched; particle renderers stay on so effects
                // attached to the decoy keep showing, and renderers already off are left alone.
                foreach (var r in pawn.GetComponentsInChildren<Renderer>(false))
                {
                    if (r != null && r.enabled && !(r is ParticleSystemRenderer))
                        r.enabled = false;
                }
                TMP_Text label = pawn.View != null ? pawn.View.PlayerNameText : null;
                if (label != null && label.gameObject.activeSelf)
                    label.gameObject.SetActive(false);
                var follower = pawn.GetComponent<PawnAIFollower>();
                if (follower != null && follower.followLight != null
                    && follower.followLight.gameObject.activeSelf)
                    follower.followLight.gameObject.SetActive(false);
            }
            catch (System.Exception) { }
        }

        public static GameObject Part(Transform parent, PrimitiveType type, Vector3 pos,
            Vector3 scale, Vector3 euler, Material mat)
        {
            return Fx.Part(parent, type, pos, scale, euler, mat);
        }
    }

    // A dark pool on the ground: grows in, wobbling rim, outward ripple and
    // rising wisps, then shrinks away and destroys itself.
    internal class MegumiPoolFx : MonoBehaviour
    {
        private float life;
        private float size;
        private float t;
        private Transform disc;
        private Material discMat;
        private LineRenderer rim;
        private LineRenderer ripple;
        private ParticleSystem wisps;

        public void Init(Vector3 at, float life, float size)
        {
            transform.position = at;
            // Clamped so life stays within 0.3 to 60 s and radius within 0.2 to 6; a life of 0.1
            // becomes 0.3.
            this.life = Mathf.Clamp(life, 0.3f, 60f);
            this.size = Mathf.Clamp(size, 0.2f, 6f);
            discMat = Fx.Tinted(new Color(0.02f, 0.01f, 0.04f, 0f));
            // The disc starts near zero size; the Step call at the end of Init sets its real scale
            // at once.
            disc = Fx.Part(transform, PrimitiveType.Cylinder, Vector3.up * 0.03f,
                new Vector3(0.01f, 0.004f, 0.01f), Vector3.zero, discMat).transform;
            rim = Fx.NewLine(transform, "rim");
            rim.sharedMaterial = Fx.SoftLine;
            rim.loop = true;
            rim.positionCount = 40;
            ripple = Fx.NewLine(transform, "ripple");
            ripple.sharedMaterial = Fx.SoftLine;
            ripple.loop = true;
            ripple.positionCount = 40;
            wisps = Fx.NewParticles(transform, "wisps", 120, -0.05f);
            Step();
        }

        private void Update()
        {
            t += Time.deltaTime;
            // The lifetime check comes before Step, so no frame is drawn with t past life.
            if (t >= life)
            {
                Destroy(gameObject);
                return;
            }
            Step();
        }

        private void Step()
        {
            // Ease-out growth over 0.3 s: at t = 0.15, grow is 0.5 and becomes 1 − 0.25 = 0.75.
            float grow = Mathf.Clamp01(t / 0.3f);
            grow = 1f - (1f - grow) * (1f - grow);
            // fade falls to 0 over the last 0.4 s; k multiplies both, so radius, opacity and wisp
            // rate all follow one curve.
            float fade = Mathf.Clamp01((life - t) / 0.4f);
            float k = grow * fade;
            float r = size * k;
            Vector3 at = transform.position;

            // The cylinder primitive is 1 unit across, so 2·r gives the disc radius r; its height
            // stays fixed.
            disc.localScale = new Vector3(r * 2f, 0.004f, r * 2f);
            Fx.SetColor(discMat, new Color(0.02f, 0.01f, 0.04f, 0.93f * k));

            for (int i = 0; i < 40; i++)
            {
                float a = i / 40f * Mathf.PI * 2f;
                float wobble = 1f + 0.05f * Mathf.Sin(a * 5f + t * 6f);
                rim.SetPosition(i, at + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * r * wobble
                    + Vector3.up * 0.05f);
            }
            Fx.SetLine(rim, MegumiShadow.Violet, 0.8f * k, 0.07f);

            // The ripple restarts every 1/1.2 ≈ 0.83 s, growing from the centre to r while its
            // alpha falls from 0.7·k to 0; the 0.01 floor keeps the radius above zero.
            float wave = Mathf.Repeat(t * 1.2f, 1f);
            Fx.Circle(ripple, at + Vector3.up * 0.045f, Vector3.right, Vector3.forward,
                Mathf.Max(0.01f, r * wave));
            Fx.SetLine(ripple, MegumiShadow.DeepViolet, 0.7f * k * (1f - wave), 0.05f);

            // At most one wisp per frame, with chance 0.5·k, so a full-strength pool emits on
            // about half its frames; the spawn point is uniform over the disc.
            if (UnityEngine.Random.value < 0.5f * k)
            {
                Vector2 p = UnityEngine.Random.insideUnitCircle * r;
                Fx.Emit(wisps, at + new Vector3(p.x, 0.05f, p.y),
                    Vector3.up * UnityEngine.Random.Range(0.4f, 1.2f),
                    UnityEngine.Random.Range(0.08f, 0.2f),
                    UnityEngine.Random.Range(0.5f, 1f),
                    UnityEngine.Random.value < 0.6f
                        ? new Color(0.05f, 0.02f, 0.1f, 0.8f)
                        : new Color(0.45f, 0.25f, 0.85f, 0.7f));
            }
        }

        private void OnDestroy()
        {
            if (discMat != null)
                Destroy(discMat);
        }
    }

    // A glowing hand-sign outline between the pawn's hands: grows in,
    // bursts into motes, then fades and destroys itself.
    internal class MegumiHandSignFx : MonoBehaviour
    {
        /// <summary>
        /// Eleven 2D points of a closed hand-sign shape, x along the pawn's side and y up, later
        /// multiplied by scale.
        /// </summary>
        private static readonly Vector2[] Outline = new Vector2[]
        {
            new Vector2(-0.08f, -0.13f),
            new Vector2(-0.13f, 0.01f),
            new Vector2(-0.11f, 0.15f),
            new Vector2(-0.05f, 0.25f),
            new Vector2(-0.01f, 0.11f),
            new Vector2(0.06f, 0.09f),
            new Vector2(0.2f, 0.03f),
            new Vector2(0.23f, -0.01f),
            new Vector2(0.19f, -0.05f),
            new Vector2(0.06f, -0.08f),
            new Vector2(0f, -0.13f)
        };

        private Pawn pawn;
        private float t;
        private LineRenderer glow;
        private LineRenderer core;
        private ParticleSystem motes;
        private bool burst;

        public void Init(Pawn pawn)
        {
            this.pawn = pawn;
            glow = Line("glow", Fx.SoftLine);
            core = Line("core", Fx.LineMaterial);
            motes = Fx.NewParticles(transform, "motes", 80, -0.05f);
            Place(0f);
        }

        private LineRenderer Line(string name, Material mat)
        {
            var line = Fx.NewLine(transform, name);
            line.sharedMaterial = mat;
            line.loop = true;
            line.positionCount = Outline.Length;
            return line;
        }

        private void Place(float k)
        {
            if (pawn == null) return;
            // Recomputed every frame so the sign tracks the hands as they move.
            Vector3 left = Bones.Hand(pawn, true);
            Vector3 right = Bones.Hand(pawn, false);
            Vector3 forward = DomainHelpers.Flat(Bones.Facing(pawn));
            // Cross(up, forward) points to the right of forward: for forward = +Z it gives +X.
            Vector3 side = Vector3.Cross(Vector3.up, forward).normalized;
            bool firstPerson = Bones.InFirstPerson(pawn);
            // Pawn height scale is clamped to 0.3–3, then multiplied by 0.8 in first person and
            // 1.4 otherwise; for a scale-1 pawn in third person the centre sits 0.35 in front of
            // the hands and 0.14 above.
            float scale = Mathf.Clamp(pawn.transform.lossyScale.y, 0.3f, 3f)
                * (firstPerson ? 0.8f : 1.4f);
            Vector3 center = (left + right) * 0.5f
                + forward * (firstPerson ? 0.35f : 0.25f) * scale
                + Vector3.up * (firstPerson ? 0f : 0.1f) * scale;
            for (int i = 0; i < Outline.Length; i++)
            {
                // k grows the shape from 60% to 100%; at full size in that case the outline
                // reaches 0.23·1.4 ≈ 0.32 to the side.
                Vector3 p = center + (side * Outline[i].x + Vector3.up * Outline[i].y)
                    * scale * Mathf.Lerp(0.6f, 1f, k);
                glow.SetPosition(i, p);
                core.SetPosition(i, p);
            }
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (t >= 1.3f || pawn == null)
            {
                Destroy(gameObject);
                return;
            }
            float grow = Mathf.Clamp01(t / 0.25f);
            // Lines fade between 0.75 and 1.0 s and stay invisible for the rest of the 1.3 s.
            float fade = 1f - Mathf.Clamp01((t - 0.75f) / 0.25f);
            Place(grow);
            Fx.SetLine(glow, MegumiShadow.Violet, 0.9f * fade, 0.09f);
            Fx.SetLine(core, Color.white, fade, 0.02f);
            // At 0.8 s, while the lines are partly faded, 30 motes spawn at random outline corners
            // read back from glow, so they sit on the current shape; burst keeps this to once.
            if (!burst && t >= 0.8f)
            {
                burst = true;
                for (int i = 0; i < 30; i++)
                {
                    Vector3 p = glow.GetPosition(UnityEngine.Random.Range(0, Outline.Length));
                    Fx.Emit(motes, p, UnityEngine.Random.insideUnitSphere * 1.2f,
                        UnityEngine.Random.Range(0.03f, 0.07f),
                        UnityEngine.Random.Range(0.3f, 0.6f),
                        UnityEngine.Random.value < 0.5f ? Color.white : MegumiShadow.Violet);
                }
            }
        }
    }
}
