using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>The caster's own client: once the snakes (or threads) have struck, after 'delay'
    /// seconds, pulls the caster to the bitten surface at 'speed' for at most 'maxTime' seconds.</summary>
    internal class OrochimaruSnakePullDelay : MonoBehaviour
    {
        private Pawn pawn;
        private Vector3 target;
        private float speed, maxTime, at;

        public static void Begin(Pawn pawn, Vector3 target, float speed, float maxTime, float delay)
        {
            if (pawn == null) return;
            var d = new GameObject("MOD_SnakePullDelay").AddComponent<OrochimaruSnakePullDelay>();
            d.pawn = pawn;
            d.target = target;
            d.speed = speed;
            d.maxTime = maxTime;
            d.at = Time.time + Mathf.Max(0f, delay);
        }

        private void Update()
        {
            if (Time.time < at) return;
            if (pawn != null && !pawn.IsDead) SanjiKitMover.Begin(pawn, target, speed, maxTime);
            Destroy(gameObject);
        }
    }
}
