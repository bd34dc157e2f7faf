/*
 * Ties materials to a game object's lifetime: Own adds at most one holder component per object and
 * records each material, and that component destroys them when the object goes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    // Materials handed to an owner are destroyed together with the owner's game object.
    internal class OwnedMaterials : MonoBehaviour
    {
        private readonly List<Material> mats = new List<Material>();

        public static Material Own(Component owner, Material m)
        {
            if (owner == null || m == null) return m;
            // Reuses the holder already on the object, so repeated calls collect into one list.
            OwnedMaterials o = owner.GetComponent<OwnedMaterials>() ?? owner.gameObject.AddComponent<OwnedMaterials>();
            o.mats.Add(m); return m;
        }

        private void OnDestroy()
        {
            foreach (Material m in mats)
                if (m != null) Destroy(m);
        }
    }
}
