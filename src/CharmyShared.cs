/*
 * Holds the spell base class and shared helpers for one wand's spells. The base class fills in
 * missing spell data and offers shortcuts for refunds, aiming, target lookup and sounds. The
 * static toolkit turns network ids into objects and their centers, moves monsters on the server,
 * finds walls, teammates and floor spots, and draws rings with line renderers. CharmyScreenTint
 * keeps at most one overlay that fades a tint in and out, and CharmyLater runs one action after a
 * delay. Both subscribe to round start and round end so that a round change destroys them, and
 * both unsubscribe in OnDestroy.
 */
using System;
using Mirror;
using UnityEngine;

namespace JujutsuWand
{
    // Base for the 9th wand's spells. Spell data comes from the store when unset
    public abstract class CharmySpellBase : YAPYAP.Spell
    {
        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            // Spell data is fetched from the store for this instance only when nothing assigned it
            // earlier, and it is filled before base.Awake is called.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        protected void Refund(string what, string why) => BellatrixShared.Refund(this, what, why);

        protected YAPYAP.Pawn Named(float id)
        {
            // Resolves the numeric id relative to the caster's Pawn; when there is no caster
            // identity, null is passed in place of a Pawn.
            return Who.Named(id, NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<YAPYAP.Pawn>() : null);
        }

        protected Vector3 TipOr(Vector3 fallback)
        {
            Vector3 v;
            // Uses the wand tip when PokeAim can find it, and otherwise the caller's fallback
            // point.
            return PokeAim.WandTip(this, out v) ? v : fallback;
        }

        protected void Sound(Vector3 at, bool impact = false)
        {
            // Without spell data there is no event to play, so the call does nothing; the impact
            // flag picks the impact event over the start event.
            if (spellData == null) return;
            Fx.PlaySound(impact ? spellData.impactEvent : spellData.startEvent, at);
        }
    }

    // Lookups and helpers for the 9th wand
    internal static class CharmyShared
    {
        public static NetworkIdentity Identity(uint id)
        {
            // Id 0 means no object. The client's spawned table is checked first, and the server's
            // table only while a server is running, so a host finds objects in either; a destroyed
            // object left in a table counts as missing.
            if (id == 0) return null;
            NetworkIdentity n;
            if (NetworkClient.spawned.TryGetValue(id, out n) && n != null) return n;
            if (NetworkServer.active && NetworkServer.spawned.TryGetValue(id, out n) && n != null) return n;
            return null;
        }

        public static YAPYAP.NpcBehaviour Npc(uint id)
        {
            NetworkIdentity n = Identity(id);
            return n != null ? n.GetComponent<YAPYAP.NpcBehaviour>() : null;
        }

        // Middle of whatever the id names
        public static bool Center(uint id, out Vector3 at)
        {
            at = Vector3.zero;
            NetworkIdentity n = Identity(id);
            if (n == null) return false;
            YAPYAP.NpcBehaviour npc = n.GetComponent<YAPYAP.NpcBehaviour>();
            if (npc != null) { at = npc.CenterPosition; return true; }
            if (n.GetComponent<YAPYAP.Pawn>() != null)
            {
                // Players get a point 1.1 units above their feet, scaled by their height scale
                // clamped to 0.3..3; a y scale of 2 gives 2.2 units up, and a scale of 5 is
                // clamped to 3, giving 3.3.
                at = n.transform.position + Vector3.up * 1.1f * Mathf.Clamp(n.transform.localScale.y, 0.3f, 3f);
                return true;
            }
            // Other objects use the bounds center of their first child renderer, or their
            // transform position if they have no renderer; every resolved id returns true.
            Renderer r = n.GetComponentInChildren<Renderer>();
            at = r != null ? r.bounds.center : n.transform.position;
            return true;
        }

        // Id of what a Combat hit named
        public static uint IdOf(Combat.TargetHit hit, out Vector3 at)
        {
            // An NPC hit reports its center and net id. A player hit keeps the raw hit point and
            // reports the parent Pawn's id, or the player component's own id when no Pawn is
            // found. Anything else returns 0, which Identity treats as none.
            at = hit.Point;
            if (hit.Npc != null) { at = hit.Npc.CenterPosition; return hit.Npc.netId; }
            if (hit.Player != null)
            {
                YAPYAP.Pawn p = hit.Player.GetComponentInParent<YAPYAP.Pawn>();
                return p != null ? p.netId : hit.Player.netId;
            }
            return 0;
        }

        public static int NpcHealth(YAPYAP.NpcBehaviour npc)
        {
            if (npc == null) return 0;
            // The search includes inactive children; a monster without a hurtbox reads as 0
            // health, the same as a null monster.
            YAPYAP.NpcHurtbox hb = npc.GetComponentInChildren<YAPYAP.NpcHurtbox>(true);
            return hb != null ? hb.Health : 0;
        }

