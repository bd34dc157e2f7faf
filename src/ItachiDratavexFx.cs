using System;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using YAPYAP;
using Mirror;

namespace JujutsuWand
{
    // Dratavex Infinito, drawn: the target is surrounded by wooden crosses. Every cross
    // carries a copy of the target's body (or a dark stand-in where no copy can be made),
    // tied down with rope. The crosses rise out of the ground, then red blades fly in and
    // strike the target one after another, each with its own sound and sparks. When the
    // illusion ends the crosses sink back into the ground.
    internal class ItachiDratavexFx : MonoBehaviour
    {
        static readonly Dictionary<uint, ItachiDratavexFx> Active = new Dictionary<uint, ItachiDratavexFx>();

        const float Rise = 0.6f;   // how long the crosses take to come up out of the ground
        const float Sink = 0.9f;   // how long they take to go back in
        const float Approach = 0.35f; // the body's height above the foot of the cross
        const int MaxSwords = 14;  // blades kept at once; the oldest goes first

        uint id;
        NpcBehaviour npc;
        float duration, firstStab, interval;
        float endAt = -1f, t;
        EventReference stabSound;

        // The ring the target stands in; every cross is placed evenly around it.
        Vector3 center;       // the floor point the crosses are planted around
        float ringRadius, reach;
        Vector3 mid;          // the target's centre, updated every frame

        Material wood, rope, blade, edge, hilt;
        ParticleSystem mist, sparks;
        Light glow;

        class Cross { public Transform Root; public float BaseY, Drop; }
        readonly List<Cross> crosses = new List<Cross>();

        class Sword
        {
            public Transform T;
            public Vector3 Dir;          // where it comes from, outward from the target
            public float Born, Land;     // when it appears / when it meets the target
            public bool Landed;
            public Vector3 LocalPos;     // where it stuck, in the target's own space
            public Quaternion LocalRot;
        }
        readonly List<Sword> swords = new List<Sword>();

        // ------------------------------------------------------------------ entry points
        public static void Begin(uint id, Vector3 at, float duration, float firstStab, float interval,
            EventReference stab)
        {
            // A second Begin for the same target replaces the running illusion instead of stacking
            // another.
            if (Active.TryGetValue(id, out ItachiDratavexFx old) && old != null)
                Destroy(old.gameObject);
            var go = new GameObject("MOD_ItachiDratavex");
            var fx = go.AddComponent<ItachiDratavexFx>();
            Active[id] = fx;
            fx.Init(id, at, duration, firstStab, interval, stab);
        }

        public static void End(uint id)
        {
            // Starts the sink rather than destroying, so the crosses go back into the ground
            // first.
            if (Active.TryGetValue(id, out ItachiDratavexFx fx) && fx != null) fx.Finish();
        }

        // ------------------------------------------------------------------ build
        readonly List<Mesh> baked = new List<Mesh>();
        readonly List<Material> fading = new List<Material>();
        readonly List<Color> fadingBase = new List<Color>();
        readonly List<Material> owned = new List<Material>();

        Material Fade(Color c)
        {
            // Starts fully transparent; Update raises alpha toward the stored base colour as the
            // crosses rise.
            var m = Fx.Tinted(new Color(c.r, c.g, c.b, 0f));
            fading.Add(m);
            fadingBase.Add(c);
            return m;
        }
        Material Own(Material m) { owned.Add(m); return m; }

