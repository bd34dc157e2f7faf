/*
 * Static entry points that start the mod's visual effects, mostly by spawning a fresh GameObject
 * named with a MOD_ prefix and passing the call's arguments to its effect component's Init. Most
 * methods return early when LineMaterial is null, so nothing visual is built. Several play a sound
 * or camera shake before that check, so audio and feel survive without visuals. Per-pawn or per-id
 * effects go through static Begin, Show, Extend, End or Cancel calls on their effect classes
 * instead of a new object. DagonSplash is different: it emits particles straight into a particle
 * system the caller supplies.
 */
using BepInEx;
using FMODUnity;
using Mirror;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;
using YAPYAP;

namespace JujutsuWand
{
    internal static partial class Fx
    {
        /// <summary>
        /// Without LineMaterial nothing happens, not even the impact sound; the EventReference is
        /// only handed to the spawned component.
        /// </summary>
        public static void DagonStrike(Vector3 at, uint targetId, int kind, int seed, EventReference impact)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_DagonStrike").AddComponent<DagonStrikeFx>().Init(at, targetId, kind, seed, impact);
        }

        /// <summary>
        /// No LineMaterial check here; only a null particle system stops it. Size is clamped to
        /// 0.2..4 and the droplet count is round(26 × size) clamped to 6..90. For example, size 1
        /// gives 26 droplets, size 0.2 gives 5.2 → 5 → raised to 6, and size 4 gives 104 → capped
        /// at 90.
        /// </summary>
        public static void DagonSplash(ParticleSystem ps, Vector3 at, float size, Vector3 bias = default)
        {
            if (ps == null) return;
            size = Mathf.Clamp(size, 0.2f, 4f);
            var n = Mathf.Clamp(Mathf.RoundToInt(26f * size), 6, 90);
            for (var i = 0; i < n; i++)
            {
                var dir = UnityEngine.Random.onUnitSphere;
                // Folds each direction into the upper hemisphere and lifts it, so y runs from 0.3
                // to 1.6 before scaling and bias. The spray therefore never starts out pointing
                // down.
                dir.y = Mathf.Abs(dir.y) * 1.3f + 0.3f;
                // Speed scales with the square root of size, so a size-4 splash is only twice as
                // fast as size 1. Bias is added after scaling, so it shifts every droplet by the
                // same fixed vector.
                dir = dir * UnityEngine.Random.Range(1.5f, 5f) * Mathf.Sqrt(size) + bias;
                // The two Random.value draws are independent. That gives DagonWater about 55% of
                // the time, DagonFoam 0.45 × 0.6 = 27%, and the fixed blue the remaining 18%.
                var c = UnityEngine.Random.value < 0.55f ? DagonWater : (UnityEngine.Random.value < 0.6f ? DagonFoam : new Color(0.25f, 0.55f, 0.9f));
                // Alpha is forced to 0.9 whichever colour was picked, overriding any alpha the
                // preset colours carry.
                c.a = 0.9f;
                Emit(ps, at + UnityEngine.Random.insideUnitSphere * 0.15f * size,
                    dir, UnityEngine.Random.Range(0.04f, 0.11f) * Mathf.Sqrt(size), UnityEngine.Random.Range(0.35f, 0.8f), c);
            }
            // Second pass of larger, faint mist puffs, with max(3, n/5) of them. For example, 26
            // droplets give 5 puffs and 6 droplets give 3. Here the bias counts at only 20%, so
            // the mist drifts less than the spray.
            for (var i = 0; i < Mathf.Max(3, n / 5); i++)
                Emit(ps, at + UnityEngine.Random.insideUnitSphere * 0.3f * size,
                    UnityEngine.Random.insideUnitSphere * 0.6f + Vector3.up * 0.4f + bias * 0.2f,
                    UnityEngine.Random.Range(0.3f, 0.7f) * size, UnityEngine.Random.Range(0.5f, 1f), new Color(0.85f, 0.94f, 1f, 0.35f));
        }

