/*
 * Two self-contained Unity visual effects that drive themselves from Update and destroy themselves
 * when finished. GetoCurseFx is keyed by a networked decoy's id. It rides that decoy with a copied
 * creature model, or a primitive beast when copying fails, grows in, animates from the decoy's
 * measured speed, and fades out when the decoy disappears or its lifetime runs out. GetoDragonFx
 * advances a head and a trailing chain of segments along a straight path at constant speed, fires
 * an impact burst once when the head arrives, then shrinks out. Both destroy themselves on round
 * start or end and free every material they created through Mat.
 */
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>
    /// The decoy the caster left behind becomes what they copied: the copied creature's model stays on that decoy
    /// and plays its animations where you see it. It walks when it moves and rests when it doesn't; a shadow beast
    /// stands in when the kind can't be copied.
    /// </summary>
    internal class GetoCurseFx : MonoBehaviour
    {
        /// <summary>
        /// Maps a decoy's network id to its live effect so Begin can replace one and EndFor can
        /// reach it; OnDestroy removes an entry only while it still points at the dying instance.
        /// </summary>
        private static readonly Dictionary<uint, GetoCurseFx> Active = new Dictionary<uint, GetoCurseFx>();

        private uint id;
        private Transform decoy;
        /// <summary>
        /// Backstop lifetime in seconds, compared against t; the effect starts ending once t
        /// reaches it even if the decoy never goes away.
        /// </summary>
        private float life;
        private float t = 0f;
        /// <summary>
        /// Negative while running; otherwise the value of t when the 0.6 second fade-out began.
        /// </summary>
        private float endAt = -1f;

        // The stand-in, if the kind can't be copied.
        private Transform root;
        private Transform body;
        /// <summary>
        /// Full target scale captured after building, so that grow and fade can multiply it each
        /// frame without losing the original.
        /// </summary>
        private Vector3 bodyScale = Vector3.one;
        private GameCreatureRig rig;
        private AnimationClip walk;
        private AnimationClip idle;
        private bool walking;
        /// <summary>
        /// Used for the lamp's height, the light's range and the smoke spread; replaced by the
        /// copied rig's height or by 1.4 times size for the beast.
        /// </summary>
        private float height = 1.6f;
        private readonly List<Transform> legs = new List<Transform>();

        // Where the decoy is, so how fast it's going can be worked out from its own movement.
        private bool seenDecoy;
        private Vector3 lastPos;
        private float speed;

        private ParticleSystem smoke;
        private Light glow;
        private Transform beast;
        private readonly List<Material> mats = new List<Material>();

        /// <summary>
        /// Destroy is deferred to the end of the frame, so the old effect's OnDestroy runs after
        /// Active already holds the new one; the identity check there keeps the new entry in place.
        /// </summary>
        public static void Begin(uint decoyId, float life, string kind, float size)
        {
            GetoCurseFx old;
            if (Active.TryGetValue(decoyId, out old) && old != null) Destroy(old.gameObject);
            GetoCurseFx fx = new GameObject("MOD_GetoCurse").AddComponent<GetoCurseFx>();
            fx.Init(decoyId, life, kind, size);
            Active[decoyId] = fx;
        }

        public static void EndFor(uint decoyId)
        {
            GetoCurseFx fx;
            // Only the first call sets endAt, so repeated calls don't restart the fade; ids with
            // no live effect are ignored.
            if (Active.TryGetValue(decoyId, out fx) && fx != null && fx.endAt < 0f) fx.endAt = fx.t;
        }

        /// <summary>
        /// Every material made here is tracked so OnDestroy can destroy it.
        /// </summary>
        private Material Mat(Color c, float glow)
        {
            Material m = Fx.Solid(c, glow, false);
            mats.Add(m);
            return m;
        }

        private void Init(uint decoyId, float life, string kind, float size)
        {
            id = decoyId;
            // Start the backstop one second later than the given lifetime; e.g. life 10 gives 11.
            this.life = life + 1f; // a little after the decoy goes
            NetworkIdentity ni;
            // The decoy may not be spawned on this client yet; Update keeps retrying for the first
            // 1.5 seconds.
            if (NetworkClient.spawned.TryGetValue(decoyId, out ni) && ni != null) decoy = ni.transform;
            // Unsubscribed in OnDestroy, so a destroyed effect isn't called back.
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;

            root = new GameObject("curse").transform;
            root.SetParent(transform, false);
            body = new GameObject("body").transform;
            body.SetParent(root, false);

            // BuildCopy falls back to BuildBeast on any failure, so body always has something
            // under it.
            if (!BuildCopy(kind, size)) BuildBeast(size);
            // Captures whatever scale the build left on body (size for the beast) before it is
            // zeroed for the grow-in.
            bodyScale = body.localScale;
            // it grows in from nothing
            body.localScale = Vector3.zero;

            smoke = Fx.NewParticles(transform, "smoke", 500,-0.05f);
            GameObject lampObj = new GameObject("lamp");
            lampObj.transform.SetParent(root, false);
            lampObj.transform.localPosition = Vector3.up * height * 0.6f;
            // Light range grows with the model; e.g. height 1.6 gives 5.6.
            glow = Fx.AddLight(lampObj, Fx.GetoPurple, 4f + height);

            if (decoy != null)
            {
                // Only yaw is copied so the model stays upright even if the decoy tilts.
                root.position = decoy.position;
                root.rotation = Quaternion.Euler(0f, decoy.eulerAngles.y, 0f);
                lastPos = decoy.position;
            }
        }

        /// <summary>Copies <paramref name="kind"/>'s model. False if it can't.</summary>
        private bool BuildCopy(string kind, float size)
        {
            if (string.IsNullOrEmpty(kind)) return false;
            try
            {
                GameCreatures.Kind k = GameCreatures.Get(kind);
                if (k == null || k.Template == null) return false;
                // the kind's height at this size, kept within sane bounds
                float height = Mathf.Clamp(k.Bounds.size.y * size, 0.4f, 8f);

                rig = k.Spawn(body, height, true);
                if (rig == null) return false;
                rig.SetMaterial(Mat(new Color(0.12f, 0.05f, 0.18f, 1f), 0.35f));
                // The field height follows the spawned rig, never below 0.4, for the lamp and
                // smoke placement.
                this.height = Mathf.Max(0.4f, rig.Height);

                walk = k.Find(GameCreatures.Walk, GameCreatures.NotMove);
                idle = k.Resting();
                // Falls back to the walk clip when there is no resting clip.
                rig.Play(idle ?? walk, 0f, 1f, true);
                return true;
            }
            catch (System.Exception e)
            {
                // Any exception while copying is logged, any partial rig is removed and rig is
                // cleared, so Update takes the beast branch.
                Plugin.Log.LogWarning("Cursed Spirit Manipulation: couldn't copy the " + kind + " (" + e.Message + "); using a shadow beast.");
                if (rig != null) Destroy(rig.gameObject);
                rig = null;
                return false;
            }
        }

        private void BuildBeast(float size)
        {
            beast = new GameObject("beast").transform;
            beast.SetParent(body, false);
            // The beast's parts are laid out at unit size and scaled by size here; e.g. size 2
            // gives height 2.8.
            body.localScale = Vector3.one * size;
            height = 1.4f * size;
            Material mat = Mat(new Color(0.09f, 0.04f, 0.13f, 1f), 0.2f);
            Material dark = Mat(new Color(0.03f, 0.01f, 0.05f, 1f), 0.05f);
            Material eye = Mat(new Color(0.9f, 0.6f, 1f, 1f), 1.6f);
            Material tooth = Mat(new Color(0.75f, 0.68f, 0.8f, 1f), 0.3f);

            Fx.Part(beast, PrimitiveType.Sphere, new Vector3(0f, 0.9f, -0.10f), new Vector3(1.0f, 0.80f, 1.35f), Vector3.zero, mat);
            Fx.Part(beast, PrimitiveType.Sphere, new Vector3(0f, 1.05f, -0.45f), new Vector3(0.75f, 0.70f, 0.80f), new Vector3(-15f, 0f, 0f), dark);
            Fx.Part(beast, PrimitiveType.Sphere, new Vector3(0f, 0.95f, 0.60f), new Vector3(0.70f, 0.60f, 0.65f), Vector3.zero, mat);
            Fx.Part(beast, PrimitiveType.Cube, new Vector3(0f, 0.82f, 0.88f), new Vector3(0.50f, 0.07f, 0.10f), Vector3.zero, tooth);
            // Parallel arrays: index e gives the x, y and z of one of six eyes clustered on the
            // head's front.
            float[] ex = { -0.17f, 0.17f, 0f, -0.27f, 0.27f, 0f };
            float[] ey = { 1.08f, 1.08f, 1.18f, 0.98f, 0.98f, 0.98f };
            float[] ez = { 0.88f, 0.88f, 0.85f, 0.80f, 0.80f, 0.92f };
            for (int e = 0; e < 6; e++)
                Fx.Part(beast, PrimitiveType.Sphere, new Vector3(ex[e], ey[e], ez[e]), Vector3.one * 0.09f, Vector3.zero, eye);
            for (int l = 0; l < 4; l++)
            {
                // Legs 0 and 2 sit at -0.4 x and legs 1 and 3 at +0.4 x; legs 0 and 1 are at the
                // front (z 0.45) and legs 2 and 3 at the back (z -0.55).
                float south = l % 2 == 0 ? -0.40f : 0.40f;
                float west = l < 2 ? 0.45f : -0.55f;
                Transform leg = new GameObject("leg" + l).transform;
                leg.SetParent(beast, false);
                // Each leg pivots at hip height 0.8, and its two bones reach down to about 0.8
                // below it, near the ground.
                leg.localPosition = new Vector3(south, 0.8f, west);
                Fx.Bone(leg, Vector3.zero, new Vector3(south * 0.6f, -0.35f, 0f), 0.09f, dark);
                Fx.Bone(leg, new Vector3(south * 0.6f, -0.35f, 0f), new Vector3(south * 0.4f, -0.80f, 0.05f), 0.07f, dark);
                legs.Add(leg);
            }
            // Four spine cones, each 0.05 lower and 0.28 further back than the last.
            for (int s = 0; s < 4; s++)
                JiraiyaMeshes.ConePart(beast, new Vector3(0f, 1.35f - s * 0.05f, 0.25f - s * 0.28f), Quaternion.Euler(-20f, 0f, 0f), new Vector3(0.12f, 0.22f, 0.12f), dark);
        }

        private void Kill()
        {
            // Guards against the event firing on an already destroyed component.
            if (this != null) Destroy(gameObject);
        }

        // MARK: Runtime

        private void Update() {
            var dt = Time.deltaTime;
            t += dt;
            NetworkIdentity ni;
            // A late pickup is allowed only while the decoy has never been seen and within the
            // first 1.5 seconds.
            if (decoy == null && !seenDecoy && t < 1.5f
                && NetworkClient.spawned.TryGetValue(id, out ni) && ni != null)
            {
                decoy = ni.transform;
                lastPos = decoy.position;
                root.position = decoy.position;
            }
            if (decoy != null) seenDecoy = true;

            // It's the decoy vanishing that ends this --- `life` is the backstop in case it doesn't.
            if (endAt < 0f && ((decoy == null && (seenDecoy || t >= 1.5f)) || t >= life)) endAt = t;

            float grow = Mathf.Clamp01(t / 0.9f);
            // Fade drops from 1 to 0 over 0.6 seconds after endAt; e.g. endAt 3 means gone at t
            // 3.6.
            float fade = endAt < 0f ? 1f : 1f - Mathf.Clamp01((t - endAt) / 0.6f);
            if (endAt >= 0f && fade <= 0f) { Destroy(gameObject); return; }

            if (decoy != null)
            {
                Vector3 now = decoy.position;
                // The dt floor avoids dividing by zero on a zero-length frame.
                float measured = (now - lastPos).magnitude / Mathf.Max(0.0001f, dt);
                // smoothed so a pace doesn't flip the animation between walking and standing still
                speed = Mathf.Lerp(speed, measured, 1f - Mathf.Exp(-dt * 6f));
                lastPos = now;
                root.position = now;
                // Turns toward the decoy's yaw at rate 10 rather than snapping.
                root.rotation = Quaternion.Slerp(root.rotation, Quaternion.Euler(0f, decoy.eulerAngles.y, 0f), 1f - Mathf.Exp(-dt * 10f));
            }

            // Smoothstep grow times fade; e.g. at t 0.45 grow is 0.5, and so is the scale factor.
            body.localScale = bodyScale * (grow * grow * (3f - 2f * grow)) * fade;

            if (rig != null)
            {
                // The copied mob's walk while it's moving, its at-rest pose when it isn't.
                bool w = speed > 0.6f && walk != null;
                // Plays a clip only when the state flips, so the current clip isn't restarted
                // every frame.
                if (w != walking) { walking = w; rig.Play(walking ? walk : (idle ?? walk), 0.2f, 1f, false); }
            }
            else if (beast != null)
            {
                // lope when it moves, stand still when it doesn't
                float g = Mathf.Clamp01(speed / 3f);
                beast.localPosition = Vector3.up * Mathf.Abs(Mathf.Sin(t * 9f)) * 0.06f * g;
                for (int i = 0; i < legs.Count; i++)
                {
                    // i % 3 puts legs 0 and 3 in phase and legs 1 and 2 opposite them, so diagonal
                    // pairs swing together like a trot.
                    float phase = i % 3 == 0 ? 0f : Mathf.PI;
                    legs[i].localRotation = Quaternion.Euler(Mathf.Sin(t * 9f + phase) * 35f * g, 0f, 0f);
                }
            }

            // Pulses between 1 and 2, scaled by grow-in and fade.
            if (glow != null) glow.intensity = (1.5f + 0.5f * Mathf.Sin(t * 4f)) * grow * fade;
            // About 80 percent of frames emit one puff, and fewer as it fades.
            if (smoke != null && Random.value < 0.8f * fade)
            {
                // Spread radius is 0.35 times the larger of 0.6 and 0.4 times height.
                Vector3 at = root.position + Vector3.up * Random.Range(0.1f, height)
                           + Random.insideUnitSphere * 0.35f * Mathf.Max(0.6f, height * 0.4f);
                Fx.Emit(smoke, at, Vector3.up * Random.Range(0.2f, 0.6f) + Random.insideUnitSphere * 0.15f,
                        Random.Range(0.2f, 0.45f), Random.Range(0.5f, 0.9f), Random.value < 0.6f ? Fx.GetoDark : Fx.GetoWisp);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            GetoCurseFx me;
            // An effect replaced by Begin must not remove its successor's entry.
            if (Active.TryGetValue(id, out me) && me == this) Active.Remove(id);
            foreach (Material m in mats) if (m != null) Destroy(m);
        }
    }
    
    /// <summary>
    /// A segmented curse dragon that slithers out of a portal along the ground to where it lands,
    /// built from primitive parts.
    /// </summary>
    internal class GetoDragonFx : MonoBehaviour
    {
        /// <summary>
        /// The taper in Build divides by 21, so the last segment is exactly 0.35 wide.
        /// </summary>
        private const int Segments = 22;
        private FMODUnity.EventReference impact;
        /// <summary>
        /// Gap between segment centres along the path (multiplied by Scale) and the length of each
        /// side fin.
        /// </summary>
        private const float Spacing = 0.7f;
        private const float Scale = 1.15f;

        private Vector3 start, dir, side;
        private float len, travel, speed;
        private float t = 0f;
        private bool hitPlayed = false;
        private readonly List<Transform> segs = new List<Transform>();
        private Transform head, jaw;
        private readonly List<Material> mats = new List<Material>();
        private LineRenderer portal;
        private ParticleSystem dust;
        private Light glow;

        /// <summary>
        /// Must be called right after the component is added: Update relies on speed and travel set
        /// here.
        /// </summary>
        public void Init(Vector3 start, Vector3 end, float travel, FMODUnity.EventReference impact)
        {
            this.start = start;
            this.travel = travel;
            this.impact = impact;
            Vector3 delta = end - start;
            // Floor of 0.5 on the path length; speed is derived so the head reaches the end after
            // exactly travel seconds.
            len = Mathf.Max(0.5f, delta.magnitude);
            dir = delta / len;
            side = Vector3.Cross(Vector3.up, dir).normalized;
            // Falls back to world right when the path is nearly vertical and the cross product
            // vanishes.
            if (side.sqrMagnitude < 0.01f) side = Vector3.right;
            speed = len / travel;
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;

            Build();
            portal = Fx.NewLine(transform, "portal");
            portal.sharedMaterial = Fx.SoftLine;
            portal.loop = true;
            portal.positionCount = 40;
            dust = Fx.NewParticles(transform, "dust", 600,-0.05f);
            Fx.Shake(start, 14f, 0.30f);
            // Places parts immediately so nothing shows at the origin on the first frame.
            Step();
        }

        private Material Mat(Color c, float glow)
        {
            Material m = Fx.Solid(c, glow, false);
            mats.Add(m);
            return m;
        }

        /// <summary>A low body of segments, a head with a jaw, two eyes and a crest.</summary>
        private void Build()
        {
            Material bone = Mat(new Color(0.16f, 0.13f, 0.20f, 1f), 0.05f);
            Material body = Mat(new Color(0.70f, 0.66f, 0.60f, 1f), 0.08f);
            for (int i = 0; i < Segments; i++)
            {
                Transform seg = new GameObject("seg" + i).transform;
                seg.SetParent(transform, false);
                // Width tapers linearly from 1 at the neck to 0.35 at the tail.
                float w = Mathf.Lerp(1f, 0.35f, i / 21f);
                // Hue steps 0.045 per segment from 0.72, wrapping past 1.
                Color c = Color.HSVToRGB(Mathf.Repeat(0.72f + i * 0.045f, 1f), 0.5f, 0.78f);
                Material dark = Mat(c, 0.22f);
                Fx.Part(seg, PrimitiveType.Sphere, Vector3.zero, new Vector3(1f, 0.82f, Scale) * w, Vector3.zero, dark);
                Fx.Part(seg, PrimitiveType.Sphere, new Vector3(0f, -0.18f, 0f) * w, new Vector3(0.75f, 0.5f, 0.95f) * w, Vector3.zero, body);
                Fx.Part(seg, PrimitiveType.Cube, new Vector3(0.38f, 0.12f, 0f) * w, new Vector3(0.38f, 0.08f, Spacing) * w, new Vector3(0f, 0f, -28f), dark);
                Fx.Part(seg, PrimitiveType.Cube, new Vector3(-0.38f, 0.12f, 0f) * w, new Vector3(0.38f, 0.08f, Spacing) * w, new Vector3(0f, 0f, 28f), dark);
                JiraiyaMeshes.ConePart(seg, new Vector3(0f, 0.45f, -0.05f) * w, Quaternion.Euler(-25f, 0f, 0f), new Vector3(0.16f, 0.32f, 0.16f) * w, bone);
                seg.localScale = Vector3.one * Scale;
                // Hidden until PlacePart gives it a non-negative distance.
                seg.gameObject.SetActive(false);
                segs.Add(seg);
            }

            // head
            head = new GameObject("head").transform;
            head.SetParent(transform, false);
            Color hc = Color.HSVToRGB(0.72f, 0.45f, 0.72f);
            Material headMat = Mat(hc, 0.2f);
            Material crest = Mat(new Color(0.85f, 0.82f, 0.7f, 1f), 0.1f);
            Material eyeMat = Mat(new Color(1f, 0.95f, 0.6f, 1f), 1.8f);
            Material mouth = Mat(new Color(0.35f, 0.05f, 0.12f, 1f), 0.2f);
            Fx.Part(head, PrimitiveType.Sphere, new Vector3(0f, 0.05f, 0f), new Vector3(1.1f, 0.85f, 1.1f), Vector3.zero, headMat);
            Fx.Part(head, PrimitiveType.Cube, new Vector3(0f, 0.08f, 0.75f), new Vector3(0.75f, 0.38f, 1f), Vector3.zero, headMat);
            Fx.Part(head, PrimitiveType.Cube, new Vector3(0f, -0.08f, 0.7f), new Vector3(0.6f, 0.12f, 0.85f), Vector3.zero, mouth);
            jaw = new GameObject("jaw").transform;
            jaw.SetParent(head, false);
            jaw.localPosition = new Vector3(0f, -0.15f, 0.25f);
            Fx.Part(jaw, PrimitiveType.Cube, new Vector3(0f, -0.08f, 0.45f), new Vector3(0.62f, 0.16f, 0.95f), Vector3.zero, headMat);
            // side is -1 then +1, mirroring the eyes, crest bones and jaw teeth.
            for (int side = -1; side <= 1; side += 2)
            {
                Fx.Part(head, PrimitiveType.Sphere, new Vector3(side * 0.30f, 0.30f, 0.55f), new Vector3(0.14f, 0.10f, 0.14f), Vector3.zero, eyeMat);
                Fx.Bone(head, new Vector3(side * 0.30f, 0.35f, 0.1f), new Vector3(side * 0.55f, 0.75f, -0.6f), 0.12f, crest);
                Fx.Bone(head, new Vector3(side * 0.55f, 0.75f, -0.6f), new Vector3(side * 0.50f, 0.95f, -1.1f), 0.07f, crest);
                for (int n = 0; n < 3; n++) JiraiyaMeshes.ConePart(jaw, new Vector3(0.2f * side, 0.05f, 0.2f + n * 0.28f), Quaternion.identity, new Vector3(0.06f, 0.12f, 0.06f), crest);
            }
            head.localScale = Vector3.one * Scale;
            head.gameObject.SetActive(false);
            // The light sits on the head, so it moves with it; Step drives its intensity.
            glow = Fx.AddLight(head.gameObject, new Color(0.8f, 0.7f, 1f), 7f);
        }

        private Vector3 At(float s, float i)
        {
            // Sway is zero at the portal and reaches full strength from 2 units out, so the body
            // leaves the portal straight.
            float sway = Mathf.Sin(s * 0.55f - t * 4f) * 0.45f * Mathf.Clamp01(s / 2f);
            float bob = Mathf.Sin(s * 0.4f + t * 3f) * 0.2f;
            return start + dir * s + side * sway + Vector3.up * bob;
        }

        private void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        // MARK: Runtime

        private void Update()
        {
            t += Time.deltaTime;
            // Destroys once t passes travel plus 18.515 over speed (speed floored at 1) plus 0.4;
            // e.g. speed 10 and travel 2 give about 4.25 seconds.
            float tailDelay = 18.515f / Mathf.Max(1f, speed);
            if (t > travel + tailDelay + 0.4f) { Destroy(gameObject); return; }
            Step();
        }

        private void Step()
        {
            // The head's distance along the path; it reaches len at t equal to travel.
            float headS = speed * t;
            PlacePart(head, headS, 0, true);
            if (jaw != null) jaw.localRotation = Quaternion.Euler(18f + Mathf.Sin(t * 10f) * 6f, 0f, 0f);
            for (int i = 0; i < segs.Count; i++)
                PlacePart(segs[i], headS - (i + 1) * Spacing * Scale, i + 1, false);

            // hitPlayed keeps the impact to a single burst.
            if (!hitPlayed && headS >= len)
            {
                hitPlayed = true;
                Vector3 p = start + dir * len;
                Fx.PlaySound(impact, p);
                Fx.Shake(p, 16f, 0.5f);
                for (int n = 0; n < 50; n++)
                    Fx.Emit(dust, p, (Random.onUnitSphere - dir * 0.8f) * Random.Range(2f, 5f), Random.Range(0.2f, 0.5f), Random.Range(0.4f, 0.8f), Fx.DustColor);
            }
            // The portal opens over 0.2 seconds and closes over 0.6 seconds after the head
            // arrives.
            float life = 1f - Mathf.Clamp01((t - travel) / 0.6f);
            Fx.Circle(portal, start - dir * 0.4f, side, Vector3.up, 1.3f * Mathf.Clamp01(t / 0.2f) * life);
            Fx.SetLine(portal, Fx.GetoPurple, 0.85f * life, 0.16f);
            // Full brightness until arrival, then falls to zero in 0.5 seconds.
            if (glow != null) glow.intensity = headS < len ? 3f : Mathf.Max(0f, 3f - (t - travel) * 6f);
        }

        private void PlacePart(Transform part, float s, float i, bool isHead)
        {
            if (part == null) return;
            // Not yet out of the portal.
            if (s < 0f) { part.gameObject.SetActive(false); return; }
            // Fade out past the end rather than vanishing in one frame.
            float overshoot = s - len;
            // Shrinks over 1.38 units past the end; e.g. an overshoot of 0.69 gives half size.
            float gone = overshoot > 0f ? Mathf.Clamp01(1f - overshoot / 1.38f) : 1f;
            if (gone <= 0f) { part.gameObject.SetActive(false); return; }

            part.gameObject.SetActive(true);
            // Parts past the end are held at the end point while they shrink there.
            float along = Mathf.Min(s, len);
            Vector3 p = At(along, i);
            Vector3 ahead = At(Mathf.Min(along + 0.4f, len + 0.4f), i) - p;
            // Falls back to the path direction if the look-ahead point coincides with p.
            if (ahead.sqrMagnitude < 0.0001f) ahead = dir;
            part.position = p;
            part.rotation = Quaternion.LookRotation(ahead.normalized, Vector3.up);
            // Grows in over the first 0.8 units out of the portal.
            float arrive = Mathf.Clamp01(s / 0.8f);
            part.localScale = Vector3.one * Scale * arrive * gone;

            // a wisp curling off the body as it slithers
            if (isHead && Random.value < 0.5f)
                Fx.Emit(dust, p + Random.insideUnitSphere * 0.5f, -dir * 1.5f + Random.insideUnitSphere,
                        Random.Range(0.15f, 0.35f), 0.5f, Fx.GetoWisp);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            // Unsubscribes and frees every material made through Mat.
            foreach (Material m in mats) if (m != null) Destroy(m);
        }
    }
}
