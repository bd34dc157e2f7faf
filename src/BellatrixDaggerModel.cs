using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand;

/// <summary>
/// The Bellatrix weapon silhouette, shared by the thrown dagger and the one lying on the ground:
/// a flat silver blade with a turned tip, a cross-guard, a dark grip and a round pommel.
/// </summary>
internal static class BellatrixDaggerModel
{
    /// <summary>
    /// Each call makes three new materials and adds them to owned. The caller must destroy them,
    /// because the GameObject does not.
    /// </summary>
    public static Transform Build(Transform parent, List<Material> owned)
    {
        var root = new GameObject("dagger").transform;
        root.SetParent(parent, false);

        var silver = Fx.Solid(Fx.BellaSilver, 0.35f, false);
        var dark = Fx.Solid(new Color(0.12f, 0.10f, 0.12f, 1f), 0f, false);
        var glint = Fx.Solid(new Color(0.55f, 0.55f, 0.60f, 1f), 0.1f, false);
        owned.Add(silver);
        owned.Add(dark);
        owned.Add(glint);

        // Blade along +Z (so LookRotation points the blade at its flight).
        Fx.Part(root, PrimitiveType.Cube, new Vector3(0, 0, 0.16f), new Vector3(0.035f, 0.008f, 0.30f),
            Vector3.zero, silver);

        // Tip piece, turned 45 degrees.
        Fx.Part(root, PrimitiveType.Cube, new Vector3(0, 0, 0.32f), new Vector3(0.022f, 0.007f, 0.05f),
            new Vector3(0, 45, 0), silver);

        // Cross-guard, grip and pommel.
        Fx.Part(root, PrimitiveType.Cube, new Vector3(0, 0, 0f), new Vector3(0.12f, 0.02f, 0.025f),
            Vector3.zero, glint);
        // The cylinder is two units tall, so Y 0.06 gives a 0.12 grip, laid along Z from -0.13 to
        // -0.01.
        Fx.Part(root, PrimitiveType.Cylinder, new Vector3(0, 0, -0.07f), new Vector3(0.028f, 0.06f, 0.028f),
            new Vector3(90, 0, 0), dark);
        // The pommel sits just past the grip end, so the whole dagger spans about -0.16 to 0.35 on
        // Z.
        Fx.Part(root, PrimitiveType.Sphere, new Vector3(0, 0, -0.14f), Vector3.one * 0.036f, Vector3.zero, glint);

        return root;
    }
}
