using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Gaara's sand. One shared detail look that every sand effect uses, and the coffin: grains streaming in and
    // swirling until the target is sealed up inside it.
    internal static class GaaraLook
    {
        private static Texture2D grain;

        // The shared sand detail: a small tileable grey value-noise. Every sand material points at this same image so
        // every piece of sand on screen has the same scale and the same tone balance.
        public static Texture2D Grain
        {
            get
            {
                // Built once and shared. A texture destroyed by Unity compares equal to null, so
                // it gets rebuilt.
                if (grain != null)
                {
                    return grain;
                }

                grain = new Texture2D(64, 64, TextureFormat.RGBA32, true);
                grain.wrapMode = TextureWrapMode.Repeat;
                grain.filterMode = FilterMode.Bilinear;
                // HideAndDontSave keeps it out of the hierarchy and out of
                // Resources.UnloadUnusedAssets, so it lasts across scene loads.
                grain.hideFlags = HideFlags.HideAndDontSave;
                var px = new Color32[64 * 64];
                // A fixed seed gives the same noise every run and on every client.
                var rng = new System.Random(9001);
                for (int i = 0; i < px.Length; i++)
                {
                    // Mostly near-uniform with the odd dark grain and the odd bright one.
                    double r = rng.NextDouble();
                    float v = 0.8f + 0.2f * (float)rng.NextDouble();
                    // About 6% of pixels are darkened (0.8–1.0 becomes 0.576–0.72) and about 3%
                    // brightened, capped at 1.
                    if (r < 0.06)
                    {
                        v *= 0.72f;
                    }
                    else if (r > 0.97)
                    {
                        v = Mathf.Min(1f, v * 1.15f);
                    }
                    byte b = (byte)Mathf.RoundToInt(Mathf.Clamp01(v) * 255f);
                    px[i] = new Color32(b, b, b, 255);
                }
                grain.SetPixels32(px);
                // The second argument drops the CPU copy after upload, so the pixels can't be
                // written again afterwards.
                grain.Apply(true, true);
                return grain;
            }
        }

        public static Material Sand(Color c, float glow = 0.04f, float tiling = 3f, bool plain = false)
        {
            Material m = Fx.Solid(c, glow, plain);
            try
            {
                if (Grain != null)
                {
                    GameLook.Pixel(Grain);
                    Fx.SetMainTexture(m, Grain, new Vector2(tiling, tiling));
                }
                // Matte: only a touch of smoothness.
                Fx.SetSmoothness(m, 0.04f);
            }
            catch (Exception)
            {
                // The flat colour alone is the fallback; the whole thing has to run without it.
            }
            return m;
        }

        // A shade along the three sand colours, dark at 0 through mid to light at 1.
        public static Color Shade(float k)
        {
            // Color.Lerp clamps its factor, so k outside 0..1 just gives the dark or light end.
            // For example, k = 0.25 lands halfway between dark and mid.
            return k < 0.5f
                ? Color.Lerp(Fx.GaaraSandDark, Fx.GaaraSandMid, k * 2f)
                : Color.Lerp(Fx.GaaraSandMid, Fx.GaaraSandLight, (k - 0.5f) * 2f);
        }

        // One random colour of sand dust, with the given alpha.
        public static Color Dust(float alpha = 1f)
        {
            Color c = Color.Lerp(Fx.GaaraSandMid, Fx.GaaraSandLight, UnityEngine.Random.value);
            c.a = alpha;
            return c;
        }

        // The object on screen for a networked player, by net id, or null.
        public static GameObject Find(uint netId)
        {
            // Net id 0 counts as no target. The null check covers spawned entries whose objects
            // were already destroyed.
            if (netId != 0 && NetworkClient.spawned.TryGetValue(netId, out var identity) && identity != null)
            {
                return identity.gameObject;
            }
            return null;
        }
    }

    // The coffin closed around Gaara's target: grains streaming in from all round, piling and swirling until it is
    // fully sealed. It follows the target for its lifetime and breaks up early if the target is gone.
    internal class GaaraCoffinFx : MonoBehaviour
    {
        // How long the seal takes to close.
        private const float RiseTime = 0.55f;
        /// <summary>
        /// Only one coffin per id is tracked. A newer one replaces the entry and ends the older
        /// one.
        /// </summary>
        private static readonly Dictionary<int, GaaraCoffinFx> Active = new Dictionary<int, GaaraCoffinFx>();

        private int id;
        private bool localView;
        private float seconds;
        private float t;
        /// <summary>
        /// Starts far in the past, so exp(−(t + 10) × 7) is effectively zero and there is no
        /// squeeze at spawn.
        /// </summary>
        private float squeezeAt = -10f;
        /// <summary>
        /// A value below zero means still sealed. Otherwise it holds the t at which the crumble
        /// began.
        /// </summary>
        private float endAt = -1f;
        private Transform target;

        // The box, measured relative to the target's position.
        private Vector3 centerOffset;
        private float bottomOffset;
        private float radius;
        private float height;

        private Transform shell;
        private readonly List<Transform> bands = new List<Transform>();
        private readonly List<Vector3> bandBase = new List<Vector3>();
        private readonly List<float> bandHeight = new List<float>();
        private Transform main;
        private ParticleSystem grains;
        private ParticleSystem dust;
        private readonly List<Material> mats = new List<Material>();
        private Vector3 lastCenter;

        // A squeeze tightens the seal for a moment and throws grains off it; the final squeeze also breaks it open.
        public static void Squeeze(int id, bool final)
        {
            if (!Active.TryGetValue(id, out GaaraCoffinFx c) || c == null)
            {
                return;
            }
            // The squeeze decays as exp(−7 × elapsed): about 0.5 after 0.1 s and 0.12 after 0.3 s.
            c.squeezeAt = c.t;
            c.Spurt(final ? 70 : 18, final ? 4f : 2f);
            if (final)
            {
                c.End();
            }
        }

        // Holds a live seal shut for at least `seconds` more. A coffin that is already opening stays open, and
        // returns false.
        public static bool Extend(int id, float seconds)
        {
            if (!Active.TryGetValue(id, out GaaraCoffinFx c) || c == null || c.endAt >= 0f)
            {
                return false;
            }
            // `seconds` is a deadline on this coffin's own clock `t`, so it only ever moves later.
            c.seconds = Mathf.Max(c.seconds, c.t + seconds);
            return true;
        }

        public void Init(int id, uint targetId, Vector3 at, float seconds, int kind)
        {
            this.id = id;
            this.seconds = seconds;
            if (Active.TryGetValue(id, out GaaraCoffinFx old) && old != null)
            {
                // The replaced coffin crumbles out on its own. Its OnDestroy leaves this new entry
                // alone.
                old.End();
            }
            Active[id] = this;

            GameObject raw = GaaraLook.Find(targetId);
            target = raw != null ? raw.transform : null;
            Pawn tp = raw != null ? raw.GetComponent<Pawn>() : null;

            // The box runs from the floor to the top of the head: for a Pawn a body-sized box scaled with it, otherwise
            // the object's bounds, or a default size at the spot.
            Bounds body;
            if (tp != null)
            {
                float scale = Mathf.Clamp(tp.transform.lossyScale.y, 0.2f, 4f);
                // A box 1.85 tall centred 0.9 up. At scale 1 it runs from 0.025 below the feet to
                // 1.825 above them.
                body = new Bounds(tp.transform.position + Vector3.up * 0.9f * scale, new Vector3(0.7f, 1.85f, 0.7f) * scale);
            }
            else if (raw != null)
            {
                body = Transmute.BoundsOf(raw);
            }
            else
            {
                body = new Bounds(at + Vector3.up * 0.8f, new Vector3(1f, 1.6f, 1f));
            }
            Vector3 now = target != null ? target.position : at;
            centerOffset = body.center - now;
            bottomOffset = body.min.y - now.y;
            // For that Pawn box: 0.35 + 0.15 gives a radius of 0.5, and the height is 1.85 + 0.2 =
            // 2.05.
            radius = Mathf.Clamp(Mathf.Max(body.extents.x, body.extents.z) + 0.15f, 0.3f, 4f);
            height = Mathf.Clamp(body.size.y + 0.2f, 0.4f, 8f);

            // Seen from his own eyes the box has to stay below them.
            localView = tp != null && Bones.InFirstPerson(tp);
            if (localView)
            {
                // For example, at scale 1 the height is capped at 1.05 m, down from 2.05.
                height = Mathf.Min(height, 1.05f * Mathf.Clamp(tp.transform.lossyScale.y, 0.2f, 4f));
            }

            transform.position = now;
            shell = new GameObject("shell").transform;
            shell.SetParent(transform, false);
            Material banded = Mat(GaaraLook.Sand(Fx.GaaraSandMid, 0.05f, 2.5f));
            Material band = Mat(GaaraLook.Sand(Fx.GaaraSandLight, 0.06f, 3f));
            Material dark = Mat(GaaraLook.Sand(Fx.GaaraSandDark, 0.03f, 3f));
            main = Fx.Part(shell, PrimitiveType.Sphere, Vector3.zero, Vector3.one, Vector3.zero, banded).transform;

            // Bands at even heights up the box, each tilted at random; they show once the rising seal reaches them.
            int rings = Mathf.Clamp(Mathf.RoundToInt(height / 0.28f), 4, 14);
            for (int i = 0; i < rings; i++)
            {
                // Each band sits at the middle of its slice. With 4 bands that is 0.125, 0.375,
                // 0.625 and 0.875 of the height.
                float h = (i + 0.5f) / rings;
                Transform t2 = Fx.Part(shell, PrimitiveType.Sphere, Vector3.zero, Vector3.one,
                    new Vector3(UnityEngine.Random.Range(-14f, 14f), UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(-14f, 14f)),
                    i % 2 == 0 ? band : dark).transform;
                bands.Add(t2);
                // The starting tilt is stored so the spin in Layout is added to it instead of
                // building up frame on frame.
                bandBase.Add(t2.localEulerAngles);
                bandHeight.Add(h);
            }

            grains = Fx.NewParticles(transform, "grains", 700, 0.7f);
            dust = Fx.NewParticles(transform, "dust", 200, -0.02f);
            var ds = dust.sizeOverLifetime;
            ds.enabled = true;
            ds.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.6f, 1f, 1.5f));

            lastCenter = now;
            // Laid out at zero height before the first frame, so the unit-sized parts never show
            // at full size.
            Layout(0f, 0f);
            for (int i = 0; i < 24; i++)
            {
                Vector2 r = UnityEngine.Random.insideUnitCircle.normalized * radius * UnityEngine.Random.Range(1.1f, 1.8f);
                // Dust drawn in off the ground from around the box.
                Fx.Emit(dust, Bottom() + new Vector3(r.x, 0.1f, r.y), new Vector3(-r.x, 0.6f, -r.y) * 0.8f,
                    UnityEngine.Random.Range(0.3f, 0.7f), UnityEngine.Random.Range(0.6f, 1.1f), GaaraLook.Dust(0.5f));
            }
        }

        private Material Mat(Material m)
        {
            mats.Add(m);
            return m;
        }

        private Vector3 Base()
        {
            if (target != null)
            {
                // The last seen position is kept, so after the target goes the coffin stays where
                // it was.
                lastCenter = target.position;
            }
            return lastCenter;
        }

        // The floor of the box, below the target's position by the measured offset.
        private Vector3 Bottom()
        {
            Vector3 c = Base();
            c.y += bottomOffset;
            return c;
        }

        // `k` runs 0..1 up the seal: how high the box has risen. `squeeze` pulls it in by up to 13%.
        private void Layout(float k, float squeeze)
        {
            // The height is floored at 0.02 so the main sphere never gets a zero scale.
            float h = Mathf.Max(0.02f, height * k);
            float r = radius * (1f - 0.13f * squeeze);
            Vector3 floor = Bottom();
            Vector3 middle = Base() + centerOffset;

            // The root sits on the floor, so every child height below is measured up from the
            // bottom.
            transform.position = new Vector3(middle.x, floor.y, middle.z);
            // The cover stays just outside the container width.
            main.localPosition = new Vector3(0f, h * 0.5f, 0f);
            main.localScale = new Vector3(r * 2f * 1.04f, h, r * 2f * 1.04f);

            for (int i = 0; i < bands.Count; i++)
            {
                float y = bandHeight[i] * height;
                var b = bands[i];
                // Bands above the current risen height are hidden with a zero scale.
                if (y > h)
                {
                    b.localScale = Vector3.zero;
                    continue;
                }
                // A band's width follows its own height up the box: narrower at the bottom and top, widest between.
                float along = Mathf.Clamp01(y / Mathf.Max(0.05f, height));
                // Runs sin(0.25π) ≈ 0.71 at the bottom, peaks at 1 about 37% up, and ends at
                // sin(0.92π) ≈ 0.25 at the top. That makes band widths roughly 0.94, 1.1 and 0.69
                // times the diameter.
                float grow = Mathf.Sin(Mathf.Lerp(0.25f, 0.92f, along) * Mathf.PI);
                float band = r * 2f * Mathf.Lerp(0.55f, 1.1f, grow);
                b.localPosition = new Vector3(0f, y, 0f);
                // Thickness is 10% of the box height, clamped to 0.06–0.35.
                b.localScale = new Vector3(band, Mathf.Clamp(height * 0.1f, 0.06f, 0.35f), band);
                // Alternate bands turn opposite ways round the main axis.
                Vector3 a = bandBase[i];
                b.localEulerAngles = new Vector3(a.x, a.y + t * 40f * (i % 2 == 0 ? 1f : -1f), a.z);
            }
        }

        // A burst of grains off the box's wall.
        private void Spurt(int count, float speed)
        {
            if (grains == null)
            {
                return;
            }
            // Seen from inside his own head, the burst comes from low on the wall and goes outwards and down.
            Vector3 centre = localView
                ? Bottom() + Vector3.up * height * 0.4f
                : Base() + centerOffset;
            for (int i = 0; i < count; i++)
            {
                Vector3 d = UnityEngine.Random.onUnitSphere;
                // In first person the grains head slightly downward and get no upward push.
                // Otherwise they rise.
                d.y = localView ? -Mathf.Abs(d.y) * 0.3f : Mathf.Abs(d.y) * 0.6f;
                Vector3 v = d * UnityEngine.Random.Range(0.5f, 1f) * speed + (localView ? Vector3.zero : Vector3.up);
                Fx.Emit(grains, centre + d.normalized * radius, v, UnityEngine.Random.Range(0.03f, 0.08f), UnityEngine.Random.Range(0.5f, 1.1f), GaaraLook.Dust(1f));
            }
        }

        private void End()
        {
            // Ending happens only once. Later calls keep the original endAt.
            if (endAt >= 0f)
            {
                return;
            }
            endAt = t;
            Vector3 centre = Base() + centerOffset;
            if (dust != null)
            {
                for (int i = 0; i < 40; i++)
                {
                    if (localView)
                    {
                        // Outwards off the wall rather than off his head, so the burst doesn't fill his own view.
                        Vector2 off = UnityEngine.Random.insideUnitCircle.normalized * radius * UnityEngine.Random.Range(1.2f, 2f);
                        Vector3 at = Bottom() + new Vector3(off.x, UnityEngine.Random.Range(0.05f, height * 0.6f), off.y);
                        Fx.Emit(dust, at, new Vector3(off.x, 0f, off.y).normalized * UnityEngine.Random.Range(1f, 2.2f),
                            UnityEngine.Random.Range(0.25f, 0.5f), UnityEngine.Random.Range(0.6f, 1.1f), GaaraLook.Dust(0.5f));
                    }
                    else
                    {
                        Vector3 d = UnityEngine.Random.onUnitSphere;
                        d.y = Mathf.Abs(d.y) * 0.5f;
                        Fx.Emit(dust, centre + d * radius * UnityEngine.Random.Range(0.4f, 1f), d * UnityEngine.Random.Range(1f, 2.5f),
                            UnityEngine.Random.Range(0.4f, 0.9f), UnityEngine.Random.Range(0.8f, 1.5f), GaaraLook.Dust(0.55f));
                    }
                }
            }
            Fx.Shake(centre, 8f, 0.12f);
        }

        private void LateUpdate()
        {
            float dt = Time.deltaTime;
            t += dt;
            // The target vanishing after the first 0.2 s ends the coffin.
            if (target == null && t > 0.2f && endAt < 0f)
            {
                End();
            }
            // Ends at the latest 1.5 s past the deadline, even if no final squeeze comes.
            if (endAt < 0f && t > seconds + 1.5f)
            {
                End();
            }

            if (endAt >= 0f)
            {
                // Sinking back into the ground and spreading out, while grains keep falling off it.
                float k = Mathf.Clamp01((t - endAt) / 0.9f);
                if (shell != null)
                {
                    shell.localScale = new Vector3(1f + 0.25f * k, Mathf.Max(0.01f, 1f - k), 1f + 0.25f * k);
                    shell.localPosition = Vector3.down * 0.15f * k;
                    if (k >= 1f)
                    {
                        UnityEngine.Object.Destroy(shell.gameObject);
                        // Nulled so later frames skip the shell and don't touch a destroyed
                        // object.
                        shell = null;
                    }
                }
                if (grains != null && k < 1f && UnityEngine.Random.value < 0.9f)
                {
                    Vector2 r = UnityEngine.Random.insideUnitCircle * radius;
                    Fx.Emit(grains, Bottom() + new Vector3(r.x, height * (1f - k) * UnityEngine.Random.value, r.y), UnityEngine.Random.insideUnitSphere * 0.4f,
                        UnityEngine.Random.Range(0.03f, 0.07f), UnityEngine.Random.Range(0.4f, 0.8f), GaaraLook.Dust(1f));
                }
                // The object stays 2.6 s after ending, well past the 0.9 s crumble.
                if (t - endAt > 2.6f)
                {
                    UnityEngine.Object.Destroy(gameObject);
                }
                return;
            }

            float grow = Mathf.Clamp01(t / RiseTime);
            // Ease-out: grow = 0.5 already gives m = 0.75.
            float m = 1f - (1f - grow) * (1f - grow);
            float squeeze = Mathf.Exp(-(t - squeezeAt) * 7f);
            Layout(m, squeeze);

            // Grains swirling in from all round while it rises, and then a steady trickle off the wall once it's whole.
            if (grains == null)
            {
                return;
            }
            Vector3 c = Bottom();
            // Twelve grains per frame while rising. After that it is about 20 a second, at most
            // one per frame once dt exceeds 0.05 s.
            if (grow < 1f)
            {
                for (int i = 0; i < 12; i++)
                {
                    float a = UnityEngine.Random.value * Mathf.PI * 2f;
                    float over = UnityEngine.Random.value * height * m;
                    Vector3 pos = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * radius * UnityEngine.Random.Range(1.05f, 1.45f);
                    Vector3 dir = new Vector3(-Mathf.Sin(a), 0f, Mathf.Cos(a));
                    // Tangential speed swirls the grains, the upward part lifts them, and −pos ×
                    // 1.2 pulls them in towards the wall.
                    Fx.Emit(grains, c + pos + Vector3.up * over, dir * UnityEngine.Random.Range(2f, 4f) + Vector3.up * UnityEngine.Random.Range(1f, 3f) - pos * 1.2f,
                        UnityEngine.Random.Range(0.03f, 0.08f), UnityEngine.Random.Range(0.3f, 0.6f), GaaraLook.Dust(1f));
                }
            }
            else if (UnityEngine.Random.value < dt * 20f)
            {
                float a = UnityEngine.Random.value * Mathf.PI * 2f;
                Vector3 rim = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * radius;
                Fx.Emit(grains, c + rim + Vector3.up * UnityEngine.Random.Range(0.2f, 1f) * height, rim * 0.2f,
                    UnityEngine.Random.Range(0.02f, 0.05f), UnityEngine.Random.Range(0.5f, 0.9f), GaaraLook.Dust(1f));
            }
        }

        private void OnDestroy()
        {
            // The entry is removed only if it still points at this coffin, since a newer one may
            // have replaced it.
            if (Active.TryGetValue(id, out GaaraCoffinFx cur) && cur == this)
            {
                Active.Remove(id);
            }
            // The sand materials made in Init belong to this coffin. The shared Grain texture is
            // left in place.
            foreach (Material m in mats)
            {
                if (m != null)
                {
                    UnityEngine.Object.Destroy(m);
                }
            }
        }
    }
}
