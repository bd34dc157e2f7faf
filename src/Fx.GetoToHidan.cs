/*
 * Builds the on-screen and audio effects for a run of abilities, from Geto through Hidan, by
 * spawning throwaway GameObjects that carry effect components, or by calling static Begin, Pulse,
 * End and Flash methods that track effects by id. Most entry points return early when the shared
 * LineMaterial is null, so nothing visual is built. Several play their sound before that check, so
 * audio still runs without it. Many arguments are clamped into fixed ranges before they reach a
 * component's Init. HanamiHandle instead reads packed values out of a quaternion, chosen by an
 * integer code.
 */
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using YAPYAP;

namespace JujutsuWand
{
    // World effects, built from code: line shaders, particle bursts, a few shaped blades.
    static partial class Fx
    {
        // ===== Geto ================================================================

        public static void GetoDragon(Vector3 start, Vector3 end, float travel, EventReference impact)
        {
            // With no line material nothing is created, and the impact sound is lost as well,
            // since it is only handed to the component.
            if (LineMaterial == null) return;
            var go = new GameObject("MOD_GetoDragon");
            // Travel is clamped to 0.1–8, so a travel of 0 becomes 0.1 and 20 becomes 8 before the
            // component sees it.
            go.AddComponent<GetoDragonFx>().Init(start, end, Mathf.Clamp(travel, 0.1f, 8f), impact);
        }

        public static void GetoUzumaki(YAPYAP.Spell spell, YAPYAP.Pawn caster, Vector3 point, float charge, float travel,
            float radius, int curses, EventReference sound)
        {
            if (LineMaterial == null) return;
            var go = new GameObject("MOD_GetoUzumaki");
            // Each number is clamped on its own: charge 0.1–4, travel 0.05–10, radius 1–30 and
            // curses 0–20. A negative curse count becomes 0 and 50 becomes 20.
            go.AddComponent<GetoUzumakiFx>().Init(spell, caster, point, Mathf.Clamp(charge, 0.1f, 4f),
                Mathf.Clamp(travel, 0.05f, 10f), Mathf.Clamp(radius, 1f, 30f), Mathf.Clamp(curses, 0, 20), sound);
        }

        // The visible model under an NPC: its animated child if it has one, else the first child that renders.
        public static Transform GetoModelOf(YAPYAP.NpcBehaviour npc)
        {
            if (npc == null) return null;
            var animator = npc.GetComponentInChildren<Animator>();
            // GetComponentInChildren also searches the NPC's own object, so an Animator found on
            // the root is rejected here. Only an Animator on a real child counts as the model.
            if (animator != null && animator.transform != npc.transform) return animator.transform;
            // Only direct children are scanned, in hierarchy order. A child qualifies if it or any
            // of its descendants has a Renderer, and the first match wins.
            foreach (Transform child in npc.transform)
                if (child.GetComponentInChildren<Renderer>() != null) return child;
            // Callers must expect null when there is no animated child and no child that renders.
            return null;
        }

        // ===== Gin =================================================================

        public static void GinBladeStrike(Vector3 from, Vector3 to, float width, float life, bool poison, EventReference impact)
        {
            // The sound plays before the material check, so the strike is still heard when no
            // blade can be drawn.
            PlaySound(impact, to);
            if (LineMaterial == null) return;
            var go = new GameObject("MOD_GinBlade");
            go.AddComponent<GinBladeFx>().Init(from, to, width, life, poison);
        }

        public static void GinSnapLine(YAPYAP.Spell spell, YAPYAP.Pawn pawn, Vector3 anchor, float time)
        {
            if (LineMaterial == null) return;
            var go = new GameObject("MOD_GinSnap");
            go.AddComponent<GinSnapFx>().Init(spell, pawn, anchor, time);
        }

