/*
 * Entry points for the spell visual and sound effects, called with positions, directions,
 * durations and network ids. Most of them play any sound first and then return early when
 * LineMaterial is null. After that they either create a GameObject named with the "MOD_" prefix,
 * add an effect component and call its Init, or hand off to a static tracker such as
 * MegumiGeneralFx or NamelessSnakeFx. Those trackers are driven by Begin/Point/End calls that
 * share a cast id, net id or pawn. The Nami effects gate on OnePieceFx.On instead of LineMaterial.
 * The class also holds shared helpers: line layouts, NPC lookup by network id, lazily cached
 * materials, and the NaoyaLastHop map that links successive hops.
 */
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal static partial class Fx
    {
        // ---------------- Megumi ----------------

        public static void MegumiElephantSpray(Spell spell, Vector3 floor, Vector3 dir)
        {
            // When LineMaterial is null the line and particle effects cannot be drawn, so this
            // call does nothing; the same early return guards most effects below.
            if (LineMaterial == null) return;
            MegumiElephantFx.Spray(spell, floor, dir);
        }

        /// <summary>
        /// Emits `drops` particles around `at`, scaled by `size`. Size widens the spawn spread. It
        /// scales speed with a floor of 0.4 and particle size with a floor of 0.5, so size 0.2
        /// still uses multipliers of 0.4 and 0.5. A drops value of zero or less creates the object
        /// but emits nothing.
        /// </summary>
        public static void MegumiSplash(Vector3 at, float size, int drops)
        {
            if (LineMaterial == null) return;
            GameObject go = new GameObject("MOD_MegumiSplash");
            go.transform.position = at;

            ParticleSystem drip = NewParticles(go.transform, "drops", 80, 1.1f);
            for (int i = 0; i < drops; i++)
            {
                Vector3 v = Random.onUnitSphere;
                // Taking the absolute value and adding 0.4 makes every droplet head upward, even
                // one drawn from the lower half of the sphere.
                v.y = Mathf.Abs(v.y) + 0.4f;
                // About 70% of the drops are near-black and the rest are violet, chosen per drop
                // by Random.value.
                Emit(drip, at + Random.insideUnitSphere * 0.15f * size, v * Random.Range(1.5f, 4f) * Mathf.Max(0.4f, size),
                    Random.Range(0.06f, 0.16f) * Mathf.Max(0.5f, size), Random.Range(0.4f, 0.8f),
                    Random.value < 0.7f ? new Color(0.03f, 0.02f, 0.06f, 0.95f) : new Color(0.5f, 0.3f, 0.95f, 0.9f));
            }
            // The holder is destroyed after 1.6 seconds, and its particles go with it.
            Object.Destroy(go, 1.6f);
        }

        public static void MegumiGarden(Vector3 center, float radius, float duration)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_MegumiGarden").AddComponent<MegumiGardenFx>().Init(center, radius, duration);
        }

        public static void MegumiSink(Pawn pawn, Vector3 at, bool sunk, float speed, float remaining)
        {
            // The splash is requested before the null-pawn check, so a sink event still shows a
            // splash where the pawn's object cannot be found. MegumiSplash applies its own
            // LineMaterial gate.
            MegumiSplash(at + Vector3.up * 0.1f, 1f, 22);
            if (pawn == null) return;
            // sunk true starts the sinking effect on the pawn with its speed and remaining time;
            // sunk false ends it.
            if (sunk) MegumiSinkFx.Begin(pawn, speed, remaining);
            else MegumiSinkFx.End(pawn);
        }

        public static void MegumiGardenStrike(Vector3 at, uint npcId, int kind, float side, EventReference sound)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_MegumiShadowBeast").AddComponent<MegumiGardenStrikeFx>().Init(at, npcId, kind, side, sound);
        }

        public static void MegumiRitual(Pawn caster, Vector3 at, float ritual, Vector3 spot)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_MegumiRitual").AddComponent<MegumiRitualFx>().Init(caster, at, ritual, spot);
        }

        public static void MegumiGeneral(uint decoyId, float duration, float rise)
        {
            if (LineMaterial == null) return;
            MegumiGeneralFx.Begin(decoyId, duration, rise);
        }

        public static void MegumiGeneralStrike(uint decoyId, Vector3 at, Vector3 dir, EventReference sound)
        {
            // The sound and camera shake come before the LineMaterial gate, so they still play
            // when the visuals cannot be drawn.
            Smack(at, sound);
            Shake(at, 14f, 0.35f);
            if (LineMaterial == null) return;
            MegumiGeneralFx.Strike(decoyId, at, dir);
            MegumiSplash(at, 1.2f, 20);
        }

        public static void MegumiGeneralState(uint decoyId, Vector3 at, int state, float amount, EventReference blockSound)
        {
            // State 1 plays the revive sound, or the heal sound when no revive sound is set. State
            // 2 plays the block sound at 0.7 volume. Any other state plays no sound but is still
            // passed to MegumiGeneralFx.State.
            if (state == 1) PlayQuiet(GameParts.ReviveSfx.IsNull ? GameParts.HealSfx : GameParts.ReviveSfx, at, 1f);
            else if (state == 2) PlayQuiet(blockSound, at, 0.7f);
            if (LineMaterial == null) return;
            MegumiGeneralFx.State(decoyId, state, amount);
        }

        public static void MegumiGeneralGone(uint decoyId, Vector3 at)
        {
            if (LineMaterial == null) return;
            // If there was no general here to fade out, leave a shadow pool on the ground instead.
            if (!MegumiGeneralFx.Gone(decoyId)) MegumiPool(Combat.GroundBelow(at + Vector3.up * 0.5f, null, 3f), 1.6f, 2.2f);
        }

        // ---------------- Mewtwo ----------------

        public static void MewtwoStrike(Vector3 from, Vector3 origin, Vector3 dir, float length, float speed,
            Transform caster, EventReference impact)
        {
            // Rejects near-zero directions (length below 0.01) before normalizing, since a zero
            // vector has no usable direction for the wave.
            if (LineMaterial == null || dir.sqrMagnitude < 1e-4f) return;
            new GameObject("MOD_MewtwoStrike").AddComponent<MewtwoWaveFx>().Init(from, origin, dir.normalized, length, speed, caster, impact);
        }

        public static void MewtwoConfusionPulse(Vector3 origin, Vector3 flat, float range, float half)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_MewtwoConfusion").AddComponent<MewtwoConePulseFx>().Init(origin, flat, range, half);
        }

        public static void MewtwoConfused(uint npcId, float seconds)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_MewtwoConfused").AddComponent<MewtwoDizzyFx>().Init(npcId, seconds);
        }

        public static void MewtwoLash(Vector3 from, Vector3 to, EventReference sound)
        {
            PlaySound(sound, to);
            if (LineMaterial == null) return;
            new GameObject("MOD_MewtwoLash").AddComponent<MewtwoLashFx>().Init(from, to);
        }

        public static void MewtwoBarrier(Transform target, float seconds)
        {
            if (LineMaterial == null || target == null) return;
            new GameObject("MOD_MewtwoBarrier").AddComponent<MewtwoBubbleFx>().Init(target, seconds);
        }

        public static void MewtwoRecover(Transform target, Vector3 at)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_MewtwoRecover").AddComponent<MewtwoHelixFx>().Init(target, at);
        }

        public static void MewtwoGather(Transform caster, Vector3 at, float windup, EventReference sound)
        {
            PlaySound(sound, at);
            if (LineMaterial == null) return;
            new GameObject("MOD_MewtwoGather").AddComponent<MewtwoGatherFx>().Init(caster, at, windup);
        }

        public static void MewtwoBurst(Vector3 at, float radius, EventReference sound)
        {
            PlaySound(sound, at);
            Shake(at, radius * 2f, 0.9f);
            if (LineMaterial == null) return;
            new GameObject("MOD_MewtwoBurst").AddComponent<MewtwoBurstFx>().Init(at, radius);
        }

        // A flat arc across the aim line that bows forward in the middle and ripples up and down.
        internal static void MewtwoArc(LineRenderer lr, Vector3 center, Vector3 dir, Vector3 side, float width, float bow, float wobble, float phase)
        {
            // Needs at least two positions: with one, the index-to-t mapping divides by zero.
            int n = lr.positionCount;
            for (int i = 0; i < n; i++)
            {
                // Maps index i to t from -1 to 1 across the line. With five points, t is -1, -0.5,
                // 0, 0.5, 1.
                float t = (float)i / (n - 1) * 2f - 1f;
                // The sideways offset spans width, with the ends at ±width/2. The forward bow is
                // bow·(1−t²): the full bow at the centre and zero at both ends, so t=0.5 gives
                // 0.75·bow. The vertical sine term ripples by up to wobble, and advancing phase
                // makes it travel.
                Vector3 p = center + side * (t * width * 0.5f) + dir * (bow * (1f - t * t)) + Vector3.up * (Mathf.Sin(t * 5f + phase) * wobble);
                lr.SetPosition(i, p);
            }
        }

        // ---------------- Mimosa ----------------

        public static void MimosaWhip(Vector3 from, Vector3 to, bool hit, EventReference impact)
        {
            // The impact sound plays only on a hit, but the whip is drawn either way.
            if (hit) PlaySound(impact, to);
            if (LineMaterial == null) return;
            new GameObject("MOD_MimosaWhip").AddComponent<MimosaWhipFx>().Init(from, to);
        }

        public static void MimosaCloak(Pawn pawn, float seconds)
        {
            if (pawn == null || LineMaterial == null) return;
            // The duration is clamped to 0.5–120 seconds, so a zero or huge value still gives a
            // visible but bounded cloak.
            new GameObject("MOD_MimosaCloak").AddComponent<MimosaCloakFx>().Init(pawn, Mathf.Clamp(seconds, 0.5f, 120f));
        }

        public static void MimosaSanctuary(Vector3 at, float radius, float seconds)
        {
            if (LineMaterial == null) return;
            // The radius is clamped to 1–30 and the duration to 1–120 seconds before the garden is
            // built.
            new GameObject("MOD_MimosaGarden").AddComponent<MimosaGardenFx>().Init(at,
                Mathf.Clamp(radius, 1f, 30f), Mathf.Clamp(seconds, 1f, 120f));
        }

        // ---------------- Minato ----------------

        public static float MinatoLightness => Cfg.MinatoRasenganLightness == null ? .4f : Mathf.Clamp01(Cfg.MinatoRasenganLightness.Value);

        public static void MinatoMarked(Vector3 at)
        {
            // No LineMaterial gate here; the sparkle is placed 0.2 above the mark.
            Sparkle(at + Vector3.up * .2f, MinatoGold, .7f);
        }

        public static void MinatoFlashImpact(Vector3 floor, float radius, EventReference impact)
        {
            // The radius is clamped to 1–30 before use. The rasengan size is 0.4·r clamped to
            // 1.2–4, so r=1 gives 1.2, r=5 gives 2 and r=20 gives 4.
            float r = Mathf.Clamp(radius, 1f, 30f);
            // A very short drop from 0.9 to 0.3 above the floor with a travel time of 0.06 makes
            // the sphere hit almost at once. It is tinted by the configured Minato lightness.
            Fx.Rasengan(floor + Vector3.up * .9f, floor + Vector3.up * .3f, .06f,
                Mathf.Clamp(r * .4f, 1.2f, 4f), impact, MinatoLightness);
            Earthquake(floor, r);
            PlaySound(GameParts.ExplosionSfx, floor);
        }

        // ---------------- Nameless ----------------

        public static void NamelessShatter(Vector3 at, uint targetId, int index, EventReference impact)
        {
            // Only every fourth index (0, 4, 8, …) plays the impact sound, so a volley of shatters
            // does not stack its sounds; every index still gets a visual.
            if (index % 4 == 0) PlaySound(impact, at);
            if (LineMaterial == null) return;
            new GameObject("MOD_NamelessShatter").AddComponent<NamelessShatterFx>().Init(at, targetId);
        }

        public static void NamelessNaginiStart(Pawn caster, int castId, float speed, float seconds, Vector3 head)
        {
            // The Nagini calls are plain forwarders to NamelessSnakeFx, which pairs Begin, Point,
            // Bite and End by castId.
            NamelessSnakeFx.Begin(caster, castId, speed, seconds, head);
        }

        public static void NamelessNaginiPoint(int castId, int index, int count, int version, Vector3 p)
        {
            // index, count and version are passed through unchanged so NamelessSnakeFx can place
            // point p within the snake's path for this cast.
            NamelessSnakeFx.Point(castId, index, count, version, p);
        }

        public static void NamelessNaginiBite(int castId, Vector3 at, EventReference impact)
        {
            PlaySound(impact, at);
            NamelessSnakeFx.Bite(castId, at);
        }

        public static void NamelessNaginiEnd(int castId, Vector3 at)
        {
            NamelessSnakeFx.End(castId);
        }

        public static void NamelessImperioBegin(Pawn caster, uint npcId, float seconds, int castId)
        {
            // The Imperio effect is started and stopped by castId through NamelessImperioFx.
            NamelessImperioFx.Begin(caster, npcId, seconds, castId);
        }

        public static void NamelessImperioEnd(int castId, Vector3 at)
        {
            NamelessImperioFx.End(castId);
        }

        public static void NamelessHorcrux(int castId, uint pawnId, Vector3 at, EventReference sound)
        {
            PlaySound(sound, at);
            // The locket effect is keyed by castId and is ended by either NamelessHorcruxSaved or
            // NamelessHorcruxEnd.
            NamelessLocketFx.Begin(castId, at);
        }

        public static void NamelessHorcruxSaved(int castId, Vector3 deathAt, Vector3 locket, EventReference sound)
        {
            // The save sound plays at the locket, and the locket effect is ended before the
            // LineMaterial gate, so it is cleared even when the sparkles cannot be drawn.
            PlaySound(sound, locket);
            NamelessLocketFx.End(castId);
            if (LineMaterial == null) return;
            // One sparkle marks the death spot and a larger one marks the locket, both one unit
            // above ground.
            Sparkle(deathAt + Vector3.up, NamelessGem, 1.2f);
            Sparkle(locket + Vector3.up, NamelessGold, 1.6f);
        }

        public static void NamelessHorcruxEnd(int castId)
        {
            NamelessLocketFx.End(castId);
        }

        public static void NamelessCrucio(Pawn caster, uint npcId, float seconds, int castId, EventReference impact)
        {
            // Unlike the other Nameless forwarders, Crucio needs a caster and LineMaterial before
            // starting.
            if (caster == null || LineMaterial == null) return;
            NamelessCrucioFx.Begin(caster, npcId, seconds, castId, impact);
        }

        public static void NamelessCrucioEnd(int castId)
        {
            NamelessCrucioFx.End(castId);
        }

        // Resolves a network id to its NPC, or null when nothing with that id is spawned here.
        internal static NpcBehaviour NpcById(uint id)
        {
            // Id 0 is treated as "no NPC". A missing entry in this client's spawned table, or a
            // null identity, also yields null. An object without an NpcBehaviour returns null from
            // GetComponent.
            if (id == 0 || !NetworkClient.spawned.TryGetValue(id, out NetworkIdentity ni) || ni == null) return null;
            return ni.GetComponent<NpcBehaviour>();
        }

        // ---------------- Nami ----------------

        public static void NamiThunder(OnePieceSpell spell, Vector3 floor, float height, float delay, float radius)
        {
            // Nami effects depend on OnePieceFx.On instead of LineMaterial.
            if (!OnePieceFx.On) return;
            new GameObject("MOD_NamiThunder").AddComponent<NamiThunderFx>().Init(spell, floor, height, delay, radius);
        }

        public static void NamiRain(Vector3 floor, float radius, float seconds, float height)
        {
            if (!OnePieceFx.On) return;
            // The rain cloud is drawn at 75% of the puddle radius and tinted grey. The full radius
            // is passed as the last argument, and the puddle below uses the same floor, radius and
            // duration.
            OnePieceCloudFx.Make(floor, null, height, radius * 0.75f, seconds,
                new Color(0.6f, 0.64f, 0.72f, 0.8f), new Color(0.3f, 0.33f, 0.4f, 0.9f), radius);
            new GameObject("MOD_NamiPuddle").AddComponent<NamiPuddleFx>().Init(floor, radius, seconds);
        }

        public static void NamiMirageShimmer(Vector3 at, bool vanish)
        {
            if (!OnePieceFx.On) return;
            new GameObject("MOD_NamiShimmer").AddComponent<NamiShimmerFx>().Init(at, vanish);
        }

        public static void NamiCompass(Pawn pawn, Vector3 point, float seconds)
        {
            if (!OnePieceFx.On || pawn == null) return;
            // Points the compass effect of this pawn at `point` for the given number of seconds.
            NamiCompassFx.Point(pawn, point, seconds);
        }

        public static void NamiZeusCloud(Pawn pawn, float seconds)
        {
            if (!OnePieceFx.On || pawn == null) return;
            // Starts the pawn's Zeus clouds, which NamiZeusZap later asks for a bolt origin.
            NamiZeusClouds.Start(pawn, seconds);
        }

        public static void NamiZeusZap(Pawn pawn, Vector3 target)
        {
            if (!OnePieceFx.On) return;
            // The bolt starts at the position NamiZeusClouds.Where gives for this pawn, which is
            // handed a spot 4 units above the target. Zap then draws from there down to the
            // target.
            Vector3 head = NamiZeusClouds.Where(pawn, target + Vector3.up * 4f);
            Zap(head, target);
            OnePieceFx.Burst(target, 1.2f, NamiBolt, NamiBoltGlow, 18);
        }

        // ---------------- Naoya ----------------

        public static void NaoyaHop(Pawn caster, Vector3 at, int index, int count)
        {
            // LineMaterial and a caster are required; the caster's netId keys the hop history
            // shared across calls.
            if (LineMaterial == null || caster == null) return;
            uint id = caster.netId;
            // Links this hop to the previous one with a streak only if it is not the first hop and
            // the previous hop was under 0.5 seconds ago, so stale entries from an older dash are
            // not joined.
            if (index > 0 && NaoyaLastHop.TryGetValue(id, out var last) && Time.time - last.Value < .5f) NaoyaStreak(last.Key, at, .25f);
            // Records this hop's position and time, replacing any earlier entry for the caster.
            NaoyaLastHop[id] = new KeyValuePair<Vector3, float>(at, Time.time);
            // Afterimages appear on even indices and always on the final hop, which is also more
            // opaque (0.5 vs 0.38). With count 5 that is hops 0, 2 and 4; with count 4 it is hops
            // 0, 2 and 3.
            if (index % 2 == 0 || index == count - 1) Afterimage(caster.transform, at, NaoyaCream, index == count - 1 ? .5f : .38f, .55f, Vector3.zero);
        }

        public static void NaoyaZip(Pawn caster, Vector3 from, Vector3 to)
        {
            if (LineMaterial == null || caster == null) return;
            // Leaves an afterimage at the start of the zip, then a streak to the end point.
            Afterimage(caster.transform, from, NaoyaCream, .45f, .5f, Vector3.zero);
            NaoyaStreak(from, to, .3f);
        }

        public static void NaoyaStreak(Vector3 from, Vector3 to, float life)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_NaoyaStreak").AddComponent<NaoyaStreakFx>().Init(from, to, life);
        }

        public static void NaoyaFrame(uint npcId, float seconds, bool shatter, EventReference sound)
        {
            if (LineMaterial == null) return;
            // The frame is attached only when the NPC is spawned on this client. The duration is
            // clamped to 0.05–60 seconds.
            if (!NetworkClient.spawned.TryGetValue(npcId, out var ni) || ni == null) return;
            new GameObject("MOD_NaoyaFrame").AddComponent<NaoyaFrameFx>().Init(ni.transform, Mathf.Clamp(seconds, .05f, 60f), shatter, sound);
        }

        public static void NaoyaStab(Pawn caster, Vector3 start, Vector3 spot, uint targetId, float strikeAt, float backAt, EventReference impact)
        {
            if (LineMaterial == null) return;
            Transform enemy = null;
            // The enemy transform stays null when the target id is not spawned here, and the stab
            // effect is still created without it.
            if (NetworkClient.spawned.TryGetValue(targetId, out var ni) && ni != null) enemy = ni.transform;
            new GameObject("MOD_NaoyaStab").AddComponent<NaoyaStabFx>().Init(caster, start, spot, enemy, strikeAt, backAt, impact);
        }

        public static Vector3 NaoyaCenter(Transform t)
        {
            // Returns zero for a null transform. NPCs use their own CenterPosition; anything else
            // uses the centre of its bounds from Transmute.BoundsOf.
            if (t == null) return Vector3.zero;
            NpcBehaviour b = t.GetComponent<NpcBehaviour>();
            if (b != null) return b.CenterPosition;
            return Transmute.BoundsOf(t.gameObject).center;
        }

        /// <summary>
        /// The shorter overload uses a lightening of 0.
        /// </summary>
        public static void Rasengan(Vector3 from, Vector3 to, float travel, float radius, EventReference impact) =>
            Rasengan(from, to, travel, radius, impact, 0f);

        public static void Rasengan(Vector3 from, Vector3 to, float travel, float radius, EventReference impact, float lighten)
        {
            if (LineMaterial == null) return;
            // The travel time is clamped to 0.05–10 so the projectile neither arrives instantly
            // nor hangs indefinitely.
            new GameObject("MOD_Rasengan").AddComponent<RasenganFx>().Init(from, to, Mathf.Clamp(travel, .05f, 10f), radius, impact, lighten);
        }

        public static void Poof(Vector3 at, EventReference sound = default)
        {
            // When the game's own poof effect can be played, only the sound is added; the custom
            // smoke below is the fallback.
            if (GamePoof(at, .5f)) { PlaySound(sound, at); return; }
            if (LineMaterial == null) return;
            GameObject go = new GameObject("MOD_Poof");
            go.transform.position = at;
            ParticleSystem ps = NewParticles(go.transform, "smoke", 80, -.08f);
            var growth = ps.sizeOverLifetime;
            growth.enabled = true;
            // Each puff grows over its lifetime from 0.6 to 1.5 times its start size.
            growth.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, .6f, 1f, 1.5f));
            // 34 puffs spawn between 0.2 and 1.6 units up. Their horizontal spread comes from
            // onUnitSphere, and their vertical motion is kept upward and reduced to 80%.
            for (int i = 0; i < 34; i++)
            {
                Vector3 v = Random.onUnitSphere;
                v.y = Mathf.Abs(v.y) * .8f;
                // Each puff's colour is the smoke colour blended up to 60% toward white, for
                // uneven shading.
                Emit(ps, at + Vector3.up * Random.Range(.2f, 1.6f), v * Random.Range(1f, 2.8f),
                    Random.Range(.35f, .8f), Random.Range(.5f, .9f),
                    Color.Lerp(SmokeColor, Color.white, Random.value * .6f));
            }
            PlaySound(sound, at);
            // The smoke object is destroyed after 2 seconds.
            Object.Destroy(go, 2f);
        }

        public static void YellowFlash(Vector3 from, Vector3 to)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_YellowFlash").AddComponent<YellowFlashFx>().Init(from, to);
        }

        public static void Reaper(Transform caster, uint npcNetId, Vector3 targetPos, float killAt, EventReference impact)
        {
            if (LineMaterial == null || caster == null) return;
            new GameObject("MOD_Reaper").AddComponent<ReaperFx>().Init(caster, npcNetId, targetPos, killAt, impact);
        }
        public static Material Tinted(Color c)
        {
            // Each call makes a new copy of LineMaterial, so the caller owns the result.
            // HideAndDontSave keeps it out of the hierarchy and out of saved scenes.
            Material m = new Material(LineMaterial) { hideFlags = HideFlags.HideAndDontSave };
            SetColor(m, c);
            return m;
        }
        /// <summary>
        /// These materials are built on first use and cached in their fields. Unity's null check
        /// also treats a destroyed material as null, so it would be rebuilt.
        /// </summary>
        public static Material GoldSolid => goldMaterial != null ? goldMaterial : (goldMaterial = Solid(Gold, .55f));
        public static Material GoldDarkSolid => goldDarkMaterial != null ? goldDarkMaterial : (goldDarkMaterial = Solid(new Color(.78f, .50f, .12f, 1f), .30f));
        public static Material GoldBrightSolid => goldBrightMaterial != null ? goldBrightMaterial : (goldBrightMaterial = Solid(new Color(1f, .92f, .6f, 1f), 1.1f));
        public static Material GumSolid => gumMaterial != null ? gumMaterial : (gumMaterial = Solid(GumPink, .45f));

        public static void BungeeGum(Spell spell, Transform caster, Vector3 point, Transform target, float maxTime)
        {
            if (LineMaterial == null || caster == null) return;
            new GameObject("MOD_BungeeGum").AddComponent<BungeeGumFx>().Init(spell, caster, point, target, maxTime);
        }

        public static void BungeeSplat(Vector3 at, EventReference impact)
        {
            if (LineMaterial == null) return;
            GameObject go = new GameObject("MOD_BungeeSplat");
            go.transform.position = at;
            ParticleSystem ps = NewParticles(go.transform, "splat", 60, .8f);
            // 26 blobs burst in all directions at 2–5 speed, about three quarters pink and the
            // rest white.
            for (int i = 0; i < 26; i++)
                Emit(ps, at, Random.onUnitSphere * Random.Range(2f, 5f), Random.Range(.08f, .2f),
                    Random.Range(.3f, .6f), Random.value < .75f ? GumPink : Color.white);
            PlaySound(impact, at);
            Shake(at, 8f, .2f);
            Object.Destroy(go, 1.5f);
        }

        public static void Godspeed(Spell spell, Transform caster, float duration, EventReference zap)
        {
            if (LineMaterial == null || caster == null) return;
            GodspeedFx.Begin(spell, caster, duration, zap);
        }

        public static void SpiritualMessage(Pawn caster, Vector3[] route, float duration)
        {
            // A route needs at least two points for the messengers to travel between.
            if (LineMaterial == null || route == null || route.Length < 2) return;
            new GameObject("MOD_SpiritualMessage").AddComponent<MessengersFx>().Init(caster, route, duration);
        }

        public static void Guanyin(Vector3 floor, float yaw, float height, float duration, EventReference sound)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_Guanyin").AddComponent<GuanyinFx>().Init(floor, yaw, height, duration, sound, false);
        }

        public static void GuanyinPalm(Vector3 point, Vector3 from, float fall, float radius, EventReference impact)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_GuanyinPalm").AddComponent<GuanyinPalmFx>().Init(point, from, fall, radius, impact, false);
            // Besides the palm itself, an arm of the Guanyin figure is pulsed through GuanyinFx.
            GuanyinFx.PulseAnArm();
        }

        // True for a mod-owned object or a camera anywhere on the path up to root.
        public static bool IsEffectOrCamera(Transform t, Transform root)
        {
            // Walks from t up through its parents and stops before root, so root itself is never
            // tested. A null root walks to the top of the hierarchy.
            for (Transform w = t; w != null && w != root; w = w.parent)
            {
                // Names are matched by ordinal prefix "MOD_" or "JJK_"; every object made by this
                // class carries the "MOD_" prefix.
                if (w.name.StartsWith("MOD_", System.StringComparison.Ordinal) || w.name.StartsWith("JJK_", System.StringComparison.Ordinal)) return true;
                if (w.GetComponent<Camera>() != null) return true;
            }
            return false;
        }

        public static void Circle(LineRenderer lr, Vector3 center, Vector3 axisA, Vector3 axisB, float radius)
        {
            int n = lr.positionCount;
            for (int i = 0; i < n; i++)
            {
                // The angle steps by i/n of a full turn, so no point repeats the first; n=4 gives
                // 0°, 90°, 180° and 270°. The axes scale the radius directly, so axes that are not
                // unit length or not perpendicular give an ellipse.
                float a = (float)i / n * Mathf.PI * 2f;
                lr.SetPosition(i, center + (axisA * Mathf.Cos(a) + axisB * Mathf.Sin(a)) * radius);
            }
        }

        // ---------------- Obito ----------------

        public static void ObitoKamui(Pawn pawn, float seconds, bool walkThrough, EventReference sound)
        {
            // The Kamui effect is started by pawn and ended by pawnId through ObitoKamuiFx, with
            // no LineMaterial gate at this level.
            ObitoKamuiFx.Begin(pawn, seconds, walkThrough, sound);
        }
        public static void ObitoKamuiEnd(uint pawnId, EventReference sound)
        {
            ObitoKamuiFx.End(pawnId, sound);
        }

        public static void ObitoWarp(Vector3 from, Vector3 to, EventReference sound)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_ObitoWarp").AddComponent<ObitoWarpFx>().Init(from, to, sound);
        }

        public static void ObitoIzanagi(Pawn pawn, float seconds, EventReference sound)
        {
            // The Izanagi effect runs as Begin, then optionally Saved (death spot and return
            // spot), then End, all keyed to the pawn.
            ObitoIzanagiFx.Begin(pawn, seconds, sound);
        }
        public static void ObitoIzanagiSaved(uint pawnId, Vector3 deathAt, Vector3 backTo, EventReference sound)
        {
            ObitoIzanagiFx.Saved(pawnId, deathAt, backTo, sound);
        }
        public static void ObitoIzanagiEnd(uint pawnId)
        {
            ObitoIzanagiFx.End(pawnId);
        }

        public static void ObitoTenTails(Pawn pawn, float seconds, int orbs, bool whiteHair, EventReference sound)
        {
            // The Ten-Tails effect starts with the orb count. Fire passes the number of orbs left,
            // and Block and End are keyed by pawnId.
            ObitoTenTailsFx.Begin(pawn, seconds, orbs, whiteHair, sound);
        }
        public static void ObitoTenTailsFire(uint pawnId, Vector3 target, float travel, int left, EventReference sound)
        {
            ObitoTenTailsFx.Fire(pawnId, target, travel, left, sound);
        }
        public static void ObitoTenTailsBlock(uint pawnId, Vector3 at)
        {
            ObitoTenTailsFx.Block(pawnId, at);
        }
        public static void ObitoTenTailsEnd(uint pawnId)
        {
            ObitoTenTailsFx.End(pawnId);
        }

        /// <summary>
        /// Uses the pawn's world Y scale clamped to 0.2–3, so shrunk or enlarged pawns get matching
        /// effects; a null pawn counts as scale 1.
        /// </summary>
        internal static float ObitoScale(Pawn pawn) => pawn == null ? 1f : Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f);
    }
}
