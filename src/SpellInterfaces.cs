/*
 * Two interfaces for spells: one draws a route through a point array for a duration, the other
 * takes helper decoy spot, dress, hit and removal calls.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand {
    internal interface IGuidanceRouteSpell {
        void ShowRoute(Vector3[] points, float duration);
    }

    internal interface IHelperArmySpell {
        void SvHelperSpot(Vector3 at, float riseAt);
        void SvHelperDress(Pawn decoy, float duration, float rise);
        void SvHelperHit(Vector3 at, Vector3 dir);
        void SvHelperGone(uint decoyId, Vector3 at);
    }
}