        public static void GinShed(YAPYAP.Pawn pawn, Vector3 at, float yaw, float seconds)
        {
            if (LineMaterial == null) return;
            // The shed skin is always spawned once the material exists. The ghost follows only
            // when a pawn is given.
            new GameObject("MOD_GinShedSkin").AddComponent<GinShedSkinFx>().Init(at, yaw);
            if (pawn != null)
                new GameObject("MOD_GinShedGhost").AddComponent<GinGhostFx>().Init(pawn, seconds);
        }

        public static void GinPoison(uint npcId, float seconds)
        {
            if (LineMaterial == null) return;
            // Only the NPC's network id is passed; finding the NPC is left to the component.
            new GameObject("MOD_GinPoison").AddComponent<GinPoisonFx>().Init(npcId, seconds);
        }

        // ===== Gohan ===============================================================

        public static void GohanMasenko(YAPYAP.Pawn caster, Vector3 target, float windup, float radius)
        {
            if (LineMaterial == null) return;
            var go = new GameObject("MOD_GohanMasenko");
            go.AddComponent<GohanMasenkoFx>().Init(caster, target, windup, radius);
        }

        public static void GohanRoar(YAPYAP.Pawn caster, Vector3 center, float radius)
        {
            if (LineMaterial == null) return;
            var go = new GameObject("MOD_GohanRoar");
            go.AddComponent<GohanRoarFx>().Init(caster, center, radius);
        }

        public static void GohanSenzu(YAPYAP.Pawn caster, YAPYAP.Pawn target, Vector3 at, float travel)
        {
            if (LineMaterial == null) return;
            var go = new GameObject("MOD_GohanSenzu");
            go.AddComponent<GohanSenzuFx>().Init(caster, target, at, travel);
        }

        public static void GohanKiAura(YAPYAP.Pawn pawn, float seconds)
        {
            if (LineMaterial == null || pawn == null) return;
            var go = new GameObject("MOD_GohanKiAura");
            // A near-white tint; GonAdult uses the same aura component with a gold colour.
            go.AddComponent<GohanKiAuraFx>().Init(pawn, seconds, new Color(0.95f, 0.97f, 1f, 1f));
        }

        public static void GohanFatherSonCharge(YAPYAP.Pawn caster, float windup)
        {
            if (LineMaterial == null || caster == null) return;
            var go = new GameObject("MOD_GohanFatherSonCharge");
            go.AddComponent<GohanFatherSonChargeFx>().Init(caster, windup);
        }

        public static void GohanFatherSonFire(Vector3 eye, Vector3 end, float width)
        {
            if (LineMaterial == null) return;
            var go = new GameObject("MOD_GohanFatherSonBeam");
            // Reuses the beam component from the Frieza kit, with GohanBlue as the first colour
            // and a pale blue-white as the second.
            go.AddComponent<FriezaKitBeamFx>().Init(eye, end, width, GohanBlue, new Color(0.9f, 0.97f, 1f, 1f), 0.9f);
        }

        // ===== Gojo ================================================================

        public static void GojoRed(YAPYAP.Spell spell, Vector3 start, Vector3 target, int side, int id)
        {
            if (LineMaterial == null) return;
            var go = new GameObject("MOD_GojoRedFx");
            // The spell and id passed here are the same pair that GojoRedBurst later hands to
            // GojoFxRegistry.Take to find a running red effect.
            go.AddComponent<GojoRedFx>().Init(spell, start, target, side, id);
        }

        public static void GojoRedBurst(YAPYAP.Spell spell, Vector3 at, int id, float radius, EventReference sound)
        {
            // The burst sound plays before the material check.
            PlaySound(sound, at);
            if (LineMaterial == null) return;
            MonoBehaviour fx;
            // Only a GojoRedFx found for this spell and id is stopped at the burst point. If
            // nothing is found, or the entry is another type, the burst below still spawns.
            if (GojoFxRegistry.Take(spell, id, out fx) && fx is GojoRedFx redFx) redFx.Stop(at);
            var b = new GameObject("MOD_GojoRedBurst");
            b.AddComponent<GojoBurstFx>().Init(at, radius, GojoRedGlow, GojoRedCore, 0.7f);
            // The red burst shakes with larger numbers (22 and 0.35) than the blue collapse (18
            // and 0.25).
            Shake(at, 22f, 0.35f);
        }

