/*
 * Tints the world with one global post-process volume. Play either restarts the running effect or
 * creates it, copying the game camera's post-process volume layer. Init builds a profile whose
 * color adjustments hold at full weight for the given seconds. Update then fades the weight out
 * over 0.8 s and destroys the object, and OnDestroy frees the profile and clears the static slot.
 */
using System;
using UnityEngine;
using YAPYAP;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace JujutsuWand
{
    // Dratavex: a red wash over the world that holds, then bleeds out.
    internal class ItachiTintFx : MonoBehaviour
    {
        static ItachiTintFx current;

        Volume volume;
        VolumeProfile profile;
        float hold, t;

        public static void Play(float seconds)
        {
            if (current != null)
            {
                // A repeat restarts the timer and keeps the longer hold.
                current.t = 0f;
                current.hold = Mathf.Max(current.hold, seconds);
                return;
            }
            GameObject go = new GameObject("MOD_ItachiTint");
            try
            {
                // Any failure here leaves the object on its default layer.
                CameraManager cm = CameraManager.Instance;
                if (cm != null && cm.postProcessVolume != null)
                    go.layer = cm.postProcessVolume.gameObject.layer;
            }
            catch (Exception) { }
            current = go.AddComponent<ItachiTintFx>();
            current.Init(seconds);
        }

        void Init(float seconds)
        {
            hold = seconds;
            try
            {
                profile = ScriptableObject.CreateInstance<VolumeProfile>();
                // The profile is made in code and destroyed in OnDestroy.
                profile.hideFlags = HideFlags.HideAndDontSave;
                ColorAdjustments ca = profile.Add<ColorAdjustments>(true);
                ca.colorFilter.Override(new Color(1f, 0.42f, 0.38f));
                ca.saturation.Override(-45f);
                ca.contrast.Override(22f);
                volume = gameObject.AddComponent<Volume>();
                volume.isGlobal = true;
                volume.priority = 499f;
                volume.sharedProfile = profile;
                volume.weight = 1f;
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Dratavex: couldn't tint the world: " + e.Message);
                // Without a volume there is nothing to show, so the object is removed.
                Destroy(gameObject);
            }
        }

        void Update()
        {
            t += Time.deltaTime;
            if (volume != null)
                volume.weight = t < hold ? 1f : 1f - Mathf.Clamp01((t - hold) / 0.8f);
            if (t > hold + 0.8f) Destroy(gameObject);
        }

        void OnDestroy()
        {
            if (current == this) current = null;
            if (profile != null) Destroy(profile);
        }
    }
}
