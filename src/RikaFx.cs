/*
 * Keeps one summoned figure per spell beside its caster. A static table maps each spell to its
 * live instance. Summon creates or extends one, and Strike, Visit and Dismiss set fields on it
 * that the next LateUpdate reads. Each LateUpdate picks a target pose: emerging in front of the
 * caster, standing at a visit spot, or following behind and to the side. It eases toward that
 * pose, checks walls, the ceiling and the camera, poses the arms and fades the materials. Leave
 * starts a 0.9 s sink into the ground, after which the object destroys itself and OnDestroy frees
 * its materials and table entry.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand;

/// <summary>
/// Rika summoned beside the caster. She rises out of the ground, follows behind the caster,
/// lashes out with an arm when told to strike, and sinks back down when dismissed or expired.
/// </summary>
internal class RikaFx : MonoBehaviour
{
    private const float Height = 3.15f;
    private const float EmergeTime = 1.6f;

    private YAPYAP.Spell spell;
    private Transform caster;
    private float size;
    private float endsAt;
    private float t;
    private bool leaving;
    private float leaveT;
    private Transform root;
    private Transform body;
    private Transform head;
    private Light aura;
    private ParticleSystem energy;
    private Vector3 pos;
    private Quaternion rot;
    private bool placed;
    private Vector3 lastAnchor;
    private int strikeArm;
    private Vector3 strikeTarget;
    private bool strikeLanded;
    private FMODUnity.EventReference strikeSound;
    private Vector3 visitAt;
    private Vector3 visitSpot;
    private float visitFloor;
    private bool roams;

    /// <summary>
    /// Holds one entry per spell. An entry can point to a destroyed object until its OnDestroy
    /// removes it, so every lookup also checks for null.
    /// </summary>
    private static readonly Dictionary<YAPYAP.Spell, RikaFx> Active = new();

    public static void Summon(YAPYAP.Spell spell, Transform caster, float duration, float size)
    {
        // A live figure that is not leaving only has its end time pushed later, never earlier. A
        // leaving figure is replaced by a new one in the table.
        if (Active.TryGetValue(spell, out RikaFx existing)
            && existing != null && !existing.leaving)
        {
            existing.endsAt = Mathf.Max(existing.endsAt, Time.time + duration);
            return;
        }

        GameObject host = new("MOD_Rika");
        RikaFx fx = host.AddComponent<RikaFx>();
        fx.Init(spell, caster, duration, size);
        Active[spell] = fx;
    }

    public static void Strike(YAPYAP.Spell spell, Vector3 target, FMODUnity.EventReference sound)
    {
        if (spell == null || !Active.TryGetValue(spell, out RikaFx rika) || rika == null)
        {
            return;
        }
        // Toggles between arm 0 and arm 1. Because strikeArm starts at 0, the first strike uses
        // arm 1, the Side -1 arm.
        rika.strikeArm = 1 - rika.strikeArm;
        // Setting strikeStart opens the 0.6 s strike window that LateUpdate and UpdateArms measure
        // from.
        rika.strikeStart = Time.time;
        rika.strikeTarget = target;
        rika.strikeLanded = false;
        rika.strikeSound = sound;
    }

    public static void Dismiss(YAPYAP.Spell spell)
    {
        if (spell != null && Active.TryGetValue(spell, out RikaFx rika) && rika != null)
        {
            rika.Leave();
        }
    }

    /// <summary>Walks over beside a point and stands there for a moment before returning.</summary>
    public static void Visit(YAPYAP.Spell spell, Vector3 at, float seconds)
    {
        if (spell == null || !Active.TryGetValue(spell, out RikaFx rika) || rika == null || rika.leaving)
        {
            return;
        }
        rika.roams = true;
        rika.visitAt = at;
        // If the floor found lies above the point, it is replaced by a floor 0.9 below the point.
        rika.visitFloor = Combat.FloorBelow(at + Vector3.up * 0.2f, rika.caster, 6f).y;
        if (rika.visitFloor > at.y + 0.1f)
        {
            rika.visitFloor = at.y - 0.9f;
        }
        // Stand to whichever side of the spot has more room, a little short of it.
        Vector3 anchor = rika.caster != null ? rika.caster.position : rika.pos;
        // incoming runs flat from the caster, or her own position if the caster is gone, toward
        // the point. Its cross with up gives the sideways axis.
        Vector3 incoming = DomainHelpers.Flat(at - anchor);
        Vector3 side = Vector3.Cross(Vector3.up, incoming);
        Vector3 floorAt = new(at.x, rika.visitFloor, at.z);
        // The room sought on each side grows with size but never drops below 1.08. With size 1,
        // both sides are probed for 1.8.
        float need = 1.8f * Mathf.Max(0.6f, rika.size);
        float right = rika.Clearance(floorAt, side, need);
        float left = rika.Clearance(floorAt, -side, need);
        // If both sides have equal room, she goes to the right-hand side.
        bool toLeft = left > right;
        rika.visitSpot = floorAt + (toLeft ? -side : side) * Mathf.Max(right, left) - incoming * 0.25f;
        // The visit lasts at least 0.2 s. LateUpdate uses this spot until Time.time passes
        // visitUntil.
        rika.visitUntil = Time.time + Mathf.Max(0.2f, seconds);
    }

    private void Leave()
    {
        // Calling it again does not restart the sink that is already running.
        if (leaving)
        {
            return;
        }
        leaving = true;
        leaveT = 0f;
    }

    /// <summary>
    /// Makes a fading material: it starts fully transparent and its real color is stored at the
    /// same index in baseColors, so LateUpdate can rescale the alpha by the fade each frame.
    /// </summary>
    private Material Mat(Color c)
    {
        Material m = Fx.Tinted(new Color(c.r, c.g, c.b, 0f));
        materials.Add(m);
        baseColors.Add(c);
        return m;
    }

    /// <summary>
    /// Solid materials are never faded. They are only tracked so OnDestroy can free them.
    /// </summary>
    private Material SolidMat(Color c, float glow)
    {
        Material m = Fx.Solid(c, glow, false);
        solids.Add(m);
        return m;
    }

    private void Init(YAPYAP.Spell spell, Transform caster, float duration, float size)
    {
        this.spell = spell;
        this.caster = caster;
        this.size = size;
        // The caster must be non-null here. lastAnchor lets positioning go on after the caster is
        // lost.
        lastAnchor = caster.position;
        endsAt = Time.time + duration;

        Material skin = SolidMat(Fx.RikaSkin, 0.45f);
        Material jacket = SolidMat(new Color(0.82f, 0.82f, 0.88f, 1f), 0.35f);
        Material fur = Mat(new Color(0.9f, 0.9f, 0.95f, 0.5f));
        Material mouth = SolidMat(new Color(0.06f, 0.01f, 0.04f, 1f), 0f);
        Material teeth = SolidMat(new Color(1f, 1f, 0.97f, 1f), 0.6f);
        Material eyeDark = SolidMat(new Color(0.02f, 0.02f, 0.03f, 1f), 0f);
        Material claw = SolidMat(new Color(0.12f, 0.1f, 0.14f, 1f), 0.05f);
        Material patch = SolidMat(new Color(0.25f, 0.24f, 0.28f, 1f), 0.05f);

        root = new GameObject("rika").transform;
        root.SetParent(transform, false);
        body = new GameObject("body").transform;
        body.SetParent(root, false);

        Fx.Part(body, PrimitiveType.Sphere, new Vector3(0f, 0.55f, -0.05f), new Vector3(0.55f, 1f, 0.5f), Vector3.zero, jacket);
        Fx.Part(body, PrimitiveType.Sphere, new Vector3(0.12f, 0.15f, -0.2f), new Vector3(0.28f, 0.6f, 0.28f), Vector3.zero, fur);
        Fx.Part(body, PrimitiveType.Sphere, new Vector3(-0.15f, 0.25f, -0.15f), new Vector3(0.3f, 0.55f, 0.3f), Vector3.zero, fur);
        Fx.Part(body, PrimitiveType.Sphere, new Vector3(0f, 1.45f, 0.05f), new Vector3(1.25f, 1.35f, 0.95f), new Vector3(18f, 0f, 0f), skin);
        Fx.Part(body, PrimitiveType.Sphere, new Vector3(0f, 1.95f, -0.05f), new Vector3(1.45f, 0.75f, 0.95f), Vector3.zero, skin);
        for (int side = -1; side <= 1; side += 2)
        {
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(side * 0.68f, 1.95f, 0.05f),
                new Vector3(0.5f, 0.45f, 0.5f), Vector3.zero, skin);
        }

        head = new GameObject("head").transform;
        head.SetParent(body, false);
        head.localPosition = new Vector3(0f, 2.2f, 0.38f);
        Fx.Part(head, PrimitiveType.Sphere, new Vector3(0f, 0.38f, 0.15f), new Vector3(1.3f, 1.1f, 1.1f), Vector3.zero, skin);
        Fx.Part(head, PrimitiveType.Sphere, new Vector3(0f, 0.2f, 0.64f), new Vector3(1.06f, 0.42f, 0.32f), Vector3.zero, mouth);
        // Twelve upper teeth spaced across -0.4 to 0.4, and eleven lower ones below. MouthZ pushes
        // each tooth out onto the front of the mouth part.
        for (int i = 0; i < 12; i++)
        {
            float x = -0.4f + 0.0727f * i;
            Fx.Part(head, PrimitiveType.Capsule, new Vector3(x, 0.32f, MouthZ(x, 0.32f)),
                new Vector3(0.055f, 0.12f, 0.04f), Vector3.zero, teeth);
        }
        for (int i = 0; i < 11; i++)
        {
            float x = -0.37f + 0.074f * i;
            Fx.Part(head, PrimitiveType.Capsule, new Vector3(x, 0.09f, MouthZ(x, 0.09f)),
                new Vector3(0.055f, 0.1f, 0.04f), Vector3.zero, teeth);
        }
        for (int side = -1; side <= 1; side += 2)
        {
            Fx.Part(head, PrimitiveType.Sphere, new Vector3(side * 0.24f, 0.64f, 0.62f), new Vector3(0.1f, 0.06f, 0.05f),
                new Vector3(0f, 0f, side * -15f), eyeDark);
        }

        // Dark strands hanging from the back of the head, then three on each side.
        System.Random style = new(4242);
        for (int i = 0; i < 12; i++)
        {
            float angle = Mathf.Lerp(-1.2f, 1.2f, i / 11f);
            Vector3 origin = new(Mathf.Sin(angle) * 0.45f, 0.72f, 0.1f - Mathf.Cos(angle) * 0.25f);
            Vector3 direction = new(Mathf.Sin(angle) * 0.9f,
                -0.55f - 0.25f * (float)style.NextDouble(),
                -0.75f - 0.15f * (float)style.NextDouble());
            Fx.Bone(head, origin, direction, 0.07f, claw);
        }
        for (int i = 0; i < 6; i++)
        {
            float side = i < 3 ? -1f : 1f;
            float step = i % 3 / 2f;
            Vector3 origin = new(side * (0.35f + 0.2f * step), 0.78f, 0.3f - 0.1f * step);
            Vector3 direction = new(side * (0.62f + 0.08f * step),
                -0.2f - 0.15f * (float)style.NextDouble(),
                0.35f - 0.15f * step);
            Fx.Bone(head, origin, direction, 0.06f, claw);
        }

        for (int i = 0; i < 2; i++)
        {
            float side = i == 0 ? 1f : -1f;
            Arm arm = new()
            {
                Side = side,
                Shoulder = new Vector3(side * 0.8f, 1.9f, 0.15f),
                RestHand = new Vector3(side * 1f, 0.45f, 1f),
                Upper = Fx.Part(transform, PrimitiveType.Cylinder, Vector3.zero, Vector3.one, Vector3.zero, skin).transform,
                Fore = Fx.Part(transform, PrimitiveType.Cylinder, Vector3.zero, Vector3.one, Vector3.zero, skin).transform,
                Hand = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one, Vector3.zero, skin).transform
            };
            for (int c = 0; c < 4; c++)
            {
                arm.Claws.Add(Fx.Part(transform, PrimitiveType.Cylinder, Vector3.zero, Vector3.one, Vector3.zero, patch).transform);
            }
            arms[i] = arm;
        }

        GameObject auraHost = new("aura");
        auraHost.transform.SetParent(transform, false);
        aura = Fx.AddLight(auraHost, new Color(0.6f, 0.3f, 0.9f), 7f);
        energy = Fx.NewParticles(transform, "energy", 500, -0.05f);
        Fx.Shake(caster.position, 12f, 0.3f);
    }

    /// <summary>
    /// Returns the depth of the mouth part's front surface at x, y, using its center z 0.64 and
    /// half-extents 0.53, 0.21 and 0.16. For x 0, y 0.32: up is 0.571, the root is 0.820, and z is
    /// 0.64 + 0.131 + 0.012 = 0.783. Outside the ellipse the root clamps to 0, giving 0.652.
    /// </summary>
    private static float MouthZ(float x, float y)
    {
        float across = x / 0.53f;
        float up = (y - 0.2f) / 0.21f;
        return 0.64f + 0.16f * Mathf.Sqrt(Mathf.Max(0f, 1f - across * across - up * up)) + 0.012f;
    }

    private void LateUpdate()
    {
        float dt = Time.deltaTime;
        t += dt;

        // Losing the caster starts the departure. Positioning then anchors on the caster's last position.
        if (caster == null)
        {
            Leave();
        }
        if (!leaving && Time.time >= endsAt)
        {
            Leave();
        }

        if (leaving)
        {
            leaveT += dt;
            // Destruction comes 0.9 s after Leave, the same span over which the sink and fade
            // reach their ends.
            if (leaveT >= 0.9f)
            {
                Destroy(gameObject);
                return;
            }
        }

        // scale combines the summoned size with the ceiling fit smoothed on earlier frames.
        float scale = size * fit;
        if (caster != null)
        {
            lastAnchor = caster.position;
        }
        Vector3 anchor = lastAnchor;
        // Without a caster, the current facing stands in for the caster's forward.
        Vector3 castFwd = caster != null ? DomainHelpers.Flat(caster.forward) : (rot * Vector3.forward);
        Vector3 side = Vector3.Cross(Vector3.up, castFwd).normalized;
        float inStrike = Time.time - strikeStart;
        // strikeStart starts at -10, so nothing counts as striking until Strike is called.
        bool striking = inStrike >= 0f && inStrike < 0.6f;

        // Where she wants to be at her current scale and fit, relative to the caster.
        Vector3 wantedPos;
        Quaternion wantedRot;
        if (t < EmergeTime && !leaving)
        {
            // Emerging: in front of the caster, facing them.
            float behind = Clearance(anchor, castFwd, 2.6f);
            wantedPos = anchor + castFwd * behind;
            wantedRot = Quaternion.LookRotation(-castFwd);
        }
        else if (!leaving && Time.time < visitUntil)
        {
            wantedPos = visitSpot;
            wantedRot = Quaternion.LookRotation(DomainHelpers.Flat(visitAt - wantedPos));
        }
        else
        {
            // Follow pose: Cross(up, forward) points right, so with scale 1 she stands 1.5 behind
            // and 0.8 to the right, each shortened by Clearance when something is in the way.
            float behind = Clearance(anchor, -castFwd, 1.5f * Mathf.Max(0.6f, scale));
            float offSide = Clearance(anchor, side, 0.8f * Mathf.Max(0.6f, scale));
            wantedPos = anchor - castFwd * behind + side * offSide;
            if (striking)
            {
                // Lunges forward for the duration of the strike.
                float push = Mathf.Min(1.2f, Clearance(anchor, castFwd, 1.2f));
                // The lunge follows a sine over the 0.6 s window, peaking at 0.3 s, and is at most
                // 1.2 forward.
                wantedPos += castFwd * push * Mathf.Sin(Mathf.Clamp01(inStrike / 0.6f) * Mathf.PI);
            }
            wantedRot = Quaternion.LookRotation(striking ? DomainHelpers.Flat(strikeTarget - wantedPos) : castFwd);
        }
        wantedPos.y += 0.25f + 0.1f * Mathf.Sin(t * 1.7f);

        // She rises out of the ground when summoned and sinks back into it when leaving.
        float emerged = Mathf.Clamp01(t / 0.9f);
        // The rise eases out over 0.9 s. The sink on leaving uses out_ squared, so it starts
        // slowly.
        emerged = 1f - (1f - emerged) * (1f - emerged);
        float out_ = leaving ? Mathf.Clamp01(leaveT / 0.9f) : 0f;
        // Example with scale 1: at t 0.45, emerged is 0.75 and she sits 0.79 lower. At leaveT
        // 0.45, out_ squared is 0.25, which also gives 0.79.
        wantedPos.y -= Height * scale * (1f - emerged + out_ * out_);

        // On the first frame she snaps straight to the target, so she does not slide in from the
        // origin.
        if (!placed)
        {
            pos = wantedPos;
            rot = wantedRot;
            placed = true;
        }
        // Using 1 - exp(-dt*k) makes the smoothing rate the same at any frame rate.
        pos = Vector3.Lerp(pos, wantedPos, 1f - Mathf.Exp(-dt * 6f));
        // roams is only ever set to true, by Visit. From the first visit onward, camera avoidance
        // runs every frame.
        if (roams)
        {
            AvoidCamera(scale);
        }
        rot = Quaternion.Slerp(rot, wantedRot, 1f - Mathf.Exp(-dt * 5f));

        // Under a low ceiling she shrinks to fit, down to a minimum.
        float wantedFit = 1f;
        // Casts upward from 0.8 above her base for up to her full height plus 1. Hits on the
        // caster's own colliders are ignored.
        if (Physics.Raycast(pos + Vector3.up * 0.8f, Vector3.up, out RaycastHit hit,
            Height * size + 1f, ~0, QueryTriggerInteraction.Ignore))
        {
            bool casterSurface = caster != null && hit.collider.transform.IsChildOf(caster);
            if (!casterSurface)
            {
                // The room above, less 0.15, divided by her full height and clamped to 0.45 to 1.
                // With size 1 and a ceiling 2.5 up: (2.5 - 0.15) / 3.15 = 0.746.
                wantedFit = Mathf.Clamp((hit.point.y - pos.y - 0.15f) / (Height * size),
                    0.45f, 1f);
            }
        }
        fit = Mathf.Lerp(fit, wantedFit, 1f - Mathf.Exp(-dt * 4f));

        root.position = pos;
        root.rotation = rot;
        root.localScale = Vector3.one * scale;
        body.localScale = new Vector3(1f, 1f + 0.03f * Mathf.Sin(t * 2.1f), 1f);
        head.localRotation = Quaternion.Euler(4f * Mathf.Sin(t * 1.3f) + (striking ? 10f : 0f),
            6f * Mathf.Sin(t * 0.7f), 3f * Mathf.Sin(t * 0.9f));
        UpdateArms(scale, inStrike);

        // Fades in over 0.5 s and fades out as she sinks.
        float fade = Mathf.Clamp01(t / 0.5f) * (1f - out_);
        for (int i = 0; i < materials.Count; i++)
        {
            Color c = baseColors[i];
            Fx.SetColor(materials[i], new Color(c.r, c.g, c.b, c.a * fade));
        }
        if (aura != null)
        {
            aura.transform.position = root.TransformPoint(new Vector3(0f, 1.6f, 0.8f));
            aura.intensity = 1.6f * fade;
        }
        // The chance of one particle per frame is dt*30, which is about 30 per second at small
        // frame times.
        if (fade > 0.05f && Random.value < dt * 30f)
        {
            Vector3 p = root.TransformPoint(new Vector3(Random.Range(-0.6f, 0.6f), Random.Range(0.3f, 2.2f), Random.Range(-0.4f, 0.4f)));
            Color color = Random.value < 0.6f ? new Color(0.35f, 0.05f, 0.5f, 0.55f) : new Color(0.05f, 0f, 0.08f, 0.6f);
            Fx.Emit(energy, p, Vector3.up * Random.Range(0.3f, 0.8f) + Random.insideUnitSphere * 0.2f,
                Random.Range(0.2f, 0.45f) * scale, Random.Range(0.8f, 1.4f), color);
        }
    }

    private void AvoidCamera(float scale)
    {
        Camera cam = Camera.main;
        if (cam == null)
        {
            return;
        }
        Vector3 camPos = cam.transform.position;
        // Only acts when the camera's height lies within her column, from 0.5 below her base to
        // 0.5 above her top.
        float above = camPos.y - pos.y;
        if (above < -0.5f || above > Height * scale + 0.5f)
        {
            return; // already clear of her column
        }
        Vector3 away = pos - camPos;
        away.y = 0f;
        // With scale 1, the camera must stay 1.75 away horizontally. If it is closer, she is
        // pushed out to exactly that radius.
        float keepOff = 1.2f + 0.55f * scale;
        if (away.magnitude >= keepOff)
        {
            return;
        }
        Vector3 dir = away.magnitude > 1e-3f ? away.normalized
            : (rot * Vector3.back);
        pos = new Vector3(camPos.x, pos.y, camPos.z) + dir * keepOff;
    }

    /// <summary>
    /// Returns how far she may go from anchor along dir, up to want. The ray starts 1.2 above the
    /// anchor and reaches 0.6 past want. Each qualifying hit limits the result to its distance
    /// minus 0.6, with a minimum of 0.3. For want 1.5 and a wall at 1.0, the result is 0.4. With no
    /// hits, want is returned.
    /// </summary>
    private float Clearance(Vector3 anchor, Vector3 dir, float want)
    {
        Vector3 origin = anchor + Vector3.up * 1.2f;
        RaycastHit[] hits = Physics.RaycastAll(origin, dir, want + 0.6f, ~0,
            QueryTriggerInteraction.Ignore);
        float best = want;
        foreach (RaycastHit h in hits)
        {
            if (h.collider == null) continue;
            if (caster != null && h.collider.transform.IsChildOf(caster)) continue;
            Rigidbody rb = h.collider.attachedRigidbody;
            // The caster's own colliders are skipped as well.
            if (rb != null && !rb.isKinematic) continue; // loose physics objects do not count
            best = Mathf.Min(best, Mathf.Max(0.3f, h.distance - 0.6f));
        }
        return best;
    }

    private void UpdateArms(float scale, float strikeK)
    {
        for (int i = 0; i < arms.Length; i++)
        {
            Arm arm = arms[i];
            Vector3 shoulder = root.TransformPoint(arm.Shoulder);
            float sway = Mathf.Sin(t * 1.4f + i * 1.7f);
            Vector3 restHand = root.TransformPoint(arm.RestHand +
                new Vector3(0.05f * sway, 0.08f * sway, 0.06f * Mathf.Cos(t * 1.1f + i)));
            Vector3 hand = restHand;
            // strikeK is the time since Strike. Only the arm chosen by strikeArm reaches out, and
            // only within the 0.6 s window.
            if (i == strikeArm && strikeK >= 0f && strikeK < 0.6f)
            {
                // The reach is capped so a far target doesn't stretch the arm without limit.
                Vector3 toTarget = strikeTarget - shoulder;
                float maxReach = 14f * scale;
                if (toTarget.magnitude > maxReach)
                {
                    toTarget = toTarget.normalized * maxReach;
                }
                Vector3 extended = shoulder + toTarget;
                // Reach out quick, hold briefly, then ease back.
                float k = strikeK < 0.12f
                    ? 1f - Mathf.Pow(1f - strikeK / 0.12f, 2f)
                    : strikeK < 0.22f
                        ? 1f
                        : 1f - Mathf.SmoothStep(0f, 1f, (strikeK - 0.22f) / 0.38f);
                hand = Vector3.Lerp(restHand, extended, k);
                // The hit effects fire once per strike, at 0.12 s when the reach is full. The
                // slash faces away from the main camera when one exists.
                if (!strikeLanded && strikeK >= 0.12f)
                {
                    strikeLanded = true;
                    Camera cam = Camera.main;
                    Vector3 lookAt = cam != null ? strikeTarget - cam.transform.position : toTarget;
                    Fx.Slash(strikeTarget, lookAt, Color.white, Fx.CursedEdge,
                        1.1f * Mathf.Max(0.7f, scale), 3, 5);
                    Fx.PlaySound(strikeSound, strikeTarget);
                    Fx.Shake(strikeTarget, 9f, 0.2f);
                }
            }

            Vector3 bend = (shoulder + hand) * 0.5f;
            Vector3 side = root.right * arm.Side;
            float gap = Vector3.Distance(shoulder, hand);
            // The elbow bulges out and down. The bulge shrinks as the arm stretches, by a factor
            // of clamp01(2.2*scale/gap): with scale 1 it is full up to a gap of 2.2, and half at
            // 4.4.
            bend += (side * 0.25f + Vector3.down * 0.3f) * scale
                * Mathf.Clamp01(2.2f * scale / Mathf.Max(0.1f, gap));

            Fx.PlaceBone(arm.Upper, shoulder, bend, 0.17f * scale);
            Fx.PlaceBone(arm.Fore, bend, hand, 0.14f * scale);

            Vector3 aim = hand - bend;
            Quaternion handRot = Quaternion.LookRotation(
                aim.sqrMagnitude > 1e-4f ? aim.normalized : root.forward, root.up);
            arm.Hand.position = hand;
            arm.Hand.rotation = handRot;
            arm.Hand.localScale = new Vector3(0.42f, 0.18f, 0.5f) * scale;

            for (int c = 0; c < arm.Claws.Count; c++)
            {
                // The four claws are spread at -0.165, -0.055, 0.055 and 0.165 across the hand.
                float across = (c - 1.5f) * 0.11f;
                Vector3 claw = hand + handRot * new Vector3(across, 0f, 0.18f) * scale;
                Vector3 fore = claw + handRot * new Vector3(across * 0.5f, -0.08f, 0.48f) * scale;
                Fx.PlaceBone(arm.Claws[c], claw, fore, 0.04f * scale);
            }
        }
    }

    private void OnDestroy()
    {
        foreach (Material m in materials)
        {
            if (m != null)
            {
                Destroy(m);
            }
        }
        foreach (Material m in solids)
        {
            if (m != null)
            {
                Destroy(m);
            }
        }
        // The entry is removed only while it still points to this instance, so a replacement made
        // by Summon during the sink keeps its place.
        if (spell != null && Active.TryGetValue(spell, out RikaFx self) && self == this)
        {
            Active.Remove(spell);
        }
    }

    /// <summary>
    /// The ceiling fit starts at full height and is smoothed toward the raycast result in each
    /// LateUpdate.
    /// </summary>
    private float fit = 1f;
    private readonly Arm[] arms = new Arm[2];
    private readonly List<Material> materials = new();
    private readonly List<Color> baseColors = new();
    private readonly List<Material> solids = new();

    private float strikeStart = -10f;
    private float visitUntil = -1f;

    /// <summary>
    /// The shoulder and rest-hand positions are in root space. Side is +1 for the right arm and -1
    /// for the left.
    /// </summary>
    private class Arm
    {
        public Vector3 Shoulder;
        public Vector3 RestHand;
        public float Side;
        public Transform Upper;
        public Transform Fore;
        public Transform Hand;
        public readonly List<Transform> Claws = new();
    }
}
