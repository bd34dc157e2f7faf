/*
 * Drives the Fang Over Fang drill. The server picks a target, works out where the caster surfaces,
 * starts KibaFangRunner and broadcasts one effect. KibaTiming holds the timings and the
 * flat-vector maths that both sides use. It also packs travel time, the target-found flag and the
 * dog's side into a single float, so the RPC handler can rebuild exactly what the server chose. On
 * each client, the RPC handler moves only the local caster and plays the visuals. Refused casts
 * refund their charge through GiveBack, and SvHit broadcasts the impact effect.
 */
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Timing and helper maths shared by the drill moves.</summary>
    internal static class KibaTiming
    {
        public const float FangGrind = 0.45f;
        public const float FangShortGrind = 0.12f;
        public const float WolfFuse = 0.6f;
        public const float WolfStand = 0.55f;
        public const float WolfUnfuse = 0.45f;
        public const float HoundRunSpeed = 9f;

        /// <summary>
        /// One wolf cycle adds fuse, stand, drill and unfuse; a drill of 1 s gives 0.6 + 0.55 + 1 +
        /// 0.45 = 2.6 s.
        /// </summary>
        public static float WolfTotal(float drill) { return WolfFuse + WolfStand + drill + WolfUnfuse; }

        public static Vector3 Flat(Vector3 v) { v.y = 0f; return v; }

        /// <summary>
        /// Drops the height and normalises. If v is too short, such as straight up, it uses the
        /// flattened fallback instead, and world forward if that is short as well.
        /// </summary>
        public static Vector3 FlatDir(Vector3 v, Vector3 fallback)
        {
            v.y = 0f;
            if (v.sqrMagnitude > 0.0001f) return v.normalized;
            fallback.y = 0f;
            return fallback.sqrMagnitude > 0.0001f ? fallback.normalized : Vector3.forward;
        }

        /// <summary>Position of the companion dog at time t. It moves from beside the start
        /// to beside the end, and is scaled by the caster.</summary>
        public static Vector3 DogAt(Vector3 start, Vector3 end, float side, float t, float travel, float scale)
        {
            // r = Cross(up, f), so side 1 is the +r side of the path, and side −1 the other.
            Vector3 f = FlatDir(end - start, Vector3.forward);
            Vector3 r = Vector3.Cross(Vector3.up, f);
            // The dog starts 1 × scale to the side and 0.3 × scale behind the start, and ends 0.6
            // × scale to the side and 0.25 × scale past the end. Travel is floored at 0.05 so the
            // division stays finite.
            Vector3 back = start + r * side * 1f * scale - f * 0.3f * scale;
            Vector3 fore = end + r * side * WolfFuse * scale + f * 0.25f * scale;
            return Vector3.Lerp(back, fore, Mathf.Clamp01(t / Mathf.Max(0.05f, travel)));
        }

        public static float Pack(float travel, bool found, float side)
        {
            // Travel time is clamped to 0.05–10, 100 is added when a target was found, and the
            // sign carries the side. Travel 0.8, found, side −1 gives −100.8.
            return (Mathf.Clamp(travel, 0.05f, 10f) + (found ? 100f : 0f)) * (side < 0f ? -1f : 1f);
        }

        public static void Unpack(float w, out float travel, out bool found, out float side)
        {
            // Unpacking −100.8 gives side −1, a = 100.8 (at least 50, so found) and travel 0.8. A
            // threshold of 50 works because travel never exceeds 10. A side of 0 unpacks as 1.
            side = w < 0f ? -1f : 1f;
            float a = Mathf.Abs(w);
            found = a >= 50f;
            travel = found ? a - 100f : a;
        }
    }

    internal static class KibaHide
    {
        /// <summary>
        /// The prefix keeps these hide keys apart from PlayerHide keys that lack it.
        /// </summary>
        private const string Back = "Kiba:";
        public static void Hide(Pawn pawn, string key) { PlayerHide.Hide(pawn, Back + key); }
        public static void Show(Pawn pawn, string key) { PlayerHide.Show(pawn, Back + key); }
    }

    /// <summary>Drills the caster through the ground toward what they aim at. It is activated
    /// on the server, and the effects play for everyone.</summary>
    public class KibaFangSpell : Spell
    {
        private const int FangFx = Fx.KibaFangCode;
        private const int HitFx = Fx.KibaFangHitCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                // One drill at a time, and none in wolf form.
                if (KibaFangRunner.IsDrilling(casterPawn) || KibaWolfRunner.IsWolf(casterPawn))
                {
                    GiveBack("you're already drilling");
                    return;
                }

                Transform me = casterPawn.transform;
                // The caster's height scale, clamped to 0.3–3, scales every offset below.
                float scale = Mathf.Clamp(me.lossyScale.y, 0.3f, 3f);
                Vector3 origin, dir;
                PokeAim.Get(casterPawn, out origin, out dir);

                float reach = Mathf.Clamp(Cfg.KibaFangRange.Value, 3f, 40f);
                Combat.TargetHit hit = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, origin, dir, reach, 0.8f);

                Vector3 start = me.position;
                Vector3 land, end;
                string what;
                bool found = false;
                Vector3 foundAt = hit.Point;
                // The default stand-off is 0.35 × scale. A monster replaces it with its larger
                // horizontal half-size, clamped to 0.3–2.5 and not scaled.
                float standOff = 0.35f * scale;
                if (hit.Npc != null)
                {
                    found = true;
                    foundAt = hit.Npc.CenterPosition;
                    Bounds b = Transmute.BoundsOf(hit.Npc.gameObject);
                    standOff = Mathf.Clamp(Mathf.Max(b.extents.x, b.extents.z), 0.3f, 2.5f);
                    what = hit.Npc.name;
                }
                else if (hit.Player != null)
                {
                    Pawn them = hit.Player.GetComponentInParent<Pawn>();
                    found = true;
                    // A player is aimed at 0.9 × their own scale above their feet, or at the raw
                    // hit point if no Pawn is found.
                    foundAt = them != null ? them.transform.position + Vector3.up * 0.9f *
                        Mathf.Clamp(them.transform.lossyScale.y, 0.3f, 3f) : hit.Point;
                    what = them != null ? them.PlayerName : "a player";
                }
                else what = "nothing";

                if (found)
                {
                    // Stop short of the target, on our own side of it, and no further than the first wall.
                    Vector3 out_ = KibaTiming.FlatDir(foundAt - start, dir);
                    // Target 6 m away flat, stand-off 0.5, scale 1: 6 − 0.5 − 0.55 = 4.95 m. If
                    // the first wall is 3 m out, the travel distance drops to 2.7 m.
                    float goAs = Mathf.Max(0f, KibaTiming.Flat(foundAt - start).magnitude - standOff - 0.55f * scale);
                    float clear = Combat.FreeDistance(start + Vector3.up * 0.9f * scale, out_, goAs, 0.3f, me);
                    if (clear < goAs) goAs = Mathf.Max(0f, clear - 0.3f);
                    Vector3 mid = start + out_ * goAs;
                    Vector3 floor = Combat.GroundBelow(mid + Vector3.up * 1f * scale, me, 4f);
                    // The landing height is the floor below, raised to 0.85 × scale under the
                    // target's height when that is higher.
                    land = new Vector3(mid.x, Mathf.Max(floor.y, foundAt.y - 0.85f * scale), mid.z);
                }
                else
                {
                    float short_ = Combat.FreeDistance(start + Vector3.up * 0.9f * scale,
                        KibaTiming.FlatDir(dir, me.forward), reach, 0.35f, me);
                    Vector3 out_ = KibaTiming.FlatDir(dir, me.forward);
                    Vector3 mid = start + out_ * Mathf.Max(0f, short_ - 0.4f);
                    float distance = Mathf.Max(0f, KibaTiming.Flat(mid - start).magnitude);
                    // With no target, the caster goes up to 0.4 short of the first obstacle along
                    // the aim. Less than 1.2 m of room is refused with a refund.
                    if (distance < 1.2f)
                    {
                        GiveBack("there's a wall right in front of you");
                        return;
                    }
                    land = Combat.GroundBelow(mid + Vector3.up * 1f * scale, me, 4f);
                }

                float drill = Mathf.Clamp(Cfg.KibaFangSpeed.Value, 4f, 45f);
                // Travel time is distance over drill speed; 10 m at 20 m/s is 0.5 s, kept within
                // 0.15–3 s.
                float travel = Mathf.Clamp(Vector3.Distance(start, land) / drill, 0.15f, 3f);
                float grind = found ? KibaTiming.FangGrind : KibaTiming.FangShortGrind;

                Vector3 f = KibaTiming.FlatDir(land - start, dir);
                Vector3 r = Vector3.Cross(Vector3.up, f);
                Vector3 world = start + Vector3.up * 0.6f * scale;
                // Both sides of the path are probed out to 1.5 × scale. The dog takes the +r side
                // when it is at least as open as the other.
                float lo = Combat.FreeDistance(world, r, 1.5f * scale, 0.25f, me);
                float ro = Combat.FreeDistance(world, -r, 1.5f * scale, 0.25f, me);
                float side = lo >= ro ? 1f : -1f;

                KibaFangRunner.Begin(this, casterPawn, NetworkcasterIdentity, start, land, travel, grind, side);
                // The landing point is the position, the start sits in x, y and z, and w holds the
                // packed travel, found and side.
                RpcPlayEffect((SpellEffectType)FangFx, land,
                    new Quaternion(start.x, start.y, start.z, KibaTiming.Pack(travel, found, side)));
                Plugin.Log.LogInfo("Fang Over Fang at " + what + " (" + Vector3.Distance(start, land).ToString("0.#") + "m).");
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError("Fang Over Fang failed: " + e);
            }
        }

        private void GiveBack(string why)
        {
            // The refund is at least one charge and never goes above MaxCharges.
            SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
            Plugin.Log.LogInfo("Fang Over Fang: " + why + ", charge returned.");
        }

        public void SvHit(Vector3 at, Vector3 dir)
        {
            // The direction fills x, y and z, and w is left at 0.
            RpcPlayEffect((SpellEffectType)HitFx, at,
                new Quaternion(dir.x, dir.y, dir.z, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == (SpellEffectType)FangFx)
            {
                Pawn caster = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                float travel;
                bool found;
                float side;
                KibaTiming.Unpack(rotation.w, out travel, out found, out side);
                // Grind is rebuilt from the found flag with the server's constants, so both sides
                // use the same timing.
                float grind = found ? KibaTiming.FangGrind : KibaTiming.FangShortGrind;
                Vector3 start = new Vector3(rotation.x, rotation.y, rotation.z);
                // Only the caster's own client moves its pawn along the line to the landing point.
                // Every client plays the drill visuals.
                if (caster != null && caster.isLocalPlayer) KibaDrillMove.BeginLine(caster, position, travel, grind);
                Fx.KibaFang(caster, start, position, travel, grind, side);
                return;
            }
            if (effectType == (SpellEffectType)HitFx)
            {
                Fx.KibaDrillHit(position, new Vector3(rotation.x, rotation.y, rotation.z), 0.6f);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
