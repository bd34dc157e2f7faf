using System.Collections.Generic;
using UnityEngine;
using YAPYAP;
using System;
using UnityEngine.Rendering;
using static JujutsuWand.Fx;
using static JujutsuWand.DomainHelpers;

namespace JujutsuWand
{
    /// <summary>
    /// Orihime "Triangle": three lights fly from the caster to the corners of a triangle held
    /// in front of the target's chest, joined by an edge and filled once they arrive. A hit
    /// makes it flare.
    /// </summary>
    internal class OrihimeTriangleFx : MonoBehaviour
    {
        /// <summary>
        /// One triangle per victim netId. OnDestroy removes the entry only while it still points at
        /// that instance.
        /// </summary>
        private static readonly Dictionary<uint, OrihimeTriangleFx> Active = new Dictionary<uint, OrihimeTriangleFx>();
        private Pawn target;
        private uint id;
        private int serial;
        private float until;
        private float t;
        private float flash;
        private LineRenderer edge;
        private Transform[] lights;            // the three corner lights
        private Material lightMat;
        private Material fillMat;
        private Transform fill;
        private Vector3 flyFrom;               // where the corner lights fly in from: the caster
        private Mesh fillMesh;

        /// <summary>Begin (or restart) the triangle on this victim.</summary>
        public static void Begin(Pawn target, Pawn caster, float seconds, int serial)
        {
            // The replaced effect is destroyed later in the frame. Its OnDestroy then sees a
            // different entry and leaves the new one in place.
            if (Active.TryGetValue(target.netId, out var existing) && existing != null) Destroy(existing.gameObject);
            var go = new GameObject("MOD_OrihimeTriangle");
            var fx = go.AddComponent<OrihimeTriangleFx>();
            fx.Init(target, caster, seconds, serial);
            Active[target.netId] = fx;
        }

        /// <summary>A hit landed: flare the triangle on this victim.</summary>
        public static void Flash(uint id) { if (Active.TryGetValue(id, out var fx) && fx != null) fx.flash = 1f; }

        public static void End(uint id, int serial)
        {
            // The serial check keeps an End from an older cast from cutting short a newer one. Min
            // means End can only shorten the effect. Because the fade spans 0.4 s, alpha drops at
            // once to about 0.25/0.4 = 0.63 of full.
            if (Active.TryGetValue(id, out var fx) && fx != null && fx.serial == serial) fx.until = Mathf.Min(fx.until, Time.time + 0.25f);
        }

        private void Init(Pawn target, Pawn caster, float seconds, int serial)
        {
            this.target = target;
            id = target.netId;
            this.serial = serial;
            // The extra 0.5 s leaves room for the 0.4 s fade-out at the end.
            until = Time.time + seconds + 0.5f;
            // With no caster, the lights fly in from 2 m above the victim.
            flyFrom = caster != null ? caster.transform.position + Vector3.up * 1.3f : target.transform.position + Vector3.up * 2f;
            edge = OrihimeKit.Line(transform, "edge", 3, loop: true);
            // The three corner lights are plain glowing spheres sharing one material; they fly
            // from the caster to the corners.
            lightMat = Tinted(OrihimeWarm);
            fillMat = Tinted(new Color(1f, 0.85f, 0.4f, 0.22f));
            lights = new Transform[3];
            for (int i = 0; i < 3; i++)
                lights[i] = Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.12f, Vector3.zero, lightMat).transform;
            fill = new GameObject("fill").transform;
            fill.SetParent(transform, false);
            var mf = fill.gameObject.AddComponent<MeshFilter>();
            var mr = fill.gameObject.AddComponent<MeshRenderer>();
            var m = new Mesh { hideFlags = HideFlags.HideAndDontSave };
            // These are the same corners as in Update. Keep both in step, or the fill will not
            // match the edge.
            m.vertices = new[] { new Vector3(0f, .75f, 0f), new Vector3(-.68f, -.4f, 0f), new Vector3(.68f, -.4f, 0f) };
            // Both windings are listed so the fill is visible from either side.
            m.triangles = new[] { 0, 1, 2, 0, 2, 1 };
            m.colors = new[] { Color.white, Color.white, Color.white };
            m.RecalculateNormals();
            mf.sharedMesh = m;
            fillMesh = m;
            mr.sharedMaterial = fillMat;
            mr.shadowCastingMode = ShadowCastingMode.Off;
            // Unsubscribed in OnDestroy.
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        /// <summary>A round started or ended: the effect should not still be standing there.</summary>
        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            t += Time.deltaTime;
            if (target == null || target.IsDead || Time.time >= until) { Destroy(gameObject); return; }
            // A flash decays from 1 to 0 over a third of a second.
            flash = Mathf.Max(0f, flash - Time.deltaTime * 3f);
            // In first person the triangle sits farther out (1.1 instead of 0.8) and the fill is
            // fainter, so it does not cover the view.
            bool firstPerson = target.isLocalPlayer && Bones.InFirstPerson(target);
            Vector3 fwd = Flat(target.transform.forward).normalized;
            // If the flattened forward is near zero, world forward is used instead.
            if (fwd.sqrMagnitude < .01f) fwd = Vector3.forward;
            Vector3 at = target.transform.position + Vector3.up * 1.2f + fwd * (firstPerson ? 1.1f : .8f);
            // The lights reach their corners after 0.35 s. Fade stays 1 until the last 0.4 s, then
            // falls to 0.
            float grow = Mathf.Clamp01(t / 0.35f);
            float fade = Mathf.Clamp01((until - Time.time) / 0.4f);
            float wobble = flash * 0.05f;
            transform.position = at;
            transform.rotation = Quaternion.LookRotation(fwd);
            var corners = new[] { new Vector3(0f, .75f, 0f), new Vector3(-.68f, -.4f, 0f), new Vector3(.68f, -.4f, 0f) };

            for (int i = 0; i < 3; i++)
            {
                // While flashing, corners jitter by up to 0.05 units.
                Vector3 local = corners[i] + (Vector3)UnityEngine.Random.insideUnitCircle * wobble;
                Vector3 world = transform.TransformPoint(local);
                // flyFrom is fixed at Init, so the lights come from where the caster stood at the
                // start.
                lights[i].position = Vector3.Lerp(flyFrom, world, grow);
                edge.SetPosition(i, lights[i].position);
            }
            // The fill and the edge only appear once the lights have all arrived.
            float show = grow >= 1f ? 1f : 0f;
            fill.localScale = Vector3.one * show;
            SetColor(fillMat, new Color(1f, 0.85f, 0.4f, (firstPerson ? 0.1f : 0.22f + flash * 0.4f) * fade));
            SetColor(lightMat, new Color(1f, 0.95f, 0.75f, fade));
            SetLine(edge, Color.Lerp(OrihimeGold, Color.white, flash), (0.8f + flash * 0.2f) * fade * show, 0.04f + flash * 0.05f);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            if (Active.TryGetValue(id, out var fx) && fx == this) Active.Remove(id);
            if (lightMat != null) Destroy(lightMat);
            if (fillMat != null) Destroy(fillMat);
            if (fillMesh != null) Destroy(fillMesh);
        }
    }
}
