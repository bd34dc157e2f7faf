/*
 * Turns elapsed time t into a position: first an eased straight charge from start along dir, then
 * a smooth blend into a circle around the caster's current position. It keeps no state, so the
 * caller passes t each frame.
 */
using UnityEngine;

namespace JujutsuWand
{
    // the patronus route: a straight charge to a fixed point, then a sweep
    // over into an orbit around the caster
    internal static class PatronusPath
    {
        public const float ChargeTime = 1.1f;
        public const float ChargeDistance = 11f;
        public const float ReturnTime = 0.9f;
        public const float OrbitRadius = 2.6f;
        public const float OrbitSpeed = 1.7f;

        public static Vector3 Position(Vector3 start, Vector3 dir, Vector3 casterPos, float t)
        {
            if (t <= ChargeTime)
            {
                float k = t / ChargeTime;
                // Ease-out: at k = 0.5 this gives 0.75, so three quarters of the charge is covered
                // in half its time.
                k = 1f - (1f - k) * (1f - k);
                return start + dir * (ChargeDistance * k);
            }
            Vector3 end = start + dir * ChargeDistance;
            float dt = t - ChargeTime;
            // The orbit starts at dir's heading on the XZ plane and turns 1.7 radians per second.
            float ang = Mathf.Atan2(dir.z, dir.x) + dt * OrbitSpeed;
            Vector3 orbit = casterPos + new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * OrbitRadius;
            // For 0.9 seconds after the charge it slides from the charge's end point onto the
            // moving orbit point, then stays on the orbit.
            if (dt < ReturnTime)
                return Vector3.Lerp(end, orbit, Mathf.SmoothStep(0f, 1f, dt / ReturnTime));
            return orbit;
        }
    }
}
