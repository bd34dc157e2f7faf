/*
 * Draws eraser goggles on a pawn's head and, for the local player, a point light kept ahead of the
 * main camera, while that player marks enemies around the pawn. Init builds the goggles only when
 * the pawn is not the local player seen in first person, and it builds the lamp only for the local
 * player while a main camera exists. Tick repositions whichever of the two exist, and it destroys
 * the object once the pawn is gone or dead.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Goggles on the head, except for the local player seen in first person. The local
    // player also gets a lamp ahead of the camera. Enemies in range are marked once a
    // second for as long as this lasts.
    internal class EraserheadGogglesFx : HeroAnim
    {
        public void Init(Pawn pawn, float seconds, float radius)
        {
            this.pawn = pawn;
            this.radius = radius;

            // In first person the goggles are never built, so goggles stays null and Tick skips
            // placing them.
            if (!pawn.isLocalPlayer || !Bones.InFirstPerson(pawn))
            {
                Material lens = Solid(Fx.EraserGoggle, 0.9f);
                Material strap = Solid(new Color(0.2f, 0.2f, 0.22f, 1f), 0.05f);
                goggles = new GameObject("goggles").transform;
                goggles.SetParent(transform, false);
                HeroDraw.Piece(goggles, PrimitiveType.Cube, Vector3.zero,
                    new Vector3(0.2f, 0.05f, 0.03f), Vector3.zero, strap);
                HeroDraw.Piece(goggles, PrimitiveType.Cube, new Vector3(0f, 0f, 0.015f),
                    new Vector3(0.17f, 0.035f, 0.02f), Vector3.zero, lens);
            }

            // Camera.main is checked here when the lamp is built and again in every Tick, because
            // the lamp is placed from the camera each frame.
            if (pawn.isLocalPlayer && Camera.main != null)
            {
                GameObject l = new GameObject("lamp");
                l.transform.SetParent(transform, false);
                lamp = l.AddComponent<Light>();
                lamp.type = LightType.Point;
                lamp.range = 16f;
                lamp.intensity = 1.6f;
                lamp.color = new Color(1f, 0.95f, 0.8f, 1f);
                lamp.shadows = LightShadows.None;
            }

            // The duration is clamped to 0.5–120 s: 0.1 becomes 0.5, and 300 becomes 120.
            Begin(Mathf.Clamp(seconds, 0.5f, 120f));
        }

        protected override void Tick(float k)
        {
            if (pawn == null || pawn.IsDead) { Destroy(gameObject); return; }

            if (goggles != null)
            {
                Vector3 head = Bones.Position(pawn, HumanBodyBones.Head);
                Vector3 f = Bones.Facing(pawn);
                // The goggles sit 0.12 units ahead of the head bone along the pawn's facing and
                // 0.04 units above it.
                goggles.position = head + f * 0.12f + Vector3.up * 0.04f;
                goggles.rotation = Quaternion.LookRotation(f);
            }
            if (lamp != null && Camera.main != null)
            {
                lamp.transform.position = Camera.main.transform.position
                    + Camera.main.transform.forward * 1.5f;
                // The lamp dims linearly over the last half second: with 0.25 s left it is at 1.6
                // × 0.5 = 0.8, and past the end it is clamped to 0.
                lamp.intensity = 1.6f * Mathf.Clamp01((life - t) / 0.5f);
            }

            // Once a second, mark the enemies in range.
            if (pawn.isLocalPlayer && Time.time >= scan)
            {
                // The next scan is booked before the time-left check, so a nearly finished effect
                // does not retry on every frame. scan starts at 0, so the first Tick scans at
                // once.
                scan = Time.time + 1f;
                float left = life - t;
                if (left < 0.2f) return;
                // Each mark lasts min(1.3, left), which outlasts the 1 s scan interval by 0.3 s
                // while time remains. With 5 s left a mark lasts 1.3 s; with 0.8 s left it lasts
                // 0.8 s.
                foreach (NpcBehaviour n in Combat.FindEnemies(pawn.transform.position, radius))
                    if (n != null && !n.IsKilled && n.netId != 0)
                        SaiRevealFx.Reveal(n.netId, Mathf.Min(1.3f, left), Fx.EraserGoggle);
            }
        }

        private Transform goggles;
        private Light lamp;
        private float scan;
        private Pawn pawn;
        private float radius;
    }
}
