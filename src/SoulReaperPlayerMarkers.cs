/*
 * Shows a diamond marker over the head of every other living player on screen for a limited time,
 * using one screen-space canvas held in a static field. Show either creates that canvas or extends
 * the running one. Update adds markers for newly found players once a second and places each one
 * from the main camera every frame. The object ends on its timer or at any round start or end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Screen markers over other players. One GameObject at a time; asking
    // again while one is on screen adds time rather than stacking.
    internal class SoulReaperPlayerMarkers : MonoBehaviour
    {
        private static SoulReaperPlayerMarkers current;
        private readonly Dictionary<Pawn, UnityEngine.UI.Image> marks =
            new Dictionary<Pawn, UnityEngine.UI.Image>();
        private Canvas canvas;
        private float until;
        private Color color;

        public static void Show(float seconds, Color color)
        {
            if (current != null)
            {
                // Time only grows, e.g. with 3 s left Show(1) keeps 3 s; the colour is replaced.
                current.until = Mathf.Max(current.until, Time.time + seconds);
                current.color = color;
                return;
            }
            GameObject go = new GameObject("MOD_W05Markers");
            // Survives scene loads, so only the timer and the round events remove it.
            UnityEngine.Object.DontDestroyOnLoad(go);
            current = go.AddComponent<SoulReaperPlayerMarkers>();
            current.canvas = go.AddComponent<Canvas>();
            current.canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // The high sorting order draws the markers over overlay canvases with a lower order.
            current.canvas.sortingOrder = 29000;
            current.until = Time.time + seconds;
            current.color = color;
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private static void Kill()
        {
            if (current != null) Destroy(current.gameObject);
        }

        private float scan;

        private void Update()
        {
            if (Time.time >= until) { Destroy(gameObject); return; }
            Camera cam = Camera.main;
            Pawn self = Pawn.LocalInstance;
            // People join and leave while this is on screen, so the field is
            // looked for again now and then rather than taken once.
            if (Time.time >= scan)
            {
                // scan starts at 0, so the first frame scans at once.
                scan = Time.time + 1f;
                foreach (Pawn p in ShadowHelpers.Players())
                {
                    // Players already marked are skipped, so each gets one image.
                    if (p == null || p == self || marks.ContainsKey(p)) continue;
                    GameObject go = new GameObject("mark");
                    go.transform.SetParent(transform, false);
                    var img = go.AddComponent<UnityEngine.UI.Image>();
                    img.raycastTarget = false;
                    img.rectTransform.sizeDelta = new Vector2(16f, 16f);
                    // A 16-pixel square turned 45 degrees shows as a diamond.
                    img.rectTransform.localRotation = Quaternion.Euler(0f, 0f, 45f);
                    marks[p] = img;
                }
            }
            // Alpha pulses between 0.55 and 0.95, and the colour's own alpha is ignored.
            float flicker = 0.75f + Mathf.Sin(Time.time * 4f) * 0.2f;
            foreach (KeyValuePair<Pawn, UnityEngine.UI.Image> e in marks)
            {
                UnityEngine.UI.Image img = e.Value;
                if (img == null) continue;
                Pawn p = e.Key;
                // Dead, destroyed or camera-less cases keep their image but hide it, so a player
                // who is no longer dead shows again without a rescan.
                bool live = p != null && !p.IsDead && cam != null;
                // Just above the head.
                Vector3 screen = Vector3.zero;
                if (live)
                {
                    screen = cam.WorldToScreenPoint(p.transform.position + Vector3.up * 2.1f);
                    // A negative z means the point is behind the camera, where the projected x and
                    // y would be misleading.
                    live = screen.z > 0f;
                }
                img.enabled = live;
                if (!live) continue;
                img.rectTransform.position = new Vector3(screen.x, screen.y, 0f);
                img.color = new Color(color.r, color.g, color.b, flicker);
            }
        }

        private void OnDestroy()
        {
            if (current == this) current = null;
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }
}
