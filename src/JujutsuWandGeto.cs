/*
 * Absorption and cursed-pool effects for Geto. The absorb effect runs in two phases switched by
 * crushed. For time seconds it follows the NPC's center, shrinking and spinning the NPC's model
 * while a dark orb grows and wisps are drawn inward. For the next FlyTime seconds the orb arcs
 * into the caster's mouth, after which the object is destroyed 0.7 s later. On destroy it restores
 * the model's scale and rotation if the NPC is still alive, and it destroys the materials it
 * created. The pool effect fades a disc and ring in and out over riseAt plus 1.6 seconds.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ----- the absorption: the target is twisted down into a dark orb that flies into the caster's mouth
    internal class GetoAbsorbFx : MonoBehaviour
    {
        private const float FlyTime = 0.45f;

        private Pawn caster;
        private NpcBehaviour npc;
        private Transform model;
        private Vector3 modelScale;
        private Quaternion modelRot;
        private Vector3 center;
        private float time, t;
        private bool crushed;
        private Vector3 flyFrom;
        private Transform orb;
        private ParticleSystem wisps;
        private Light glow;
        private EventReference sound;
        private readonly List<Material> mats = new List<Material>();

        public void Init(Pawn caster, uint npcId, Vector3 at, float time, EventReference sound)
        {
            this.caster = caster;
            this.time = time;
            this.sound = sound;
            center = at;
            // The NPC is looked up by network id in Mirror's client spawn table. If it is not
            // found, npc stays null and the orb simply stays at the given point.
            if (NetworkClient.spawned.TryGetValue(npcId, out var ni) && ni != null)
                npc = ni.GetComponent<NpcBehaviour>();
            model = Fx.GetoModelOf(npc);
            if (model != null)
            {
                // The model's starting scale and rotation are saved so that OnDestroy can put them
                // back.
                modelScale = model.localScale;
                modelRot = model.localRotation;
            }
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;

            orb = new GameObject("orb").transform;
            orb.SetParent(transform, false);
            // Materials created here are tracked in mats so that OnDestroy can destroy them.
            var dark = Fx.Solid(new Color(0.02f, 0.01f, 0.03f, 1f));
            var halo = Fx.Tinted(new Color(Fx.GetoPurple.r, Fx.GetoPurple.g, Fx.GetoPurple.b, 0.35f));
            mats.Add(dark);
            mats.Add(halo);
            Fx.Part(orb, PrimitiveType.Sphere, Vector3.zero, Vector3.one, Vector3.zero, dark);
            Fx.Part(orb, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 1.35f, Vector3.zero, halo);
            // The orb starts at zero scale; Update sets its size from the first frame.
            orb.localScale = Vector3.zero;
            wisps = Fx.NewParticles(transform, "wisps", 600);
            glow = Fx.AddLight(orb.gameObject, Fx.GetoPurple, 5f);
            Fx.PlaySound(sound, at);
        }
        private void Kill()
        {
            if (this != null) Destroy(gameObject);
        }
        private void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            if (!crushed)
            {
                if (npc != null && !npc.IsKilled) center = npc.CenterPosition;
                float u = Mathf.Clamp01(t / time);
                // This is a smoothstep of progress u: u = 0.25 gives about 0.16, 0.5 gives 0.5 and
                // 1 gives 1.
                float ease = u * u * (3f - 2f * u);
                if (model != null)
                {
                    // The model shrinks toward a 2% floor while turning 540 degrees, one and a
                    // half turns.
                    model.localScale = modelScale * Mathf.Max(0.02f, 1f - ease);
                    model.localRotation = modelRot * Quaternion.Euler(0f, ease * 540f, 0f);
                }
                orb.position = center;
                orb.localScale = Vector3.one * (0.12f + 0.3f * ease);
                glow.intensity = 1f + 3f * ease;
                // About 140 wisps are emitted per second, tied to frame time and clamped to 1
                // through 10 per frame. At 60 fps, dt × 140 ≈ 2.33, which rounds up to 3.
                int count = Mathf.Clamp(Mathf.CeilToInt(dt * 140f), 1, 10);
                for (int i = 0; i < count; i++)
                {
                    // Each wisp starts on a shell 1 to 2.4 units out, with velocity pointing back
                    // toward the center plus a sideways swirl around the vertical axis.
                    var outward = UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(1f, 2.4f);
                    var inward = Vector3.Cross(Vector3.up, outward).normalized * 1.5f;
                    Fx.Emit(wisps, center + outward, -outward * 1.6f + inward,
                        UnityEngine.Random.Range(0.15f, 0.35f), UnityEngine.Random.Range(0.4f, 0.6f),
                        UnityEngine.Random.value < 0.6f ? Fx.GetoDark : Fx.GetoWisp);
                }
                // At full progress the orb's path start is fixed, the model is hidden, and the
                // next frame begins the flight.
                if (u >= 1f)
                {
                    crushed = true;
                    flyFrom = center;
                    if (model != null) model.localScale = Vector3.zero;
                    Fx.Poof(center);
                }
                // Returning here keeps the flight code from running in the same frame as the
                // crush.
                return;
            }

            float f = Mathf.Clamp01((t - time) / FlyTime);
            // The mouth is re-read every frame to follow a moving caster. Without a caster, the
            // target is flyFrom, so the orb stays where it is.
            var mouth = caster != null ? Bones.Mouth(caster) : flyFrom;
            // The arc peaks 0.6 above the straight path at the midpoint.
            var pos = Vector3.Lerp(flyFrom, mouth, f) + Vector3.up * Mathf.Sin(f * Mathf.PI) * 0.6f;
            orb.position = pos;
            // The orb starts at 0.42, the crush phase's final size of 0.12 + 0.3, and shrinks to
            // 0.08.
            orb.localScale = Vector3.one * Mathf.Lerp(0.42f, 0.08f, f);
            if (UnityEngine.Random.value < 0.7f)
                Fx.Emit(wisps, pos, UnityEngine.Random.insideUnitSphere * 0.3f, 0.14f, 0.35f, Fx.GetoWisp);
            if (f >= 1f)
            {
                for (int i = 0; i < 20; i++)
                    Fx.Emit(wisps, mouth, UnityEngine.Random.onUnitSphere * 0.8f, 0.1f, 0.4f, Fx.GetoWisp);
                orb.gameObject.SetActive(false);
                // Disabling the component keeps Update from repeating the final burst while the
                // object waits 0.7 s to be destroyed.
                Destroy(gameObject, 0.7f);
                enabled = false;
            }
        }
        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            // The model is restored only for an NPC that is still alive.
            if (model != null && npc != null && !npc.IsKilled)
            {
                model.localScale = modelScale;
                model.localRotation = modelRot;
            }
            foreach (var m in mats)
                if (m != null) Destroy(m);
        }
    }

    // ----- the cursed pool: a dark disc ringed in purple, with wisps rising through it
    internal class GetoPoolFx : MonoBehaviour
    {
        private Vector3 at;
        private float life, t;
        private Transform disc;
        private Material discMat;
        private LineRenderer ring;
        private ParticleSystem wisps;

        public void Init(Vector3 at, float riseAt)
        {
            // The disc, ring and wisps all sit 0.03 above the given point.
            this.at = at + Vector3.up * 0.03f;
            life = riseAt + 1.6f;
            discMat = Fx.Tinted(new Color(0.02f, 0f, 0.04f, 0f));
            disc = Fx.Part(transform, PrimitiveType.Cylinder, this.at,
                new Vector3(0.01f, 0.004f, 0.01f), Vector3.zero, discMat).transform;
            ring = Fx.NewLine(transform, "ring");
            ring.sharedMaterial = Fx.SoftLine;
            ring.loop = true;
            ring.positionCount = 40;
            wisps = Fx.NewParticles(transform, "wisps", 300, -0.1f);
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (t > life) { Destroy(gameObject); return; }

            float intro = Mathf.Clamp01(t / 0.35f);
            // The fade drops from 1 at half a second before the end to 0 at the end. With riseAt
            // 1, life is 2.6 and the fade starts at 2.1.
            float fade = 1f - Mathf.Clamp01((t - (life - 0.5f)) / 0.5f);
            float alpha = intro * fade;

            // The radius follows alpha, so the disc grows over the first 0.35 s and shrinks during
            // the fade.
            float radius = 1.3f * alpha;
            disc.localScale = new Vector3(radius * 2f, 0.004f, radius * 2f);
            Fx.SetColor(discMat, new Color(0.02f, 0f, 0.04f, 0.9f * alpha));
            Fx.Circle(ring, at, Vector3.right, Vector3.forward,
                Mathf.Max(0.05f, radius * (1f + 0.05f * Mathf.Sin(t * 9f))));
            Fx.SetLine(ring, Fx.GetoPurple, 0.8f * alpha, 0.1f);
            // The chance of a wisp each frame scales with alpha, up to 0.8.
            if (UnityEngine.Random.value < alpha * 0.8f)
            {
                var q = UnityEngine.Random.insideUnitCircle * radius;
                Fx.Emit(wisps, at + new Vector3(q.x, 0f, q.y), Vector3.up * UnityEngine.Random.Range(0.6f, 1.6f),
                    UnityEngine.Random.Range(0.2f, 0.4f), UnityEngine.Random.Range(0.5f, 0.9f),
                    UnityEngine.Random.value < 0.5f ? Fx.GetoDark : Fx.GetoWisp);
            }
        }
        private void OnDestroy()
        {
            // The disc material is created in Init and belongs to this component, so it is
            // destroyed here.
            if (discMat != null) Destroy(discMat);
        }
    }
}
