/*
 * Drops a spinning two-tone pill onto a target's head over 0.7 s. On landing it removes the pill
 * and plays a green burst, plus a clinging green effect if the target still exists, then destroys
 * itself 0.2 s later.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Chopper — pill: a spinning two-tone pill drops onto the target's head, then bursts in a green heal flash
    // that clings to the target for a moment.
    internal class ChopperPillFx : OnePieceAnim
    {
        private Pawn target;
        private Transform pill;
        private Vector3 at;
        private bool done;

        public void Init(Pawn target, Vector3 at)
        {
            Hook();
            this.target = target; this.at = at;
            pill = new GameObject("pill").transform; pill.SetParent(transform, false);
            Material red = OnePieceFx.Solid(new Color(1f, 0.45f, 0.6f, 1f), 0.3f), white = OnePieceFx.Solid(new Color(0.97f, 0.97f, 0.95f, 1f), 0.3f);
            Fx.Part(pill, PrimitiveType.Capsule, new Vector3(0, 0.12f, 0), new Vector3(0.22f, 0.15f, 0.22f), Vector3.zero, red);
            Fx.Part(pill, PrimitiveType.Capsule, new Vector3(0, -0.12f, 0), new Vector3(0.22f, 0.15f, 0.22f), Vector3.zero, white);
            // The 70-degree tilt makes the world-up spin in Update read as tumbling.
            pill.rotation = Quaternion.Euler(0f, 0f, 70f);
        }

        /// <summary>
        /// Tracks the target live and falls back to the cast point once the target is gone.
        /// </summary>
        private Vector3 Head() { return (target != null ? target.transform.position : at) + Vector3.up * 2.1f; }

        private void Update()
        {
            t += Time.deltaTime;
            if (!done)
            {
                float f = Mathf.Clamp01(t / 0.7f);
                // Starts 1.6 above the head and falls linearly; at t = 0.35 it is 0.8 above.
                pill.position = Head() + Vector3.up * (1.6f * (1f - f));
                pill.Rotate(Vector3.up, 540f * Time.deltaTime, Space.World);
                if (f < 1f) return;
                // done limits the landing effects to a single frame; after that, Update only
                // advances t.
                done = true; Object.Destroy(pill.gameObject);
                // The burst sits 0.9 below the head point, which is 1.2 above the target's feet.
                OnePieceFx.Burst(Head() - Vector3.up * 0.9f, 1f, new Color(0.6f, 1f, 0.6f, 1f), new Color(0.2f, 0.9f, 0.45f, 1f), 30);
                if (target != null) OnePieceClingFx.On(target.transform, 1.5f, new Color(0.5f, 1f, 0.55f, 1f), new Color(1f, 1f, 1f, 1f), 30f, 1f, 0.08f);
                Object.Destroy(gameObject, 0.2f);
            }
        }
    }
}
