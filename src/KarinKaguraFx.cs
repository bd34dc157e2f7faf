using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using YAPYAP;

namespace JujutsuWand;

// Eye of Kagura: the view darkens and turns red for a moment, then every
// living hostile monster is set alight with a sensing flame.
internal class KarinKaguraFx : MonoBehaviour
{
    static KarinKaguraFx current;
    Volume volume;
    VolumeProfile profile;
    float close, seconds, t;
    bool lit;

    // closeSeconds: how long the view stays dark before the monsters are
    // lit; seconds: how long the flames live.
    public static void Begin(float closeSeconds, float seconds)
    {
        // Only one can run; a new cast ends the previous one at once.
        if (current != null) Destroy(current.gameObject);
        var obj = new GameObject("MOD_KarinKagura");
        try
        {  // put the volume on the post-process volume's layer
            if (CameraManager.Instance != null
                && CameraManager.Instance.postProcessVolume != null)
                obj.layer = CameraManager.Instance.postProcessVolume.gameObject.layer;
        }
        catch (Exception) { }
        // If the layer lookup throws, the object stays on its default layer.
        current = obj.AddComponent<KarinKaguraFx>();
        current.Init(closeSeconds, seconds);
    }

    void Init(float closeSeconds, float seconds)
    {
        close = closeSeconds;
        this.seconds = seconds;
        RoundEvents.Started += End;
        RoundEvents.Ended += End;
        // With no darkening there is no volume, and Update lights the monsters on the first frame,
        // since t >= close.
        if (close <= 0.01f) return;  // no darkening: straight to the fire

        // The whole view goes dark and red, with a black vignette at the edges.
        try
        {
            profile = ScriptableObject.CreateInstance<VolumeProfile>();
            // HideAndDontSave keeps the profile out of scene unloading, so OnDestroy must free it.
            profile.hideFlags = HideFlags.HideAndDontSave;
            var grade = profile.Add<ColorAdjustments>(true);
            grade.postExposure.Override(-4f);
            grade.saturation.Override(-70f);
            grade.colorFilter.Override(new Color(1f, 0.55f, 0.45f));
            var vignette = profile.Add<Vignette>(true);
            vignette.intensity.Override(0.65f);
            vignette.color.Override(Color.black);

            volume = gameObject.AddComponent<Volume>();
            volume.isGlobal = true;
            volume.priority = 498;
            volume.sharedProfile = profile;
            // Starts at weight 0; Update fades it in.
            volume.weight = 0f;
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning("Eye of Kagura: couldn't darken your view: "
                                  + e.Message);
            volume = null;
        }
    }

    void End() { if (this != null) Destroy(gameObject); }

    void Update()
    {
        t += Time.deltaTime;
        if (volume != null)
        {
            if (t < close)
                volume.weight = Mathf.Clamp01(t / Mathf.Min(0.25f, close * 0.5f));
            else
                volume.weight = 1f - Mathf.Clamp01((t - close) / 0.35f);
        }
        if (!lit && t >= close)
        {
            lit = true;
            Light();
        }
        if (lit && t >= close + 0.4f) Destroy(gameObject);
    }

    // Sets every living, active, hostile monster alight.
    void Light()
    {
        int n = 0;
        try
        {
            // The scene is searched once per cast.
            foreach (var npc in
                     UnityEngine.Object.FindObjectsByType<NpcBehaviour>(
                         FindObjectsSortMode.None))
            {
                if (npc == null || npc.netIdentity == null
                    || !npc.gameObject.activeInHierarchy || npc.IsKilled)
                    continue;
                if (Combat.IsFriendlyNpc(npc)) continue;
                // n counts both new flames and extended ones.
                if (KarinFlameFx.Begin(npc, seconds)) n++;
            }
        }
        catch (Exception e)
        {
            // If something throws partway through, monsters lit before it stay lit.
            Plugin.Log.LogWarning("Eye of Kagura: sensing failed ("
                                  + e.Message + ").");
        }
        Plugin.Log.LogInfo($"Eye of Kagura: {n} monster(s) sensed.");
    }

    void OnDestroy()
    {
        RoundEvents.Started -= End;
        RoundEvents.Ended -= End;
        if (current == this) current = null;
        if (profile != null)
        {
            // The components that Add created belong to this profile and are freed along with it.
            foreach (var vc in profile.components)
                if (vc != null) Destroy(vc);
            Destroy(profile);
        }
    }
}
