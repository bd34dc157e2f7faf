/*
 * Draws a caster's mark above a networked target so that it can be seen through the scene.
 * MinatoOverlay builds materials on the UI shader with an always-passing depth test, and parts
 * whose mesh goes through GameLook.Primitive. MinatoMarkFx keeps one mark per caster id in a
 * static map. Begin clears the caster's previous mark, finds the target among Mirror's
 * client-spawned identities and builds the new mark. Clear, the round events, the target's death
 * or the end of its time remove it. Every frame the mark follows the target's top, faces the
 * camera, scales with distance and a decaying pulse, spins its star and ring, and flickers over
 * its last ten seconds.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

namespace JujutsuWand
{
    // GUI overlay helpers.
    internal static class MinatoOverlay
    {
        /// <summary>
        /// Looked up once: checkedShader stops repeated Shader.Find calls and repeated warnings
        /// when the shader is missing.
        /// </summary>
        private static Shader shader;
        private static bool checkedShader;

        // A material on the UI shader, drawn late and with its depth test set so it shows over
        // the scene; without that shader it falls back to a plain tinted material.
        public static Material Make(Color c)
        {
            if (!checkedShader)
            {
                checkedShader = true;
                shader = Shader.Find("UI/Default");
                if (shader == null)
                    Plugin.Log.LogWarning("Flying Thunder God: the UI shader wasn't found, so your mark only shows when it's in plain sight.");
            }
            Material m;
            if (shader != null)
            {
                // Queue 4000 is Unity's Overlay queue, drawn after opaque and transparent
                // geometry. HideAndDontSave keeps the material out of the hierarchy and out of
                // saves, so whoever receives it must destroy it.
                m = new Material(shader) { name = "MOD_MinatoMark", hideFlags = HideFlags.HideAndDontSave, renderQueue = 4000 };
                // 8 is CompareFunction.Always, so the depth test always passes. If setting it
                // throws, the exception is swallowed and the material is still used.
                try { m.SetInt("unity_GUIZTestMode", 8); } catch (System.Exception) { }
            }
            else
            {
                m = Fx.Tinted(c);
            }
            // The colour is applied on both paths.
            Fx.SetColor(m, c);
            return m;
        }

        // A part like Fx.Part, with its mesh handed through the game's own primitive lookup.
        public static Transform Part(Transform parent, PrimitiveType type, Vector3 pos, Vector3 scale, Vector3 euler, Material mat)
        {
            GameObject quad = Fx.Part(parent, type, pos, scale, euler, mat);
            MeshFilter filter = quad.GetComponent<MeshFilter>();
            // The type is passed along with the current mesh. A part without a MeshFilter is
            // returned as built.
            if (filter != null) filter.sharedMesh = GameLook.Primitive(type, filter.sharedMesh);
            return quad.transform;
        }
    }

    // Your mark: a bright core over the target, turned to face the camera, with a four-point star
    // and a ring of ticks spinning opposite ways about it. In its last ten seconds it flickers.
    internal class MinatoMarkFx : MonoBehaviour
    {
        /// <summary>
        /// One mark per caster id. A new Begin for the same caster replaces the old mark.
        /// </summary>
        private static readonly Dictionary<uint, MinatoMarkFx> Active = new Dictionary<uint, MinatoMarkFx>();
        /// <summary>
        /// The round handlers are attached once, on the first Begin, and stay attached.
        /// </summary>
        private static bool hooked;
        private uint casterId;
        private uint targetId;
        private Mirror.NetworkIdentity target;
        private YAPYAP.NpcBehaviour npc;
        private YAPYAP.Pawn pawn;
        private float until;
        private float t;
        private float pulse;
        /// <summary>
        /// The next time the target's height is measured again.
        /// </summary>
        private float nextBounds;
        /// <summary>
        /// Height of the mark's base above the target's position.
        /// </summary>
        private float topY;
        private Transform face;
        private Transform spinA;
        private Transform spinB;
        private Material bright, gold, soft;

        public static void Begin(uint casterId, uint targetId, float seconds)
        {
            if (!hooked)
            {
                hooked = true;
                RoundEvents.Started += ClearAll;
                RoundEvents.Ended += ClearAll;
            }
            Clear(casterId);

            Mirror.NetworkIdentity id;
            // No mark is made if the target isn't among the client's spawned identities; the
            // caster's old mark has already been cleared.
            if (!Mirror.NetworkClient.spawned.TryGetValue(targetId, out id) || id == null) return;
            GameObject go = new GameObject("MOD_MinatoMark");
            MinatoMarkFx fx = go.AddComponent<MinatoMarkFx>();
            // If building the mark throws, nothing is registered and the half-built object is
            // destroyed.
            try
            {
                fx.Init(casterId, targetId, id, seconds);
                Active[casterId] = fx;
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogWarning("Flying Thunder God: couldn't draw your mark: " + e.Message);
                Object.Destroy(go);
            }
        }

        public static void Clear(uint casterId)
        {
            MinatoMarkFx fx;
            // Remove runs even when the entry is missing or has already been destroyed.
            Active.TryGetValue(casterId, out fx);
            Active.Remove(casterId);
            if (fx != null) Object.Destroy(fx.gameObject);
        }

        public static void Pulse(uint casterId)
        {
            MinatoMarkFx fx;
            // Sets pulse to full. LateUpdate decays it over 0.4 s, which briefly enlarges the mark
            // and brightens its core.
            if (Active.TryGetValue(casterId, out fx) && fx != null) fx.pulse = 1f;
        }

        private static void ClearAll()
        {
            foreach (MinatoMarkFx fx in Active.Values)
                if (fx != null) Object.Destroy(fx.gameObject);
            // Destroy is deferred, so each OnDestroy later finds the map empty and only frees its
            // materials.
            Active.Clear();
        }

        private void Init(uint casterId, uint targetId, Mirror.NetworkIdentity id, float seconds)
        {
            this.casterId = casterId;
            this.targetId = targetId;
            target = id;
            npc = id.GetComponent<YAPYAP.NpcBehaviour>();
            pawn = id.GetComponent<YAPYAP.Pawn>();
            // The mark lasts at least one second and starts with a full pulse.
            until = Time.time + Mathf.Max(1f, seconds);
            pulse = 1f;

            bright = MinatoOverlay.Make(new Color(1f, 0.98f, 0.82f, 1f));
            gold = MinatoOverlay.Make(new Color(1f, 0.84f, 0.25f, 0.9f));
            soft = MinatoOverlay.Make(new Color(1f, 0.9f, 0.5f, 0.55f));

            face = new GameObject("face").transform;
            face.SetParent(transform, false);
            // The bright core.
            MinatoOverlay.Part(face, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.14f, Vector3.zero, bright);

            // A four-point star of long and short spokes, and a ring of fourteen ticks around it.
            spinA = new GameObject("star").transform;
            spinA.SetParent(face, false);
            // Long spokes sit 0.26 out at 0°, 90°, 180° and 270°, and short ones sit 0.17 out on
            // the diagonals.
            for (int i = 0; i < 4; i++)
            {
                float a = i * 90f;
                Vector3 outward = Quaternion.Euler(0f, 0f, a) * Vector3.up;
                MinatoOverlay.Part(spinA, PrimitiveType.Cube, outward * 0.26f, new Vector3(0.05f, 0.22f, 0.01f),
                    new Vector3(0f, 0f, a), gold);
                Vector3 diag = Quaternion.Euler(0f, 0f, a + 45f) * Vector3.up;
                MinatoOverlay.Part(spinA, PrimitiveType.Cube, diag * 0.17f, new Vector3(0.035f, 0.08f, 0.01f),
                    new Vector3(0f, 0f, a + 45f), gold);
            }
            spinB = new GameObject("ring").transform;
            spinB.SetParent(face, false);
            for (int i = 0; i < 14; i++)
            {
                // Fourteen ticks about 25.7° apart at radius 0.46, each turned 45° into a diamond.
                float a = i * 360f / 14f;
                Vector3 outward = Quaternion.Euler(0f, 0f, a) * Vector3.up;
                MinatoOverlay.Part(spinB, PrimitiveType.Cube, outward * 0.46f, new Vector3(0.05f, 0.05f, 0.01f),
                    new Vector3(0f, 0f, a + 45f), soft);
            }
            Place();
            Plugin.Log.LogInfo("Flying Thunder God: your mark is on " + (pawn != null ? pawn.PlayerName : id.name) + ".");
        }

        private bool TargetAlive()
        {
            // A destroyed or inactive target ends the mark. An NPC is judged by IsKilled and a
            // pawn by death or extraction; a target that is neither stays alive while it is
            // active.
            if (target == null || !target.gameObject.activeInHierarchy) return false;
            if (npc != null) return !npc.IsKilled;
            return pawn == null || (!pawn.IsDead && !pawn.IsExtracted);
        }

        // Just above their top, so it tracks a different-sized body.
        private void Place()
        {
            if (target == null) return;
            // Bounds are measured at most every 0.25 s.
            if (Time.time >= nextBounds)
            {
                nextBounds = Time.time + 0.25f;
                // For an NPC, topY is the top of its bounds over its root. Otherwise it is 1.9
                // times its vertical scale clamped to 0.2–3; for example, scale 1 puts the mark
                // 2.35 above the root once the 0.45 gap is added.
                if (npc != null)
                    topY = Transmute.BoundsOf(npc.gameObject).max.y - target.transform.position.y;
                else
                    topY = 0.0f + 1.9f * Mathf.Clamp(target.transform.lossyScale.y, 0.2f, 3f);
            }
            transform.position = target.transform.position + Vector3.up * (topY + 0.45f);
        }

        private void LateUpdate()
        {
            t += Time.deltaTime;
            if (!TargetAlive() || Time.time >= until)
            {
                MinatoMarkFx cur;
                if (Active.TryGetValue(casterId, out cur) && cur == this) Active.Remove(casterId);
                Object.Destroy(gameObject);
                return;
            }

            Place();
            Camera cam = Camera.main;
            // Used when there is no main camera, giving close to the minimum scale.
            float dist = 8f;
            if (cam != null)
            {
                Vector3 toCam = cam.transform.position - transform.position;
                dist = toCam.magnitude;
                // Face the camera, keeping the camera's own up.
                if (dist > 0.01f) face.rotation = Quaternion.LookRotation(-toCam / dist, cam.transform.up);
            }
            // Pulse drops 2.5 per second, so it goes from 1 to 0 in 0.4 s.
            pulse = Mathf.MoveTowards(pulse, 0f, Time.deltaTime * 2.5f);
            // Grows with distance so it still reads from a long way off.
            float scale = Mathf.Clamp(dist * 0.045f, 0.35f, 3f) * (1f + 0.6f * pulse) * Mathf.Clamp01(t / 0.25f);
            // Scale is 0.045 per unit of distance, clamped to 0.35–3, so 20 units gives 0.9. A
            // full pulse makes the mark 1.6 times larger, and the mark grows in over the first
            // 0.25 s.
            face.localScale = Vector3.one * scale;
            // Opposite ways round, each at a speed of its own.
            if (spinA != null) spinA.localRotation = Quaternion.Euler(0f, 0f, -t * 70f);
            if (spinB != null) spinB.localRotation = Quaternion.Euler(0f, 0f, t * 40f);

            float left = until - Time.time;
            // In the last 10 s, the mark drops to quarter alpha whenever the sine falls below
            // -0.3. The blink rate rises from 6 to 18 rad/s as the time runs out.
            float flicker = left < 10f ? (Mathf.Sin(t * Mathf.Lerp(18f, 6f, left / 10f)) > -0.3f ? 1f : 0.25f) : 1f;
            // A slow breathing between 0.7 and 1 is layered on top of the blink.
            flicker = flicker * (0.85f + 0.15f * Mathf.Sin(t * 3f));
            Fx.SetColor(gold, new Color(1f, 0.84f, 0.25f, 0.9f * flicker));
            Fx.SetColor(soft, new Color(1f, 0.9f, 0.5f, 0.55f * flicker));
            // The core adds the pulse so it stays bright while blinking, capped at 1.
            Fx.SetColor(bright, new Color(1f, 0.98f, 0.82f, Mathf.Clamp01(flicker + 0.4f * pulse)));
        }

        private void OnDestroy()
        {
            MinatoMarkFx cur;
            if (Active.TryGetValue(casterId, out cur) && cur == this) Active.Remove(casterId);
            // These materials are hidden and unsaved, so they are freed here.
            if (bright != null) Object.Destroy(bright);
            if (gold != null) Object.Destroy(gold);
            if (soft != null) Object.Destroy(soft);
        }
    }
}
