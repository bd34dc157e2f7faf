/*
 * Runs the stare for one caster and registers it in a static map so that Start can replace a
 * running stare. Init builds the eye glow for everyone except the caster in first person, builds a
 * full-screen red overlay for the local caster only, then starts the timer. Each tick the effect
 * follows the caster's head and pulses the veil. Four times a second it rebuilds the set of marked
 * monsters, adding rings for new ones and destroying rings for those no longer seen, then lays a
 * ring round each monster's feet. The effect destroys itself once the caster is gone or dead.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using YAPYAP;
using UnityEngine.UI;

namespace JujutsuWand
{
    // While the stare lasts, the caster's eyes glow red on his head, every monster in his cone
    // (or the single locked-on monster) gets a pulsing red ring round its feet, and the caster's
    // own screen gets a red veil. One per caster; gone when he dies or it runs out.
    internal class EraserheadStareFx : HeroAnim
    {
        /// <summary>
        /// End does not remove entries; OnDestroy clears them, and only while the entry still
        /// points at the effect being destroyed.
        /// </summary>
        private static readonly Dictionary<Pawn, EraserheadStareFx> Active = new Dictionary<Pawn, EraserheadStareFx>();
        private Pawn caster;
        private NpcBehaviour npc;
        private float cone;
        private float range;
        /// <summary>
        /// Holds one ring per marked monster. A key can turn null when its monster is destroyed,
        /// and both the rescan and the drawing loop allow for that.
        /// </summary>
        private readonly Dictionary<NpcBehaviour, LineRenderer> rings = new Dictionary<NpcBehaviour, LineRenderer>();
        private Transform eyes;
        private Canvas canvas;
        private Image veil;
        /// <summary>
        /// Holds the Time.time at which the next rescan is due; it starts at zero, so the first
        /// tick scans at once.
        /// </summary>
        private float scan;

        // Start the stare on a caster. npc set = a lock-on - single target, no cone.
        public static void Start(Pawn caster, NpcBehaviour npc, float seconds, float cone, float range)
        {
            // Destroy is deferred to the end of the frame, so the old effect's OnDestroy runs
            // after the new entry is stored, and its fx == this check leaves the new entry in
            // place.
            End(caster);
            EraserheadStareFx fx = new GameObject("MOD_EraserheadStare").AddComponent<EraserheadStareFx>();
            Active[caster] = fx;
            fx.Init(caster, npc, seconds, cone, range);
        }

        // End the stare on a caster.
        public static void End(Pawn caster)
        {
            EraserheadStareFx fx;
            if (caster != null && Active.TryGetValue(caster, out fx) && fx != null)
                Destroy(fx.gameObject);
        }

        private void Init(Pawn caster, NpcBehaviour npc, float seconds, float cone, float range)
        {
            this.caster = caster;
            this.npc = npc;
            this.cone = cone;
            this.range = range;
            if (!caster.isLocalPlayer || !Bones.InFirstPerson(caster))
            {
                // The eyes, just ahead of his head: two strokes burning red. On the caster's own
                // screen in first person his view is the veil alone.
                Material red = Solid(Fx.EraserRed);
                eyes = new GameObject("eyes").transform;
                eyes.SetParent(transform, false);
                HeroDraw.Piece(eyes, PrimitiveType.Sphere, new Vector3(0.05f, 0f, 0f), new Vector3(0.05f, 0.03f, 0.02f), Vector3.zero, red);
                HeroDraw.Piece(eyes, PrimitiveType.Sphere, new Vector3(-0.05f, 0f, 0f), new Vector3(0.05f, 0.03f, 0.02f), Vector3.zero, red);
            }
            if (caster.isLocalPlayer)
            {
                // Just him sees the red air: a red veil over his screen.
                GameObject go = new GameObject("veil");
                go.transform.SetParent(transform, false);
                canvas = go.AddComponent<Canvas>();
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                // A high sorting order puts the veil above overlay canvases with a lower order.
                canvas.sortingOrder = 29500;
                veil = new GameObject("img").AddComponent<Image>();
                veil.transform.SetParent(go.transform, false);
                // With raycasting off, the veil does not catch UI clicks.
                veil.raycastTarget = false;
                RectTransform rt = veil.rectTransform;
                // Anchors at 0 and 1 with zero offsets stretch the image over the whole screen.
                rt.anchorMin = Vector2.zero;
                rt.anchorMax = Vector2.one;
                rt.offsetMin = Vector2.zero;
                rt.offsetMax = Vector2.zero;
            }
            // The duration is held to 0.3-60 s, then 0.3 s is added; for example, 5 gives 5.3.
            Begin(Mathf.Clamp(seconds, 0.3f, 60f) + 0.3f);
        }

        protected override void Tick(float k)
        {
            if (caster == null || caster.IsDead)
            {
                Destroy(gameObject);
                return;
            }
            // The rings' brightness pulses.
            float bright = 0.6f + Mathf.Sin(t * 8f) * 0.3f;
            if (eyes != null)
            {
                Vector3 head = Bones.Position(caster, HumanBodyBones.Head);
                Vector3 fwd = Bones.Facing(caster);
                // Places the strokes 0.13 ahead along his facing and 0.03 up, in front of the
                // face; the scale then pulses by ±15%.
                eyes.position = head + fwd * 0.13f + Vector3.up * 0.03f;
                eyes.rotation = Quaternion.LookRotation(fwd);
                eyes.localScale = Vector3.one * (1f + Mathf.Sin(t * 10f) * 0.15f);
            }
            if (veil != null)
                veil.color = new Color(0.6f, 0f, 0f, 0.08f + Mathf.Sin(t * 3f) * 0.03f);
            // Rescan the cone four times a second; only monsters get a ring.
            if (Time.time >= scan)
            {
                scan = Time.time + 0.25f;
                HashSet<NpcBehaviour> seen = new HashSet<NpcBehaviour>();
                if (npc != null)
                {
                    // A lock-on marks only its target and skips the cone, range and wall checks.
                    seen.Add(npc);
                }
                else if (cone > 0f)
                {
                    Vector3 origin;
                    Vector3 dir;
                    PokeAim.Get(caster, out origin, out dir);
                    foreach (NpcBehaviour m in HeroUtil.Monsters(origin, range, false, caster.transform))
                    {
                        Vector3 to = HeroUtil.Center(m) - origin;
                        // The cone is compared to the angle off the aim direction, so it acts as a
                        // half-angle in degrees; monsters behind a wall are left out.
                        if (Vector3.Angle(dir, to) <= cone && !Combat.BlockedByWall(origin, HeroUtil.Center(m), caster.transform, m.transform))
                            seen.Add(m);
                    }
                }
                foreach (NpcBehaviour m in seen)
                {
                    if (m != null && !rings.ContainsKey(m))
                    {
                        LineRenderer lr = Line("ring", 32);
                        lr.loop = true;
                        rings[m] = lr;
                    }
                }
                // Keys are gathered first because removing from a dictionary while enumerating it
                // throws.
                List<NpcBehaviour> dead = new List<NpcBehaviour>();
                foreach (KeyValuePair<NpcBehaviour, LineRenderer> p in rings)
                    if (p.Key == null || !seen.Contains(p.Key))
                        dead.Add(p.Key);
                foreach (NpcBehaviour m in dead)
                {
                    if (rings[m] != null)
                        Destroy(rings[m].gameObject);
                    rings.Remove(m);
                }
            }
            foreach (KeyValuePair<NpcBehaviour, LineRenderer> p in rings)
            {
                if (p.Key == null || p.Value == null)
                    continue;
                Vector3 o = p.Key.transform.position + Vector3.up * 0.1f;
                LineRenderer lr = p.Value;
                // The radius pulses between 0.72 and 0.88, and the brightness between 0.3 and 0.9.
                float r = 0.8f + Mathf.Sin(t * 6f) * 0.08f;
                for (int i = 0; i < lr.positionCount; i++)
                {
                    // Dividing by the count rather than count - 1 spaces the 32 points round the
                    // circle without repeating the first point; loop closes the gap.
                    float a = i / (float)lr.positionCount * Mathf.PI * 2f;
                    lr.SetPosition(i, o + new Vector3(Mathf.Cos(a) * r, 0f, Mathf.Sin(a) * r));
                }
                Fx.SetLine(lr, Fx.EraserRed, bright, 0.07f);
            }
        }

        protected override void OnDestroy()
        {
            EraserheadStareFx fx;
            if (caster != null && Active.TryGetValue(caster, out fx) && fx == this)
                Active.Remove(caster);
            base.OnDestroy();
        }
    }
}