        void Init(uint id, Vector3 at, float duration, float firstStab, float interval, EventReference stab)
        {
            this.id = id;
            // Duration is held to 1..300 seconds; first stab and interval to at least 0.2s, so the
            // blade loop always moves forward.
            this.duration = Mathf.Clamp(duration, 1f, 300f);
            this.firstStab = Mathf.Max(0.2f, firstStab);
            this.interval = Mathf.Max(0.2f, interval);
            stabSound = stab;
            if (NetworkClient.spawned.TryGetValue(id, out NetworkIdentity identity) && identity != null)
                npc = identity.GetComponent<NpcBehaviour>();

            Bounds b = npc != null ? Transmute.BoundsOf(npc.gameObject) : new Bounds(at + Vector3.up, new Vector3(1f, 2f, 1f));
            // A model under 0.2 units tall is treated as missing and replaced by the default 1x2x1
            // box.
            if (b.size.y < 0.2f) b = new Bounds(at + Vector3.up, new Vector3(1f, 2f, 1f));
            mid = npc != null ? npc.CenterPosition : b.center;
            Transform copyRoot = npc != null ? npc.transform : null;
            // The floor search reaches half the target's height plus 4 units below the bounds
            // centre.
            center = Combat.FloorBelow(new Vector3(at.x, b.center.y, at.z), copyRoot, b.extents.y + 4f);
            // Ring radius and blade reach grow with the target's widest half-extent; a half-width
            // of 0.5 gives a 2.7 ring and a 1.8 reach.
            ringRadius = Mathf.Clamp(Mathf.Max(b.extents.x, b.extents.z) + 2.2f, 2.6f, 6f);
            reach = Mathf.Clamp(Mathf.Max(b.extents.x, b.extents.z) + 1.3f, 1.5f, 4f);

            wood = Own(Fx.Solid(new Color(0.30f, 0.17f, 0.09f), 0.08f, false));
            rope = Own(Fx.Solid(new Color(0.55f, 0.44f, 0.28f), 0.05f, false));
            blade = Own(Fx.Tinted(new Color(0.12f, 0.03f, 0.05f, 0.92f)));
            edge = Own(Fx.Tinted(new Color(1f, 0.22f, 0.15f, 0.70f)));
            hilt = Own(Fx.Tinted(new Color(0.08f, 0.05f, 0.05f, 0.95f)));

            // A copy of the target to stand on each cross. Where no copy can be made the
            // cross gets a dark stand-in instead, so the trap never goes up incomplete.
            GameObject template = null;
            // Renderers disabled here are re-enabled in finally, even if baking the copy throws.
            var hidden = new List<Renderer>();
            try
            {
                if (npc != null)
                {
                    // Hide the lower LODs while the copy is made, so only the main model is
                    // copied. Restored straight after.
                    foreach (LODGroup g in npc.GetComponentsInChildren<LODGroup>(true))
                    {
                        LOD[] lods = g.GetLODs();
                        // Starts at 1, leaving LOD 0, the main model, visible.
                        for (int li = 1; li < lods.Length; li++)
                            foreach (Renderer r in lods[li].renderers)
                                if (r != null && r.enabled) { r.enabled = false; hidden.Add(r); }
                    }
                    template = MiniMe.BuildBaked(npc.transform, baked);
                }
            }
            catch (Exception) { template = null; }
            finally
            {
                foreach (Renderer r in hidden) if (r != null) r.enabled = true;
            }

            float height = b.size.y;
            // Copies are scaled to about 2.1 units tall, between 0.15x and 1x; a 3-unit target
            // gives 0.7x.
            float scale = Mathf.Clamp(2.1f / Mathf.Max(0.3f, height), 0.15f, 1f);
            // A copy shorter than the sink depth is enlarged up to 2.5x so its height reaches the
            // sink depth.
            if (height * scale < Sink) scale = Mathf.Min(2.5f, Sink / Mathf.Max(0.1f, height));
            Vector3 copyScale = npc != null ? npc.transform.lossyScale : Vector3.one;

            // The crosses stand evenly around the target, from a random starting angle.
            int count = Mathf.Clamp(Cfg.ItachiDratavexCrosses.Value, 1, 8);
            float spin = UnityEngine.Random.Range(0f, 360f);
            for (int i = 0; i < count; i++)
            {
                Vector3 outward = Quaternion.Euler(0f, spin + i * 360f / count, 0f) * Vector3.forward;
                Vector3 floor = Combat.FloorBelow(center + outward * ringRadius + Vector3.up * 1.5f, copyRoot, 4f);
                // A floor more than 1.5 units off the centre's height is ignored, so crosses don't
                // float or bury on ledges.
                if (Mathf.Abs(floor.y - center.y) > 1.5f) floor.y = center.y;
                // One failing cross is logged and skipped; the rest still go up.
                try { BuildCross(floor, outward, template, copyScale * scale); }
                catch (Exception e) { Plugin.Log.LogWarning("Dratavex: a cross failed: " + e.Message); }
            }
            // The template only serves as a source for the copies and is removed once every cross
            // has one.
            if (template != null) Destroy(template);

            // the red it grew from, and a glow to stand in
            Fx.Part(transform, PrimitiveType.Cylinder, center + Vector3.up * 0.03f,
                new Vector3(ringRadius * 2f + 2f, 0.004f, ringRadius * 2f + 2f), Vector3.zero, Fade(new Color(0.30f, 0.01f, 0.03f, 0.5f))).name = "floor";
            mist = Fx.NewParticles(transform, "mist", 260, -0.03f);
            sparks = Fx.NewParticles(transform, "sparks", 200, 0.6f);
            var lightGo = new GameObject("glow"); lightGo.transform.SetParent(transform, false);
            lightGo.transform.position = mid;
            glow = Fx.AddLight(lightGo, new Color(1f, 0.15f, 0.08f), ringRadius * 2.2f);
            Fx.Shake(center, 14f, 0.25f);
        }

