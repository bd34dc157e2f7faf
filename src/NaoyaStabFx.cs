/*
 * Plays a timed dash-and-stab against a target. Init leaves an afterimage at the start point,
 * draws a streak to the strike spot and subscribes to round start and end so that the effect is
 * torn down with the round. Update counts time from Init: at strikeAt it spawns a knife that darts
 * from the caster's hand to the target centre, adds a slash and plays the impact sound. At backAt
 * it streaks back to start, and 0.4 s later the object destroys itself. OnDestroy removes the
 * round subscriptions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using YAPYAP;

namespace JujutsuWand
{
    class NaoyaStabFx : MonoBehaviour
    {
        YAPYAP.Pawn caster;
        Vector3 start, spot;
        Transform target;
        float strikeAt, backAt;
        FMODUnity.EventReference impact;
        float t;
        bool struck, back;
        Transform knife;
        Vector3 knifeFrom, knifeTo;
        /// <summary>
        /// A negative value means no knife is in flight yet; Knife sets it to 0 to start the lerp.
        /// </summary>
        float knifeT = -1f;
        /// <summary>
        /// Built on first use and kept in static fields, so every stab effect shares these knife
        /// materials.
        /// </summary>
        static Material steel;
        static Material grip;

        public void Init(YAPYAP.Pawn caster, Vector3 start, Vector3 spot, Transform target, float strikeAt, float backAt, FMODUnity.EventReference impact)
        {
            this.caster = caster;
            this.start = start;
            this.spot = spot;
            this.target = target;
            this.strikeAt = strikeAt;
            this.backAt = backAt;
            this.impact = impact;
            if (caster != null) Fx.Afterimage(caster.transform, start, Fx.NaoyaCream, 0.45f, 0.55f);
            Fx.NaoyaStreak(start, spot, 0.3f);
            RoundEvents.Started += End;
            RoundEvents.Ended += End;
        }

        void End()
        {
            // Unity's null check is false once this component has been destroyed, so a round event
            // that arrives late does nothing.
            if (this != null) UnityEngine.Object.Destroy(gameObject);
        }

        /// <summary>
        /// Builds the knife as child cubes: blade, tip turned 45°, handle and crossguard. They
        /// point along the local +Z axis, so LookRotation in Update aims the blade at the target.
        /// </summary>
        void Knife(Vector3 from, Vector3 to)
        {
            knife = new GameObject("knife").transform;
            knife.SetParent(transform, false);
            if (steel == null) steel = Fx.Solid(new Color(0.85f, 0.88f, 0.92f), 0.4f);
            if (grip == null) grip = Fx.Solid(new Color(0.16f, 0.12f, 0.10f), 0f);
            Fx.Part(knife, PrimitiveType.Cube, new Vector3(0f, 0f, 0.14f), new Vector3(0.035f, 0.012f, 0.26f), Vector3.zero, steel);
            Fx.Part(knife, PrimitiveType.Cube, new Vector3(0f, 0f, 0.29f), new Vector3(0.02f, 0.01f, 0.05f), new Vector3(0f, 45f, 0f), steel);
            Fx.Part(knife, PrimitiveType.Cube, new Vector3(0f, 0f, -0.07f), new Vector3(0.03f, 0.03f, 0.14f), Vector3.zero, grip);
            Fx.Part(knife, PrimitiveType.Cube, new Vector3(0f, 0f, 0.005f), new Vector3(0.09f, 0.02f, 0.02f), Vector3.zero, grip);
            knifeFrom = from;
            knifeTo = to;
            knifeT = 0f;
        }

        void Update()
        {
            t += Time.deltaTime;
            // The struck flag makes this block run once, even though t keeps passing strikeAt.
            if (!struck && t >= strikeAt)
            {
                struck = true;
                // If there is no target transform, the strike aims one metre above the spot.
                Vector3 center = target != null ? Fx.NaoyaCenter(target) : spot + Vector3.up;
                Vector3 hand = caster != null ? Bones.Hand(caster, false) : spot + Vector3.up * 1.1f;
                // A hand farther than 3 m from the spot (9 is 3 squared) is replaced by a point
                // 1.1 m above the spot, so the knife never flies in from a stale or distant
                // position.
                if ((hand - spot).sqrMagnitude > 9f) hand = spot + Vector3.up * 1.1f;
                Vector3 dir = center - hand;
                // This stops a zero vector from being normalized when the hand and the centre
                // coincide.
                if (dir.sqrMagnitude < 0.0001f) dir = Vector3.forward;
                // The knife stops 0.15 m short of the centre along the strike line.
                Knife(hand, center - dir.normalized * 0.15f);
                Fx.Slash(center, dir.normalized, Color.white, Fx.NaoyaGold, 0.5f);
                // A failure in the sound is swallowed, so the rest of the strike still runs.
                try { Fx.PlaySound(impact, center); } catch (System.Exception) { }
            }
            if (knifeT >= 0f && knife != null)
            {
                knifeT += Time.deltaTime;
                // The knife reaches its end point in 0.07 s. It is held there until knifeT passes
                // 0.25 s, and is then destroyed.
                float p = Mathf.Clamp01(knifeT / 0.07f);
                Vector3 dir = (knifeTo - knifeFrom);
                knife.position = Vector3.Lerp(knifeFrom, knifeTo, p);
                if (dir.sqrMagnitude > 0.0001f) knife.rotation = Quaternion.LookRotation(dir.normalized, Vector3.up);
                if (knifeT > 0.25f)
                {
                    UnityEngine.Object.Destroy(knife.gameObject);
                    knife = null;
                }
            }
            if (!back && t >= backAt)
            {
                back = true;
                if (caster != null) Fx.Afterimage(caster.transform, spot, Fx.NaoyaCream, 0.4f, 0.5f);
                Fx.NaoyaStreak(spot, start, 0.3f);
            }
            // The whole effect ends 0.4 s after the return streak starts.
            if (t >= backAt + 0.4f) Destroy(gameObject);
        }

        void OnDestroy()
        {
            RoundEvents.Started -= End;
            RoundEvents.Ended -= End;
        }
    }
}
