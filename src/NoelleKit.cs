/*
 * Builds spell components on a template object with cloned, visual-free spell data. It also
 * supplies server-side lookups, healing and teammate checks, floor and axis math, and builders for
 * line renderers and primitive shapes used in effects. NoelleFxBase drives a timed effect:
 * subclasses set life, call Hook to tie themselves to round changes, and get a 0..1 progress in
 * Tick each frame; tinted materials collected in mats are destroyed with the effect. NoelleGuard
 * scales or blocks damage to one player for a while. It is registered as a PlayerHits filter under
 * a key made from the player and a name, so repeat grants merge into one guard.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;

namespace JujutsuWand
{
    // Shared machinery for the 8th wand
    internal static class NoelleKit
    {
        // Catalog.Data + fallback + rename + no spawn visuals
        public static T Add<T>(GameObject tpl, Catalog c, YAPYAP.SpellData fallback,
            string name, string key, int charges, float recharge, bool secret,
            params string[] donors) where T : YAPYAP.Spell
        {
            T sp = tpl.AddComponent<T>();
            // Clones the catalog's data for the donor names, or the fallback when that is null,
            // renames and keys it with the given charges and recharge, and strips its visuals. The
            // same data object is then registered for type T in SpellDataStore.
            YAPYAP.SpellData d = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data(donors) ?? fallback, name, key, charges, recharge, 1f));
            sp.spellData = d;
            sp.isSecret = secret;
            SpellDataStore.Set(typeof(T), d);
            return sp;
        }

        public static T ById<T>(uint netId) where T : Component
        {
            // 0 means none. The client table is checked first, then the server table while a
            // server runs; the result is also null when the object has no T.
            if (netId == 0) return null;
            NetworkIdentity id;
            if (NetworkClient.spawned.TryGetValue(netId, out id) && id != null)
                return id.GetComponent<T>();
            if (NetworkServer.active && NetworkServer.spawned.TryGetValue(netId, out id) && id != null)
                return id.GetComponent<T>();
            return null;
        }

        public static YAPYAP.Pawn Pawn(NetworkIdentity id)
        {
            return id != null ? id.GetComponent<YAPYAP.Pawn>() : null;
        }

        public static List<YAPYAP.Pawn> PlayersNear(Vector3 center, float radius)
        {
            List<YAPYAP.Pawn> list = new List<YAPYAP.Pawn>();
            foreach (YAPYAP.Pawn p in ShadowHelpers.Players())
            {
                // Skips missing and dead players and players without a hurtbox; distance is
                // measured in full 3D, and the boundary is included.
                if (p == null || p.IsDead || p.Hurtbox == null) continue;
                if ((p.transform.position - center).sqrMagnitude > radius * radius) continue;
                list.Add(p);
            }
            return list;
        }

        public static void Heal(YAPYAP.Pawn p, int amount)
        {
            // Runs on the server only; non-positive amounts, dead players and players already at
            // full health are ignored.
            if (!NetworkServer.active || p == null || p.IsDead || p.Hurtbox == null || amount <= 0) return;
            YAPYAP.PawnHurtbox hb = p.Hurtbox;
            if (hb.Health >= hb.MaxHealth) return;
            // The heal is capped at the missing health: at 80 of 100 with an amount of 50, it
            // applies 20.
            hb.SvApplyHeal(Mathf.Min(amount, hb.MaxHealth - hb.Health));
        }

        public static YAPYAP.Pawn TeammateFrom(YAPYAP.PawnHurtbox hb, YAPYAP.Pawn caster)
        {
            // Finds the Pawn that owns the hurtbox, then applies the same exclusions as
            // CharmyShared.AimedMate.
            YAPYAP.Pawn p = hb != null ? hb.GetComponentInParent<YAPYAP.Pawn>() : null;
            if (p == null || p == caster || p.IsDead) return null;
            if (p.GetComponent<YAPYAP.PawnAIFollower>() != null) return null;
            return p;
        }

        public static Vector3 Floor(Vector3 at, Transform ignore)
        {
            // Probes from half a unit above the point with 6 as the search reach, ignoring the
            // given transform.
            return Combat.GroundBelow(at + Vector3.up * 0.5f, ignore, 6f);
        }

        public static Vector3 Flat(Vector3 v)
        {
            v.y = 0f;
            // Horizontal direction only; a vertical or zero vector falls back to world forward.
            return v.sqrMagnitude > 1e-6f ? v.normalized : Vector3.forward;
        }

        public static void Axes(Vector3 n, out Vector3 a, out Vector3 b)
        {
            n = n.sqrMagnitude > 1e-6f ? n.normalized : Vector3.up;
            // World forward is used as the helper axis when n is near vertical, so the cross
            // product doesn't vanish. a and b come out as unit vectors perpendicular to n and to
            // each other, and Circle then draws in the plane facing n.
            a = Vector3.Cross(n, Mathf.Abs(n.y) > 0.9f ? Vector3.forward : Vector3.up).normalized;
            b = Vector3.Cross(n, a).normalized;
        }

        public static void Circle(LineRenderer lr, Vector3 center, float radius,
            Vector3 a, Vector3 b, float turn = 0f, float wobble = 0f, int lobes = 0)
        {
            if (lr == null) return;
            int n = lr.positionCount;
            for (int i = 0; i < n; i++)
            {
                float an = (float)i / n * Mathf.PI * 2f + turn;
                // Lobes add a sine ripple to the radius: wobble 0.1 with 3 lobes varies it between
                // 0.9 and 1.1 times, with three bumps per turn. With lobes at 0, wobble is
                // ignored.
                float r = radius * (1f + (lobes > 0 ? wobble * Mathf.Sin(an * lobes) : 0f));
                lr.SetPosition(i, center + (a * Mathf.Cos(an) + b * Mathf.Sin(an)) * r);
            }
        }

        public static LineRenderer Line(Transform parent, string name, int points, bool loop = false, bool soft = true)
        {
            LineRenderer lr = Fx.NewLine(parent, name);
            if (soft) lr.sharedMaterial = Fx.SoftLine;
            // At least 2 points, so there is always a segment.
            lr.positionCount = Mathf.Max(2, points);
            lr.loop = loop;
            return lr;
        }

        public static GameObject Shape(Transform parent, PrimitiveType type, Vector3 localPos, Vector3 scale,
            Color c, List<Material> owned)
        {
            GameObject go = GameObject.CreatePrimitive(type);
            Collider col = go.GetComponent<Collider>();
            // The collider is removed so the shape doesn't take part in physics or raycasts.
            if (col != null) UnityEngine.Object.Destroy(col);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPos;
            go.transform.localScale = scale;
            Renderer r = go.GetComponent<Renderer>();
            Material m = Fx.Tinted(c);
            // Tinted materials go into owned so whoever keeps that list can destroy them. NoelleFxBase
            // does this in OnDestroy.
            if (m != null) { r.sharedMaterial = m; if (owned != null) owned.Add(m); }
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
            return go;
        }

        // A glowing core's brightness/alpha
        public static void Tint(Material m, Color c, float alpha)
        {
            // Only alpha is scaled, by the factor clamped to 0..1.
            c.a *= Mathf.Clamp01(alpha);
            Fx.SetColor(m, c);
        }
    }

    internal abstract class NoelleFxBase : MonoBehaviour
    {
        protected float t;
        /// <summary>
        /// Seconds the effect lasts. A value of 0 or less makes k 1 at once and destroys the effect
        /// on its first Update.
        /// </summary>
        protected float life = 1f;
        protected readonly List<Material> mats = new List<Material>();
        protected abstract void Tick(float k);

        protected void Hook()
        {
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        protected void Kill()
        {
            if (this != null) UnityEngine.Object.Destroy(gameObject);
        }

        protected virtual void Update()
        {
            t += Time.deltaTime;
            // k is the progress from 0 to 1; Tick still runs with k at 1 on the last frame before
            // destruction.
            float k = life > 0f ? Mathf.Clamp01(t / life) : 1f;
            Tick(k);
            if (t >= life) UnityEngine.Object.Destroy(gameObject);
        }

        protected virtual void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            // Frees the tinted materials that Shape added to this list.
            foreach (Material m in mats)
                if (m != null) UnityEngine.Object.Destroy(m);
        }
    }

    internal class NoelleGuard : MonoBehaviour
    {
        /// <summary>
        /// Live guards by key; the key holds the name and the player's netId, so there is one guard
        /// per player per name.
        /// </summary>
        private static readonly Dictionary<string, NoelleGuard> Active = new Dictionary<string, NoelleGuard>();

        private YAPYAP.Pawn pawn;
        private string key;
        private float until;
        private float factor;
        private Func<PlayerHits.Hit, bool> when;

        public static void Add(YAPYAP.Pawn pawn, string name, float seconds, float factor,
            Func<PlayerHits.Hit, bool> when = null)
        {
            if (!NetworkServer.active || pawn == null) return;
            string k = "W08Guard_" + name + "_" + pawn.netId;
            NoelleGuard ex;
            if (Active.TryGetValue(k, out ex) && ex != null)
            {
                // A repeat grant on the same player and name extends to the later end time and
                // keeps the smaller factor, so 0.5 followed by 0.2 leaves 0.2; the first grant's
                // condition stays in place.
                ex.until = Mathf.Max(ex.until, Time.time + seconds);
                ex.factor = Mathf.Min(ex.factor, factor);
                return;
            }
            GameObject go = new GameObject("MOD_W08Guard");
            NoelleGuard g = go.AddComponent<NoelleGuard>();
            g.pawn = pawn;
            g.key = k;
            g.until = Time.time + seconds;
            // The factor is clamped to 0..1, and 0 means the hit is blocked outright.
            g.factor = Mathf.Clamp01(factor);
            g.when = when;
            Active[k] = g;
            // Blocking guards register with priority 0 and scaling guards with 100.
            PlayerHits.AddFilter(k, factor <= 0f ? 0 : 100, g.Filter);
            RoundEvents.Started += g.Stop;
            RoundEvents.Ended += g.Stop;
        }

        public static void Remove(YAPYAP.Pawn pawn, string name)
        {
            if (pawn == null) return;
            NoelleGuard g;
            if (Active.TryGetValue("W08Guard_" + name + "_" + pawn.netId, out g) && g != null) g.Stop();
        }

        private void Filter(PlayerHits.Hit hit)
        {
            // Ignores hits on other players, and hits after expiry even before Update removes the
            // guard; a condition that returns false leaves the hit untouched.
            if (hit == null || hit.Pawn != pawn || Time.time >= until) return;
            if (when != null && !when(hit)) return;
            if (factor <= 0f) hit.Blocked = true;
            else
            {
                // Damage and impact force are both scaled: 30 damage with a factor of 0.4 becomes
                // 12.
                hit.Damage = Mathf.RoundToInt(hit.Damage * factor);
                hit.ImpactForce *= factor;
            }
        }

        private void Stop() { if (this != null) UnityEngine.Object.Destroy(gameObject); }

        private void Update()
        {
            // The guard ends when its player is gone or dead, or when its time runs out.
            if (pawn == null || pawn.IsDead || Time.time >= until) UnityEngine.Object.Destroy(gameObject);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            // The filter is unregistered, and the Active entry is removed only while it still
            // points to this guard.
            PlayerHits.RemoveFilter(key);
            NoelleGuard g;
            if (key != null && Active.TryGetValue(key, out g) && g == this) Active.Remove(key);
        }
    }
}
