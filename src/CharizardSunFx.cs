/*
 * Shows a sun above a caster's head for a limited time and marks nearby loot. Begin creates a
 * standalone object, fixes its end time and loot radius, and builds a light, two sun spheres and
 * ten ray lines. It then subscribes Kill to round events. Update keeps the sun over the caster and
 * fades light and rays in and out. Every three seconds Scan rebuilds unparented marker objects
 * over loot in range, which Update spins and pulses. The object ends when the caster is gone, time
 * runs out or a round event fires, and OnDestroy also destroys the markers.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Sunny Day as the caster sees it: a blazing sun above their head, and beacons over loot within reach.
    /// Local presentation only.
    /// </summary>
    internal class CharizardSunFx : MonoBehaviour
    {
        private Transform caster;
        private float until;
        private float lootRadius;
        private Light light;
        private Transform sun;
        private LineRenderer[] rays;
        private readonly System.Collections.Generic.List<GameObject> markers = new System.Collections.Generic.List<GameObject>();
        private float nextScan;
        private float t;

        public static void Begin(Transform caster, float seconds, float lootRadius)
        {
            CharizardSunFx fx = new GameObject("MOD_CharizardSun").AddComponent<CharizardSunFx>();
            fx.caster = caster;
            // The duration is clamped to 1–200 seconds and stored as an absolute Time.time
            // deadline.
            fx.until = Time.time + Mathf.Clamp(seconds, 1f, 200f);
            fx.lootRadius = lootRadius;
            fx.Build();
            RoundEvents.Started += fx.Kill;
            RoundEvents.Ended += fx.Kill;
        }

        private void Kill()
        {
            if (this != null) { Object.Destroy(gameObject); }
        }

        private void Build()
        {
            // The light starts at intensity 0, and Update raises it through grow.
            light = CharizardKitFx.AddLight(gameObject, new Color(1f, 0.86f, 0.6f, 1f), 28f, 0f);
            // Without a line material only the light exists: sun and rays stay null. Update then
            // skips the corona through its rays check and skips scanning through its LineMaterial
            // check.
            if (Fx.LineMaterial == null) { return; }
            sun = new GameObject("sun").transform;
            sun.SetParent(transform, false);
            Fx.Part(sun, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.5f, Vector3.zero,
                OwnedMaterials.Own(this, Fx.Tinted(new Color(1f, 0.95f, 0.7f, 1f))));
            Fx.Part(sun, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.8f, Vector3.zero,
                OwnedMaterials.Own(this, Fx.Tinted(new Color(1f, 0.7f, 0.2f, 0.35f))));
            rays = new LineRenderer[10];
            for (int i = 0; i < rays.Length; i++)
            {
                rays[i] = Fx.NewLine(sun, "ray" + i);
                rays[i].sharedMaterial = Fx.SoftLine;
            }
        }

        private void Update()
        {
            t += Time.deltaTime;
            float remaining = until - Time.time;
            // The Unity null check also catches a caster whose object was destroyed.
            if (caster == null || remaining <= 0f) { Object.Destroy(gameObject); return; }

            // grow ramps from 0 to 1 over the first 0.6 seconds and back to 0 over the final
            // second. For example, t 0.3 with 5 seconds remaining gives 0.5.
            float grow = Mathf.Clamp01(t / 0.6f) * Mathf.Clamp01(remaining / 1f);
            float headroom = Combat.HeadroomAbove(caster.position + Vector3.up * 1.8f, caster, 2f);
            // The sun sits 0.2 to 1.2 above the 1.8 head point. A headroom of 0.9 gives 0.3, so
            // the sun is 2.1 above the caster; any headroom of 1.8 or more gives the full 1.2.
            transform.position = caster.position + Vector3.up * (1.8f + Mathf.Clamp(headroom - 0.6f, 0.2f, 1.2f));
            if (light != null) { light.intensity = 3.2f * grow; }

            // Corona: ten staggered rays turning slowly.
            if (rays != null)
            {
                for (int i = 0; i < rays.Length; i++)
                {
                    // Rays are spaced a tenth of a turn apart, and the whole corona turns at 0.8
                    // radians per second.
                    float ang = (float)i / rays.Length * Mathf.PI * 2f + t * 0.8f;
                    Vector3 dir = new Vector3(Mathf.Cos(ang), Mathf.Sin(ang * 2f) * 0.25f, Mathf.Sin(ang));
                    // Each ray's length swings between 0.45 and 1.15, with its own phase offset i.
                    float length = 0.8f + 0.35f * Mathf.Sin(t * 5f + i);
                    rays[i].SetPosition(0, transform.position + dir * 0.45f);
                    // Rays start 0.45 out from the centre, just outside the larger sphere's 0.4
                    // radius.
                    rays[i].SetPosition(1, transform.position + dir * (0.45f + length));
                    Fx.SetLine(rays[i], new Color(1f, 0.85f, 0.35f, 1f), 0.8f * grow, 0.08f);
                }
            }

            // Every few seconds, scan for loot within reach and mark it.
            if (Fx.LineMaterial != null && lootRadius > 0f && Time.time >= nextScan)
            {
                // nextScan starts at 0, so the first scan happens on the first frame.
                nextScan = Time.time + 3f;
                Scan();
            }
            foreach (GameObject marker in markers)
            {
                if (marker == null) { continue; }
                marker.transform.Rotate(0f, 120f * Time.deltaTime, 0f, Space.World);
                // Every marker shares the same pulse, between 0.65 and 0.95 in scale.
                float pulse = 0.8f + 0.15f * Mathf.Sin(t * 6f);
                marker.transform.localScale = Vector3.one * pulse;
            }
        }

        private void Scan()
        {
            // Each scan throws away the old markers and rebuilds them, so loot that was picked up
            // or destroyed loses its marker within three seconds.
            foreach (GameObject marker in markers)
            {
                if (marker != null) { Object.Destroy(marker); }
            }
            markers.Clear();
            try
            {
                Vector3 origin = caster.position;
                int shown = 0;
                foreach (ValuableObject valuable in Object.FindObjectsByType<ValuableObject>(FindObjectsSortMode.None))
                {
                    // At most 40 markers are made. The loop continues rather than breaks, so it
                    // still walks the remaining objects.
                    if (valuable == null || shown >= 40) { continue; }
                    NetworkPhysicsPropDestroy prop = valuable.GetComponentInParent<NetworkPhysicsPropDestroy>();
                    // Loot that is destroyed or in an inventory is skipped.
                    if (prop != null && (prop.isDestroyed || prop.IsInInventory())) { continue; }
                    Renderer renderer = valuable.GetComponentInChildren<Renderer>();
                    // The renderer's bounds centre puts the marker over the visible middle even
                    // when the object's pivot is elsewhere.
                    Vector3 at = renderer != null ? renderer.bounds.center : valuable.transform.position;
                    if ((at - origin).sqrMagnitude > lootRadius * lootRadius) { continue; }
                    GameObject marker = new GameObject("loot");
                    // The markers stay in world space, unparented, and are destroyed in OnDestroy.
                    marker.transform.position = at + Vector3.up * 0.6f;
                    LineRenderer ring = Fx.NewLine(marker.transform, "ring");
                    ring.sharedMaterial = Fx.SoftLine;
                    // Both lines use local space, so they turn and scale with the marker as Update
                    // rotates and pulses it.
                    ring.useWorldSpace = false;
                    ring.loop = true;
                    ring.positionCount = 20;
                    for (int i = 0; i < 20; i++)
                    {
                        float ang = i / 20f * Mathf.PI * 2f;
                        ring.SetPosition(i, new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * 0.4f);
                    }
                    Fx.SetLine(ring, new Color(1f, 0.85f, 0.3f, 1f), 0.9f, 0.05f);
                    LineRenderer beam = Fx.NewLine(marker.transform, "beam");
                    beam.sharedMaterial = Fx.SoftLine;
                    beam.useWorldSpace = false;
                    // The beam runs from the loot's centre, 0.6 below the marker, to 1.4 above it.
                    beam.SetPosition(0, Vector3.down * 0.6f);
                    beam.SetPosition(1, Vector3.up * 1.4f);
                    Fx.SetLine(beam, new Color(1f, 0.9f, 0.5f, 1f), 0.5f, 0.12f);
                    markers.Add(marker);
                    shown++;
                }
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogWarning("Sunny Day couldn't mark the loot: " + ex.Message);
                // Zeroing the radius stops all later scans. Markers made before the failure stay
                // until OnDestroy.
                lootRadius = 0f;
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            // Markers have no parent, so destroying this object would not take them with it.
            foreach (GameObject marker in markers)
            {
                if (marker != null) { Object.Destroy(marker); }
            }
            markers.Clear();
        }
    }
}
