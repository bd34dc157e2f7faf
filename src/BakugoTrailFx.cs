/*
 * Scatters orange sparks and grey smoke around a point 0.8 above a followed transform. Emission
 * stops 0.8 s before the end so the last puffs can fade.
 */
using UnityEngine;

namespace JujutsuWand;

/// <summary>Sparks and smoke kicked up behind a moving Bakugo.</summary>
internal class BakugoTrailFx : LawKitAnim
{
    private Transform follow;
    private ParticleSystem ps;

    public void Init(Transform follow, float seconds)
    {
        // Follow must not be null here, because its position is read at once.
        Begin(seconds + 0.8f);
        this.follow = follow;
        transform.position = follow.position;
        ps = Fx.NewParticles(transform, "trail", 200, 0.1f);
    }

    protected override void Tick(float k)
    {
        // Emission stops if the followed transform is gone or during the final 0.8 s.
        if (follow == null || t > life - 0.8f) return;

        Vector3 p = follow.position + Vector3.up * 0.8f;
        for (int i = 0; i < 4; i++)
            Fx.Emit(ps, p + Random.insideUnitSphere * 0.3f, Random.onUnitSphere * 0.6f,
                Random.Range(0.1f, 0.25f), 0.6f, Random.value < 0.6f ? Fx.BakugoOrange : new Color(0.3f, 0.28f, 0.26f, 0.8f));
    }
}
