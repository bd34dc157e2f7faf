/*
 * Draws a translucent frame over a target that follows it and keeps facing the main camera. Init
 * sizes the pane from the target's bounds and builds it from tinted quads: a body, a dark strip
 * top and bottom, and light teeth along each strip. It adds a looping border line and a sweeping
 * scan line, and hooks the round events to End. Each Update repositions everything through Place,
 * fades in over 0.1 s and shrinks from 1.3 to 1 scale over 0.15 s. When time runs out or the
 * target is destroyed or killed, it either spawns shards and vanishes at once or fades out over
 * 0.3 s. OnDestroy unhooks the events and destroys every material Quad made.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using YAPYAP;

namespace JujutsuWand
{
    class NaoyaFrameFx : MonoBehaviour
    {
        /// <summary>
        /// Parallel lists with one entry per quad (material, base alpha and colour), so SetAlpha
        /// can rescale each quad from its own base.
        /// </summary>
        readonly List<Material> mats = new List<Material>();
        readonly List<float> alphas = new List<float>();
        readonly List<Color> colors = new List<Color>();
        Transform target;
        float seconds;
        bool shatter;
        FMODUnity.EventReference sound;
        float t, w, h;
        Transform pane;
        LineRenderer border, scan;
        bool ending;
        float endT;

        public void Init(Transform target, float seconds, bool shatter, FMODUnity.EventReference sound)
        {
            this.target = target;
            this.seconds = seconds;
            this.shatter = shatter;
            this.sound = sound;
            Bounds b = Transmute.BoundsOf(target.gameObject);
            // Width is the larger horizontal extent doubled plus a margin, clamped to 1.1–6. A
            // target 1 wide gives 1.7.
            w = Mathf.Clamp(Mathf.Max(b.extents.x, b.extents.z) * 2f + 0.7f, 1.1f, 6f);
            h = Mathf.Clamp(b.extents.y * 2f + 0.6f, 1.1f, 7f);
            pane = new GameObject("pane").transform;
            pane.SetParent(transform, false);
            Quad(Vector3.zero, new Vector2(w, h), Fx.NaoyaCream, 0.13f);
            float tb = Mathf.Min(0.28f, h * 0.12f);
            Quad(new Vector3(0f, h * 0.5f - tb * 0.5f, -0.005f), new Vector2(w, tb), new Color(0.12f, 0.10f, 0.08f), 0.42f);
            Quad(new Vector3(0f, -h * 0.5f + tb * 0.5f, -0.005f), new Vector2(w, tb), new Color(0.12f, 0.10f, 0.08f), 0.42f);
            // About one tooth per 0.32 of width, between 3 and 18. A width of 1.7 gives 5.
            int teeth = Mathf.Clamp(Mathf.RoundToInt(w / 0.32f), 3, 18);
            for (int i = 0; i < teeth; i++)
            {
                // Centres each tooth in an equal slot. The more negative z offsets draw teeth over
                // strips and strips over the body.
                float x = -w * 0.5f + (i + 0.5f) * w / teeth;
                Vector2 size = new Vector2(Mathf.Min(0.13f, w / teeth * 0.5f), tb * 0.42f);
                Quad(new Vector3(x, h * 0.5f - tb * 0.5f, -0.01f), size, Fx.NaoyaCream, 0.7f);
                Quad(new Vector3(x, -h * 0.5f + tb * 0.5f, -0.01f), size, Fx.NaoyaCream, 0.7f);
            }
            border = Fx.NewLine(transform, "border");
            border.sharedMaterial = Fx.SoftLine;
            border.loop = true;
            border.positionCount = 4;
            scan = Fx.NewLine(transform, "scan");
            scan.sharedMaterial = Fx.SoftLine;
            RoundEvents.Started += End;
            RoundEvents.Ended += End;
            Place(1.3f);
        }

        void Quad(Vector3 local, Vector2 size, Color c, float alpha)
        {
            Material m = Fx.Tinted(new Color(c.r, c.g, c.b, alpha));
            mats.Add(m);
            alphas.Add(alpha);
            colors.Add(c);
            Fx.Part(pane, PrimitiveType.Quad, local, new Vector3(size.x, size.y, 1f), Vector3.zero, m);
        }

        void End()
        {
            if (this != null) UnityEngine.Object.Destroy(gameObject);
        }

        Vector3 Facing()
        {
            Camera cam = Camera.main;
            return cam != null ? cam.transform.forward : Vector3.forward;
        }

        void Place(float scale)
        {
            Vector3 c = target != null ? Fx.NaoyaCenter(target) : transform.position;
            Vector3 facing = Facing();
            transform.position = c;
            transform.rotation = Quaternion.LookRotation(facing, Vector3.up);
            // Pulls the pane toward the camera by 0.35 of its width, with the width capped at 2,
            // so by at most 0.7. The border sits 0.02 nearer still.
            pane.position = c - facing * Mathf.Min(w, 2f) * 0.35f;
            pane.rotation = transform.rotation;
            pane.localScale = Vector3.one * scale;
            Vector3 right = pane.right * w * 0.5f * scale;
            Vector3 up = pane.up * h * 0.5f * scale;
            Vector3 p = pane.position - facing * 0.02f;
            border.SetPosition(0, p - right - up);
            border.SetPosition(1, p - right + up);
            border.SetPosition(2, p + right + up);
            border.SetPosition(3, p + right - up);
            // The scan line sweeps from top to bottom once every 1.25 s.
            float sweep = Mathf.Repeat(t * 0.8f, 1f);
            Vector3 lp = p + up - up * 2f * sweep;
            scan.SetPosition(0, lp - right);
            scan.SetPosition(1, lp + right);
        }

        void SetAlpha(float k)
        {
            for (int i = 0; i < mats.Count; i++)
                if (mats[i] != null) Fx.SetColor(mats[i], new Color(colors[i].r, colors[i].g, colors[i].b, alphas[i] * k));
            Fx.SetLine(border, Fx.NaoyaCream, 0.9f * k, 0.06f);
            Fx.SetLine(scan, Fx.NaoyaCream, 0.35f * k, 0.03f);
        }

        void Update()
        {
            t += Time.deltaTime;
            // A killed NPC target ends the frame just as a destroyed target does.
            bool dead = target == null || (target.GetComponent<NpcBehaviour>() is NpcBehaviour npc && npc.IsKilled);
            if (!ending && (t >= seconds || dead))
            {
                ending = true;
                endT = t;
                if (shatter)
                {
                    Shards();
                    Destroy(gameObject);
                    return;
                }
            }
            // Scale starts at 1.3 and falls linearly to 1 by 0.15 s.
            float scale = 1f + 0.3f * Mathf.Clamp01(1f - t / 0.15f);
            Place(scale);
            float a = ending ? 1f - Mathf.Clamp01((t - endT) / 0.3f) : Mathf.Clamp01(t / 0.1f);
            SetAlpha(a);
            if (ending && t - endT >= 0.3f) Destroy(gameObject);
        }

        void Shards()
        {
            // A failed sound is ignored so the shards still spawn.
            try { Fx.PlaySound(sound, pane.position); } catch (System.Exception) { }
            new GameObject("MOD_NaoyaShards").AddComponent<NaoyaShardsFx>().Init(pane.position, pane.right, pane.up, w, h);
        }

        void OnDestroy()
        {
            RoundEvents.Started -= End;
            RoundEvents.Ended -= End;
            foreach (Material m in mats)
                if (m != null) UnityEngine.Object.Destroy(m);
        }
    }
}
