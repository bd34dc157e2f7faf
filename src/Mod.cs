/*
 * Two client-side visual effects whose every frame is rebuilt from one elapsed-time counter, so
 * they run without network calls of their own. ReaperFx.Init looks up the target in Mirror's
 * client spawn table and measures its renderers to size the sink depth and the portal. It then
 * finds the floor under the target and builds the reaper, the portal and the chains. After that,
 * Update advances the clock and calls Step, which poses everything for that moment until the
 * effect's lifetime ends. BungeeGumFx.Init stores the wand tip and anchor and creates the lines
 * and blobs. Its Update decides when to snap and when to destroy, while Step recomputes the
 * strand's twenty points between the two live endpoints.
 */
using System;
using System.Collections.Generic;
using YAPYAP;
using UnityEngine;
using FMODUnity;
using Mirror;

namespace JujutsuWand
{
    // ---- Reaper: the summoning portal and the black chains --------------------

    // Rendered client-side: a shrouded reaper hovers behind the caster and fades
    // in, a dark portal opens on the floor under the target, chains grow from the
    // reaper's hand and from the portal's rim into the target, which sinks into
    // the floor until the kill frame. Then the chains retract, the impact plays,
    // and the reaper and the portal fade. Purely cosmetic; the freeze/kill is
    // handled by the spell.
    internal class ReaperFx : MonoBehaviour
    {
        /// <summary>
        /// Multiplies the reaper's local scale and also the rim radius at which the portal chains
        /// are anchored.
        /// </summary>
        private const float Scale = 0.85f; // whole reaper a touch smaller

        private Transform caster;
        /// <summary>
        /// Set only when the spawned object carries an NpcBehaviour; in that case other stays null.
        /// </summary>
        private NpcBehaviour npc;
        private Transform other;
        /// <summary>
        /// Bounds centre minus the transform position, taken once in Init, so the tracked centre
        /// moves with the transform afterwards.
        /// </summary>
        private Vector3 otherOffset;
        /// <summary>
        /// Child transform pushed down to sink the NPC; OnDestroy puts it back if the NPC is still
        /// alive.
        /// </summary>
        private Transform model;
        private Vector3 modelStart;
        private float sinkDepth;
        /// <summary>
        /// Last known target centre; it stops updating once the NPC is killed, so the chains keep
        /// aiming at the final spot.
        /// </summary>
        private Vector3 lastCenter;
        private float killAt;
        /// <summary>
        /// Total lifetime in seconds; Update destroys the object when t reaches it.
        /// </summary>
        private float life;
        /// <summary>
        /// Seconds since Init; every timed stage in Step reads it.
        /// </summary>
        private float t;
        private FMODUnity.EventReference impact;

        /// <summary>
        /// Parallel to fadingBase: index i of each list belongs to the same material, whose base
        /// alpha is scaled by the fade.
        /// </summary>
        private readonly List<Material> fading = new List<Material>();
        private readonly List<Color> fadingBase = new List<Color>();

        // Two chains start at the reaper's hand, three at points on the portal's
        // rim; all of them end at the (sinking) target.
        private class Chain
        {
            /// <summary>
            /// True means the start is recomputed each frame from the reaper's hand; false means
            /// the fixed Anchor is used.
            /// </summary>
            public bool FromHand;
            public Vector3 Anchor;      // fixed start for non-hand chains
            /// <summary>
            /// Added to the sinking target position so the chain ends do not all meet in one point.
            /// </summary>
            public Vector3 EndOffset;
            /// <summary>
            /// Time in seconds at which growth begins; Reveal is how long it takes to reach full
            /// length. Hand chains run 0.15 to 0.6 s, and portal chains then run 0.6 to 0.9 s.
            /// </summary>
            public float Appear;
            public float Reveal;
            /// <summary>
            /// Link objects created once, inactive, and only repositioned afterwards.
            /// </summary>
            public readonly List<Transform> Links = new List<Transform>();
        }

        // Distance between two links along a chain.
        private const float LinkSpacing = 0.15f;
        /// <summary>
        /// Filled with the two hand chains first, then the three portal chains.
        /// </summary>
        private readonly List<Chain> chains = new List<Chain>();

