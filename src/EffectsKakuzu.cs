using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Kakuzu's effects: the threads that bind a target, and the dark stone material.
    // Resolves a target to the transform it renders from, by network id.
    internal static class KakuzuTarget
    {
        public static Transform Find(uint id)
        {
            // An id of 0 means there is no target.
            if (id == 0) return null;
            return NetworkClient.spawned.TryGetValue(id, out NetworkIdentity ni) && ni != null ? ni.transform : null;
        }

        // Where the target is right now. NPCs expose their own center; pawns are taken at their chest; anything
        // else keeps the mesh's own bound center as its offset from its transform.
        public static Vector3 Center(Transform t, Vector3 fallback, ref Vector3 offset, ref bool haveOffset)
        {
            if (t == null) return fallback;

            NpcBehaviour npc = t.GetComponent<NpcBehaviour>();
            if (npc != null) return npc.CenterPosition;
            Pawn pawn = t.GetComponent<Pawn>();
            if (pawn != null) return Bones.Position(pawn, HumanBodyBones.Chest);

            // The offset is measured once and then reused. The caller owns offset and haveOffset
            // and must keep them from frame to frame.
            if (!haveOffset)
            {
                offset = Transmute.BoundsOf(t.gameObject).center - t.position;
                haveOffset = true;
            }
            return t.position + offset;
        }

        // How far the strings' ends sit from the center, so they wrap the body instead of ending in its middle.
        public static float WrapRadius(Transform t, int kind)
        {
            if (t == null) return 0.3f;
            // Kind 2 is sized like a pawn: 0.34 times the clamped height scale, so 0.34 at scale
            // 1. For anything else, a half-extent of 1 gives 1 * 0.85 = 0.85 after clamping to
            // 0.2..1.8.
            if (kind == 2 || t.GetComponent<Pawn>() != null) return 0.34f * Mathf.Clamp(t.lossyScale.y, 0.3f, 3f);
            Bounds b = Transmute.BoundsOf(t.gameObject);
            return Mathf.Clamp(Mathf.Max(b.extents.x, b.extents.z) * 0.85f, 0.2f, 1.8f);
        }

        // Where each string leaves the caster's body: chest, hands, upper arms, spine and upper chest in turn.
        public static Vector3 BodyPoint(Pawn caster, int i, Vector3 fallback)
        {
            if (caster == null) return fallback;
            // Indices cycle through seven points, so thread 7 leaves the chest again.
            switch (i % 7)
            {
                case 0: return Bones.Position(caster, HumanBodyBones.Chest);
                case 1: return Bones.Hand(caster, true);
                case 2: return Bones.Hand(caster, false);
                case 3: return Bones.Position(caster, HumanBodyBones.LeftUpperArm);
                case 4: return Bones.Position(caster, HumanBodyBones.RightUpperArm);
                case 5: return Bones.Position(caster, HumanBodyBones.Spine);
                default: return Bones.Position(caster, HumanBodyBones.UpperChest);
            }
        }
    }

    // One of Kakuzu's strings: it leaves the caster's body, runs straight at the target, and then winds around it.
    internal class KakuzuThread
    {
        // Points along the straight run to the target.
        private const int Reach = 18;
        // Points in the wrap around the body.
        private const int Wrap = 22;
        private readonly LineRenderer line;
        private readonly float phase, width, turns, height, start;

        public KakuzuThread(Transform parent, float width, float height)
        {
            this.width = width;
            this.height = height;
            phase = Random.value * 10f;
            turns = Random.Range(1.1f, 1.8f);
            start = Random.Range(-0.6f, 0.6f);
            line = Fx.NewLine(parent, "thread");
            // The string is a curve bent around the body: few cap and corner vertices keep it reading as a thread.
            line.numCapVertices = 1;
            line.numCornerVertices = 1;
            line.alignment = LineAlignment.View;
            line.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0.75f);
            line.enabled = false;
        }

        // extend: 0..1 fraction of the way out. wrap: 0..1 blend onto the wrapped tail around the body.
        public void Set(Vector3 from, Vector3 to, float extend, float wrap, float radius, float slack, float t, float alpha)
        {
            if (line == null) return;
            if (extend <= 0.01f || alpha <= 0.01f) { line.enabled = false; return; }
            line.enabled = true;

            Vector3 fwd = to - from;
            // The forward direction is flattened, so the wrap circles the body horizontally
            // whatever the height difference.
            fwd.y = 0f;
            if (fwd.sqrMagnitude < 0.0001f) fwd = Vector3.forward;
            fwd.Normalize();
            Vector3 back = -fwd;

            // The string meets the target's own radius at reach, then winds `turns` further around it, rising:
            // a noose on the body rather than a straight cable buried in the middle of it.
            Vector3 right = Vector3.Cross(Vector3.up, fwd).normalized;
            float riseTo = height - 0.12f * radius;
            // end0 is the offset from the start to the point where the string meets the body: on
            // the wrap circle at angle start, at height riseTo.
            Vector3 end0 = to + (back * Mathf.Cos(start) + right * Mathf.Sin(start)) * radius + Vector3.up * riseTo - from;
            Vector3 along = end0.sqrMagnitude > 0.000001f ? end0.normalized : fwd;
            Vector3 side = Vector3.Cross(Vector3.up, along);
            if (side.sqrMagnitude < 0.0001f) side = Vector3.right;
            side.Normalize();
            Vector3 call = Vector3.Cross(along, side).normalized;

            // The wrap only takes over once the string has fully reached the body.
            int wc = extend >= 0.999f ? Mathf.Clamp(Mathf.RoundToInt(Wrap * Mathf.Clamp01(wrap)), 0, Wrap) : 0;
            line.positionCount = Reach + wc;
            for (int i = 0; i < Reach; i++)
            {
                float f = i / (float)(Reach - 1);
                float d = f * extend;
                // Slack swells along the middle and is zero at both ends; a little per-thread wave keeps the
                // strings from hanging in the same curve.
                float sag = Mathf.Sin(f * Mathf.PI);
                Vector3 p = from + end0 * d;
                p += (side * Mathf.Sin(f * 7.5f + t * 9f + phase) + call * Mathf.Cos(f * 6f + t * 7f + phase * 1.3f)) * slack * sag;
                // The droop grows with distance up to 6 m and fades out as the wrap tightens.
                p += Vector3.down * 0.12f * sag * Mathf.Min(1f, end0.magnitude / 6f) * (1f - Mathf.Clamp01(wrap));
                line.SetPosition(i, p);
            }
            // The wrap winds upward around the body from the point the string met it.
            for (int i = 0; i < wc; i++)
            {
                // The index starts at i + 1, so the first wrap point does not repeat the last
                // point of the straight run.
                float f = (i + 1) / (float)Wrap;
                float ang = start + f * turns * Mathf.PI * 2f;
                float rr = radius * (1f + 0.06f * Mathf.Sin(ang * 3f + phase));
                Vector3 p = to + (back * Mathf.Cos(ang) + right * Mathf.Sin(ang)) * rr + Vector3.up * (riseTo + 0.25f * radius * f);
                line.SetPosition(Reach + i, p);
            }

            Fx.SetLine(line, Fx.KakuzuThread, alpha, width);
        }
    }

    // Kakuzu's threads: one string from each point on the caster's body flies out to the target, wraps the body
    // while the yank holds, then reels back. The strings follow the target's current centre as it moves.
    internal class KakuzuThreadsFx : MonoBehaviour
    {
        private const float Retract = 0.35f;
        private Pawn caster;
        private Transform target;
        private uint targetId;
        private Vector3 point;
        // Cached bounds-centre offset for targets that are neither NPC nor pawn.
        private Vector3 offset;
        private bool haveOffset;
        private float reach, yank, radius;
        private int kind;
        private FMODUnity.EventReference impact;
        private float t;
        private bool grabbed;
        private Vector3 lastAim;
        private readonly List<KakuzuThread> threads = new List<KakuzuThread>();
        private readonly List<float> delays = new List<float>();
        private ParticleSystem dust;

        public void Init(Pawn caster, uint targetId, Vector3 point, float reach, float yank, int kind, int count, FMODUnity.EventReference impact)
        {
            this.caster = caster;
            this.targetId = targetId;
            this.point = point;
            // The floors keep the later divisions by reach from dividing by zero.
            this.reach = Mathf.Max(0.08f, reach);
            this.yank = Mathf.Max(0.05f, yank);
            this.kind = kind;
            this.impact = impact;
            lastAim = point;

            target = KakuzuTarget.Find(targetId);
            radius = target != null ? KakuzuTarget.WrapRadius(target, kind) : 0.3f;
            // String width follows the caster's size.
            float scale = caster != null ? Mathf.Clamp(caster.transform.lossyScale.y, 0.3f, 3f) : 1f;

            for (int i = 0; i < count; i++)
            {
                // Strings wrap the body at heights spread evenly around its centre.
                float height = (i / (float)Mathf.Max(1, count - 1) - 0.5f) * radius * 0.9f;
                float width = Random.Range(0.022f, 0.036f) * scale;
                threads.Add(new KakuzuThread(transform, width, height));
                // The staggered start of 0.025 s per thread, plus jitter, makes the strings leave
                // one after another.
                delays.Add(i * 0.025f + Random.Range(0f, 0.03f));
            }
            dust = Fx.NewParticles(transform, "dust", 80, 0.3f);
        }

        private void LateUpdate()
        {
            float dt = Time.deltaTime;
            t += dt;

            // The target's centre, taken each frame so the strings follow it as it moves.
            if (target == null && targetId != 0) target = KakuzuTarget.Find(targetId);
            // If the target is gone, the strings keep aiming at the last known centre.
            Vector3 aim = target != null ? KakuzuTarget.Center(target, lastAim, ref offset, ref haveOffset) : lastAim;
            lastAim = aim;

            float end = reach + yank + 0.1f;
            for (int i = 0; i < threads.Count; i++)
            {
                float lt = t - delays[i];
                float extend, wrap, oninert;
                if (lt < reach)
                {
                    // The string flies out fast and slows as it approaches.
                    float p = Mathf.Clamp01(lt / reach);
                    // An ease-out: at p = 0.5 the string is 0.75 of the way out.
                    extend = 1f - (1f - p) * (1f - p);
                    wrap = 0f;
                    oninert = 0.3f * (1f - p) + 0.05f;
                }
                else if (lt < end)
                {
                    // Latched: the string blends into its wrap around the body and holds taut.
                    extend = 1f;
                    // The wrap takes 0.16 s to fully form after latching.
                    wrap = Mathf.Clamp01((lt - reach) / 0.16f);
                    oninert = 0.035f;
                }
                else
                {
                    // Out: unwind off the body and reel back.
                    float p = Mathf.Clamp01((lt - end) / Retract);
                    extend = 1f - p;
                    wrap = 0f;
                    oninert = 0.05f + 0.25f * p;
                }

                // Each string leaves its own point on the caster's body.
                Vector3 start = KakuzuTarget.BodyPoint(caster, i, aim);
                threads[i].Set(start, aim, extend, wrap, radius, oninert, t + i * 0.37f, 1f);
            }

            // This uses the effect's own clock, not each thread's delayed one, so the impact fires
            // once at reach.
            if (!grabbed && t >= reach)
            {
                grabbed = true;
                // Kind 0 grabs silently, with no impact sound or shake.
                if (kind != 0)
                {
                    Fx.PlayQuiet(impact, aim, 0.8f);
                    Fx.Shake(aim, 8f, 0.1f);
                }
                for (int i = 0; i < 16; i++)
                    Fx.Emit(dust, aim + Random.insideUnitSphere * radius, Random.insideUnitSphere * 1.6f,
                        Random.Range(0.08f, 0.2f), Random.Range(0.3f, 0.6f), new Color(0.12f, 0.1f, 0.09f, 0.8f));
            }

            if (t > end + Retract + 0.3f) Destroy(gameObject);
        }
    }

    // A cracked dark-stone material with a procedurally made texture.
    internal static class KakuzuStone
    {
        private static Texture2D texture;

        // A worn crack-and-vein texture in near-black rock tones.
        public static Texture2D Texture => texture ? texture : (texture = Make());

        public static Material Material()
        {
            // Each call creates a new material, and the caller owns it.
            var m = Fx.Solid(new Color(0.95f, 0.95f, 0.95f, 1f), 0.06f, false);
            Fx.SetMainTexture(m, Texture, new Vector2(3f, 3f));
            Fx.SetSmoothness(m, 0.08f, -1f);
            return m;
        }

        private static Texture2D Make()
        {
            const int size = 64, cells = 8;
            var t = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                name = "MOD_KakuzuStone", hideFlags = HideFlags.HideAndDontSave,
                wrapMode = TextureWrapMode.Repeat
            };
            // A fixed seed makes every build produce the same texture.
            var random = new System.Random(5309);

            var h = new float[cells * cells];
            for (int i = 0; i < h.Length; i++) h[i] = (float)random.NextDouble();

            var px = new Color[size * size];
            var dark = new Color(0.13f, 0.12f, 0.115f, 1f);
            var light = new Color(0.30f, 0.285f, 0.27f, 1f);
            for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
            {
                float fx = x / (float)size * cells, fy = y / (float)size * cells;
                // Wrapping the cell indices with modulo makes the value noise tile seamlessly
                // under Repeat.
                int x0 = (int)fx, y0 = (int)fy, x1 = (x0 + 1) % cells, y1 = (y0 + 1) % cells;
                float sx = fx - x0, sy = fy - y0;
                float c = Mathf.Lerp(Mathf.Lerp(h[y0 * cells + x0], h[y0 * cells + x1], sx),
                                     Mathf.Lerp(h[y1 * cells + x0], h[y1 * cells + x1], sx), sy);
                // The mix is 75% smooth cell noise and 25% per-pixel grain.
                c = c * 0.75f + (float)random.NextDouble() * 0.25f;
                px[y * size + x] = Color.Lerp(dark, light, c);
            }

            // Fissures carved in near-black: short wandering runs the way cracks do.
            for (int k = 0; k < 9; k++)
            {
                int x = random.Next(size), y = random.Next(size);
                int len = 18 + random.Next(26);
                // dy is never zero, so each crack keeps running vertically. It moves one row on
                // three of every four steps.
                int dx = random.Next(3) - 1, dy = random.Next(2) == 0 ? 1 : -1;
                for (int i = 0; i < len; i++)
                {
                    // The double modulo wraps negative coordinates, so cracks cross the edges and
                    // stay tileable.
                    px[((y % size + size) % size) * size + ((x % size + size) % size)] = new Color(0.05f, 0.045f, 0.045f, 1f);
                    if (random.Next(3) == 0) dx = random.Next(3) - 1;
                    x += dx;
                    y += random.Next(4) == 0 ? 0 : dy;
                }
            }
            t.SetPixels(px);
            t.Apply(false, false);
            GameLook.Pixel(t);
            return t;
        }
    }
}