        void BuildCross(Vector3 floor, Vector3 outward, GameObject template, Vector3 copyScale)
        {
            var cross = new GameObject("cross").transform;
            cross.SetParent(transform, false);
            cross.position = floor;
            // Each cross faces inward, toward the target.
            cross.rotation = Quaternion.LookRotation(-outward);

            float bodyH, bodyW;
            if (template != null)
            {
                var pivot = new GameObject("copy").transform;
                pivot.SetParent(cross, false);
                pivot.localRotation = Quaternion.identity;
                pivot.localScale = copyScale;
                GameObject mini = UnityEngine.Object.Instantiate(template, pivot, false);
                mini.SetActive(true);
                Bounds got = Transmute.BoundsOf(mini);
                bodyH = Mathf.Max(0.3f, got.size.y);
                bodyW = Mathf.Clamp(Mathf.Max(got.size.x, got.size.z), 0.3f, 3f);
                // tie them to the frame with their feet off the floor
                Vector3 want = cross.TransformPoint(new Vector3(0f, Approach + bodyH * 0.5f, 0.12f));
                // Moves the copy so its bounds centre sits at the wanted point, whatever the
                // model's own pivot.
                pivot.position += want - got.center;
            }
            else
            {
                bodyH = 1.6f; bodyW = 0.7f;
                Material dark = Fade(new Color(0.18f, 0.02f, 0.04f, 0.85f));
                Fx.Part(cross, PrimitiveType.Capsule, new Vector3(0f, 1.00f, 0.12f), new Vector3(0.55f, 0.65f, 0.40f), Vector3.zero, dark);
                Fx.Part(cross, PrimitiveType.Sphere, new Vector3(0f, 1.77f, 0.12f), Vector3.one * 0.38f, Vector3.zero, dark);
            }

            float postH = Approach + bodyH + 0.55f;
            // the cross itself, behind them
            Fx.Part(cross, PrimitiveType.Cube, new Vector3(0f, postH * 0.5f, -0.2f), new Vector3(0.22f, postH, 0.2f), Vector3.zero, wood);
            Fx.Part(cross, PrimitiveType.Cube, new Vector3(0f, Approach + bodyH * 0.78f, -0.18f),
                new Vector3(Mathf.Max(1.3f, bodyW * 1.35f), 0.17f, 0.17f), Vector3.zero, wood);
            // and the rope holding them to it
            for (int k = 0; k < 2; k++)
                Fx.Part(cross, PrimitiveType.Cylinder, new Vector3(0f, Approach + bodyH * (k == 0 ? 0.3f : 0.62f), 0f),
                    new Vector3(bodyW * 0.85f + 0.14f, 0.035f, bodyW * 0.6f + 0.14f), Vector3.zero, rope);

            // Drop is post height plus 0.4, so at level 0 the whole cross is below its floor
            // point.
            var c = new Cross { Root = cross, BaseY = floor.y, Drop = postH + 0.40f };
            crosses.Add(c);
            Place(c, 0f);
        }

        static void Place(Cross c, float up)
        {
            if (c.Root == null) return;
            // Level 1 puts the root on its floor; level 0 lowers it by Drop.
            Vector3 p = c.Root.position; p.y = c.BaseY - c.Drop * (1f - up);
            c.Root.position = p;
        }

