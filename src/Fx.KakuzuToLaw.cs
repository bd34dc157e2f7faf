using System;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal static partial class Fx
    {
        // ================= KAKUZU =================

        /// <summary>
        /// Heart-steal beam with two timed sounds. Without the line material only the impact sound plays.
        /// </summary>
        public static void KakuzuHeartSteal(Pawn caster, uint npcId, Vector3 at, float killAt, float healAt, EventReference impact, EventReference healSound)
        {
            // The impact sound still plays without the line material, so the hit can be heard even
            // when nothing can be drawn. The timed heal sound is left to the effect object and is
            // lost in that case.
            if (LineMaterial == null) { PlaySound(impact, at); return; }
            GameObject fx = new GameObject("MOD_KakuzuHeartFx"); fx.AddComponent<KakuzuHeartFx>().Init(caster, npcId, at, killAt, healAt, impact, healSound);
        }

        // ================= KARIN =================

        /// <summary>
        /// Chakra-colored ring spreading out from a point.
        /// </summary>
        public static void KarinRipple(Vector3 at) { if (LineMaterial == null) return; new GameObject("MOD_KarinRipple").AddComponent<KarinRingFx>().Init(at, 6f, 0.9f, KarinChakra, 0.25f); }

        /// <summary>
        /// Kagura effect, closing over its first seconds and lasting the given time.
        /// </summary>
        public static void KarinKagura(float closeSeconds, float seconds)
        {
            if (LineMaterial == null) return;
            KarinKaguraFx.Begin(closeSeconds, seconds);
        }

        /// <summary>
        /// Lock-on mark from the caster onto a target.
        /// </summary>
        public static void KarinLockOn(Pawn caster, uint npcId)
        {
            if (LineMaterial == null) return;
            KarinLockOnFx.Set(caster, npcId);
        }

        /// <summary>
        /// Bite effect between the caster and a target.
        /// </summary>
        public static void KarinBite(Pawn caster, Pawn target, Vector3 at)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_KarinBite").AddComponent<KarinBiteFx>().Init(caster, target, at);
        }

        /// <summary>
        /// Sound and a gold ring spreading over the chains' area.
        /// </summary>
        public static void KarinChainsBurst(Vector3 at, float radius, EventReference sound)
        {
            if (LineMaterial == null) return;
            PlaySound(sound, at);
            // The radius is clamped to 2..40 so a tiny or huge chain area still gives a visible
            // ring of sane size. For example, a radius of 0.5 draws at 2.
            new GameObject("MOD_KarinChainsBurst").AddComponent<KarinRingFx>().Init(at, Mathf.Clamp(radius, 2f, 40f), 0.5f, KarinGold, 0.4f);
        }

        /// <summary>
        /// One chain from the caster onto a target for the given time.
        /// </summary>
        public static void KarinChain(Pawn caster, Vector3 at, uint npcId, float seconds)
        {
            if (LineMaterial == null || caster == null) return;
            // A null caster is skipped because the chain has nothing to start from. The duration
            // is clamped to 0.5..60 s.
            new GameObject("MOD_KarinChain").AddComponent<KarinChainFx>().Init(caster, at, npcId, Mathf.Clamp(seconds, 0.5f, 60f));
        }

        /// <summary>
        /// Overlay material in a color, falling back to a plain tinted one.
        /// </summary>
        internal static Material KarinOverlay(Color c)
        {
            // KibaOverlay.Make may return null, and then a plain tinted material takes its place,
            // so callers always get a material to use.
            Material overlay = KibaOverlay.Make(c);
            return overlay != null ? overlay : Tinted(c);
        }

        // ================= KENPACHI =================

        /// <summary>
        /// Cleave in front of the caster's feet, stronger when raging.
        /// </summary>
        public static void KenpachiNozarashi(Vector3 feet, Vector3 dir, float reach, float width, bool raging)
        {
            // A direction shorter than 0.01 (sqrMagnitude below 0.0001) cannot be normalized into
            // a usable facing, so no cleave is drawn.
            if (LineMaterial == null || dir.sqrMagnitude < 0.0001f) return;
            new GameObject("MOD_KenpachiCleave").AddComponent<KenpachiCleaveFx>().Init(feet, dir.normalized, Mathf.Clamp(reach, 1f, 15f), Mathf.Clamp(width, 0.5f, 10f), raging);
        }

        /// <summary>
        /// Spiritual pressure around the caster's feet.
        /// </summary>
        public static void KenpachiPressure(Pawn caster, Vector3 feet, float radius)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_KenpachiPressure").AddComponent<KenpachiPressureFx>().Init(caster, feet, Mathf.Clamp(radius, 1f, 40f));
        }

        /// <summary>
        /// Bells on the pawn for the given time.
        /// </summary>
        public static void KenpachiBells(Pawn pawn, float seconds)
        {
            if (LineMaterial == null || pawn == null) return;
            new GameObject("MOD_KenpachiBells").AddComponent<KenpachiBellsFx>().Init(pawn, Mathf.Clamp(seconds, 0.5f, 60f));
        }

        /// <summary>
        /// Aura while the eyepatch is off.
        /// </summary>
        public static void KenpachiEyepatch(Pawn pawn, float seconds)
        {
            if (LineMaterial == null || pawn == null) return;
            // The eyepatch aura passes false and radius 0 to mark it as the non-bankai form. Its
            // duration may run to 120 s, while bankai is clamped to 60 s.
            new GameObject("MOD_KenpachiAura").AddComponent<KenpachiAuraFx>().Init(pawn, Mathf.Clamp(seconds, 0.5f, 120f), false, 0f);
        }

        /// <summary>
        /// Bankai: impact sound and the bankai aura with its radius.
        /// </summary>
        public static void KenpachiBankai(Pawn pawn, float seconds, float radius, EventReference impact)
        {
            if (LineMaterial == null || pawn == null) return;
            // The bankai impact sound plays before the aura is built, at the pawn's position at
            // the moment of the cast.
            PlaySound(impact, pawn.transform.position);
            new GameObject("MOD_KenpachiBankai").AddComponent<KenpachiAuraFx>().Init(pawn, Mathf.Clamp(seconds, 0.5f, 60f), true, Mathf.Clamp(radius, 0.5f, 10f));
        }

        // ================= KIBA =================

        /// <summary>
        /// Fang drill from start to end.
        /// </summary>
        public static void KibaFang(Pawn caster, Vector3 start, Vector3 end, float travel, float grind, float side)
        {
            if (LineMaterial == null || caster == null) return;
            new GameObject("MOD_KibaFang").AddComponent<KibaFangFx>().Init(caster, start, end, travel, grind, side);
        }

        /// <summary>
        /// Drill hit: sound and shake scaled by size, then a spray of grit along the direction.
        /// </summary>
        public static void KibaDrillHit(Vector3 at, Vector3 dir, float size)
        {
            // The volume grows with size and is capped at 1. Size 1 gives 0.35 + 0.3 = 0.65, and
            // any size from about 2.17 upward plays at full volume.
            PlayQuiet(KibaSounds.Hit, at, Mathf.Clamp01(0.35f + 0.3f * size));
            // Shake strength and length also scale with size. Size 1 gives 10 and 0.08, and size 2
            // gives 14 and 0.16.
            Shake(at, 6f + 4f * size, 0.08f * size);
            // Sound and shake come first so they still happen when the line material is missing.
            // Only the grit needs it.
            if (LineMaterial == null) return;
            GameObject go = new GameObject("MOD_KibaDrillHit");
            go.transform.position = at;
            ParticleSystem grit = NewParticles(go.transform, "grit", 80, 0.9f);
            // A zero direction would normalize to zero and send every particle into a random
            // sphere, so it falls back to straight up.
            if (dir.sqrMagnitude < 0.0001f) dir = Vector3.up;
            dir.Normalize();
            // The particle count follows size: size 1 gives 16 and size 0.5 gives 8. A size of 0
            // or below gives no particles, but the object is still created and destroyed.
            int count = Mathf.RoundToInt(16f * size);
            for (int i = 0; i < count; i++)
            {
                // Each particle goes along the hit direction, jittered by up to 0.9, at 2..6 units
                // per second times size.
                Vector3 vel = (dir + UnityEngine.Random.insideUnitSphere * 0.9f).normalized * UnityEngine.Random.Range(2f, 6f) * size;
                // Two separate random draws pick the color. About 45% of particles are KibaWind,
                // 0.55 × 0.6 = 33% are KibaCoat and the remaining 22% are DustColor.
                Color c = UnityEngine.Random.value < 0.45f ? KibaWind : UnityEngine.Random.value < 0.6f ? KibaCoat : DustColor;
                Emit(grit, at + UnityEngine.Random.insideUnitSphere * 0.15f, vel, UnityEngine.Random.Range(0.04f, 0.11f) * size, UnityEngine.Random.Range(0.25f, 0.5f), c);
            }
            // The holder and its particle system are removed after 1.2 s whatever the particles
            // are doing, so nothing builds up across many hits.
            UnityEngine.Object.Destroy(go, 1.2f);
        }

        /// <summary>
        /// Claw slash facing the camera, with sound and shake.
        /// </summary>
        public static void KibaClaw(Vector3 at, Vector3 dir, EventReference sound)
        {
            PlayQuiet(sound, at, 0.6f);
            Shake(at, 7f, 0.1f);
            // Camera.main can be null, for instance while no camera is tagged main. The slash then
            // faces along the hit direction instead of the camera.
            Vector3 facing = Camera.main != null ? Camera.main.transform.forward : dir;
            Slash(at, facing, new Color(1f, 0.97f, 0.9f, 1f), new Color(0.75f, 0.5f, 0.3f, 1f), 0.45f, 3, 3);
        }

        /// <summary>
        /// Hound-run effect from the caster to the spot where the clone rises.
        /// </summary>
        public static void KibaCloneSpot(Transform caster, Vector3 at, float riseAt)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_KibaHoundRun").AddComponent<KibaHoundRunFx>().Init(caster, at, riseAt);
        }

        /// <summary>
        /// Puff and feral dress on the decoy pawn for the given duration.
        /// </summary>
        public static void KibaCloneDress(uint decoyId, float duration)
        {
            if (LineMaterial == null) return;
            // The decoy may not be spawned on this client yet or any more. A missing entry or a
            // destroyed identity ends the call quietly.
            if (!NetworkClient.spawned.TryGetValue(decoyId, out NetworkIdentity id) || id == null) return;
            Pawn pawn = id.GetComponent<Pawn>();
            if (pawn == null) return;
            // The puff sits 0.8 above the feet, roughly at body height, and is passed a default
            // sound reference.
            KibaPoof(pawn.transform.position + Vector3.up * 0.8f, 0.5f, default);
            new GameObject("MOD_KibaFeral").AddComponent<KibaFeralFx>().Init(pawn, duration);
        }

        /// <summary>
        /// Ends the decoy's feral dress, then a puff and a shake where it vanished.
        /// </summary>
        public static void KibaCloneGone(uint decoyId, Vector3 at)
        {
            // Ending the feral dress comes before the material check so that any dress still tied
            // to this decoy is always asked to end.
            KibaFeralFx.End(decoyId);
            if (LineMaterial == null) return;
            KibaPoof(at + Vector3.up * 0.8f, 0.5f, default);
            new GameObject("MOD_KibaHoundShake").AddComponent<KibaHoundShakeFx>().Init(at);
        }

        /// <summary>
        /// Mark over the bite target.
        /// </summary>
        public static void KibaMark(Transform caster, uint targetId, bool isPlayer, Vector3 at, float run, float seconds)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_KibaMark").AddComponent<KibaMarkFx>().Init(caster, targetId, isPlayer, at, run, seconds);
        }

        /// <summary>
        /// Wolf form on the caster.
        /// </summary>
        public static void KibaWolf(Pawn caster, Vector3 at, float drill)
        {
            if (LineMaterial == null || caster == null) return;
            KibaWolfFx.Begin(caster, at, drill);
        }

        /// <summary>
        /// No material check here, so the wolf form is always asked to end for this caster.
        /// </summary>
        public static void KibaWolfEnd(Pawn caster, Vector3 at) { KibaWolfFx.EndFor(caster, at); }

        /// <summary>
        /// Smoke puff: the game's own if it has one, else ours, with two extra puffs for a wide radius.
        /// </summary>
        public static void KibaPoof(Vector3 at, float radius = 0.5f, EventReference sound = default)
        {
            // When the game's own puff succeeds, only the sound is added, and the extra puffs
            // below are skipped.
            if (GamePoof(at, radius)) { PlaySound(sound, at); return; }
            Poof(at, sound);
            // Only a radius above 0.9 adds two more puffs, placed within 0.6 × radius of the
            // center and given no sound, so the sound plays once.
            if (radius > 0.9f)
                for (int i = 0; i < 2; i++)
                    Poof(at + UnityEngine.Random.insideUnitSphere * radius * 0.6f, default);
        }

        // ================= KILLER B =================

        /// <summary>
        /// Swords circling the pawn for the given time and radius.
        /// </summary>
        public static void KillerBSwords(Pawn pawn, float duration, float radius) { if (pawn == null) return; KillerBSwordsFx.Begin(pawn, duration, radius); }

        /// <summary>
        /// Hit smack each time a sword strikes.
        /// </summary>
        public static void KillerBSwordHit(Vector3 at, EventReference sound) { Smack(at, sound); }

        /// <summary>
        /// Ink spray in a cone from the base position.
        /// </summary>
        public static void KillerBInk(Vector3 basePos, float yaw, float range, float cone, float scale, SpellData sounds)
        {
            new GameObject("MOD_KillerBInk").AddComponent<KillerBInkFx>().Init(basePos, yaw, range, cone, scale, sounds);
        }

        /// <summary>
        /// Passed straight to the splat effect without the line material check.
        /// </summary>
        public static void KillerBInkHit(uint id, float seconds, float slow, float delay, bool isPlayer) { KillerBInkSplatFx.Hit(id, seconds, slow, delay, isPlayer); }

        /// <summary>
        /// Tentacle burst as it appears or goes.
        /// </summary>
        public static void KillerBTentacleBurst(Vector3 at, bool appear, EventReference sound)
        {
            new GameObject("MOD_KillerBTentacle").AddComponent<KillerBTentacleBurstFx>().Init(at, appear, sound);
        }

        /// <summary>
        /// Tailed beast form on the pawn.
        /// </summary>
        public static void KillerBBeast(Pawn pawn, float duration, float size, EventReference sound)
        {
            if (pawn == null) return;
            KillerBBeastFx.Begin(pawn, duration, size, sound);
        }

        public static void KillerBBeastEnd(Pawn pawn) { KillerBBeastFx.End(pawn); }

        /// <summary>
        /// The slam is passed on with its delay, and the beast effect decides what happens for this
        /// pawn.
        /// </summary>
        public static void KillerBSlam(Pawn pawn, Vector3 point, float delay, float radius, EventReference sound) { KillerBBeastFx.Slam(pawn, point, delay, radius, sound); }

        // ================= KIRISHIMA =================

        /// <summary>
        /// Punch flurry: a number of hits at a fixed interval and reach.
        /// </summary>
        public static void KirishimaPunches(Pawn p, int hits, float every, float reach, EventReference impact)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_KirishimaPunches").AddComponent<KirishimaPunchFx>().Init(p, hits, every, reach, impact);
        }

        /// <summary>
        /// Charge sound, then the charge effect over the window.
        /// </summary>
        public static void KirishimaCharge(Pawn p, float seconds, EventReference sound)
        {
            // The charge sound plays before the material check, so it is heard even when nothing
            // is drawn.
            PlaySound(sound, p.transform.position);
            if (LineMaterial == null) return;
            new GameObject("MOD_KirishimaCharge").AddComponent<KirishimaChargeFx>().Init(p, seconds);
        }

        /// <summary>
        /// Rock skin for the buff window, in its unbreakable form when asked.
        /// </summary>
        public static void KirishimaRockSkin(Pawn p, float seconds, bool unbreakable, EventReference sound)
        {
            PlaySound(sound, p.transform.position);
            if (LineMaterial == null) return;
            new GameObject("MOD_KirishimaSkin").AddComponent<KirishimaSkinFx>().Init(p, seconds, unbreakable);
        }

        /// <summary>
        /// Link between a guard and the mate it protects.
        /// </summary>
        public static void KirishimaLink(Pawn guard, Pawn mate, float seconds, EventReference sound)
        {
            // The link sound plays at the protected mate and needs only the mate to exist. The
            // guard and the material are checked after it.
            if (mate != null) PlaySound(sound, mate.transform.position);
            if (LineMaterial == null || guard == null || mate == null) return;
            new GameObject("MOD_KirishimaLink").AddComponent<KirishimaLinkFx>().Init(guard, mate, seconds);
        }

        /// <summary>
        /// Impact sound at the guard, a flash on the linked mate and a red-and-rock burst at the guard.
        /// </summary>
        public static void KirishimaLinkFlash(Pawn guard, Pawn mate, EventReference impact)
        {
            // The impact sound needs only the guard. The flash and the burst need the line
            // material as well.
            if (guard != null) PlaySound(impact, guard.transform.position);
            if (LineMaterial == null) return;
            KirishimaLinkFx.Flash(mate);
            if (guard != null) HeroDraw.Burst(guard.transform.position + Vector3.up * 1.2f, KirishimaRed, 12, 2.5f, 0.08f, 0.35f, 0f, KirishimaRock);
        }

        // ================= KISAME =================

        /// <summary>
        /// Shark bomb travelling from one point to another, with travel time and radius clamped.
        /// </summary>
        public static void KisameSharkBomb(Vector3 from, Vector3 to, float travel, float radius, EventReference impact)
        {
            if (LineMaterial == null) return;
            // Travel time is clamped to 0.1..6 s and the blast radius to 0.5..12, so a bad value
            // cannot make a zero-length flight or a huge burst.
            new GameObject("MOD_KisameSharkBomb").AddComponent<KisameSharkBombFx>().Init(from, to, Mathf.Clamp(travel, 0.1f, 6f), Mathf.Clamp(radius, 0.5f, 12f), impact);
        }

        /// <summary>
        /// Big sword forming on the pawn.
        /// </summary>
        public static void KisameSwordSummon(Pawn pawn, float duration, float formTime, EventReference sound)
        {
            if (LineMaterial == null || pawn == null) return;
            KisameSwordFx.Begin(pawn, duration, formTime, sound);
        }

        /// <summary>
        /// One sword swing, passed on to the sword effect.
        /// </summary>
        public static void KisameSwordSwing(Pawn pawn, Vector3 drainFrom, float yaw, float reach, bool hit, int healed, EventReference impact)
        { KisameSwordFx.Swing(pawn, drainFrom, yaw, reach, hit, healed, impact); }

        /// <summary>
        /// Ends the sword effect of the given pawn.
        /// </summary>
        public static void KisameSwordEnd(uint netId, Vector3 at) { KisameSwordFx.End(netId, at); }

        /// <summary>
        /// Wave from the caster across a cone, with range, time and angle clamped.
        /// </summary>
        public static void KisameWave(Pawn caster, Vector3 center, float range, float seconds, float yaw, float angle, EventReference impact)
        {
            if (LineMaterial == null) return;
            // Range is kept to 2..40, duration to 0.2..6 s and the cone to 10..180 degrees.
            new GameObject("MOD_KisameWave").AddComponent<KisameWaveFx>().Init(caster, center, Mathf.Clamp(range, 2f, 40f), Mathf.Clamp(seconds, 0.2f, 6f), yaw, Mathf.Clamp(angle, 10f, 180f), impact);
        }

        /// <summary>
        /// Water prison with the given id around a target.
        /// </summary>
        public static void KisamePrison(int id, uint targetId, Vector3 at, float seconds, int kind, EventReference sound)
        {
            if (LineMaterial == null) return;
            KisamePrisonFx.Begin(id, targetId, at, Mathf.Clamp(seconds, 0.5f, 60f), sound);
        }

        /// <summary>
        /// The prison is always asked to end, whether or not the line material exists.
        /// </summary>
        public static void KisamePrisonEnd(int id, Vector3 at, EventReference sound)
        { KisamePrisonFx.End(id, at, sound); }

        /// <summary>
        /// Sneak mode on: the local sneak for the local player and a blue sparkle.
        /// Off: ends the sneak and fin effects.
        /// </summary>
        public static void KisameSneakMode(Pawn pawn, Vector3 at, bool on, float speed, float remaining)
        {
            if (pawn == null) return;
            if (on)
            {
                // Only the owning client runs the local sneak with its speed and remaining time.
                // Every client sees the sparkle.
                bool ours = pawn.isLocalPlayer;
                if (ours) KisameSneakLocal.Begin(pawn, speed, remaining);
                Sparkle(pawn.transform.position + Vector3.up * 0.3f, new Color(0.45f, 0.75f, 1f, 1f), 0.8f);
            }
            else { KisameSneakLocal.End(pawn); KisameFinFx.End(pawn, false); }
        }

        /// <summary>
        /// With no pawn, a splash at the point. Sunk: the fin for the remaining time. Otherwise the fin ends.
        /// </summary>
        public static void KisameSneakDive(Pawn pawn, Vector3 at, bool sunk, float remaining, EventReference sound)
        {
            // A null pawn means there is only a point to mark, so a splash is drawn there if the
            // line material exists.
            if (pawn == null) { if (LineMaterial != null) KisameLook.SplashAt(at, 0.9f); return; }
            if (sunk)
            { if (LineMaterial != null) KisameFinFx.Begin(pawn, remaining, sound); }
            else KisameFinFx.End(pawn, true);
        }

        /// <summary>
        /// A paper shuriken flying to a point and cutting a number of times.
        /// </summary>
        public static void KonanShuriken(Vector3 from, Vector3 to, float travel, int cuts, float cutGap, EventReference impact)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_KonanShuriken").AddComponent<KonanShurikenFx>().Init(from, to, travel, cuts, cutGap, impact);
        }

        /// <summary>
        /// Paper sea over an area for the given time.
        /// </summary>
        public static void KonanOceanSea(Vector3 center, float radius, float duration)
        {
            if (LineMaterial == null) return;
            // Duration is clamped to 1..61 s and radius to 2..40.
            new GameObject("MOD_KonanSea").AddComponent<KonanSeaFx>().Init(center, Mathf.Clamp(radius, 2f, 40f), Mathf.Clamp(duration, 1f, 61f));
        }

        /// <summary>
        /// Explosive tag at a point with a fuse and a radius.
        /// </summary>
        public static void KonanOceanTag(Vector3 at, float fuse, float radius, EventReference sound)
        {
            if (LineMaterial == null) return;
            // The fuse is clamped to 0.05..2 s and the radius to 0.5..8.
            new GameObject("MOD_KonanTag").AddComponent<KonanTagFx>().Init(at, Mathf.Clamp(fuse, 0.05f, 2f), Mathf.Clamp(radius, 0.5f, 8f), sound);
        }

        // ================= KRILLIN =================

        /// <summary>
        /// Disc flying from start to end.
        /// </summary>
        public static void KrillinDisc(Vector3 start, Vector3 end, float travel, float scale)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_KrillinDisc").AddComponent<KrillinDiscFx>().Init(start, end, travel, scale);
        }

        /// <summary>
        /// Ki orb flying up to the burst point.
        /// </summary>
        public static void KrillinScatterOrb(Vector3 from, Vector3 burst, float rise)
        {
            if (LineMaterial == null) return;
            // The rise time has a floor of 0.1 s so the orb never travels in zero time.
            FriezaKitShot.Fly(from, burst, Mathf.Max(0.1f, rise), KrillinKi, 0.45f, 1.4f);
        }

        /// <summary>
        /// One bullet from the burst point down to a landing point after a delay.
        /// </summary>
        public static void KrillinScatterBullet(Vector3 burst, Vector3 land, uint npcId, float delay)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_KrillinBullet").AddComponent<KrillinBulletFx>().Init(burst, land, npcId, delay);
        }

        /// <summary>
        /// Flare burst at the eye point, and a white screen flash for a living local player in range
        /// who did not cast it.
        /// </summary>
        public static void KrillinFlare(Pawn caster, Vector3 eye, float radius, float seconds)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_KrillinFlare").AddComponent<KrillinFlareFx>().Init(eye, radius);
            Pawn pl = FriezaKitLocal.LocalPawn();
            // Squared distances are compared to avoid a square root. With radius 5, any local pawn
            // within 25 squared units is flashed. The caster and dead players are never flashed.
            if (pl != null && pl != caster && !pl.IsDead && (pl.transform.position - eye).sqrMagnitude <= radius * radius)
                FriezaKitScreenFlash.Show(new Color(1f, 1f, 0.92f, 1f), 1.4f);
        }

        /// <summary>
        /// Super Afterimage: a line from the step's start to its end.
        /// </summary>
        public static void KrillinAfterimage(Vector3 from, Vector3 to)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_KrillinAfterimage").AddComponent<KrillinAfterimageFx>().Init(from, to);
        }

        // ================= KURAPIKA =================

        /// <summary>
        /// Steel chain to a point, ending in a spike.
        /// </summary>
        public static void KurapikaJudgment(Pawn caster, Vector3 to, bool struck)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_KurapikaJudgment").AddComponent<KurapikaChainFx>().Init(caster, to, 0, KurapikaChainFx.End.Spike, 0.15f, 0.2f, 0.2f, FriezaKit.Solid(KurapikaSteel, 0.1f), KurapikaSteel, struck);
        }

        /// <summary>
        /// The Chain Jail shot into the victim, ending in a ball instead of a spike, plus the wrap.
        /// </summary>
        public static void KurapikaJail(Pawn caster, uint npcId, Vector3 at, float seconds)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_KurapikaJailShot").AddComponent<KurapikaChainFx>().Init(caster, at, npcId, KurapikaChainFx.End.Ball, 0.15f, 0.1f, 0.25f, FriezaKit.Solid(KurapikaSteel, 0.1f), KurapikaSteel, false);
            new GameObject("MOD_KurapikaJail").AddComponent<KurapikaWrapFx>().Init(npcId, at, seconds);
        }

        /// <summary>
        /// Holy Chains: a radiant chain to the target, a burst, and a healing aura on the target.
        /// </summary>
        public static void KurapikaHoly(Pawn caster, Pawn target, Vector3 at)
        {
            if (LineMaterial == null) return;
            // The chain is drawn only to another pawn. It aims one unit above the given point and
            // follows the target by its netId.
            if (target != null && target != caster)
                new GameObject("MOD_KurapikaHoly").AddComponent<KurapikaChainFx>().Init(caster, at + Vector3.up, target.netId, KurapikaChainFx.End.Ball, 0.2f, 0.35f, 0.25f, FriezaKit.Solid(KurapikaHolyGlow, 0.6f), KurapikaHolyGlow, false);
            // The burst goes one unit above the target when there is one, and otherwise one unit
            // above the given point.
            FriezaKitBurst.At(target != null ? target.transform.position + Vector3.up : at + Vector3.up, 0.9f, KurapikaHolyGlow, 24);
            // The healing aura is tied to the target's transform, so it moves with the target.
            if (target != null) Aura(AuraStyle.Healing, target.transform, 2f);
        }

        /// <summary>
        /// Dowsing: a pendulum on the caster pointing at the target; gold for kind 1, green otherwise.
        /// </summary>
        public static void KurapikaDowsing(Pawn caster, Vector3 target, float seconds, int kind)
        {
            if (LineMaterial == null || caster == null) return;
            // Only kind 1 gives gold. Every other value, including 0 and unknown kinds, gives
            // green.
            new GameObject("MOD_KurapikaDowsing").AddComponent<KurapikaPendulumFx>().Init(caster, target, seconds, kind == 1 ? new Color(1f, 0.82f, 0.3f, 1f) : new Color(0.4f, 1f, 0.55f, 1f));
        }

        /// <summary>
        /// The Emperor: a red burst at the cast and a red aura over the window.
        /// </summary>
        public static void KurapikaEmperor(Pawn pawn, float seconds)
        {
            if (LineMaterial == null || pawn == null) return;
            FriezaKitBurst.At(pawn.transform.position + Vector3.up, 1.5f, KurapikaRed, 30);
            new GameObject("MOD_KurapikaEmperorAura").AddComponent<GohanKiAuraFx>().Init(pawn, seconds, new Color(1f, 0.25f, 0.3f, 1f));
        }

        /// <summary>
        /// Red chain spike to the target of Emperor Strike.
        /// </summary>
        public static void KurapikaEmperorStrike(Pawn caster, uint npcId, Vector3 at)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_KurapikaEmperorStrike").AddComponent<KurapikaChainFx>().Init(caster, at, npcId, KurapikaChainFx.End.Spike, 0.12f, 0.15f, 0.2f, FriezaKit.Solid(new Color(0.85f, 0.4f, 0.45f, 1f), 0.3f), KurapikaRed, true);
        }

        /// <summary>
        /// One chain link: four cube segments in a rectangle under the parent.
        /// </summary>
        public static Transform KurapikaLink(Transform parent, Material mat, float size)
        {
            Transform n = new GameObject("link").transform; n.SetParent(parent, false);
            // All parts scale with size. With size 1, the side rails sit 0.55 apart and are 1
            // long, the end bars are 0.55 wide at z = ±0.5, and every bar is 0.16 thick.
            float rail = size * 0.55f, span = size, t = size * 0.16f;
            FriezaKit.Part(n, PrimitiveType.Cube, new Vector3(rail * 0.5f, 0f, 0f), new Vector3(t, t, span), Vector3.zero, mat);
            FriezaKit.Part(n, PrimitiveType.Cube, new Vector3(-rail * 0.5f, 0f, 0f), new Vector3(t, t, span), Vector3.zero, mat);
            FriezaKit.Part(n, PrimitiveType.Cube, new Vector3(0f, 0f, span * 0.5f), new Vector3(rail, t, t), Vector3.zero, mat);
            FriezaKit.Part(n, PrimitiveType.Cube, new Vector3(0f, 0f, -span * 0.5f), new Vector3(rail, t, t), Vector3.zero, mat);
            return n;
        }

        // ================= LAW =================

        /// <summary>
        /// Blue bolt from the caster to the hit point, five forks around it, a flash and sparks.
        /// </summary>
        public static void LawShock(Vector3 from, Vector3 at, float radius)
        {
            if (LineMaterial == null) return;
            Color blue = new Color(0.65f, 0.85f, 1f, 1f);
            LawKitFx.Bolt(from, at, blue, 0.12f, 0.25f);
            for (int i = 0; i < 5; i++)
                LawKitFx.Bolt(at, at + UnityEngine.Random.onUnitSphere * radius * UnityEngine.Random.Range(0.6f, 1.2f), blue, 0.06f, 0.3f);
            // The flash is drawn a little wider than the radius, at 1.2 ×.
            LawKitFx.Flash(at, new Color(0.8f, 0.92f, 1f, 0.8f), radius * 1.2f, 0.25f);
            LawKitFx.Sparks(at, blue, 26, 7f, 0.1f, 0.5f, 0.5f);
        }

        /// <summary>
        /// Room over a center in the given color for the given time.
        /// </summary>
        public static void LawRoom(Vector3 at, float radius, float seconds, Color c)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_LawRoom").AddComponent<LawRoomFx>().Init(at, radius, seconds, c);
        }

        /// <summary>
        /// Shows the value of up to 60 active valuables within the radius.
        /// </summary>
        public static void LawShowLoot(Vector3 center, float radius)
        {
            // Any failure while scanning is logged as a warning. Values already shown stay shown,
            // and the rest are skipped.
            try
            {
                int n = 0;
                // The scan covers every valuable in the scene on each call, in no set order, so
                // which ones reach the cap of 60 is not fixed.
                foreach (ValuableObject v in UnityEngine.Object.FindObjectsByType<ValuableObject>(FindObjectsSortMode.None))
                {
                    if (v == null || !v.isActiveAndEnabled) continue;
                    // Squared distances avoid a square root. With radius 10, anything farther than
                    // 100 squared units is skipped.
                    if ((v.transform.position - center).sqrMagnitude > radius * radius) continue;
                    v.ShowValue();
                    // Only valuables that passed both filters count toward the cap of 60.
                    if (++n >= 60) break;
                }
            }
            catch (Exception ex) { Plugin.Log.LogWarning("Room Scan couldn't show loot values: " + ex.Message); }
        }

        /// <summary>
        /// Gamma Knife between two points, held for a time.
        /// </summary>
        public static void LawGamma(Vector3 from, Vector3 to, float hold, EventReference impact)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_LawGamma").AddComponent<LawGammaFx>().Init(from, to, hold, impact);
        }
    }
}
