// Stand-in for the outline component the game ships (see README.md): it holds the renderers it
// outlines; nothing is drawn.
using UnityEngine;

public class Outline : MonoBehaviour
{
    private Renderer[] renderers = new Renderer[0];

    /// <summary>How many times the smoothed normals were loaded for the outlined meshes.</summary>
    public int SmoothNormalsLoaded { get; private set; }

    private void Awake()
    {
        renderers = GetComponentsInChildren<Renderer>();
    }

    private void LoadSmoothNormals()
    {
        SmoothNormalsLoaded++;
    }
}