        /// <summary>
        /// Must run once after the component is added. Bounds, portalRadius and portalCenter are
        /// computed before the Build calls because BuildPortal and BuildChains read them.
        /// </summary>
        public void Init(Transform caster, uint npcNetId, Vector3 targetPos, float killAt, FMODUnity.EventReference impact)
        {
            this.caster = caster;
            this.killAt = Mathf.Max(1.2f, killAt); // never sink before the portal exists
            this.impact = impact;
            // Leaves 0.9 s after the kill frame for the 0.3 s chain retract and the final 0.5 s
            // fade. For example, killAt 3 gives a life of 3.9.
            this.life = this.killAt + 0.9f;
            // Fallback centre used when the net id is not found among the spawned objects.
            lastCenter = targetPos + Vector3.up;

            NetworkIdentity identity;
            // An unknown id leaves both npc and other null, so the effect plays at targetPos with
            // the default bounds.
            if (NetworkClient.spawned.TryGetValue(npcNetId, out identity) && identity != null)
            {
                npc = identity.GetComponent<NpcBehaviour>();
                if (npc == null) other = identity.transform; // Mirror enemy
            }

            // Default one-metre box used when no renderers or object are found.
            Bounds bounds = new Bounds(targetPos + Vector3.up, Vector3.one);
            if (npc == null && other != null)
            {
                bounds = Transmute.BoundsOf(other.gameObject);
                lastCenter = bounds.center;
                otherOffset = lastCenter - other.position;
            }
            if (npc != null)
            {
                lastCenter = npc.CenterPosition;
                bool hasBounds = false;
                // Only mesh-like renderers are combined, so particle, line and trail effects on
                // the NPC do not inflate its size.
                foreach (Renderer r in npc.GetComponentsInChildren<Renderer>())
                {
                    if (r is ParticleSystemRenderer || r is LineRenderer || r is TrailRenderer) continue;
                    if (!hasBounds) { bounds = r.bounds; hasBounds = true; } else bounds.Encapsulate(r.bounds);
                }
                model = FindModel(npc);
                if (model != null) modelStart = model.localPosition;
            }

            // sink about the model's own height underground (capped: big bosses
            // would otherwise never fully disappear within their kill window)
            sinkDepth = Mathf.Clamp(bounds.size.y + 0.6f, 1.2f, 8f);
            // Half the wider horizontal extent plus half a metre. Extents of 0.4 give 0.9, extents
            // of 2 give 2.5, and the cap is 3.
            portalRadius = Mathf.Clamp(Mathf.Max(bounds.extents.x, bounds.extents.z) + 0.5f, 0.9f, 3f);

            // The target's own colliders are skipped; if nothing else is hit, the bottom of the
            // bounds is used as the floor height.
            portalCenter = FindFloor(lastCenter, npc != null ? npc.transform : other, bounds.min.y);

            BuildReaper();
            BuildPortal();
            BuildChains();
            Fx.Shake(lastCenter, 15f, 0.25f);
            // Poses everything at t = 0 before the first frame is drawn; a dt of zero suppresses
            // portal particles.
            Step(0f);
        }

        /// <summary>
        /// Prefers the Animator's transform when it is not the root, then the first direct child
        /// that contains a renderer. With null, only the chain ends sink.
        /// </summary>
        private static Transform FindModel(NpcBehaviour npc)
        {
            Animator anim = npc.GetComponentInChildren<Animator>();
            if (anim != null && anim.transform != npc.transform) return anim.transform;
            foreach (Transform child in npc.transform)
                if (child.GetComponentInChildren<Renderer>() != null) return child;
            return null;
        }

        /// <summary>
        /// Casts 12 m straight down and ignores triggers.
        /// </summary>
        private static Vector3 FindFloor(Vector3 from, Transform ignore, float fallbackY)
        {
            RaycastHit[] hits = Physics.RaycastAll(from, Vector3.down, 12f, ~0, QueryTriggerInteraction.Ignore);
            // RaycastAll returns hits in no set order, so they are sorted to make the first
            // accepted hit the nearest surface.
            Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            foreach (RaycastHit hit in hits)
            {
                if (hit.collider == null) continue;
                if (ignore != null && hit.collider.transform.IsChildOf(ignore)) continue;
                return hit.point;
            }
            return new Vector3(from.x, fallbackY, from.z);
        }

