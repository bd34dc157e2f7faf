/*
 * Turns a player, found by a network id, into a borrowed monster shape for a limited time, and
 * separately gives a decoy pawn a pink sheen with floating rims. Begin keeps one DittoTransformFx
 * per id in the static Active table, replacing any earlier one through End. Init spawns the shape
 * under a child holder, and Update then moves it with the pawn, choosing walk or rest clips from
 * its horizontal speed. The pawn's death, the timer running out, or a round starting or ending
 * tears it down. OnDestroy undoes the camera hold and the event hooks, and DittoSubstituteFx
 * restores the decoy's material when it is destroyed.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Temporary transformation: a borrowed monster shape follows the caster, walking or resting with
    /// that monster's own animations, with a third-person camera hold for the local player. A pink
    /// gelatin blob stands in if no shape could be borrowed.
    /// </summary>
    internal class DittoTransformFx : MonoBehaviour
    {
        public const string Key = "DittoTransform";

        /// <summary>
        /// Live transforms keyed by pawn id. Begin ends any earlier entry first, so there is at
        /// most one per id, and OnDestroy removes an entry only while it still points at the
        /// instance being destroyed.
        /// </summary>
        private static readonly Dictionary<uint, DittoTransformFx> Active = new Dictionary<uint, DittoTransformFx>();

        private uint id;
        private Pawn pawn;
        private float until;
        private Transform holder;
        private GameCreatureRig rig;
        private AnimationClip walk, rest;
        private Vector3 last;
        private bool walking;
        private float replay;
        private Transform blob;
        private Material blobMat;

        public static void Begin(uint id, float seconds, int seed)
        {
            Pawn p = SakuraHeal.PawnById(id);
            if (p == null) return;
            // Ending first makes a repeated cast on the same pawn replace the old shape, with no
            // goo burst, instead of stacking a second one.
            End(id, false);
            DittoTransformFx fx = new GameObject("MOD_DittoTransform").AddComponent<DittoTransformFx>();
            Active[id] = fx;
            fx.Init(id, p, seconds, seed);
        }

        public static void End(uint id, bool poof)
        {
            if (Active.TryGetValue(id, out DittoTransformFx fx) && fx != null)
            {
                if (poof && fx.pawn != null) Fx.DittoGoo(fx.pawn.transform.position + Vector3.up * 0.6f, 1.1f);
                Destroy(fx.gameObject);
            }
            Active.Remove(id);
        }

        private void Init(uint id, Pawn pawn, float seconds, int seed)
        {
            this.id = id; this.pawn = pawn;
            // The given duration is clamped to 0.5–120 s and one extra second is added, so 200 s
            // becomes 121 s from now; Update destroys the object once Time.time reaches this.
            until = Time.time + Mathf.Clamp(seconds, 0.5f, 120f) + 1f;
            last = pawn.transform.position;
            transform.position = last;
            holder = new GameObject("shape").transform;
            holder.SetParent(transform, false);
            // Either round boundary destroys the shape; OnDestroy unsubscribes both handlers.
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;

            // Borrow a shape from a monster picked deterministically by the seed.
            try
            {
                List<string> keys = GameCreatures.AllKeys();
                // Ordinal sorting fixes the order however AllKeys returns the keys, so a given
                // seed picks the same monster wherever the same keys exist. With 5 keys and seed
                // 7, the attempts run through indices 2, 3, 4, 0, 1 until one spawns; an empty
                // list skips the loop and leaves rig null.
                keys.Sort(StringComparer.Ordinal);
                for (int i = 0; i < keys.Count && rig == null; i++)
                {
                    GameCreatures.Kind kind = GameCreatures.Get(keys[(seed + i) % keys.Count]);
                    if (kind == null) continue;
                    rig = kind.Spawn(holder, 1.5f, byHeight: true);
                    if (rig == null) continue;
                    walk = kind.Find(GameCreatures.Walk, GameCreatures.NotMove);
                    rest = kind.Resting();
                    // Starts idle with no blend. Because walking starts false and replay starts at
                    // zero, the first still Update plays this clip again with restart.
                    if (rest != null) rig.Play(rest, 0f, 1f, restart: true);
                }
            }
            catch (Exception e) { Plugin.Log.LogWarning("Transform: couldn't borrow a monster's shape (" + e.Message + ")."); }

            // The blob fallback needs Fx.LineMaterial; without it and without a rig the holder
            // stays empty and only the goo bursts show.
            if (rig == null && Fx.LineMaterial != null)
            {
                blobMat = Fx.Solid(Fx.DittoPink, 0.2f, false);
                blob = Fx.Part(holder, PrimitiveType.Sphere, new Vector3(0f, 0.55f, 0f),
                    new Vector3(1.2f, 1.1f, 1.2f), Vector3.zero, blobMat).transform;
            }

            // Third-person camera hold while the transform lasts. Local only.
            if (pawn.isLocalPlayer) ThirdPersonHold.Hold(pawn, Key, seconds);
            Fx.DittoGoo(pawn.transform.position + Vector3.up * 0.6f, 1.2f);
        }

        private void Kill()
        {
            // Unity's overloaded null check is true for a destroyed component, so a round event
            // arriving after destruction doesn't call Destroy again.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            // The pawn gone, dead or past the deadline ends the effect; returning skips the rest
            // of this frame's work.
            if (pawn == null || pawn.IsDead || Time.time >= until) { Destroy(gameObject); return; }
            Vector3 p = pawn.transform.position;
            Vector3 step = p - last; step.y = 0f;
            // Only horizontal motion counts, so jumping or falling doesn't start the walk; the
            // 0.0001 s floor avoids dividing by a zero frame time. Moving 0.05 m in a 0.016 s
            // frame gives about 3.1 m/s.
            float speed = step.magnitude / Mathf.Max(Time.deltaTime, 0.0001f);
            last = p;

            transform.position = p;
            Vector3 face = pawn.transform.forward.Flat();
            // A facing with almost no horizontal part gives no usable direction, so the current
            // rotation is kept.
            if (face.sqrMagnitude > 0.0001f)
                transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(face.normalized), Time.deltaTime * 10f);

            bool moving = speed > 0.4f;
            try
            {
                // A clip is only played when the state flips, or when a clip that doesn't loop on
                // its own has run out, so it isn't restarted every frame.
                bool again = moving == walking && Time.time >= replay;
                if (rig != null && (moving != walking || again))
                {
                    walking = moving;
                    AnimationClip c = moving ? (walk ?? rest) : (rest ?? walk);
                    // Walk playback speed follows ground speed, clamped to 0.6–2; 3.1 m/s gives
                    // about 1.04.
                    float rate = moving ? Mathf.Clamp(speed / 3f, 0.6f, 2f) : 1f;
                    if (c != null) rig.Play(c, 0.15f, rate, restart: again);
                    // Looping or missing clips get float.MaxValue, so again never fires for them.
                    // A 1.2 s non-looping clip at rate 2 is replayed 0.6 s later, with restart
                    // true.
                    replay = c != null && !c.isLooping ? Time.time + c.length / rate : float.MaxValue;
                }
            }
            catch (Exception) { rig = null; }

            if (blob != null)
            {
                // Squash and stretch: width grows while height shrinks by the same amount, up to
                // 0.08, about once every 0.9 s.
                float wob = Mathf.Sin(Time.time * 7f) * 0.08f;
                blob.localScale = new Vector3(1.2f + wob, 1.1f - wob, 1.2f);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            // Destroy is deferred to the end of the frame, so when Begin replaces this instance
            // the new one is already in Active; the identity check keeps that entry.
            if (Active.TryGetValue(id, out DittoTransformFx cur) && cur == this) Active.Remove(id);
            // Matches the Hold in Init, which is made only for the local player.
            if (pawn != null && pawn.isLocalPlayer) ThirdPersonHold.Release(pawn, Key);
            if (blobMat != null) Destroy(blobMat);
        }
    }

    /// <summary>A pink gelatin sheen and floating rims over a decoy for the substitute's duration.</summary>
    internal class DittoSubstituteFx : VenusaurTimedFx
    {
        private readonly LineRenderer[] rims = new LineRenderer[3];
        private Pawn decoy;
        private Material sheen;
        /// <summary>
        /// Set only once the override is installed, so OnDestroy reverts only what Init applied.
        /// </summary>
        private bool applied;

        public static void Show(uint decoyId, float seconds)
        {
            if (Fx.LineMaterial == null) return;
            Pawn p = SakuraHeal.PawnById(decoyId);
            if (p == null) return;
            DittoSubstituteFx fx = new GameObject("MOD_DittoSubstitute").AddComponent<DittoSubstituteFx>();
            fx.Init(p, seconds);
        }

        private void Init(Pawn decoy, float seconds)
        {
            this.decoy = decoy;
            // A request of 200 s becomes 120.5 s.
            life = Mathf.Clamp(seconds, 0.5f, 120f) + 0.5f;
            for (int i = 0; i < rims.Length; i++) rims[i] = Line("rim" + i, 33);
            // Any exception while swapping the material is swallowed, leaving applied false, so
            // the decoy keeps its own look and OnDestroy skips the revert.
            try
            {
                if (decoy.PawnMaterial != null)
                {
                    sheen = Fx.Solid(Fx.DittoPink, 0.25f, false);
                    decoy.PawnMaterial.SetOverrideMaterial(sheen);
                    applied = true;
                }
            }
            catch (Exception) { }
            Fx.DittoGoo(decoy.transform.position + Vector3.up * 0.8f, 1.2f);
        }

        protected override void Tick(float k)
        {
            if (decoy == null || decoy.IsDead) { Kill(); return; }
            Vector3 o = decoy.transform.position;
            for (int i = 0; i < rims.Length; i++)
            {
                // Rims sit 0.3, 0.9 and 1.5 m above the decoy's position, each bobbing by up to
                // 0.06 m on its own phase, with the fifth Ring argument shrinking by 0.08 per rim
                // from 0.55.
                float h = 0.3f + i * 0.6f;
                Ring(rims[i], o + Vector3.up * (h + Mathf.Sin(t * 9f + i) * 0.06f), Vector3.right, Vector3.forward,
                    0.55f - i * 0.08f, 0.12f, t * 10f + i * 2f);
                Fx.SetLine(rims[i], Fx.DittoPink, Envelope(k, 0.05f, 0.05f) * 0.85f, 0.05f);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Reverts only when Init's override succeeded and the decoy still exists, before the
            // sheen it pointed to is destroyed.
            try { if (applied && decoy != null && decoy.PawnMaterial != null) decoy.PawnMaterial.RevertOverrideMaterial(sheen); }
            catch (Exception) { }
            if (sheen != null) Destroy(sheen);
        }
    }
}
