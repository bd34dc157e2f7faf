/*
 * while kamui is up, keeps one controller per pawn netId, started or extended by Begin and torn
 * down by End, by round events or by its own Update. Begin pitches the voice. For pawns other than
 * the local player, it also overrides the body material with a ghost material whose alpha Update
 * flickers. It adds a head-following swirl, and it can make the pawn's colliders ignore those of
 * NPCs and other pawns through ObitoWalkThrough. Update ends the effect when the pawn is gone,
 * dead or out of time, re-applies the override every 0.5 s and picks up new colliders every 1.5 s.
 * OnDestroy undoes each of these. ObitoWalkThrough counts claims on each ignored collider pair in
 * static tables shared by all casts, so one cast ending doesn't turn collisions back on while
 * another still needs them.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // while kamui is up, everyone but the local player sees the user's body faded to a
    // pale, flickering translucent ghost, and a small swirl follows just in front of
    // their head. the player keeps control the whole time.
    internal class ObitoKamuiFx : MonoBehaviour
    {
        /// <summary>
        /// the same value goes to VoiceFx.Apply and VoiceFx.End.
        /// </summary>
        private const float KamuiPitch = -0.45f;

        private static readonly Dictionary<uint, ObitoKamuiFx> Active = new Dictionary<uint, ObitoKamuiFx>();
        private static bool hooked;

        private Pawn pawn;
        private uint id;
        private float until;
        private float t;

        private Material ghost;
        /// <summary>
        /// set only when SetOverrideMaterial succeeded. Both Reapply and the revert in OnDestroy
        /// depend on it.
        /// </summary>
        private bool overridden;
        private ObitoSwirlFx eye;
        private ObitoWalkThrough through;
        /// <summary>
        /// both timers start at zero, so the first Update runs Reapply and Refresh.
        /// </summary>
        private float nextCheck;
        private float nextThrough;

        public static void Begin(Pawn pawn, float seconds, bool walkThrough, EventReference sound)
        {
            if (pawn == null) return;
            Hook();
            uint pid = pawn.netId;

            Fx.PlaySound(sound, pawn.transform.position);
            ObitoSwirlFx.At(Fx.ObitoCenter(pawn), 0.95f * Fx.ObitoScale(pawn), 0.6f, ObitoSwirlFx.Mode.Open, 10f);

            ObitoKamuiFx cur;
            if (Active.TryGetValue(pid, out cur) && cur != null)
            {
                // re-raised while one is already going: just extend the time
                cur.until = Mathf.Max(cur.until, Time.time + seconds);
                // the voice is re-applied for the whole remaining time of the extended cast. The
                // walkThrough flag of a recast is not used.
                VoiceFx.Apply(pawn, KamuiPitch, 0.65f, cur.until - Time.time);
                return;
            }

            var go = new GameObject("MOD_ObitoKamui");
            var fx = go.AddComponent<ObitoKamuiFx>();
            fx.pawn = pawn;
            fx.id = pid;
            fx.until = Time.time + seconds;
            Active[pid] = fx;
            VoiceFx.Apply(pawn, KamuiPitch, 0.65f, seconds);

            // for everyone but the user, fade their body to the ghost material
            if (!pawn.isLocalPlayer && pawn.PawnMaterial != null)
            {
                fx.ghost = Fx.Tinted(Fx.ObitoGhostColor);
                try
                {
                    pawn.PawnMaterial.SetOverrideMaterial(fx.ghost);
                    fx.overridden = true;
                }
                catch (Exception e)
                {
                    Plugin.Log.LogWarning($"Kamui: couldn't make the player see-through: {e.Message}");
                }
            }

            // and a small swirl following the head, a little in front of it so it's
            // never sitting on the user's own eyes
            float s = Fx.ObitoScale(pawn);
            // passes the two methods rather than fixed values, so the swirl gets this instance's
            // head point and facing.
            fx.eye = ObitoSwirlFx.Following(fx.EyePoint, fx.EyeFacing, 0.075f * s, 7f);

            if (walkThrough)
            {
                // the constructor ignores the collisions straight away. If it throws, the cast
                // goes on without walking through.
                try { fx.through = new ObitoWalkThrough(pawn); }
                catch (Exception e)
                {
                    Plugin.Log.LogWarning($"Kamui: couldn't let you walk through things: {e.Message}");
                }
            }
        }

        public static void End(uint id, EventReference sound)
        {
            ObitoKamuiFx fx;
            // with no kamui running for this id, End does nothing and plays no sound.
            if (!Active.TryGetValue(id, out fx) || fx == null) return;
            if (fx.pawn != null)
            {
                Fx.PlaySound(sound, fx.pawn.transform.position);
                ObitoSwirlFx.At(Fx.ObitoCenter(fx.pawn), 0.95f * Fx.ObitoScale(fx.pawn), 0.45f, ObitoSwirlFx.Mode.Close, 12f);
            }
            Destroy(fx.gameObject); // OnDestroy puts the representation back
        }

        private static void Hook()
        {
            if (hooked) return;
            hooked = true;
            RoundEvents.Started += EndAll;
            RoundEvents.Ended += EndAll;
        }

        private static void EndAll()
        {
            foreach (var kv in new List<ObitoKamuiFx>(Active.Values))
                if (kv != null) Destroy(kv.gameObject);
        }

        private Vector3 EyePoint()
        {
            if (pawn == null) return transform.position;
            float s = Fx.ObitoScale(pawn);
            Transform head = Bones.Get(pawn, HumanBodyBones.Head);
            // Bones.Guess is the fallback for a rig with no head bone.
            Vector3 h = head != null ? head.position : Bones.Guess(pawn, HumanBodyBones.Head);
            Vector3 f = Fx.ObitoFlatFacing(pawn);
            Vector3 side = Vector3.Cross(Vector3.up, f).normalized;
            // with s = 1: 12 cm along the flat facing, 4 cm to its right (up × forward points
            // right) and 4 cm up.
            return h + f * (0.12f * s) + side * (0.04f * s) + Vector3.up * (0.04f * s);
        }

        private Vector3 EyeFacing() { return pawn != null ? Bones.Facing(pawn) : Vector3.forward; }

        private void Update()
        {
            t += Time.deltaTime;
            // death ends kamui early, and OnDestroy restores everything.
            if (pawn == null || pawn.IsDead || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }

            if (eye != null) eye.Hidden = Bones.InFirstPerson(pawn);

            if (ghost != null)
            {
                Color gc = Fx.ObitoGhostColor;
                // the sine term swings 0.72–1.0 about once a second, and the Perlin term adds
                // roughly 0.8–1.0 seeded by id, so two ghosts don't flicker in step.
                float a = gc.a * (0.72f + 0.28f * Mathf.Sin(t * 6.3f)) * (0.8f + 0.2f * Mathf.PerlinNoise(t * 3f, id * 0.37f));
                Fx.SetColor(ghost, new Color(gc.r, gc.g, gc.b, a));
            }

            if (Time.time >= nextCheck)
            {
                nextCheck = Time.time + 0.5f;
                Reapply();
            }

            // pick up anything that has appeared since the last refresh
            if (through != null && Time.time >= nextThrough)
            {
                nextThrough = Time.time + 1.5f;
                through.Refresh();
            }
        }

        // keeps the real body on the ghost material if the game swaps its material back
        // mid cast; cheap, tests one material handle a couple of times a second
        private void Reapply()
        {
            if (!overridden || pawn == null || pawn.PawnMaterial == null || ghost == null) return;
            try
            {
                var s = pawn.PawnMaterial.rendererSetups;
                if (s == null || s.Length == 0 || s[0] == null || s[0].targetRenderer == null) return;
                // only the first renderer setup is checked for the swap.
                if (s[0].targetRenderer.sharedMaterial != ghost)
                    pawn.PawnMaterial.SetOverrideMaterial(ghost);
            }
            catch (Exception) {}
        }

        /// <summary>
        /// after removing the entry, this reverts the override before destroying the material, then
        /// hides the swirl, restores collisions and restores the voice.
        /// </summary>
        private void OnDestroy()
        {
            ObitoKamuiFx cur;
            if (Active.TryGetValue(id, out cur) && cur == this) Active.Remove(id);

            try
            {
                if (overridden && pawn != null && pawn.PawnMaterial != null)
                    pawn.PawnMaterial.RevertOverrideMaterial(ghost);
            }
            catch (Exception) {}
            if (ghost != null) Destroy(ghost);
            if (eye != null) Destroy(eye.gameObject);
            if (through != null) through.Restore();
            if (pawn != null) VoiceFx.End(pawn, KamuiPitch);
        }
    }

    /// <summary>
    /// makes one pawn's solid colliders ignore the solid colliders of active NPCs and other pawns,
    /// and gives them back in Restore.
    /// </summary>
    internal class ObitoWalkThrough
    {
        /// <summary>
        /// for each collider pair key, how many claims from live instances want that pair ignored.
        /// </summary>
        private static readonly Dictionary<long, int> Wanted = new Dictionary<long, int>();
        /// <summary>
        /// pairs that were already ignored when first claimed. Restore never turns these back on.
        /// </summary>
        private static readonly HashSet<long> AlreadyIgnored = new HashSet<long>();

        private readonly Pawn pawn;
        private bool warned;
        /// <summary>
        /// the pawn's own non-trigger colliders, inactive ones included, gathered once in the
        /// constructor.
        /// </summary>
        private readonly List<Collider> mine = new List<Collider>();
        /// <summary>
        /// colliders this instance has already handled, so a Refresh never claims the same pair
        /// twice.
        /// </summary>
        private readonly HashSet<Collider> others = new HashSet<Collider>();
        /// <summary>
        /// each claim this instance made, one per increment of Wanted, released in Restore.
        /// </summary>
        private readonly List<Pair> pairs = new List<Pair>();

        public ObitoWalkThrough(Pawn pawn)
        {
            this.pawn = pawn;
            foreach (var c in pawn.GetComponentsInChildren<Collider>(true))
                if (c != null && !c.isTrigger) mine.Add(c);
            Refresh();
        }

        public void Refresh()
        {
            if (pawn == null || mine.Count == 0) return;
            try
            {
                // only active NPCs and pawns are found, but all of their colliders, inactive ones
                // included, are taken.
                var npcs = UnityEngine.Object.FindObjectsByType<NpcBehaviour>(
                    FindObjectsInactive.Exclude, FindObjectsSortMode.None);
                foreach (var n in npcs)
                    if (n != null) Add(n.GetComponentsInChildren<Collider>(true));

                // and anything else that's a pawn
                var pawns = UnityEngine.Object.FindObjectsByType<Pawn>(
                    FindObjectsInactive.Exclude, FindObjectsSortMode.None);
                foreach (var pw in pawns)
                    if (pw != null && pw != pawn) Add(pw.GetComponentsInChildren<Collider>(true));
            }
            catch (Exception e)
            {
                // warn only once
                if (warned) return;
                // after the first warning, later failures are silent.
                warned = true;
                Plugin.Log.LogWarning($"Kamui: walking through things failed: {e.Message}");
            }
        }

        private static long KeyOf(Collider a, Collider b)
        {
            int ia = a.GetInstanceID(), ib = b.GetInstanceID();
            if (ia > ib) { int t = ia; ia = ib; ib = t; }
            // the key doesn't depend on order. The smaller id goes in the high 32 bits and the
            // larger in the low bits. The uint cast stops a negative id from sign-extending over
            // the high half.
            return ((long)ia << 32) | (uint)ib;
        }

        private void Add(Collider[] cols)
        {
            foreach (var other in cols)
            {
                if (other == null || other.isTrigger || others.Contains(other)) continue;
                others.Add(other);
                foreach (var m in mine)
                {
                    if (m == null) continue;
                    long key = KeyOf(m, other);
                    int c;
                    // the pair is already claimed, so this only adds a count and leaves the
                    // physics setting alone.
                    if (Wanted.TryGetValue(key, out c) && c > 0)
                        Wanted[key] = c + 1;
                    else
                    {
                        // on the first claim, records whether the pair was already ignored, so
                        // Restore can leave it that way.
                        Wanted[key] = 1;
                        // a pair that was already ignored must not be un-ignored later,
                        // so leave it exactly as it was found
                        if (Physics.GetIgnoreCollision(m, other)) AlreadyIgnored.Add(key);
                        else Physics.IgnoreCollision(m, other, true);
                    }
                    pairs.Add(new Pair { A = m, B = other, Key = key });
                }
            }
        }

        public void Restore()
        {
            foreach (var p in pairs)
            {
                int c;
                if (!Wanted.TryGetValue(p.Key, out c)) continue;
                // other claims remain, so only the count drops and the pair stays ignored.
                if (c > 1) { Wanted[p.Key] = c - 1; continue; }
                Wanted.Remove(p.Key);
                // on the last claim, collisions come back only for pairs this code turned off.
                if (AlreadyIgnored.Remove(p.Key)) continue;
                try
                {
                    if (p.A != null && p.B != null) Physics.IgnoreCollision(p.A, p.B, false);
                }
                catch (Exception) {}
            }
            pairs.Clear();
            // clears both lists, so a later Refresh on the same object would claim everything
            // again.
            others.Clear();
        }

        private struct Pair { public Collider A; public Collider B; public long Key; }
    }
}