        public static void GojoBlue(YAPYAP.Spell spell, Vector3 point, float radius, float seconds, int id)
        {
            if (LineMaterial == null) return;
            var go = new GameObject("MOD_GojoBlueFx");
            // Radius is clamped to 1–30 and seconds to 0.3–12, so a 0.1 second pull runs for 0.3.
            go.AddComponent<GojoBlueFx>().Init(spell, point, Mathf.Clamp(radius, 1f, 30f),
                Mathf.Clamp(seconds, 0.3f, 12f), id);
        }

        public static void GojoBlueCollapse(YAPYAP.Spell spell, Vector3 point, int id, float radius, EventReference sound)
        {
            PlaySound(sound, point);
            if (LineMaterial == null) return;
            MonoBehaviour fx;
            // The registry entry is used only if it is a GojoBlueFx; anything else counts as not
            // found.
            GojoBlueFx blue = GojoFxRegistry.Take(spell, id, out fx) ? fx as GojoBlueFx : null;
            if (blue != null) blue.Collapse();
            else
            {
                // With no matching pull effect, a fresh one is built already collapsed at the
                // point, using the same 1–30 radius clamp, so the collapse still shows.
                var g = new GameObject("MOD_GojoBlueFx");
                g.AddComponent<GojoBlueFx>().InitCollapsed(point, Mathf.Clamp(radius, 1f, 30f));
            }
            Shake(point, 18f, 0.25f);
        }

        public static void GojoPurple(Vector3 start, Vector3 dir, float speed, EventReference sound)
        {
            if (LineMaterial == null) return;
            var go = new GameObject("MOD_GojoPurpleFx");
            // Speed is clamped to 1–60, so a zero speed still moves at 1.
            go.AddComponent<GojoPurpleFx>().Init(start, dir, Mathf.Clamp(speed, 1f, 60f), sound);
        }

        // ===== Gon =================================================================

        public static void GonRockCharge(YAPYAP.Pawn caster, float windup)
        {
            if (LineMaterial == null || caster == null) return;
            var go = new GameObject("MOD_GonRockCharge");
            go.AddComponent<GonFistFx>().Init(caster, windup);
        }
        public static void GonRockHit(Vector3 at, float radius, bool crater, float floorY)
        {
            if (LineMaterial == null) return;
            FriezaKitBurst.At(at, radius, GonAura, 36);
            // The crater is placed at the hit's x and z but at floorY, so a hit in mid-air still
            // carves the ground below it.
            if (crater)
                new GameObject("MOD_GonCrater").AddComponent<GonCraterFx>().Init(new Vector3(at.x, floorY, at.z), radius);
            else
                GamePoof(at, 0f); // no ground to carve: drop the hazards' own cartoon poof
        }

        public static void GonScissors(Vector3 chest, Vector3 flat, float reach)
        {
            if (LineMaterial == null) return;
            var go = new GameObject("MOD_GonScissors");
            go.AddComponent<GonScissorsFx>().Init(chest, flat, reach);
        }

        public static void GonZetsu(YAPYAP.Pawn pawn, float seconds)
        {
            if (LineMaterial == null || pawn == null) return;
            var go = new GameObject("MOD_GonZetsu");
            go.AddComponent<GonZetsuFx>().Init(pawn, seconds);
        }

        // An aura gather over the caster with a gold tint.
        public static void GonAdult(YAPYAP.Pawn pawn, float seconds)
        {
            if (LineMaterial == null || pawn == null) return;
            // The burst centre is one unit above the pawn's transform position.
            FriezaKitBurst.At(pawn.transform.position + Vector3.up, 2f, GonAura, 40);
            var go = new GameObject("MOD_GonAdultAura");
            go.AddComponent<GohanKiAuraFx>().Init(pawn, seconds, new Color(1f, 0.8f, 0.3f, 1f));
        }

