/*
 * Two client-side wood effects. YamatoWoodCloneFx is kept in a static map keyed by a network id,
 * so only one runs per id. Each frame it looks for that id among the client's spawned objects.
 * Once it finds the Pawn, it applies the coat and sprig once and re-dresses every half second.
 * LateUpdate sinks the animator model below its start and eases it back up over the rise time, and
 * OnDestroy restores the position and reverts the coat. YamatoSplinterFx builds its pieces and
 * particles in Init, moves them under gravity onto a floor height found once, and destroys itself
 * after 1.6 seconds.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;
using URandom = UnityEngine.Random;

namespace JujutsuWand
{
    /// <summary>A wood clone: the pawn's model rises out of the ground in a coat of wood, with a sprig on its head and chips falling off it.</summary>
    [DefaultExecutionOrder(10000)]
    internal class YamatoWoodCloneFx : MonoBehaviour
    {
        /// <summary>
        /// Maps a network id to its running clone effect. Init replaces the entry, Forget destroys
        /// it, and OnDestroy removes it only while it still points at that instance.
        /// </summary>
        private static readonly Dictionary<uint, YamatoWoodCloneFx> Active = new Dictionary<uint, YamatoWoodCloneFx>();

        private uint id;
        private float duration;
        private float rise;
        private float t;
        private Pawn pawn;
        private Transform model;
        private Vector3 modelStart;
        private bool applied;
        private bool sawPawn;
        private bool coated;
        private float nextDress;
        private Transform sprig;
        private ParticleSystem chips;

        /// <summary>
        /// Destroys the object of the effect registered for the id, if any; that object's OnDestroy
        /// then clears the map entry.
        /// </summary>
        public static void Forget(uint id)
        {
            YamatoWoodCloneFx fx;
            if (Active.TryGetValue(id, out fx) && fx != null) Destroy(fx.gameObject);
        }

        public void Init(uint id, float duration, float rise)
        {
            this.id = id;
            // Duration is kept within 1 to 600 seconds (0.5 becomes 1), and rise is at least 0.05
            // so the t / rise division in LateUpdate has a positive divisor.
            this.duration = Mathf.Clamp(duration, 1f, 600f);
            this.rise = Mathf.Max(0.05f, rise);
            YamatoWoodCloneFx old;
            // A second Init for the same id destroys the earlier effect's object before this one
            // takes the slot.
            if (Active.TryGetValue(id, out old) && old != null && old != this) Destroy(old.gameObject);
            Active[id] = this;
            // Chips are created only when Fx.LineMaterial is non-null; otherwise chips stays null
            // and Update skips emission.
            if (Fx.LineMaterial != null) chips = Fx.NewParticles(transform, "chips", 120, 0.4f);
        }

        private void Update()
        {
            t += Time.deltaTime;
            // Hard cap: a 10 s clone is removed at 12 s, whether or not the pawn is still there.
            if (t > duration + 2f) { Destroy(gameObject); return; }

            NetworkIdentity net;
            // The lookup repeats every frame until a Pawn is found, then the cached reference is
            // kept.
            if (pawn == null && NetworkClient.spawned.TryGetValue(id, out net) && net != null) pawn = net.GetComponent<Pawn>();
            if (pawn == null)
            {
                // The effect ends if a pawn it had seen is gone, or if none appeared within the
                // first 3 seconds.
                if (sawPawn || t > 3f) Destroy(gameObject);
                return;
            }
            sawPawn = true;

            if (!applied) Apply();
            // Dress reruns every 0.5 s, so a coat, name tag or light that was switched back gets
            // redone.
            if (Time.time >= nextDress) { nextDress = Time.time + 0.5f; Dress(); }

            // The pawn's vertical scale, clamped to 0.2–3, sizes the sprig and the chip offsets.
            float kx = Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f);
            if (sprig != null)
            {
                sprig.position = Bones.Position(pawn, HumanBodyBones.Head) + Vector3.up * 0.16f * kx;
                // The sprig follows the pawn's yaw and sways ±6 degrees about its roll axis.
                sprig.rotation = Quaternion.Euler(0f, pawn.transform.eulerAngles.y, Mathf.Sin(t * 2f) * 6f);
                sprig.localScale = Vector3.one * kx;
            }
            // The per-frame chance is deltaTime × 1.5, giving about 1.5 chips a second on average
            // at any frame rate.
            if (chips != null && URandom.value < Time.deltaTime * 1.5f)
            {
                Fx.Emit(chips,
                    pawn.transform.position + Vector3.up * URandom.Range(0.3f, 1.6f) * kx + URandom.insideUnitSphere * 0.25f * kx,
                    URandom.insideUnitSphere * 0.3f, URandom.Range(0.04f, 0.08f) * kx, URandom.Range(0.6f, 1f),
                    URandom.value < 0.5f ? Fx.YamatoChip : Fx.YamatoLeafGreen);
            }
        }

        private void LateUpdate()
        {
            if (pawn == null || model == null || model.parent == null || t > rise + 0.5f) return; // animation owns the pose once it has grown
            // Ease-out: with rise 1 s and t 0.5, p is 0.5 and eased is 0.75, so a scale-1 pawn
            // sits 1.9 × 0.25 = 0.475 m down; at p = 1 the sink is 0.
            float p = Mathf.Clamp01(t / rise);
            float eased = 1f - (1f - p) * (1f - p);
            float sink = 1.9f * Mathf.Max(0.2f, pawn.transform.lossyScale.y) * (1f - eased);
            // The world-space drop is converted into the parent's space and added to the start
            // position captured in Apply, so the offset never accumulates from frame to frame.
            model.localPosition = modelStart + model.parent.InverseTransformVector(Vector3.down * sink);
        }

        private void Apply()
        {
            // Set first, so a failure below does not make Update call Apply again every frame.
            applied = true;
            try
            {
                // A model is taken only when the animator transform differs from the pawn's own
                // transform; otherwise model stays null and LateUpdate does nothing.
                if (pawn.View != null && pawn.View.AnimatorTransform != null && pawn.View.AnimatorTransform != pawn.transform)
                {
                    model = pawn.View.AnimatorTransform;
                    modelStart = model.localPosition;
                }
            }
            catch (Exception) { model = null; }

            if (Fx.LineMaterial != null)
            {
                // The sprig is a child of this effect object, not the pawn; Update places it above
                // the head bone each frame.
                sprig = new GameObject("sprig").transform;
                sprig.SetParent(transform, false);
                Fx.Bone(sprig, Vector3.zero, new Vector3(0.02f, 0.14f, 0f), 0.02f, YamatoWood.Bark);
                Fx.Part(sprig, PrimitiveType.Sphere, new Vector3(0.06f, 0.15f, 0f), new Vector3(0.1f, 0.04f, 0.06f), new Vector3(0f, 0f, -25f), YamatoWood.Leaves);
                Fx.Part(sprig, PrimitiveType.Sphere, new Vector3(-0.04f, 0.13f, 0.02f), new Vector3(0.09f, 0.035f, 0.05f), new Vector3(0f, 30f, 25f), YamatoWood.Leaves);
                Fx.Part(sprig, PrimitiveType.Sphere, new Vector3(0.01f, 0.18f, -0.03f), new Vector3(0.07f, 0.03f, 0.05f), new Vector3(15f, 60f, 0f), YamatoWood.Leaves);
            }
            Dress();
        }

        // Puts the wood coat on (again, if something took it off) and hides the name tag and the follow light.
        private void Dress()
        {
            try
            {
                // The override is set only when WearingCoat reports it is off, so it is not
                // stacked; coated records that OnDestroy must revert it.
                if (pawn.PawnMaterial != null && !WearingCoat())
                {
                    pawn.PawnMaterial.SetOverrideMaterial(YamatoWood.Coat);
                    coated = true;
                }
            }
            catch (Exception) { }
            try
            {
                TMPro.TMP_Text name = pawn.View != null ? pawn.View.PlayerNameText : null;
                // The name tag and the follower's light are only switched off when active, so
                // repeated Dress calls change nothing once they are hidden.
                if (name != null && name.gameObject.activeSelf) name.gameObject.SetActive(false);
                PawnAIFollower keeper = pawn.GetComponent<PawnAIFollower>();
                if (keeper != null && keeper.followLight != null && keeper.followLight.gameObject.activeSelf) keeper.followLight.gameObject.SetActive(false);
            }
            catch (Exception) { }
        }

        // True if that coat is already worn - it cannot be worn twice at once.
        private bool WearingCoat()
        {
            // Before the first coating nothing is worn. After that, the first setup with a
            // renderer decides by comparing that renderer's shared material to the coat. A null
            // array, no renderer at all, or an exception each count as worn.
            if (!coated) return false;
            try
            {
                PawnMaterial.RendererMaterialSetup[] setups = pawn.PawnMaterial.rendererSetups;
                if (setups == null) return true;
                foreach (PawnMaterial.RendererMaterialSetup setup in setups)
                {
                    Renderer r = setup != null ? setup.targetRenderer : null;
                    if (r != null) return r.sharedMaterial == YamatoWood.Coat;
                }
            }
            catch (Exception) { }
            return true; // worn but unreadable? answer with the safe option
        }

        private void OnDestroy()
        {
            YamatoWoodCloneFx cur;
            // Only the owner of the id clears it, so an effect replaced in Init does not evict its
            // successor.
            if (Active.TryGetValue(id, out cur) && cur == this) Active.Remove(id);
            try
            {
                // The model's start position is restored even if the rise was cut short.
                if (model != null) model.localPosition = modelStart;
                if (coated && pawn != null && pawn.PawnMaterial != null) pawn.PawnMaterial.RevertOverrideMaterial(YamatoWood.Coat);
            }
            catch (Exception) { }
        }
    }

    /// <summary>Splinters of wood thrown out from a point; they fall, come to rest on the ground and shrink away.</summary>
    internal class YamatoSplinterFx : MonoBehaviour
    {
        /// <summary>
        /// Per-splinter state: velocity in m/s, spin in degrees per second, and whether the piece
        /// has touched the floor.
        /// </summary>
        private class Piece { public Transform T; public Vector3 V; public Vector3 Spin; public bool Landed; }
        private readonly List<Piece> pieces = new List<Piece>();
        private float floorY;
        private float t;
        private const float Life = 1.6f;

        public void Init(Vector3 at, Vector3 dir, int count, float size)
        {
            transform.position = at;
            // The floor height is sampled once from just above the spawn point, and every piece
            // lands on that one flat height.
            floorY = Combat.GroundBelow(at + Vector3.up * 0.3f, null, 5f).y;
            // A near-zero direction falls back to straight up.
            Vector3 d = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector3.up;
            size = Mathf.Clamp(size, 0.2f, 3f);
            // Size is limited to 0.2–3 and count to 1–40 pieces.
            count = Mathf.Clamp(count, 1, 40);
            for (int i = 0; i < count; i++)
            {
                float half = URandom.Range(0.12f, 0.38f) * size;
                GameObject piece = Fx.Part(transform, PrimitiveType.Cube, Vector3.zero,
                    new Vector3(0.04f * size, 0.04f * size, half), URandom.insideUnitSphere * 180f, YamatoWood.Bark);
                piece.transform.position = at + URandom.insideUnitSphere * 0.25f * size;
                pieces.Add(new Piece
                {
                    T = piece.transform,
                    V = (URandom.insideUnitSphere * 2.6f + d * URandom.Range(1.5f, 3.5f) + Vector3.up * URandom.Range(0.5f, 2f))
                        * Mathf.Sqrt(size),
                    Spin = URandom.insideUnitSphere * 720f
                });
            }

            ParticleSystem bits = Fx.NewParticles(transform, "bits", 80, 0.3f);
            // One loose chip or leaf particle is thrown per splinter.
            for (int i = 0; i < count; i++)
            {
                Fx.Emit(bits, at + URandom.insideUnitSphere * 0.2f * size, URandom.insideUnitSphere * 2f + d,
                    URandom.Range(0.05f, 0.12f) * size, URandom.Range(0.5f, 1f),
                    URandom.value < 0.6f ? Fx.YamatoChip : Fx.YamatoLeafGreen);
            }
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            if (t >= Life) { Destroy(gameObject); return; }
            // In the last 0.5 s, each frame multiplies the scale by 1 − dt/0.5 (about 0.967 at 60
            // fps), so pieces dwindle before the object is destroyed.
            float shrink = t > Life - 0.5f ? Mathf.Max(0.01f, 1f - dt / 0.5f) : 1f;
            foreach (Piece p in pieces)
            {
                if (p.T == null) continue;
                if (!p.Landed)
                {
                    p.V += Vector3.down * 14f * dt;
                    Vector3 next = p.T.position + p.V * dt;
                    // Landing counts only while moving down. A landed piece stops moving and
                    // spinning but still shrinks.
                    if (next.y <= floorY + 0.03f && p.V.y < 0f)
                    {
                        next.y = floorY + 0.03f;
                        p.Landed = true;
                    }
                    p.T.position = next;
                    p.T.Rotate(p.Spin * dt, Space.World);
                }
                if (shrink < 1f) p.T.localScale *= shrink;
            }
        }
    }
}
