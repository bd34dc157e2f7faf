/*
 * Builds a figure under a new "creature" child of parent and returns that child. It first asks
 * GameCreatures for "usenemy", spawns it under the root at the given height and starts a resting
 * clip, and keeps it only if Shows finds a renderer that draws. Failing that, it builds a fixed
 * figure of primitive parts under one uniformly scaled child, so the figure's size follows height.
 * The caller always gets a root, which stays empty if any of the four materials comes back null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using HarmonyLib;
using UnityEngine;
using Mirror;
using YAPYAP;
using TMPro;
using BepInEx.Logging;

namespace JujutsuWand
{
    internal static class MahitoCreature
    {
        public static Transform Build(Transform parent, float height)
        {
            var root = new GameObject("creature").transform;
            root.SetParent(parent, false);

            var usenemy = GameCreatures.Get("usenemy");
            if (usenemy != null)
            {
                var rig0 = usenemy.Spawn(root, height, true);
                if (rig0 != null)
                {
                    // The clip from Find(Walk, NotMove) wins, and Resting() is asked only when
                    // that is null; with neither, no clip plays.
                    var rest = usenemy.Find(GameCreatures.Walk, GameCreatures.NotMove) ?? usenemy.Resting();
                    if (rest != null) rig0.Play(rest, 0f, 1.3f, true);
                    // The game creature is kept only if something visibly renders. Otherwise it is
                    // removed at once so the hand-built figure doesn't share the root with it.
                    if (Shows(root)) return root;
                    UnityEngine.Object.DestroyImmediate(rig0.gameObject);
                }
            }

            // The parts are laid out for a 0.7-tall figure. A height of 0.9 scales them by about
            // 1.29.
            var scale = height / 0.7f;
            var cream = Fx.MahitoMat(new Color(0.95f, 0.9f, 0.78f, 1f), 0.05f);
            var orange = Fx.MahitoMat(new Color(0.95f, 0.55f, 0.15f, 1f), 0.05f);
            var dark = Fx.MahitoMat(new Color(0.05f, 0.05f, 0.06f, 1f), 0f);
            var red = Fx.MahitoMat(new Color(0.85f, 0.15f, 0.15f, 1f), 0.05f);
            // If any material is missing, the caller gets an empty root with no figure.
            if (cream == null || orange == null || dark == null || red == null) return root;

            // Every part below is placed in this child's space, so its one scale sizes and
            // positions them together: at height 0.9, the point at y 0.56 ends up about 0.72 above
            // the root.
            var body = new GameObject("bird").transform;
            body.SetParent(root, false);
            body.localScale = Vector3.one * scale;
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0f, 0.30f, 0f), new Vector3(0.42f, 0.38f, 0.5f), Vector3.zero, cream);
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0f, 0.56f, 0.16f), new Vector3(0.26f, 0.26f, 0.26f), Vector3.zero, cream);
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0f, 0.55f, 0.30f), new Vector3(0.08f, 0.06f, 0.12f), Vector3.zero, orange);
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0f, 0.71f, 0.14f), new Vector3(0.06f, 0.10f, 0.12f), Vector3.zero, red);
            // Paired parts mirror each other across x = 0 (±0.08 here; the side parts at ±0.21
            // also flip their z angle, -15 and 15), so a change to one needs the negated change on
            // its twin.
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0.08f, 0.60f, 0.26f), Vector3.one * 0.045f, Vector3.zero, dark);
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(-0.08f, 0.60f, 0.26f), Vector3.one * 0.045f, Vector3.zero, dark);
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0.21f, 0.32f, -0.02f), new Vector3(0.06f, 0.18f, 0.28f), new Vector3(0f, 0f, -15f), cream);
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(-0.21f, 0.32f, -0.02f), new Vector3(0.06f, 0.18f, 0.28f), new Vector3(0f, 0f, 15f), cream);
            Fx.Part(body, PrimitiveType.Cylinder, new Vector3(0.08f, 0.07f, 0f), new Vector3(0.04f, 0.07f, 0.04f), Vector3.zero, orange);
            Fx.Part(body, PrimitiveType.Cylinder, new Vector3(-0.08f, 0.07f, 0f), new Vector3(0.04f, 0.07f, 0.04f), Vector3.zero, orange);
            return root;
        }

        /// <summary>
        /// Looks through t and all its children, inactive ones included. A rig drawn only by
        /// particle renderers counts as not showing.
        /// </summary>
        private static bool Shows(Transform t)
        {
            foreach (var r in t.GetComponentsInChildren<Renderer>(true))
                if (r != null && r.enabled && r.sharedMaterial != null && !(r is ParticleSystemRenderer)) return true;
            return false;
        }
    }
}
