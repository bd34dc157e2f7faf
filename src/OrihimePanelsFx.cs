/*
 * Shows a four-panel diamond in front of a pawn, with one instance per pawn netId tracked in a
 * static table. Begin creates the effect or extends its end time, and Update moves it with the
 * pawn each frame while growing the panels out over 0.3 seconds. It removes itself when its time
 * runs out, when the pawn dies or is gone, when a round starts or ends, or when End is called;
 * OnDestroy then drops the table entry.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;
using static JujutsuWand.Fx;
using static JujutsuWand.DomainHelpers;

namespace JujutsuWand
{
    /// <summary>
    /// Orihime panels: four square panels that spread out in front of the pawn inside a turning
    /// diamond frame, held there until their time runs out or they are ended.
    /// </summary>
    internal class OrihimePanelsFx : MonoBehaviour
    {
        private readonly Transform[] panels = new Transform[4];
        /// <summary>
        /// Keyed by pawn netId, so a second Begin for the same pawn reuses the live effect instead
        /// of stacking another.
        /// </summary>
        private static readonly Dictionary<uint, OrihimePanelsFx> Active = new Dictionary<uint, OrihimePanelsFx>();
        private Pawn pawn;
        private uint id;
        private float until;
        private float t;
        private Material mat;
        private LineRenderer frame;

        /// <summary>Begin the panels in front of this pawn, or extend the ones already there.</summary>
        public static void Begin(Pawn pawn, float seconds)
        {
            if (Active.TryGetValue(pawn.netId, out var existing) && existing != null)
            {
                // Max never shortens a running effect; the extra half second matches the
                // new-effect case.
                existing.until = Mathf.Max(existing.until, Time.time + seconds + .5f);
                return;
            }
            var go = new GameObject("MOD_OrihimePanels");
            var fx = go.AddComponent<OrihimePanelsFx>();
            fx.pawn = pawn;
            fx.id = pawn.netId;
            fx.until = Time.time + seconds + .5f;
            fx.mat = Tinted(new Color(1f, .82f, .4f, .4f));
            for (int i = 0; i < 4; i++)
                fx.panels[i] = Part(fx.transform, PrimitiveType.Cube, Vector3.zero, new Vector3(.42f, .42f, .02f), Vector3.zero, fx.mat).transform;
            fx.frame = OrihimeKit.Line(fx.transform, "frame", 4, loop: true);
            Active[fx.id] = fx;
            RoundEvents.Started += fx.Kill;
            RoundEvents.Ended += fx.Kill;
        }

        public static void End(uint id, bool burst)
        {
            if (!Active.TryGetValue(id, out var fx) || fx == null) return;
            // OnDestroy removes the table entry, so nothing else needs clearing here.
            Destroy(fx.gameObject);
        }

        /// <summary>A round started or ended: the effect should not still be standing there.</summary>
        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            t += Time.deltaTime;
            // Checked before any other pawn access, so a destroyed pawn ends the effect.
            if (pawn == null || pawn.IsDead || Time.time >= until) { Destroy(gameObject); return; }
            bool firstPerson = pawn.isLocalPlayer && Bones.InFirstPerson(pawn);
            Vector3 fwd = Flat(pawn.transform.forward).normalized;
            if (fwd.sqrMagnitude < .01f) fwd = Vector3.forward;
            transform.position = pawn.transform.position + Vector3.up * 1.2f + fwd * (firstPerson ? 1.2f : .75f);
            // The 45 degree roll turns the square layout into a diamond, which sways about 10
            // degrees either way.
            transform.rotation = Quaternion.LookRotation(fwd) * Quaternion.Euler(0f, 0f, 45f + Mathf.Sin(t * 1.5f) * 10f);
            float grow = Mathf.Clamp01(t / 0.3f);
            var offsets = new[] { new Vector3(.25f, .25f, 0f), new Vector3(-.25f, .25f, 0f), new Vector3(-.25f, -.25f, 0f), new Vector3(.25f, -.25f, 0f) };
            for (int i = 0; i < 4; i++)
            {
                panels[i].localPosition = offsets[i] * grow;
                // Frame corners sit at twice the panel offsets. For example, (.5,.5) lies beyond a
                // panel centred at (.25,.25) whose 0.42 size reaches .46, so the frame encloses
                // the panels. The corners are converted with TransformPoint into world positions.
                frame.SetPosition(i, transform.TransformPoint(offsets[i] * 2f * grow));
            }
            // Alpha drops to .15 in first person, where the panels also sit closer to the camera.
            SetColor(mat, new Color(1f, .82f, .4f, firstPerson ? .15f : .4f));
            SetLine(frame, OrihimeGold, .8f, .03f);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            // Removes the entry only if it still points to this instance.
            if (Active.TryGetValue(id, out var fx) && fx == this) Active.Remove(id);
            if (mat != null) Destroy(mat);
        }
    }
}
