/*
 * At Init, this spawns three rings at stacked heights through ToshiroKit.Ring. Then, for life
 * seconds, it emits three note particles per frame outward from 1.5 above the center. It destroys
 * itself once the last emitted notes should be gone, or earlier when a round starts or ends.
 */
using UnityEngine;

using YAPYAP;

namespace JujutsuWand;

/// <summary>
/// Song on the Absol: notes spray outward for a while and three soft rings mark the area. Cleans
/// itself up once the last notes have faded.
/// </summary>
internal class AbsolSongFx : MonoBehaviour
{
    ParticleSystem notes;
    float t, life, radius;

    public void Init(Vector3 center, float radius, float seconds)
    {
        transform.position = center;
        this.radius = radius;
        // life is 30% of seconds, clamped to 1.5–4. For example, 10 seconds gives 3, and 20
        // seconds gives 6, clamped to 4.
        this.life = Mathf.Clamp(seconds * 0.3f, 1.5f, 4f);

        this.notes = Fx.NewParticles(transform, "notes", 300, -0.1f);

        for (int i = 0; i < 3; i++)
        {
            ToshiroKit.Ring(center + Vector3.up * (0.5f + i * 0.5f), 0.4f, radius, new Color(0.3f, 0.1f, 0.45f, 0.8f), 0.12f, 1.2f + i * 0.4f);
        }

        RoundEvents.Started += Kill;
        RoundEvents.Ended += Kill;
    }

    void Kill() { if (this != null) { Destroy(gameObject); } }

    void Update()
    {
        t += Time.deltaTime;

        if (t < life)
        {
            for (int i = 0; i < 3; i++)
            {
                // The normalized 2D point gives a horizontal direction, and each note gets a small
                // upward share before the speed is scaled.
                Vector2 p = Random.insideUnitCircle.normalized;
                Vector3 vel = new Vector3(p.x, Random.Range(0.1f, 0.4f), p.y) * Random.Range(2f, 4.5f);
                // The radius / 4 argument also appears in the destroy time below, so the wait
                // scales with the area.
                Fx.Emit(notes, transform.position + Vector3.up * 1.5f, vel, Random.Range(0.12f, 0.22f), radius / 4f, Color.Lerp(new Color(0.35f, 0.15f, 0.55f, 1f), new Color(0.05f, 0.02f, 0.08f, 1f), Random.value));
            }
        }

        // For example, life 3 and radius 8 give destruction at 3 + 2 + 0.5 = 5.5 seconds.
        if (t >= life + radius / 4f + 0.5f)
        {
            Destroy(gameObject);
        }
    }

    void OnDestroy()
    {
        RoundEvents.Started -= Kill;
        RoundEvents.Ended -= Kill;
    }
}
