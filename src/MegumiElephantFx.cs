/*
 * Spawns a shadow elephant that falls out of an opening portal, lands with sound, shake, splash
 * and dust, stands for Stay seconds, then sinks into a pool and destroys itself. Init must run
 * first. It registers the effect in Active under its spell, measures headroom to choose the drop
 * height, builds the model and portal, and creates the particle systems. LateUpdate runs the whole
 * timeline from the single clock t, calling Land once on touchdown and AnimateTrunk every frame.
 * Spray reaches a live instance through Active and only sets sprayT and sprayDir; AnimateTrunk
 * then turns the head and trunk and emits the water.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;
using FMODUnity;

namespace JujutsuWand
{
    /// <summary>Elephant summon: an elephant made of shadow drops out of a
    /// portal, lands, can spray a water jet from its trunk, and then sinks
    /// back into the ground.</summary>
    internal class MegumiElephantFx : MonoBehaviour
    {
        /// <summary>
        /// Holds one live effect per spell. Init overwrites any earlier entry for the same spell,
        /// and OnDestroy removes the entry only while it still points at the dying instance, so an
        /// older effect ending never unregisters a newer one.
        /// </summary>
        static readonly Dictionary<Spell, MegumiElephantFx> Active = new Dictionary<Spell, MegumiElephantFx>();

        /// <summary>
        /// Starts a trunk spray on the spell's live elephant if it stands within 2 units of floor
        /// (squared distance under 4). Otherwise it plays a standalone burst of 120 water particles
        /// from 1.4 units above floor, removed after 2 seconds.
        /// </summary>
        public static void Spray(Spell spell, Vector3 floor, Vector3 dir)
        {
            if (spell != null && Active.TryGetValue(spell, out var fx) && fx != null)
            {
                if ((fx.floor - floor).sqrMagnitude < 4f)
                {
                    // Resetting sprayT to 0 makes AnimateTrunk spray for the next SinkTime
                    // seconds; a near-zero dir falls back to the elephant's facing.
                    fx.sprayT = 0f; fx.sprayDir = dir.sqrMagnitude > 1e-4f ? dir.normalized : fx.model.forward;
                    return;
                }
            }
            var go = new GameObject("MOD_MegumiSprayOnly");
            go.transform.position = floor;
            var water = Fx.NewParticles(go.transform, "water", 300, 0.7f);
            for (int i = 0; i < 120; i++)
                Fx.Emit(water, floor + Vector3.up * 1.4f, (dir + Random.insideUnitSphere * 0.12f) * Random.Range(8f, 13f), Random.Range(0.1f, 0.3f), Random.Range(0.5f, 0.9f), new Color(0.7f, 0.85f, 1f, 0.8f));
            Destroy(go, 2f);
        }
        /// <summary>
        /// Trunk segments from root to tip. Each is parented to the one before, so rotating one
        /// segment also carries every segment after it.
        /// </summary>
        readonly Transform[] trunk = new Transform[7];

        Spell spell;
        Vector3 floor;
        float yaw, size, fall;
        EventReference impact;
        /// <summary>
        /// t is seconds since spawn and drives every phase; drop is the model's starting height
        /// above floor.
        /// </summary>
        float t, drop;
        bool landed, sinking;
        Transform model, headT, trunkRoot, earL, earR;
        Transform portal; Material portalMat; LineRenderer portalRing;
        ParticleSystem water, dust;
        /// <summary>
        /// Seconds since the last spray request; a negative value means no spray has been requested
        /// yet.
        /// </summary>
        float sprayT = -1f;
        Vector3 sprayDir;
        Light glow;

        /// <summary>
        /// Stay is the standing time after landing; SinkTime is both the sinking time and the
        /// length of one spray.
        /// </summary>
        const float Stay = 3.6f, SinkTime = 1.2f;
        const int TrunkSegments = 7;

        public void Init(Spell spell, Vector3 floor, float yaw, float size, float fall, EventReference impact)
        {
            this.spell = spell; this.floor = floor; this.yaw = yaw; this.size = size;
            // Keeping fall at least 0.2 means t / fall in the fall phase never divides by zero.
            this.fall = Mathf.Max(0.2f, fall); this.impact = impact;
            Active[spell] = this;

            float roof = Combat.HeadroomAbove(floor + Vector3.up * 0.2f, null, 12f);
            // Leaves room for the 3.3 * size tall model under the ceiling, clamped to SinkTime..7.
            // For example, headroom 12 and size 1 give 8.6, clamped to 7, while headroom 4 gives
            // 0.6, raised to 1.2.
            drop = Mathf.Clamp(roof - 3.3f * size - 0.1f, SinkTime, 7f);

            // Build must run before the model is placed below because it creates model, and
            // BuildPortal relies on drop being set already.
            Build();
            BuildPortal();

            model.position = floor + Vector3.up * drop;
            model.rotation = Quaternion.Euler(0f, yaw, 0f);
            model.localScale = Vector3.one * size * 0.3f;

            water = Fx.NewParticles(transform, "water", 600, 0.7f);
            dust = Fx.NewParticles(transform, "dust", 300, -0.03f);
        }

        /// <summary>
        /// Assembles the elephant from primitives under model, in model-local units before scaling.
        /// The head, ears, tail and trunk segments get their own pivot transforms so they can be
        /// rotated separately.
        /// </summary>
        void Build()
        {
            var ink = MegumiShadow.Ink;
            var glowMat = MegumiShadow.Glow;

            model = new GameObject("elephant").transform;
            model.SetParent(transform, false);
            var body = model;
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0f, 1.95f, 0f), new Vector3(2.1f, 1.9f, 3.1f), Vector3.zero, ink);
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0f, 2.35f, -0.6f), new Vector3(1.8f, 1.5f, 1.6f), Vector3.zero, ink);
            Fx.Bone(body, new Vector3(1.0f, 2.4f, 1.0f), new Vector3(1.0f, 1.6f, -1.1f), 0.04f, glowMat);
            Fx.Bone(body, new Vector3(-1.0f, 2.4f, 1.0f), new Vector3(-1.0f, 1.6f, -1.1f), 0.04f, glowMat);
            foreach (var leg in new[] { new Vector3(0.65f, 0, 0.9f), new Vector3(-0.65f, 0, 0.9f), new Vector3(0.65f, 0, -0.95f), new Vector3(-0.65f, 0, -0.95f) })
            {
                Fx.Part(body, PrimitiveType.Cylinder, leg + Vector3.up * 0.7f, new Vector3(0.75f, 0.7f, 0.75f), Vector3.zero, ink);
                Fx.Part(body, PrimitiveType.Cylinder, leg + Vector3.up * 0.06f, new Vector3(0.85f, 0.06f, 0.85f), Vector3.zero, MegumiShadow.Ivory);
            }
            var tail = new GameObject("tail").transform; tail.SetParent(body, false);
            tail.localPosition = new Vector3(0f, 2f, -1.5f);
            Fx.Bone(tail, Vector3.zero, new Vector3(0f, -0.9f, -0.3f), 0.08f, ink);

            headT = new GameObject("head").transform; headT.SetParent(body, false);
            headT.localPosition = new Vector3(0f, 2.45f, 1.55f);
            Fx.Part(headT, PrimitiveType.Sphere, new Vector3(0f, 0.05f, 0.15f), new Vector3(1.25f, 1.25f, 1.15f), Vector3.zero, ink);
            Fx.Part(headT, PrimitiveType.Sphere, new Vector3(0.36f, 0.22f, 0.62f), Vector3.one * 0.12f, Vector3.zero, glowMat);
            Fx.Part(headT, PrimitiveType.Sphere, new Vector3(-0.36f, 0.22f, 0.62f), Vector3.one * 0.12f, Vector3.zero, glowMat);
            // Each ear hangs from a pivot at the side of the head, so rotating earL or earR swings
            // the flap about that point.
            earL = new GameObject("earL").transform; earL.SetParent(headT, false); earL.localPosition = new Vector3(-0.6f, 0.15f, 0f);
            Fx.Part(earL, PrimitiveType.Cylinder, new Vector3(-0.45f, -0.1f, -0.1f), new Vector3(1.1f, 0.03f, 1.2f), new Vector3(0f, 0f, 80f), ink);
            earR = new GameObject("earR").transform; earR.SetParent(headT, false); earR.localPosition = new Vector3(0.6f, 0.15f, 0f);
            Fx.Part(earR, PrimitiveType.Cylinder, new Vector3(0.45f, -0.1f, -0.1f), new Vector3(1.1f, 0.03f, 1.2f), new Vector3(0f, 0f, -80f), ink);
            foreach (int s in new[] { -1, 1 })
            {
                Fx.Bone(headT, new Vector3(0.28f * s, -0.32f, 0.55f), new Vector3(0.36f * s, -0.62f, 1.05f), 0.11f, MegumiShadow.Ivory);
                Fx.Bone(headT, new Vector3(0.36f * s, -0.62f, 1.05f), new Vector3(0.34f * s, -0.52f, 1.35f), 0.08f, MegumiShadow.Ivory);
            }

            trunkRoot = new GameObject("trunk").transform; trunkRoot.SetParent(headT, false);
            trunkRoot.localPosition = new Vector3(0f, -0.25f, 0.7f);
            var prev = trunkRoot;
            for (int i = 0; i < TrunkSegments; i++)
            {
                // Radius tapers from 0.36 at the root to 0.16 at the tip; for example, segment 3
                // of 7 gets Lerp(0.36, 0.16, 0.5) = 0.26.
                float r = Mathf.Lerp(0.36f, 0.16f, i / (float)(TrunkSegments - 1));
                var seg = new GameObject("seg" + i).transform;
                seg.SetParent(prev, false);
                // Each segment starts 0.3 below its parent while its bone reaches 0.32, so
                // neighbours overlap slightly and bends show no gaps.
                seg.localPosition = i == 0 ? Vector3.zero : new Vector3(0f, -0.3f, 0f);
                Fx.Bone(seg, Vector3.zero, new Vector3(0f, -0.32f, 0f), r, ink);
                trunk[i] = seg;
                prev = seg;
            }
            // Base glow level: Land raises it to 5, and LateUpdate eases it back to 0.8.
            glow = Fx.AddLight(model.gameObject, MegumiShadow.Violet, 8f);
            glow.intensity = 0.8f;
        }

        void BuildPortal()
        {
            portal = new GameObject("portal").transform;
            portal.SetParent(transform, false);
            // Sits 0.15 above the top of the model at its starting height, so the elephant appears
            // to fall out of the disc.
            portal.position = floor + Vector3.up * (drop + 3.3f * size + 0.15f);
            // Starts fully transparent; LateUpdate sets the alpha from the opening factor.
            portalMat = Fx.Tinted(new Color(0.02f, 0.01f, 0.05f, 0f));
            Fx.Part(portal, PrimitiveType.Cylinder, Vector3.zero, new Vector3(1f, 0.01f, 1f), Vector3.zero, portalMat);
            portalRing = Fx.NewLine(transform, "portalRing");
            portalRing.sharedMaterial = Fx.SoftLine; portalRing.loop = true; portalRing.positionCount = 48;
        }

        void LateUpdate()
        {
            float dt = Time.deltaTime;
            t += dt;
            float total = fall + Stay + SinkTime;
            // The effect ends after fall + Stay + SinkTime; for a one-second fall that is 1 + 3.6
            // + 1.2 = 5.8 seconds.
            if (t >= total) { Destroy(gameObject); return; }

            // Opening factor: it ramps from 0 to 1 over the first 0.25 s, then closes over 0.5 s
            // starting 0.2 s after landing. With fall 1 the portal is fully open until 1.2 s and
            // gone by 1.7 s.
            float open = Mathf.Clamp01((t) / 0.25f) * (1f - Mathf.Clamp01((t - fall - 0.2f) / 0.5f));
            float pr = 2.2f * size * open;
            if (portal != null)
            {
                // The cylinder's diameter equals its scale, so pr * 2 gives a disc of radius pr;
                // the extra 0.01 keeps the scale above zero when closed.
                portal.localScale = new Vector3(pr * 2f + 0.01f, 1f, pr * 2f + 0.01f);
                Fx.SetColor(portalMat, new Color(0.02f, 0.01f, 0.05f, 0.92f * open));
                Fx.Circle(portalRing, portal.position + Vector3.down * 0.03f, Vector3.right, Vector3.forward, Mathf.Max(0.01f, pr));
                Fx.SetLine(portalRing, MegumiShadow.Violet, open, 0.12f);
            }

            if (t < fall)
            {
                float f = t / fall;
                // Height drop * (1 - f²) falls faster and faster; halfway through the fall the
                // model is still at 75% of drop.
                model.position = floor + Vector3.up * drop * (1f - f * f);
                // Grows from 60% to full size over the first third of the fall.
                model.localScale = Vector3.one * size * Mathf.Lerp(0.6f, 1f, Mathf.Clamp01(f * 3f));
                AnimateTrunk(dt, false);
                return;
            }
            // landed makes the snap to the floor and Land's effects happen exactly once.
            if (!landed)
            {
                landed = true;
                model.position = floor;
                model.localScale = Vector3.one * size;
                Land();
            }
            float u = t - fall;
            if (!sinking && u >= Stay)
            {
                sinking = true;
                // sinking guards this block, so the pool effect starts only once.
                Fx.MegumiPool(floor, SinkTime * 1.5f, 2.4f * size);
            }
            if (sinking)
            {
                float g = Mathf.Clamp01((u - Stay) / SinkTime);
                // Sinks 3.3 * size, easing in, and reaches about full depth when the timeline ends
                // at u = Stay + SinkTime.
                model.position = floor + Vector3.down * 3.3f * size * g * g;
            }
            else
            {
                // Landing squash: the model is up to 8% wider and 12% shorter, easing back to
                // normal over 0.35 s. Sinking leaves the scale at its settled value.
                float settle = 1f - Mathf.Clamp01(u / 0.35f);
                model.localScale = new Vector3(size * (1f + 0.08f * settle), size * (1f - 0.12f * settle), size * (1f + 0.08f * settle));
            }
            // The opposite signs make the two ears flap as a mirrored pair.
            if (earL != null) earL.localRotation = Quaternion.Euler(0f, 20f * Mathf.Sin(t * 2.2f), 0f);
            if (earR != null) earR.localRotation = Quaternion.Euler(0f, -20f * Mathf.Sin(t * 2.2f), 0f);
            AnimateTrunk(dt, true);
            // Fades the landing flash of 5 back to 0.8 at 4 units per second, which takes about a
            // second.
            if (glow != null) glow.intensity = Mathf.MoveTowards(glow.intensity, 0.8f, dt * 4f);
        }

        /// <summary>
        /// Poses the head and trunk each frame and emits the spray water. It is called with
        /// standing false while falling and true afterwards.
        /// </summary>
        void AnimateTrunk(float dt, bool standing)
        {
            // spraying is read before sprayT advances, so a spray lasts SinkTime seconds from the
            // Spray call; sprayT keeps counting after that with no effect.
            bool spraying = sprayT >= 0f && sprayT < SinkTime;
            if (sprayT >= 0f) sprayT += dt;
            if (headT != null)
            {
                var q = Quaternion.identity;
                if (spraying && sprayDir.sqrMagnitude > 0.01f)
                {
                    // Converts the spray direction into the model's frame so the yaw is relative
                    // to the body. The yaw is clamped to 45 degrees either way, with the head
                    // pitched 12 degrees.
                    var local = model.InverseTransformDirection(sprayDir);
                    float yawDeg = Mathf.Clamp(Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg, -45f, 45f);
                    q = Quaternion.Euler(-12f, yawDeg, 0f);
                }
                // Blending by 1 - exp(-dt * 6) eases toward the target at a speed that does not
                // depend on frame rate.
                headT.localRotation = Quaternion.Slerp(headT.localRotation, q, 1f - Mathf.Exp(-dt * 6f));
            }
            for (int i = 0; i < TrunkSegments; i++)
            {
                if (trunk[i] == null) continue;
                // While spraying, the root swings 70 degrees and the other segments stay nearly
                // straight, pointing the trunk ahead. Standing sways each segment around 14
                // degrees with its own phase. While falling each segment holds 25 degrees, and
                // because angles add down the chain, the trunk curls.
                float target = spraying ? (i == 0 ? -70f : -2f) : (standing ? 14f + Mathf.Sin(t * 1.6f + i * 0.6f) * 8f : 25f);
                trunk[i].localRotation = Quaternion.Slerp(trunk[i].localRotation, Quaternion.Euler(target, 0f, 0f), 1f - Mathf.Exp(-dt * 8f));
            }
            if (spraying && trunk[TrunkSegments - 1] != null)
            {
                // The mouth is the far end of the tip segment's bone.
                Vector3 mouth = trunk[TrunkSegments - 1].TransformPoint(new Vector3(0f, -0.32f, 0f));
                Vector3 d = sprayDir.sqrMagnitude > 0.01f ? sprayDir : model.forward;
                // Six particles per frame, so the amount of water grows with frame rate.
                for (int i = 0; i < 6; i++)
                    Fx.Emit(water, mouth, (d + Random.insideUnitSphere * 0.08f) * Random.Range(9f, 14f), Random.Range(0.08f, 0.26f) * size, Random.Range(0.45f, 0.8f),
                        Random.value < 0.7f ? new Color(0.7f, 0.85f, 1f, 0.85f) : new Color(1f, 1f, 1f, 0.9f));
            }
        }

        void Land()
        {
            Fx.PlaySound(impact, floor);
            Fx.Shake(floor, 20f, 0.7f);
            Fx.MegumiSplash(floor + Vector3.up * 0.2f, 2f * size, 40);
            for (int i = 0; i < 60; i++)
            {
                // Picks a random heading; each dust particle starts on a ring of radius 1.2 * size
                // and flies outward.
                float a = Random.value * Mathf.PI * 2f;
                var dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                Fx.Emit(dust, floor + dir * 1.2f * size + Vector3.up * 0.2f, dir * Random.Range(3f, 7f) + Vector3.up * Random.Range(0.3f, 1.5f), Random.Range(0.6f, 1.4f) * size, Random.Range(0.7f, 1.3f), new Color(Fx.DustColor.r, Fx.DustColor.g, Fx.DustColor.b, 0.55f));
            }
            if (glow != null) glow.intensity = 5f;
        }

        void OnDestroy()
        {
            // Checking fx == this keeps a newer effect for the same spell registered.
            if (spell != null && Active.TryGetValue(spell, out var fx) && fx == this) Active.Remove(spell);
            // Materials are not destroyed with their GameObject, so the portal material is
            // released here.
            if (portalMat != null) Destroy(portalMat);
        }
    }
}
