using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Shared timed-FX base: a MonoBehaviour root that ticks its own clock, dies at the end of its
    // life, and clears when the round starts or ends. Materials it hands out are freed on destroy.
    internal abstract class VenusaurTimedFx : MonoBehaviour
    {
        protected float t;
        private readonly List<Material> mats = new List<Material>();
        protected float life = 1f;

        protected abstract void Tick(float k);

        /// <summary>
        /// Subclasses that override Awake must call base.Awake, or the round-start and round-end
        /// clear never fires for them.
        /// </summary>
        protected virtual void Awake()
        {
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        /// <summary>
        /// Materials made through Mat are tracked and destroyed in OnDestroy.
        /// </summary>
        protected Material Mat(Color c)
        {
            Material m = Fx.Tinted(c);
            mats.Add(m);
            return m;
        }

        protected LineRenderer Line(string name, int points)
        {
            LineRenderer lr = Fx.NewLine(transform, name);
            lr.sharedMaterial = Fx.SoftLine;
            // At least two points are required because Ring divides by n - 1.
            lr.positionCount = Mathf.Max(2, points);
            return lr;
        }

        protected void Kill() { if (this != null) Destroy(gameObject); }

        protected virtual void Update()
        {
            t += Time.deltaTime;
            // The lifetime check comes before Tick, so an expired effect never ticks again.
            if (t >= life) { Destroy(gameObject); return; }
            // An exception in a subclass's Tick destroys the effect instead of repeating every
            // frame. The 0.01 s floor on life avoids dividing by zero.
            try { Tick(Mathf.Clamp01(t / Mathf.Max(0.01f, life))); }
            catch (Exception) { Destroy(gameObject); }
        }

        protected virtual void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            foreach (Material m in mats) if (m != null) Destroy(m);
        }

        // k 0..1 is the lifetime fraction; rise and fall are fractions of the lifetime.
        protected static float Envelope(float k, float rise, float fall) =>
            Mathf.Clamp01(k / Mathf.Max(0.001f, rise)) * Mathf.Clamp01((1f - k) / Mathf.Max(0.001f, fall));

        // Re-trace a line's points as a wobbling ring of radius r around c, in the plane of u/v.
        protected static void Ring(LineRenderer lr, Vector3 c, Vector3 u, Vector3 v, float r, float wobble, float phase)
        {
            int n = lr.positionCount;
            for (int i = 0; i < n; i++)
            {
                // The first point is at angle 0 and the last at 2π, so the ring closes on itself.
                float a = (i / (float)(n - 1)) * Mathf.PI * 2f;
                // Five lobes push the radius in and out by r × wobble. With wobble = 0 the ring is
                // a true circle.
                float rr = r * (1f + wobble * Mathf.Sin(a * 5f + phase));
                lr.SetPosition(i, c + (u * Mathf.Cos(a) + v * Mathf.Sin(a)) * rr);
            }
        }

        protected static Pawn PawnOf(uint id)
        {
            // An id of 0 means no object.
            if (id == 0) return null;
            return SakuraHeal.PawnById(id);
        }

        protected static NpcBehaviour NpcOf(uint id)
        {
            if (id == 0) return null;
            NetworkIdentity ni;
            if (NetworkClient.spawned.TryGetValue(id, out ni) && ni != null)
                return ni.GetComponent<NpcBehaviour>();
            // The client's spawned table is checked first, and the server's only while a server is
            // running.
            if (NetworkServer.active && NetworkServer.spawned.TryGetValue(id, out ni) && ni != null)
                return ni.GetComponent<NpcBehaviour>();
            return null;
        }
    }
}