        // ===== Grimmjow ============================================================

        public static void GrimmjowCero(Vector3 start, Vector3 end, float charge, float width, EventReference impact,
            Color edge, Color core)
        {
            // Without the material the impact sound still plays at the end point. With it, the
            // sound is handed to the component instead.
            if (LineMaterial == null) { PlaySound(impact, end); return; }
            var go = new GameObject("MOD_GrimmjowCero");
            // Charge is clamped to 0–3 and width to 0.2–4.
            go.AddComponent<GrimmjowCeroFx>().Init(start, end, Mathf.Clamp(charge, 0f, 3f), Mathf.Clamp(width, 0.2f, 4f), impact, edge, core);
        }

        public static void GrimmjowClaw(Vector3 chest, Vector3 fwd, float len, float width, EventReference impact)
        {
            // The sound sits halfway along the claw. fwd is not yet normalized here, so with a
            // unit fwd and len 10 it plays 5 units ahead, but a longer fwd pushes it further.
            PlaySound(impact, chest + fwd * len * 0.5f);
            // A forward vector shorter than about 0.1 (square 0.01) is too short to normalize into
            // a direction, so no claw is drawn. The sound above has already played.
            if (LineMaterial == null || fwd.sqrMagnitude < 0.01f) return;
            var go = new GameObject("MOD_GrimmjowClaw");
            go.AddComponent<GrimmjowClawFx>().Init(chest, fwd.normalized, Mathf.Clamp(len, 0.5f, 40f), Mathf.Clamp(width, 0.5f, 15f));
        }

        public static void GrimmjowHierro(YAPYAP.Pawn pawn, float seconds)
        {
            if (LineMaterial == null || pawn == null) return;
            var go = new GameObject("MOD_GrimmjowHierro");
            // Duration is clamped to 0.5–120 seconds.
            go.AddComponent<GrimmjowSheenFx>().Init(pawn, Mathf.Clamp(seconds, 0.5f, 120f));
        }

        public static void GrimmjowSpark(Vector3 at, EventReference impact)
        {
            PlaySound(impact, at);
            if (LineMaterial == null) return;
            // Reuses the Orihime burst with white and GrimmjowSteel colours for a small spark.
            OrihimeBurstFx.Spawn(at, 0.35f, Color.white, GrimmjowSteel, 0.25f);
        }

        public static void GrimmjowPesquisa(YAPYAP.Pawn caster, Vector3 at, float radius, float seconds)
        {
            // Both clamps run before either branch, so the reveal, the player marks and the sonar
            // ring all use the same radius and time.
            radius = Mathf.Clamp(radius, 1f, 120f);
            seconds = Mathf.Clamp(seconds, 0.5f, 60f);
            // Reveals and player marks are made only on the caster's own client. Every other
            // client shows just the sonar ring.
            if (caster != null && caster.isLocalPlayer)
            {
                // Enemy reveals do not depend on the line material; they are skipped only for null
                // entries.
                foreach (NpcBehaviour npc in Combat.FindEnemies(at, radius))
                    if (npc != null) SaiRevealFx.Reveal(npc.netId, seconds, GrimmjowBlue);
                if (LineMaterial != null)
                    foreach (Pawn pl in ShadowHelpers.Players())
                        if (pl != null && pl != caster && !pl.IsDead && Vector3.SqrMagnitude(pl.transform.position - at) <= radius * radius)
                            new GameObject("MOD_GrimmjowMark").AddComponent<GrimmjowMarkFx>().Init(pl, seconds);
            }
            if (LineMaterial == null) return;
            // The sonar ring is drawn on every client that reaches this line with the material
            // present.
            new GameObject("MOD_GrimmjowSonar").AddComponent<GrimmjowSonarFx>().Init(at, radius);
        }

