/*
 * Client-side visuals for two effects, each timed by its own per-frame clock. KarinBiteFx emits
 * all of its particles once in Init, then on every Update raises and shrinks a ring and dims a
 * light around the target until Life runs out. KarinChainFx keeps a pool of cube links and lays
 * them out each LateUpdate from the caster's chest to the bound creature, growing in over Shoot
 * seconds and fading over 0.35 s after the given duration. The chain also removes itself when a
 * round starts or ends, and unhooks those handlers and frees its material in OnDestroy.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using YAPYAP;
using static JujutsuWand.Fx;
using static JujutsuWand.SoulReaperDraw;

namespace JujutsuWand
{
    /// A healing glow on the target: a rising ring, a fading light, and the healing motes streaming up.
    internal class KarinBiteFx : MonoBehaviour
    {
        private const float Life = 1.4f;
        private Pawn target;
        private Vector3 at;
        private ParticleSystem motes;
        private LineRenderer ring;
        private Light lamp;
        private float t;

        public void Init(Pawn caster, Pawn target, Vector3 at)
        {
            this.target = target;
            // Follows the target while it exists; the passed point is used only when there is no
            // target.
            this.at = target != null ? target.transform.position : at;
            motes = NewParticles(transform, "motes", 200, -0.15f);
            ring = NewLine(transform, "ring");
            ring.sharedMaterial = SoftLine;
            ring.loop = true;
            ring.positionCount = 40;
            GameObject go = new GameObject("lamp");
            go.transform.SetParent(transform, false);
            go.transform.position = this.at + Vector3.up * 1.2f;
            lamp = AddLight(go, KarinHeal, 4f);

            // Roughly one mote in three uses the core colour (i % 3 == 0).
            for (int i = 0; i < 40; i++)
            {
                Vector2 r = UnityEngine.Random.insideUnitCircle * 0.5f;
                Vector3 pos = this.at + new Vector3(r.x, UnityEngine.Random.Range(0.1f, 1.6f), r.y);
                Emit(motes, pos, Vector3.up * UnityEngine.Random.Range(0.5f, Life), UnityEngine.Random.Range(0.04f, 0.1f),
                    UnityEngine.Random.Range(0.6f, 1.2f), i % 3 == 0 ? KarinChakraCore : KarinHeal);
            }
            // A few drops of blood from the caster's hand.
            if (caster != null)
            {
                Vector3 hand = Bones.Hand(caster, true);
                for (int i = 0; i < 10; i++)
                    Emit(motes, hand + UnityEngine.Random.insideUnitSphere * 0.06f, UnityEngine.Random.insideUnitSphere * 0.5f + Vector3.down * 0.3f,
                        UnityEngine.Random.Range(0.025f, 0.05f), UnityEngine.Random.Range(0.4f, 0.7f), new Color(0.75f, 0.05f, 0.08f));
            }
        }

        /// <summary>
        /// With a = t / Life, at t = 0.7 a is 0.5: the ring sits 0.9 above the base at radius 0.45
        /// with half alpha, and the lamp is at 1.25.
        /// </summary>
        private void Update()
        {
            t += Time.deltaTime;
            if (t >= Life) { Destroy(gameObject); return; }
            // Refreshed every frame so the effect moves with a walking target.
            if (target != null) at = target.transform.position;
            float a = t / Life;
            Circle(ring, at + Vector3.up * (0.1f + a * 1.6f), Vector3.right, Vector3.forward, 0.6f * (1f - a * 0.5f));
            SetLine(ring, KarinHeal, 1f - a, 0.08f);
            if (lamp != null) { lamp.transform.position = at + Vector3.up * 1.2f; lamp.intensity = 2.5f * (1f - a); }
        }
    }

    /// Chakra chain from the caster's chest to the bound creature, shooting out and fading at the end.
    internal class KarinChainFx : MonoBehaviour
    {
        private const float Shoot = 0.3f;
        private const float LinkLength = 0.2f;
        private const int MaxLinks = 70;
        private readonly List<Transform> links = new List<Transform>();
        private Pawn caster;
        private uint npcId;
        private NpcBehaviour npc;
        private Vector3 end;
        private float seconds;
        private float t;
        private Material gold;

        public void Init(Pawn caster, Vector3 at, uint npcId, float seconds)
        {
            this.caster = caster;
            this.npcId = npcId;
            end = at;
            this.seconds = seconds;
            // The creature is looked up only once. If it is not spawned here, npc stays null, the
            // chain ends at the given point and the killed check never fires.
            if (NetworkClient.spawned.TryGetValue(npcId, out NetworkIdentity id) && id != null)
                npc = id.GetComponent<NpcBehaviour>();
            RoundEvents.Started += End;
            RoundEvents.Ended += End;
            gold = Solid(KarinGold, 0.6f, false);
        }

        /// <summary>
        /// The this != null check stops a round event from acting on a component that Unity has
        /// already destroyed.
        /// </summary>
        private void End() { if (this != null) Destroy(gameObject); }

        private void LateUpdate()
        {
            t += Time.deltaTime;
            bool vanished = npc != null && npc.IsKilled;
            // After the duration, 0.35 s of fade-out remains before removal.
            if (caster == null || t >= seconds + 0.35f || vanished) { Destroy(gameObject); return; }
            if (npc != null && npc.gameObject.activeInHierarchy) end = npc.CenterPosition;

            Vector3 start = Bones.Position(caster, HumanBodyBones.Chest);
            Vector3 delta = end - start;
            float length = delta.magnitude;
            // Bails out before delta / length below can divide by a near-zero length.
            if (length < 0.05f) return;

            // Link spacing stays at least LinkLength, but widens so the chain never needs more
            // than MaxLinks. For example, 10 m gives gap 0.2 and 50 links, while 20 m gives gap
            // about 0.286 and 70 links.
            float gap = Mathf.Max(LinkLength, length / MaxLinks);
            int count = Mathf.Clamp(Mathf.CeilToInt(length / gap), 1, MaxLinks);
            float grow = Mathf.Clamp01(t / Shoot);
            float alpha = 1f - Mathf.Clamp01((t - seconds) / 0.35f);
            // The chain shoots out link by link. At t = 0.15, grow is 0.5, so half the links show.
            int shown = Mathf.CeilToInt(count * grow);

            // The pool only grows. When the distance shrinks, links at or past count stay in the
            // list but are deactivated below.
            while (links.Count < count)
            {
                bool flip = links.Count % 2 == 1;
                GameObject link = Part(transform, PrimitiveType.Cube, Vector3.zero,
                    new Vector3(0.07f, 0.025f, gap * 0.95f), Vector3.zero, gold);
                link.transform.name = flip ? "linkB" : "linkA";
                links.Add(link.transform);
            }

            Vector3 axis = delta / length;
            // The sag eases off as the chain extends, to 20% at full grow. At 10 m that is 0.3 ×
            // 0.2 = 0.06 down at mid-span.
            Vector3 slack = Vector3.down * Mathf.Min(0.35f, length * 0.03f) * (1f - grow * 0.8f);
            Vector3 sway = Vector3.Cross(axis, Vector3.up).normalized * Mathf.Sin(t * 5f) * 0.04f;
            for (int i = 0; i < links.Count; i++)
            {
                Transform link = links[i];
                bool on = i < shown && i < count && alpha > 0.01f;
                if (link.gameObject.activeSelf != on) link.gameObject.SetActive(on);
                if (!on) continue;
                float u = (i + 0.5f) / count;
                // A parabola that is 0 at both ends and 1 at u = 0.5, so slack and sway act most
                // in the middle.
                float droop = 4f * u * (1f - u);
                Vector3 pos = start + delta * u + (slack + sway) * droop;
                link.position = pos;
                bool flip = i % 2 == 1;
                // Every other link is rolled 90° so neighbours interlock like chain links.
                link.rotation = Quaternion.LookRotation(axis, Vector3.up) * Quaternion.Euler(0f, 0f, flip ? 90f : 0f);
                link.localScale = new Vector3(0.07f, 0.025f, gap * 0.95f) * Mathf.Max(0.05f, alpha);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= End;
            RoundEvents.Ended -= End;
            if (gold != null) Destroy(gold);
        }
    }
}
