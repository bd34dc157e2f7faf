/*
 * Init builds two hidden fist models that share one tinted material, plus a spark system. Update
 * works out from elapsed time which punch is current and which hand throws it, then swings that
 * fist out along the aim and back. Each new punch fires sparks and arcs. The object lives for the
 * whole run plus 0.3 s, and OnDestroy unsubscribes and destroys the shared material.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// Fighting Spirit barrage: two glowing spirit fists flicking alternately
    /// toward its aim, arcs + sparks on each hit, lightning on every other one.
    /// Dies when the punch run ends, the caster is gone, or the round does.
    internal class LuckGlovesFx : MonoBehaviour
    {
        private Pawn pawn;
        private int punches;
        private float every;
        private float reach;
        private float t;
        private Transform fistL;
        private Transform fistR;
        private Material fistMat;
        private ParticleSystem sparks;
        /// <summary>
        /// Starts at -1 so the impact effects of punch 0 fire on its first frame.
        /// </summary>
        private int lastPunch = -1;

        public void Init(Pawn pawn, int punches, float every, float reach)
        {
            this.pawn = pawn;
            this.punches = punches;
            this.every = every;
            this.reach = reach;

            fistMat = Fx.Tinted(new Color(1f, 0.95f, 0.6f, 0.85f));
            fistL = Fist("L");
            fistR = Fist("R");
            sparks = Fx.NewParticles(transform, "sparks", 300, 0.8f);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private Transform Fist(string name)
        {
            var t = new GameObject(name).transform;
            t.SetParent(transform, false);
            Fx.Part(t, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.32f, 0.28f, 0.36f), Vector3.zero, fistMat);
            for (int i = 0; i < 4; i++)
                Fx.Part(t, PrimitiveType.Sphere, new Vector3(-0.1f + i * 0.067f, 0.07f, 0.16f),
                    Vector3.one * 0.1f, Vector3.zero, fistMat);
            t.gameObject.SetActive(false);
            return t;
        }

        private void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            t += Time.deltaTime;
            // Run length plus a 0.3 s tail, e.g. 6 punches every 0.15 s last 1.2 s.
            float total = punches * every + 0.3f;
            if (pawn == null || t >= total)
            {
                Destroy(gameObject);
                return;
            }

            // Falls back to the body's facing when the aim is near zero, and again below when the
            // aim is nearly vertical and its flattened form vanishes.
            Vector3 aim = pawn.AimDirection.sqrMagnitude > 0.01f ? pawn.AimDirection.normalized : pawn.transform.forward;
            Vector3 flat = DomainHelpers.Flat(aim).normalized;
            if (flat.sqrMagnitude < 0.01f) flat = pawn.transform.forward;
            // Keeps the flattened heading but clamps the vertical part to between -0.5 and 0.5
            // before normalizing, which limits how steeply punches go up or down.
            Vector3 dir = (flat + Vector3.up * Mathf.Clamp(aim.y, -0.5f, 0.5f)).normalized;
            Vector3 shoulders = pawn.transform.position + Vector3.up * 1.1f * PawnScaleFx.Of(pawn);
            Vector3 side = Vector3.Cross(Vector3.up, flat).normalized;
            // Example with every 0.2 s and t 0.5 s: phase is 2.5, punch 2, p 0.5. The index is
            // even, so the left hand throws, and the stroke sine of 1 gives full reach.
            float phase = t / every;
            int idx = Mathf.FloorToInt(phase);
            float p = phase - idx;
            bool leftHand = idx % 2 == 0;
            Transform active = leftHand ? fistL : fistR;
            Transform idle = leftHand ? fistR : fistL;
            if (idle != null) idle.gameObject.SetActive(false);
            if (idx < punches && active != null)
            {
                active.gameObject.SetActive(true);
                float stroke = Mathf.Sin(Mathf.Clamp01(p) * Mathf.PI);
                Vector3 origin = shoulders + side * (leftHand ? -0.3f : 0.3f);
                // The fist moves between 0.4 and reach units out from its shoulder point, peaking
                // at mid-stroke.
                active.position = origin + dir * (0.4f + stroke * (reach - 0.4f));
                active.rotation = Quaternion.LookRotation(dir);
                if (Random.value < 0.7f) Fx.LuckArc(origin, active.position, 0.06f);
                // Runs once per punch index, so the 12 sparks land at full reach even while the
                // fist is still moving out.
                if (idx != lastPunch)
                {
                    lastPunch = idx;
                    Vector3 hit = origin + dir * reach;
                    for (int i = 0; i < 12; i++)
                        Fx.Emit(sparks, hit, Random.insideUnitSphere * 4f + dir * 2f,
                            Random.Range(0.04f, 0.09f), 0.4f,
                            Random.value < 0.5f ? Fx.LuckGlow : Fx.LuckEdge);
                    // Odd indices are the right-hand punches, which add the larger lightning arc.
                    if (idx % 2 == 1) Fx.LuckArc(hit, hit + Random.onUnitSphere * 0.9f, 0.15f);
                }
            }
            else if (active != null)
            {
                // Reached only after the last punch, during the 0.3 s tail.
                active.gameObject.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            if (fistMat != null) Destroy(fistMat);
        }
    }
}