        public static void GrimmjowPantera(YAPYAP.Pawn pawn, float seconds)
        {
            if (LineMaterial == null || pawn == null) return;
            // Duration is clamped to 1–120 seconds before the static Begin.
            GrimmjowPanteraFx.Begin(pawn, Mathf.Clamp(seconds, 1f, 120f));
        }
        public static void GrimmjowPanteraSlash(Vector3 at, Vector3 dir)
        {
            if (LineMaterial == null) return;
            // A direction shorter than about 0.1 falls back to world forward, so the slash always
            // has an axis.
            Slash(at, dir.sqrMagnitude > 0.01f ? dir : Vector3.forward, Color.white, GrimmjowBlue, 0.8f, 3, 4);
        }

        /// <summary>
        /// End has no material check, so it is called even when Begin was skipped.
        /// </summary>
        public static void GrimmjowPanteraEnd(uint id) { GrimmjowPanteraFx.End(id); }

        // ===== Gyarados ============================================================

        public static void GyaradosHydroPump(YAPYAP.Spell spell, YAPYAP.Pawn caster, float seconds, float range)
        {
            if (LineMaterial == null || caster == null) return;
            var go = new GameObject("MOD_GyaradosPump");
            go.AddComponent<GyaradosPumpFx>().Init(spell, caster, seconds, range);
        }

        public static void GyaradosDragonDance(Transform caster, float seconds)
        {
            if (LineMaterial == null || caster == null) return;
            var go = new GameObject("MOD_GyaradosDance");
            go.AddComponent<GyaradosDanceFx>().Init(caster, seconds);
        }

        public static void GyaradosIntimidate(Vector3 at, float radius, float seconds, EventReference sound)
        {
            PlaySound(sound, at);
            // The shake reaches 1.5 times the effect radius (radius 8 shakes out to 12). It runs,
            // like the sound, before the material check.
            Shake(at, radius * 1.5f, 0.5f);
            if (LineMaterial == null) return;
            // Three roar rings start 0, 0.15 and 0.3 seconds apart.
            for (int i = 0; i < 3; i++)
            {
                var go = new GameObject("MOD_GyaradosRoar");
                go.AddComponent<GyaradosRoarFx>().Init(at, radius, i * 0.15f);
            }
            // Each living enemy in range gets its own fear marker, attached to its transform, for
            // the given seconds.
            foreach (var n in Combat.FindEnemies(at, radius))
                if (n != null && !n.IsKilled)
                {
                    var go = new GameObject("MOD_GyaradosFear");
                    go.AddComponent<GyaradosFearFx>().Init(n.transform, seconds);
                }
        }

        public static void GyaradosWaterfall(Vector3 at, Transform rider, float height, EventReference sound)
        {
            PlaySound(sound, at);
            if (LineMaterial == null) return;
            var go = new GameObject("MOD_GyaradosWaterfall");
            // The rider transform is handed to the column effect along with the height.
            go.AddComponent<GyaradosColumnFx>().Init(at, rider, height);
        }

        // ===== Hanami ==============================================================

