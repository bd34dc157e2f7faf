/*
 * Custom spells use these shared helpers: JinwooKit looks up casters, aimed players, NPCs and
 * nearby players, hits NPCs, places points and fits new spell components with cloned data onto
 * wand templates. Delayed steps go through JinwooKit.After, which creates a JinwooKitLater host;
 * the step runs only while a server is active and is dropped if a round starts or ends first.
 * JinwooKitFx is the base for short timed effects: a subclass sets life and builds its parts,
 * Update advances a 0-to-1 progress into Tick, and the base destroys the object and the materials
 * it recorded. JinwooKitScreenMarker draws a pulsing dot and distance label on one shared overlay
 * canvas. The Later host, every effect that calls Hook, and every marker subscribe to the static
 * round events and unsubscribe in OnDestroy.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>
    /// Helpers for the custom spells: finding the caster and their target, hitting enemies, placing points and
    /// putting new spells on wand templates.
    /// </summary>
    internal static class JinwooKit
    {
        public static void Refund(YAPYAP.Spell spell, string what, string why)
        {
            BellatrixShared.Refund(spell, what, why);
        }

        /// <summary>The player who cast this.</summary>
        public static YAPYAP.Pawn CasterOf(YAPYAP.Spell spell, float id)
        {
            // A null spell, or one with no caster identity, passes null to Who.Named along with
            // the id, and whatever that returns is the result.
            return Who.Named(id, spell != null && spell.NetworkcasterIdentity != null ? spell.NetworkcasterIdentity.GetComponent<YAPYAP.Pawn>() : null);
        }

        /// <summary>The player the caster's crosshair is on, or null.</summary>
        public static YAPYAP.Pawn AimedTeammate(YAPYAP.Spell spell, YAPYAP.Pawn caster, float range)
        {
            // Neither caster nor spell is null-checked before use here, so both must be non-null.
            PokeAim.Get(caster, out Vector3 origin, out Vector3 forward);
            Combat.TargetHit hit = Combat.CastForTarget(caster.netIdentity, spell.netIdentity, origin, forward, range, 0.4f);
            YAPYAP.Pawn other = hit.Player != null ? hit.Player.GetComponentInParent<YAPYAP.Pawn>() : null;
            // Rejects a miss, the caster themselves, a dead player and any player carrying a
            // PawnAIFollower component, so only some other living player without that component
            // comes back.
            if (other == null || other == caster || other.IsDead || other.GetComponent<YAPYAP.PawnAIFollower>() != null) return null;
            return other;
        }

        public static void Hit(YAPYAP.NpcBehaviour npc, int damage, Vector3 dir, float force, Mirror.NetworkIdentity caster)
        {
            if (npc == null || npc.IsKilled) return;
            // The flag is cleared before every hit. Damage is floored at 0, and a direction with
            // squared length at most 1e-4 becomes straight up, so HitNpc never gets a zero vector;
            // for example (0.005, 0, 0) has squared length 2.5e-5 and is replaced.
            npc.CollisionHitThisFrame = false;
            Combat.HitNpc(npc, Mathf.Max(0, damage), dir.sqrMagnitude > 1e-4f ? dir.normalized : Vector3.up, force, caster);
        }

        public static YAPYAP.NpcBehaviour Npc(uint id)
        {
            // Id 0 always means no NPC.
            if (id == 0) return null;
            // The server's spawned table is tried first while a server runs; a miss there falls
            // through to the client's table. An identity without an NpcBehaviour yields null.
            if (NetworkServer.active && NetworkServer.spawned.TryGetValue(id, out NetworkIdentity s) && s != null) return s.GetComponent<YAPYAP.NpcBehaviour>();
            if (NetworkClient.spawned.TryGetValue(id, out NetworkIdentity c) && c != null) return c.GetComponent<YAPYAP.NpcBehaviour>();
            return null;
        }

        public static List<YAPYAP.Pawn> PlayersNear(Vector3 center, float radius)
        {
            List<YAPYAP.Pawn> result = new List<YAPYAP.Pawn>();
            foreach (YAPYAP.Pawn p in ShadowHelpers.Players())
                if (p != null && !p.IsDead && (p.transform.position - center).sqrMagnitude <= radius * radius) result.Add(p);
            return result;
        }

        public static Vector3 Flat(Vector3 v)
        {
            // Vector3 is a struct, so the caller's value is untouched; the result is not
            // renormalized, so a sloped direction comes back shorter.
            v.y = 0f;
            return v;
        }

        /// <summary>Pulls a point on to the walkable part of the level, near to where it was.</summary>
        public static Vector3 OnNav(Vector3 p, float reach)
        {
            // Area mask -1 searches every nav area; if nothing walkable lies within reach, the
            // point is returned unchanged.
            return UnityEngine.AI.NavMesh.SamplePosition(p, out UnityEngine.AI.NavMeshHit onNav, reach, -1) ? onNav.position : p;
        }

        public static void After(float delay, Action action)
        {
            // Every call gets its own host object, which JinwooKitLater destroys once the action has run
            // or been dropped.
            GameObject host = new GameObject("MOD_W20Later");
            // The action can only ever run on a machine with an active server, since the host
            // destroys itself otherwise.
            host.AddComponent<JinwooKitLater>().Init(delay, action);
        }

        /// <summary>
        /// The integer overload excludes the upper bound, so ids run from 1 to 7999999 and are
        /// never 0; being random, two calls can return the same id.
        /// </summary>
        public static int NewId() => UnityEngine.Random.Range(1, 8000000);

        /// <summary>A wand prop to put the new spell on: one of the usual wands that carries a voice spell, else one with the push spell.</summary>
        public static GameObject PickBase(Catalog catalog)
        {
            // The names are tried in this order, and the first existing prefab whose wand prop
            // holds a VoiceSpell wins; missing prefabs are skipped.
            foreach (string name in new[] { "PropWandOfTelekinesis", "PropWandOfBasics", "PropWandOfElements" })
            {
                GameObject g = catalog.PrefabNamed(name);
                if (g == null) continue;
                YAPYAP.NetworkPuppetWandProp proto = g.GetComponent<YAPYAP.NetworkPuppetWandProp>();
                if (proto != null && proto.Spell is YAPYAP.VoiceSpell) return g;
            }
            return catalog.WandWith<YAPYAP.PushSpell>(null);
        }

        /// <summary>Puts a new spell component on a wand template and gives it its own copy of the data.</summary>
        public static T Add<T>(GameObject tpl, Catalog c, YAPYAP.SpellData fallback, string name, string key, int charges, float recharge, bool secret, params string[] donors) where T : YAPYAP.Spell
        {
            T spell = tpl.AddComponent<T>();
            // Data comes from the donor names when c.Data finds any, else from the fallback,
            // cloned under the new name and key with the given charges and recharge, then stripped
            // of visuals.
            YAPYAP.SpellData data = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data(donors) ?? fallback, name, key, charges, recharge, 1f));
            // give it an impact sound, too, if it has none
            YAPYAP.SpellData hit = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            // The sound is copied only when a donor has one and the clone lacks one, so an impact
            // sound already in the data is kept.
            if (hit != null && !hit.impactEvent.IsNull && data.impactEvent.IsNull) data.impactEvent = hit.impactEvent;
            spell.spellData = data;
            spell.isSecret = secret;
            // The data is registered under the component type, not under the template it was added
            // to.
            SpellDataStore.Set(typeof(T), data);
            return spell;
        }

        /// <summary>The kind of enemy, from the name of its state machine's type (lower case), or null.</summary>
        public static string KindOf(YAPYAP.NpcBehaviour npc)
        {
            if (npc == null) return null;
            foreach (Component c in npc.GetComponentsInChildren<Component>(true))
            {
                if (c == null) continue;
                string type = c.GetType().Name;
                // "StateMachine" is 12 characters, so the type name must have a prefix before it;
                // "SlimeStateMachine" gives "slime". The first matching component, inactive
                // children included, decides.
                if (type.Length > 12 && type.EndsWith("StateMachine", StringComparison.Ordinal)) return type.Substring(0, type.Length - 12).ToLowerInvariant();
            }
            return null;
        }
    }

    /// <summary>Waits a little before doing something, and gives up if the round starts or ends in the meantime.</summary>
    internal class JinwooKitLater : MonoBehaviour
    {
        /// <summary>
        /// Absolute Time.time at which the action is due.
        /// </summary>
        private float at;
        private Action action;

        public void Init(float delay, Action action)
        {
            // A negative delay counts as 0, so the action runs on the first Update; at Time.time
            // 10 with delay 1.5, at becomes 11.5.
            at = Time.time + Mathf.Max(0f, delay);
            this.action = action;
            // Both round events destroy the host, so a step queued in one round cannot run in the
            // next.
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        private void Stop()
        {
            // Unity's overloaded comparison makes this a no-op when the component is already
            // destroyed.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            if (Time.time < at) return;
            // A throwing action is logged as a warning and the host is still destroyed, so each
            // action runs at most once.
            try { action?.Invoke(); } catch (Exception e) { Plugin.Log.LogWarning("A delayed spell step failed: " + e.Message); }
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            // The events are static, so without this they would keep references to destroyed
            // components.
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }

    /// <summary>Small shared bits for the extra cast effects.</summary>
    internal abstract class JinwooKitFx : MonoBehaviour
    {
        /// <summary>
        /// Seconds since the effect started; life is its total length, which a subclass sets while
        /// building (the burst uses 0.7).
        /// </summary>
        protected float t;
        protected float life = 1f;
        /// <summary>
        /// Materials this effect owns, destroyed with it in OnDestroy.
        /// </summary>
        private readonly List<Material> mats = new List<Material>();
        /// <summary>
        /// Makes Hook add the handlers once, and lets OnDestroy remove them only when they were
        /// added.
        /// </summary>
        private bool hooked;

        protected abstract void Tick(float k);

        protected void Hook()
        {
            if (hooked) return;
            hooked = true;
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        protected Material Mat(Color c)
        {
            Material m = Fx.Tinted(c);
            // Unlike Solid, the result is recorded unchecked; the null check in OnDestroy covers
            // both.
            mats.Add(m);
            return m;
        }

        protected Material Solid(Color c, float glow)
        {
            Material m = Fx.Solid(c, glow, false);
            if (m != null) mats.Add(m);
            return m;
        }

        protected LineRenderer Line(string name, int points, bool loop = false)
        {
            LineRenderer lr = Fx.NewLine(transform, name);
            lr.sharedMaterial = Fx.SoftLine;
            // A line always keeps at least two points.
            lr.positionCount = Mathf.Max(2, points);
            lr.loop = loop;
            return lr;
        }

        protected Transform Part(Transform parent, PrimitiveType type, Vector3 pos, Vector3 scale, Vector3 euler, Material mat)
        {
            // A null parent means the effect's own transform.
            GameObject go = Fx.Part(parent != null ? parent : transform, type, pos, scale, euler, mat);
            return go != null ? go.transform : null;
        }

        /// <summary>Sets the points of a ring of "radius" around "center", lying in the plane of the two unit vectors.</summary>
        protected static void Ring(LineRenderer lr, Vector3 center, Vector3 a, Vector3 b, float radius, float turn)
        {
            int n = lr.positionCount;
            for (int i = 0; i < n; i++)
            {
                // Points are spaced evenly by 2π/n, and turn shifts the start. With n = 4 and turn
                // 0, the points are center plus a·r, b·r, −a·r and −b·r. A looped line closes the
                // circle, so the first point is not repeated. a and b must be perpendicular unit
                // vectors for the result to be round.
                float ang = (float)i / n * Mathf.PI * 2f + turn;
                lr.SetPosition(i, center + (a * Mathf.Cos(ang) + b * Mathf.Sin(ang)) * radius);
            }
        }

        public void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        protected virtual void Update()
        {
            t += Time.deltaTime;
            if (t >= life) { Destroy(gameObject); return; }
            // Tick only runs while t is below life, so it sees k from 0 up to just under 1. Any
            // exception in Tick silently ends the effect.
            try { Tick(Mathf.Clamp01(t / life)); } catch (Exception) { Destroy(gameObject); }
        }

        protected virtual void OnDestroy()
        {
            if (hooked) { RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill; }
            foreach (Material m in mats) if (m != null) Destroy(m);
        }
    }

    /// <summary>A burst where something has just happened: an expanding ring and a handful of sparks.</summary>
    internal class JinwooKitBurstFx : JinwooKitFx
    {
        private LineRenderer ring, ring2;
        private ParticleSystem sparks;
        private Color color, color2;
        private float radius;
        private bool flat;

        public static void Play(Vector3 at, float radius, Color color, Color color2, int sparksCount = 20, bool flat = true)
        {
            if (Fx.LineMaterial == null) return;
            new GameObject("MOD_W20Burst").AddComponent<JinwooKitBurstFx>().Init(at, radius, color, color2, sparksCount, flat);
        }

        private void Init(Vector3 at, float radius, Color color, Color color2, int count, bool flat)
        {
            transform.position = at;
            // A radius below 0.2 is raised to 0.2.
            this.radius = Mathf.Max(0.2f, radius);
            this.color = color;
            this.color2 = color2;
            this.flat = flat;
            life = 0.7f;

            ring = Line("ring", 40, true);
            ring2 = Line("ring2", 32, true);
            // The particle count handed over is clamped to 0..200; if no system comes back, the
            // emit loop stops at once.
            sparks = Fx.NewParticles(transform, "sparks", Mathf.Clamp(count, 0, 200), 0.6f);
            for (int i = 0; i < count; i++)
            {
                if (sparks == null) break;
                Vector3 dir = UnityEngine.Random.onUnitSphere;
                // Flat bursts fold every spark into the upper half and halve its upward part.
                if (flat) dir.y = Mathf.Abs(dir.y) * 0.5f;
                // Spark speed scales with radius, and even and odd sparks alternate between the
                // two colours.
                Fx.Emit(sparks, at, dir * this.radius * UnityEngine.Random.Range(1.5f, 3.5f), UnityEngine.Random.Range(0.05f, 0.14f), UnityEngine.Random.Range(0.3f, 0.7f), i % 2 == 0 ? color : color2);
            }
            Hook();
        }

        protected override void Tick(float k)
        {
            // An ease-out curve: at k = 0.5, grow = 1 − 0.25 = 0.75, so the rings reach three
            // quarters of their size at half life.
            float grow = 1f - (1f - k) * (1f - k);
            Vector3 a = Vector3.right, b = Vector3.forward;
            if (!flat)
            {
                // upright, facing the camera
                Camera cam = Camera.main;
                Vector3 toCam = cam != null ? (transform.position - cam.transform.position).normalized : Vector3.forward;
                a = Vector3.Cross(toCam, Vector3.up).normalized;
                // Looking straight up or down makes the cross product vanish, so right is used
                // instead.
                if (a.sqrMagnitude < 1e-4f) a = Vector3.right;
                // The second axis completes a plane square to the view direction, so the rings
                // face the camera.
                b = Vector3.Cross(toCam, a).normalized;
            }
            Ring(ring, transform.position, a, b, radius * grow, 0f);
            Ring(ring2, transform.position, a, b, radius * 0.6f * grow, 0f);
            Fx.SetLine(ring, color, 1f - k, 0.12f * (1f - k) + 0.02f);
            Fx.SetLine(ring2, color2, 0.8f * (1f - k), 0.08f);
        }
    }

    /// <summary>
    /// A marker pointed at a place or a player, drawn on the local screen: a pulsing dot and a distance that's worked out
    /// every frame. It's on the screen, not in the world, so only the local player sees it.
    /// </summary>
    internal class JinwooKitScreenMarker : MonoBehaviour
    {
        /// <summary>
        /// Created on the first Show, kept across scene loads and shared by every marker.
        /// </summary>
        private static Canvas canvas;

        private Vector3 point;
        private Transform follow;
        private float until;
        private TMPro.TextMeshProUGUI label;
        private UnityEngine.UI.Image dot;
        private string text;
        private Color color;

        public static JinwooKitScreenMarker Show(Vector3 point, Transform follow, string text, Color color, float seconds)
        {
            if (canvas == null)
            {
                GameObject c = new GameObject("MOD_W20Markers");
                UnityEngine.Object.DontDestroyOnLoad(c);
                canvas = c.AddComponent<Canvas>();
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                canvas.sortingOrder = 29000;
            }
            JinwooKitScreenMarker m = new GameObject("marker").AddComponent<JinwooKitScreenMarker>();
            m.transform.SetParent(canvas.transform, false);
            m.point = point;
            m.follow = follow;
            m.text = text;
            m.color = color;
            // Absolute expiry time; LateUpdate checks it before anything else.
            m.until = Time.time + seconds;
            m.Build();
            // Each marker subscribes its own Kill; OnDestroy removes it.
            RoundEvents.Started += m.Kill;
            RoundEvents.Ended += m.Kill;
            return m;
        }

        private void Build()
        {
            dot = new GameObject("dot").AddComponent<UnityEngine.UI.Image>();
            dot.transform.SetParent(transform, false);
            dot.raycastTarget = false;
            dot.rectTransform.sizeDelta = new Vector2(18f, 18f);
            dot.color = color;

            // The label is optional: with no font, or on any exception, the marker shows only the
            // dot, and LateUpdate skips the null label.
            try
            {
                // any font the game already has will do
                TMPro.TMP_FontAsset font = null;
                TMPro.TMP_Text sample = UnityEngine.Object.FindFirstObjectByType<TMPro.TMP_Text>(FindObjectsInactive.Include);
                if (sample != null) font = sample.font;
                if (font == null) font = TMPro.TMP_Settings.defaultFontAsset;
                if (font == null) return;
                label = new GameObject("label").AddComponent<TMPro.TextMeshProUGUI>();
                label.transform.SetParent(transform, false);
                label.raycastTarget = false;
                label.font = font;
                label.fontSize = 18;
                label.alignment = TMPro.TextAlignmentOptions.Top;
                label.color = color;
                label.rectTransform.sizeDelta = new Vector2(260f, 40f);
                label.rectTransform.anchoredPosition = new Vector2(0f, -24f);
            }
            catch (Exception) { label = null; }
        }

        public void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        private void LateUpdate()
        {
            if (Time.time >= until) { Destroy(gameObject); return; }
            Camera cam = Camera.main;
            // With no camera or no dot, nothing moves this frame, though expiry still applies.
            if (cam == null || dot == null) return;

            // While the follow target exists, the point is recomputed 2.2 units above it each
            // frame; once it is destroyed, the last point stays.
            if (follow != null) point = follow.position + Vector3.up * 2.2f;

            Vector3 s = cam.WorldToScreenPoint(point);
            // WorldToScreenPoint gives a negative z for points behind the camera, where x comes
            // out mirrored, so x is flipped back and the dot is pinned low.
            if (s.z < 0f)
            {
                // behind you: pin it to the bottom edge of the screen
                s.x = Screen.width - s.x;
                s.y = 20f;
            }
            // Keeps the dot 20 pixels inside every edge; on a 1920-wide screen, an x of 2500
            // becomes 1900.
            s.x = Mathf.Clamp(s.x, 20f, Screen.width - 20f);
            s.y = Mathf.Clamp(s.y, 20f, Screen.height - 20f);
            transform.position = new Vector3(s.x, s.y, 0f);

            // gentle pulse, so it isn't missed
            float pulse = 0.75f + Mathf.Sin(Time.time * 5f) * 0.25f;
            dot.color = new Color(color.r, color.g, color.b, pulse);
            // The 45° turn shows the square image as a diamond.
            dot.transform.localRotation = Quaternion.Euler(0f, 0f, 45f);

            // Distance is measured from the camera, not the player, and rounded to whole metres;
            // 12.6 shows as "13 m".
            float dist = Vector3.Distance(cam.transform.position, point);
            if (label != null) label.text = text + "  " + Mathf.RoundToInt(dist) + " m";
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }
}