        // Every reaper material registers here so Update can fade them in/out.
        private Material Mat(Color c)
        {
            // Starts at alpha zero, so nothing shows until Step applies the fade.
            Material m = Fx.Tinted(new Color(c.r, c.g, c.b, 0f));
            fading.Add(m);
            fadingBase.Add(c);
            return m;
        }

        // ---- the reaper itself -------------------------------------------

        private Transform reaper;         // local space, animated parts below
        /// <summary>
        /// The hand in the reaper's local space; Step transforms it each frame, so the hand chains
        /// follow the hover and the turning.
        /// </summary>
        private Vector3 handLocal;
        private Light eyeLight;

        /// <summary>
        /// Coordinates are in unscaled local units, with +z facing the target because Step points
        /// the reaper's forward at it.
        /// </summary>
        private void BuildReaper()
        {
            // shrouded, faceless, massive — dark robe, pale hood, glowing eyes
            reaper = new GameObject("reaper").transform;
            reaper.SetParent(transform, false);
            reaper.localScale = Vector3.one * Scale;

            Material robe = Mat(new Color(0.16f, 0.08f, 0.24f, 0.85f));   // dark plum, not pure black — this is an energy being
            Material ragCloth = Mat(new Color(0.86f, 0.88f, 0.98f, 0.8f)); // tattered opaque bands
            Material hood = Mat(new Color(0.95f, 0.96f, 1f, 0.8f));
            Material arm = Mat(new Color(0.95f, 0.88f, 0.65f, 0.9f));    // pale bone
            Material eyes = Mat(new Color(1f, 0.2f, 0.1f, 1f));           // glowing red eyes
            Material chord = Mat(new Color(0.82f, 0.86f, 0.95f, 0.95f));

            Fx.Part(reaper, PrimitiveType.Capsule, new Vector3(0f, 0.9f, 0f), new Vector3(1.0f, 0.9f, 0.9f), Vector3.zero, robe);
            Fx.Part(reaper, PrimitiveType.Sphere, new Vector3(0f, 2.15f, 0f), new Vector3(1.15f, 1.2f, 0.8f), Vector3.zero, ragCloth);
            Fx.Part(reaper, PrimitiveType.Sphere, new Vector3(0f, 3.05f, 0.05f), new Vector3(0.62f, 0.7f, 0.62f), Vector3.zero, ragCloth);
            Fx.Part(reaper, PrimitiveType.Sphere, new Vector3(0f, 3.12f, -0.22f), new Vector3(0.85f, 1.25f, 0.7f), Vector3.zero, hood);
            // the cowl draped back over the head
            Fx.Bone(reaper, new Vector3(0f, 3.1f, -0.3f), new Vector3(0f, 1.7f, -0.5f), 0.50f, hood);
            // Runs for side = -1 and 1 only, mirroring the horn bones and eyes.
            for (int side = -1; side <= 1; side += 2)
            {
                float s = side;
                Fx.Bone(reaper, new Vector3(s * 0.18f, 3.35f, 0.05f), new Vector3(s * 0.42f, 3.95f, -0.05f), 0.08f, arm);
                Fx.Bone(reaper, new Vector3(s * 0.42f, 3.95f, -0.05f), new Vector3(s * 0.36f, 4.25f, 0.12f), 0.055f, arm);
                // glowing eyes in the dark of the hood
                Fx.Part(reaper, PrimitiveType.Sphere, new Vector3(s * 0.13f, 3.1f, 0.33f), Vector3.one * 0.09f, Vector3.zero, eyes);
            }
            // slim chord-like pole
            Fx.Part(reaper, PrimitiveType.Cylinder, new Vector3(0.12f, 2.88f, 0.36f), new Vector3(0.55f, 0.035f, 0.07f), new Vector3(0f, 0f, -8f), chord);

            // Also the end of the forearm bone and the centre of the hand sphere, so the chains
            // visibly leave the hand.
            handLocal = new Vector3(0.75f, 1.95f, 1.3f);
            Fx.Bone(reaper, new Vector3(0.55f, 2.45f, 0.05f), new Vector3(0.8f, 2.05f, 0.6f), 0.16f, ragCloth);
            Fx.Bone(reaper, new Vector3(0.8f, 2.05f, 0.6f), handLocal, 0.13f, ragCloth);
            Fx.Part(reaper, PrimitiveType.Sphere, handLocal, Vector3.one * 0.22f, Vector3.zero, ragCloth);
            Fx.Bone(reaper, new Vector3(-0.55f, 2.45f, 0.05f), new Vector3(-0.45f, 1.9f, 0.45f), 0.16f, ragCloth);

            GameObject eyesGo = new GameObject("eyes");
            eyesGo.transform.SetParent(reaper, false);
            eyesGo.transform.localPosition = new Vector3(0f, 3.1f, 0.6f);
            // The starting intensity is overwritten by Step on the first call.
            eyeLight = Fx.AddLight(eyesGo, new Color(1f, 0.25f, 0.15f), 3.5f);
        }