        public static bool HanamiHandle(YAPYAP.Spell spell, int code, Vector3 position, Quaternion rotation)
        {
            // A null spell leaves both the spell data and the caster pawn null, and the cases
            // below must cope with that.
            var sd = spell != null ? spell.spellData : null;
            var casterPawn = spell != null && spell.NetworkcasterIdentity != null
                ? spell.NetworkcasterIdentity.GetComponent<YAPYAP.Pawn>() : null;
            // The quaternion is not used as a rotation. Its four parts carry packed numbers whose
            // meaning depends on the code.
            switch (code)
            {
                case HanamiBudsCode:
                    // A known code returns true even when nothing is drawn, so the code still
                    // counts as handled.
                    if (LineMaterial == null) return true;
                    HanamiBudsFx.Begin(Who.Named(rotation.w, casterPawn),
                        (uint)Mathf.RoundToInt(rotation.x), position, rotation.y, rotation.z);
                    return true;
                case HanamiFieldCode:
                    if (LineMaterial == null) return true;
                    var vines = new GameObject("MOD_HanamiField").AddComponent<HanamiFieldFx>();
                    vines.Init((uint)Mathf.RoundToInt(rotation.x), position, rotation.y);
                    return true;
                case HanamiFieldCastCode:
                    if (LineMaterial == null) return true;
                    HanamiPetals.Burst(Who.Named(rotation.x, casterPawn), position);
                    return true;
                case HanamiRootsCode:
                    if (LineMaterial == null) return true;
                    var banner = new GameObject("MOD_HanamiRoots").AddComponent<HanamiRootsFx>();
                    // A direction is built in the horizontal plane from rotation.x and rotation.y.
                    // Then z and w are passed on as two plain numbers.
                    banner.Init(position, new Vector3(rotation.x, 0f, rotation.y), rotation.z, rotation.w,
                        sd != null ? sd.impactEvent : default);
                    return true;
                case HanamiDomainCode:
                    if (LineMaterial == null) return true;
                    HanamiDomainFx.Begin(Who.Named(rotation.z, casterPawn),
                        Mathf.RoundToInt(rotation.w), position, rotation.x, rotation.y);
                    return true;
                case HanamiDomainEndCode:
                    // Ending has no material check, so a domain started earlier can still be taken
                    // down here.
                    HanamiDomainFx.End(Mathf.RoundToInt(rotation.x));
                    return true;
                default:
                    // False tells the caller that this code is not one of the Hanami codes.
                    return false;
            }
        }

        // A small flower: a stalk with one leaf, a ring of petals and a gold centre.
        public static Transform HanamiFlower(Transform parent, Color bloom, int petals)
        {
            var root = new GameObject("flower").transform;
            // Passing false keeps the root at the parent's local origin rather than its old world
            // position.
            root.SetParent(parent, false);
            var stem = DagonPalette.Get(HanamiLeaf, 0.05f);
            var petal = DagonPalette.Get(bloom, 0.25f);
            var corolla = DagonPalette.Get(new Color(1f, 0.78f, 0.25f, 1f), 0.35f);
            // Unity's default cylinder is 2 units tall, so a y scale of 0.25 makes a 0.5 stalk.
            // Centred at 0.25, it runs from the root up to 0.5.
            Part(root, PrimitiveType.Cylinder, new Vector3(0f, 0.25f, 0f), new Vector3(0.06f, 0.25f, 0.06f), Vector3.zero, stem);
            // The leaf is a flat cube tilted 25 degrees on z, set out to one side of the stalk.
            Part(root, PrimitiveType.Cube, new Vector3(0.10f, 0.22f, 0f), new Vector3(0.2f, 0.04f, 0.1f), new Vector3(0f, 0f, 25f), stem);
            for (int i = 0; i < petals; i++)
            {
                // Petals are spaced evenly: 5 petals sit 72 degrees apart. With zero or fewer
                // petals the loop does not run and no petals are made.
                float yaw = i * 360f / petals;
                var p = new GameObject("petal").transform;
                p.SetParent(root, false);
                // Every petal pivots at 0.52, just above the stalk top and under the 0.55 centre
                // cube.
                p.localPosition = new Vector3(0f, 0.52f, 0f);
                p.localRotation = Quaternion.Euler(0f, yaw, 0f);
                // Each petal reaches 0.18 outward along its own z and tilts 15 degrees on x.
                Part(p, PrimitiveType.Cube, new Vector3(0f, 0.02f, 0.18f), new Vector3(0.2f, 0.05f, 0.34f), new Vector3(-15f, 0f, 0f), petal);
            }
            Part(root, PrimitiveType.Cube, new Vector3(0f, 0.55f, 0f), new Vector3(0.14f, 0.08f, 0.14f), Vector3.zero, corolla);
            return root;
        }

        // ===== Hashirama ===========================================================