        // Moves a monster on the server, through its agent when it can
        public static bool WarpNpc(YAPYAP.NpcBehaviour npc, Vector3 dest)
        {
            // Only the server moves monsters; on clients this returns false.
            if (npc == null || !NetworkServer.active) return false;
            try
            {
                UnityEngine.AI.NavMeshAgent a = npc.Agent;
                // Warp is used only when the agent exists, is enabled and is on a navmesh. If any
                // of these fails, or Warp returns false, the transform and rigidbody are set
                // directly so the move still happens.
                if (a != null && a.enabled && a.isOnNavMesh && a.Warp(dest)) return true;
                npc.transform.position = dest;
                if (npc.Rigidbody != null) npc.Rigidbody.position = dest;
                return true;
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Couldn't move a monster: " + e.Message);
                return false;
            }
        }

        // Nearest solid hit along the cast, skipping what can be passed through
        public static bool WallHit(Vector3 from, Vector3 dir, float range, float radius,
            Transform casterRoot, out Vector3 point, out Vector3 normal)
        {
            // These defaults, the far end of the cast and a normal pointing back along it, are
            // returned with false when nothing solid is hit.
            point = from + dir * range;
            normal = -dir;
            // The radius is kept at 0.05 or more so a zero radius still sweeps; all layers are
            // tested and triggers are ignored.
            RaycastHit[] hits = Physics.SphereCastAll(from, Mathf.Max(0.05f, radius), dir, range, ~0,
                QueryTriggerInteraction.Ignore);
            float near = float.MaxValue;
            bool on = false;
            foreach (RaycastHit h in hits)
            {
                // SphereCastAll returns hits in no set order, so the nearest valid hit is tracked
                // here. A distance of 0 marks colliders already overlapping the start sphere, and
                // these are skipped.
                if (h.distance <= 0f || h.distance >= near) continue;
                if (Combat.IsPassable(h.collider, casterRoot)) continue;
                near = h.distance;
                point = from + dir * h.distance;
                // The point lies on the cast line at the hit distance, not at the contact point; a
                // near-zero hit normal falls back to facing the caster.
                normal = h.normal.sqrMagnitude > 0.01f ? h.normal.normalized : -dir;
                on = true;
            }
            return on;
        }

        // Living teammate the caster aims at
        public static YAPYAP.Pawn AimedMate(YAPYAP.Pawn caster, NetworkIdentity casterId, NetworkIdentity wand, float range)
        {
            if (caster == null) return null;
            Vector3 origin, dir;
            PokeAim.Get(caster, out origin, out dir);
            // Casts from PokeAim's origin and direction with a 0.4 radius.
            Combat.TargetHit h = Combat.CastForTarget(casterId, wand, origin, dir, range, 0.4f);
            YAPYAP.Pawn p = h.Player != null ? h.Player.GetComponentInParent<YAPYAP.Pawn>() : null;
            // Rejects misses, the caster itself and dead players, and then any pawn that carries a
            // PawnAIFollower.
            if (p == null || p == caster || p.IsDead) return null;
            if (p.GetComponent<YAPYAP.PawnAIFollower>() != null) return null;
            return p;
        }

        // Floor spot around `from` at horizontal distance `dist`
        public static bool FloorNear(Vector3 from, float dist, out Vector3 spot)
        {
            // Tries up to 10 random headings at the given horizontal distance. It keeps the first
            // probe where Decoys.OnFloor succeeds with 1.5 and the line between points one unit
            // above the start and the spot is not blocked by a wall.
            for (int i = 0; i < 10; i++)
            {
                float a = UnityEngine.Random.value * Mathf.PI * 2f;
                Vector3 probe = from + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * dist;
                if (Decoys.OnFloor(probe, 1.5f, out spot)
                    && !Combat.BlockedByWall(from + Vector3.up, spot + Vector3.up, null, null))
                    return true;
            }
            // If all 10 tries fail, it settles for floor at the start point itself, with 2 passed
            // to OnFloor.
            return Decoys.OnFloor(from, 2f, out spot);
        }

        public static LineRenderer Ring(Transform parent, string name, int points = 48)
        {
            LineRenderer lr = Fx.NewLine(parent, name);
            lr.loop = true;
            // At least 3 points, so the looped line still forms a shape.
            lr.positionCount = Mathf.Max(3, points);
            return lr;
        }

        public static void SetRing(LineRenderer lr, Vector3 c, Vector3 a, Vector3 b, float r, float phase = 0f)
        {
            if (lr == null) return;
            int n = lr.positionCount;
            for (int i = 0; i < n; i++)
            {
                // Points are spread evenly over a full turn and rotated by phase; with 48 points
                // each step is 7.5 degrees. The result is a true circle of radius r only when a
                // and b are perpendicular unit vectors.
                float an = (float)i / n * Mathf.PI * 2f + phase;
                lr.SetPosition(i, c + (a * Mathf.Cos(an) + b * Mathf.Sin(an)) * r);
            }
        }

