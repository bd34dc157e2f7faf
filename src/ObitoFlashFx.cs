/*
 * Spawns a point light at a position that fades from a fixed peak intensity to zero over a set
 * time. Update then destroys the object once that time has passed.
 */
using UnityEngine;

namespace JujutsuWand
{
    internal class ObitoFlashFx : MonoBehaviour
    {
        private Light glow;
        private float life;
        private float t;
        private float peak;

        /// <summary>A quick light FLASH at 'at' that fades over 'life' seconds.</summary>
        public static void Spawn(Vector3 at, Color color, float life)
        {
            var go = new GameObject("MOD_ObitoFlash");
            go.transform.position = at;
            var f = go.AddComponent<ObitoFlashFx>();
            f.glow = Fx.AddLight(go, color, 7f);
            f.life = Mathf.Max(0.05f, life);
            f.peak = 3f;
        }

        private void Update()
        {
            t += Time.deltaTime;
            // Linear fade. Example: with peak 3, life 0.45 and t 0.15, intensity is 3 × (1 − 1/3)
            // = 2.
            if (glow != null) glow.intensity = peak * (1f - Mathf.Clamp01(t / life));
            if (t >= life) Destroy(gameObject);
        }
    }
}
