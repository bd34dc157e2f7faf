/*
 * Waits after Init for a delay clamped to 0–30 s, then reveals the id through SaiRevealFx with a
 * duration clamped to 0.5–120 s and destroys itself. A round start or end destroys it before it
 * fires.
 */
using UnityEngine;

namespace JujutsuWand
{
    class RonBrokenDelayedMark : MonoBehaviour
    {
        uint id;
        float at, seconds;

        public void Init(uint id, float delay, float seconds)
        {
            this.id = id;
            at = Time.time + Mathf.Clamp(delay, 0f, 30f);
            this.seconds = seconds;
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }
        void Kill() { if (this != null) Destroy(gameObject); }
        void Update()
        {
            if (Time.time < at) return;
            SaiRevealFx.Reveal(id, Mathf.Clamp(seconds, 0.5f, 120f), Fx.RonBrokenSpiderGlow);
            Destroy(gameObject);
        }
        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }
}
