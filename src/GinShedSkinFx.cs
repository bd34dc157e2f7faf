/*
 * Leaves a translucent figure at a given position and yaw that fades over three seconds while
 * flakes drift off it. The figure is built from primitives that share one material, so a single
 * colour change fades all of them together.
 */
using UnityEngine;

namespace JujutsuWand {
    // A fading husk left behind, shedding flakes as it goes.
    internal class GinShedSkinFx : MayuriAnim {
        Material skin;
        ParticleSystem flakes;
        Transform husk;

        public void Init(Vector3 at, float yaw) {
            transform.position = at;
            transform.rotation = Quaternion.Euler(0f, yaw, 0f);

            skin = Mat(new Color(0.92f, 0.9f, 0.8f, 0.55f));
            husk = new GameObject("husk").transform;
            husk.SetParent(transform, false);
            // Body, head and two arms, with the arms tilted ±12° about z.
            Fx.Part(husk, PrimitiveType.Capsule, new Vector3(0f, 0.85f, 0f), new Vector3(0.5f, 0.6f, 0.36f), Vector3.zero, skin);
            Fx.Part(husk, PrimitiveType.Sphere, new Vector3(0f, 1.62f, 0f), new Vector3(0.32f, 0.36f, 0.32f), Vector3.zero, skin);
            Fx.Part(husk, PrimitiveType.Capsule, new Vector3(0.32f, 1.05f, 0f), new Vector3(0.14f, 0.36f, 0.14f), new Vector3(0f, 0f, 12f), skin);
            Fx.Part(husk, PrimitiveType.Capsule, new Vector3(-0.32f, 1.05f, 0f), new Vector3(0.14f, 0.36f, 0.14f), new Vector3(0f, 0f, -12f), skin);

            flakes = Particles("flakes", 160, 0.15f);
            Begin(3f);
        }

        protected override bool Tick(float k, float dt) {
            // Alpha falls from 0.55 to 0 as k reaches 1.
            Fx.SetColor(skin, new Color(0.92f, 0.9f, 0.8f, 0.55f * (1f - k)));
            // The figure sags to 85% of its height.
            husk.localScale = new Vector3(1f, Mathf.Lerp(1f, 0.85f, k), 1f);
            // It stops being a thing and becomes dust, slowly.
            if (UnityEngine.Random.value < dt * 50f * (1f - k * 0.5f)) {
                Fx.Emit(flakes,
                    transform.position + new Vector3(UnityEngine.Random.Range(-0.3f, 0.3f), UnityEngine.Random.Range(0.2f, 1.8f), UnityEngine.Random.Range(-0.2f, 0.2f)),
                    UnityEngine.Random.insideUnitSphere * 0.4f + Vector3.up * 0.2f,
                    UnityEngine.Random.Range(0.04f, 0.09f), 1.2f, new Color(0.92f, 0.9f, 0.8f, 1f));
            }
            return true;
        }
    }
}
