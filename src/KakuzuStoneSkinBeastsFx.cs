/*
 * Drives two per-pawn visuals: a stone skin that swaps in an override material and sheds dust, and
 * a pair of masked beasts on threads that hover beside the pawn. Each class keeps a static map
 * from pawn to its live instance. Begin on a pawn whose effect is still running only pushes the
 * expiry later. Begin on an ending effect destroys it and builds a new one. End, death or expiry
 * starts an ending phase that plays out before the GameObject destroys itself. OnDestroy removes
 * the map entry only when the entry still points at that instance.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using YAPYAP;

namespace JujutsuWand;

internal class KakuzuStoneSkinFx : MonoBehaviour
{
    /// <summary>
    /// Lookup used by Begin and End. Because Unity's overloaded null check is used on the stored
    /// value, a destroyed instance reads as absent.
    /// </summary>
    private static readonly Dictionary<Pawn, KakuzuStoneSkinFx> Active = new();

    private Pawn? pawn;
    /// <summary>
    /// Absolute Time.time at which Update calls Finish.
    /// </summary>
    private float until;
    private Material? material;
    /// <summary>
    /// True only while the override material is on the pawn, so Revert undoes it at most once.
    /// </summary>
    private bool applied;
    private ParticleSystem? dust;
    private float nextDust;
    private bool ending;
    /// <summary>
    /// Time.time when Finish ran. Update destroys the object 1.5 s later.
    /// </summary>
    private float endAt;

    public static void Begin(Pawn pawn, float duration)
    {
        if (pawn == null)
        {
            return;
        }
        // Refresh path: with until 10, now 8 and duration 5, until becomes 13. A shorter recast
        // never shortens the effect.
        if (Active.TryGetValue(pawn, out KakuzuStoneSkinFx? existing) && existing != null && !existing.ending)
        {
            existing.until = Mathf.Max(existing.until, Time.time + duration);
            return;
        }
        // Reached when no entry exists (existing is null) or the entry is already ending, which is
        // replaced outright.
        if (existing != null)
        {
            UnityEngine.Object.Destroy(existing.gameObject);
        }
        KakuzuStoneSkinFx fx = new GameObject("MOD_KakuzuStoneSkin").AddComponent<KakuzuStoneSkinFx>();
        fx.Init(pawn, duration);
        // Object.Destroy is deferred to the end of the frame, so the old instance's OnDestroy runs
        // after this assignment. Its `current == this` check keeps it from removing the new entry.
        Active[pawn] = fx;
    }

    public static void End(Pawn pawn)
    {
        if (pawn != null && Active.TryGetValue(pawn, out KakuzuStoneSkinFx? fx) && fx != null)
        {
            fx.Finish();
        }
    }

    private void Init(Pawn pawn, float duration)
    {
        this.pawn = pawn;
        until = Time.time + duration;
        // Dust particles exist only when a line material is available; otherwise dust stays null.
        if (Fx.LineMaterial != null)
        {
            dust = Fx.NewParticles(transform, "dust", 160, 0.9f);
        }
        // The local player's own pawn keeps its material. If the swap throws, applied stays false
        // and Revert does nothing.
        if (!pawn.isLocalPlayer && pawn.PawnMaterial != null)
        {
            try
            {
                material = KakuzuStone.Material();
                pawn.PawnMaterial.SetOverrideMaterial(material);
                applied = true;
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Earth Spear: couldn't turn the player to stone: " + e.Message);
            }
        }
        Vector3 chest = Bones.Position(pawn, HumanBodyBones.Chest);
        for (int i = 0; i < 26; i++)
        {
            Vector3 dir = UnityEngine.Random.onUnitSphere;
            // Y is forced non-negative and flattened, so the opening burst sprays mostly sideways,
            // with an extra 0.8 upward push added to the velocity.
            dir.y = Mathf.Abs(dir.y) * 0.4f;
            Fx.Emit(dust, chest + UnityEngine.Random.insideUnitSphere * 0.4f + Vector3.down * UnityEngine.Random.Range(0f, 0.8f), dir * UnityEngine.Random.Range(0.8f, 2.2f) + Vector3.up * 0.8f, UnityEngine.Random.Range(0.05f, 0.12f), UnityEngine.Random.Range(0.5f, 0.9f), Color.Lerp(Fx.KakuzuStoneChip, Fx.KakuzuStoneDust, UnityEngine.Random.value));
        }
        Fx.Shake(chest, 6f, 0.08f);
    }

    private void Finish()
    {
        // Finish is idempotent. It reverts the material at once, but the object lingers so the
        // chips and dust can play out.
        if (ending)
        {
            return;
        }
        ending = true;
        endAt = Time.time;
        Revert();
        if (pawn != null)
        {
            for (int i = 0; i < 4; i++)
            {
                // Four chip bursts are stacked at heights 0.3, 0.7, 1.1 and 1.5, times the clamped
                // scale. At scale 2 the top one sits 3.0 above the feet.
                Fx.KakuzuStoneChips(pawn.transform.position + Vector3.up * (0.3f + i * 0.4f) * Mathf.Clamp(pawn.transform.lossyScale.y, 0.3f, 3f), 0.8f);
            }
        }
    }

    private void Revert()
    {
        if (!applied)
        {
            return;
        }
        // Cleared before the attempt, so a revert that throws is not retried and its error is
        // swallowed.
        applied = false;
        try
        {
            if (pawn != null && pawn.PawnMaterial != null)
            {
                pawn.PawnMaterial.RevertOverrideMaterial(material);
            }
        }
        catch (Exception)
        {
        }
    }

    private void Update()
    {
        if (ending)
        {
            if (Time.time > endAt + 1.5f)
            {
                UnityEngine.Object.Destroy(gameObject);
            }
            return;
        }
        // Ends on a destroyed pawn, death or expiry, whichever comes first.
        if (pawn == null || pawn.IsDead || Time.time >= until)
        {
            Finish();
            return;
        }
        if (dust != null && Time.time >= nextDust)
        {
            // Dust comes out about two to four times a second, spread over the pawn's height
            // scaled by lossyScale.y clamped to 0.3–3.
            nextDust = Time.time + UnityEngine.Random.Range(0.25f, 0.5f);
            float scale = Mathf.Clamp(pawn.transform.lossyScale.y, 0.3f, 3f);
            Vector3 pos = pawn.transform.position + Vector3.up * UnityEngine.Random.Range(0.4f, 1.6f) * scale + UnityEngine.Random.insideUnitSphere * 0.25f * scale;
            Fx.Emit(dust, pos, Vector3.down * 0.3f + UnityEngine.Random.insideUnitSphere * 0.15f, UnityEngine.Random.Range(0.03f, 0.07f), UnityEngine.Random.Range(0.6f, 1.1f), Fx.KakuzuStoneDust);
        }
    }

    private void OnDestroy()
    {
        // Revert is a no-op if Finish already ran. This covers an instance destroyed without
        // ending, such as one replaced by Begin.
        Revert();
        if (material != null)
        {
            UnityEngine.Object.Destroy(material);
        }
        if (pawn != null && Active.TryGetValue(pawn, out KakuzuStoneSkinFx? current) && current == this)
        {
            Active.Remove(pawn);
        }
    }
}
internal class KakuzuBeastsFx : MonoBehaviour
{
    /// <summary>
    /// Vertex count of each spinning thread ring and of each thread from chest to beast.
    /// </summary>
    private const int LoopPoints = 24;
    private const int TetherPoints = 10;
    private static readonly Dictionary<Pawn, KakuzuBeastsFx> Active = new();

    /// <summary>
    /// Slot 0 is the fire beast (named so and the only one given a light); slot 1 is the wind
    /// beast.
    /// </summary>
    private readonly Beast?[] beasts = new Beast?[2];
    /// <summary>
    /// Every material made through Mat, destroyed in OnDestroy.
    /// </summary>
    private readonly List<Material> materials = new();
    private Pawn? pawn;
    private float until;
    /// <summary>
    /// Seconds since creation, accumulated in LateUpdate. It drives the grow-in and every wobble
    /// phase.
    /// </summary>
    private float t;
    private bool ending;
    /// <summary>
    /// Seconds since StartEnding. It times the fade (0.35 s), the poof (0.3 s) and destruction (0.5
    /// s).
    /// </summary>
    private float endT;
    private bool poofed;
    /// <summary>
    /// False until the first LateUpdate finishes, so on that first frame each beast starts at the
    /// chest.
    /// </summary>
    private bool placed;
    private ParticleSystem? motes;

    /// <summary>
    /// Per-beast state. Pos is the smoothed world position. Look and LookUntil override facing
    /// during a blast. Open is jaw opening from 0 to 1. Loops, Axes, Radii and Spins are parallel
    /// lists indexed together.
    /// </summary>
    private class Beast
    {
        public Transform? Root;
        public Transform? Mask;
        public Transform? Mouth;
        public Vector3 Pos;
        public Quaternion Facing = Quaternion.identity;
        public Vector3 Look;
        public float LookUntil;
        public float Open;
        public Light? Glow;
        public readonly List<LineRenderer> Loops = new();
        public readonly List<Vector3> Axes = new();
        public readonly List<float> Radii = new();
        public readonly List<float> Spins = new();
        public readonly List<LineRenderer> Tethers = new();
    }

    public static void Begin(Pawn pawn, float duration, EventReference sound)
    {
        if (pawn == null)
        {
            return;
        }
        if (Active.TryGetValue(pawn, out KakuzuBeastsFx? existing) && existing != null && !existing.ending)
        {
            existing.until = Mathf.Max(existing.until, Time.time + duration);
            return;
        }
        if (existing != null)
        {
            UnityEngine.Object.Destroy(existing.gameObject);
        }
        KakuzuBeastsFx fx = new GameObject("MOD_KakuzuBeasts").AddComponent<KakuzuBeastsFx>();
        fx.Init(pawn, duration);
        Active[pawn] = fx;
        // The sound plays only when a new instance is created, not when Begin just extends one.
        Fx.PlaySound(sound, pawn.transform.position);
    }

    public static void End(Pawn pawn)
    {
        if (pawn != null && Active.TryGetValue(pawn, out KakuzuBeastsFx? fx) && fx != null)
        {
            fx.StartEnding();
        }
    }

    // `index` picks which beast (0 fire, 1 wind) turns and opens its jaws. Returns where
    // the jaws are right now, so the projectile can leave from in front of the beast that
    // fired it instead of dead-centre in its head.
    public static Vector3 Blast(Pawn pawn, int index, Vector3 target)
    {
        // With a live, non-ending beast, it turns to the target for 0.8 s, opens its jaws fully,
        // and the return is 0.32 × scale in front of its Pos. A beast at (0,2,0) aiming at
        // (0,2,10) with scale 1 yields (0,2,0.32).
        if (pawn != null && Active.TryGetValue(pawn, out KakuzuBeastsFx? fx) && fx != null && !fx.ending && fx.beasts[index] != null && fx.beasts[index]!.Root != null)
        {
            Beast beast = fx.beasts[index]!;
            beast.Look = target;
            beast.LookUntil = Time.time + 0.8f;
            beast.Open = 1f;
            Vector3 aim = target - beast.Pos;
            float scale = fx.Scale;
            return beast.Pos + (aim.sqrMagnitude > 0.0001f ? aim.normalized : Vector3.forward) * 0.32f * scale;
        }
        if (pawn == null)
        {
            return target;
        }
        // Fallback without a live beast: the resting slot position plus a fixed 0.3 offset toward
        // the target, not scaled. A null pawn returns the target itself.
        Vector3 slot = KakuzuBeastSlots.Slot(pawn, index);
        Vector3 direction = target - slot;
        return slot + (direction.sqrMagnitude > 0.0001f ? direction.normalized : Vector3.forward) * 0.3f;
    }

    public static void Breath(Vector3 at, Vector3 dir, bool fire)
    {
        if (Fx.LineMaterial == null)
        {
            return;
        }
        // A one-shot burst, independent of any instance. The holder is destroyed after 1 s.
        GameObject holder = new("MOD_KakuzuBreath");
        holder.transform.position = at;
        ParticleSystem ps = Fx.NewParticles(holder.transform, "breath", 60, fire ? -0.15f : 0f);
        Vector3 forward = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector3.forward;
        for (int i = 0; i < 18; i++)
        {
            Vector3 vel = (forward + UnityEngine.Random.insideUnitSphere * 0.45f).normalized * UnityEngine.Random.Range(1.5f, 4f);
            Color color = fire
                ? Color.Lerp(Fx.FireCore, UnityEngine.Random.value < 0.4f ? Fx.FireDeep : Fx.FireGlow, UnityEngine.Random.value)
                : Fx.KakuzuWind;
            Fx.Emit(ps, at + UnityEngine.Random.insideUnitSphere * 0.08f, vel, UnityEngine.Random.Range(0.12f, 0.28f), UnityEngine.Random.Range(0.18f, 0.4f), color);
        }
        UnityEngine.Object.Destroy(holder, 1f);
    }

    /// <summary>
    /// Clamped to 0.3–3 so extreme pawn scales keep the beasts readable. It is 1 once the pawn is
    /// gone.
    /// </summary>
    private float Scale => pawn != null ? Mathf.Clamp(pawn.transform.lossyScale.y, 0.3f, 3f) : 1f;

    private Material Mat(Color c, float glow)
    {
        Material m = Fx.Solid(c, glow, false);
        materials.Add(m);
        return m;
    }

    private void Init(Pawn pawn, float duration)
    {
        this.pawn = pawn;
        until = Time.time + duration;
        Material thread = Mat(Fx.KakuzuThread, 0.02f);
        Material lump = Mat(new Color(0.07f, 0.06f, 0.055f, 1f), 0.02f);
        Material mask = Mat(Fx.KakuzuMask, 0.12f);
        Fx.SetSmoothness(mask, 0.35f);
        Material hole = Mat(new Color(0.02f, 0.015f, 0.015f, 1f), 0f);
        // Both beasts share these four materials. Each gets its own band material inside Build.
        for (int i = 0; i < 2; i++)
        {
            beasts[i] = Build(i, thread, lump, mask, hole);
        }
        if (Fx.LineMaterial != null)
        {
            motes = Fx.NewParticles(transform, "motes", 160, -0.05f);
        }
    }

    private KakuzuBeastsFx.Beast Build(int index, Material threadMat, Material lumpMat, Material maskMat, Material holeMat)
    {
        Beast beast = new();
        beast.Root = new GameObject(index == 0 ? "fire beast" : "wind beast").transform;
        beast.Root.SetParent(transform, false);
        Fx.Part(beast.Root, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.46f, Vector3.zero, threadMat);
        // A fixed seed per beast (77 and 108) gives every cast identical lump placement. The loops
        // use UnityEngine.Random and vary.
        System.Random seed = new(77 + index * 31);
        for (int i = 0; i < 6; i++)
        {
            Vector3 dir = new(
                (float)seed.NextDouble() - 0.5f,
                (float)seed.NextDouble() - 0.5f,
                (float)seed.NextDouble() - 0.8f);
            dir.Normalize();
            float r = 0.2f + 0.12f * (float)seed.NextDouble();
            Fx.Part(beast.Root, PrimitiveType.Sphere, dir * 0.19f, new Vector3(r, r * 0.8f, r * 1.1f), new Vector3(0f, (float)seed.NextDouble() * 360f, 0f), lumpMat);
        }
        beast.Mask = new GameObject("mask").transform;
        beast.Mask.SetParent(beast.Root, false);
        Fx.Part(beast.Mask, PrimitiveType.Sphere, new Vector3(0f, 0.02f, 0.2f), new Vector3(0.4f, 0.48f, 0.14f), Vector3.zero, maskMat);
        for (int side = -1; side <= 1; side += 2)
        {
            Fx.Part(beast.Mask, PrimitiveType.Sphere, new Vector3(side * 0.085f, 0.07f, 0.262f), new Vector3(0.075f, 0.055f, 0.03f), Vector3.zero, holeMat);
        }
        // The mouth transform is kept so LateUpdate can stretch its height with Open.
        beast.Mouth = Fx.Part(beast.Mask, PrimitiveType.Cube, new Vector3(0f, -0.1f, 0.262f), new Vector3(0.15f, 0.025f, 0.02f), Vector3.zero, holeMat).transform;
        Material band = Mat(index == 0 ? Fx.KakuzuFireBand : Fx.KakuzuWindBand, 0.35f);
        Fx.Part(beast.Mask, PrimitiveType.Cube, new Vector3(0f, 0.165f, 0.245f), new Vector3(0.28f, 0.035f, 0.02f), Vector3.zero, band);
        for (int side = -1; side <= 1; side += 2)
        {
            Fx.Part(beast.Mask, PrimitiveType.Cube, new Vector3(side * 0.15f, -0.02f, 0.235f), new Vector3(0.025f, 0.12f, 0.02f), new Vector3(0f, 0f, side * 12f), band);
        }
        // Without a line material these lists stay empty, and the draw loops in LateUpdate do
        // nothing.
        if (Fx.LineMaterial != null)
        {
            for (int i = 0; i < 6; i++)
            {
                LineRenderer loop = Fx.NewLine(transform, "loop");
                loop.loop = true;
                loop.positionCount = LoopPoints;
                loop.numCornerVertices = 1;
                beast.Loops.Add(loop);
                // Each ring gets a random tilt, radius and spin rate in degrees per second, used
                // by DrawLoop.
                beast.Axes.Add(UnityEngine.Random.onUnitSphere);
                beast.Radii.Add(UnityEngine.Random.Range(0.25f, 0.34f));
                beast.Spins.Add(UnityEngine.Random.Range(-90f, 90f));
            }
            for (int k = 0; k < 3; k++)
            {
                LineRenderer tether = Fx.NewLine(transform, "tether");
                tether.positionCount = TetherPoints;
                tether.numCornerVertices = 1;
                beast.Tethers.Add(tether);
            }
        }
        if (index == 0)
        {
            beast.Glow = Fx.AddLight(beast.Root.gameObject, new Color(1f, 0.5f, 0.15f), 3f);
            beast.Glow.intensity = 0.6f;
        }
        return beast;
    }

    private void StartEnding()
    {
        if (ending)
        {
            return;
        }
        ending = true;
        // Idempotent, so repeated End calls do not restart the fade timer.
        endT = 0f;
    }

    private void LateUpdate()
    {
        // Runs in LateUpdate, after Unity's animation update, so the bone positions read here are
        // this frame's pose.
        float dt = Time.deltaTime;
        t += dt;
        if (!ending)
        {
            if (pawn == null || pawn.IsDead || Time.time >= until)
            {
                StartEnding();
            }
        }
        if (pawn == null)
        {
            // A vanished pawn destroys the object at once, with no fade or poof.
            UnityEngine.Object.Destroy(gameObject);
            return;
        }
        float size = Scale;
        Vector3 facing = DomainHelpers.Flat(pawn.transform.forward);
        if (facing.sqrMagnitude < 0.0001f)
        {
            facing = Vector3.forward;
        }
        facing.Normalize();
        Vector3 chest = Bones.Position(pawn, HumanBodyBones.UpperChest) - facing * 0.15f * size;
        // The transition swells them out of the thread instead of snapping them in.
        float grow = Mathf.Clamp01(t / 0.75f);
        // Ease-out growth reaching 1 at 0.75 s. At t 0.375 the raw 0.5 becomes 0.75.
        grow = 1f - (1f - grow) * (1f - grow);
        float show = 1f;
        if (ending)
        {
            endT += dt;
            show = Mathf.Clamp01(1f - endT / 0.35f);
            if (!poofed && endT >= 0.3f)
            {
                poofed = true;
                foreach (Beast? goneBeast in beasts)
                {
                    // The smoke blast is the fallback when GamePoof returns false.
                    if (goneBeast != null && goneBeast.Root != null && !Fx.GamePoof(goneBeast.Pos, 0.5f))
                    {
                        Fx.SmokeBlast(goneBeast.Pos, 0.6f);
                    }
                }
            }
            if (endT > 0.5f)
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }
        }
        Vector3 looking = Bones.Facing(pawn);
        for (int b = 0; b < 2; b++)
        {
            Beast? beast = beasts[b];
            if (beast == null || beast.Root == null)
            {
                continue;
            }
            // Each beast bobs by ±0.06 × size, with a per-beast phase offset so the two don't move
            // in step.
            Vector3 target = KakuzuBeastSlots.Slot(pawn, b) + Vector3.up * Mathf.Sin(t * 2.1f + b * 1.7f) * 0.06f * size;
            Vector3 start = Vector3.Lerp(chest, target, grow);
            if (!placed)
            {
                beast.Pos = chest;
            }
            // While growing, the beast follows the chest-to-slot lerp exactly. After that it eases
            // toward the slot: at 60 fps about 21% of the gap closes per frame.
            beast.Pos = grow < 1f ? start : Vector3.Lerp(beast.Pos, start, 1f - Mathf.Exp(-dt * 14f));
            beast.Root.position = beast.Pos;
            // The body fattens from a single thread, so the bulge shrinks with the grow too.
            float scale = size * Mathf.Lerp(0.25f, 1f, grow) * show;
            // Kept above zero while fading out through show.
            beast.Root.localScale = Vector3.one * Mathf.Max(0.001f, scale);
            // Faces the blast target until LookUntil, otherwise where the pawn faces. A zero
            // vector falls back to the flat facing.
            Vector3 want = Time.time < beast.LookUntil ? beast.Look - beast.Pos : looking;
            if (want.sqrMagnitude < 0.0001f)
            {
                want = facing;
            }
            beast.Facing = Quaternion.Slerp(beast.Facing, Quaternion.LookRotation(want.normalized), 1f - Mathf.Exp(-dt * 10f));
            beast.Root.rotation = beast.Facing;
            // Jaws close at 2.5 per second, so a full blast shuts in 0.4 s. Mouth height runs from
            // 0.025 to 0.105 and glow from 0.5 to 3.0.
            beast.Open = Mathf.MoveTowards(beast.Open, 0f, dt * 2.5f);
            if (beast.Mouth != null)
            {
                beast.Mouth.localScale = new Vector3(0.15f, 0.025f + 0.08f * beast.Open, 0.02f);
            }
            if (beast.Glow != null)
            {
                beast.Glow.intensity = (0.5f + 2.5f * beast.Open) * show;
            }
            for (int i = 0; i < beast.Loops.Count; i++)
            {
                DrawLoop(beast, i, scale);
            }
            for (int k = 0; k < beast.Tethers.Count; k++)
            {
                // Threads get grow × show as their visibility, so they thicken in and fade out
                // with the beast.
                DrawTether(beast.Tethers[k], chest, beast.Pos, k, b, size, grow * show);
            }
            // About six motes per second per beast on average (a chance of dt × 6 each frame), and
            // none once ending.
            if (motes != null && !ending && UnityEngine.Random.value < dt * 6f)
            {
                Vector3 at = beast.Pos + beast.Facing * new Vector3(0f, -0.1f, 0.3f) * scale;
                if (b == 0)
                {
                    Fx.Emit(motes, at, Vector3.up * 0.5f + UnityEngine.Random.insideUnitSphere * 0.2f, UnityEngine.Random.Range(0.03f, 0.07f), UnityEngine.Random.Range(0.3f, 0.6f), Fx.FireGlow);
                }
                else
                {
                    Fx.Emit(motes, at, UnityEngine.Random.insideUnitSphere * 0.4f, UnityEngine.Random.Range(0.06f, 0.12f), UnityEngine.Random.Range(0.3f, 0.6f), Fx.KakuzuWind);
                }
            }
        }
        placed = true;
    }

    private void DrawLoop(Beast beast, int l, float size)
    {
        LineRenderer? line = beast.Loops[l];
        if (line == null)
        {
            return;
        }
        // The ring's normal precesses about world up at Spins degrees per second. U and v form the
        // ring plane, with world right as the reference when the normal is vertical.
        Vector3 n = Quaternion.AngleAxis(t * beast.Spins[l], Vector3.up) * beast.Axes[l];
        Vector3 u = Vector3.Cross(n, Vector3.up);
        if (u.sqrMagnitude < 0.0001f)
        {
            u = Vector3.Cross(n, Vector3.right);
        }
        u.Normalize();
        Vector3 v = Vector3.Cross(n, u).normalized;
        float radius = beast.Radii[l] * size;
        for (int i = 0; i < LoopPoints; i++)
        {
            float angle = i / (float)LoopPoints * Mathf.PI * 2f;
            // A three-lobed 12% radius ripple that travels around the ring over time.
            float wobble = 1f + 0.12f * Mathf.Sin(angle * 3f + t * 2f + l);
            line.SetPosition(i, beast.Pos + (u * Mathf.Cos(angle) + v * Mathf.Sin(angle)) * radius * wobble);
        }
        Fx.SetLine(line, Fx.KakuzuThread, 1f, 0.018f * Mathf.Max(0.2f, size));
    }

    private void DrawTether(LineRenderer? lr, Vector3 from, Vector3 to, int k, int beast, float s, float show)
    {
        if (lr == null)
        {
            return;
        }
        // Disabled instead of drawn at near-zero width.
        if (show <= 0.01f)
        {
            lr.enabled = false;
            return;
        }
        lr.enabled = true;
        Vector3 axis = to - from;
        // Sideways direction perpendicular to both up and the thread. It falls back to world right
        // when the thread is vertical.
        Vector3 u = Vector3.Cross(Vector3.up, axis.sqrMagnitude > 0.0001f ? axis.normalized : Vector3.forward);
        if (u.sqrMagnitude < 0.0001f)
        {
            u = Vector3.right;
        }
        u.Normalize();
        for (int p = 0; p < TetherPoints; p++)
        {
            // Runs from 0 to 1 inclusive. Bow is 0 at both ends, so endpoints stay pinned to chest
            // and beast, and the sag of 0.1 × s peaks midway. (k − 1) spreads the three threads at
            // −0.05, 0 and +0.05.
            float f = p / (TetherPoints - 1f);
            float bow = Mathf.Sin(f * Mathf.PI);
            Vector3 pos = from + axis * f
                + Vector3.down * 0.1f * s * bow
                + u * Mathf.Sin(f * 5f + t * 3f + k * 2f + beast) * 0.04f * s * bow
                + u * (k - 1) * 0.05f * s * bow;
            lr.SetPosition(p, pos);
        }
        Fx.SetLine(lr, Fx.KakuzuThread, show, 0.016f * s);
    }

    private void OnDestroy()
    {
        // Removes the map entry only if it still points here. A replacement instance may already
        // own it.
        if (pawn != null && Active.TryGetValue(pawn, out KakuzuBeastsFx? cur) && cur == this)
        {
            Active.Remove(pawn);
        }
        foreach (Material m in materials)
        {
            if (m != null)
            {
                UnityEngine.Object.Destroy(m);
            }
        }
    }
}