        public static void HashiramaDragon(int id, uint targetId, int kind, Vector3 burst, float hold,
            Transform caster, EventReference sound)
        {
            if (LineMaterial == null) return;
            // Begin receives the id, target, kind, burst point, hold time, caster and sound, all
            // keyed by the dragon id.
            HashiramaDragonFx.Begin(id, targetId, kind, burst, hold, caster, sound);
        }

        public static void HashiramaDragonPulse(int id, Vector3 at, float healed, Transform caster)
        {
            // There is no material check here, so a pulse reaches HashiramaDragonFx by id even
            // when Begin was skipped.
            HashiramaDragonFx.Pulse(id, at, caster);
        }

        public static void HashiramaDragonEnd(int id) { HashiramaDragonFx.End(id); }

        public static void HashiramaTree(Vector3 feet, float radius, float height, float delay,
            float duration, bool solid, EventReference sound)
        {
            // The tree is built with no material check, unlike its neighbours.
            new GameObject("MOD_HashiramaTree").AddComponent<HashiramaTreeFx>().Init(
                feet, radius, height, delay, duration, solid, sound);
        }

        public static void HashiramaTangle(uint npcId, float seconds, float delay)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_HashiramaTangle").AddComponent<HashiramaTangleFx>().Init(npcId, seconds, delay);
        }

