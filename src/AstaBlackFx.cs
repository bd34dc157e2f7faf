using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>Swirling black vapour and a feather wing around the wielder. In third person the wing
/// shows and the plume is dense; in first person the wing is hidden and the plume thinned.</summary>
internal class AstaBlackFx : MayuriAnim
{
    private readonly List<Transform> feathers = new();
    private Transform wing;
    private ParticleSystem aura;
    private Pawn pawn;

    /// <summary>
    /// Builds six feathers under one wing node and starts a particle plume. Tick moves the wing
    /// every frame, so only the shape is set here.
    /// </summary>
    public void Init(Pawn pawn, float seconds)
    {
        this.pawn = pawn;

        Material smoke = Mat(Fx.AstaInk);
        Material edge = Mat(new Color(0.20f, 0.18f, 0.24f, 0.9f));

        wing = new GameObject("wing").transform;
        wing.SetParent(transform, false);
        for (int i = 0; i < 6; i++)
        {
            var f = new GameObject($"f{i}").transform;
            f.SetParent(wing, false);
            // The base fan runs from 20 to 110 degrees, 18 apart. Tick rewrites this angle each
            // frame with sway added, so change both places together.
            f.localRotation = Quaternion.Euler(0, 0, 20 + i * 18f);

            // Feathers stacked skywards and fanned back.
            Fx.Part(f, PrimitiveType.Sphere, new Vector3(0, 0.45f + i * 0.05f, 0),
                new Vector3(0.12f, 0.9f + i * 0.1f, 0.03f), Vector3.zero, i % 2 == 0 ? smoke : edge);
            feathers.Add(f);
        }

        aura = Particles("aura", 400, -0.2f);
        Begin(seconds);
    }

    protected override bool Tick(float k, float dt)
    {
        if (pawn == null || pawn.IsDead) return false;

        // In first person the camera is inside the model, so the wing would swallow the
        // view. Hide it and thin out the plume.
        bool firstPerson = pawn.isLocalPlayer && Bones.InFirstPerson(pawn);
        wing.gameObject.SetActive(!firstPerson);

        Vector3 back = Bones.Facing(pawn);
        Vector3 right = Vector3.Cross(Vector3.up, back);
        Vector3 chest = Bones.Position(pawn, HumanBodyBones.LeftShoulder);
        // A zero shoulder position counts as no bone. The fallback is 1.4 up from the feet and 0.2
        // toward the wielder's left.
        if (chest == Vector3.zero) chest = pawn.transform.position + Vector3.up * 1.4f - right * 0.2f;

        wing.position = chest - back * 0.15f;
        wing.rotation = Quaternion.LookRotation(back);
        for (int i = 0; i < feathers.Count; i++)
            feathers[i].localRotation = Quaternion.Euler(
                Mathf.Sin(t * 3f + i) * 4f, 0, 20 + i * 18f + Mathf.Sin(t * 2f) * 5f);

        // The count is rounded at random, so the average rate holds at any frame rate. At
        // 120 fps, first person gets 0.125, a puff on about one frame in eight, about 15 a second.
        int n = Mathf.FloorToInt(dt * (firstPerson ? 15f : 60f) + Random.value);
        for (int j = 0; j < n; j++)
            Fx.Emit(aura, pawn.transform.position + new Vector3(
                    Random.Range(-0.45f, 0.45f), Random.Range(0.0f, 1.9f), Random.Range(-0.45f, 0.45f)),
                Vector3.up * Random.Range(0.4f, 1.2f), Random.Range(0.12f, 0.3f), 0.6f,
                Random.value < 0.8f ? Fx.AstaSmoke : Fx.AstaEdge);
        return true;
    }
}
