/*
 * Shared look for the shadow effects: three palette colors, four lazily built materials kept in
 * static fields, a helper that hides a pawn's visuals, and a pass-through to Fx.Part. Each
 * material is created on first access and then reused by every caller; nothing here destroys them.
 */
using System;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using YAPYAP;
using BepInEx;
using FMODUnity;
using HarmonyLib;
using Unity.Cinemachine;
using UnityEngine.Rendering.Universal;
using StudioEventEmitter = FMODUnity.StudioEventEmitter;

namespace JujutsuWand;

internal static class MegumiShadow
{
    public static readonly Color Violet = new(0.6f, 0.35f, 1f, 1f);
    public static readonly Color DeepViolet = new(0.2f, 0.07f, 0.4f, 1f);
    public static readonly Color InkColor = new(0.025f, 0.02f, 0.045f, 1f);

    static Material ink, white, glow, ivory;
    static Shader lit;
    static bool litChecked;

    /// <summary>
    /// Looks up the URP Lit shader only once, and litChecked prevents a repeat Shader.Find even
    /// when that lookup returned null. In the null case an Fx.Solid material with the base color is
    /// returned instead. Each property is set only if the shader has it, and emission is turned on
    /// through the keyword and the realtime-emissive GI flag.
    /// </summary>
    static Material Make(Color baseColor, Color emission, float smoothness)
    {
        if (!litChecked) { litChecked = true; lit = Shader.Find("Universal Render Pipeline/Lit"); }
        if (lit == null) return Fx.Solid(baseColor, 0.2f);

        // HideAndDontSave keeps the material out of saves and away from
        // Resources.UnloadUnusedAssets, so the static cache stays usable.
        var m = new Material(lit) { name = "MOD_MegumiShadow", hideFlags = HideFlags.HideAndDontSave };
        if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", baseColor);
        if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smoothness);
        if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0.15f);
        if (m.HasProperty("_EmissionColor"))
        {
            m.EnableKeyword("_EMISSION");
            m.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
            m.SetColor("_EmissionColor", emission);
        }
        return m;
    }

    public static Material Ink => ink ??= Make(InkColor, new Color(0.1f, 0.03f, 0.22f, 1f), 0.92f);

    public static Material White => white ??= Make(new Color(0.88f, 0.88f, 0.94f, 1f), new Color(0.3f, 0.26f, 0.45f, 1f), 0.6f);

    /// <summary>
    /// Glow always comes from Fx.Solid and never from the Lit shader.
    /// </summary>
    public static Material Glow => glow ??= Fx.Solid(new Color(0.78f, 0.55f, 1f, 1f), 3f);

    public static Material Ivory => ivory ??= Make(new Color(0.72f, 0.68f, 0.84f, 1f), new Color(0.18f, 0.12f, 0.3f, 1f), 0.5f);

    // Hides the pawn's visible renderers, name tag and follow light; particle renderers stay on.
    public static void HideDecoy(Pawn pawn)
    {
        if (pawn == null) return;
        // Any exception in this block is swallowed; whatever was already hidden stays hidden.
        try
        {
            // Passing false skips inactive children, and only renderers that are still enabled get
            // switched off.
            foreach (var r in pawn.GetComponentsInChildren<Renderer>(false))
                if (r != null && r.enabled && r is not ParticleSystemRenderer) r.enabled = false;

            var nameText = pawn.View != null ? pawn.View.PlayerNameText : null;
            if (nameText != null && nameText.gameObject.activeSelf) nameText.gameObject.SetActive(false);

            var follower = pawn.GetComponent<PawnAIFollower>();
            if (follower != null && follower.followLight != null && follower.followLight.gameObject.activeSelf)
                follower.followLight.gameObject.SetActive(false);
        }
        catch (Exception) { }
    }

    public static GameObject Part(Transform parent, PrimitiveType type, Vector3 pos, Vector3 scale,
        Vector3 euler, Material mat) => Fx.Part(parent, type, pos, scale, euler, mat);
}
