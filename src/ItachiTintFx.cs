using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace JujutsuWand
{
    // Itachi's red tint: a red colour grade over the whole view, held for a
    // while and then faded out over 0.8 seconds, done with a global Volume.
    internal class ItachiTintFx : MonoBehaviour
    {
        static ItachiTintFx current;
        Volume volume;
        VolumeProfile profile;
        float hold, t;

        // Starts the tint, or restarts one in flight at full strength keeping
        // the longer hold.
        public static void Play(float seconds)
        {
            // A repeat call restarts at full weight and keeps the longer hold.
            if (current != null) { current.t = 0; current.hold = Mathf.Max(current.hold, seconds); return; }
            var go = new GameObject("MOD_ItachiTint");
            try
            {
                var cm = YAPYAP.CameraManager.Instance;
                // Takes the layer of the game's own post-process volume so the same cameras pick
                // this one up; on any failure it stays on the default layer.
                if (cm != null && cm.postProcessVolume != null) go.layer = cm.postProcessVolume.gameObject.layer;
            }
            catch (System.Exception) { }
            current = go.AddComponent<ItachiTintFx>();
            current.Init(seconds);
        }

        void Init(float seconds)
        {
            hold = seconds;
            try
            {
                profile = ScriptableObject.CreateInstance<VolumeProfile>();
                // Not saved with the scene; OnDestroy frees it.
                profile.hideFlags = HideFlags.HideAndDontSave;
                var ca = profile.Add<ColorAdjustments>(true);
                ca.colorFilter.Override(new Color(1f, 0.42f, 0.38f));   // red global grade
                ca.saturation.Override(-45f);                     // washed out, not a blackout
                ca.contrast.Override(22f);                       // punchier
                volume = gameObject.AddComponent<Volume>();
                volume.isGlobal = true;
                // High priority so this grade wins over other global volumes setting the same
                // values.
                volume.priority = 499f;
                volume.sharedProfile = profile;
                volume.weight = 1f;
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogWarning("Dratavex: couldn't tint the world: " + e.Message);
                Destroy(gameObject);
            }
        }

        void Update()
        {
            t += Time.deltaTime;
            // Fades out over 0.8 seconds once the hold is over.
            if (volume != null) volume.weight = t < hold ? 1f : 1f - Mathf.Clamp01((t - hold) / 0.8f);
            if (t > hold + 0.8f) Destroy(gameObject);
        }

        void OnDestroy()
        {
            if (current == this) current = null;
            if (profile != null) Destroy(profile);
        }
    }

    // Itachi's cast pulse: a flat red ground ring that swells outward and
    // fades.
    internal class ItachiPulseFx : MonoBehaviour
    {
        const float Life = 0.75f;
        LineRenderer ring;
        Vector3 center;
        float radius, t;

        public void Init(Vector3 at, float radius)
        {
            center = at + Vector3.up * 0.08f;
            this.radius = radius;
            ring = Fx.NewLine(transform, "ring");
            ring.sharedMaterial = Fx.SoftLine;
            ring.loop = true;
            ring.positionCount = 56;
            Step();
        }

        void Update()
        {
            t += Time.deltaTime;
            if (t >= Life) { Destroy(gameObject); return; }
            Step();
        }

        void Step()
        {
            float k = Mathf.Clamp01(t / Life);
            // Eases out: halfway through its life the ring is already at three quarters of its
            // radius.
            float r = radius * (1f - (1f - k) * (1f - k));   // quick outward swell that settles
            // Never drawn smaller than 0.05 so the loop doesn't collapse to a point.
            Fx.Circle(ring, center, Vector3.right, Vector3.forward, Mathf.Max(0.05f, r));
            Fx.SetLine(ring, Fx.ItachiRed, 1f - k, 0.45f * (1f - k) + 0.05f);
        }
    }
}