        // A plain sword with a long blade.
        Transform MakeSword(float length)
        {
            var sword = new GameObject("sword").transform;
            sword.SetParent(transform, false);
            // grip at the starting point, blade along +Z (the flight rotation points it at the target)
            Fx.Part(sword, PrimitiveType.Cylinder, new Vector3(0f, 0f, -0.2f), new Vector3(0.05f, 0.20f, 0.05f), new Vector3(90f, 0f, 0f), hilt);
            Fx.Part(sword, PrimitiveType.Cube, Vector3.zero, new Vector3(0.26f, 0.05f, 0.05f), Vector3.zero, hilt);
            Fx.Part(sword, PrimitiveType.Cube, new Vector3(0f, 0f, length * 0.47f), new Vector3(0.07f, 0.014f, length * 0.94f), Vector3.zero, blade);
            Fx.Part(sword, PrimitiveType.Cube, new Vector3(0f, 0f, length * 0.47f), new Vector3(0.10f, 0.006f, length * 0.90f), Vector3.zero, edge);
            Fx.Part(sword, PrimitiveType.Cube, new Vector3(0f, 0f, length * 0.95f), new Vector3(0.05f, 0.013f, 0.05f), new Vector3(0f, 45f, 0f), blade);
            return sword;
        }

        // ------------------------------------------------------------------ life
        void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            // A missing, killed or inactive target counts as not alive; mid then keeps its last
            // position.
            bool alive = npc != null && !npc.IsKilled && npc.gameObject.activeInHierarchy;
            if (alive) mid = npc.CenterPosition;

            // The illusion ends when its time runs out, or once the target is dead or gone.
            if (endAt < 0f && (t >= duration || npc != null && !alive && t > 0.5f)) Finish();

            float up = Fx.ItachiEase(t / Rise);
            float sink = endAt >= 0f ? Mathf.Clamp01((t - endAt) / Sink) : 0f;
            // Destroyed only after the full sink time, once the crosses are down.
            if (endAt >= 0f && t >= endAt + Sink)
            {
                Destroy(gameObject);
                return;
            }
            // Drives crosses, fading materials and glow together: rising gives 0..1, sinking
            // brings it back to 0.
            float level = up * (1f - Fx.ItachiEase(sink));

            foreach (Cross c in crosses) Place(c, level);
            for (int i = 0; i < fading.Count; i++)
            {
                Color col = fadingBase[i]; col.a *= level;
                Fx.SetColor(fading[i], col);
            }

            // No new blades once the end has begun; blades already placed still shrink with the
            // sink.
            if (endAt < 0f) SpawnSwords();
            UpdateSwords(sink);

            if (endAt < 0f && mist != null)
                for (int i = 0; i < 3; i++)
                {
                    Vector2 r = UnityEngine.Random.insideUnitCircle * ringRadius * 1.2f;
                    Fx.Emit(mist, center + new Vector3(r.x, UnityEngine.Random.Range(0.05f, 0.6f), r.y),
                        new Vector3(0f, UnityEngine.Random.Range(0.1f, 0.4f), 0f), UnityEngine.Random.Range(0.4f, 0.9f), UnityEngine.Random.Range(1f, 2f),
                        UnityEngine.Random.value < 0.6f ? new Color(0.45f, 0.03f, 0.06f, 0.45f) : new Color(0.08f, 0.02f, 0.03f, 0.5f));
                }

            if (glow != null)
            {
                glow.transform.position = mid;
                glow.intensity = 2.2f * level * (0.85f + 0.15f * Mathf.Sin(t * 5f));
            }
        }

