using UnityEngine;

namespace JujutsuWand
{
    /// <summary>Where the copied eye sits in its owner's head.</summary>
    internal static class KakashiEye
    {
        public static Vector3 Position(YAPYAP.Pawn pawn)
        {
            // A null pawn gives the world origin.
            if (pawn == null) return Vector3.zero;
            // Rigs with an eye bone use it; others get a point in front of the head.
            var eye = Bones.Get(pawn, HumanBodyBones.LeftEye);
            if (eye != null) return eye.position;
            var scale = Mathf.Clamp(pawn.transform.lossyScale.y, 0.1f, 4f);
            var fwd = DomainHelpers.Flat(Bones.Facing(pawn));
            // Cross(forward, up) points to the pawn's left, matching the LeftEye bone.
            var side = Vector3.Cross(fwd, Vector3.up).normalized;
            var head = Bones.Get(pawn, HumanBodyBones.Head);
            // Offsets grow with the clamped height scale: at scale 2 they are 0.22 forward, 0.1 up
            // and 0.07 left.
            var c = (head != null ? head.position : Bones.Guess(pawn, HumanBodyBones.Head)) +
                    fwd * 0.11f * scale + Vector3.up * 0.05f * scale;
            return c + side * 0.035f * scale;
        }
    }
}
