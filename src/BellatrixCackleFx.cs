/*
 * Draws expanding violet rings from 1.5 units above the caster, or above the fixed spot once the
 * caster is gone, adding one every 0.22 s until the capped duration runs out. Each ring grows and
 * fades over 1.1 s. The object destroys itself once spawning has stopped and no ring is left, or
 * at once when a round starts or ends. Init must run first: without it, seconds stays zero and the
 * first Update destroys the object.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Bellatrix Cackle: rings of violet light race outward from the caster, one after another,
    // for up to a couple of seconds. Purely visual.
    internal class BellatrixCackleFx : MonoBehaviour
    {
        private Pawn caster;
        private Vector3 at;
        private float seconds;
        private float t;
        private float nextRing;
        /// <summary>
        /// Each ring is paired with the value of t when it spawned, and its age is worked out from
        /// that.
        /// </summary>
        private readonly List<KeyValuePair<LineRenderer, float>> rings = new List<KeyValuePair<LineRenderer, float>>();

        public void Init(Pawn caster, Vector3 at, float seconds)
        {
            this.caster = caster;
            this.at = at;
            // Caps the life at 2.5 s; asking for 4 s gives 2.5 s.
            this.seconds = Mathf.Min(seconds, 2.5f);
            RoundEvents.Started += End;
            RoundEvents.Ended += End;
        }

        private void End()
        {
            // Unity's null check keeps a handler that fires on a destroyed component from doing
            // anything.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            t += Time.deltaTime;
            Vector3 source = (caster != null ? caster.transform.position : at) + Vector3.up * 1.5f;

            if (t < seconds && Time.time >= nextRing)
            {
                nextRing = Time.time + 0.22f;
                LineRenderer r = Fx.NewLine(transform, "ring");
                r.sharedMaterial = Fx.SoftLine;
                r.loop = true;
                r.positionCount = 36;
                rings.Add(new KeyValuePair<LineRenderer, float>(r, t));
            }
            // Walks backwards so RemoveAt does not skip the ring that slides into slot i.
            for (int i = rings.Count - 1; i >= 0; i--)
            {
                LineRenderer r = rings[i].Key;
                float age = t - rings[i].Value;
                if (r == null || age > 1.1f)
                {
                    if (r != null) Destroy(r.gameObject);
                    rings.RemoveAt(i);
                    continue;
                }
                // The radius grows 9 units a second: at age 0.5 it is 0.4 + 4.5 = 4.9, and at 1.1
                // it is 10.3.
                float radius = 0.4f + age * 9f;
                // i % 3 gives 0, 1 or 2, so successive rings tilt by -0.25, 0 or +0.25.
                float tilt = (i % 3 - 1) * 0.25f;
                Fx.Circle(r, source, Vector3.right, (Vector3.forward + Vector3.up * tilt).normalized, radius);
                // Opacity falls from 0.7 at birth to 0 at age 1.1, when the ring is removed.
                Fx.SetLine(r, Fx.BellaShriek, 0.7f * (1f - age / 1.1f), 0.12f);
            }

            if (t > seconds && rings.Count == 0) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= End;
            RoundEvents.Ended -= End;
        }
    }
}
