/*
 * Puts a slime cover over a pawn, with one cover per pawn kept in a static dictionary keyed by
 * netId. Cover either extends a live cover's deadline or builds a new one. Init creates the body,
 * stalks, drip particles, a light and a camera-attached veil. LateUpdate follows the pawn,
 * animates scale, colours and sway, and swaps the body for the veil in first person. After Melt
 * records its start time, everything fades and slumps over 0.8 s; then the object destroys itself
 * and OnDestroy releases the entry, the veil and the materials.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Covers a pawn in a pale, blue, translucent slug body with two
    // eye-stalks and a cool glow. For the covered player in first person the
    // body is hidden and a blue-tinted quad attached to the camera is shown
    // instead. When `until` passes, the pawn dies or Uncover is called, the
    // cover "melts": it slumps down with a burst of drips, then it's gone.
    internal class SakuraSlugFx : MonoBehaviour
    {
        /// <summary>
        /// A melting cover stays in the map until it is destroyed, but Cover builds a fresh one
        /// beside it rather than reviving it.
        /// </summary>
        private static readonly Dictionary<uint, SakuraSlugFx> Active = new Dictionary<uint, SakuraSlugFx>();

        private uint id;
        private Pawn pawn;
        /// <summary>
        /// Deadline on the local clock t. It starts at maxSeconds + 1 and only grows.
        /// </summary>
        private float until;
        private float t;
        private float meltAt = -1f; // time the melt started; negative while alive

        private Transform body;
        private Transform stalkL;
        private Transform stalkR;
        private Transform veil;
        private Material skin;
        private Material inner;
        private Material foot;
        private Material stalk;
        private Material eye;
        private Material veilMat;
        private ParticleSystem drips;
        private Light glow;

        public static void Cover(Pawn pawn, float maxSeconds)
        {
            // netId is read before any check, so pawn must not be null.
            var id = pawn.netId;
            SakuraSlugFx old;
            if (Active.TryGetValue(id, out old) && old != null && old.meltAt < 0f)
            {
                // Still covered - just extend the timer instead of replacing it.
                old.until = Mathf.Max(old.until, old.t + maxSeconds + 1f);
                return;
            }

            var go = new GameObject("MOD_SakuraSlug");
            var fx = go.AddComponent<SakuraSlugFx>();
            fx.Init(pawn, maxSeconds);
            // A melting old cover isn't destroyed here. It finishes its melt, and its OnDestroy
            // skips removal because the entry now points at this one.
            Active[id] = fx;
        }

        public static void Uncover(uint id)
        {
            SakuraSlugFx fx;
            if (Active.TryGetValue(id, out fx) && fx != null)
            {
                fx.Melt();
            }
        }

        private void Init(Pawn pawn, float maxSeconds)
        {
            this.pawn = pawn;
            id = pawn.netId;
            // A 5 s request gives until = 6.
            until = maxSeconds + 1f;

            skin = Fx.Tinted(new Color(0.74f, 0.88f, 1f, 0.3f));
            inner = Fx.Tinted(new Color(0.88f, 0.95f, 1f, 0.16f));
            foot = Fx.Tinted(new Color(0.7f, 0.84f, 1f, 0.34f));
            stalk = Fx.Tinted(new Color(0.78f, 0.9f, 1f, 0.6f));
            eye = Fx.Tinted(new Color(0.18f, 0.26f, 0.42f, 0.9f));

            // All body parts share this pivot so LateUpdate can scale them together and hide them
            // as one in first person.
            body = new GameObject("body").transform;
            body.SetParent(transform, false);
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0f, 0.95f, 0f),
                new Vector3(0.95f, 2.15f, 0.95f), Vector3.zero, skin);
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0f, 0.95f, 0f),
                new Vector3(0.78f, 1.85f, 0.78f), Vector3.zero, inner);
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0f, 0.07f, 0.05f),
                new Vector3(1.35f, 0.22f, 1.5f), Vector3.zero, foot);
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0f, 1.98f, 0.12f),
                new Vector3(0.58f, 0.36f, 0.66f), Vector3.zero, skin);

            // Two eye-stalks near the top of the body, each on its own pivot
            // so LateUpdate can sway it around its base.
            stalkL = Stalk(-1f);
            stalkR = Stalk(1f);

            drips = Fx.NewParticles(transform, "drips", 120, gravity: 0.5f);

            var glowGo = new GameObject("glow");
            glowGo.transform.SetParent(body, false);
            glowGo.transform.localPosition = Vector3.up * 1.1f;
            glow = Fx.AddLight(glowGo, Fx.SakuraSlugBlue, 3f);

            veilMat = Fx.Tinted(new Color(0.7f, 0.86f, 1f, 0.1f));
            var cam = Camera.main;
            // Built under this object, then moved under the main camera when one exists. Because
            // it leaves this hierarchy, OnDestroy destroys it separately.
            veil = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.7f, Vector3.zero, veilMat).transform;
            if (cam != null)
            {
                // Parented to the camera so it follows the view.
                veil.SetParent(cam.transform, false);
            }
            // Stays hidden until LateUpdate finds the pawn in first person.
            veil.gameObject.SetActive(false);

            // Snaps to the pawn at once, since a new GameObject starts at the world origin.
            Place();
        }

        private Transform Stalk(float side)
        {
            var pivot = new GameObject(side < 0 ? "stalkL" : "stalkR").transform;
            pivot.SetParent(body, false);
            // A side of -1 or 1 mirrors the stalk across the body's centre. The bone and the eye
            // share the same tip offset, so the eye sits at its end.
            pivot.localPosition = new Vector3(0.12f * side, 2.1f, 0.28f);
            Fx.Bone(pivot, Vector3.zero, new Vector3(0.06f * side, 0.36f, 0.08f), 0.045f, stalk);
            Fx.Part(pivot, PrimitiveType.Sphere, new Vector3(0.06f * side, 0.38f, 0.08f),
                Vector3.one * 0.085f, Vector3.zero, eye);
            return pivot;
        }

        private void Melt()
        {
            // Melt starts only once; later calls from Uncover or the deadline can't restart the
            // 0.8 s timer.
            if (meltAt >= 0f)
            {
                return;
            }
            meltAt = t;
            // The 30-drip burst is skipped in first person, where the body is hidden.
            if (pawn != null && drips != null && !Bones.InFirstPerson(pawn))
            {
                var s = Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f);
                for (var i = 0; i < 30; i++)
                {
                    Fx.Emit(drips,
                        pawn.transform.position + Random.insideUnitSphere * 0.5f * s + Vector3.up * Random.Range(0.3f, 1.8f) * s,
                        Random.insideUnitSphere * 1.2f + Vector3.up * 0.8f,
                        Random.Range(0.05f, 0.12f) * s, Random.Range(0.5f, 0.9f),
                        new Color(0.74f, 0.88f, 1f, 0.6f));
                }
            }
        }

        private void Place()
        {
            if (pawn == null)
            {
                return;
            }
            transform.position = pawn.transform.position;
            transform.rotation = Quaternion.Euler(0f, pawn.transform.eulerAngles.y, 0f);
        }

        private void LateUpdate()
        {
            var dt = Time.deltaTime;
            t += dt;

            // The melt also starts by itself when the pawn is gone, dead or past its deadline.
            if (meltAt < 0f && (pawn == null || pawn.IsDead || t > until))
            {
                Melt();
            }

            // Rises from 0 to 1 over 0.8 s after meltAt, so 0.4 s in gives 0.5. A lost pawn ends
            // the cover at once without a melt.
            var melted = meltAt >= 0f ? Mathf.Clamp01((t - meltAt) / 0.8f) : 0f;
            if (melted >= 1f || pawn == null)
            {
                Destroy(gameObject);
                return;
            }

            Place();
            var s = Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f);

            // Grow in over the first half second, swell and slump while
            // melting.
            var grow = Mathf.Clamp01(t / 0.5f);
            // Smoothstep easing: 0.5 at t = 0.25 s, with zero slope at both ends.
            grow = grow * grow * (3f - 2f * grow);
            var idle = Mathf.Sin(t * 2.4f);
            var fade = 1f - melted;
            // Melting widens the body up to 30% and flattens it toward 5% height. The 0.04 floor
            // keeps the scale from reaching zero, and the idle term moves width and height in
            // opposite directions.
            body.localScale = new Vector3(
                (1f + 0.04f * idle + melted * 0.3f) * s,
                Mathf.Max(0.04f, grow * (1f - melted * 0.95f)) * (1f - 0.03f * idle) * s,
                (1f + 0.04f * idle + melted * 0.3f) * s);

            var a = Mathf.Max(0f, 0.3f * fade);
            // Alphas match the values in Init, scaled by fade, so every part is invisible at
            // melted = 1.
            Fx.SetColor(skin, new Color(0.74f, 0.88f, 1f, a));
            Fx.SetColor(inner, new Color(0.88f, 0.95f, 1f, 0.16f * fade));
            Fx.SetColor(foot, new Color(0.7f, 0.84f, 1f, 0.34f * fade));
            Fx.SetColor(stalk, new Color(0.78f, 0.9f, 1f, 0.6f * fade));
            Fx.SetColor(eye, new Color(0.18f, 0.26f, 0.42f, 0.9f * fade));

            if (stalkL != null)
            {
                // The stalks use different rates and a 1.3 rad phase offset, so they sway out of
                // step.
                stalkL.localRotation = Quaternion.Euler(Mathf.Sin(t * 3.0f) * 9f, 0f, Mathf.Cos(t * 2.3f) * 7f);
            }
            if (stalkR != null)
            {
                stalkR.localRotation = Quaternion.Euler(Mathf.Sin(t * 3.0f + 1.3f) * 9f, 0f, -Mathf.Cos(t * 2.1f) * 7f);
            }
            if (glow != null)
            {
                glow.intensity = 0.9f * fade * (0.85f + 0.15f * idle);
            }

            var first = Bones.InFirstPerson(pawn);
            // Compared first, so SetActive runs only when the state changes.
            if (body.gameObject.activeSelf == first)
            {
                body.gameObject.SetActive(!first);
            }
            if (veil != null)
            {
                if (veil.gameObject.activeSelf != first)
                {
                    veil.gameObject.SetActive(first);
                }
                // Veil alpha swings between 0.05 and 0.11 and is scaled by fade and grow, so the
                // veil fades in and melts with the body.
                Fx.SetColor(veilMat, new Color(0.7f, 0.86f, 1f, (0.08f + 0.03f * idle) * fade * grow));
            }

            // About five drips per second, only while the body is visible and not melting.
            if (!first && meltAt < 0f && Random.value < dt * 5f)
            {
                // A slow, steady drip of slime off the slug body itself, its
                // constant detail rather than a burst.
                Fx.Emit(drips,
                    transform.position + transform.rotation * new Vector3(Random.Range(-0.4f, 0.4f) * s, Random.Range(0.4f, 1.6f) * s, Random.Range(-0.4f, 0.4f) * s),
                    Vector3.down * 0.2f,
                    Random.Range(0.04f, 0.08f) * s, Random.Range(0.5f, 0.9f),
                    new Color(0.74f, 0.88f, 1f, 0.55f));
            }
        }

        private void OnDestroy()
        {
            SakuraSlugFx fx;
            if (Active.TryGetValue(id, out fx) && fx == this)
            {
                Active.Remove(id);
            }
            if (veil != null)
            {
                Destroy(veil.gameObject);
            }
            // All six materials came from Fx.Tinted in Init and belong to this cover.
            foreach (var m in new[] { skin, inner, foot, stalk, eye, veilMat })
            {
                if (m != null)
                {
                    Destroy(m);
                }
            }
        }
    }
}
