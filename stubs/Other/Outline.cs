// Stand-in for the outline component the game ships (see README.md): it holds the renderers it
// outlines; nothing is drawn.
using UnityEngine;

public class Outline : MonoBehaviour
{
    private Renderer[] renderers = new Renderer[0];

    private void Awake()
    {
        renderers = GetComponentsInChildren<Renderer>();
    }

    // Smoothed normals only change how the outline is drawn, and nothing is drawn here.
    private void LoadSmoothNormals()
    {
    }
}
