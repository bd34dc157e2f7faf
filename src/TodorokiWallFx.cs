using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.AI;

namespace JujutsuWand;

// An ice wall: a solid box collider, on the server also a carving nav mesh obstacle, under a translucent slab with a
// row of ice facets along its top. It rises in, fades over its last second, and goes when a round starts or ends.
[AddComponentMenu("")]
internal class TodorokiWallFx : MonoBehaviour
{
    private GameObject solid;
    private Transform visual;                                    // the standing row, scaled up off the ground
    private Material mat;
    private readonly List<Material> mats = new();
    private float width, height;
    private float seconds;                                       // standing time, at least a second
    private float t;

    public void Init(Vector3 at, float yaw, float width, float height, float seconds)
    {
        this.width = width;
        this.height = height;
        // The fade takes the last second, so a wall stands for at least one second.
        this.seconds = Mathf.Max(1f, seconds);
        transform.position = at;
        transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        // A wall does not outlive the round it was cast in.
        RoundEvents.Started += Kill;
        RoundEvents.Ended += Kill;

        // The ice itself stands on Default.
        try
        {
            solid = new GameObject("solid");
            solid.transform.SetParent(transform, false);
            solid.layer = 0;
            var box = solid.AddComponent<BoxCollider>();
            box.size = new Vector3(width, height, 0.9f);
            box.center = new Vector3(0f, height / 2f, 0f);

            if (NetworkServer.active)
            {
                var carve = solid.AddComponent<NavMeshObstacle>();
                carve.shape = NavMeshObstacleShape.Box;
                // The carve is 1.1 m deep against the collider's 0.9 m, so paths keep a little
                // clear of the ice.
                carve.size = new Vector3(width, height, 1.1f);
                carve.center = new Vector3(0f, height / 2f, 0f);
                // Server only: that is where pathfinding runs.
                carve.carveOnlyStationary = true;
                carve.carving = true;
            }
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogWarning("Ice Wall: the wall couldn't be made solid: " + e.Message);
        }

        // Without the line material there is no visual, but the collider and the timer still work.
        if (Fx.LineMaterial == null) return;

        visual = new GameObject("visual").transform;
        visual.SetParent(transform, false);
        mat = Fx.Tinted(new Color(0.72f, 0.9f, 1f, 0.55f));
        mats.Add(mat);

        // The slab.
        Fx.Part(visual, PrimitiveType.Cube, new Vector3(0f, height / 2f, 0f), new Vector3(width, height, 0.9f), Vector3.zero, mat);

        // The raised facets along its top.
        int n = Mathf.Clamp(Mathf.RoundToInt(width * 1.5f), 3, 24);
        for (int i = 0; i < n; i++)
        {
            float off = (i / (float)(n - 1) - 0.5f) * width;
            Fx.Part(visual, PrimitiveType.Cube,
                new Vector3(off, height + Random.Range(-0.2f, 0.3f), Random.Range(-0.2f, 0.2f)),
                new Vector3(0.35f, Random.Range(0.6f, 1.3f), 0.35f),
                new Vector3(Random.Range(-20f, 20f), Random.Range(0f, 90f), Random.Range(-20f, 20f)), mat);
        }

        // The visual starts flat, and Update raises it over 0.3 s.
        visual.localScale = new Vector3(1f, 0.01f, 1f);
        LawKitFx.Sparks(at + Vector3.up * 0.3f, Fx.TodorokiIce, 30, 5f, 0.12f, 0.6f, 1f);
    }

    private void Kill()
    {
        // Unity's null check returns here when a round event reaches a wall already destroyed,
        // without touching gameObject.
        if (this == null) return;
        Destroy(gameObject);
    }

    private void Update()
    {
        t += Time.deltaTime;
        if (t >= seconds)
        {
            Destroy(gameObject);
            return;
        }
        // This check comes after the timer, so a wall with no visual still expires.
        if (visual == null) return;

        // Three tenths of a second to stand up...
        float rise = Mathf.Clamp01(t / 0.3f);
        // ...and the last second to fade and sink.
        float fade = Mathf.Clamp01((t - (seconds - 1f)) / 1f);

        // The visual sinks to 40% height by the end, and the 0.01 floor keeps the scale from
        // reaching zero.
        visual.localScale = new Vector3(1f, Mathf.Max(0.01f, rise * (1f - fade * 0.6f)), 1f);
        Fx.SetColor(mat, new Color(0.72f, 0.9f, 1f, 0.55f * (1f - fade)));
    }

    private void OnDestroy()
    {
        // Unsubscribing keeps the round events from holding on to a destroyed wall.
        RoundEvents.Started -= Kill;
        RoundEvents.Ended -= Kill;
        foreach (var m in mats)
            if (m != null) Destroy(m);
    }
}
