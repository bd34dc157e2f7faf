/*
 * Shared spell helpers plus three self-removing components. The static kit returns charges, builds
 * spell components from cloned data, picks a base wand prefab, finds casters, aimed teammates and
 * floor points, lays out ring geometry, and strikes lists of victims once each. OrihimeLater runs
 * one delayed action on the server. OrihimeBurstFx draws a short-lived burst of a sphere, two
 * rings and sparks. ChadArcFlight carries a pawn along a parabola by setting its velocity every
 * physics step, then caps its fall speed for two seconds.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal static class OrihimeKit
    {
        public static void Refund(Spell s, string label, string why)
        {
            try
            {
                // Returns max(1, chargePerCast) charges, capped at MaxCharges. With chargePerCast
                // 0, 2 charges and a maximum of 3, the spell ends at 3. Any exception, such as
                // missing spell data, is swallowed.
                s.SetCurrentCharges(Mathf.Min(s.MaxCharges,
                    s.currentCharges + Mathf.Max(1, s.spellData.chargePerCast)));
            }
            catch (Exception) { }
            Plugin.Log.LogInfo(label + ": " + why + ", charge returned.");
        }

        /// <summary>Adds a spell component with its own copy of the source
        /// data, visuals stripped, optionally borrowing another impact sound.</summary>
        public static T AddSpell<T>(GameObject tpl, SpellData src, string name, string key,
            int charges, float recharge, SpellData impactFrom = null) where T : Spell
        {
            T comp = tpl.AddComponent<T>();
            // The source data is cloned first, so stripping visuals and swapping the impact sound
            // never touch the shared original.
            SpellData data = SpellDataStore.StripVisuals(SpellDataStore.Clone(src, name, key,
                charges, recharge));
            // A sound is borrowed only when the other spell's impact event is set.
            if (impactFrom != null && !impactFrom.impactEvent.IsNull)
                data.impactEvent = impactFrom.impactEvent;
            comp.spellData = data;
            // Registers the data under T so that NoelleSpell.Awake can look it up for a component
            // that comes up without data.
            SpellDataStore.Set(typeof(T), data);
            return comp;
        }

        public static GameObject PickBase(Catalog catalog, params string[] names)
        {
            foreach (string name in names)
            {
                GameObject prefab = catalog.PrefabNamed(name);
                if (prefab == null) continue;
                NetworkPuppetWandProp p = prefab.GetComponent<NetworkPuppetWandProp>();
                if (p != null && p.Spell is VoiceSpell) return prefab;
            }
            return catalog.WandWith<PushSpell>();
        }

        public static Pawn CasterOf(Spell s)
        {
            // Null when the spell or its caster identity is missing, and also when the identity
            // has no Pawn.
            if (s == null || s.NetworkcasterIdentity == null) return null;
            return s.NetworkcasterIdentity.GetComponent<Pawn>();
        }

        /// <summary>Chest height above the pawn's position.</summary>
        public static Vector3 Chest(Pawn p)
        {
            return p.transform.position + Vector3.up * 1.25f;
        }

        /// <summary>Allies only. AI followers, the dead and the caster
        /// do not count.</summary>
        public static Pawn AimedTeammate(Pawn caster, NetworkIdentity casterId,
            float range, float assist)
        {
            Vector3 o, d;
            PokeAim.Get(caster, out o, out d);
            // Only a hit on a player counts. The Pawn may sit on a parent of the hit object.
            Combat.TargetHit h = Combat.CastForTarget(casterId, null, o, d, range, assist);
            Pawn p = h.Player != null ? h.Player.GetComponentInParent<Pawn>() : null;
            return IsMate(p, caster) ? p : null;
        }

        public static bool IsMate(Pawn p, Pawn caster)
        {
            // A pawn carrying a PawnAIFollower component is an AI follower and is excluded.
            return p != null && p != caster && !p.IsDead &&
                   p.GetComponent<PawnAIFollower>() == null;
        }

        /// <summary>The spot on a floor near a point. When none is found
        /// within reach, falls back to the floor below the point.</summary>
        public static Vector3 Floor(Vector3 p, float reach)
        {
            Vector3 f;
            if (Decoys.OnFloor(p, reach, out f)) return f;
            // The fallback probe starts 0.5 m above the point and searches two metres past reach.
            // With reach 3, it searches 5 m.
            return Combat.FloorBelow(p + Vector3.up * 0.5f, null, reach + 2f);
        }

        /// <summary>Lays the line's points on a circle spanned by two axes.</summary>
        public static void Ring(LineRenderer lr, Vector3 center,
            Vector3 axisA, Vector3 axisB, float r)
        {
            int pts = lr.positionCount;
            for (int i = 0; i < pts; i++)
            {
                // Dividing by pts leaves the last point one step short of the first, so the ring
                // closes only on lines with loop set. 40 points are 9 degrees apart.
                float a = (float)i / pts * Mathf.PI * 2f;
                lr.SetPosition(i, center + (axisA * Mathf.Cos(a) + axisB * Mathf.Sin(a)) * r);
            }
        }

        public static LineRenderer Line(Transform parent, string name, int points,
            bool loop = false)
        {
            LineRenderer l = Fx.NewLine(parent, name);
            l.sharedMaterial = Fx.SoftLine;
            // The point count is not clamped here.
            l.positionCount = points;
            l.loop = loop;
            return l;
        }

        /// <summary>Basis for a ring lying flat on the horizontal plane.</summary>
        public static void Flat(out Vector3 a, out Vector3 b)
        {
            a = Vector3.right;
            b = Vector3.forward;
        }

        /// <summary>Stable cross basis for a ring perpendicular to `dir`.</summary>
        public static void Across(Vector3 dir, out Vector3 a, out Vector3 b)
        {
            if (dir.sqrMagnitude < 0.0001f) dir = Vector3.forward;
            dir.Normalize();
            // When dir is within about 26 degrees of vertical, crossing it with up would give a
            // near-zero vector, so right is used instead. a and b end up unit length and
            // perpendicular to dir and to each other.
            a = Vector3.Cross(dir, Mathf.Abs(dir.y) > 0.9f ? Vector3.right : Vector3.up).normalized;
            b = Vector3.Cross(dir, a).normalized;
        }

        /// <summary>Strikes every victim once, skipping the caster; returns
        /// how many strikes landed.</summary>
        public static int StrikeAll(List<Combat.Victim> victims, HashSet<UnityEngine.Object> done,
            NetworkIdentity caster, Vector3 from, int npc, int player, int prop, float force)
        {
            // The done set can be shared across calls so a victim is hit only once per spell. A
            // victim is marked done before the strike, so a failed strike is not retried. With
            // done null, repeated entries in the list are struck again.
            int n = 0;
            foreach (Combat.Victim v in victims)
            {
                if (v == null || v.Key == null) continue;
                if (done != null && done.Contains(v.Key)) continue;
                if (caster != null && v.Root != null && v.Root == caster.transform) continue;
                if (done != null) done.Add(v.Key);
                // The NPC's CollisionHitThisFrame flag is cleared before each strike.
                if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                Vector3 dir = v.Point - from;
                // The push always has at least 0.15 upward. A victim level with from gets y 0.15
                // instead of 0.
                dir.y = Mathf.Max(dir.y, 0.15f);
                if (Combat.Strike(v, caster, dir, npc, player, prop, force)) n++;
            }
            return n;
        }
    }

    /// <summary>Runs an action once after a delay, on the server.
    /// Round transitions drop it.</summary>
    internal class OrihimeLater : MonoBehaviour
    {
        private Action act;
        private float at;
        private string label;

        public static void Run(float delay, string label, Action act)
        {
            // Each call creates its own GameObject, so several delayed actions run independently.
            OrihimeLater now = new GameObject("MOD_W06Later").AddComponent<OrihimeLater>();
            now.act = act;
            now.label = label;
            // A negative delay is treated as 0, and the action then runs on the first Update.
            now.at = Time.time + Mathf.Max(0f, delay);
            RoundEvents.Started += now.Drop;
            RoundEvents.Ended += now.Drop;
        }

        private void Drop()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            // If no server is active when the component updates, it is removed without running the
            // action.
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            if (Time.time < at) return;
            // The action runs at most once. An exception is logged, and the object is destroyed
            // either way.
            try { act?.Invoke(); }
            catch (Exception e) { Plugin.Log.LogError(label + " failed: " + e); }
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Drop;
            RoundEvents.Ended -= Drop;
        }
    }

    /// <summary>Pure client feedback: expanding fireball plus a short spark
    /// shower at a point. Disposes its own objects, nothing leaks.</summary>
    internal class OrihimeBurstFx : MonoBehaviour
    {
        private Color core, edge;
        private float radius, life, t;
        private Transform flash;
        private Material flashMat;
        private LineRenderer ring, ring2;
        private ParticleSystem sparks;

        public static void Spawn(Vector3 at, float radius, Color core, Color edge, float life = 0.6f)
        {
            // Nothing is spawned while the shared line material is missing.
            if (Fx.LineMaterial == null) return;
            new GameObject("MOD_W06Burst").AddComponent<OrihimeBurstFx>()
                .Init(at, radius, core, edge, life);
        }

        private void Init(Vector3 at, float radius, Color core, Color edge, float life)
        {
            transform.position = at;
            // Radius is clamped to 0.3..20 m and life to 0.2..3 s.
            this.radius = Mathf.Clamp(radius, 0.3f, 20f);
            this.core = core;
            this.edge = edge;
            this.life = Mathf.Clamp(life, 0.2f, 3f);

            // core sphere that inflates and fades
            flashMat = Fx.Tinted(core);
            flash = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.2f,
                Vector3.zero, flashMat).transform;
            // two rings expanding through the centre
            ring = OrihimeKit.Line(transform, "ring", 40, true);
            ring2 = OrihimeKit.Line(transform, "ring2", 40, true);

            sparks = Fx.NewParticles(transform, "sparks", 80, 0.6f);
            // Spark count is 12 + 6 × radius, clamped to 12..70. Radius 2 gives 24 sparks, and
            // radius 10 would give 72 but is held at 70, inside the system's limit of 80.
            int count = Mathf.Clamp(Mathf.RoundToInt(12f + this.radius * 6f), 12, 70);
            for (int i = 0; i < count; i++)
                Fx.Emit(sparks, at,
                    UnityEngine.Random.onUnitSphere * this.radius * UnityEngine.Random.Range(2f, 4.5f) +
                    Vector3.up * 1.5f,
                    UnityEngine.Random.Range(0.05f, 0.16f),
                    UnityEngine.Random.Range(0.3f, 0.8f),
                    UnityEngine.Random.value < 0.5f ? core : edge);
        }

        private void Update()
        {
            t += Time.deltaTime;
            float k = Mathf.Clamp01(t / life);
            // On the frame progress reaches 1, the object is removed before drawing.
            if (k >= 1f) { Destroy(gameObject); return; }
            // Fast growth at first, slowing near the end. At k 0.5 the growth is already 0.75.
            float grow = 1f - (1f - k) * (1f - k); // ease out
            // The sphere's scale grows from 0.48 × radius to 1.6 × radius.
            if (flash != null) flash.localScale = Vector3.one * radius * 1.6f * Mathf.Lerp(0.3f, 1f, grow);
            // Alpha fades from 0.7 to 0.
            Fx.SetColor(flashMat, new Color(core.r, core.g, core.b, 0.7f * (1f - k)));
            // One ring lies flat at up to 1.1 × radius. The second stands upright in the XY plane
            // at up to 0.8 × radius.
            OrihimeKit.Ring(ring, transform.position, Vector3.right, Vector3.forward, radius * grow * 1.1f);
            OrihimeKit.Ring(ring2, transform.position, Vector3.right, Vector3.up, radius * grow * 0.8f);
            // Line width shrinks from 0.14 to 0.02 while the alpha fades out.
            Fx.SetLine(ring, edge, 1f - k, 0.12f * (1f - k) + 0.02f);
            Fx.SetLine(ring2, core, 0.7f * (1f - k), 0.08f * (1f - k) + 0.02f);
        }

        private void OnDestroy()
        {
            // Frees the material made by Fx.Tinted.
            if (flashMat != null) Destroy(flashMat);
        }
    }

    /// <summary>Drives a pawn through a ballistic path over a fixed time.
    /// Both the rigidbody velocity and the controller's goal velocity get
    /// set every fixed step and grounding is suspended for the flight;
    /// afterwards the fall speed stays capped for a short landing window.</summary>
    internal class ChadArcFlight : MonoBehaviour
    {
        private Pawn pawn;
        private Rigidbody body;
        private ControllerMovementComponent movement;
        private Vector3 from, to;
        private float height, time, t;
        private bool landing;
        private float softUntil;

        /// <summary>
        /// There is no local-player check here. An existing flight is reused and restarted from the
        /// pawn's current position.
        /// </summary>
        public static void Begin(Pawn pawn, Vector3 to, float height, float time)
        {
            if (pawn == null) return;
            ChadArcFlight flight = pawn.GetComponent<ChadArcFlight>();
            if (flight == null) flight = pawn.gameObject.AddComponent<ChadArcFlight>();
            flight.Setup(pawn, to, height, time);
        }

        private void Setup(Pawn pawn, Vector3 to, float height, float time)
        {
            this.pawn = pawn;
            body = pawn.ControllerStateMachine != null ? pawn.ControllerStateMachine.Rigidbody : null;
            movement = pawn.ControllerStateMachine != null && pawn.ControllerStateMachine.MoveJumpState != null
                ? pawn.ControllerStateMachine.MoveJumpState.MovementComponent : null;
            // Starts from the rigidbody position when there is one, else from the transform.
            from = body != null ? body.position : pawn.transform.position;
            this.to = to;
            // Height is clamped to 0.5..12 m and flight time to 0.3..4 s.
            this.height = Mathf.Clamp(height, 0.5f, 12f);
            this.time = Mathf.Clamp(time, 0.3f, 4f);
            t = 0f;
            landing = false;
        }

        private Vector3 At(float u)
        {
            u = Mathf.Clamp01(u);
            // The parabola is 4·h·u·(1-u): zero at both ends, peaking at height h at u 0.5. With
            // height 2 and u 0.25, the lift is 1.5 m.
            return Vector3.Lerp(from, to, u) + Vector3.up * (4f * height * u * (1f - u));
        }

        private void FixedUpdate()
        {
            if (pawn == null || body == null || pawn.IsDead)
            {
                Destroy(this);
                return;
            }
            // While the body is kinematic, the flight pauses and t does not advance.
            if (body.isKinematic) return;

            if (!landing)
            {
                t += Time.fixedDeltaTime;
                float k = t / time;
                // Velocity aims at the path point one step ahead of the current position, so drift
                // is corrected each step. With time 1 and a 0.02 s step at t 0.5, the target is
                // At(0.52).
                Vector3 vel = (At(k + Time.fixedDeltaTime / time) - body.position) / Time.fixedDeltaTime;
                // Speed is capped at 45 m/s.
                if (vel.magnitude > 45f) vel = vel.normalized * 45f;
                body.linearVelocity = vel;
                try
                {
                    if (movement != null)
                    {
                        movement._goalVel = new Vector3(vel.x, 0f, vel.z);
                        if (movement._groundingComponent != null) movement._groundingComponent.ForceUngrounded();
                    }
                }
                catch (Exception) { movement = null; }
                // Gravity is cancelled so the set velocity alone shapes the arc.
                if (body.useGravity) body.AddForce(-Physics.gravity, ForceMode.Acceleration);

                // At the end of the flight, this step's velocity is replaced by a gentle 2 m/s
                // descent and the two-second landing window starts.
                if (k >= 1f)
                {
                    landing = true;
                    softUntil = Time.time + 2f;
                    body.linearVelocity = Vector3.down * 2f;
                    try { if (movement != null) movement._goalVel = Vector3.zero; } catch (Exception) { }
                }
                return;
            }

            // landing: fall speed is capped until the landing window ends
            Vector3 d = body.linearVelocity;
            // During the window, falls faster than 6 m/s are capped at 6. The component removes
            // itself once the window ends.
            if (d.y < -6f) { d.y = -6f; body.linearVelocity = d; }
            if (Time.time > softUntil) Destroy(this);
        }
    }
}
