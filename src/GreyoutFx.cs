using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using YAPYAP;

namespace JujutsuWand;

/// <summary>
/// Greys the whole world out with a global post-processing volume for a while, then fades the
/// colour back in.
/// </summary>
internal class GreyoutFx : MonoBehaviour
{
    private static GreyoutFx current;

    private Volume volume;
    private VolumeProfile profile;
    private float hold;   // how long to stay grey, before the fade-out
    private float t;

    /// <summary>
    /// Greys the world out for the time asked for, then fades it back over a little over half a
    /// second. Asking again while it's already up just resets that clock, so nothing stacks
    /// another volume on top of the first one.
    /// </summary>
    public static void Play(float seconds)
    {
        // Only one grey-out at a time: a new call restarts the clock and keeps the longer of the
        // two hold times.
        if (current != null)
        {
            current.t = 0f;
            current.hold = Mathf.Max(current.hold, seconds);
            return;
        }

        var holder = new GameObject("MOD_Greyout");

        // Put on the layer of the game's own post-processing volume so the camera picks it up.
        try
        {
            var camera = CameraManager.Instance;
            if (camera != null && camera.postProcessVolume != null)
                holder.layer = camera.postProcessVolume.gameObject.layer;
        }
        catch (System.Exception) { }

        current = holder.AddComponent<GreyoutFx>();
        current.Init(seconds);
    }

    private void Init(float seconds)
    {
        hold = seconds;

        try
        {
            profile = ScriptableObject.CreateInstance<VolumeProfile>();
            // Not saved with the scene; it is removed in OnDestroy.
            profile.hideFlags = HideFlags.HideAndDontSave;

            // All the colour taken out, with a little extra contrast.
            var colour = profile.Add<ColorAdjustments>(true);
            colour.saturation.Override(-100f);
            colour.contrast.Override(18f);

            volume = gameObject.AddComponent<Volume>();
            volume.isGlobal = true;
            // High priority, so the grey wins over the other volumes while it's up.
            volume.priority = 500f;
            volume.sharedProfile = profile;
            volume.weight = 1f;
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogWarning("Rinnegan: couldn't grey out the world: " + e.Message);
            // If the volume can't be set up, the object removes itself and OnDestroy clears
            // current, so a later call tries again.
            Destroy(gameObject);
        }
    }

    private void Update()
    {
        t += Time.deltaTime;

        float fadeOut = 0.6f;

        if (volume != null)
            volume.weight = t < hold ? 1f : 1f - Mathf.Clamp01((t - hold) / fadeOut);

        if (t > hold + fadeOut) Destroy(gameObject);
    }

    private void OnDestroy()
    {
        // Only clears current if it still points here, so the next Play makes a new volume.
        if (current == this) current = null;
        if (profile != null) Destroy(profile);
    }
}