        public static void HashiramaGate(Vector3 floor, float yaw, float scale, float sink,
            float delay, float stay, EventReference sound)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_HashiramaGate").AddComponent<HashiramaGateFx>().Init(
                floor, yaw, scale, sink, delay, stay, sound);
        }

        public static void HashiramaPin(uint npcId, float seconds, float delay)
        {
            // The pin effect is spawned with no material check.
            new GameObject("MOD_HashiramaPin").AddComponent<HashiramaPinFx>().Init(npcId, seconds, delay);
        }

        public static void HashiramaHands(Vector3 floor, float yaw, float height, float duration, EventReference sound)
        {
            if (LineMaterial == null) return;
            // Reuses the Guanyin hands component, passing true as its last flag.
            new GameObject("MOD_HashiramaHands").AddComponent<GuanyinFx>().Init(
                floor, yaw, height, duration, sound, true);
        }

        public static void HashiramaPalm(Vector3 point, Vector3 from, float fall, float radius, EventReference impact)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_HashiramaPalm").AddComponent<GuanyinPalmFx>().Init(point, from, fall, radius, impact, true);
            // After the palm is spawned, one arm of the hands effect is pulsed with the same true
            // flag.
            GuanyinFx.PulseAnArm(true);
        }

        // ===== Hermione ============================================================

        public static void HermioneLeviosa(YAPYAP.Spell spell, uint targetId, float seconds, YAPYAP.Pawn caster)
        {
            if (LineMaterial == null) return;
            HermioneLevitateFx.Begin(spell, targetId, seconds, caster);
        }

        public static void HermioneLeviosaEnd(uint targetId, Vector3 at, EventReference sound)
        {
            // Ending and the sound both run with no material check.
            HermioneLevitateFx.End(targetId);
            PlaySound(sound, at);
        }

        public static void HermioneConfringo(Vector3 from, Vector3 to, float travel, EventReference impact)
        {
            // The bolt and the delayed burst are started without checking the material. The burst
            // gets the same travel time as the bolt.
            HermioneBoltFx.Fly(HermioneBoltFx.Kind.Fire, from, to, travel, HermioneFireHot,
                HermioneFireDeep, 0.16f);
            var b = new GameObject("MOD_HermioneConfringoBurst");
            b.AddComponent<HermioneDelayedBurst>().Init(to, travel, impact);
        }

        public static void HermioneRevelioPulse(Vector3 at, float radius)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_HermioneRevelio").AddComponent<HermionePulseFx>().Init(at, radius);
        }

        public static void HermioneOutlinePlayer(uint id, float seconds)
        {
            if (LineMaterial == null) return;
            var target = SakuraHeal.PawnById(id);
            // Nothing is drawn for a missing pawn, or for the local player's own pawn.
            if (target == null || target.isLocalPlayer) return;
            new GameObject("MOD_HermioneOutline").AddComponent<HermioneOutlineFx>().Init(target, seconds);
        }

        public static void HermioneTimeTurner(Vector3 from, Vector3 to, bool mine, EventReference sound)
        {
            // The sound plays at both ends of the jump.
            PlaySound(sound, from);
            PlaySound(sound, to);
            // The sepia flash runs only when the caller marks this jump as its own, and it runs
            // even without the material.
            if (mine) HermioneSepiaFlash.Show();
            if (LineMaterial == null) return;
            // one hourglass at the caster, one at the target
            new GameObject("MOD_HermioneHourglass").AddComponent<HermioneHourglassFx>().Init(from, true);
            new GameObject("MOD_HermioneHourglass").AddComponent<HermioneHourglassFx>().Init(to, false);
        }

        // ===== Hidan ===============================================================

        public static void HidanScythe(YAPYAP.Pawn caster, Vector3 start, float yaw, float radius,
            float seconds, float sweep, EventReference whoosh)
        {
            // The whoosh plays at the start point before the material check.
            PlaySound(whoosh, start);
            if (LineMaterial == null) return;
            new GameObject("MOD_HidanScythe").AddComponent<HidanScytheFx>().Init(caster, start, yaw, radius, seconds, sweep);
        }

        public static void HidanSpark(Vector3 at, float size)
        {
            if (LineMaterial == null) return;
            new GameObject("MOD_HidanSpark").AddComponent<HidanSparkFx>().Init(at, size, HidanBlood);
        }

        public static void HidanRitual(YAPYAP.Pawn caster, Vector3 center, uint targetId, float seconds, float radius)
        {
            if (LineMaterial == null || caster == null) return;
            // The ritual is tracked by the static HidanRitualFx. HidanRitualEnd later ends it by
            // the caster's id.
            HidanRitualFx.Begin(caster, center, targetId, seconds, radius);
        }

        public static void HidanRitualEnd(uint casterId) { HidanRitualFx.End(casterId); }

        public static void HidanRitualShare(uint casterId, uint targetId, Vector3 at, int damage)
        {
            // The flash runs before the spark, with no material check of its own. Only the spark
            // checks for the material.
            HidanRitualFx.Flash(casterId);
            // Spark size grows with damage: 0.8 + damage / 50. Damage 40 gives 1.6, damage 100
            // gives 2.8, which is clamped to 2.5, and zero or negative damage stays at 0.8.
            HidanSpark(at, Mathf.Clamp(0.8f + damage / 50f, 0.8f, 2.5f));
        }

        public static void HidanImmortal(YAPYAP.Pawn pawn, float seconds)
        {
            if (LineMaterial == null || pawn == null) return;
            HidanImmortalFx.Begin(pawn, seconds);
        }

        public static void HidanImmortalEnd(uint pawnId) { HidanImmortalFx.End(pawnId); }

        public static void HidanImmortalSaved(uint pawnId, Vector3 at)
        {
            // Saved is passed only the id and the point, with no material check.
            HidanImmortalFx.Saved(pawnId, at);
        }

        public static void HidanCut(YAPYAP.Pawn pawn, bool landed)
        {
            if (LineMaterial == null || pawn == null) return;
            // A single cut lasting 0.01 seconds, with a default, empty sound.
            new GameObject("MOD_HidanCut").AddComponent<HidanStabFx>().Init(pawn, 1, 0.01f, landed, default);
        }

        public static void HidanBaker(YAPYAP.Pawn pawn, int cuts, float seconds, EventReference sound)
        {
            if (LineMaterial == null || pawn == null) return;
            // Cuts are clamped to 1–60 and duration is kept at least 0.1 seconds; the landed flag
            // is always true here.
            new GameObject("MOD_HidanBaker").AddComponent<HidanStabFx>().Init(pawn, Mathf.Clamp(cuts, 1, 60), Mathf.Max(0.1f, seconds), true, sound);
        }
    }
}
