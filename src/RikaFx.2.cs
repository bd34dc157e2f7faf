using FMODUnity;
using System.Collections.Generic;
using System;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Rika riding the caster's back: she rises up in front of him, then rides
    // behind him with mantis arms at her sides that reach out to strike, and
    // sinks back down when dismissed or when her time runs out.
    internal class RikaFx : MonoBehaviour
    {
        /// <summary>
        /// One live instance per spell; a second Summon on a spell whose Rika is still present
        /// extends her instead of spawning another.
        /// </summary>
        private static readonly Dictionary<Spell, RikaFx> Active = new Dictionary<Spell, RikaFx>();

        private const float Height = 3.15f;
        private const float EmergeTime = 1.6f;

        private Spell spell;
        private Transform caster;
        private float size;
        private float endsAt;
        private float t;
        private bool leaving;
        private float leaveT;
        private float fit = 1f;

        private Transform root, body, head;
        private readonly Arm[] arms = new Arm[2];
        private Light aura;
        private ParticleSystem energy;

        private readonly List<Material> materials = new List<Material>();
        private readonly List<Color> baseColors = new List<Color>();
        private readonly List<Material> solids = new List<Material>();

        private Vector3 pos;
        private Quaternion rot;
        private bool placed;
        private Vector3 lastAnchor;

        private class Arm
        {
            public Vector3 Shoulder, RestHand;
            public float Side;
            public Transform Upper, Fore, Hand;
            public readonly List<Transform> Claws = new List<Transform>();
        }

        public static void Summon(Spell spell, Transform caster, float duration, float size)
        {
            RikaFx existing;
            // A Rika that is already leaving is replaced rather than revived, since Leave cannot
            // be undone and she is about to destroy herself.
            if (Active.TryGetValue(spell, out existing) && existing != null && !existing.leaving)
            {
                // Max keeps the later deadline, so a short re-summon never cuts an existing long
                // one.
                existing.endsAt = Mathf.Max(existing.endsAt, Time.time + duration);
                return;
            }
            RikaFx rika = new GameObject("MOD_Rika").AddComponent<RikaFx>();
            rika.Init(spell, caster, duration, size);
            // Overwrites any leaving instance's entry; OnDestroy removes the entry only while it
            // still points at itself, so the new one survives.
            Active[spell] = rika;
        }

        // arms take turns; the newest strike interrupts the other arm's
        private int strikeArm;
        // send the riding Rika off the host to stand at her own spot somewhere
        // in the world for a while, before she returns to riding
        public static void Visit(Spell spell, Vector3 at, float seconds)
        {
            RikaFx rika;
            if (spell == null || !Active.TryGetValue(spell, out rika) || rika == null || rika.leaving) return;
            rika.roams = true;
            rika.visitAt = at;
            rika.visitFloor = Combat.FloorBelow(at + Vector3.up * 0.2f, rika.caster, 6f).y;
            // A floor found above the spot itself (e.g. a ledge overhead) is rejected in favour of
            // a fixed drop below the point.
            if (rika.visitFloor > at.y + 0.1f) rika.visitFloor = at.y - 0.9f;
            Vector3 casterPos = rika.caster != null ? rika.caster.position : rika.pos;
            // Falls back to her own last position when the caster is gone, so the side vector
            // still has a direction.
            Vector3 toCaster = DomainHelpers.Flat(at - casterPos);
            // stand beside the spot, on whichever side has more room
            Vector3 side = Vector3.Cross(Vector3.up, toCaster);
            Vector3 anchor = new Vector3(at.x, rika.visitFloor, at.z);
            float want = 1.8f * Mathf.Max(0.6f, rika.size);
            float open = rika.Clearance(anchor, side, want);
            float other = rika.Clearance(anchor, -side, want);
            // Picks the side with more room and steps back a quarter unit toward the caster's side
            // of the spot, so she never stands exactly on the target.
            rika.visitSpot = anchor + (open >= other ? side : -side) * Mathf.Max(open, other) - toCaster * 0.25f;
            // At least 0.2 s, so a zero or negative duration still shows her arriving.
            rika.visitUntil = Time.time + Mathf.Max(0.2f, seconds);
        }
        private Vector3 visitAt;
        private Vector3 visitSpot;
        private float visitFloor;
        private float visitUntil = -1f;
        private bool roams;   // set once she has visited a spot; keeps her clear of the camera

        public static void Strike(Spell spell, Vector3 target, FMODUnity.EventReference sound)
        {
            RikaFx rika;
            if (spell == null || !Active.TryGetValue(spell, out rika) || rika == null) return;
            // Toggles between arm 0 and 1; calling again during a strike restarts the timer, so
            // the earlier arm snaps back to rest.
            rika.strikeArm = 1 - rika.strikeArm;
            rika.strikeStart = Time.time;
            rika.strikeTarget = target;
            // Re-arms the one-shot hit effect in UpdateArms for this strike.
            rika.strikeLanded = false;
            rika.strikeSound = sound;
        }
        private float strikeStart = -10f;
        private Vector3 strikeTarget;
        private bool strikeLanded;
        private FMODUnity.EventReference strikeSound;

        public static void Dismiss(Spell spell)
        {
            RikaFx rika;
            if (spell != null && Active.TryGetValue(spell, out rika) && rika != null)
                rika.Leave();
        }

        private void Leave()
        {
            // Guard so repeated calls don't restart the 0.9 s sink-out.
            if (leaving) return;
            leaving = true;
            leaveT = 0f;
        }

        private Material Mat(Color c)
        {
            // Created fully transparent; LateUpdate sets alpha from baseColors each frame, so both
            // lists must stay index-aligned.
            Material m = Fx.Tinted(new Color(c.r, c.g, c.b, 0f));
            materials.Add(m);
            baseColors.Add(c);
            return m;
        }

        // a solid material kept only for destruction
        private Material SolidMat(Color c, float glow)
        {
            // Solid materials are never faded; they appear and vanish only via the rise/sink
            // motion.
            Material m = Fx.Solid(c, glow);
            solids.Add(m);
            return m;
        }

        private void Init(Spell spell, Transform caster, float duration, float size)
        {
            this.spell = spell;
            this.caster = caster;
            this.size = size;
            lastAnchor = caster.position;
            endsAt = Time.time + duration;

            Material skin = SolidMat(Fx.RikaSkin, 0.45f);
            Material darkskin = SolidMat(new Color(0.82f, 0.82f, 0.88f, 1f), 0.35f);
            Material paleSkin = Mat(new Color(0.9f, 0.9f, 0.95f, 0.5f));

            // mouth cavity, teeth and gum slits
            Material mouthMat = SolidMat(new Color(0.06f, 0.01f, 0.04f, 1f), 0f);
            Material fang = SolidMat(new Color(1f, 1f, 0.97f, 1f), 0.6f);
            Material gum = SolidMat(new Color(0.02f, 0.02f, 0.03f, 1f), 0f);
            // charcoal for the spines in the head, slate for the mantis blades
            Material claw = SolidMat(new Color(0.12f, 0.1f, 0.14f, 1f), 0.05f);
            Material clawTip = SolidMat(new Color(0.25f, 0.24f, 0.28f, 1f), 0.05f);

            root = new GameObject("rika").transform;
            root.SetParent(transform, false);

            body = new GameObject("body").transform;
            body.SetParent(root, false);
            // lower torso
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0f, 0.55f, -0.05f),
                new Vector3(0.55f, 1f, 0.5f), Vector3.zero, darkskin);
            // flat curse-content bulge
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0.12f, 0.15f, -0.2f), new Vector3(0.28f, 0.6f, 0.28f), Vector3.zero, paleSkin);
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(-0.15f, 0.25f, -0.15f), new Vector3(0.3f, 0.55f, 0.3f), Vector3.zero, paleSkin);
            // chest
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0f, 1.45f, 0.05f), new Vector3(1.25f, 1.35f, 0.95f), new Vector3(18f, 0f, 0f), skin);
            // shoulders
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0f, 1.95f, -0.05f), new Vector3(1.45f, 0.75f, 0.95f), Vector3.zero, skin);
            for (int side = -1; side <= 1; side += 2)
                Fx.Part(body, PrimitiveType.Sphere, new Vector3(side * 0.68f, 1.95f, 0.05f), new Vector3(0.5f, 0.45f, 0.5f), Vector3.zero, skin);

            head = new GameObject("head").transform;
            head.SetParent(body, false);
            head.localPosition = new Vector3(0f, 2.2f, 0.38f);
            Fx.Part(head, PrimitiveType.Sphere, new Vector3(0f, 0.38f, 0.15f), new Vector3(1.3f, 1.1f, 1.1f), Vector3.zero, skin);

            // the mouth: a dark cavity with an upper and a lower row of teeth
            Fx.Part(head, PrimitiveType.Sphere, new Vector3(0f, 0.2f, 0.64f), new Vector3(1.06f, 0.42f, 0.32f), Vector3.zero, mouthMat);
            for (int i = 0; i < 12; i++)
            {
                // Twelve upper teeth spaced 0.0727 apart from x = -0.4, so the last sits near x =
                // 0.4.
                float nx = -0.4f + i * 0.0727f;
                Fx.Part(head, PrimitiveType.Cube, new Vector3(nx, 0.32f, MouthZ(nx, 0.32f)), new Vector3(0.055f, 0.12f, 0.04f), Vector3.zero, fang);
            }
            for (int i = 0; i < 11; i++)
            {
                float nx = -0.37f + i * 0.074f;
                Fx.Part(head, PrimitiveType.Cube, new Vector3(nx, 0.09f, MouthZ(nx, 0.09f)), new Vector3(0.055f, 0.1f, 0.04f), Vector3.zero, fang);
            }
            // gum slits at the corners of the mouth
            for (int side = -1; side <= 1; side += 2)
                Fx.Part(head, PrimitiveType.Sphere, new Vector3(side * 0.24f, 0.64f, 0.62f), new Vector3(0.1f, 0.06f, 0.05f),
                    new Vector3(0, 0, side * -15f), gum);
            // Fixed seed makes the spine jitter identical on every summon and every client.
            System.Random jrnd = new System.Random(4242);
            // dark spines fanning down from the top of the head
            for (int i = 0; i < 12; i++)
            {
                // Spreads the 12 spines evenly across -1.2..1.2 radians.
                float u = Mathf.Lerp(-1.2f, 1.2f, i / 11f);
                Vector3 tip = new Vector3(Mathf.Sin(u) * 0.45f, 0.72f, 0.1f - Mathf.Cos(u) * 0.25f);
                Vector3 dip = new Vector3(Mathf.Sin(u) * 0.9f, -(0.55f + 0.25f * (float)jrnd.NextDouble()), -(0.75f + 0.15f * (float)jrnd.NextDouble()));
                Fx.Bone(head, tip, dip, 0.07f, claw);
            }
            // and three more down each side
            for (int i = 0; i < 6; i++)
            {
                float side = i < 3 ? -1f : 1f;
                // k runs 0, 0.5, 1 for the three spines on each side.
                float k = (i % 3) / 2f;
                Vector3 topP = new Vector3(side * (0.35f + 0.2f * k), 0.78f, 0.3f - 0.1f * k);
                Vector3 botP = new Vector3(side * (0.62f + 0.08f * k), -0.2f - 0.15f * (float)jrnd.NextDouble(), 0.35f - 0.15f * k);
                Fx.Bone(head, topP, botP, 0.06f, claw);
            }

            // MANTIS ARMS — they rest at her sides; when she means to use them
            // one comes up, reaches the target, and returns
            for (int i = 0; i < 2; i++)
            {
                float side = i == 0 ? 1f : -1f;
                Arm a = new Arm
                {
                    Side = side,
                    Shoulder = new Vector3(side * 0.8f, 1.9f, 0.15f),
                    RestHand = new Vector3(side * 1.0f, 0.45f, 1.0f)
                };
                // two-bone arm: upper arm and forearm, so the elbow reads as a joint
                a.Upper = Fx.Part(transform, PrimitiveType.Capsule, Vector3.zero, Vector3.one, Vector3.zero, skin).transform;
                a.Fore = Fx.Part(transform, PrimitiveType.Capsule, Vector3.zero, Vector3.one, Vector3.zero, skin).transform;
                a.Hand = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one, Vector3.zero, skin).transform;
                // four blades fanning out from the hand, like a mantis
                for (int k = 0; k < 4; k++)
                    a.Claws.Add(Fx.Part(transform, PrimitiveType.Capsule, Vector3.zero, Vector3.one, Vector3.zero, clawTip).transform);
                arms[i] = a;
            }

            // aura
            GameObject auraGo = new GameObject("aura");
            auraGo.transform.SetParent(transform, false);
            aura = Fx.AddLight(auraGo, new Color(0.6f, 0.3f, 0.9f), 7f);
            energy = Fx.NewParticles(transform, "energy", 500, -0.05f);

            // Uses caster.position directly, so Summon requires a non-null caster.
            Fx.Shake(caster.position, 12f, 0.3f);
        }

        // the mouth's inner-arc z at a teeth row, so fangs start on the surface
        private static float MouthZ(float x, float y)
        {
            // Treats the mouth opening as an ellipse (half-widths 0.53 by 0.21 around y 0.2);
            // outside it the sqrt term is clamped to zero.
            float a = x / 0.53f, b = (y - 0.2f) / 0.21f;
            return 0.64f + 0.16f * Mathf.Sqrt(Mathf.Max(0f, 1f - a * a - b * b)) + 0.012f;
        }

        private void LateUpdate()
        {
            float dt = Time.deltaTime;
            t += dt;
            // Losing the caster starts the sink-out; the caster's last position and her own rot
            // then stand in for the caster's position and facing.
            if (caster == null) Leave();
            if (!leaving && Time.time >= endsAt) Leave();
            if (leaving)
            {
                leaveT += dt;
                // 0.9 s matches the vanish ramp below, so she is fully sunk and faded when
                // destroyed.
                if (leaveT >= 0.9f)
                {
                    Destroy(gameObject);
                    return;
                }
            }
            // fit is the ceiling shrink factor from the previous frame.
            float scale = size * fit;
            if (caster != null) lastAnchor = caster.position;
            Vector3 anchor = lastAnchor;
            Vector3 forward = caster != null ? DomainHelpers.Flat(caster.forward) : rot * Vector3.forward;
            Vector3 right = Vector3.Cross(Vector3.up, forward).normalized;

            // a strike lasts 0.6 seconds from its start
            float strikeK = Time.time - strikeStart;
            bool striking = strikeK >= 0f && strikeK < 0.6f;

            Vector3 targetPos;
            Quaternion targetRot;
            // During the first 1.6 s she emerges in front of the caster, ignoring any visit or
            // strike position.
            if (t < EmergeTime && !leaving)
            {
                // she rises in front of him, facing him
                float up = Clearance(anchor, forward, 2.6f);
                targetPos = anchor + forward * up;
                targetRot = Quaternion.LookRotation(-forward);
            }
            else if (!leaving && Time.time < visitUntil)
            {
                // standing at the visited spot, facing what she was sent to
                targetPos = visitSpot;
                targetRot = Quaternion.LookRotation(DomainHelpers.Flat(visitAt - targetPos));
            }
            else
            {
                // she's riding him: behind him and off to one side, lunging
                // forward while a strike is under way
                float back = Clearance(anchor, -forward, 1.5f * Mathf.Max(0.6f, scale));
                float shift = Clearance(anchor, right, 0.8f * Mathf.Max(0.6f, scale));
                targetPos = anchor - forward * back + right * shift;
                // The lunge follows a half sine over 0.6 s: peak forward reach at 0.3 s, back at
                // rest at 0.6 s.
                if (striking) targetPos += forward * Mathf.Min(1.2f, Clearance(anchor, forward, 1.2f))
                                                * Mathf.Sin(Mathf.Clamp01(strikeK / 0.6f) * Mathf.PI);
                // her eyes are on the quarry: face the strike instead of the host
                targetRot = Quaternion.LookRotation(striking ? DomainHelpers.Flat(strikeTarget - targetPos) : forward);
            }
            // bob
            targetPos += Vector3.up * (0.25f + 0.1f * Mathf.Sin(t * 1.7f));

            // rise up from below on the way in, sink back down on the way out
            float rise = Mathf.Clamp01(t / 0.9f);
            // Ease-out: at t = 0.45 s, rise = 1 - 0.5² = 0.75.
            rise = 1f - (1f - rise) * (1f - rise);
            float vanish = leaving ? Mathf.Clamp01(leaveT / 0.9f) : 0f;
            // Offset is the full scaled height when hidden; the squared vanish makes her sink
            // slowly at first, then faster.
            targetPos += Vector3.down * (Height * scale) * (1f - rise + vanish * vanish);

            // The first frame snaps into place, so she doesn't lerp in from the world origin.
            if (!placed) { pos = targetPos; rot = targetRot; placed = true; }
            // a slightly stiff follow with no overshoot
            pos = Vector3.Lerp(pos, targetPos, 1f - Mathf.Exp(-dt * 6f));
            // a roaming Rika must stand clear of the player's own camera or the
            // lens swallows her inside the model
            if (roams) AvoidCamera(scale);
            rot = Quaternion.Slerp(rot, targetRot, 1f - Mathf.Exp(-dt * 5f));

            // don't let the body's top end poke up through the room's ceiling:
            // if something overhead would clip her, shrink her to fit under it
            float overhead = 1f;
            RaycastHit ceiling;
            // Starts 0.8 above her base so the floor she stands on is not hit; the range covers
            // her full unshrunk height plus 1.
            if (Physics.Raycast(pos + Vector3.up * 0.8f, Vector3.up, out ceiling, Height * size + 1f,
                -1, QueryTriggerInteraction.Ignore))
            {
                bool isSelf = caster != null && ceiling.collider.transform.IsChildOf(caster);
                // Shrinks to the room left under the ceiling, never below 45% of her size.
                if (!isSelf) overhead = Mathf.Clamp((ceiling.point.y - pos.y - 0.15f) / (Height * size), 0.45f, 1f);
            }
            // Eased toward the target so she doesn't pop in size when passing under a beam.
            fit = Mathf.Lerp(fit, overhead, 1f - Mathf.Exp(-dt * 4f));

            root.position = pos;
            root.rotation = rot;
            root.localScale = Vector3.one * scale;

            // subtle breathing and sway
            body.localScale = new Vector3(1f, 1f + 0.03f * Mathf.Sin(t * 2.1f), 1f);
            head.localRotation = Quaternion.Euler(4f * Mathf.Sin(t * 1.3f) + (striking ? 10f : 0f), 6f * Mathf.Sin(t * 0.7f), 3f * Mathf.Sin(t * 0.9f));

            UpdateArms(scale, strikeK);

            // fade in quickly, fade out while leaving
            float vis = Mathf.Clamp01(t / 0.5f) * (1f - vanish);
            for (int i = 0; i < materials.Count; i++)
            {
                Color c = baseColors[i];
                Fx.SetColor(materials[i], new Color(c.r, c.g, c.b, c.a * vis));
            }

            if (aura != null)
            {
                aura.transform.position = root.TransformPoint(new Vector3(0f, 1.6f, 0.8f));
                aura.intensity = 1.6f * vis;
            }
            // Averages about 30 particles per second, independent of frame rate.
            if (vis > 0.05f && UnityEngine.Random.value < dt * 30f)
            {
                Vector3 spot = root.TransformPoint(new Vector3(UnityEngine.Random.Range(-0.6f, 0.6f),
                    UnityEngine.Random.Range(0.3f, 2.2f), UnityEngine.Random.Range(-0.4f, 0.4f)));
                Color c = UnityEngine.Random.value < 0.6f ? new Color(0.35f, 0.05f, 0.5f, 0.55f) : new Color(0.05f, 0f, 0.08f, 0.6f);
                Fx.Emit(energy, spot, Vector3.up * UnityEngine.Random.Range(0.3f, 0.8f) + UnityEngine.Random.insideUnitSphere * 0.2f,
                    UnityEngine.Random.Range(0.2f, 0.45f) * scale, UnityEngine.Random.Range(0.8f, 1.4f), c);
            }
        }

        // Pushes her clear of the player's own camera on the horizontal
        // plane, when the camera is level with her body.
        private void AvoidCamera(float scale)
        {
            Camera cam = Camera.main;
            if (cam == null) return;
            Vector3 camPos = cam.transform.position;
            float dy = camPos.y - pos.y;
            // Only acts when the camera is between just below her feet and just above her head.
            if (dy < -0.5f || dy > Height * scale + 0.5f) return;
            Vector3 away = pos - camPos;
            away.y = 0;
            float want = 1.2f + 0.55f * scale;
            float have = away.magnitude;
            if (have >= want) return;
            // If the camera is exactly on her, pushes her backwards along her own facing.
            Vector3 dir = have > 0.001f ? away / have : rot * Vector3.back;
            pos = new Vector3(camPos.x, pos.y, camPos.z) + dir * want;
        }

        // how far her body can stand at anchor+dir without clipping a wall —
        // shared by the host-relative standing spot and the visited spot
        private float Clearance(Vector3 anchor, Vector3 dir, float want)
        {
            // Cast from 1.2 up, about body height, reaching 0.6 past the wanted distance to leave
            // a margin.
            RaycastHit[] hits = Physics.RaycastAll(anchor + Vector3.up * 1.2f, dir, want + 0.6f,
                -1, QueryTriggerInteraction.Ignore);
            float s = want;
            foreach (RaycastHit h in hits)
            {
                if (h.collider == null) continue;
                if (caster != null && h.collider.transform.IsChildOf(caster)) continue;
                // dynamic things don't block her
                if (h.collider.attachedRigidbody != null && !h.collider.attachedRigidbody.isKinematic) continue;
                // anything else blocks her
                s = Mathf.Min(s, Mathf.Max(0.3f, h.distance - 0.6f));
            }
            return s;
        }

        private void UpdateArms(float scale, float strikeK)
        {
            for (int i = 0; i < arms.Length; i++)
            {
                Arm a = arms[i];
                Vector3 shoulder = root.TransformPoint(a.Shoulder);

                Vector3 hand = root.TransformPoint(a.RestHand +
                    new Vector3(0.05f * Mathf.Sin(t * 1.4f + i * 1.7f), 0.08f * Mathf.Sin(t * 1.4f + i * 1.7f),
                                0.06f * Mathf.Cos(t * 1.1f + i)));

                // Only the arm chosen by Strike moves, and only during the 0.6 s window.
                if (i == strikeArm && strikeK >= 0f && strikeK < 0.6f)
                {
                    // reach towards the target: punch out, hold, pull back
                    Vector3 toTarget = strikeTarget - shoulder;
                    // Caps the reach at 14 × scale; farther targets still get the effect at the
                    // true point.
                    if (toTarget.magnitude > 14f * scale) toTarget = toTarget.normalized * (14f * scale);
                    Vector3 reached = shoulder + toTarget;
                    float k;
                    // Strike timing: 0–0.12 s ease out to the target, hold until 0.22 s, ease back
                    // by 0.6 s.
                    if (strikeK < 0.12f) k = 1f - Mathf.Pow(1f - strikeK / 0.12f, 2f);
                    else if (strikeK < 0.22f) k = 1f;
                    else k = 1f - Mathf.SmoothStep(0f, 1f, (strikeK - 0.22f) / 0.38f);
                    hand = Vector3.Lerp(hand, reached, k);

                    // Fires once, when the hand first reaches the target at 0.12 s.
                    if (!strikeLanded && strikeK >= 0.12f)
                    {
                        strikeLanded = true;
                        Camera mainCam = Camera.main;
                        // Orients the slash as seen from the local camera, so every client sees it
                        // face-on.
                        Vector3 toward = mainCam != null ? strikeTarget - mainCam.transform.position : toTarget;
                        Fx.Slash(strikeTarget, toward, Color.white, Fx.CursedEdge, 1.1f * Mathf.Max(0.7f, scale), 3, 5);
                        Fx.PlaySound(strikeSound, strikeTarget);
                        Fx.Shake(strikeTarget, 9f, 0.2f);
                    }
                }

                // two-bone arm: the forearm bends down and out at the elbow, so
                // the hand never sits on a straight shoulder-to-fist line
                Vector3 mid = (shoulder + hand) * 0.5f;
                Vector3 side = root.right * a.Side;
                float reach = Vector3.Distance(shoulder, hand);
                // The elbow offset fades when the arm stretches beyond 2.2 × scale, so a long
                // reach straightens the arm.
                Vector3 elbow = mid + (side * 0.25f + Vector3.down * 0.3f) * scale * Mathf.Clamp01(2.2f * scale / Mathf.Max(0.1f, reach));
                Fx.PlaceBone(a.Upper, shoulder, elbow, 0.17f * scale);
                Fx.PlaceBone(a.Fore, elbow, hand, 0.14f * scale);

                // the mantis hand: palm pointing the way the arm reaches, four
                // blades fanning from it
                Quaternion hq = Quaternion.LookRotation(
                    (hand - elbow).sqrMagnitude > 0.0001f ? (hand - elbow).normalized : root.forward,
                    root.up);
                a.Hand.position = hand;
                a.Hand.rotation = hq;
                a.Hand.localScale = new Vector3(0.42f, 0.18f, 0.5f) * scale;
                for (int k = 0; k < a.Claws.Count; k++)
                {
                    // k = 0..3 gives spreads of -0.165, -0.055, 0.055 and 0.165.
                    float spread = (k - 1.5f) * 0.11f;
                    Vector3 bladeBase = hand + (hq * new Vector3(spread, 0f, 0.18f)) * scale;
                    Vector3 bladeTip = bladeBase + (hq * new Vector3(spread * 0.5f, -0.08f, 0.48f)) * scale;
                    Fx.PlaceBone(a.Claws[k], bladeBase, bladeTip, 0.04f * scale);
                }
            }
        }


        private void OnDestroy()
        {
            foreach (Material m in materials) if (m != null) Destroy(m);
            foreach (Material m in solids) if (m != null) Destroy(m);
            RikaFx cur;
            // Only removes the entry if it still refers to this instance, since Summon may already
            // have put a newer Rika there.
            if (spell != null && Active.TryGetValue(spell, out cur) && cur == this) Active.Remove(spell);
        }
    }
}