        /// <summary>
        /// Builds the particle system that DagonSplash can emit into, parented under the given
        /// transform. max is passed straight through to NewParticles.
        /// </summary>
        public static ParticleSystem DagonDroplets(Transform parent, int max = 300)
        {
            return NewParticles(parent, "water", max, 1.1f);
        }

        /// <summary>
        /// Only the caster is null-checked; LineMaterial is not consulted here. Duration is clamped
        /// to 1..120 seconds before Begin, and scoutRadius is passed through unchanged.
        /// </summary>
        public static void DagonRiptide(Pawn caster, float duration, float scoutRadius)
        {
            if (caster == null) return;
            DagonRiptideFx.Begin(caster, Mathf.Clamp(duration, 1f, 120f), scoutRadius);
        }

        public static void DeidaraBomb(int key, Vector3 start, float target, int kind, float yaw, float speed, float fuse, Transform caster)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_ClayBomb").AddComponent<DeidaraBombFx>().Init(key, start, target, kind, yaw, speed, fuse, caster);
        }

        /// <summary>
        /// Boom is told about the key before the blast runs, and it is not guarded by LineMaterial.
        /// The blast then uses tier 0 (lightest shake, 0.3) with keepCameraClear off. Because
        /// DeidaraBlast plays its sound and shake before its own LineMaterial check, the explosion
        /// is still heard and felt without visuals.
        /// </summary>
        public static void DeidaraBombBoom(int key, Vector3 at, float radius, EventReference sound)
        {
            DeidaraBombFx.Boom(key, at);
            DeidaraBlast(at, radius, 0, sound, false);
        }

        // Sound first, then the shake, then the FX.
        public static void DeidaraBlast(Vector3 at, float radius, int tier, EventReference sound, bool keepCameraClear)
        {
            PlaySound(sound, at);
            var feel = at;
            // The shake area never drops below 8. For example, radius 2 gives max(8, 6) = 8 and
            // radius 5 gives 15.
            var area = Mathf.Max(8f, radius * 3f);
            // Tier 1 shakes at 0.85 and tier 0 at 0.3. Any other tier value, including negatives,
            // falls through to the strongest shake, 1.2.
            var shake = tier == 1 ? 0.85f : (tier == 0 ? 0.3f : 1.2f);
            Shake(feel, area, shake);
            if (LineMaterial == null) return;
            new GameObject("MOD_ClayBlast").AddComponent<DeidaraBlastFx>().Init(at, radius, tier, sound, keepCameraClear);
        }

        public static void DeidaraC3(Vector3 floor, float drop, float fall, float scale, float radius, EventReference sound)
        {
            // With no LineMaterial the sound is still played at the floor point. Otherwise the
            // sound is not played here but handed to the C3 component.
            if (LineMaterial == null) { PlaySound(sound, floor); return; }
            new GameObject("MOD_C3").AddComponent<DeidaraC3Fx>().Init(floor, drop, fall, scale, radius, sound);
        }

        public static void DeidaraC0(Pawn pawn, float charge, float hidden, float radius, EventReference sound)
        {
            // Begin runs even when LineMaterial is null; only a null pawn stops it.
            if (pawn == null) return;
            DeidaraC0Fx.Begin(pawn, charge, hidden, radius, sound);
        }

        public static void DeidaraC0Cancel(Pawn pawn)
        {
            // No null or LineMaterial guard, so a cancel always reaches DeidaraC0Fx whatever state
            // the effects are in.
            DeidaraC0Fx.Cancel(pawn);
        }

        public static void DekuPunch(Vector3 from, Vector3 to, float width, float scale)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_DekuPunch").AddComponent<DekuPunchFx>().Init(from, to, width, scale);
        }

        public static void DekuAirBullet(Vector3 from, Vector3 to, float radius, EventReference impact)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_DekuAir").AddComponent<DekuAirFx>().Init(from, to, radius, impact);
        }

        public static void DekuSparkAura(Transform follow, float seconds, Color c)
        {
            // Both a material and a transform to follow are required, because the aura is attached
            // to that transform.
            if (LineMaterial == null || follow == null) return;
            new GameObject("MOD_DekuAura").AddComponent<DekuAuraFx>().Init(follow, seconds, c);
        }

        public static void DekuWhip(Transform follow, Vector3 grab, float seconds)
        {
            if (LineMaterial == null || follow == null) return;
            new GameObject("MOD_DekuWhip").AddComponent<DekuWhipFx>().Init(follow, grab, seconds);
        }

        public static void DittoGoo(Vector3 at, float size)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_DittoGoo").AddComponent<DittoGooFx>().Init(at, size);
        }

        public static void DittoCopy(Pawn pawn, int kind)
        {
            if (LineMaterial == null || pawn == null) return;
            new GameObject("MOD_DittoCopy").AddComponent<DittoCopyFx>().Init(pawn, kind);
        }

        public static void DomainDome(DomainStyle style, Vector3 center, Transform follow, float radius, float duration)
        {
            if (LineMaterial == null) return;
            // The object name ends with the style value's text, so each DomainStyle produces a
            // distinctly named object.
            new GameObject("MOD_Domain_" + style).AddComponent<DomainFx>().Init(style, center, follow, radius, duration);
        }

        public static void DragoniteRush(Pawn pawn, Vector3 from, Vector3 to, float travel)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_DragoniteRush").AddComponent<DragoniteRushFx>().Init(pawn, from, to, travel);
        }

        public static void DragoniteHurricane(Vector3 at, float radius, float seconds)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_DragoniteHurricane").AddComponent<DragoniteHurricaneFx>().Init(at, radius, seconds);
        }

        public static void DragoniteRoost(Pawn pawn, float seconds)
        {
            if (LineMaterial == null || pawn == null) return;
            new GameObject("MOD_DragoniteRoost").AddComponent<DragoniteRoostFx>().Init(pawn, seconds);
        }

        public static void DragoniteTail(Vector3 from, Vector3 to, Vector3 swipeDir)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_DragoniteTail").AddComponent<DragoniteTailFx>().Init(from, to, swipeDir);
        }

        public static void DragoniteMeteors(Vector3 center, float area, int count, float seconds, int seed, float blast, EventReference impact)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_DragoniteMeteors").AddComponent<DragoniteMeteorFx>().Init(center, area, count, seconds, seed, blast, impact);
        }

        /// <summary>
        /// Spawns one star object per count, each starting 0.08 seconds after the previous one,
        /// with its index passed along. For example, 3 stars with delay 0.2 start at 0.2, 0.28 and
        /// 0.36. A count of zero or less spawns none.
        /// </summary>
        public static void EeveeSwift(Vector3 from, uint npcId, int stars, float speed, float delay)
        {
            if (LineMaterial == null) return;
            for (var i = 0; i < stars; i++)
                new GameObject("MOD_EeveeStar").AddComponent<EeveeStarFx>().Init(from, npcId, speed, delay + i * 0.08f, i);
        }

        public static void EeveeQuick(Pawn pawn, Vector3 from, Vector3 to, float travel, bool struck)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_EeveeQuick").AddComponent<EeveeQuickFx>().Init(pawn, from, to, travel, struck);
        }

        public static void EeveeHelp(Pawn pawn, float seconds)
        {
            if (LineMaterial == null || pawn == null) return;
            EeveeHelpFx.Show(pawn, seconds);
        }

        public static void EeveeHelpUsed(Pawn pawn)
        {
            // Hide runs before the LineMaterial check, so the help indicator is removed even when
            // no flash can be drawn.
            if (pawn == null) return;
            EeveeHelpFx.Hide(pawn);
            if (LineMaterial == null) return;
            // The gold flash is placed 1.1 units above the pawn's position.
            new GameObject("MOD_EeveeDouble").AddComponent<EeveeFlashFx>().Init(pawn.transform.position + Vector3.up * 1.1f, EeveeGold);
        }

        public static void EeveeBaton(Vector3 a, Vector3 b)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_EeveeBaton").AddComponent<EeveeBatonFx>().Init(a, b);
        }

        public static void EeveeBoost(Pawn pawn, float seconds)
        {
            if (LineMaterial == null || pawn == null) return;
            EeveeBoostFx.Show(pawn, seconds);
        }

        public static void EraserheadSlam(Pawn caster, Transform npc, Vector3 at, EventReference cast, EventReference impact)
        {
            // The cast sound plays at the impact point regardless of LineMaterial. The impact
            // sound goes to the cloth component instead.
            PlaySound(cast, at);
            if (LineMaterial == null) return;
            new GameObject("MOD_EraserheadSlam").AddComponent<EraserheadClothFx>().InitSlam(caster, npc, at, impact);
        }

        public static void EraserheadSwing(Pawn caster, Vector3 anchor, float seconds, EventReference cast)
        {
            // The cast sound needs the caster for its position, so a null caster gives neither
            // sound nor effect.
            if (caster != null) PlaySound(cast, caster.transform.position);
            if (LineMaterial == null || caster == null) return;
            new GameObject("MOD_EraserheadSwing").AddComponent<EraserheadClothFx>().InitSwing(caster, anchor, seconds);
        }

        public static void EraserheadStare(Pawn caster, uint npcId, float seconds, float cone, float range, EventReference sound)
        {
            if (caster == null) return;
            PlaySound(sound, caster.transform.position);
            if (LineMaterial == null) return;
            // The NPC is looked up from its id at this moment and the result is passed straight to
            // Start.
            EraserheadStareFx.Start(caster, HeroUtil.NpcById(npcId), seconds, cone, range);
        }

        public static void EraserheadStareEnd(Pawn caster)
        {
            // Not guarded by LineMaterial, so ending the stare always reaches EraserheadStareFx.
            EraserheadStareFx.End(caster);
        }

        public static void EraserheadGoggles(Pawn p, float seconds, float radius, EventReference sound)
        {
            PlaySound(sound, p.transform.position);
            if (LineMaterial == null) return;
            new GameObject("MOD_EraserheadGoggles").AddComponent<EraserheadGogglesFx>().Init(p, seconds, radius);
        }

        public static void FinralGate(int id, Vector3 at, float seconds, int kind, float yaw)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_FinralGate").AddComponent<FinralGateFx>().Init(id, at, seconds, kind, yaw);
        }

        public static void FriezaBeam(Vector3 from, Vector3 to, float width)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_FriezaBeam").AddComponent<FriezaBeamFx>().Init(from, to, width);
        }

        public static void FriezaSaucer(Vector3 start, Vector3 dir, uint npcId, float speed, float seconds)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_FriezaSaucer").AddComponent<FriezaSaucerFx>().Init(start, dir, npcId, speed, seconds);
        }

        public static void FriezaSaucerEnd(Vector3 at, float hitTarget)
        {
            if (LineMaterial == null) return;
            // Ends the saucer nearest the given point, then bursts there. hitTarget acts as a
            // flag: above 0.5 gives the larger 1.2 burst, anything else 0.7.
            FriezaSaucerFx.EndNear(at);
            FriezaKitBurst.At(at, hitTarget > 0.5f ? 1.2f : 0.7f, FriezaPink, 24);
        }

        public static void FriezaTelekinesis(uint npcId, Vector3 at, float seconds)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_FriezaTelekinesis").AddComponent<FriezaTelekinesisFx>().Init(npcId, at, seconds);
        }

        public static void FriezaPod(Pawn pawn, float seconds)
        {
            if (LineMaterial == null || pawn == null) return;
            new GameObject("MOD_FriezaPod").AddComponent<FriezaPodFx>().Init(pawn, seconds);
        }

        public static void FriezaBall(Vector3 start, Vector3 end, float windup, float travel, float radius)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_FriezaBall").AddComponent<FriezaBallFx>().Init(start, end, windup, travel, radius);
        }

        // A repeat while running only extends the timer, it never stacks a second coffin.
        public static void GaaraCoffin(int coffinId, uint targetId, Vector3 at, float seconds, int kind)
        {
            if (LineMaterial == null) return;
            // Clamping happens before Extend, so an extension is also limited to 0.5..120 seconds.
            // For example, 200 becomes 120.
            seconds = Mathf.Clamp(seconds, 0.5f, 120f);
            // Extend returning true means a coffin with this id is already running, so no second
            // object is spawned.
            if (GaaraCoffinFx.Extend(coffinId, seconds)) return;
            new GameObject("MOD_SandCoffin").AddComponent<GaaraCoffinFx>().Init(coffinId, targetId, at, seconds, kind);
        }

        public static void GaaraCoffinSqueeze(int coffinId, Vector3 at, bool final, EventReference sound)
        {
            // Final squeezes play at 0.9 volume and intermediate ones at 0.35. Both the sound and
            // the Squeeze call happen without any LineMaterial check.
            PlayQuiet(sound, at, final ? 0.9f : 0.35f);
            GaaraCoffinFx.Squeeze(coffinId, final);
        }

        public static void GaaraShield(Pawn pawn, float duration, float radius)
        {
            if (LineMaterial == null || pawn == null) return;
            GaaraShieldFx.Begin(pawn, duration, radius);
        }

        public static void GaaraSandWall(Vector3 at, Vector3 dir, EventReference sound)
        {
            // Sound and a light shake (area 8, strength 0.12) happen before the LineMaterial
            // check, so they occur even without visuals.
            PlayQuiet(sound, at, 0.55f);
            Shake(at, 8f, 0.12f);
            if (LineMaterial == null) return;
            // A near-zero direction falls back to world forward, so normalizing never sees a zero
            // vector. Unlike the tsunami, the vertical part is kept.
            if (dir.sqrMagnitude < 0.0001f) dir = Vector3.forward;
            new GameObject("MOD_SandWall").AddComponent<GaaraWallFx>().Init(at, dir.normalized);
        }

        public static void GaaraTsunami(Vector3 start, Vector3 dir, float travel, float width, float seconds, EventReference sound, Transform caster)
        {
            PlaySound(sound, start);
            if (LineMaterial == null) return;
            // Flattening comes before the zero test. A straight up or down direction, such as (0,
            // 1, 0), becomes zero and falls back to forward.
            dir.y = 0f;
            if (dir.sqrMagnitude < 0.0001f) dir = Vector3.forward;
            new GameObject("MOD_SandTsunami").AddComponent<GaaraTsunamiFx>().Init(start, dir.normalized, travel, width, seconds, sound, caster);
        }

        /// <summary>
        /// The sound sits inside the LineMaterial guard and plays after the component is created,
        /// so with no LineMaterial the quake is silent too.
        /// </summary>
        public static void GarchompQuake(Vector3 at, float radius, EventReference sound)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_GarchompQuake").AddComponent<GarchompQuakeFx>().Init(at, radius);
            PlaySound(sound, at);
        }

        public static void GarchompSlide(Vector3 center, float area, int count, int seed, float rockRadius, EventReference impact)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_GarchompSlide").AddComponent<GarchompSlideFx>().Init(center, area, count, seed, rockRadius, impact);
        }

        public static void GarchompDig(Pawn pawn, float seconds)
        {
            if (LineMaterial == null || pawn == null) return;
            GarchompMoundFx.Begin(pawn, seconds);
        }

        public static void GarchompDigPop(Pawn pawn, Vector3 at, float radius)
        {
            // The mound is ended unconditionally, so a dig always closes out even when the pop
            // visuals are skipped.
            GarchompMoundFx.End(pawn);
            if (LineMaterial == null) return;
            new GameObject("MOD_GarchompPop").AddComponent<GarchompPopFx>().Init(at, radius);
        }

        public static void GarchompSand(Vector3 at, float radius, float seconds)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_GarchompSand").AddComponent<GarchompSandFx>().Init(at, radius, seconds);
        }

        public static void GarchompFissure(Vector3 at, float delay, EventReference sound)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_GarchompFissure").AddComponent<GarchompFissureFx>().Init(at, delay, sound);
        }

        public static void GardevoirMoon(Vector3 from, Vector3 to, float travel, float radius, EventReference impact)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_GardevoirMoon").AddComponent<GardevoirMoonFx>().Init(from, to, travel, radius, impact);
        }

        public static void GardevoirVoice(Vector3 origin, Vector3 flat, float range, float half)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_GardevoirVoice").AddComponent<GardevoirVoiceFx>().Init(origin, flat, range, half);
        }

        public static void GardevoirPulse(Vector3 from, Transform target)
        {
            if (LineMaterial == null || target == null) return;
            new GameObject("MOD_GardevoirPulse").AddComponent<GardevoirPulseFx>().Init(from, target);
        }

        public static void GardevoirWish(Vector3 spot, float delay, float radius)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_GardevoirWish").AddComponent<GardevoirWishFx>().Init(spot, delay, radius);
        }

        public static void GardevoirWishGrant(Vector3 spot, float radius, EventReference sound)
        {
            // The grant sound plays at the spot whether or not visuals can be built.
            PlaySound(sound, spot);
            if (LineMaterial == null) return;
            new GameObject("MOD_GardevoirWishGrant").AddComponent<GardevoirGrantFx>().Init(spot, radius);
        }

        public static void GardevoirMist(Vector3 spot, float seconds, float radius)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_GardevoirMist").AddComponent<GardevoirMistFx>().Init(spot, seconds, radius);
        }

        // Five-point star outline: its corners point along (a, b)-plane directions.
        internal static void GardevoirStar(LineRenderer lr, Vector3 c, Vector3 a, Vector3 b, float r, float spin)
        {
            // Ten vertices alternate between the outer radius r and an inner radius of 0.42 × r,
            // stepping 36° each. That gives five tips 72° apart. With spin 0, vertex 0 has sin 0
            // and cos 1, so the first tip lies along b. The LineRenderer must already hold at
            // least ten positions.
            for (var i = 0; i < 10; i++)
            {
                var ang = spin + i * Mathf.PI / 5f;
                var rr = i % 2 == 0 ? r : r * 0.42f;
                lr.SetPosition(i, c + (a * Mathf.Sin(ang) + b * Mathf.Cos(ang)) * rr);
            }
        }

        public static void GaucheRay(Vector3 from, Vector3 to, float delay, bool bounce)
        {
            if (LineMaterial == null) return;
            // Same component as GaucheBeam, but with a delay, an optional bounce and the larger
            // 0.55 and 0.16 values.
            new GameObject("MOD_GaucheRay").AddComponent<GaucheRayFx>().Init(from, to, delay, bounce, 0.55f, 0.16f);
        }

        public static void GaucheBeam(Vector3 from, Vector3 to)
        {
            if (LineMaterial == null) return;
            // Immediate, non-bouncing version using the smaller 0.3 and 0.1 values.
            new GameObject("MOD_GaucheBeam").AddComponent<GaucheRayFx>().Init(from, to, 0f, false, 0.3f, 0.1f);
        }

        public static void GaucheShield(Pawn pawn, float seconds)
        {
            if (LineMaterial == null || pawn == null) return;
            GaucheShieldFx.Begin(pawn, seconds);
        }

        public static void GaucheClone(uint decoyId, float seconds, Vector3 at)
        {
            if (LineMaterial == null) return;
            // Shards burst one unit above the given point at size 0.6, then the clone effect binds
            // to the decoy by id.
            GaucheShards(at + Vector3.up, 0.6f);
            new GameObject("MOD_GaucheClone").AddComponent<GaucheCloneFx>().Init(decoyId, seconds);
        }

        public static void GaucheShards(Vector3 at, float size)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_GaucheShards").AddComponent<GaucheShardsFx>().Init(at, size);
        }

        public static void GaucheScout(Vector3 from, Vector3 to, float fly, float seconds)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_GaucheScout").AddComponent<GaucheScoutFx>().Init(from, to, fly, seconds);
        }

        public static void GaucheReveal(uint npcId, float seconds, float delay)
        {
            // There is no LineMaterial guard, so the delayed reveal object is always created and
            // the delay is carried by that component.
            new GameObject("MOD_GaucheReveal").AddComponent<GaucheRevealLater>().Init(npcId, seconds, delay);
        }

        public static void GaucheMirrorRing(Vector3 center, float seconds, int count, float yaw)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_GaucheMirrors").AddComponent<GaucheMirrorRingFx>().Init(center, seconds, count, yaw);
        }

        public static void GengarShadowBall(Vector3 from, Vector3 to, float travel, EventReference impact)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_GengarBall").AddComponent<GengarBallFx>().Init(from, to, travel, impact);
        }

        public static void GengarHypnosis(Vector3 from, uint npcId, float seconds)
        {
            if (LineMaterial == null) return;
            // The NPC is resolved by id. If it is not found, neither the rings nor the sleep
            // effect start.
            var target = CharizardKit.NpcById(npcId);
            if (target == null) return;
            new GameObject("MOD_GengarRings").AddComponent<GengarRingsFx>().Init(from, target.transform);
            // The sleep effect is keyed by the NPC id and follows the target's transform.
            GengarSleepFx.Begin(npcId, target.transform, seconds);
        }

        public static void GengarSneak(Vector3 start, Vector3 dest, float sink, EventReference sound)
        {
            PlaySound(sound, start);
            if (LineMaterial == null) return;
            new GameObject("MOD_GengarSneak").AddComponent<GengarSneakFx>().Init(start, dest, sink);
        }

        public static void GengarCurse(Pawn caster, uint npcId, float seconds)
        {
            if (LineMaterial == null) return;
            var target = CharizardKit.NpcById(npcId);
            if (target == null) return;
            new GameObject("MOD_GengarCurse").AddComponent<GengarCurseFx>().Init(caster, target.transform, seconds);
        }

        public static void GengarBond(Pawn caster, float seconds)
        {
            if (LineMaterial == null || caster == null) return;
            new GameObject("MOD_GengarBond").AddComponent<GengarBondFx>().Init(caster.transform, seconds);
        }

        public static void GengarBondHit(Pawn caster, Vector3 at, EventReference sound)
        {
            PlaySound(sound, at);
            if (LineMaterial == null) return;
            // The beam starts one unit above the caster, or 3 units above the hit point when no
            // caster is given.
            var from = caster != null ? caster.transform.position + Vector3.up : at + Vector3.up * 3f;
            // Two beams along the same path, a wider violet one at 0.18 and a thinner pink one at
            // 0.06, layered together.
            Beam(from, at, GengarViolet, 0.18f, 0.8f);
            Beam(from, at, GengarPink, 0.06f, 0.8f);
            CharizardKitFx.Burst(at, 1.6f, GengarPink, GengarDark, 60);
        }

        public static void GetoAbsorb(Pawn caster, uint npcId, Vector3 at, float time, EventReference sound)
        {
            if (LineMaterial == null) return;
            // Time is clamped to 0.2..5 seconds before it reaches the component.
            new GameObject("MOD_GetoAbsorb").AddComponent<GetoAbsorbFx>().Init(caster, npcId, at, Mathf.Clamp(time, 0.2f, 5f), sound);
        }

        public static void GetoPool(Vector3 at, float riseAt)
        {
            if (LineMaterial == null) return;
            // riseAt is clamped to 0..3.
            new GameObject("MOD_GetoPool").AddComponent<GetoPoolFx>().Init(at, Mathf.Clamp(riseAt, 0f, 3f));
        }

        public static void GetoCurse(uint decoyId, float life, string kind, float size)
        {
            if (LineMaterial == null) return;
            // Life is clamped to 1..400 and size to 0.3..4. The kind string is passed through
            // unchanged.
            GetoCurseFx.Begin(decoyId, Mathf.Clamp(life, 1f, 400f), kind, Mathf.Clamp(size, 0.3f, 4f));
        }

        public static void GetoCurseGone(uint decoyId, Vector3 at)
        {
            // EndFor runs before the LineMaterial check, so the curse effect for that decoy is
            // always ended.
            GetoCurseFx.EndFor(decoyId);
            if (LineMaterial == null) return;
            // A pool with riseAt 0 is left where the curse vanished, using the same object name
            // and component as GetoPool.
            new GameObject("MOD_GetoPool").AddComponent<GetoPoolFx>().Init(at, 0f);
        }
    }
}
