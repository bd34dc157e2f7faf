/*
 * Starts the DemonSlayerFollow base with the pawn and duration; on about 35% of Emit calls it
 * releases one small pale-pink puff within a quarter unit of the feet, lifted 0.3 and drifting
 * upward.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>pink puffs at the caster's feet while the shrink lasts</summary>
    internal class NezukoShrinkFx : DemonSlayerFollow
    {
        public void Init(Pawn pawn, float seconds) { Begin(pawn, seconds, 80, -0.1f); }

        protected override void Emit(Vector3 feet, float k)
        {
            if (Random.value < 0.35f)
            {
                var puff = feet + Random.insideUnitSphere * 0.25f + Vector3.up * 0.3f;
                Fx.Emit(ps, puff, Vector3.up * 0.3f, 0.05f, 0.6f, NezukoFx.Hot);
            }
        }
    }
}
