/*
 * Spawns the client-side visuals, sounds and camera shakes for many character abilities. Most
 * entry points return early when `LineMaterial` is null. Some play their sound or shake before
 * that check, so the audio still happens without visuals. A typical call creates a fresh `MOD_`
 * GameObject, adds one effect component and passes its arguments to that component's `Init`, often
 * clamped first. Longer effects use paired static calls (Begin/End, Start/Stop, EndFor) keyed by
 * pawn, caster id or a string tag. The end calls skip the material check, so they run even when
 * the matching start drew nothing.
 */
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    static partial class Fx
    {
        // === SHINJI ===
        public static void ShinjiMask(Pawn pawn, float seconds)
        {
            if (LineMaterial == null || pawn == null) return;
            // The new GameObject gets no position here; placing it on the pawn and timing it over
            // `seconds` is left to the component's `Init`.
            new GameObject("MOD_ShinjiMask").AddComponent<ShinjiMaskFx>().Init(pawn, seconds);
        }

        public static void ShinjiSakashima(Vector3 center, float radius)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_ShinjiSakashima").AddComponent<ShinjiFlipFx>().Init(center, radius);
        }

        public static void ShinjiBlow(Vector3 from, Vector3 to, EventReference impact)
        {
            // The impact sound plays before the material check, so it is heard even when the
            // blow's line effect is skipped.
            PlaySound(impact, to);
            if (LineMaterial == null) return;
            new GameObject("MOD_ShinjiBlow").AddComponent<ShinjiBlowFx>().Init(from, to);
        }

        // === SNORLAX ===
        public static void SnorlaxTakeoff(Vector3 at)
        {
            if (LineMaterial == null) return;
            // Takeoff dust uses fixed values (1.6, 18, 0.5) rather than a caller radius.
            // `SnorlaxQuake` passes its own radius and 50 for the same parameters.
            new GameObject("MOD_SnorlaxTakeoff").AddComponent<SnorlaxDustFx>().Init(at, 1.6f, 18, 0.5f);
        }

        public static void SnorlaxQuake(Vector3 at, float radius, EventReference sound)
        {
            PlaySound(sound, at);
            // The shake reaches 2.5 times the quake radius (radius 4 shakes out to 10). Like the
            // sound, it runs even without the line material.
            Shake(at, radius * 2.5f, 0.85f);
            if (LineMaterial == null) return;
            // The ring and the dust burst are two separate GameObjects, each with its own
            // component.
            new GameObject("MOD_SnorlaxQuake").AddComponent<SnorlaxQuakeFx>().Init(at, radius);
            new GameObject("MOD_SnorlaxDust").AddComponent<SnorlaxDustFx>().Init(at, radius, 50, 1.1f);
        }

        public static void SnorlaxYawn(Vector3 from, uint npcId, float delay, float sleep)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_SnorlaxYawn").AddComponent<SnorlaxYawnFx>().Init(from, npcId, delay, sleep);
        }

        public static void SnorlaxSleep(Transform target, float seconds, bool bubble)
        {
            if (LineMaterial == null || target == null) return;
            // The Z effect is given a fixed 2.1 as its second argument. `bubble` is passed through
            // unchanged.
            new GameObject("MOD_SnorlaxSleep").AddComponent<SnorlaxZsFx>().Init(target, 2.1f, seconds, bubble);
        }

        public static void SnorlaxWake(Vector3 at)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_SnorlaxWake").AddComponent<SnorlaxWakeFx>().Init(at);
        }

        public static void SnorlaxBlock(Pawn pawn, float seconds, float radius)
        {
            if (LineMaterial == null || pawn == null) return;
            // The block visual is tracked statically per pawn by `SnorlaxBlockFx`.
            // `SnorlaxBlockEnd` below is the matching call.
            SnorlaxBlockFx.Begin(pawn, seconds, radius);
        }

        public static void SnorlaxBlockEnd(Pawn pawn)
        {
            // Not gated on `LineMaterial` or on a null pawn; the null and not-started cases are
            // left to `SnorlaxBlockFx.End`.
            SnorlaxBlockFx.End(pawn);
        }

        public static void SnorlaxDrum(Pawn pawn, float seconds, EventReference sound)
        {
            // The drum effect has no material check, only a null-pawn check, so it is spawned even
            // when line visuals are unavailable.
            if (pawn == null) return;
            new GameObject("MOD_SnorlaxDrum").AddComponent<SnorlaxDrumFx>().Init(pawn, seconds, sound);
        }

        /// <summary>Wobbling ring on the ground.</summary>
        internal static void SnorlaxCircle(LineRenderer lr, Vector3 center, float r, float wobble, float phase)
        {
            // Writes every existing point of `lr` and never changes `positionCount`, so the caller
            // must size the renderer first. A count of 0 writes nothing.
            int n = lr.positionCount;
            for (int i = 0; i < n; i++)
            {
                // Points are spread evenly by index. With n = 40, point 10 sits at a quarter turn
                // (π/2).
                float a = (float)i / n * Mathf.PI * 2f;
                // `Sin(a * 5f + phase)` puts five bulges around the ring, and changing `phase`
                // rotates them. With r = 2 and wobble 0.1, the radius swings between 1.8 and 2.2.
                float rr = r * (1f + wobble * Mathf.Sin(a * 5f + phase));
                // The offset has no Y component, so the ring lies flat in the XZ plane at the
                // height of `center`.
                lr.SetPosition(i, center + new Vector3(Mathf.Cos(a) * rr, 0f, Mathf.Sin(a) * rr));
            }
        }


        // === STARRK ===
        public static void StarrkCeroShot(Vector3 from, Vector3 to, float travel, EventReference impact)
        {
            if (LineMaterial == null) return;
            // Travel time is clamped to 0.02–3 seconds; a requested 5 becomes 3.
            new GameObject("MOD_StarrkCeroShot").AddComponent<StarrkCeroShotFx>().Init(from, to, Mathf.Clamp(travel, 0.02f, 3f), impact);
        }

        public static void StarrkWolfRun(int id, Vector3 start, uint npcId, float speed, float delay, float size)
        {
            if (LineMaterial == null) return;
            // `id` tags this wolf so that a later `StarrkWolfBlast` with the same id can address
            // it through `StarrkWolfFx.Burst`.
            new GameObject("MOD_StarrkWolf").AddComponent<StarrkWolfFx>().Init(id, start, npcId, speed, delay, size);
        }

        public static void StarrkWolfBlast(int id, Vector3 at, float radius, EventReference impact)
        {
            // The wolf with this id is burst before the material check, so the running wolf is
            // handled even when the blast visual is skipped.
            StarrkWolfFx.Burst(id);
            PlaySound(impact, at);
            if (LineMaterial == null) return;
            new GameObject("MOD_StarrkWolfBlast").AddComponent<StarrkBlastFx>().Init(at, radius);
        }

        public static void StarrkSiestaStart(Pawn pawn, float seconds)
        {
            if (pawn == null) return;
            // Hide the sleeping body from this viewer and hold the third-person camera.
            if (pawn.isLocalPlayer)
            {
                // The hide outlasts the siesta by 1 second and the camera hold by 0.5 seconds. The
                // "StarrkSiesta" tag must match the one `StarrkSiestaEnd` removes.
                LocalHide.Add(pawn, "StarrkSiesta", seconds + 1f);
                ThirdPersonHold.Hold(pawn, "StarrkSiesta", seconds + 0.5f);
            }
            if (LineMaterial == null) return;
            StarrkSiestaFx.Begin(pawn, seconds);
        }

        public static void StarrkSiestaEnd(Pawn pawn)
        {
            if (pawn == null) return;
            // Releases by the same "StarrkSiesta" tag as the start, so an early end cancels the
            // hide and hold before their timers run out.
            if (pawn.isLocalPlayer)
            {
                LocalHide.Remove(pawn, "StarrkSiesta");
                ThirdPersonHold.Release(pawn, "StarrkSiesta");
            }
            // Runs even without `LineMaterial`, mirroring the ungated local hide/hold cleanup
            // above.
            StarrkSiestaFx.End(pawn);
        }

        public static void StarrkLilynette(Vector3[] route, float duration, float speed)
        {
            // A route needs at least two points to form a path; shorter or null routes draw
            // nothing.
            if (LineMaterial == null || route == null || route.Length < 2) return;
            new GameObject("MOD_StarrkLilynette").AddComponent<StarrkLilyFx>().Init(
                route, Mathf.Clamp(duration, 3f, 600f), speed);
        }

        // === SUKUNA ===
        public static void SukunaDismantle(Vector3 from, Vector3 to, EventReference impact)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_SukunaDismantle").AddComponent<SukunaCutsFx>().InitLine(from, to);
            Camera mainCam = Camera.main;
            // The slash faces along the view ray from the main camera to the target. Without a
            // main camera it falls back to the cast direction from `from` to `to`.
            Vector3 look = mainCam != null ? to - mainCam.transform.position : to - from;
            Slash(to, look, SliceCore, SliceEdge, 0.8f, 2, 3);
            // The sound here comes after the material check, so no impact sound plays when visuals
            // are skipped.
            PlaySound(impact, to);
        }

        public static void SukunaCleave(Vector3 center, float radius, EventReference impact)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_SukunaCleave").AddComponent<SukunaSweepFx>().Init(
                center + Vector3.up * 1.1f, radius, 0.28f, 2);
            new GameObject("MOD_SukunaCleaveCuts").AddComponent<SukunaCutsFx>().InitRing(
                center + Vector3.up * 1.1f, radius);
            PlaySound(impact, center);
            // The shake reaches twice the cleave radius.
            Shake(center, radius * 2f, 0.25f);
        }

        public static void SukunaSweep(Vector3 center, float radius)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_SukunaSweep").AddComponent<SukunaSweepFx>().Init(center + Vector3.up * 1f, radius, 0.45f, 1);
        }

        public static void SukunaFuga(Spell spell, Pawn caster, Vector3 point, float draw, float travel, float radius)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_SukunaFuga").AddComponent<SukunaFugaFx>().Init(spell, caster, point, draw, travel, radius);
        }

        public static void SukunaShrine(uint casterId, Vector3 center, float radius, float duration, float yaw)
        {
            if (LineMaterial == null) return;
            // Shrine visuals are registered per caster id, and `SukunaShrineEnd` closes them by
            // that same id.
            SukunaShrineFx.Begin(casterId, center, radius, duration, yaw);
        }

        public static void SukunaShrineEnd(uint casterId)
        {
            // Ungated, so ending a shrine works even if no visual was ever begun.
            SukunaShrineFx.EndFor(casterId);
        }

        // === TOBIRAMA ===
        public static void TobiramaDragon(Transform caster, Vector3 mouth, Vector3 end, float rise, float jet, float width, EventReference impact)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_TobiramaDragon").AddComponent<TobiramaDragonFx>().Init(
                caster, mouth, end, Mathf.Clamp(rise, 0.2f, 3f), Mathf.Clamp(jet, 0.2f, 5f), Mathf.Clamp(width, 0.4f, 6f), impact);
        }

        public static void TobiramaSlash(Pawn caster, Vector3 from, Vector3 to, uint npcId, float delay, EventReference impact)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_TobiramaSlash").AddComponent<TobiramaSlashFx>().Init(caster, from, to, npcId, delay, impact);
        }

        public static void TobiramaShockwave(Vector3 center, float radius, float seconds, Transform caster, EventReference impact)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_TobiramaShockwave").AddComponent<TobiramaShockwaveFx>().Init(
                center, Mathf.Clamp(radius, 2f, 40f), Mathf.Clamp(seconds, 0.2f, 6f), caster, impact);
        }

        /// <summary>Distance to the actual floor below `from`, or -1. Skips triggers, passable
        /// colliders, and player ragdolls.</summary>
        public static float TobiramaFloorDistance(Vector3 from, float reach)
        {
            // The ray starts 0.05 above `from` and is lengthened by the same 0.05. A floor exactly
            // level with `from` is still hit, and reach is still measured from `from`. The `~0`
            // mask tests every layer, and trigger colliders are excluded by the query itself.
            RaycastHit[] hits = Physics.RaycastAll(
                from + Vector3.up * 0.05f, Vector3.down, reach + 0.05f, ~0, QueryTriggerInteraction.Ignore);
            float best = -1f;
            // `RaycastAll` returns hits in no guaranteed order, so the nearest qualifying one is
            // found by scanning all of them.
            foreach (RaycastHit h in hits)
            {
                if (Combat.IsPassable(h.collider, null)) continue;
                if (Combat.IsPlayerRagdoll(h.collider)) continue;
                // Removes the 0.05 start offset. A floor 1.2 below `from` is hit at 1.25 and
                // reported as 1.2.
                float d = h.distance - 0.05f;
                if (best < 0f || d < best) best = d;
            }
            // -1 means no solid, non-ragdoll surface within `reach`.
            return best;
        }

        // === TODOROKI ===
        public static void TodorokiJet(Vector3 from, Vector3 to, float width, Color c, Color core)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_TodorokiJet").AddComponent<TodorokiJetFx>().Init(from, to, width, c, core);
        }

        public static void TodorokiWave(Vector3 center, Vector3 flat, float radius, float half, float spread)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_TodorokiWave").AddComponent<TodorokiWaveFx>().Init(center, flat, radius, half, spread);
        }

        public static void TodorokiSpikes(Vector3 a, Vector3 b, float width, float seconds)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_TodorokiSpikes").AddComponent<TodorokiSpikesFx>().Init(a, b, width, seconds);
        }

        public static void TodorokiIceBlock(Vector3 at, float seconds)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_TodorokiIceBlock").AddComponent<TodorokiIceBlockFx>().Init(at, seconds);
        }

        public static void TodorokiHeat(Vector3 center, float radius, float freeze, EventReference impact)
        {
            // No material check here; the heat component is always spawned and receives the impact
            // sound itself.
            new GameObject("MOD_TodorokiHeat").AddComponent<TodorokiHeatFx>().Init(center, radius, freeze, impact);
        }

        // === TOKOYAMI ===
        public static void TokoyamiLunge(Pawn caster, Vector3 end, EventReference cast, EventReference impact)
        {
            // The cast sound plays at the caster's position before the check, so it is heard even
            // without visuals.
            PlaySound(cast, caster.transform.position);
            if (LineMaterial == null) return;
            new GameObject("MOD_TokoyamiLunge").AddComponent<TokoyamiLungeFx>().Init(caster, end, impact);
        }

        public static void TokoyamiGrab(uint npcId, float seconds, Pawn caster, Vector3 at, EventReference sound)
        {
            PlaySound(sound, at);
            if (LineMaterial == null) return;
            NpcBehaviour npc = HeroUtil.NpcById(npcId);
            // If the NPC id no longer resolves, a null transform is passed and the effect has only
            // `at` to place itself.
            new GameObject("MOD_TokoyamiGrab").AddComponent<TokoyamiGrabFx>().Init(npc != null ? npc.transform : null,
                at, seconds, caster);
        }

        public static void TokoyamiArmor(Pawn p, float seconds, EventReference sound)
        {
            PlaySound(sound, p.transform.position);
            if (LineMaterial == null) return;
            new GameObject("MOD_TokoyamiArmor").AddComponent<TokoyamiArmorFx>().Init(p, seconds);
        }

        public static void TokoyamiWings(Pawn p, float seconds, EventReference sound)
        {
            PlaySound(sound, p.transform.position);
            if (LineMaterial == null) return;
            new GameObject("MOD_TokoyamiWings").AddComponent<TokoyamiWingsFx>().Init(p, seconds);
        }

        public static void TokoyamiAbyss(Pawn p, float seconds, EventReference sound)
        {
            PlaySound(sound, p.transform.position);
            if (LineMaterial == null) return;
            new GameObject("MOD_TokoyamiAbyss").AddComponent<TokoyamiAbyssFx>().Init(p, seconds);
        }

        public static void TokoyamiClaw(Pawn caster, Vector3 at, Vector3 away, EventReference impact)
        {
            PlaySound(impact, at);
            if (LineMaterial == null) return;
            // The caster's abyss effect is told about the lunge before the claw marks spawn. The
            // `away` direction orients the claw, at a fixed size of 1.6.
            TokoyamiAbyssFx.Lunge(caster, at);
            new GameObject("MOD_TokoyamiClaw").AddComponent<TokoyamiClawFx>().Init(at, away, 1.6f);
        }

        // === TOSHIRO ===
        public static void ToshiroDragon(Vector3 from, Vector3 to, float travel)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_ToshiroDragon").AddComponent<ToshiroDragonFx>().Init(from, to, travel);
        }

        public static void ToshiroFreeze(uint npcId, Vector3 at, float seconds)
        {
            if (LineMaterial == null) return;
            // The NPC is looked up through `ToshiroKit.Npc`, and the result goes to `Init`
            // alongside `at`.
            new GameObject("MOD_ToshiroIce").AddComponent<ToshiroIceFx>().Init(ToshiroKit.Npc(npcId), at, seconds);
        }

        public static void ToshiroPillars(uint npcId, Vector3 at, float seconds)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_ToshiroPillars").AddComponent<ToshiroPillarsFx>().Init(ToshiroKit.Npc(npcId), at, seconds);
        }

        public static void ToshiroSnow(Vector3 center, float radius, float seconds)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_ToshiroSnow").AddComponent<ToshiroSnowFx>().Init(center, radius, seconds);
        }

        public static void ToshiroFlower(uint npcId, Vector3 at, float seconds)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_ToshiroFlower").AddComponent<ToshiroFlowerFx>().Init(ToshiroKit.Npc(npcId), at, seconds);
        }

        public static void ToshiroBankai(Pawn pawn, float seconds)
        {
            if (LineMaterial == null || pawn == null) return;
            // Wings are tracked per pawn by `ToshiroWingsFx`. `ToshiroBankaiEnd` stops them and is
            // not gated on the material.
            ToshiroWingsFx.Start(pawn, seconds);
        }

        public static void ToshiroBankaiEnd(Pawn pawn)
        {
            ToshiroWingsFx.Stop(pawn);
        }

        public static void IceShatter(Vector3 at, float size)
        {
            // The particle count grows with size: 20 + 15·size, rounded, gives 35 at size 1 and 28
            // at size 0.5. The third argument is 4 + size. There is no material check at this
            // level.
            ToshiroKit.Burst(at, Mathf.RoundToInt(20f + size * 15f), 4f + size, 0.1f, 0.7f, IceCore, IceBlue, 0.8f, 1.0f);
        }

        // === GOJO ===
        public static void Sparkle(Vector3 at, Color color, float size)
        {
            if (LineMaterial == null) return;
            // Size is clamped to 0.2–5.
            new GameObject("MOD_Sparkle").AddComponent<SparkleFx>().Init(at, color, Mathf.Clamp(size, 0.2f, 5f));
        }

        // === SHARED ===
        public static void Smack(Vector3 at, EventReference sound)
        {
            PlaySound(sound, at);
            // Sound and a fixed 8-unit, 0.15 shake fire before the material check.
            Shake(at, 8f, 0.15f);
            if (LineMaterial == null) return;
            GameObject root = new GameObject("MOD_Smack");
            root.transform.position = at;

            int burstCount = 26;
            int dustCount = 10;
            // The particle system is parented under `root`, so destroying `root` later removes it
            // together with the light.
            ParticleSystem ps = NewParticles(root.transform, "smack", 80, 0.6f);

            for (int i = 0; i < burstCount; i++)
            {
                // Each spark is white or warm yellow with even odds.
                Color color = Random.value < 0.5f ? Color.white : new Color(1f, 0.9f, 0.4f, 1f);
                // Sparks fly in random directions at 2–6.5 units/s. They are small (0.05–0.14) and
                // short-lived (0.15–0.35).
                Emit(ps, at, Random.onUnitSphere * Random.Range(2f, 6.5f),
                    Random.Range(0.05f, 0.14f), Random.Range(0.15f, 0.35f), color);
            }
            for (int i = 0; i < dustCount; i++)
            {
                // Dust starts within 0.2 of the hit, drifts slowly (under 0.8) and uses
                // `DustColor` at half alpha, so it reads as a soft puff behind the sparks.
                Emit(ps, at + Random.insideUnitSphere * 0.2f, Random.insideUnitSphere * 0.8f,
                    Random.Range(0.3f, 0.6f), Random.Range(0.25f, 0.4f), new Color(DustColor.r, DustColor.g, DustColor.b, 0.5f));
            }

            Light flash = AddLight(root, new Color(1f, 0.9f, 0.6f), 4f);
            // Intensity is set explicitly so the fade starts from 4.
            flash.intensity = 4f;
            // `FadeLight` dims the flash over 0.18 s, well before `root` is destroyed at 1.2 s.
            root.AddComponent<FadeLight>().Init(flash, 0.18f);
            Object.Destroy(root, 1.2f);
        }

        // === DISGUISE ===
        public static void Disguise(Pawn pawn, uint targetId, float duration, bool thirdPerson, EventReference sound)
        {
            if (pawn == null) return;
            DisguiseFx.Begin(pawn, targetId, duration, thirdPerson, sound);
        }

        // === GOJO ===
        public static void Duplicated(uint sourceId, uint copyId, Vector3 at, EventReference sound)
        {
            // Both ends default to `at`. If an id is 0 or not spawned on this client, that end
            // stays at `at`, and the beam can collapse to a point.
            Vector3 from = at, to = at;
            NetworkIdentity src, copy;
            if (sourceId != 0 && NetworkClient.spawned.TryGetValue(sourceId, out src) && src != null)
            {
                // The bounds centre is used rather than the transform origin, so the beam meets
                // the visual middle of the object.
                from = Transmute.BoundsOf(src.gameObject).center;
            }
            if (copyId != 0 && NetworkClient.spawned.TryGetValue(copyId, out copy) && copy != null)
            {
                to = Transmute.BoundsOf(copy.gameObject).center;
            }
            // No material check here. `Sparkle` checks on its own, so without the material the
            // sparkles are skipped but the sound still plays.
            Beam(from, to, TransmuteGreen, 0.3f, 0.7f);
            Sparkle(to, TransmuteGreen, 1f);
            Sparkle(from, TransmuteGreen, 0.5f);
            PlaySound(sound, to);
        }

        // === ULQUIORRA ===
        public static void UlquiorraOscuras(Vector3 start, Vector3 end, float charge, float width, EventReference impact)
        {
            // Without the line material the sound is played directly here. Otherwise `impact` is
            // handed to the effect's `Init` instead of being played now.
            if (LineMaterial == null) { PlaySound(impact, end); return; }
            new GameObject("MOD_UlquiorraOscuras").AddComponent<UlquiorraOscurasFx>()
                .Init(start, end, Mathf.Clamp(charge, 0, 3f), Mathf.Clamp(width, 0.3f, 5f), impact);
        }

        public static void UlquiorraBala(Vector3 from, Vector3 to, EventReference impact)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_UlquiorraBala").AddComponent<UlquiorraBalaFx>().Init(from, to, impact);
        }

        public static void UlquiorraSightPath(Vector3 a, Vector3 b, float seconds)
        {
            if (LineMaterial == null) return;
            // Path lifetime is clamped to 0.5–120 seconds; the eye and regen calls below use the
            // same pattern with their own bounds.
            new GameObject("MOD_UlquiorraPath").AddComponent<UlquiorraPathFx>().Init(a, b, Mathf.Clamp(seconds, 0.5f, 120f));
        }

        public static void UlquiorraSightEye(Pawn pawn, float seconds)
        {
            if (LineMaterial == null || pawn == null) return;
            new GameObject("MOD_UlquiorraEye").AddComponent<UlquiorraEyeFx>().Init(pawn, Mathf.Clamp(seconds, 0.5f, 120f));
        }

        public static void UlquiorraRegen(Pawn pawn, float seconds)
        {
            if (LineMaterial == null || pawn == null) return;
            // Regen duration is clamped to 0.3–60 seconds.
            new GameObject("MOD_UlquiorraRegen").AddComponent<UlquiorraStitchFx>().Init(pawn, Mathf.Clamp(seconds, 0.3f, 60f));
        }

        public static void UlquiorraLanza(Pawn caster, Vector3 from, Vector3 to, float hold, float travel, float radius, EventReference impact)
        {
            // Same fallback as `UlquiorraOscuras`: sound only when visuals are unavailable. Travel
            // is clamped to 0.05–6 and radius to 1–15; `hold` is passed unclamped.
            if (LineMaterial == null) { PlaySound(impact, to); return; }
            new GameObject("MOD_UlquiorraLanza").AddComponent<UlquiorraLanzaFx>()
                .Init(caster, from, to, hold, Mathf.Clamp(travel, 0.05f, 6f), Mathf.Clamp(radius, 1f, 15f), impact);
        }

        // === URAHARA Geta Sandals ===
        public static void UraharaNake(Vector3 from, Vector3 to, float travel, float radius, EventReference impact)
        {
            // Travel is clamped to 0.05–5 and radius to 0.5–10. Impact audio is either played here
            // or passed to the effect.
            if (LineMaterial == null) { PlaySound(impact, to); return; }
            new GameObject("MOD_UraharaCrescent").AddComponent<UraharaCrescentFx>()
                .Init(from, to, Mathf.Clamp(travel, 0.05f, 5f), Mathf.Clamp(radius, 0.5f, 10f), impact);
        }

        public static void UraharaShibari(Vector3 from, Vector3 center, float radius, float seconds)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_UraharaNet").AddComponent<UraharaNetFx>()
                .Init(from, center, Mathf.Clamp(radius, 0.5f, 12f), Mathf.Clamp(seconds, 0.5f, 30f));
        }

        public static void UraharaGateUse(Vector3 from, Vector3 to)
        {
            if (LineMaterial == null) return;
            // The two gate rings take the same radii in swapped order, 0.2/1.6 at the origin and
            // 1.6/0.2 at the destination. Both sit 1.1 units up at body height.
            SoulReaperDraw.Ring(from + Vector3.up * 1.1f, Vector3.up, 0.2f, 1.6f, UraharaGateGlow, 0.1f, 0.5f);
            SoulReaperDraw.Ring(to + Vector3.up * 1.1f, Vector3.up, 1.6f, 0.2f, UraharaGateGlow, 0.1f, 0.5f);
            SoulReaperDraw.Burst(to + Vector3.up, UraharaGateGlow, 25, 2.5f, 0.1f, 0.6f);
        }

        public static void UraharaStepOut(Vector3 feet)
        {
            if (LineMaterial == null) return;
            // Unity's capsule primitive is 2 units tall. A Y scale of 0.95 centred 0.95 above
            // `feet` puts its base on the ground, and the second scale widens it slightly.
            SoulReaperDraw.Shape(PrimitiveType.Capsule, feet + Vector3.up * 0.95f, Quaternion.identity, new Vector3(0.6f, 0.95f, 0.6f), new Vector3(0.9f, 1.05f, 0.9f), new Color(UraharaGateGlow.r, UraharaGateGlow.g, UraharaGateGlow.b, 0.45f), 0.6f, 0.2f);
            SoulReaperDraw.Burst(feet + Vector3.up, UraharaGateGlow, 20, 1.5f, 0.12f, 0.6f);
        }

        public static void UraharaBoom(Vector3 at, float radius)
        {
            // The poof happens before the material check, so some visual appears even without line
            // rendering.
            GamePoof(at + Vector3.up, 1.2f);
            if (LineMaterial == null) return;
            // `Mathf.Max(1f, radius)` sets a floor. Radius 0.5 still grows the sphere to scale 2,
            // and radius 3 grows it to 6.
            SoulReaperDraw.Shape(PrimitiveType.Sphere, at + Vector3.up * 0.8f, Quaternion.identity, Vector3.one * 0.4f, Vector3.one * Mathf.Max(1f, radius) * 2f, new Color(1f, 0.55f, 0.25f, 0.6f), 0.35f, 0.1f);
            SoulReaperDraw.Burst(at + Vector3.up * 0.8f, new Color(1f, 0.6f, 0.2f, 1f), 60, 7f, 0.2f, 0.6f, 0.4f, new Color(0.25f, 0.2f, 0.2f, 1f));
            // The ground ring spreads to 1.3 times the radius with the same floor of 1.
            SoulReaperDraw.Ring(at + Vector3.up * 0.1f, Vector3.up, 0.4f, Mathf.Max(1f, radius) * 1.3f, UraharaHot, 0.2f, 0.45f);
            SoulReaperDraw.Shake(at, 16f, 0.45f);
        }

        public static void UraharaAratame(Vector3 feet, float radius)
        {
            if (LineMaterial == null) return;
            // Radius is clamped to 1–40, and every ring, burst and the shake below scale from this
            // clamped value.
            float r = Mathf.Clamp(radius, 1f, 40f);
            // Giant crimson shock ring expanding outward
            SoulReaperDraw.Ring(feet + Vector3.up * 0.08f, Vector3.up, 0.5f, r, UraharaCrimson, 0.3f, 1.4f);
            // Inner white wave front racing ahead
            SoulReaperDraw.Ring(feet + Vector3.up * 0.08f, Vector3.up, r, r * 0.95f, Color.white, 0.1f, 1.6f);
            // Vertical light pillar at the player
            SoulReaperDraw.Shape(PrimitiveType.Cylinder, feet + Vector3.up * 3f, Quaternion.identity, new Vector3(0.3f, 3f, 0.3f), new Vector3(1.8f, 3f, 1.8f), new Color(1f, 0.9f, 0.9f, 0.35f), 1f, 0.3f);
            // Ground-burst shards spewing outward in every direction
            SoulReaperDraw.Burst(feet + Vector3.up, UraharaCrimson, 60, 5f, 0.12f, 1.2f, -0.3f, Color.white);
            // The shake reaches 1.5 times the clamped radius; r = 10 shakes out to 15.
            SoulReaperDraw.Shake(feet, r * 1.5f, 0.25f);
        }


    }
}
