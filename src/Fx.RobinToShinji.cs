/*
 * Static entry points on the partial Fx class that start client-side visual effects for spells.
 * Most of them create a new GameObject with a "MOD_" name, add one effect component and call its
 * Init, often after clamping the arguments to a fixed range. Others hand off to static methods on
 * an effect class, keyed by a spell, a network id or a cast id, so that a later call can find and
 * stop that same effect. Many return early when LineMaterial is null. A few play sound or shake
 * the camera before that check, so the audio still plays when there are no visuals. Part, Bone and
 * AddLight are shared builders for primitive geometry, and ShikamaruTarget and Revived look up
 * networked objects through NetworkClient.spawned.
 */
using System;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal static partial class Fx
    {
        // ======================================================== petals

        public static void RobinPetals(Vector3 at, float spread, int count)
        {
            // Does nothing while OnePieceFx.On is false. Otherwise it hands the point, spread and
            // count to OnePieceFx.Burst along with the two RobinPetal values.
            if (!OnePieceFx.On) return;
            OnePieceFx.Burst(at, spread, RobinPetal, RobinPetalDeep, count);
        }

        // ======================================================== Patronus

        public static void Patronus(Vector3 start, Vector3 dir, float duration, Transform caster)
        {
            // No effect object is created without LineMaterial; the same guard appears in many
            // methods below.
            if (LineMaterial == null) return;
            // A direction shorter than 0.01 (squared length below 0.0001) cannot be normalized in
            // a useful way, so world forward is used instead.
            if (dir.sqrMagnitude < 0.0001f) dir = Vector3.forward;
            GameObject go = new GameObject("MOD_Patronus");
            PatronusFx pt = go.AddComponent<PatronusFx>();
            pt.Init(start, dir.normalized, duration, caster);
        }

        // ============================================================= Lumos

        public static void LumosLight(Transform tip, float duration)
        {
            if (tip == null) return;
            // The true argument makes the search include inactive children. If a Lumos light
            // already sits under this tip, its time is extended instead of adding a second light.
            LumosLightFx old = tip.GetComponentInChildren<LumosLightFx>(true);
            if (old != null) { old.Extend(duration); return; }
            GameObject go = new GameObject("MOD_Lumos");
            // With worldPositionStays false the object lands at the tip's local origin and then
            // moves with the tip.
            go.transform.SetParent(tip, false);
            LumosLightFx fx = go.AddComponent<LumosLightFx>();
            fx.Init(duration);
        }

        public static void LumosHighlights(Vector3 center, float radius, float duration)
        {
            if (LineMaterial == null) return;
            GameObject go = new GameObject("MOD_LumosHighlights");
            LumosHighlightFx fx = go.AddComponent<LumosHighlightFx>();
            fx.Init(center, radius, duration);
        }

        // ======================================================== Avada Kedavra

        public static void AvadaBeam(Vector3 from, Vector3 to, bool killed)
        {
            if (LineMaterial == null) return;
            GameObject go = new GameObject("MOD_Avada");
            AvadaFx fx = go.AddComponent<AvadaFx>();
            fx.Init(from, to, killed);
        }

        // ==================================================== shared builders

        public static GameObject Part(Transform parent, PrimitiveType type, Vector3 pos, Vector3 scale, Vector3 euler, Material mat)
        {
            // CreatePrimitive attaches a collider. It is destroyed at once so the visual part
            // cannot block or be hit by physics.
            GameObject go = GameObject.CreatePrimitive(type);
            Collider col = go.GetComponent<Collider>();
            if (col != null) UnityEngine.Object.DestroyImmediate(col);
            // When GameLook is active, the primitive's built-in mesh is swapped for whatever
            // GameLook.Primitive returns for that type and the original mesh.
            if (GameLook.Active)
            {
                MeshFilter sharedFilter = go.GetComponent<MeshFilter>();
                if (sharedFilter != null) sharedFilter.sharedMesh = GameLook.Primitive(type, sharedFilter.sharedMesh);
            }
            // Parenting comes first, so pos, euler and scale below are read in the parent's local
            // space.
            go.transform.SetParent(parent, false);
            go.transform.localPosition = pos;
            go.transform.localRotation = Quaternion.Euler(euler);
            go.transform.localScale = scale;
            MeshRenderer rend = go.GetComponent<MeshRenderer>();
            // sharedMaterial assigns the material without creating a per-renderer copy, and shadow
            // casting and receiving are both turned off for the effect geometry.
            rend.sharedMaterial = mat;
            rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            rend.receiveShadows = false;
            return go;
        }

        /// <summary>A stick from a to b, offset along local up (Y) so it points from one point to the other.</summary>
        public static GameObject Bone(Transform parent, Vector3 a, Vector3 b, float thickness, Material mat)
        {
            Vector3 d = b - a;
            // Unity's cylinder is two units tall along Y, so a Y scale of half the distance spans
            // a to b. For example, a=(0,0,0) and b=(0,2,0) give length 2, Y scale 1 and center
            // (0,1,0). The Euler rotation of zero set by Part is then replaced with the rotation
            // that turns up onto d.
            GameObject go = Part(parent, PrimitiveType.Cylinder, (a + b) * 0.5f, new Vector3(thickness, d.magnitude * 0.5f, thickness), Vector3.zero, mat);
            go.transform.localRotation = Quaternion.FromToRotation(Vector3.up, d.normalized);
            return go;
        }

        /// <summary>
        /// Adds a shadowless point light with the given color and range. Its intensity starts at 0,
        /// so the light gives no light until a caller raises it.
        /// </summary>
        public static Light AddLight(GameObject go, Color color, float range)
        {
            Light l = go.AddComponent<Light>();
            l.type = LightType.Point;
            l.color = color;
            l.range = range;
            l.intensity = 0;
            l.shadows = LightShadows.None;
            return l;
        }

        // ============================================= Ron Weasley - Broken Slug Shot

        public static void RonBrokenSlugs(Vector3 from, Vector3 to, int hits, float travel, EventReference impact)
        {
            // The hit count is held to 1–10. Each slug gets its own object, an end point moved
            // randomly within 0.25 of the target, a travel time of at least 0.05, and a start
            // delay of i×0.25. With three hits the delays are 0, 0.25 and 0.5.
            hits = Mathf.Clamp(hits, 1, 10);
            for (int i = 0; i < hits; i++)
            {
                GameObject go = new GameObject("MOD_RonBrokenSlugShot");
                RonBrokenDelayedShot shot = go.AddComponent<RonBrokenDelayedShot>();
                shot.Init(from, to + UnityEngine.Random.insideUnitSphere * 0.25f, Mathf.Max(0.05f, travel), i * 0.25f, impact);
            }
        }

        public static void RonBrokenBackfire(Pawn pawn, float seconds)
        {
            // A missing pawn or LineMaterial aborts. The cough lasts between 0.5 and 15 seconds.
            if (pawn == null || LineMaterial == null) return;
            GameObject go = new GameObject("MOD_RonBrokenCough");
            RonBrokenCoughFx fx = go.AddComponent<RonBrokenCoughFx>();
            fx.Init(pawn, Mathf.Clamp(seconds, 0.5f, 15f));
        }

        public static void RonBrokenCheckmate(Vector3 start, float yaw, float dist, float speed, EventReference impact)
        {
            if (LineMaterial == null) return;
            GameObject go = new GameObject("MOD_RonBrokenKnight");
            RonBrokenKnightFx fx = go.AddComponent<RonBrokenKnightFx>();
            fx.Init(start, yaw, dist, speed, impact);
        }

        public static void RonBrokenDeluminate(Pawn pawn, Vector3 at, float seconds, EventReference sound)
        {
            // The sound plays before the material check, so the deluminate is heard even when it
            // isn't drawn.
            PlaySound(sound, at);
            if (LineMaterial == null) return;
            GameObject go = new GameObject("MOD_RonBrokenDeluminate");
            RonBrokenDarkFx fx = go.AddComponent<RonBrokenDarkFx>();
            fx.Init(pawn, at, Mathf.Clamp(seconds, 0.5f, 60f));
        }

        /// <summary>The id is the NPC's NetworkIdentity.netId.</summary>
        public static void RonBrokenMark(uint npcId, float delay, float seconds)
        {
            // Unlike most entry points, this one has no LineMaterial check; the mark object is
            // always created.
            GameObject go = new GameObject("MOD_RonBrokenMark");
            RonBrokenDelayedMark mark = go.AddComponent<RonBrokenDelayedMark>();
            mark.Init(npcId, delay, seconds);
        }

        // ============================================ Rukia Kuchiki - Tsukishiro

        public static void RukiaTsukishiro(Vector3 center, float radius, float delay, float freeze)
        {
            if (LineMaterial == null) return;
            GameObject go = new GameObject("MOD_RukiaMoon");
            RukiaMoonFx fx = go.AddComponent<RukiaMoonFx>();
            // Each argument is clamped: radius 0.5–15, delay 0–3, freeze 0.5–30. A radius of 20
            // becomes 15.
            fx.Init(center, Mathf.Clamp(radius, 0.5f, 15f), Mathf.Clamp(delay, 0f, 3f), Mathf.Clamp(freeze, 0.5f, 30f));
        }

        public static void RukiaHakuren(Vector3 start, Vector3 dir, float length, float width, float travel)
        {
            // Here a near-zero direction aborts the effect, whereas Patronus and SasoriNeedles
            // swap in world forward.
            if (LineMaterial == null || dir.sqrMagnitude < 0.0001f) return;
            GameObject go = new GameObject("MOD_RukiaRipple");
            RukiaRippleFx fx = go.AddComponent<RukiaRippleFx>();
            fx.Init(start, dir.normalized, Mathf.Clamp(length, 1f, 60f), Mathf.Clamp(width, 0.5f, 10f), Mathf.Clamp(travel, 0.1f, 3f));
        }

        public static void RukiaRikujokoro(uint npcId, Vector3 at, float seconds)
        {
            if (LineMaterial == null) return;
            GameObject go = new GameObject("MOD_RukiaRods");
            RukiaRodsFx fx = go.AddComponent<RukiaRodsFx>();
            fx.Init(npcId, at, Mathf.Clamp(seconds, 0.5f, 30f));
        }

        public static void RukiaTenteikura(Pawn caster, Vector3 at, float seconds)
        {
            // The player markers are shown for 1–300 seconds before the material check, so they
            // appear even without LineMaterial.
            SoulReaperPlayerMarkers.Show(Mathf.Clamp(seconds, 1f, 300f), RukiaKido);
            if (LineMaterial == null) return;
            // Without a caster, the seal is placed 1.2 units above the given point instead of at
            // the caster's hand.
            Vector3 hand = caster != null ? Bones.Hand(caster, false) : at + Vector3.up * 1.2f;
            GameObject go = new GameObject("MOD_RukiaSeal");
            RukiaSealFx fx = go.AddComponent<RukiaSealFx>();
            fx.Init(hand);
            // A ground ring is drawn 0.08 above the point, facing up.
            SoulReaperDraw.Ring(at + Vector3.up * 0.08f, Vector3.up, 0.3f, 14f, RukiaKido, 0.12f, 1.4f);
        }

        public static void RukiaHakka(Pawn caster, Vector3 center, float radius, float freeze, EventReference impact)
        {
            if (LineMaterial == null) return;
            GameObject go = new GameObject("MOD_RukiaHakka");
            RukiaHakkaFx fx = go.AddComponent<RukiaHakkaFx>();
            fx.Init(caster, center, Mathf.Clamp(radius, 1f, 25f), Mathf.Clamp(freeze, 0.5f, 10f), impact);
        }

        // ==================================================== Sai - Sumi-e

        public static void SaiScroll(Vector3 center, float yaw, int style, float duration, int count)
        {
            if (LineMaterial == null) return;
            GameObject go = new GameObject("MOD_SaiScroll");
            SaiScrollFx fx = go.AddComponent<SaiScrollFx>();
            // The duration is held to 0.3–4 and the count to 1–6.
            fx.Init(center, yaw, style, Mathf.Clamp(duration, 0.3f, 4f), Mathf.Clamp(count, 1, 6));
        }

        public static void SaiLion(int id, uint targetId, Vector3 start, Vector3 land, float speed)
        {
            // The id passed here is the key that SaiLionSplash later gives to SplashFor for the
            // same lion.
            SaiLionFx.Launch(id, targetId, start, land, speed);
        }

        public static void SaiLionSplash(int id, Vector3 at, EventReference sound)
        {
            // The lion-specific splash is found by id, and a size-1 ink splash then plays at the
            // same point.
            SaiLionFx.SplashFor(id, at);
            SaiInkSplash(at, 1f, sound);
        }

        public static void SaiInkSplash(Vector3 at, float size, EventReference sound = default)
        {
            PlaySound(sound, at);
            // Sound and shake come before the material check. The shake's last argument scales
            // linearly with size: 0.12 at size 1 and 0.24 at size 2.
            Shake(at, 8f, 0.12f * size);
            if (LineMaterial == null) return;
            GameObject go = new GameObject("MOD_SaiInkSplash");
            SaiInkSplashFx fx = go.AddComponent<SaiInkSplashFx>();
            fx.Init(at, size);
        }

        public static void SaiSnakes(int castId, uint targetId, Vector3 casterPos, Vector3 targetPos, float arrive, float hold, EventReference sound)
        {
            if (LineMaterial == null) return;
            GameObject go = new GameObject("MOD_SaiSnakes");
            SaiSnakesFx fx = go.AddComponent<SaiSnakesFx>();
            fx.Init(castId, targetId, casterPos, targetPos, Mathf.Clamp(arrive, 0.2f, 6f), Mathf.Clamp(hold, 0.3f, 60f), sound);
        }

        public static void SaiMiceScatter(Vector3 center, int count, int seed, float yaw)
        {
            // Counts of zero or less are rejected first, so the clamp below only caps the count at
            // 60.
            if (LineMaterial == null || count <= 0) return;
            SaiMiceFx.Scatter(center, Mathf.Clamp(count, 0, 60), seed, yaw);
        }

        public static void SaiMouseToMonster(uint npcId, Vector3 from, Vector3 to, float delay, float reveal)
        {
            if (LineMaterial == null) return;
            // The delay is held to 0.2–12 and the reveal time to 1–600.
            SaiMiceFx.Seek(npcId, from, to, Mathf.Clamp(delay, 0.2f, 12f), Mathf.Clamp(reveal, 1f, 600f));
        }

        public static void SaiInkTrail(Pawn caster, Vector3[] route, float duration)
        {
            // A route needs at least two points. The duration is held to 3–600.
            if (LineMaterial == null || route == null || route.Length < 2) return;
            GameObject go = new GameObject("MOD_SaiInkTrail");
            SaiTrailFx fx = go.AddComponent<SaiTrailFx>();
            fx.Init(route, Mathf.Clamp(duration, 3f, 600f));
        }

        // ======================================================= Sakura - cover

        public static void SakuraGroundPound(Vector3 floor, float radius, float yaw, float size, EventReference impact, Transform caster)
        {
            // Without LineMaterial, only the impact sound and a shake play. The shake's radius is
            // at least 10 and otherwise three times the radius: 5 gives 15, and 2 gives 10.
            if (LineMaterial == null) { PlaySound(impact, floor); Shake(floor, Mathf.Max(10f, radius * 3f), 0.7f); return; }
            GameObject go = new GameObject("MOD_SakuraGroundPound");
            SakuraGroundPoundFx fx = go.AddComponent<SakuraGroundPoundFx>();
            fx.Init(floor, radius, yaw, size, impact, caster);
        }

        public static void SakuraPalm(Spell spell, Pawn caster, Pawn target, float duration)
        {
            // The Spell instance serves as the key, and SakuraPalmStop must receive the same spell
            // to end this effect.
            if (LineMaterial == null || spell == null || caster == null) return;
            SakuraPalmFx.Begin(spell, caster, target, duration);
        }

        public static void SakuraPalmStop(Spell spell) { SakuraPalmFx.Stop(spell); }

        public static void SakuraSlugCover(Pawn pawn, float maxSeconds, EventReference sound)
        {
            if (pawn == null) return;
            // The game's heal sound plays at 0.6 volume, before the material check.
            PlayQuiet(GameParts.HealSfx, pawn.transform.position, 0.6f);
            if (LineMaterial == null) return;
            SakuraSlugFx.Cover(pawn, maxSeconds);
        }

        /// <summary>
        /// The cover is looked up by the pawn's network id.
        /// </summary>
        public static void SakuraSlugUncover(uint netId) { SakuraSlugFx.Uncover(netId); }

        public static void SakuraSeal(Pawn pawn, float duration)
        {
            if (pawn == null || LineMaterial == null) return;
            SakuraSealFx.Begin(pawn, duration);
        }

        // =========================================================== Sasori

        public static void SasoriNeedles(Pawn caster, Vector3 origin, Vector3 dir, float range, float angle, EventReference impact)
        {
            if (LineMaterial == null) return;
            // A zero direction is replaced with world forward, as in Patronus.
            if (dir.sqrMagnitude < 0.0001f) dir = Vector3.forward;
            GameObject go = new GameObject("MOD_SasoriNeedles");
            SasoriNeedleFx fx = go.AddComponent<SasoriNeedleFx>();
            fx.Init(caster, origin, dir.normalized, range, angle, impact);
        }

        public static void SasoriPoisoned(uint targetId, Vector3 at, float seconds)
        {
            if (LineMaterial == null) return;
            // The poison effect is found by targetId through SasoriPoisonFx.Show.
            SasoriPoisonFx.Show(targetId, seconds);
        }

        public static void SasoriHiruko(Pawn pawn, float duration)
        {
            if (LineMaterial == null || pawn == null) return;
            SasoriHirukoFx.Begin(pawn, duration);
        }

        public static void SasoriHirukoEnd(uint pawnId, Vector3 at)
        {
            // End and Stab have no LineMaterial check and find the Hiruko effect by pawnId through
            // SasoriHirukoFx.
            SasoriHirukoFx.End(pawnId);
        }

        public static void SasoriHirukoStab(uint pawnId, Vector3 target, EventReference sound)
        {
            // The stab sound plays at 0.4 volume at the target before the stab is passed on.
            PlayQuiet(sound, target, 0.4f);
            SasoriHirukoFx.Stab(pawnId, target);
        }

        public static void SasoriDrizzle(Pawn caster, Vector3 center, float seconds, float radius, float cloudHeight, EventReference rise, EventReference impact)
        {
            if (LineMaterial == null) return;
            GameObject go = new GameObject("MOD_SasoriDrizzle");
            SasoriDrizzleFx fx = go.AddComponent<SasoriDrizzleFx>();
            fx.Init(caster, center, seconds, radius, cloudHeight, rise, impact);
        }

        public static void SasoriPuppets(Pawn caster, Vector3 center, float seconds, float radius, int count, EventReference impact)
        {
            if (LineMaterial == null) return;
            GameObject go = new GameObject("MOD_SasoriPuppets");
            SasoriPuppetsFx fx = go.AddComponent<SasoriPuppetsFx>();
            fx.Init(caster, center, seconds, radius, count, impact);
        }

        public static void ChidoriBeam(Vector3 from, Vector3 to, float travel, float radius, EventReference impact)
        {
            if (LineMaterial == null) return;
            GameObject go = new GameObject("MOD_ChidoriBeam");
            ChidoriBeamFx fx = go.AddComponent<ChidoriBeamFx>();
            // The travel time is held to 0.03–5 seconds.
            fx.Init(from, to, Mathf.Clamp(travel, 0.03f, 5f), radius, impact);
        }

        public static void Greyout(float seconds)
        {
            // No material check is made; the grey-out goes straight to GreyoutFx.
            GreyoutFx.Play(seconds);
        }

        public static void Illusion(uint decoyId, uint npcId, float duration, Vector3 at)
        {
            if (LineMaterial == null) return;
            GameObject go = new GameObject("MOD_Illusion");
            IllusionFx fx = go.AddComponent<IllusionFx>();
            fx.Init(decoyId, npcId, duration, at);
        }

        public static void Amaterasu(uint targetId, float maxSeconds, Vector3 at, EventReference ignite)
        {
            if (LineMaterial == null) return;
            AmaterasuFx.Begin(targetId, maxSeconds, at, ignite);
        }

        public static void AmaterasuEnd(uint targetId) { AmaterasuFx.End(targetId); }

        public static void SecreShot(Vector3 from, Vector3 to, float travel, EventReference impact)
        {
            // The bolt flight has no LineMaterial check. HermioneDelayedBurst receives the same
            // travel time together with the target and the impact event.
            HermioneBoltFx.Fly(HermioneBoltFx.Kind.Seal, from, to, travel, SecreWhite, SecreViolet, 0.12f);
            GameObject stamp = new GameObject("MOD_SecreShotSound");
            HermioneDelayedBurst delayed = stamp.AddComponent<HermioneDelayedBurst>();
            delayed.Init(to, travel, impact);
        }

        public static void SecreSeal(uint npcId, float seconds, Vector3 at, EventReference sound)
        {
            PlaySound(sound, at);
            if (LineMaterial == null) return;
            // The NPC's transform is resolved by id; when it can't be found, only the sound has
            // played.
            Transform anchor = HermioneShared.TransformById(npcId);
            if (anchor == null) return;
            GameObject go = new GameObject("MOD_SecreSeal");
            SecreSealFx fx = go.AddComponent<SecreSealFx>();
            fx.Init(anchor, Mathf.Clamp(seconds, 0.5f, 60f));
        }

        public static void SecreWound(Pawn pawn)
        {
            if (pawn == null || LineMaterial == null) return;
            GameObject go = new GameObject("MOD_SecreStitch");
            SecreStitchFx fx = go.AddComponent<SecreStitchFx>();
            fx.Init(pawn);
        }

        public static void SecreMana(Pawn from, Pawn to, Vector3 at, EventReference sound)
        {
            PlaySound(sound, at);
            // A missing receiving pawn aborts after the sound; from is passed on as given.
            if (LineMaterial == null || to == null) return;
            GameObject go = new GameObject("MOD_SecreMana");
            SecreManaStreamFx fx = go.AddComponent<SecreManaStreamFx>();
            fx.Init(from, to);
        }

        public static void HealBat(Pawn pawn, float duration, float interval)
        {
            if (pawn == null || LineMaterial == null) return;
            HealBatFx.Begin(pawn, duration, interval);
        }

        public static void HealPulse(Vector3 center, float radius)
        {
            // The game's heal sound plays at full volume before the material check.
            PlayQuiet(GameParts.HealSfx, center, 1f);
            if (LineMaterial == null) return;
            GameObject go = new GameObject("MOD_HealPulse");
            HealPulseFx fx = go.AddComponent<HealPulseFx>();
            fx.Init(center, radius);
        }

        public static void ReviveRitual(uint targetId, Vector3 at, float ritual)
        {
            if (LineMaterial == null) return;
            GameObject go = new GameObject("MOD_ReviveRitual");
            ReviveRitualFx fx = go.AddComponent<ReviveRitualFx>();
            fx.Init(targetId, at, ritual);
        }

        public static void Revived(uint targetId, Vector3 at)
        {
            Pawn pawn = null;
            NetworkIdentity ni;
            // The pawn is taken from this client's spawned objects. When the id is absent or the
            // identity is gone, the effect falls back to the given point.
            if (NetworkClient.spawned.TryGetValue(targetId, out ni) && ni != null) pawn = ni.GetComponent<Pawn>();
            Vector3 c = pawn != null ? pawn.transform.position : at;
            // The game's own revive effect is parented to the pawn when one was found. Any
            // exception is logged as a warning, so the sound and sparkles below still play.
            try { if (GameParts.ReviveVfx != null && VfxManager.Instance != null) VfxManager.Instance.SpawnVfx(GameParts.ReviveVfx, c, Quaternion.identity, pawn != null ? pawn.transform : null, 3f); }
            catch (Exception ex) { Plugin.Log.LogWarning("Revive: the game's revive effect failed: " + ex.Message); }
            PlaySound(GameParts.ReviveSfx, c);
            // Two sparkles are layered at the revive point, purple at 1.3 and green at 0.8.
            Sparkle(c, ShadowPurple, 1.3f);
            Sparkle(c, ShadowGreen, 0.8f);
        }

        public static void RaisePortal(Vector3 at, float riseAt)
        {
            if (LineMaterial == null) return;
            GameObject go = new GameObject("MOD_RaisePortal");
            RaisePortalFx fx = go.AddComponent<RaisePortalFx>();
            fx.Init(at, riseAt);
        }

        public static void Skeleton(uint decoyId, float duration, float rise)
        {
            // No material check is made; the skeleton object is always created for the decoy id.
            GameObject go = new GameObject("MOD_Skeleton");
            SkeletonFx fx = go.AddComponent<SkeletonFx>();
            fx.Init(decoyId, duration, rise);
        }

        public static void Crumble(uint decoyId, Vector3 at)
        {
            // The decoy's skeleton entry is dropped before the material check, so forgetting
            // happens even when no crumble is drawn.
            SkeletonFx.Forget(decoyId);
            if (LineMaterial == null) return;
            GameObject go = new GameObject("MOD_Crumble");
            CrumbleFx fx = go.AddComponent<CrumbleFx>();
            fx.Init(at);
        }

        public static void PlayQuiet(EventReference ev, Vector3 at, float volume)
        {
            try
            {
                AudioManager am;
                // Null events are skipped, and nothing plays unless the AudioManager service
                // resolves. Volume is clamped to 0–1, and any exception is logged instead of
                // reaching the caller.
                if (!ev.IsNull && Service.Get<AudioManager>(out am)) am.PlayEvent(ev, at, Mathf.Clamp01(volume), true, null, true);
            }
            catch (Exception ex) { Plugin.Log.LogWarning("Sound failed: " + ex.Message); }
        }

        // =========== Shikamaru Nara

        public static void ShikamaruShadow(Pawn caster, uint casterId, uint npcId, float travel, float duration, float width, int kind)
        {
            // Both a caster and a resolvable target are required; ShikamaruTarget gives null for
            // ids not spawned on this client.
            if (LineMaterial == null || caster == null) return;
            Transform target = ShikamaruTarget(npcId);
            if (target == null) return;
            GameObject go = new GameObject("MOD_ShikamaruShadow");
            ShikamaruShadowLineFx fx = go.AddComponent<ShikamaruShadowLineFx>();
            fx.Init(caster.transform, target, casterId, npcId, kind, Mathf.Clamp(travel, 0.05f, 3f), Mathf.Clamp(duration, 0.1f, 60f), width);
        }

        public static void ShikamaruNeck(Pawn caster, uint casterId, uint npcId, float duration, EventReference sound)
        {
            if (LineMaterial == null) return;
            Transform target = ShikamaruTarget(npcId);
            if (target == null) return;
            // When a caster is given, the neck bind also draws a kind-1 shadow line with travel
            // 0.25 and width 0.28. That is why ShikamaruEnd with kind 1 ends both the line and the
            // hands.
            if (caster != null) ShikamaruShadow(caster, casterId, npcId, 0.25f, duration, 0.28f, 1);
            GameObject go = new GameObject("MOD_ShikamaruNeck");
            ShikamaruHandsFx fx = go.AddComponent<ShikamaruHandsFx>();
            fx.Init(target, casterId, npcId, Mathf.Clamp(duration, 0.2f, 30f), sound);
        }

        public static void ShikamaruEnd(uint npcId, uint casterId, int kind)
        {
            // Kind 2 ends only the grab. Any other kind ends the shadow line for that caster and
            // NPC pair, and kind 1 also removes the hands.
            if (kind == 2) { ShikamaruGrabFx.EndFor(npcId); return; }
            ShikamaruShadowLineFx.EndFor(casterId, npcId, kind);
            if (kind == 1) ShikamaruHandsFx.EndFor(casterId, npcId);
        }

        public static void ShikamaruSew(Pawn caster, uint npcId, float duration, float reach, EventReference sound)
        {
            if (LineMaterial == null || caster == null) return;
            Transform target = ShikamaruTarget(npcId);
            if (target == null) return;
            GameObject go = new GameObject("MOD_ShikamaruSew");
            ShikamaruSewFx fx = go.AddComponent<ShikamaruSewFx>();
            fx.Init(caster.transform, target, Mathf.Clamp(duration, 0.2f, 30f), reach, sound);
        }

        public static void ShikamaruMass(Vector3 center, float radius, float spread, float life, EventReference sound)
        {
            if (LineMaterial == null) return;
            GameObject go = new GameObject("MOD_ShikamaruMass");
            ShikamaruMassFx fx = go.AddComponent<ShikamaruMassFx>();
            // The radius is held to 2–60, the spread to at least 0.1 and the life to 0.5–30.
            fx.Init(center, Mathf.Clamp(radius, 2f, 60f), Mathf.Max(0.1f, spread), Mathf.Clamp(life, 0.5f, 30f), sound);
        }

        public static void ShikamaruGrab(uint npcId, float pull, EventReference sound)
        {
            if (LineMaterial == null) return;
            Transform target = ShikamaruTarget(npcId);
            if (target == null) return;
            GameObject go = new GameObject("MOD_ShikamaruGrab");
            ShikamaruGrabFx fx = go.AddComponent<ShikamaruGrabFx>();
            fx.Init(target, npcId, Mathf.Clamp(pull, 0.2f, 15f), sound);
        }

        private static Transform ShikamaruTarget(uint id)
        {
            NetworkIdentity ni;
            // Returns null when the id is not in this client's spawned table or its identity has
            // been destroyed.
            if (!NetworkClient.spawned.TryGetValue(id, out ni) || ni == null) return null;
            return ni.transform;
        }

        public static LineRenderer ShikamaruFlatLine(Transform parent, string name, int points)
        {
            LineRenderer line = NewLine(parent, name);
            // With TransformZ alignment the line faces its transform's Z axis. The LookRotation
            // below points that axis straight up, so the line lies flat on the ground.
            line.alignment = LineAlignment.TransformZ;
            line.transform.rotation = Quaternion.LookRotation(Vector3.up, Vector3.forward);
            line.positionCount = points;
            // Four cap vertices round off the ends of the flat line.
            line.numCapVertices = 4;
            return line;
        }

        public static Vector3 ShikamaruFloor(Vector3 p)
        {
            // The floor is searched from 0.6 above the point, with 3 as the last argument to
            // FloorBelow. The result is lifted 0.03 so flat lines sit just above the surface.
            return Combat.FloorBelow(p + Vector3.up * 0.6f, null, 3f) + Vector3.up * 0.03f;
        }

        public static Vector3 ShikamaruCenter(Transform t)
        {
            NpcBehaviour npc = t.GetComponent<NpcBehaviour>();
            // An NPC uses its own CenterPosition, and any other object uses the center of
            // Transmute.BoundsOf.
            if (npc == null) return Transmute.BoundsOf(t.gameObject).center;
            return npc.CenterPosition;
        }

        public static float ShikamaruHeight(Transform t)
        {
            // A null transform gives a default height of 1.8.
            if (t == null) return 1.8f;
            // The height is measured from the pivot to the top of the bounds and clamped to 0.6–6.
            // A bounds top at 3.2 with the pivot at 1.0 gives 2.2.
            return Mathf.Clamp(Transmute.BoundsOf(t.gameObject).max.y - t.position.y, 0.6f, 6f);
        }

        // =========== Shinji

        public static void ShinjiSakanadeHaze(Vector3 at, Vector3 dir, float range, float angle)
        {
            if (LineMaterial == null) return;
            GameObject go = new GameObject("MOD_ShinjiHaze");
            ShinjiHazeFx fx = go.AddComponent<ShinjiHazeFx>();
            fx.Init(at, dir, range, angle);
        }

        public static void ShinjiDazed(uint npcId, float seconds)
        {
            if (LineMaterial == null) return;
            GameObject go = new GameObject("MOD_ShinjiDazed");
            ShinjiDazedFx fx = go.AddComponent<ShinjiDazedFx>();
            fx.Init(npcId, seconds);
        }

        public static void ShinjiShakkaho(Vector3 from, Vector3 to, float travel, float radius, EventReference impact)
        {
            if (LineMaterial == null) return;
            GameObject go = new GameObject("MOD_ShinjiShakkaho");
            ShinjiFireballFx fx = go.AddComponent<ShinjiFireballFx>();
            // The fireball's travel time is held to 0.05–6 seconds.
            fx.Init(from, to, Mathf.Clamp(travel, 0.05f, 6f), radius, impact);
        }

        public static void ShinjiCero(Vector3 mouth, Vector3 to, float radius, EventReference impact)
        {
            // The impact sound plays at the target right away, before the material check, so the
            // blast is heard even when the beam isn't drawn.
            PlaySound(impact, to);
            if (LineMaterial == null) return;
            GameObject go = new GameObject("MOD_ShinjiCero");
            ShinjiCeroFx fx = go.AddComponent<ShinjiCeroFx>();
            fx.Init(mouth, to, radius);
        }
    }
}
