/*
 * Spawns the client-side visuals and sounds for a range of hero abilities. Each entry point either
 * draws short-lived primitives through helper drawers (HeroDraw, SoulReaperDraw, OnePieceFx) or
 * creates a named GameObject, adds an effect component to it and calls Init. Most methods play
 * their sound first and then return when LineMaterial is null, so audio can still play without the
 * line material. The Usopp methods check OnePieceFx.On instead. Many callers clamp their numbers
 * before passing them on. Some effects are started by one call and stopped by a matching call
 * keyed by network id or pawn: UryuLetztEnd, YamatoPrisonEnd, YamatoCloneGone, ZetsuMayflyRise and
 * ZetsuMimicryEnd.
 */
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal static partial class Fx
    {
        public static void UraharaReform(Vector3 at, int kind)
        {
            // Without the line material this method spawns nothing, and it plays no sound at all.
            if (LineMaterial == null) return;
            // kind selects the ring colour: 1 gives crimson, 0 gives the gate glow, and any other
            // value falls back to a fixed warm gold.
            Color ring = kind == 1 ? UraharaCrimson : kind == 0 ? UraharaGateGlow : new Color(1f, 0.85f, 0.4f, 1f);
            // Only kind 0 is lifted one unit, so an effect at (2,0,5) appears at (2,1,5); other
            // kinds spawn exactly at the given point.
            new GameObject("MOD_UraharaReform").AddComponent<UraharaReformFx>().Init(at + (kind == 0 ? Vector3.up : Vector3.zero), ring);
        }

        // ---- Uraraka ----

        public static void UrarakaMeteor(Vector3 center, float radius, float seconds, int seed, int rocks, float height, EventReference impact)
        {
            if (LineMaterial == null) return;
            // Every argument, including seed and the impact sound, is forwarded unclamped; no
            // sound is played at this level.
            new GameObject("MOD_UrarakaMeteor").AddComponent<UrarakaMeteorFx>().Init(center, radius, seconds, seed, rocks, height, impact);
        }

        public static void UrarakaFloatMark(uint npcId, float seconds, Pawn caster, Vector3 at, EventReference sound)
        {
            // The sound plays before the material check, so it is heard even when no visuals are
            // drawn.
            PlaySound(sound, at);
            if (LineMaterial == null) return;
            // The NPC is looked up by network id and may be null; the glow is then skipped while
            // the touch and bolt still draw.
            NpcBehaviour npc = HeroUtil.NpcById(npcId);
            // Reuses the touch burst with an empty EventReference so the mark does not play a
            // second sound.
            UrarakaTouch(at, new EventReference());
            // The glow lasts as long as the mark and uses a fixed size of 1.2.
            if (npc != null) UrarakaWeightlessGlow(npc.transform, seconds, 1.2f);
            // A thin pink bolt links the caster's hand (the false argument picks the hand as
            // Bones.Hand defines it) to the mark point.
            if (caster != null) HeroDraw.Bolt(Bones.Hand(caster, false), at, UrarakaPink, 0.03f, 0.25f, 0.08f);
        }

        public static void UrarakaCrash(Vector3 at, float radius, EventReference sound)
        {
            PlaySound(sound, at);
            if (LineMaterial == null) return;
            // The dust ring expands from 0.3 to 1.6 times the crash radius, so a radius of 2 ends
            // at 3.2.
            HeroDraw.Ring(at + Vector3.up * 0.05f, Vector3.up, 0.3f, radius * 1.6f, new Color(0.7f, 0.62f, 0.55f, 1f), 0.25f, 0.5f);
            HeroDraw.Burst(at + Vector3.up * 0.2f, new Color(0.62f, 0.56f, 0.5f, 0.8f), 24, 3.5f, 0.22f, 0.7f, 2f);
            // The shake is centred on the crash point and is skipped along with the visuals when
            // the material is missing.
            Shake(at, 10f, 0.25f);
        }

        public static void UrarakaTouch(Vector3 at, EventReference sound)
        {
            PlaySound(sound, at);
            if (LineMaterial == null) return;
            HeroDraw.Burst(at, UrarakaPink, 16, 1.6f, 0.09f, 0.6f, -0.6f, UrarakaPale);
            HeroDraw.Ring(at, Vector3.up, 0.1f, 0.8f, UrarakaPink, 0.05f, 0.45f);
        }

        public static void UrarakaWeightlessGlow(Transform target, float seconds, float size)
        {
            // A null target is rejected because the glow is created to follow that transform.
            if (LineMaterial == null || target == null) return;
            new GameObject("MOD_UrarakaGlow").AddComponent<UrarakaGlowFx>().Init(target, seconds, size);
        }

        public static void UrarakaField(Vector3 center, float radius, float seconds, EventReference sound)
        {
            PlaySound(sound, center);
            if (LineMaterial == null) return;
            new GameObject("MOD_UrarakaField").AddComponent<UrarakaFieldFx>().Init(center, radius, seconds);
        }

        public static void UryuRegen(Vector3 center, float radius, float seconds, int count, int seed, EventReference impact)
        {
            PlaySound(impact, center);
            if (LineMaterial == null) return;
            // Inputs are clamped before Init: radius 0.5–15, seconds 0.1–8, count 1–60, so a count
            // of 100 becomes 60.
            new GameObject("MOD_UryuRegen").AddComponent<UryuRegenFx>().Init(center, Mathf.Clamp(radius, 0.5f, 15f), Mathf.Clamp(seconds, 0.1f, 8f), Mathf.Clamp(count, 1, 60), seed);
        }

        public static void UryuSeele(Vector3 from, Vector3 to, float travel)
        {
            if (LineMaterial == null) return;
            // Travel time is clamped to 0.02–5 seconds, so it never reaches zero.
            new GameObject("MOD_UryuSeele").AddComponent<UryuSeeleFx>().Init(from, to, Mathf.Clamp(travel, 0.02f, 5f));
        }

        public static void UryuSeeleBoom(Vector3 at, float radius, EventReference impact)
        {
            PlaySound(impact, at);
            // UryuSeeleFx.Explode is called before the material check, so it runs even when no new
            // visuals are spawned.
            UryuSeeleFx.Explode(at);
            if (LineMaterial == null) return;
            // Only the burst uses the clamped radius of 0.5–12; the shards below receive the raw
            // radius.
            OrihimeBurstFx.Spawn(at, Mathf.Clamp(radius, 0.5f, 12f), Color.white, UryuBlue, 0.7f);
            new GameObject("MOD_UryuShards").AddComponent<UryuShardsFx>().Init(at, radius);
        }

        public static void UryuHiren(Pawn pawn, float seconds)
        {
            if (LineMaterial == null || pawn == null) return;
            // Duration is clamped to 0.5–120 seconds.
            new GameObject("MOD_UryuHiren").AddComponent<UryuHirenFx>().Init(pawn, Mathf.Clamp(seconds, 0.5f, 120f));
        }

        public static void UryuSense(Pawn caster, Vector3 at, float radius, float seconds)
        {
            // Enemy reveals and threads run only on the casting player's own client; every client
            // still draws the pulse below.
            if (caster != null && caster.isLocalPlayer)
            {
                // The search radius is clamped to 1–100, the same range the pulse uses.
                foreach (NpcBehaviour npc in Combat.FindEnemies(at, Mathf.Clamp(radius, 1f, 100f)))
                {
                    if (npc == null) continue;
                    // The reveal runs even without the line material; its duration is clamped to
                    // 0.5–60 seconds.
                    SaiRevealFx.Reveal(npc.netId, Mathf.Clamp(seconds, 0.5f, 60f), UryuLight);
                    // One thread effect is created for each enemy found, linking the caster to
                    // that NPC's transform.
                    if (LineMaterial != null) new GameObject("MOD_UryuThread").AddComponent<UryuThreadFx>().Init(caster, npc.transform);
                }
            }
            if (LineMaterial == null) return;
            new GameObject("MOD_UryuSensePulse").AddComponent<UryuSensePulseFx>().Init(at, Mathf.Clamp(radius, 1f, 100f));
        }

        public static void UryuLetztWings(Pawn pawn, float seconds)
        {
            // !pawn uses Unity's object truth test, so a destroyed pawn is rejected as well as a
            // null one.
            if (LineMaterial == null || !pawn) return;
            // Duration is clamped to 1–120 seconds before the wings begin.
            UryuWingsFx.Begin(pawn, Mathf.Clamp(seconds, 1f, 120f));
        }

        public static void UryuLetztVolley(Vector3 from, Vector3 to, int arrows)
        {
            if (LineMaterial == null) return;
            // The arrow count is clamped to 1–12.
            new GameObject("MOD_UryuVolley").AddComponent<UryuVolleyFx>().Init(from, to, Mathf.Clamp(arrows, 1, 12));
        }

        /// <summary>
        /// Stops the wings by caster network id. It has no material check, so it runs even when
        /// Begin was skipped.
        /// </summary>
        public static void UryuLetztEnd(uint casterId) => UryuWingsFx.End(casterId);

        // ---- Usopp ----

        public static void UsoppPellet(OnePieceSpell spell, Vector3 from, Vector3 to, float travel, UsoppPelletKind kind, float radius)
        {
            // The Usopp effects are gated on OnePieceFx.On instead of the line material.
            if (!OnePieceFx.On) return;
            // travel and radius are passed through unclamped.
            new GameObject("MOD_UsoppPellet").AddComponent<UsoppPelletFx>().Init(spell, from, to, travel, kind, radius);
        }

        public static void UsoppTabascoFlail(NpcBehaviour npc, Vector3 at, float seconds)
        {
            if (!OnePieceFx.On) return;
            // A fixed 22-particle orange-to-red burst marks the hit point whether or not an NPC is
            // given.
            OnePieceFx.Burst(at, 1f, new Color(1f, 0.35f, 0.1f, 1f), new Color(0.9f, 0.05f, 0.05f, 1f), 22);
            if (npc != null)
            {
                // Two cling layers are attached to the NPC for the same duration: a hot orange
                // layer, then a pale translucent grey layer with different counts and sizes.
                OnePieceClingFx.On(npc.transform, seconds, new Color(1f, 0.25f, 0.08f, 1f), new Color(1f, 0.6f, 0.2f, 1f), 30f, 1.4f, 0.12f);
                OnePieceClingFx.On(npc.transform, seconds, new Color(0.95f, 0.95f, 0.95f, 0.6f), new Color(0.8f, 0.8f, 0.8f, 0.4f), 12f, 2f, 0.35f);
            }
        }

        public static void UsoppSmoke(Vector3 center, float radius, float seconds)
        {
            if (!OnePieceFx.On) return;
            new GameObject("MOD_UsoppSmokeFx").AddComponent<UsoppSmokeFx>().Init(center, radius, seconds);
        }

        public static void UsoppGodShot(Vector3 from, Vector3 to)
        {
            if (!OnePieceFx.On) return;
            new GameObject("MOD_UsoppGodShot").AddComponent<UsoppGodShotFx>().Init(from, to);
        }

        public static void VenusaurSolarCharge(Transform caster, Spell spell, float seconds)
        {
            // Charging follows the caster transform, so a null caster is rejected.
            if (LineMaterial == null || caster == null) return;
            new GameObject("MOD_VenusaurSolarCharge").AddComponent<VenusaurSolarChargeFx>().Init(caster, spell, seconds);
        }

        public static void VenusaurSolarFire(Vector3 from, Vector3 to, float width, EventReference impact)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_VenusaurSolarBeam").AddComponent<VenusaurSolarBeamFx>().Init(from, to, width);
            // Unlike most methods here, the impact sound comes after the material check, so a
            // missing material also silences it.
            PlaySound(impact, to);
        }

        public static void VenusaurSleep(Vector3 from, Vector3 at, float radius)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_VenusaurSpores").AddComponent<VenusaurSporeFx>().Init(from, at, radius);
        }

        public static void VenusaurLeech(Vector3 from, uint npcId, uint casterId, float seconds)
        {
            if (LineMaterial == null) return;
            // Only ids are passed; the leech effect resolves the NPC and caster itself.
            new GameObject("MOD_VenusaurLeech").AddComponent<VenusaurLeechFx>().Init(from, npcId, casterId, seconds);
        }

        public static void VenusaurVine(Vector3 from, Vector3 to, uint casterId, bool pullSelf, float travel)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_VenusaurVine").AddComponent<VenusaurVineFx>().Init(from, to, casterId, pullSelf, travel);
        }

        public static void VenusaurFrenzy(Vector3 from, Vector3 to, float width, float hold)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_VenusaurFrenzy").AddComponent<VenusaurFrenzyFx>().Init(from, to, width, hold);
        }

        public static void YamatoPrison(Vector3 center, uint npcId, float hold, float radius, float height, EventReference sound)
        {
            // When Extend returns true, the prison already tracked for this NPC accepts the new
            // hold, and the method stops before shaking or spawning a second prison.
            if (YamatoPrisonFx.Extend(npcId, hold)) return;
            // The shake happens even when the line material is missing.
            Shake(center, 12f, 0.25f);
            if (LineMaterial == null) return;
            new GameObject("MOD_YamatoPrison").AddComponent<YamatoPrisonFx>().Init(center, npcId, hold, radius, height, sound);
        }

        public static void YamatoPrisonEnd(uint npcId) => YamatoPrisonFx.End(npcId);

        public static void YamatoTree(Vector3 feet, float size, float delay, EventReference sound)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_YamatoTree").AddComponent<YamatoTreeFx>().Init(feet, size, delay, sound);
        }

        public static void YamatoSprout(Vector3 at, float riseAt)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_YamatoSprout").AddComponent<YamatoSproutFx>().Init(at, riseAt);
        }

        public static void YamatoWoodClone(uint decoyId, float duration, float rise)
        {
            // There is no material check, so the clone effect is always created for the decoy.
            new GameObject("MOD_YamatoWoodClone").AddComponent<YamatoWoodCloneFx>().Init(decoyId, duration, rise);
        }

        public static void YamatoCloneGone(uint decoyId, Vector3 at)
        {
            // The decoy is forgotten first, then splinters are drawn at chest height (0.9 up) and
            // a silent poof plays at its feet.
            YamatoWoodCloneFx.Forget(decoyId);
            YamatoSplinters(at + Vector3.up * 0.9f, Vector3.up, 22, 1.2f);
            Poof(at, new EventReference());
        }

        public static void YamatoSplinters(Vector3 at, Vector3 dir, int count, float size)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_YamatoSplinters").AddComponent<YamatoSplinterFx>().Init(at, dir, count, size);
        }

        public static void YamatoSuppress(uint npcId, EventReference sound)
        {
            if (LineMaterial == null) return;
            YamatoSuppressFx.Begin(npcId, sound);
        }

        // ---- Yoruichi ----

        public static void YoruichiLightningBody(Pawn pawn, float seconds, float radius, bool beast)
        {
            // Duration is clamped to 0.5–60 and radius to 0.5–10 before the body effect starts.
            if (LineMaterial == null || pawn == null) return;
            new GameObject("MOD_YoruichiLightning").AddComponent<YoruichiLightningFx>().Init(pawn, Mathf.Clamp(seconds, 0.5f, 60f), Mathf.Clamp(radius, 0.5f, 10f), beast);
            // Beast mode doubles the burst from 35 to 70 particles, raises the speed from 4 to 7
            // and switches to gold.
            SoulReaperDraw.Burst(pawn.transform.position + Vector3.up, beast ? YoruichiGold : YoruichiBolt, beast ? 70 : 35, beast ? 7f : 4f, 0.1f, 0.5f, 0f);
            if (beast)
            {
                // Only beast mode adds the wide gold ground ring to radius 8 and a strong shake.
                SoulReaperDraw.Ring(pawn.transform.position + Vector3.up * 0.1f, Vector3.up, 0.5f, 8f, YoruichiGold, 0.25f, 0.7f);
                SoulReaperDraw.Shake(pawn.transform.position, 18f, 0.5f);
            }
        }

        public static void YoruichiZap(Vector3 center, float radius)
        {
            if (LineMaterial == null) return;
            // Three bolts fly in random directions, each starting 0.3 out and ending between 0.8
            // and 1.2 times the radius.
            for (int i = 0; i < 3; i++)
            {
                Vector3 dir = Random.onUnitSphere;
                SoulReaperDraw.Bolt(center + dir * 0.3f, center + dir * radius * Random.Range(0.8f, 1.2f), YoruichiBolt, 0.03f, 0.15f, 0.15f);
            }
            SoulReaperDraw.Burst(center, YoruichiBolt, 10, 4f, 0.06f, 0.25f);
        }

        public static void YoruichiStreak(Vector3 start, Vector3 end, float width, bool beast)
        {
            if (LineMaterial == null) return;
            // Both endpoints are raised one unit so the streak runs at body height rather than
            // along the floor.
            Vector3 from = start + Vector3.up, to = end + Vector3.up;
            // Width is clamped to 0.3–8 and then scaled by 0.3, so a width of 10 gives a beam 2.4
            // wide.
            Beam(from, to, new Color(YoruichiBolt.r, YoruichiBolt.g, YoruichiBolt.b, 0.7f), Mathf.Clamp(width, 0.3f, 8f) * 0.3f, 0.25f);
            // Beast mode draws four jittered gold bolts; normal mode draws two in the bolt colour.
            for (int i = 0; i < (beast ? 4 : 2); i++)
                SoulReaperDraw.Bolt(from + Random.insideUnitSphere * 0.3f, to + Random.insideUnitSphere * 0.3f, beast ? YoruichiGold : YoruichiBolt, 0.04f, 0.3f, 0.3f);
            // A dark translucent capsule is left at the start point as an afterimage of the body.
            SoulReaperDraw.Shape(PrimitiveType.Capsule, start + Vector3.up * 0.95f, Quaternion.identity, new Vector3(0.5f, 0.9f, 0.5f), new Vector3(0.65f, 1.0f, 0.65f), new Color(0.12f, 0.1f, 0.18f, 0.5f), 0.45f, 0.1f);
            if (beast) new GameObject("MOD_YoruichiBeast").AddComponent<YoruichiBeastFx>().Init(from, to);
            SoulReaperDraw.Burst(to, YoruichiBolt, beast ? 40 : 15, 5f, 0.08f, 0.35f, 0f);
        }

        public static void YoruichiCat(Pawn pawn, float seconds)
        {
            // No material check is made here; only a null pawn stops the cat effect, and its
            // duration is clamped to 0.5–120.
            if (pawn == null) return;
            YoruichiCatFx.Begin(pawn, Mathf.Clamp(seconds, 0.5f, 120f));
        }

        public static void YoruichiStrike(Vector3 from, Vector3 to)
        {
            if (LineMaterial == null) return;
            SoulReaperDraw.Bolt(from, to, YoruichiGold, 0.06f, 0.22f, 0.4f);
            SoulReaperDraw.Burst(to, YoruichiGold, 14, 4f, 0.08f, 0.3f, 0f, Color.white);
        }

        public static void YoruichiClap(Vector3 feet, float radius)
        {
            if (LineMaterial == null) return;
            SoulReaperDraw.Ring(feet + Vector3.up * 0.15f, Vector3.up, 0.5f, radius, YoruichiGold, 0.3f, 0.45f);
            SoulReaperDraw.Ring(feet + Vector3.up, Vector3.up, 0.3f, radius * 0.8f, Color.white, 0.12f, 0.35f);
            // The flash sphere grows from 0.5 to 1.6 times the radius.
            SoulReaperDraw.Shape(PrimitiveType.Sphere, feet + Vector3.up, Quaternion.identity, Vector3.one * 0.5f, Vector3.one * radius * 1.6f, new Color(1f, 0.95f, 0.7f, 0.35f), 0.3f, 0.05f);
            // The shake range scales with the clap, at three times the radius.
            SoulReaperDraw.Shake(feet, radius * 3f, 0.35f);
        }

        // ---- Yuta ----

        public static void YutaKatana(Pawn pawn, Vector3 from, Vector3 to, bool hit, EventReference impact)
        {
            // The sound is placed at the midpoint of the cut, raised one unit.
            PlaySound(impact, Vector3.Lerp(from, to, 0.5f) + Vector3.up);
            if (LineMaterial == null) return;
            new GameObject("MOD_YutaKatana").AddComponent<YutaKatanaFx>().Init(pawn, from, to, hit);
        }

        public static void YutaDash(Pawn pawn, float duration)
        {
            if (pawn == null || LineMaterial == null) return;
            YutaDashFx.Begin(pawn, duration);
        }

        public static void YutaReverse(Vector3 center, float radius)
        {
            // This overload uses YutaPositive as the colour; the next one takes any colour and
            // otherwise behaves the same.
            PlayQuiet(GameParts.HealSfx, center, 1f);
            if (LineMaterial == null) return;
            new GameObject("MOD_YutaReverse").AddComponent<YutaReverseFx>().Init(center, radius, YutaPositive);
        }

        public static void YutaReverse(Vector3 center, float radius, Color color)
        {
            PlayQuiet(GameParts.HealSfx, center, 1f);
            if (LineMaterial == null) return;
            new GameObject("MOD_YutaReverse").AddComponent<YutaReverseFx>().Init(center, radius, color);
        }

        public static void YutaRikaVisit(Spell spell, Vector3 at, float seconds)
        {
            // Any exception from RikaFx.Visit is caught and logged as a warning, so a failed move
            // does not break the caller.
            try { RikaFx.Visit(spell, at, seconds); }
            catch (System.Exception e) { Plugin.Log.LogWarning("Rika couldn't move: " + e.Message); }
        }

        // ---- Zetsu ----

        public static void ZetsuLeaves(Vector3 at, float size, EventReference sound)
        {
            PlaySound(sound, at);
            if (LineMaterial == null) return;
            ParticleSystem leaves = ZetsuShared.Leaves;
            // Without the shared leaf particle system nothing is emitted, though the sound has
            // already played.
            if (leaves == null) return;
            // The count is round(30 × size clamped to 0.3–3), so size 1 gives 30, size 5 gives 90
            // and size 0.1 gives 9; the spread and speed use the unclamped size.
            int count = Mathf.RoundToInt(30f * Mathf.Clamp(size, 0.3f, 3f));
            for (int i = 0; i < count; i++)
            {
                Vector3 dir = Random.onUnitSphere;
                // The vertical part is forced positive and lifted by 0.4, so every leaf moves
                // upward.
                dir.y = Mathf.Abs(dir.y) + 0.4f;
                // About 60% of the leaves take the leaf colour and the rest take the pale colour.
                Emit(leaves, at + Random.insideUnitSphere * 0.4f * size, dir * Random.Range(1f, 3.5f) * size, Random.Range(0.08f, 0.2f) * size, Random.Range(0.6f, 1.3f), Random.value < 0.6f ? ZetsuLeaf : ZetsuPale);
            }
        }

        public static void ZetsuMayflyDive(Pawn pawn, Vector3 at, float seconds, EventReference sound)
        {
            // Leaves and sound appear even when the pawn is null; only the dive and the bud need
            // the pawn.
            ZetsuLeaves(at + Vector3.up * 0.3f, 1f, sound);
            if (pawn == null) return;
            ZetsuMayflyFx.Begin(pawn, seconds);
            if (LineMaterial != null) new GameObject("MOD_ZetsuBud").AddComponent<ZetsuBudFx>().Init(at, false);
        }

        public static void ZetsuMayflyRise(Pawn pawn, Vector3 at, EventReference sound)
        {
            // The dive is ended before the position check, so it stops even when no leaves are
            // drawn.
            ZetsuMayflyFx.End(pawn);
            // A live pawn's current position replaces the passed point, so the rise shows where
            // the pawn actually is.
            if (pawn != null) at = pawn.transform.position;
            // A zero vector is treated as having no position, and nothing is drawn.
            if (at == Vector3.zero) return;
            ZetsuLeaves(at + Vector3.up * 0.3f, 1f, sound);
            if (LineMaterial != null) new GameObject("MOD_ZetsuBud").AddComponent<ZetsuBudFx>().Init(at, true);
        }

        public static void ZetsuSporeCloud(Vector3 at, float radius, EventReference sound)
        {
            PlaySound(sound, at);
            if (LineMaterial == null) return;
            GameObject cloud = new GameObject("MOD_ZetsuSporeCloud");
            cloud.transform.position = at;
            // The spore particle system is parented to the cloud object and is destroyed with it
            // after three seconds.
            ParticleSystem spores = NewParticles(cloud.transform, "spores", 400, -0.03f);
            // Radius is clamped to 2–40, and the outward speed reaches at most half of it.
            float r = Mathf.Clamp(radius, 2f, 40f);
            for (int i = 0; i < 160; i++)
            {
                Vector3 dir = Random.onUnitSphere;
                // Vertical motion is flattened to at most 0.4 of each direction, so the cloud
                // spreads mostly sideways.
                dir.y = Mathf.Abs(dir.y) * 0.4f;
                Emit(spores, at + Vector3.up * Random.Range(0.6f, 1.6f), dir * Random.Range(0.3f, 1f) * r * 0.5f, Random.Range(0.05f, 0.14f), Random.Range(1.2f, 2.2f), new Color(ZetsuSpore.r, ZetsuSpore.g, ZetsuSpore.b, 0.75f));
            }
            Object.Destroy(cloud, 3f);
        }

        public static void ZetsuSporeLatch(uint npcId, float reveal, float delay)
        {
            // No material check is made, so spores always latch to the NPC by id.
            new GameObject("MOD_ZetsuSpores").AddComponent<ZetsuSporeFx>().Init(npcId, reveal, delay);
        }

        public static void ZetsuMimicry(Pawn pawn, uint npcId, float duration, EventReference sound)
        {
            if (pawn == null) return;
            ZetsuLeaves(pawn.transform.position + Vector3.up, 0.8f, new EventReference());
            // Whether the disguise uses third person comes from the ZetsuMimicryThirdPerson config
            // value.
            Disguise(pawn, npcId, duration, Cfg.ZetsuMimicryThirdPerson.Value, sound);
        }

        public static void ZetsuMimicryEnd(Pawn pawn, uint npcId, EventReference sound)
        {
            if (pawn == null) return;
            ZetsuLeaves(pawn.transform.position + Vector3.up, 0.8f, new EventReference());
            // Ending calls Disguise with NPC id 0, a 0.5-second duration and third person off.
            Disguise(pawn, 0, 0.5f, false, sound);
        }

        public static void ZetsuArmyReveal(Pawn caster, Vector3 at, float duration, float radius, EventReference sound)
        {
            PlaySound(sound, at);
            Pawn local = Pawn.LocalInstance;
            // The analyze effect begins on the local player's pawn rather than the caster's, so
            // each client sees it from its own pawn.
            if (local != null) InoAnalyzeFx.Begin(local, duration, radius);
            if (LineMaterial != null) Sparkle(at + Vector3.up * 1.2f, ZetsuPale, 1.5f);
        }

        public static void ZetsuFigure(Vector3 at, float yaw, float duration, float delay)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_ZetsuFigure").AddComponent<ZetsuFigureFx>().Init(at, yaw, duration, delay);
        }

        public static void ZetsuTrail(Vector3[] points, float duration)
        {
            // A trail needs at least two points; null or shorter arrays draw nothing.
            if (LineMaterial == null || points == null || points.Length < 2) return;
            new GameObject("MOD_ZetsuTrail").AddComponent<ZetsuTrailFx>().Init(points, duration);
        }

        // ---- Zora ----

        public static void ZoraTrapFired(int kind, Vector3 at, uint npcId, float seconds, EventReference sound)
        {
            // Kind 2 plays no sound; every other kind plays it before the material check.
            if (kind != 2) PlaySound(sound, at);
            if (LineMaterial == null) return;
            // Kind 0 adds a fire burst and a pillar and then falls through to the flames; kind 1
            // draws a geyser and a shackle and returns without flames; any other kind gets only
            // the flames.
            if (kind == 0)
            {
                JogoBurstFx.Spawn(at + Vector3.up * 0.4f, 1.4f);
                new GameObject("MOD_ZoraPillar").AddComponent<ZoraGeyserFx>().Init(at, true);
            }
            else if (kind == 1)
            {
                new GameObject("MOD_ZoraGeyser").AddComponent<ZoraGeyserFx>().Init(at, false);
                ZoraShackleFx.Attach(npcId, seconds);
                return;
            }
            // Flames are attached only for a positive duration.
            if (seconds > 0f) HermioneFlamesFx.Attach(npcId, seconds, ZoraEmberHot, ZoraEmber);
        }

        public static void ZoraAshCloud(Vector3 at, float radius, float seconds)
        {
            // No material check is made; radius is clamped to 1–20 and seconds to 0.5–120.
            new GameObject("MOD_ZoraAshCloud").AddComponent<ZoraAshCloudFx>().Init(at, Mathf.Clamp(radius, 1f, 20f), Mathf.Clamp(seconds, 0.5f, 120f));
        }

        public static void Rasenshuriken(Vector3 from, Vector3 to, float travel, float radius, EventReference impact)
        {
            if (LineMaterial == null) return;
            // The core is drawn as a Rasengan at 0.6 of the radius; only the blades get travel
            // clamped to 0.05–10.
            Rasengan(from, to, travel, radius * 0.6f, impact);
            new GameObject("MOD_RasenshurikenBlades").AddComponent<RasenshurikenBladesFx>().Init(from, to, Mathf.Clamp(travel, 0.05f, 10f), radius);
        }
    }
}