        // ---- the summoning portal ----------------------------------------

        private Vector3 portalCenter;
        /// <summary>
        /// In metres; the disc radius and the ring radius both equal portalRadius times the opening
        /// factor.
        /// </summary>
        private float portalRadius;
        private Transform portal;         // local transform, scaled each frame
        private Material portalMaterial;
        private LineRenderer portalRing;
        private ParticleSystem portalParticles;
        private Light portalLight;

        /// <summary>
        /// A Unity cylinder is 1 unit wide, so the part's x/z scale of 2 gives a disc of radius 1,
        /// and scaling portal by portalRadius makes its radius portalRadius.
        /// </summary>
        private void BuildPortal()
        {
            portal = new GameObject("portal").transform;
            portal.SetParent(transform, false);
            // Lifted 3 cm so the flat disc sits visibly above the floor surface.
            portal.position = portalCenter + Vector3.up * 0.03f;
            portalMaterial = Fx.Tinted(new Color(0.06f, 0f, 0.10f, 0f));
            Fx.Part(portal, PrimitiveType.Cylinder, Vector3.zero, new Vector3(2f, 0.01f, 2f), Vector3.zero, portalMaterial);
            // Zero scale keeps the disc hidden until Step opens it.
            portal.localScale = Vector3.zero;

            portalRing = Fx.NewLine(transform, "portalRing");
            portalRing.sharedMaterial = Fx.SoftLine;
            portalRing.loop = true;
            // Forty points, matching the loop in Step that fills them.
            portalRing.positionCount = 40;

            portalParticles = Fx.NewParticles(transform, "portalParticles", 300, -0.05f);

            GameObject lightGo = new GameObject("portalLight");
            lightGo.transform.SetParent(transform, false);
            lightGo.transform.position = portalCenter + Vector3.up * 0.5f;
            portalLight = Fx.AddLight(lightGo, new Color(0.55f, 0.2f, 0.9f), 6f);
        }

        // ---- the chains ---------------------------------------------------

        // Grey steel links, shared by all chains.
        private Material chainMaterial;

        /// <summary>
        /// Link counts come from distances at Init and never change; if the ends move farther apart
        /// later, the same links just spread out.
        /// </summary>
        private void BuildChains()
        {
            chainMaterial = Fx.Tinted(new Color(0.22f, 0.22f, 0.27f, 1f)); // grey steel, visible against the dark portal
            // Caster-to-target distance plus 3 m of slack. For example, 6 m gives 9 / 0.15 = 60
            // links, clamped to between 6 and 110.
            float handDist = Vector3.Distance(caster.position, lastCenter) + 3f;
            for (int i = 0; i < 2; i++)
            {
                Chain c = new Chain();
                c.FromHand = true;
                c.EndOffset = new Vector3(i == 0 ? -0.15f : 0.15f, i == 0 ? 0.15f : -0.1f, 0f);
                c.Appear = 0.15f;
                c.Reveal = 0.45f;
                AddLinks(c, Mathf.Clamp(Mathf.CeilToInt(handDist / LinkSpacing), 6, 110));
                chains.Add(c);
            }
            // A random starting angle with the three anchors 120° apart.
            float angle = UnityEngine.Random.value * Mathf.PI * 2f;
            for (int i = 0; i < 3; i++)
            {
                float a = angle + i * Mathf.PI * 2f / 3f;
                Chain c = new Chain();
                c.FromHand = false;
                // The rim radius is scaled by Scale, so the anchors sit just inside the fully
                // opened portal edge.
                c.Anchor = portalCenter + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * portalRadius * Scale;
                c.EndOffset = UnityEngine.Random.insideUnitSphere * 0.2f; // a touch of scatter so they don't all converge on one point
                c.Appear = 0.6f;
                c.Reveal = 0.3f;
                float portalDist = Vector3.Distance(c.Anchor, lastCenter) + 1f;
                AddLinks(c, Mathf.Clamp(Mathf.CeilToInt(portalDist / LinkSpacing), 4, 50));
                chains.Add(c);
            }
        }

