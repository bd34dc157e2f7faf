using UnityEngine;
using YAPYAP;

namespace JujutsuWand {
// --------------------------------------------------------------------------------------------
// The SecreBird mount — an egg-white bird with a pale underside, flapping wings, a fanned tail
// and a small dark crest.
// --------------------------------------------------------------------------------------------

internal class SecreBirdMount : MountFx {
    /// <summary>
    /// Also returned as FormTime; the base class reads only FormTime.
    /// </summary>
    public const float Forming = 0.35f; // a brief manifestation before it can fly, so the mount doesn't pop in under your feet
    Transform wingL, wingR;
    Transform tail;
    float flap;

    /// <summary>
    /// Seconds spent forming before the mount can fly; see Forming.
    /// </summary>
    protected override float FormTime   { get { return Forming; } }
    protected override float VanishTime { get { return 0.40f; } }
    // Sit it in the little crease between the body's back and the wings, not up on top of them.
    protected override Vector3 Seat     { get { return new Vector3(0f, 0.9f, 0f); } }
    // The SecreBird banks hard.
    protected override float MaxBank    { get { return 38f; } }
    protected override float MaxPitch   { get { return 25f; } }

    /// <summary>
    /// Builds the model once under root. The wing and tail pivots stored here are the only parts
    /// Animate moves.
    /// </summary>
    protected override void Build(Transform root) {
        Material egg   = Mat(new Color(0.94f, 0.93f, 0.90f), 0.10f);
        Material wing  = Mat(new Color(0.75f, 0.74f, 0.80f), 0.05f);
        Material beak  = Mat(new Color(0.12f, 0.12f, 0.16f), 0.05f);
        Material crest = Mat(new Color(0.95f, 0.65f, 0.20f), 0.10f);
        Material eye   = Mat(new Color(0.05f, 0.05f, 0.05f), 0f);

        // Body (egg-white with a paler underside).
        Fx.Part(root, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.38f, 0.34f, 0.55f), Vector3.zero, egg);
        Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, -0.06f, 0.04f), new Vector3(0.32f, 0.26f, 0.45f), Vector3.zero, wing);

        // Head, beak, crest and eyes.
        Transform head = new GameObject("head").transform;
        head.SetParent(root, false);
        head.localPosition = new Vector3(0f, 0.15f, 0.27f);
        Fx.Part(head, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.24f, 0.23f, 0.25f), Vector3.zero, egg);
        Fx.Part(head, PrimitiveType.Cube, new Vector3(0f, -0.01f, 0.15f), new Vector3(0.05f, 0.04f, 0.10f), new Vector3(10f, 0f, 0f), crest);
        Fx.Part(head, PrimitiveType.Cube, new Vector3(0f, 0.13f, -0.03f), new Vector3(0.03f, 0.10f, 0.08f), new Vector3(-30f, 0f, 0f), beak);
        for (int sign = -1; sign <= 1; sign += 2)
            Fx.Part(head, PrimitiveType.Sphere, new Vector3(sign * 0.09f, 0.03f, 0.08f), Vector3.one * 0.035f, Vector3.zero, eye);

        // Tail fan.
        tail = new GameObject("tail").transform;
        tail.SetParent(root, false);
        tail.localPosition = new Vector3(0f, 0.02f, -0.27f);
        // Three tail feathers at i = -1, 0, 1, yawed -12°, 0° and +12° into a fan, with the middle
        // one in the dark material.
        for (int i = -1; i <= 1; i++)
            Fx.Part(tail, PrimitiveType.Cube, new Vector3(i * 0.04f, 0f, -0.12f), new Vector3(0.07f, 0.015f, 0.25f),
                    new Vector3(0f, i * 12f, 0f), i == 0 ? beak : egg);

        // Wings — each is its own pivot at the shoulder so it can flap.
        for (int sign = -1; sign <= 1; sign += 2) {
            // Each wing is an empty pivot at the shoulder with its panels offset outward by sign.
            // Rotating the pivot about Z swings the whole wing up and down.
            Transform wing_ = new GameObject(sign < 0 ? "wingL" : "wingR").transform;
            wing_.SetParent(root, false);
            wing_.localPosition = new Vector3(sign * 0.15f, 0.07f, 0.03f);
            Fx.Part(wing_, PrimitiveType.Cube, new Vector3(sign * 0.22f, 0f, -0.02f), new Vector3(0.44f, 0.025f, 0.26f), Vector3.zero, egg);
            Fx.Part(wing_, PrimitiveType.Cube, new Vector3(sign * 0.50f, 0f, -0.06f), new Vector3(0.16f, 0.02f, 0.20f),
                    new Vector3(0f, sign * -10f, 0f), beak);
            if (sign < 0) wingL = wing_; else wingR = wing_;
        }
    }

    /// <summary>
    /// flap is a running phase, not time, so switching between rates changes speed without jumping
    /// the wings. Above 1 m/s the beat is 14 rad/s at ±45°, a full beat about every 0.45 s;
    /// otherwise it is 9 rad/s at ±30°.
    /// </summary>
    protected override void Animate(float dt) {
        float speed = Velocity.magnitude;
        flap += dt * (speed > 1f ? 14f : 9f);
        float angle = Mathf.Sin(flap) * (speed > 1f ? 45f : 30f);
        if (wingL != null) wingL.localRotation = Quaternion.Euler(0f, 0f, angle);
        // Opposite sign to the left wing so both tips rise and fall together.
        if (wingR != null) wingR.localRotation = Quaternion.Euler(0f, 0f, -angle);
        // Tail bobs ±8° at half the wing phase rate.
        if (tail != null)  tail.localRotation  = Quaternion.Euler(Mathf.Sin(flap * 0.5f) * 8f, 0f, 0f);
    }

    protected override void OnEnd() { if (Model != null) Fx.GamePoof(Model.position, 0.5f); }
}
}
