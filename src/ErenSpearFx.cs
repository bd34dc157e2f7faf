/*
 * Animates a thunder spear built from primitives. It flies straight from one point to another over
 * travel seconds, then stays pinned to an NPC found by id, and its lamp blinks until life runs
 * out. Init aims the spear along from→to and records where `to` sits in the NPC's local frame.
 * During flight, Tick interpolates the position, shows a gas trail and puffs smoke. After flight
 * it follows the NPC through that stored offset, or it stays at `to` if the NPC is missing or
 * killed.
 */
using System;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // The thunder spear. It flies from one point to the other trailing smoke, then sticks
    // in its target, and its lamp blinks until the fuse runs out.
    internal class ErenSpearFx : JinwooKitFx
    {
        public void Init(Vector3 from, Vector3 to, float travel, uint stuckId, float fuse)
        {
            this.from = from;
            this.to = to;
            // A floor of 0.05 keeps t / travel finite; a travel of 0 becomes 0.05.
            this.travel = Mathf.Max(0.05f, travel);
            this.stuckId = stuckId;
            // The lifetime is flight plus fuse plus a margin: a travel of 0.4 and a fuse of 2 give
            // 2.45 s.
            life = this.travel + fuse + 0.05f;
            transform.position = from;

            spear = new GameObject("spear").transform;
            spear.SetParent(transform, false);
            Material wood = Solid(new Color(0.3f, 0.28f, 0.26f, 1f), 0f);
            Material iron = Solid(ErenFx.Steel, 0.1f);
            Part(spear, PrimitiveType.Cylinder, new Vector3(0f, 0f, -0.35f),
                new Vector3(0.05f, 0.4f, 0.05f), new Vector3(90f, 0f, 0f), wood);
            Part(spear, PrimitiveType.Sphere, new Vector3(0f, 0f, 0.12f),
                new Vector3(0.14f, 0.14f, 0.26f), Vector3.zero, iron);
            Part(spear, PrimitiveType.Cube, new Vector3(0f, 0f, 0.32f),
                new Vector3(0.06f, 0.06f, 0.18f), new Vector3(0f, 0f, 45f), iron);
            lampMat = Mat(ErenFx.Blast);
            lamp = Part(spear, PrimitiveType.Sphere, new Vector3(0f, 0.09f, 0.05f),
                Vector3.one * 0.06f, Vector3.zero, lampMat);

            trail = Line("trail", 2, false);
            smoke = Fx.NewParticles(transform, "smoke", 80, -0.05f);

            Vector3 dir = to - from;
            // When from and to nearly coincide there is no direction to face, so the spear keeps
            // the identity rotation.
            spear.rotation = dir.sqrMagnitude > 0.0001f
                ? Quaternion.LookRotation(dir.normalized) : Quaternion.identity;

            NpcBehaviour v = JinwooKit.Npc(stuckId);
            if (v != null)
            {
                // The hit point is stored in the NPC's local space. Tick rebuilds it as position +
                // rotation × offset, so the spear follows the NPC as it moves and turns. If the
                // NPC is not found here, the offset stays zero.
                stuckOffset = Quaternion.Inverse(v.transform.rotation)
                    * (to - v.transform.position);
            }
            Hook();
        }

        protected override void Tick(float k)
        {
            float tt = Mathf.Clamp01(t / travel);
            Vector3 head;
            if (tt < 1f)
            {
                head = Vector3.Lerp(from, to, tt);
            }
            else
            {
                // stuck never goes back to false, so the trail, smoke and blink states switch over
                // permanently once flight ends.
                stuck = true;
                NpcBehaviour v = JinwooKit.Npc(stuckId);
                head = v != null && !v.IsKilled
                    ? v.transform.position + v.transform.rotation * stuckOffset : to;
            }
            spear.position = head;
            // The trail covers the last 30% of the path flown so far, and its alpha drops to 0
            // once the spear is stuck.
            trail.SetPosition(0, Vector3.Lerp(from, head, 0.7f));
            trail.SetPosition(1, head);
            Fx.SetLine(trail, ErenFx.Gas, stuck ? 0f : 0.5f, 0.06f);

            // Smoke is emitted only in flight, at most one puff every 0.02 s.
            if (smoke != null && !stuck && Time.time >= nextPuff)
            {
                nextPuff = Time.time + 0.02f;
                Fx.Emit(smoke, head, UnityEngine.Random.insideUnitSphere * 0.3f,
                    UnityEngine.Random.Range(0.1f, 0.2f), 0.6f, ErenFx.Gas);
            }

            // The lamp blinks eight times a second and is lit for the first half of each 0.125 s
            // cycle. At t = 1.03, t × 8 = 8.24, which wraps to 0.24, so the lamp is lit.
            bool lit = stuck && Mathf.Repeat(t * 8f, 1f) < 0.5f;
            Fx.SetColor(lampMat, lit ? ErenFx.Spark : ErenFx.Blast);
            lamp.localScale = Vector3.one * (lit ? 0.1f : 0.06f);
        }

        private Vector3 from, to;
        private float travel;
        private uint stuckId;
        private Transform spear, lamp;
        private Material lampMat;
        private LineRenderer trail;
        private ParticleSystem smoke;
        private Vector3 stuckOffset;
        private bool stuck;
        private float nextPuff;
    }
}