        // Axes that face the camera so the pattern reads from any angle
        public static void ViewAxes(Vector3 at, out Vector3 a, out Vector3 b)
        {
            Camera cam = Camera.main;
            // Without a main camera the view direction is world forward; a camera sitting on the
            // point also falls back to forward.
            Vector3 fwd = cam != null ? at - cam.transform.position : Vector3.forward;
            if (fwd.sqrMagnitude < 1e-4f) fwd = Vector3.forward;
            fwd.Normalize();
            a = Vector3.Cross(fwd, Vector3.up);
            // Looking straight up or down makes the cross product with up vanish, so world right
            // is used instead; b then completes a frame perpendicular to both.
            if (a.sqrMagnitude < 1e-4f) a = Vector3.right;
            a.Normalize();
            b = Vector3.Cross(a, fwd).normalized;
        }

        /// <summary>
        /// Horizontal axes, for rings laid flat on the ground.
        /// </summary>
        public static void Flat(out Vector3 a, out Vector3 b) { a = Vector3.right; b = Vector3.forward; }

        public static bool LocalWithin(Vector3 center, float radius)
        {
            YAPYAP.Pawn me = YAPYAP.Pawn.LocalInstance;
            // Checks only the local player, and a missing or dead one is never within; a point
            // exactly on the radius counts as inside.
            return me != null && !me.IsDead && (me.transform.position - center).sqrMagnitude <= radius * radius;
        }
    }

    // Full-screen tint on an overlay canvas that fades in and out
    internal class CharmyScreenTint : MonoBehaviour
    {
        /// <summary>
        /// The one live tint, if any; Show reuses it instead of stacking canvases.
        /// </summary>
        private static CharmyScreenTint current;

        private UnityEngine.UI.Image veil;
        private Color color;
        private float until;
        /// <summary>
        /// Seconds since creation, used for the fade-in.
        /// </summary>
        private float t;

        public static void Show(Color color, float seconds)
        {
            if (current != null)
            {
                current.color = color;
                // A repeat call swaps the color at once and only ever extends the end time; with 1
                // second left, a new 0.5 second call keeps the 1 second.
                current.until = Mathf.Max(current.until, Time.time + seconds);
                return;
            }
            GameObject go = new GameObject("MOD_W09Tint");
            DontDestroyOnLoad(go);
            Canvas canvas = go.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // A high sorting order draws it over overlay canvases with lower orders; the image
            // takes no raycasts, so clicks pass through.
            canvas.sortingOrder = 29000;
            UnityEngine.UI.Image img = new GameObject("veil").AddComponent<UnityEngine.UI.Image>();
            img.transform.SetParent(go.transform, false);
            img.raycastTarget = false;
            RectTransform rt = img.rectTransform;
            // Anchors and offsets stretch the image over the whole canvas.
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero; rt.offsetMax = Vector2.zero;
            current = go.AddComponent<CharmyScreenTint>();
            current.veil = img;
            current.color = color;
            current.until = Time.time + seconds;
            // A round change removes the tint at once.
            RoundEvents.Started += HideNow;
            RoundEvents.Ended += HideNow;
        }

        public static void HideNow()
        {
            if (current != null) Destroy(current.gameObject);
        }

        private void Update()
        {
            t += Time.deltaTime;
            float left = until - Time.time;
            if (left <= 0f) { Destroy(gameObject); return; }
            // Alpha ramps up over the first third of a second and down over the last half second.
            // With color alpha 0.6, t at 0.1 and 2 seconds left, the alpha is 0.6 * 0.3 * 1 =
            // 0.18.
            float a = color.a * Mathf.Clamp01(t * 3f) * Mathf.Clamp01(left * 2f);
            if (veil != null) veil.color = new Color(color.r, color.g, color.b, a);
        }

        private void OnDestroy()
        {
            // Only the live instance clears the static slot.
            if (current == this) current = null;
            RoundEvents.Started -= HideNow;
            RoundEvents.Ended -= HideNow;
        }
    }

    // Delayed step that skips whatever round ended in between
    internal class CharmyLater : MonoBehaviour
    {
        private Action act;
        private float at;

        public static void Run(float delay, Action act)
        {
            // Each call makes its own object, so several delayed steps run independently.
            CharmyLater a = new GameObject("MOD_W09Later").AddComponent<CharmyLater>();
            a.act = act;
            // A negative delay counts as zero, so the action runs on the next Update.
            a.at = Time.time + Mathf.Max(0f, delay);
            RoundEvents.Started += a.Kill;
            RoundEvents.Ended += a.Kill;
        }

        /// <summary>
        /// The this != null check uses Unity's destroyed-object test, so a Kill reaching an already
        /// destroyed component does nothing.
        /// </summary>
        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            if (Time.time < at) return;
            // Exceptions are logged and swallowed, and the object is destroyed either way, so the
            // action runs at most once.
            try { act?.Invoke(); }
            catch (Exception e) { Plugin.Log.LogWarning("A delayed spell step failed: " + e.Message); }
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }
}
