/*
 * Static helpers shared by the Hidan effects. One builds a procedural crack texture once and
 * caches it, and RitualSkin wraps that texture in a new material on every call. FloorLine sets up
 * a line renderer to lie flat on the floor. TargetPoint turns a network id into aim points: it
 * looks for an NPC first, then a Pawn, and otherwise uses the object's transform.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Shared look/aim helpers for the Hidan scythe and cells.
    internal static class HidanLook
    {
        /// <summary>
        /// Cache for Cracks. Once it is set, later reads return the same texture instead of
        /// building another.
        /// </summary>
        private static Texture2D cracks;

        // A dark ash texture with red cracks wandering across it.
        public static Texture2D Cracks
        {
            get
            {
                if (cracks != null) return cracks;
                const int S = 64;
                Texture2D tex = new Texture2D(S, S, TextureFormat.RGBA32, false)
                {
                    name = "MOD_HidanCracks", hideFlags = HideFlags.HideAndDontSave,
                    wrapMode = TextureWrapMode.Repeat, filterMode = FilterMode.Point
                };
                // A fixed seed gives the same crack pattern on every run.
                System.Random rng = new System.Random(6161);
                Color[] px = new Color[S * S];
                for (int i = 0; i < px.Length; i++)
                {
                    // Base ash value is 0.06–0.11 per pixel, tinted slightly red.
                    float v = 0.06f + 0.05f * (float)rng.NextDouble();
                    px[i] = new Color(v * 1.05f, v * 0.95f, v * 0.95f, 1f);
                }
                int track = 11;
                for (int k = 0; k < track; k++)
                {
                    float fx = rng.Next(S), fy = rng.Next(S);
                    float ang = (float)(rng.NextDouble() * Mathf.PI * 2.0);
                    // There are 11 cracks, each 14 to 35 steps long, since Next(22) returns 0..21.
                    int len2 = 14 + rng.Next(22);
                    for (int s = 0; s < len2; s++)
                    {
                        // Each step moves one pixel, and the heading drifts by up to ±0.55 rad per
                        // step.
                        ang += (float)(rng.NextDouble() - 0.5) * 1.1f;
                        fx += Mathf.Cos(ang); fy += Mathf.Sin(ang);
                        // The double modulo wraps negative coordinates, so floor -1 becomes 63.
                        // Cracks wrap across edges, which matches the Repeat wrap mode.
                        int xi = ((int)Mathf.Floor(fx) % S + S) % S, yi = ((int)Mathf.Floor(fy) % S + S) % S;
                        px[yi * S + xi] = new Color(0.95f, 0.16f, 0.07f, 1f);
                        int xr = (xi + 1) % S;
                        // Adds a dark-red shadow pixel to the right, but only over dark pixels
                        // (red below 0.3), so it never covers a bright crack pixel.
                        if (px[yi * S + xr].r < 0.3f) px[yi * S + xr] = new Color(0.36f, 0.05f, 0.04f, 1f);
                    }
                }
                // Apply uploads the pixels without mipmaps and leaves the texture readable.
                tex.SetPixels(px); tex.Apply(false, false);
                cracks = tex;
                return cracks;
            }
        }

        public static Material RitualSkin()
        {
            Material m = Fx.Solid(Color.white, 0f);
            Fx.SetMainTexture(m, Cracks, new Vector2(2f, 2f));
            Fx.SetEmission(m, new Color(0.09f, 0.01f, 0.01f, 1f));
            return m;
        }

        public static LineRenderer FloorLine(Transform parent, string name, int points, bool loop)
        {
            LineRenderer lr = Fx.NewLine(parent, name);
            // TransformZ alignment with a 90° X rotation makes the line face along the vertical
            // axis, so its width lies flat on the floor.
            lr.alignment = LineAlignment.TransformZ;
            lr.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            lr.positionCount = points;
            lr.loop = loop;
            lr.numCapVertices = 0;
            lr.numCornerVertices = 1;
            return lr;
        }

        public static Pawn PawnById(uint id)
        {
            return HidanUtil.PawnById(id);
        }

        // Where to aim at a target this frame: a point above its head and its body middle (world),
        // from either a carriable human (Pawn) or an NPC (NpcBehaviour).
        public static bool TargetPoint(uint id, out Vector3 top, out Vector3 middle)
        {
            // The outputs are zeroed first so that every return false still leaves them assigned.
            top = middle = Vector3.zero;
            NetworkIdentity ident = HidanUtil.IdentityById(id);
            // A missing or inactive object counts as no target.
            if (ident == null || !ident.gameObject.activeInHierarchy) return false;
            NpcBehaviour npc = ident.GetComponent<NpcBehaviour>();
            if (npc != null)
            {
                if (npc.IsKilled) return false;
                middle = npc.CenterPosition;
                // The top point sits above the centre by the centre's height over the feet (at
                // least 0.3) plus 0.45. A centre 0.9 above the feet puts the top 1.35 above the
                // middle.
                top = middle + Vector3.up * (Mathf.Max(0.3f, middle.y - npc.transform.position.y) + 0.45f);
                return true;
            }
            Pawn pawn = ident.GetComponent<Pawn>();
            if (pawn != null)
            {
                if (pawn.IsDead) return false;
                Vector3 head = Bones.Position(pawn, HumanBodyBones.Head);
                middle = Bones.Position(pawn, HumanBodyBones.Chest);
                // The head offset grows with the clamped vertical scale; a scale of 2 gives 1.1
                // above the head.
                top = head + Vector3.up * 0.55f * Mathf.Clamp(pawn.transform.lossyScale.y, 0.3f, 3f);
                return true;
            }
            // Fallback with neither component: the middle is 1 unit above the object's origin and
            // the top 1 unit above that.
            middle = ident.transform.position + Vector3.up;
            top = middle + Vector3.up;
            return true;
        }

    }
}
