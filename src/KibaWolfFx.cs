using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// The two-headed wolf's drill around the caster: two spirals of coat-coloured fur and wind,
    /// one per head, for as long as the drill lasts. One per caster; EndFor ends it with a puff.
    /// </summary>
    internal class KibaWolfFx : MonoBehaviour
    {
        private static readonly Dictionary<Pawn, KibaWolfFx> Active = new Dictionary<Pawn, KibaWolfFx>();
        private Pawn pawn;
        private ParticleSystem fur;
        private float until, t;

        public static void Begin(Pawn pawn, Vector3 at, float drill)
        {
            if (Active.TryGetValue(pawn, out var old) && old != null) Destroy(old.gameObject);
            var fx = new GameObject("MOD_KibaWolf").AddComponent<KibaWolfFx>();
            fx.pawn = pawn;
            fx.transform.position = at;
            // 0.5 s past the drill in case the end message never arrives.
            fx.until = Time.time + Mathf.Clamp(drill, 0.2f, 30f) + 0.5f;
            fx.fur = Fx.NewParticles(fx.transform, "fur", 400, 0f);
            Active[pawn] = fx;
        }

        public static void EndFor(Pawn pawn, Vector3 at)
        {
            if (pawn == null || !Active.TryGetValue(pawn, out var fx) || fx == null) return;
            Destroy(fx.gameObject);
            Fx.Poof(at, default);
        }

        private void Update()
        {
            if (pawn == null || Time.time > until) { Destroy(gameObject); return; }
            t += Time.deltaTime;
            Vector3 center = pawn.transform.position + Vector3.up * 0.9f;
            transform.position = center;
            for (int head = 0; head < 2; head++)
            {
                // The two spirals turn half a turn apart at 3 turns a second.
                float a = t * Mathf.PI * 6f + head * Mathf.PI;
                Vector3 off = new Vector3(Mathf.Cos(a), Mathf.Sin(a * 0.5f) * 0.3f, Mathf.Sin(a)) * 0.7f;
                Fx.Emit(fur, center + off, Vector3.Cross(Vector3.up, off).normalized * 3f + Random.insideUnitSphere * 0.3f,
                    Random.Range(0.06f, 0.14f), Random.Range(0.25f, 0.45f), Random.value < 0.7f ? Fx.KibaCoat : Fx.KibaWind);
            }
        }

        private void OnDestroy()
        {
            if (pawn != null && Active.TryGetValue(pawn, out var fx) && fx == this) Active.Remove(pawn);
        }
    }
}
