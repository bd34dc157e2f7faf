/*
 * Visual state for Zetsu's spells. ZetsuShared lazily creates a persistent leaf particle field and
 * cached materials. ZetsuMayflyFx keeps one instance per pawn and subscribes once to round start
 * and end, which tear every instance down. Its Begin sets up walk-through, vines and an owner-only
 * leaf ring. Its Update refreshes the walk-through, re-hides tags and animates the ring until
 * expiry, and its OnDestroy undoes each piece. ZetsuBudFx poses six petals from a 0–1 progress
 * over 1.1 seconds, then destroys its own materials.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Mirror;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>A shared leaf particle field and shared materials for Zetsu's effects.</summary>
    internal static class ZetsuShared
    {
        /// <summary>
        /// Created lazily and kept across scene loads so the shared particle system survives scene
        /// changes.
        /// </summary>
        private static GameObject holder;
        private static ParticleSystem leaves;
        private static Material skin;
        private static Material vein;
        private static Material leaf;
        private static Material eye;

        private static Transform Holder
        {
            get
            {
                // Unity's null test is also true after the holder is destroyed, so it is rebuilt.
                if (holder == null)
                {
                    holder = new GameObject("MOD_ZetsuShared");
                    Object.DontDestroyOnLoad(holder);
                }
                return holder.transform;
            }
        }

        public static ParticleSystem Leaves
        {
            get
            {
                // Returns null until Fx.LineMaterial exists, and retries on each get; callers must
                // handle a null result.
                if (leaves == null && Fx.LineMaterial != null)
                    leaves = Fx.NewParticles(Holder, "leaves", 900, 0.35f);
                return leaves;
            }
        }

        // Created once on first use and kept hidden across scene loads.
        private static Material Keep(ref Material m, Color c, float glow)
        {
            // If Fx.Solid returns null, nothing is cached and the next get tries again.
            if (m == null) { m = Fx.Solid(c, glow, false); if (m != null) m.hideFlags = HideFlags.HideAndDontSave; }
            return m;
        }
        public static Material Skin { get { return Keep(ref skin, Fx.ZetsuPale, 0.15f); } }
        public static Material Vein { get { return Keep(ref vein, new Color(0.6f, 0.75f, 0.5f, 1f), 0.1f); } }
        public static Material Leaf { get { return Keep(ref leaf, Fx.ZetsuLeaf, 0.1f); } }
        public static Material Eye { get { return Keep(ref eye, new Color(0.55f, 1f, 0.5f, 1f), 0.9f); } }
    }

    /// <summary>
    /// Zetsu's mayfly: walk-through on loan from Obito, a vine trail, hidden name tags
    /// and follow lights, and for the owner a ring of leaves at their feet. Everything
    /// ends when a round starts or ends.
    /// </summary>
    internal class ZetsuMayflyFx : MonoBehaviour
    {
        private static readonly Dictionary<Pawn, ZetsuMayflyFx> Active = new Dictionary<Pawn, ZetsuMayflyFx>();
        /// <summary>
        /// Ensures the round events are subscribed only once.
        /// </summary>
        private static bool hooked;

        private Pawn pawn;
        private float until;
        private ObitoWalkThrough through;
        private float nextThrough;
        private LineRenderer ring;
        private ParticleSystem bits;
        private float t;
        private float nextName;
        private ZetsuVineTrail vines;
        private bool nameHidden;
        private bool lightHidden;
        private GameObject followLight;

        public static void Begin(Pawn pawn, float seconds)
        {
            if (!hooked)
            {
                hooked = true;
                RoundEvents.Started += EndAll;
                RoundEvents.Ended += EndAll;
            }
            ZetsuMayflyFx old;
            // Replaces a running instance. Destroy is deferred, so the old OnDestroy runs after
            // Active[pawn] already holds the new one; the cur == this guard keeps it from removing
            // the new entry.
            if (Active.TryGetValue(pawn, out old) && old != null) Destroy(old.gameObject);

            var fx = new GameObject("MOD_ZetsuMayfly").AddComponent<ZetsuMayflyFx>();
            fx.pawn = pawn;
            // Lasts one second beyond the spell's duration.
            fx.until = Time.time + seconds + 1f;
            Active[pawn] = fx;

            // If building the walk-through fails, it is logged and through stays null, so Update
            // and OnDestroy skip it.
            try { fx.through = new ObitoWalkThrough(pawn); }
            catch (System.Exception e) { Plugin.Log.LogWarning("Mayfly: couldn't let you pass through things: " + e.Message); }

            if (Fx.LineMaterial != null)
                fx.vines = new GameObject("MOD_ZetsuVines").AddComponent<ZetsuVineTrail>().Init(pawn);

            // Only the owner gets the ring of leaves at their feet.
            if (pawn.isLocalPlayer && Fx.LineMaterial != null)
            {
                fx.ring = Fx.NewLine(fx.transform, "ring");
                fx.ring.sharedMaterial = Fx.SoftLine;
                fx.ring.loop = true;
                fx.ring.positionCount = 24;
                fx.bits = Fx.NewParticles(fx.transform, "bits", 120, 0.2f);
            }
        }

        public static void End(Pawn pawn)
        {
            ZetsuMayflyFx fx;
            // No-op if the pawn has no running effect.
            if (pawn != null && Active.TryGetValue(pawn, out fx) && fx != null) Destroy(fx.gameObject);
        }

        private static void EndAll()
        {
            // OnDestroy removes entries from the dictionary, so walk a copy.
            foreach (var fx in new List<ZetsuMayflyFx>(Active.Values))
                if (fx != null) Destroy(fx.gameObject);
        }

        private void Update()
        {
            t += Time.deltaTime;
            // Same end conditions as the other effects: missing or dead pawn, or time up.
            if (pawn == null || pawn.IsDead || Time.time >= until) { Destroy(gameObject); return; }
            if (through != null && Time.time >= nextThrough)
            {
                // The walk-through is refreshed once per second.
                nextThrough = Time.time + 1f;
                through.Refresh();
            }
            // Re-checked every 0.5 seconds, so a tag shown again while the effect runs gets hidden
            // again.
            if (Time.time >= nextName) { nextName = Time.time + 0.5f; HideTags(); }
            if (ring != null)
            {
                var at = pawn.transform.position + Vector3.up * 0.05f;
                // The ring's radius pulses between 0.55 and 0.65.
                Fx.Circle(ring, at, Vector3.right, Vector3.forward, 0.6f + Mathf.Sin(t * 6f) * 0.05f);
                Fx.SetLine(ring, Fx.ZetsuLeaf, 0.7f, 0.08f);
                // A 25 % chance per frame of a rising leaf bit.
                if (Random.value < 0.25f)
                    Fx.Emit(bits, at + new Vector3(Random.Range(-0.5f, 0.5f), 0f, Random.Range(-0.5f, 0.5f)),
                        Vector3.up * Random.Range(0.3f, 0.8f), Random.Range(0.05f, 0.1f),
                        Random.Range(0.3f, 0.6f), Fx.ZetsuLeaf);
            }
        }

        // On other players' screens the name tag and follow light are hidden while
        // this lasts, and restored afterwards.
        private void HideTags()
        {
            // The local player's own tag is left alone; only remote pawns are hidden on this
            // client.
            if (pawn == null || pawn.isLocalPlayer) return;
            try
            {
                var txt = pawn.View != null ? pawn.View.PlayerNameText : null;
                // nameHidden is set only when this code switched the tag off, so a tag that was
                // already hidden isn't turned on at the end.
                if (txt != null && txt.gameObject.activeSelf) { txt.gameObject.SetActive(false); nameHidden = true; }
                var ai = pawn.GetComponent<PawnAIFollower>();
                if (ai != null && ai.followLight != null && ai.followLight.gameObject.activeSelf)
                { followLight = ai.followLight.gameObject; followLight.SetActive(false); lightHidden = true; }
            }
            catch (System.Exception) { }
        }

        private void OnDestroy()
        {
            // Undoes the vines, the walk-through, then the hidden tag and light.
            if (vines != null) vines.Stop();
            if (through != null) through.Restore();
            try
            {
                if (nameHidden && pawn != null && pawn.View != null && pawn.View.PlayerNameText != null)
                    pawn.View.PlayerNameText.gameObject.SetActive(true);
                if (lightHidden && followLight != null) followLight.SetActive(true);
            }
            catch (System.Exception) { }
            ZetsuMayflyFx cur;
            // Removes the registry entry only if it still belongs to this instance.
            if (pawn != null && Active.TryGetValue(pawn, out cur) && cur == this) Active.Remove(pawn);
        }
    }

    /// <summary>A bud of petals opening outwards, or closing back up.</summary>
    internal class ZetsuBudFx : MonoBehaviour
    {
        /// <summary>
        /// Hinge transforms; rotating a hinge swings the petal hanging from it.
        /// </summary>
        private readonly List<Transform> petals = new List<Transform>();
        private readonly List<Material> mats = new List<Material>();
        private bool opening;
        private float t;

        public void Init(Vector3 at, bool opening)
        {
            this.opening = opening;
            transform.position = at;
            // Index 0 is skin and 1 is leaf, and Pose relies on that order.
            var skin = Fx.Tinted(Fx.ZetsuPale);
            var leaf = Fx.Tinted(Fx.ZetsuLeaf);
            mats.Add(skin);
            mats.Add(leaf);
            for (var i = 0; i < 6; i++)
            {
                var hinge = new GameObject("petal").transform;
                hinge.SetParent(transform, false);
                // Six hinges spaced 60° apart around the vertical.
                hinge.localRotation = Quaternion.Euler(0f, i * 60f, 0f);
                // A flattened sphere offset up and out so it pivots from its base; skin and leaf
                // petals alternate.
                Fx.Part(hinge, PrimitiveType.Sphere, new Vector3(0f, 0.45f, 0.18f),
                    new Vector3(0.35f, 0.9f, 0.08f), Vector3.zero, i % 2 == 0 ? skin : leaf);
                petals.Add(hinge);
            }
            Pose(0f);
        }

        private void Pose(float k)
        {
            // When opening, the sine makes the bud open and then close again (0→1→0); when
            // closing, it goes 1→0 linearly.
            var open = opening ? Mathf.Sin(Mathf.Clamp01(k) * Mathf.PI) : (1f - Mathf.Clamp01(k));
            // shrink rises from k = 0.5 when opening, or from k = 0.4 when closing, to 1. Opening
            // at k = 0.75 gives shrink 0.5: sunk 0.5 units and at half alpha.
            var shrink = opening ? (k < 0.5f ? 0f : (k - 0.5f) * 2f) : Mathf.Clamp01((k - 0.4f) / 0.6f);
            // An opening bud grows from nothing to full size in the first quarter.
            var fill = opening ? Mathf.Clamp01(k * 4f) : 1f;
            for (var i = 0; i < petals.Count; i++)
            {
                var h = petals[i];
                h.localRotation = Quaternion.Euler(0f, i * 60f, 0f)
                    * Quaternion.Euler(Mathf.Lerp(-5f, 60f, open), 0f, 0f);
                h.localScale = Vector3.one * fill;
            }
            // The petals sink and fade out towards the end.
            foreach (var h in petals) h.localPosition = Vector3.down * shrink * 1f;
            var a = new Color(Fx.ZetsuPale.r, Fx.ZetsuPale.g, Fx.ZetsuPale.b, 1f - shrink);
            var b = new Color(Fx.ZetsuLeaf.r, Fx.ZetsuLeaf.g, Fx.ZetsuLeaf.b, 1f - shrink);
            Fx.SetColor(mats[0], a);
            Fx.SetColor(mats[1], b);
        }

        private void Update()
        {
            t += Time.deltaTime;
            const float life = 1.1f;
            // Progress over 1.1 seconds; the object is destroyed once k reaches 1.
            var k = t / life;
            Pose(k);
            if (k >= 1f) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            // Destroys the two tinted materials held in mats.
            foreach (var m in mats) if (m != null) Destroy(m);
        }
    }
}