        /// <summary>
        /// Links are parented to this object and left inactive; PlaceLinks activates only as many
        /// as the reveal allows.
        /// </summary>
        private void AddLinks(Chain chain, int count)
        {
            for (int i = 0; i < count; i++)
            {
                Transform t = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.1f, 0.035f, 0.17f),
                    Vector3.zero, chainMaterial).transform; // flat links
                t.gameObject.SetActive(false);
                chain.Links.Add(t);
            }
        }

        // ---- per-frame ----------------------------------------------------

        private void Update()
        {
            t += Time.deltaTime;
            // Destroy triggers OnDestroy, which restores the model and frees the materials.
            if (t >= life) { Destroy(gameObject); return; }
            Step(Time.deltaTime);
        }

        /// <summary>
        /// Everything is derived from t and the current positions; dt only gates particle emission.
        /// </summary>
        private void Step(float dt)
        {
            // where the target is right now
            if (npc != null && !npc.IsKilled) lastCenter = npc.CenterPosition;
            else if (other != null) lastCenter = other.position + otherOffset;

            // sink: from 1s on, quadratic, reaching the depth exactly at the
            // kill frame
            float sinkT = Mathf.Clamp01((t - 1f) / (killAt - 1f));
            sinkT *= sinkT;
            Vector3 endPos = lastCenter + Vector3.down * (sinkT * sinkDepth);
            // The downward world offset is converted into the parent's local space, so it stays
            // straight down under a rotated or scaled parent. It applies only while the NPC is
            // alive.
            if (model != null && model.parent != null && npc != null && !npc.IsKilled)
                model.localPosition = modelStart + model.parent.InverseTransformVector(Vector3.down * (sinkT * sinkDepth));

            // the reaper fades in at the start and out at the end
            float fadeIn = Mathf.Clamp01(t / 0.4f);
            float fadeOut = Mathf.Clamp01((life - t) / 0.5f);
            // For example, with life 3.9 and t 3.65, fadeOut is 0.5 and every reaper material is
            // at half its base alpha.
            float a = Mathf.Min(fadeIn, fadeOut);
            // ---- reaper -----------------------------------------------
            if (caster != null)
            {
                Vector3 fwd = DomainHelpers.Flat(caster.forward);
                // 1.8 m behind the caster, bobbing 8 cm around 0.3 m up. If the caster is gone,
                // the reaper stays where it was last placed.
                Vector3 p = caster.position - fwd * 1.8f + Vector3.up * (0.3f + 0.08f * Mathf.Sin(t * 2.5f));
                reaper.position = p;
                reaper.rotation = Quaternion.LookRotation(DomainHelpers.Flat(lastCenter - p));
            }
            for (int i = 0; i < fading.Count; i++)
            {
                Color c = fadingBase[i];
                Fx.SetColor(fading[i], new Color(c.r, c.g, c.b, c.a * a));
            }
            if (eyeLight != null) eyeLight.intensity = 3f * a;

            // ---- portal ------------------------------------------------
            float pt = Mathf.Clamp01((t - 0.5f) / 0.3f) * Mathf.Clamp01((life - t) / 0.4f);
            portal.localScale = new Vector3(portalRadius * pt, 1f, portalRadius * pt);
            Fx.SetColor(portalMaterial, new Color(0.06f, 0f, 0.10f, 0.9f * pt));
            for (int i = 0; i < 40; i++)
            {
                // The ring spins at 1.5 rad/s as its radius follows the opening.
                float ang = (i / 40f) * Mathf.PI * 2f + t * 1.5f;
                portalRing.SetPosition(i, portalCenter + new Vector3(Mathf.Cos(ang), 0.05f, Mathf.Sin(ang)) * portalRadius * pt);
            }
            Fx.SetLine(portalRing, new Color(0.65f, 0.3f, 1f, 1f), pt, 0.12f);
            if (portalLight != null) portalLight.intensity = 3f * pt;
            // Two rising motes per frame while the portal is more than 10% open; the call from
            // Init with dt of zero adds none.
            if (pt > 0.1f && dt > 0f)
            {
                for (int i = 0; i < 2; i++)
                {
                    Vector2 off = UnityEngine.Random.insideUnitCircle * portalRadius * pt;
                    Fx.Emit(portalParticles, portalCenter + new Vector3(off.x, 0.05f, off.y), Vector3.up * UnityEngine.Random.Range(0.3f, 1.2f),
                        UnityEngine.Random.Range(0.1f, 0.3f), UnityEngine.Random.Range(0.6f, 1.2f),
                        UnityEngine.Random.value < 0.5f ? new Color(0.35f, 0.05f, 0.55f, 0.8f) : new Color(0f, 0f, 0f, 0.8f));
                }
            }

            // ---- chains ------------------------------------------------
            Vector3 hand = reaper.TransformPoint(handLocal);
            bool struck = t >= killAt; // after the kill frame all chains retract
            foreach (Chain c in chains)
            {
                // Before the kill, each chain follows its own schedule: a portal chain at t 0.75
                // is (0.75 − 0.6) / 0.3 = half shown. From killAt on, all chains shrink to nothing
                // over 0.3 s.
                float grow = struck ? Mathf.Clamp01(1f - (t - killAt) / 0.3f) : Mathf.Clamp01((t - c.Appear) / c.Reveal);
                Vector3 start = c.FromHand ? hand : c.Anchor;
                Vector3 finish = endPos + c.EndOffset;
                PlaceLinks(c, start, finish, grow, a);
            }

            // ---- the blow ----------------------------------------------
            if (struck && !impactPlayed)
            {
                impactPlayed = true;
                Fx.PlaySound(impact, portalCenter);
                Fx.Shake(portalCenter, 12f, 0.35f);
                for (int i = 0; i < 40; i++)
                {
                    Fx.Emit(portalParticles, portalCenter + Vector3.up * 0.2f, (UnityEngine.Random.onUnitSphere + Vector3.up).normalized * UnityEngine.Random.Range(1.5f, 4f),
                        UnityEngine.Random.Range(0.15f, 0.35f), UnityEngine.Random.Range(0.6f, 1.1f), new Color(0.3f, 0.05f, 0.5f, 0.9f));
                }
            }
        }

        private bool impactPlayed;

        // Lays a chain's links along a sagging Bezier between its two ends; only
        // the first part (by reveal) is shown while it is growing, the rest of
        // the links are deactivated.
        private static void PlaceLinks(Chain chain, Vector3 a, Vector3 b, float reveal, float alpha)
        {
            int n = chain.Links.Count;
            int shown = alpha <= 0.02f ? 0 : Mathf.CeilToInt(n * reveal);
            float sag = Mathf.Min(1.2f, Vector3.Distance(a, b) * 0.12f);
            Vector3 mid = (a + b) * 0.5f + Vector3.down * sag;
            for (int i = 0; i < n; i++)
            {
                Transform link = chain.Links[i];
                if (i >= shown) { if (link.gameObject.activeSelf) link.gameObject.SetActive(false); continue; }
                // Links are spaced evenly in curve parameter from 0 to 1; the n == 1 case avoids
                // dividing by zero.
                float u = n == 1 ? 0f : (float)i / (n - 1);
                Vector3 pos = Bezier(a, mid, b, u);
                // A central difference clamped to [0, 1] at the ends gives each link's direction
                // along the curve.
                Vector3 tangent = Bezier(a, mid, b, Mathf.Min(1f, u + 0.01f)) - Bezier(a, mid, b, Mathf.Max(0f, u - 0.01f));
                // When both ends coincide the difference is zero, so the straight direction is
                // used instead.
                if (tangent.sqrMagnitude < 1e-6f) tangent = b - a;
                if (!link.gameObject.activeSelf) link.gameObject.SetActive(true);
                link.position = pos;
                // odd links rolled by 90° so adjacent links interlock
                link.rotation = Quaternion.LookRotation(tangent.normalized) * Quaternion.Euler(0f, 0f, (i % 2) * 90f);
            }
        }

        /// <summary>
        /// Quadratic Bezier: passes through a at u = 0 and b at u = 1, and is pulled toward c in
        /// between.
        /// </summary>
        private static Vector3 Bezier(Vector3 a, Vector3 c, Vector3 b, float u)
        {
            float v = 1f - u;
            return v * v * a + 2f * v * u * c + u * u * b;
        }

        private void OnDestroy()
        {
            // The model is restored only if the NPC lived; a killed NPC is left sunk.
            if (model != null && npc != null && !npc.IsKilled) model.localPosition = modelStart;
            // The materials built here are destroyed explicitly; the link and part objects are
            // children and go with this object.
            foreach (Material m in fading) if (m != null) Destroy(m);
            if (portalMaterial != null) Destroy(portalMaterial);
            if (chainMaterial != null) Destroy(chainMaterial);
        }
    }

    // ---- Bungee Gum: the pink strand -------------------------------------------

    // The Bungee Gum strand, client-side: a soft pink elastic line from the wand
    // tip to the sticky point that flies out, wobbles and sags, then twangs back
    // and vanishes with a burst of little bits once the target has been pulled
    // close or the time runs out. Endpoints are re-read every frame. Purely
    // cosmetic.
    internal class BungeeGumFx : MonoBehaviour
    {
        /// <summary>
        /// The vertex count of both lines and the size of the pts buffer.
        /// </summary>
        private const int Points = 20;

        /// <summary>
        /// Used only to ask PokeAim for the wand tip each frame.
        /// </summary>
        private Spell spell;
        private Transform caster;
        private Transform target;
        /// <summary>
        /// The attachment point in the target's local space, so the stuck end rides along with a
        /// moving target.
        /// </summary>
        private Vector3 localAnchor;
        /// <summary>
        /// Used when there is no target, or once the target is destroyed.
        /// </summary>
        private Vector3 worldAnchor;
        /// <summary>
        /// Clamped in Init to between 0.5 and 5 seconds of strand time after the fling.
        /// </summary>
        private float maxTime;
        private float t;
        /// <summary>
        /// Negative means the strand has not snapped yet; otherwise it holds the t at which Snap
        /// ran.
        /// </summary>
        private float endAt = -1f;

        private LineRenderer strand;
        private LineRenderer glow;
        private Transform blob;
        private Transform handBlob;
        private ParticleSystem bits;
        /// <summary>
        /// A unit axis perpendicular to the initial strand direction and to up, so the wobble
        /// swings sideways.
        /// </summary>
        private Vector3 wobbleAxis;
        /// <summary>
        /// Reused every frame to avoid allocating points.
        /// </summary>
        private readonly Vector3[] pts = new Vector3[Points];

        public void Init(Spell spell, Transform caster, Vector3 point, Transform target, float maxTime)
        {
            this.spell = spell;
            this.caster = caster;
            this.target = target;
            this.maxTime = Mathf.Clamp(maxTime, 0.5f, 5f);
            worldAnchor = point;
            if (target != null) localAnchor = target.InverseTransformPoint(point);

            strand = Fx.NewLine(transform, "strand");
            strand.positionCount = Points;
            strand.numCornerVertices = 2; // softly rounded zig-zag, not hard creases
            glow = Fx.NewLine(transform, "glow");
            glow.sharedMaterial = Fx.SoftLine; // radial alpha falloff = a soft core
            glow.positionCount = Points;
            blob = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.30f, 0.22f, 0.30f),
                Vector3.zero, Fx.GumSolid).transform;
            handBlob = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.13f,
                Vector3.zero, Fx.GumSolid).transform;
            bits = Fx.NewParticles(transform, "bits", 80, 0.9f);

            Vector3 dir = point - Hand();
            // A zero-length direction falls back to forward, and a vertical one gives a zero cross
            // product, which the next line replaces with right.
            wobbleAxis = Vector3.Cross(dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector3.forward, Vector3.up);
            if (wobbleAxis.sqrMagnitude < 0.001f) wobbleAxis = Vector3.right;
            wobbleAxis.Normalize();
            Step();
        }

        private Vector3 Anchor => target != null ? target.TransformPoint(localAnchor) : worldAnchor;

        /// <summary>
        /// Tries the wand tip first, then 1.2 m above the caster, then the anchor itself.
        /// </summary>
        private Vector3 Hand()
        {
            Vector3 tip;
            if (spell != null && PokeAim.WandTip(spell, out tip)) return tip;
            return caster != null ? caster.position + Vector3.up * 1.2f : worldAnchor;
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (caster == null)
            {
                Destroy(gameObject); // caster gone — let go
                return;
            }
            if (endAt < 0f)
            {
                // The fling lasts 0.14 s, and attachment is checked only from 0.24 s on. It counts
                // when a point 1 m above the caster is within 2.4 m of the anchor, meaning the
                // target has been pulled close.
                bool attached = t > 0.14f + 0.1f &&
                                Vector3.Distance(caster.position + Vector3.up, Anchor) < 2.4f;
                // Otherwise the strand snaps when time runs out at 0.14 + maxTime; afterwards the
                // 0.6 s tail plays before destruction.
                if (attached || t > 0.14f + maxTime) Snap();
            }
            else if (t > endAt + 0.6f)
            {
                Destroy(gameObject);
                return;
            }
            Step();
        }

        private void Snap()
        {
            // Because endAt is no longer negative afterwards, Update never calls Snap again.
            endAt = t;
            Vector3 a = Anchor;
            for (int i = 0; i < 18; i++)
                Fx.Emit(bits, a, UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(1.5f, 4f),
                    UnityEngine.Random.Range(0.06f, 0.15f), UnityEngine.Random.Range(0.3f, 0.6f), Fx.GumPink);
        }

        private void Step()
        {
            Vector3 h = Hand();
            Vector3 a = Anchor;

            // Eased out: at t = 0.07 the raw 0.5 becomes 0.75 of the way to the anchor.
            float fly = Mathf.Clamp01(t / 0.14f);
            fly = 1f - (1f - fly) * (1f - fly);            // quick fling, eased
            Vector3 tip = Vector3.Lerp(h, a, fly);          // the end actually travelling
            // Over 0.12 s after the snap, the start end slides from the hand to the anchor,
            // shrinking the strand into the stuck point.
            float retract = endAt < 0f ? 0f : Mathf.Clamp01((t - endAt) / 0.12f);
            Vector3 sticky = Vector3.Lerp(h, a, retract);   // the far end pulling the strand home

            // wobble amplitude: small while flying, then a strong wobble that
            // dies down as the strand settles
            float settle = Mathf.Max(0f, t - 0.14f);
            // Right after landing the amplitude is 0.30 and decays, so at 0.1 s after landing it
            // is about 0.165; it reaches zero once fully retracted.
            float wob = (t < 0.14f ? 0.12f : 0.30f * Mathf.Exp(-settle * 6f)) * (1f - retract);
            // Sag eases from 0.35 to 0.04 over the first 0.25 s after landing.
            float droop = Mathf.Lerp(0.35f, 0.04f, Mathf.Clamp01(settle / 0.25f)) * (1f - retract); // elastic sag, then taut

            for (int i = 0; i < Points; i++)
            {
                float s = i / (float)(Points - 1);
                // Zero at both ends, so wobble and sag never move the endpoints.
                float amp = Mathf.Sin(s * Mathf.PI);
                Vector3 p = Vector3.Lerp(sticky, tip, s);
                // One and a half waves along the strand, travelling at 40 rad/s.
                p += wobbleAxis * (Mathf.Sin(s * Mathf.PI * 3f + t * 40f) * wob * amp);
                p += Vector3.down * (droop * amp);
                pts[i] = p;
            }
            strand.SetPositions(pts);
            glow.SetPositions(pts);

            // Stays at 1 before the snap, then fades over 0.2 s; with endAt 1 and t 1.1 it is 0.5.
            float alpha = 1f - Mathf.Clamp01((t - Mathf.Max(0f, endAt)) / 0.2f) * (endAt < 0f ? 0f : 1f);
            // Thickens from 0.07 to 0.11 during the first 0.3 s after landing.
            float width = Mathf.Lerp(0.07f, 0.11f, Mathf.Clamp01(settle / 0.3f));
            Fx.SetLine(strand, Fx.GumPink, alpha, width);
            Fx.SetLine(glow, new Color(1f, 0.6f, 0.85f, 1f), 0.35f * alpha, width * 3f);

            blob.position = tip;
            // The blobs hide when the line fades out; for the rest of the 0.6 s tail, only the
            // burst particles remain.
            blob.gameObject.SetActive(alpha > 0.05f);
            handBlob.position = sticky;
            handBlob.gameObject.SetActive(alpha > 0.05f);
        }
    }
}
