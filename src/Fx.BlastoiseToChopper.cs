/*
 * Each method turns one spell's request for a visual into a new scene object that carries an
 * effect component, and hands its arguments to that component's Init. For effects tied to a pawn,
 * npc id or spell, it calls the component's static Begin, End or Stop instead. Almost every method
 * first returns when LineMaterial is null, or when a pawn or transform it needs is missing, so no
 * object is made that could not draw. Some methods play their sound before that check, so it is
 * still heard without visuals. ChadDirecto and CharizardClaw play the sound themselves only when
 * they cannot spawn the component, and otherwise pass it to Init.
 */
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Spawners the spells call for their visuals: each starts its existing effect class, or, where
    // none exists, draws the smallest effect from the shared parts.
    internal static partial class Fx
    {
        // ---------------- Blastoise ----------------

        public static void BlastoiseBash(Transform pawn, Vector3 dir, float windup, float duration, EventReference sound)
        {
            // The pawn is checked along with the material, so Init is never given a null transform
            // to follow.
            if (LineMaterial == null || pawn == null) return;
            new GameObject("MOD_BlastoiseBash").AddComponent<BlastoiseBashFx>().Init(pawn, dir, windup, duration, sound);
        }

        public static void BlastoiseCannon(Transform caster, Vector3 endL, Vector3 endR, float seconds, EventReference impact)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_BlastoiseCannon").AddComponent<BlastoiseCannonFx>().Init(caster, endL, endR, seconds, impact);
        }

        public static void BlastoiseRain(Vector3 spot, float seconds, float radius, float height)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_BlastoiseRain").AddComponent<BlastoiseRainFx>().Init(spot, seconds, radius, height);
        }

        public static void BlastoiseShell(Pawn pawn, float seconds)
        {
            if (LineMaterial == null || pawn == null) return;
            // Begin is a static entry on the effect class and receives the Pawn itself; no object
            // is created here.
            BlastoiseShellFx.Begin(pawn, seconds);
        }

        public static void BlastoiseShellEnd(Pawn pawn)
        {
            // Ending is not gated on LineMaterial, only on the pawn, so BlastoiseShellFx.End is
            // reached whenever the pawn exists.
            if (pawn != null) BlastoiseShellFx.End(pawn);
        }

        public static void BlastoiseSpin(Transform pawn, float seconds, EventReference sound)
        {
            if (pawn == null) return;
            // The sound plays before the material check, so the spin is still heard when nothing
            // can be drawn.
            PlaySound(sound, pawn.position);
            if (LineMaterial == null) return;
            new GameObject("MOD_BlastoiseSpin").AddComponent<BlastoiseSpinFx>().Init(pawn, seconds);
        }

        // ---------------- Brook ----------------

        public static void BrookColdSweep(Vector3 center, Vector3 flat, float reach, float half)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_BrookSweep").AddComponent<BrookSweepFx>().Init(center, flat, reach, half);
        }

        // The npc id names who is frozen; the ice is drawn where it stood.
        public static void BrookFrost(Vector3 at, float seconds, uint npcId)
        {
            if (LineMaterial == null) return;
            // The npc id only makes the object's name distinct; Init gets just the position and
            // the time.
            new GameObject("MOD_BrookFrost_" + npcId).AddComponent<BrookFrostFx>().Init(at, seconds);
        }

        public static void BrookSoul(Vector3 start, Vector3 end, float seconds)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_BrookSoul").AddComponent<BrookSoulFx>().Init(start, end, seconds);
        }

        public static void BrookNotes(Transform follow, Vector3 at, float seconds, float scale)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_BrookNotes").AddComponent<BrookNotesFx>().Init(follow, at, seconds, scale);
        }

        public static void BrookSleep(uint npcId, Vector3 at, float seconds)
        {
            if (LineMaterial == null) return;
            // Unlike BrookFrost, this passes the npc id into Init along with the position.
            new GameObject("MOD_BrookSleep").AddComponent<BrookSleepFx>().Init(npcId, at, seconds);
        }

        // The cut-through dash: a pale streak from the start to the landing, lasting past the
        // delayed strike.
        public static void BrookDash(Vector3 from, Vector3 to, float delay)
        {
            // Both ends sit one unit above the given points. The streak lasts delay + 0.3 s, never
            // less than 0.3 s: a 0.5 s delay gives 0.8 s, and a zero or negative delay gives 0.3
            // s.
            Beam(from + Vector3.up, to + Vector3.up, new Color(0.75f, 0.9f, 1f, 1f), 0.25f, Mathf.Max(0.3f, delay + 0.3f));
        }

        // Shows the loot within the radius of every point along the walked path.
        public static void BrookShowLootAlong(Vector3 start, Vector3 end, float radius)
        {
            // Raising the radius to at least 0.5 keeps the division below finite and the number of
            // loot calls bounded.
            float r = Mathf.Max(0.5f, radius);
            // Steps are the path length divided by the radius, rounded up, so neighbouring sample
            // points are never more than one radius apart. For example, 5 units with radius 2
            // gives 3 steps, sampling at 0, 1/3, 2/3 and 1 of the way, about 1.67 apart. A
            // zero-length path still gives one step, which calls LawShowLoot twice at the same
            // point.
            int steps = Mathf.Max(1, Mathf.CeilToInt(Vector3.Distance(start, end) / r));
            for (int i = 0; i <= steps; i++)
                LawShowLoot(Vector3.Lerp(start, end, i / (float)steps), r);
        }

        // ---------------- Byakuya ----------------

        public static void ByakuyaByakurai(Vector3 from, Vector3 to)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_ByakuyaByakurai").AddComponent<ByakuyaBoltFx>().Init(from, to);
        }

        public static void ByakuyaSenkei(uint npcId, Vector3 at, float seconds, int count)
        {
            if (LineMaterial == null) return;
            NpcBehaviour npc = null;
            // Looks the npc up among this client's spawned network objects. When the id is
            // unknown, the ring is still made, with a null npc, at the given position.
            if (NetworkClient.spawned.TryGetValue(npcId, out NetworkIdentity ni) && ni != null)
                npc = ni.GetComponent<NpcBehaviour>();
            new GameObject("MOD_ByakuyaSenkei").AddComponent<ByakuyaSwordRingFx>().Init(npc, at, seconds, count);
        }

        public static void ByakuyaSenbon(Spell spell, Pawn caster, Vector3 start, float seconds, float range, float speed, float radius)
        {
            if (LineMaterial == null || caster == null) return;
            new GameObject("MOD_ByakuyaSenbon").AddComponent<ByakuyaPetalStreamFx>()
                .Init(spell, caster, start, seconds, range, speed, radius);
        }

        public static void ByakuyaKageyoshi(Pawn caster, float seconds, float radius)
        {
            if (LineMaterial == null || caster == null) return;
            new GameObject("MOD_ByakuyaKageyoshi").AddComponent<ByakuyaPetalStormFx>().Init(caster, seconds, radius);
        }

        // The dash that leaves an afterimage: petals where the body was and a pale streak to where
        // it landed.
        public static void ByakuyaUtsusemi(Vector3 from, Vector3 to)
        {
            // Both the 24 petals and the ends of the streak are raised one unit above the given
            // points.
            PetalPuff(from + Vector3.up, 24);
            Beam(from + Vector3.up, to + Vector3.up, PetalPale, 0.2f, 0.4f);
        }

        public static Color PetalColor()
        {
            // Random.value lies in 0..1, so 60% of petals are PetalPink, 30% PetalPale and 10%
            // PetalGlint. A roll of 0.75, for example, picks PetalPale.
            float r = Random.value;
            return r < 0.6f ? PetalPink : (r < 0.9f ? PetalPale : PetalGlint);
        }

        public static void PetalPuff(Vector3 at, int count)
        {
            if (LineMaterial == null) return;
            GameObject go = new GameObject("MOD_PetalPuff");
            go.transform.position = at;
            // The capacity is at least 1, so a zero or negative count still builds a system; the
            // loop below then emits nothing.
            ParticleSystem ps = NewParticles(go.transform, "petals", Mathf.Max(1, count), 0.1f);
            // Each petal starts from the centre with a vector of random direction and length 1 to
            // 3, and gets its own random colour.
            for (int i = 0; i < count; i++)
                Emit(ps, at, Random.onUnitSphere * Random.Range(1f, 3f), Random.Range(0.05f, 0.11f),
                    Random.Range(0.6f, 1.2f), PetalColor());
            // The object is destroyed 1.5 s after creation, whatever state its particles are in.
            Object.Destroy(go, 1.5f);
        }

        // ---------------- Chad ----------------

        public static void ChadDirecto(Vector3 from, Vector3 to, float travel, float radius, EventReference impact)
        {
            // Without the material, only the impact sound plays, at the target. Otherwise the
            // sound goes to Init and is not played here.
            if (LineMaterial == null) { PlaySound(impact, to); return; }
            new GameObject("MOD_ChadDirecto").AddComponent<ChadDirectoFx>().Init(from, to, travel, radius, impact);
        }

        // The ground punch: cracks spreading from the fist.
        public static void ChadPuno(Vector3 at, float radius, EventReference impact)
        {
            PlaySound(impact, at);
            // The shake radius is three times the blast radius, never less than 8: radius 2 gives
            // 8, and radius 4 gives 12.
            Shake(at, Mathf.Max(8f, radius * 3f), 0.6f);
            if (LineMaterial == null) return;
            // Passes false and a fixed forward direction, where ChadMuerte passes true and the
            // punch's own direction to the same ChadCracksFx.
            new GameObject("MOD_ChadPuno").AddComponent<ChadCracksFx>().Init(at, radius, false, Vector3.forward);
        }

        // La Muerte: the skull-marked crater along the punch's direction.
        public static void ChadMuerte(Vector3 at, Vector3 direction, float radius, EventReference impact)
        {
            PlaySound(impact, at);
            // Same shake rule with a floor of 10: radius 2 gives 10, and radius 5 gives 15.
            Shake(at, Mathf.Max(10f, radius * 3f), 1.2f);
            if (LineMaterial == null) return;
            // A direction shorter than 0.01 (squared length 0.0001) is not normalized. It falls
            // back to forward, so a zero vector never reaches Init.
            new GameObject("MOD_ChadMuerte").AddComponent<ChadCracksFx>()
                .Init(at, radius, true, direction.sqrMagnitude > 0.0001f ? direction.normalized : Vector3.forward);
        }

        public static void ChadBrazo(Pawn pawn, float seconds)
        {
            if (LineMaterial == null || pawn == null) return;
            ChadArmFx.Begin(pawn, seconds);
        }

        /// <summary>
        /// Ending needs only the network id, not a Pawn reference, and has no material check.
        /// </summary>
        public static void ChadBrazoEnd(uint pawnId) => ChadArmFx.End(pawnId);

        // A blow caught on the armoured arm.
        public static void ChadBrazoBlock(Vector3 at, EventReference impact)
        {
            PlaySound(impact, at);
            Sparkle(at, ChadEnergy, 0.6f);
        }

        // The throw: a trail behind the one thrown for the flight time.
        public static void ChadToss(Pawn thrown, Pawn thrower, float time)
        {
            // The trail needs the thrown pawn. The thrower is optional and only adds a sparkle 1.2
            // units above itself.
            if (LineMaterial == null || thrown == null) return;
            new GameObject("MOD_ChadToss").AddComponent<ChadTossTrailFx>().Init(thrown, time);
            if (thrower != null) Sparkle(thrower.transform.position + Vector3.up * 1.2f, ChadEnergy, 0.5f);
        }

        // ---------------- Charizard ----------------

        public static void CharizardBlastBurn(Vector3 center, float radius, float spread, EventReference impact)
        {
            // The impact sound plays before the material check, so the blast is heard even when
            // nothing can be drawn.
            PlaySound(impact, center);
            if (LineMaterial == null) return;
            new GameObject("MOD_CharizardBlastBurn").AddComponent<CharizardBlastBurnFx>().Init(center, radius, spread);
        }

        public static void CharizardClaw(Pawn caster, Vector3 at, float reach, Vector3 flat, EventReference sound)
        {
            // Same split as ChadDirecto: the sound is played here only when the claw cannot be
            // drawn, and is handed to Init otherwise.
            if (LineMaterial == null) { PlaySound(sound, at); return; }
            new GameObject("MOD_CharizardClaw").AddComponent<CharizardClawFx>().Init(caster, at, reach, flat, sound);
        }

        public static void CharizardFlamethrower(Spell spell, Pawn caster, float seconds, float range, float width)
        {
            if (LineMaterial == null || caster == null) return;
            new GameObject("MOD_CharizardFlamethrower").AddComponent<CharizardFlameJetFx>().Init(spell, caster, seconds, range, width);
        }

        // ---------------- Charmy ----------------

        public static void CharmySleepCloud(Vector3 at, float radius)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_CharmySleepCloud").AddComponent<CharmySleepCloudFx>().Init(at, radius);
        }

        public static void CharmySleepZ(uint npcId, float seconds) => CharmySleepZFx.Begin(npcId, seconds);

        public static void CharmyStomp(Vector3 at, float radius)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_CharmyStomp").AddComponent<CharmyStompFx>().Init(at, radius);
        }

        public static void CharmyCook(Pawn caster, Vector3 at, float radius, float serve)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_CharmyCook").AddComponent<CharmyCookFx>().Init(caster, at, radius, serve);
        }

        public static void CharmyMouth(uint npcId, Vector3 at, int bites, float every)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_CharmyMouth").AddComponent<CharmyMouthFx>().Init(npcId, at, bites, every);
        }

        // One round puff of cotton, cream or dough on a built figure.
        public static GameObject CharmyPuff(Transform parent, Vector3 pos, float size, Material mat)
        {
            return Part(parent, PrimitiveType.Sphere, pos, Vector3.one * size, Vector3.zero, mat);
        }

        // ---------------- Chidori ----------------

        public static void ChidoriAura(Spell spell, Transform caster, float seconds)
        {
            // The aura is tied to the spell as well as the caster, so ChidoriStop and
            // ChidoriDischarge can end it by the spell alone.
            if (LineMaterial == null || spell == null || caster == null) return;
            ChidoriAuraFx.Begin(spell, caster, seconds);
        }

        public static void ChidoriStop(Spell spell) => ChidoriAuraFx.Stop(spell);

        // The charge let go into what it hit: the hand's glow ends in a bolt to the point.
        public static void ChidoriDischarge(Spell spell, Transform caster, Vector3 at, EventReference impact)
        {
            // The aura is stopped first, so the hand's glow ends as the bolt appears. This and the
            // steps below run without a material check.
            ChidoriAuraFx.Stop(spell);
            PlaySound(impact, at);
            // The bolt starts 1.2 units above the caster, or at the hit point itself when there is
            // no caster.
            Vector3 from = caster != null ? caster.position + Vector3.up * 1.2f : at;
            Zap(from, at);
            Sparkle(at, ChidoriBlue, 0.8f);
        }

        // ---------------- Chopper ----------------

        public static void ChopperFist(Pawn pawn, Vector3 fist, Vector3 flat)
        {
            if (LineMaterial == null) return;
            // With no pawn, the punch starts one flat vector back from the fist.
            Vector3 from = pawn != null ? pawn.transform.position + Vector3.up * 1.2f : fist - flat;
            new GameObject("MOD_ChopperFist").AddComponent<ChopperFistFx>().Init(from, fist, flat);
        }

        public static void ChopperHorns(Vector3 start, Vector3 end)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_ChopperHorns").AddComponent<ChopperHornsFx>().Init(start, end);
        }

        public static void ChopperPill(Pawn target, Vector3 at)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_ChopperPill").AddComponent<ChopperPillFx>().Init(target, at);
        }

        public static void ChopperGallop(Pawn pawn, float seconds)
        {
            if (LineMaterial == null || pawn == null) return;
            new GameObject("MOD_ChopperGallop").AddComponent<ChopperGallopFx>().Init(pawn, seconds);
        }

        // The change into the monster form: a burst of fur-coloured smoke round the body.
        public static void ChopperBeast(Pawn pawn, float seconds)
        {
            if (pawn == null) return;
            Poof(pawn.transform.position, default);
            // The sparkle sits one unit above the pawn's position, in ChopperFur.
            Sparkle(pawn.transform.position + Vector3.up, ChopperFur, 1f);
        }

        // The monster's stomp: the ground quakes over the radius.
        public static void ChopperStomp(Vector3 at, float radius)
        {
            // The shake reaches three times the radius, never less than 8, while Earthquake gets
            // the radius itself.
            Shake(at, Mathf.Max(8f, radius * 3f), 0.8f);
            Earthquake(at, radius);
        }
    }
}
