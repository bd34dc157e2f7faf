using UnityEngine;

namespace JujutsuWand
{
    /// <summary>
    /// Fades a light's intensity to zero over its life, then removes itself.
    /// </summary>
    class FadeLight : MonoBehaviour
    {
        Light light;
        float life;
        float start;
        float t;

        public void Init(Light light, float life)
        {
            this.light = light;
            // The 0.02 s floor keeps t / life from dividing by zero.
            this.life = Mathf.Max(0.02f, life);
            start = light != null ? light.intensity : 0f;
        }

        void Update()
        {
            t += Time.deltaTime;
            if (light != null)
                light.intensity = start * (1f - Mathf.Clamp01(t / life));
            // Only this component is removed. The light stays on its GameObject at zero intensity.
            if (t >= life) Destroy(this);
        }
    }
}