        int nextSword;
        void SpawnSwords()
        {
            // A blade is spawned Approach seconds before its landing time, and only for landings
            // before the end.
            while (nextSword * interval + firstStab < duration && t >= nextSword * interval + firstStab - Approach)
            {
                float land = firstStab + nextSword * interval;
                nextSword++;
                // Landings already more than 0.2s past, such as after a frame stall, are skipped,
                // not drawn.
                if (t > land + 0.2f) continue;
                // Blades come from behind crosses in turn; with no crosses left a random heading
                // is used.
                Vector3 dir = crosses.Count > 0 && crosses[nextSword % crosses.Count].Root != null
                    ? DomainHelpers.Flat(crosses[nextSword % crosses.Count].Root.position - center).normalized
                    : Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f) * Vector3.forward;
                if (dir.sqrMagnitude < 0.01f) dir = Vector3.forward;
                // fanned a little, so the blades don't all come from straight behind a cross
                dir = Quaternion.Euler(0f, UnityEngine.Random.Range(-25f, 25f), 0f) * dir;
                Vector3 lift = (dir + Vector3.up * UnityEngine.Random.Range(0.15f, 0.7f));
                var d = new Sword { T = MakeSword(1.4f), Dir = lift.normalized, Born = t, Land = land };
                swords.Add(d);
                // Past MaxSwords the oldest blade is destroyed; with 14 kept, the 15th removes the
                // first.
                if (swords.Count <= MaxSwords) continue;
                if (swords[0].T != null) Destroy(swords[0].T.gameObject);
                swords.RemoveAt(0);
            }
        }

        void UpdateSwords(float sink)
        {
            foreach (Sword d in swords)
            {
                if (d.T == null) continue;
                Quaternion look = Quaternion.LookRotation(-d.Dir);
                if (!d.Landed)
                {
                    Vector3 tip = mid + d.Dir * reach;
                    Vector3 stuck = mid + d.Dir * 0.12f;
                    // grow in at the start, then drive in just before the hit
                    float flight = Mathf.Clamp01((t - d.Born) / 0.20f);
                    // The last 0.15s before landing eases the blade from reach distance to 0.12
                    // from the centre.
                    float arrive = Mathf.Clamp01((t - (d.Land - 0.15f)) / 0.15f);
                    Vector3 spot = Vector3.Lerp(tip, stuck, arrive * arrive);
                    d.T.rotation = look;
                    // Moves the sword back along its own axis so the point, not the grip, ends at
                    // that spot.
                    d.T.position = spot - look * Vector3.forward * 1.4f;
                    d.T.localScale = Vector3.one * Mathf.Lerp(0.2f, 1f, flight);
                    if (t >= d.Land)
                    {
                        d.Landed = true;
                        // Stick locally, in the target's own space, so it follows them.
                        if (npc != null)
                        {
                            // Kept relative to the target so a landed blade follows its movement
                            // and turning.
                            d.LocalPos = npc.transform.InverseTransformPoint(d.T.position);
                            d.LocalRot = Quaternion.Inverse(npc.transform.rotation) * d.T.rotation;
                        }
                        Strike(stuck, d.Dir);
                    }
                }
                else
                {
                    if (npc != null && npc.gameObject.activeInHierarchy)
                    {
                        d.T.position = npc.transform.TransformPoint(d.LocalPos);
                        d.T.rotation = npc.transform.rotation * d.LocalRot;
                    }
                    // Never scaled to exactly zero, keeping the blade at 0.01 at full sink.
                    d.T.localScale = Vector3.one * Mathf.Max(0.01f, 1f - sink);
                }
            }
        }

        void Strike(Vector3 at, Vector3 dir)
        {
            for (int i = 0; i < 14; i++)
                Fx.Emit(sparks, at, (dir + UnityEngine.Random.insideUnitSphere * 0.8f).normalized * UnityEngine.Random.Range(1.5f, 4.5f),
                    UnityEngine.Random.Range(0.04f, 0.10f), UnityEngine.Random.Range(0.25f, 0.5f),
                    UnityEngine.Random.value < 0.6f ? Fx.ItachiRed : new Color(1f, 0.75f, 0.6f));
            Fx.PlaySound(stabSound, at);
            Fx.Shake(at, 8f, 0.12f);
        }

        void Finish()
        {
            // Only the first call counts, so repeated ends don't restart the sink.
            if (endAt < 0f) endAt = t;
        }

        void OnDestroy()
        {
            // Only removes the entry if it still points at this instance; a replacing Begin
            // already owns it.
            if (Active.TryGetValue(id, out ItachiDratavexFx fx) && fx == this) Active.Remove(id);
            // Baked meshes and created materials belong to this effect and go with it.
            foreach (Mesh m in baked) if (m != null) Destroy(m);
            foreach (Material m in fading) if (m != null) Destroy(m);
            foreach (Material m in owned) if (m != null) Destroy(m);
        }
    }
}
