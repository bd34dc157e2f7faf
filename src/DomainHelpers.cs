using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Small shared helpers for the domain expansions.</summary>
    internal static class DomainHelpers
    {
        /// <summary>
        /// A point inside the dome: a monster some of the time (so what is closed off is worth
        /// seeing), otherwise anywhere in it.
        /// </summary>
        public static Vector3 PickPoint(Vector3 center, float radius, float aimAtMonsters, bool onGround = false)
        {
            // aimAtMonsters is a chance from 0 to 1: 0.3 means about three in ten points go on a
            // monster, if any is in range.
            if (Random.value < aimAtMonsters)
            {
                List<NpcBehaviour> monsters = Combat.FindEnemies(center, radius);
                if (monsters.Count > 0)
                {
                    NpcBehaviour monster = monsters[Random.Range(0, monsters.Count)];
                    // Jittered up to 0.4m around the monster's center so repeated picks do not
                    // land on exactly the same spot.
                    return monster.CenterPosition + Random.insideUnitSphere * 0.4f;
                }
            }
            Vector2 flat = Random.insideUnitCircle * radius;
            Vector3 point = center + new Vector3(flat.x, 0f, flat.y);
            if (onGround)
            {
                // The ground search starts 2m above the point and looks down up to 6m.
                return Combat.GroundBelow(point + Vector3.up * 2f, null, 6f);
            }
            return point + Vector3.up * Random.Range(0.4f, 2.4f);
        }

        /// <summary>Horizontal component of a direction, with a forward fallback.</summary>
        public static Vector3 Flat(Vector3 v)
        {
            v.y = 0f;
            // A direction that is nearly straight up or zero has no usable horizontal part, so
            // forward is used.
            return v.sqrMagnitude > 0.0001f ? v.normalized : Vector3.forward;
        }
    }
}
