/*
 * Builds the client-side visuals and sounds for each wand attunement's spells. Most methods check
 * the shared LineMaterial, create a named GameObject and call Init on an effect component attached
 * to it, passing along positions, ids, durations and sound references. Others forward to static
 * Begin, MoveTo, Bite, Remove or End calls on effect classes, keyed by an int or uint id, so the
 * end call must carry the same id as the matching start. Sounds and shakes usually run before the
 * LineMaterial check, so they still play when visuals are skipped. MahitoHandle decodes parameters
 * packed into the four components of a Quaternion.
 */
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;
using Random = UnityEngine.Random;

namespace JujutsuWand;

// ---------------------------------------------------------------------------
// Visual + audio effects for the different wand attunements. Each effect is a
// small MonoBehaviour on its own GameObject.
// ---------------------------------------------------------------------------
internal static partial class Fx
{
    // ---- Lucario --------------------------------------------------------
    // Aura Sphere: a sphere flying from the origin to the target.
    public static void LucarioAuraSphere(Vector3 from, Vector3 end, uint npcId, float speed,
        EventReference impact)
    {
        // Without LineMaterial nothing happens at all, not even a sound: the impact reference is
        // only handed on to the component.
        if (LineMaterial == null) return;
        // Id 0 means there is no target, so the NPC lookup is skipped and a null transform and
        // null npc are passed along with the fixed end point.
        NpcBehaviour npc = npcId != 0 ? CharizardKit.NpcById(npcId) : null;
        GameObject go = new GameObject("MOD_LucarioSphere");
        go.AddComponent<LucarioSphereFx>().Init(from, end,
            npc != null ? npc.transform : null, npc, speed, impact);
    }

    // Force Palm: a push-out shockwave along the given direction.
    public static void LucarioForcePalm(Vector3 at, Vector3 dir, float reach, EventReference sound)
    {
        // The sound and the shake come before the LineMaterial check, so they still happen when
        // the shockwave visual is skipped.
        PlaySound(sound, at);
        Shake(at, 6f, 0.25f);
        if (LineMaterial == null) return;
        GameObject go = new GameObject("MOD_LucarioPalm");
        go.AddComponent<LucarioPalmFx>().Init(at, dir, reach);
    }

    // Extreme Speed: dash from start to destination.
    public static void LucarioExtremeSpeed(Vector3 start, Vector3 dest, EventReference sound)
    {
        // The sound is placed at the destination, not the start, and plays even without visuals.
        PlaySound(sound, dest);
        if (LineMaterial == null) return;
        GameObject go = new GameObject("MOD_LucarioSpeed");
        go.AddComponent<LucarioSpeedFx>().Init(start, dest);
    }

    // Aura Staff self-buff: aura around the wielder while active.
    public static void LucarioAuraStaff(Pawn caster, float seconds, float radius,
        EventReference sound)
    {
        // A null caster returns before the sound, because the sound position is read from the
        // caster's transform.
        if (caster == null) return;
        PlaySound(sound, caster.transform.position);
        if (LineMaterial == null) return;
        GameObject go = new GameObject("MOD_LucarioStaff");
        go.AddComponent<LucarioStaffFx>().Init(caster.transform, seconds, radius);
    }

    // ---- Pikachu --------------------------------------------------------
    // Luck Orb: an orb travelling from one point to another.
    public static void LuckOrb(Vector3 from, Vector3 to, float travel, float radius)
    {
        if (LineMaterial == null) return;
        GameObject go = new GameObject("MOD_LuckOrb");
        go.AddComponent<LuckOrbFx>().Init(from, to, travel, radius);
    }

    // Gloves: crackling fists punching near the player.
    public static void LuckGloves(Pawn pawn, int punches, float every, float reach)
    {
        if (LineMaterial == null) return;
        GameObject go = new GameObject("MOD_LuckGloves");
        go.AddComponent<LuckGlovesFx>().Init(pawn, punches, every, reach);
    }

    // Chain linking two bodies.
    public static void LuckChain(uint a, uint b, float seconds,
        Vector3 at, Vector3 wand, bool fromWand)
    {
        if (LineMaterial == null) return;
        GameObject go = new GameObject("MOD_LuckChain");
        go.AddComponent<LuckChainFx>().Init(a, b, seconds, at, wand, fromWand);
    }

    // Boots effect on the player for the duration.
    public static void LuckBoots(Pawn pawn, float seconds)
    {
        // Pawn is checked here because the component needs a live pawn; LuckGloves passes its pawn
        // on without this check.
        if (LineMaterial == null || pawn == null) return;
        GameObject go = new GameObject("MOD_LuckBoots");
        go.AddComponent<LuckBootsFx>().Init(pawn, seconds);
    }

    // Thundershock Storm around the player.
    public static void LuckStorm(Pawn pawn, float seconds, float radius)
    {
        if (LineMaterial == null || pawn == null) return;
        GameObject go = new GameObject("MOD_LuckStorm");
        go.AddComponent<LuckStormFx>().Init(pawn, seconds, radius);
    }

    // Thundershock Storm's strike: a bolt streaking down at the spot.
    public static void LuckSkyBolt(Vector3 at, bool struck)
    {
        // The second Shake argument is fixed at 14; struck only changes the third, 0.35 against
        // 0.2. The shake runs even when the bolt visual is skipped.
        Shake(at, 14f, struck ? 0.35f : 0.2f);
        if (LineMaterial == null) return;
        GameObject go = new GameObject("MOD_LuckBolt");
        // The bolt starts 12 units above the spot plus a random offset of up to 2 units, so
        // successive strikes slant differently. The final true marks this as a sky bolt, unlike
        // the false LuckArc passes to the same component.
        go.AddComponent<LuckBoltFx>().Init(
            at + Vector3.up * 12f + Random.insideUnitSphere * 2f,
            at, 0.45f, true);
    }

    // Generic volt arc between two world points.
    public static void LuckArc(Vector3 from, Vector3 to, float life)
    {
        if (LineMaterial == null) return;
        GameObject go = new GameObject("MOD_LuckArc");
        // Reuses the sky-bolt component with false and a caller-chosen lifetime, whereas the storm
        // strike always uses 0.45.
        go.AddComponent<LuckBoltFx>().Init(from, to, life, false);
    }

    // ---- Lugia ----------------------------------------------------------
    // Aeroblast: comet of wind towards the target.
    public static void LugiaAero(Vector3 from, Vector3 to, float travel, float radius)
    {
        if (LineMaterial == null) return;
        GameObject go = new GameObject("MOD_LugiaAero");
        go.AddComponent<LugiaAeroFx>().Init(from, to, travel, radius);
    }

    // Whirlwind: gust cone.
    public static void LugiaWhirl(Vector3 at, Vector3 fwd, float range, float angle)
    {
        if (LineMaterial == null) return;
        GameObject go = new GameObject("MOD_LugiaWhirl");
        go.AddComponent<LugiaGustFx>().Init(at, fwd, range, angle);
    }

    // Tailwind: a windy trail behind every living player.
    public static void LugiaTailwind(float seconds)
    {
        if (LineMaterial == null) return;
        // One trail component is created per living player on each call. Null or dead pawns are
        // skipped, so a player who dies later keeps any trail already made.
        foreach (Pawn pawn in ToshiroKit.Players())
        {
            if (pawn == null || pawn.IsDead) continue;
            GameObject go = new GameObject("MOD_LugiaTailwind");
            go.AddComponent<LugiaTrailFx>().Init(pawn, seconds, false);
        }
    }

    // Safeguard: a protective veil over every living player.
    public static void LugiaSafeguard(float seconds)
    {
        if (LineMaterial == null) return;
        // Same per-player pattern as Tailwind: each living pawn gets its own veil component for
        // the given seconds.
        foreach (Pawn pawn in ToshiroKit.Players())
        {
            if (pawn == null || pawn.IsDead) continue;
            GameObject go = new GameObject("MOD_LugiaSafeguard");
            go.AddComponent<LugiaVeilFx>().Init(pawn, seconds);
        }
    }

    // Sky Attack's windup.
    public static void LugiaSkyCharge(Pawn pawn, float seconds)
    {
        if (LineMaterial == null || pawn == null) return;
        GameObject go = new GameObject("MOD_LugiaSkyCharge");
        go.AddComponent<LugiaChargeFx>().Init(pawn, seconds);
    }

    // Sky Attack's dive: a dive into the aimed spot plus a hard rumble.
    public static void LugiaSkyDive(Vector3 from, Vector3 to)
    {
        // The shake is fixed at 14 and 0.5 and runs before the visual check, so the rumble happens
        // even without LineMaterial.
        Shake(to, 14f, 0.5f);
        if (LineMaterial == null) return;
        GameObject go = new GameObject("MOD_LugiaSkyDive");
        go.AddComponent<LugiaDiveFx>().Init(from, to);
    }

    // ---- Machamp --------------------------------------------------------
    // Dynamic Punch: a fist driving through the aim; the dazed victim spins
    // little stars.
    public static void MachampPunch(Vector3 from, Vector3 to, uint npcId, float dazed)
    {
        if (LineMaterial == null) return;
        GameObject go = new GameObject("MOD_MachampPunch");
        go.AddComponent<MachampFistFx>().Init(from, to);
        // The fist always spawns once visuals are on. The stars spawn only when the id resolves to
        // an NPC and dazed is positive, so a miss or a zero daze gives just the fist.
        NpcBehaviour npc = ToshiroKit.Npc(npcId);
        if (npc != null && dazed > 0f)
        {
            GameObject s = new GameObject("MOD_MachampStars");
            s.AddComponent<MachampStarsFx>().Init(npc, dazed);
        }
    }

    // Seismic Toss: the lifted body gets a trail + dust.
    public static void MachampTossLift(uint npcId, float seconds)
    {
        // The NPC is looked up first so that a missing body aborts both the dust burst and the
        // trail.
        NpcBehaviour npc = ToshiroKit.Npc(npcId);
        if (LineMaterial == null || npc == null) return;
        ToshiroKit.Burst(npc.transform.position + Vector3.up * 0.2f, 24, 3f, 0.25f, 0.7f,
            MachampDust, new Color(0.45f, 0.40f, 0.35f, 0.6f), 0.4f, 1.5f);
        GameObject go = new GameObject("MOD_MachampTossTrail");
        go.AddComponent<MachampTrailFx>().Init(npc.transform, seconds);
    }

    // Seismic Toss slam: ground cracks + dust ring + quake rumble.
    public static void MachampTossSlam(Vector3 at, float radius)
    {
        // The second Shake argument has a floor of 10: radius 2 gives max(10, 8) = 10, and radius
        // 5 gives 20. It runs even when visuals are skipped.
        Shake(at, Mathf.Max(10f, radius * 4f), 0.6f);
        if (LineMaterial == null) return;
        // Two rings sit at slightly different heights above the spot so they don't overlap in
        // depth. The outer dust ring spans 1.3 times the radius and the inner fist-colored ring
        // 0.8 times; for radius 4 that is 5.2 and 3.2.
        ToshiroKit.Ring(at + Vector3.up * 0.08f, 0.3f, radius * 1.3f,
            MachampDust, 0.35f, 0.6f);
        ToshiroKit.Ring(at + Vector3.up * 0.12f, 0.2f, radius * 0.8f,
            MachampFist, 0.15f, 0.4f);
        ToshiroKit.Burst(at + Vector3.up * 0.3f, 60, 6f, 0.3f, 0.9f,
            MachampDust, new Color(0.35f, 0.30f, 0.25f, 0.6f), 0.6f, 2f);
        GameObject go = new GameObject("MOD_MachampCracks");
        go.AddComponent<MachampCracksFx>().Init(at, radius);
    }

    // Bulk Up / Strength / No Guard: wielder auras (+ a flash for No Guard).
    public static void MachampBulk(Pawn pawn, float seconds)
    {
        if (LineMaterial == null || pawn == null) return;
        // The kind string names the aura; MachampAuraEnd must be given the same "bulk", "strength"
        // or "noguard" string to stop it.
        MachampAuraFx.Start(pawn, "bulk", seconds, new Color(1f, 0.35f, 0.15f, 1f), 0.8f);
    }

    public static void MachampStrength(Pawn pawn, float seconds)
    {
        if (LineMaterial == null || pawn == null) return;
        MachampAuraFx.Start(pawn, "strength", seconds, new Color(1f, 0.8f, 0.3f, 1f), 0.55f);
    }

    public static void MachampNoGuard(Pawn pawn, float seconds)
    {
        if (LineMaterial == null || pawn == null) return;
        MachampAuraFx.Start(pawn, "noguard", seconds, new Color(0.9f, 0.05f, 0.08f, 1f), 1.1f);
        ToshiroKit.Flash(pawn.transform.position + Vector3.up, 1.6f,
            new Color(1f, 0.1f, 0.1f, 0.5f), 0.4f);
    }

    // Stops the aura of the given kind.
    public static void MachampAuraEnd(Pawn pawn, string kind)
    {
        // There is no LineMaterial or null check here, so Stop receives the pawn and kind exactly
        // as given, even if no aura was ever started.
        MachampAuraFx.Stop(pawn, kind);
    }

    // ---- Mahito ---------------------------------------------------------
    // Handles the Mahito effect codes; returns false for codes it doesn't own.
    public static bool MahitoHandle(Spell spell, int code, Vector3 position, Quaternion rotation)
    {
        // A null spell leaves both data and caster null; impact sounds then fall back to a default
        // EventReference.
        SpellData data = spell != null ? spell.spellData : null;
        Pawn caster = spell != null && spell.NetworkcasterIdentity != null
            ? spell.NetworkcasterIdentity.GetComponent<Pawn>() : null;
        // The Quaternion acts as four float slots, not a rotation. Ids travel as floats and are
        // rounded back with RoundToInt before the uint cast; for example, 17.0001 becomes 17.
        switch (code)
        {
            case MahitoTouchCode:
                // Codes this method owns return true even when the visual is skipped, so the
                // caller still treats the code as handled.
                if (LineMaterial == null) return true;
                new GameObject("MOD_MahitoTouch").AddComponent<MahitoTouchFx>()
                    .Init(Who.Named(rotation.x, caster), position);
                Smack(position, data != null ? data.impactEvent : default);
                return true;
            case MahitoReshapeCode:
                // The reshape begin and end codes do not check LineMaterial. Begin takes an id
                // from x, a float from y and an int from z; End pairs with it through the same id
                // in x and an int in y.
                MahitoReshapeFx.Begin((uint)Mathf.RoundToInt(rotation.x),
                    rotation.y, Mathf.RoundToInt(rotation.z));
                return true;
            case MahitoReshapeEndCode:
                MahitoReshapeFx.End((uint)Mathf.RoundToInt(rotation.x),
                    Mathf.RoundToInt(rotation.y));
                return true;
            case MahitoPlayerReshapeCode:
                // Player reshape uses the same slot layout as the NPC reshape codes, but a
                // separate effect class.
                MahitoPlayerReshapeFx.Begin((uint)Mathf.RoundToInt(rotation.x),
                    rotation.y, Mathf.RoundToInt(rotation.z));
                return true;
            case MahitoPlayerReshapeEndCode:
                MahitoPlayerReshapeFx.End((uint)Mathf.RoundToInt(rotation.x),
                    Mathf.RoundToInt(rotation.y));
                return true;
            case MahitoTossCode:
                if (LineMaterial == null) return true;
                // Toss reverses the touch layout: y goes to Who.Named, and x is passed as a float
                // to Init.
                new GameObject("MOD_MahitoToss").AddComponent<MahitoTossFx>()
                    .Init(Who.Named(rotation.y, caster), position, rotation.x);
                return true;
            case MahitoBruteCode:
                // The brute spawns without a LineMaterial check. Its id comes from x, floats from
                // y and z, and an int from w.
                new GameObject("MOD_MahitoBrute").AddComponent<MahitoBruteFx>()
                    .Init((uint)Mathf.RoundToInt(rotation.x), rotation.y, rotation.z,
                        Mathf.RoundToInt(rotation.w));
                return true;
            case MahitoBruteHitCode:
                // x, y and z form a direction vector for the slash; w is unused by this code.
                Slash(position, new Vector3(rotation.x, rotation.y, rotation.z),
                    new Color(0.95f, 0.8f, 0.8f, 1f), new Color(0.55f, 0.15f, 0.3f, 1f),
                    0.7f, 1, 2);
                Smack(position, data != null ? data.impactEvent : default);
                return true;
            case MahitoBruteGoneCode:
                // The brute id is forgotten first. GamePoof runs before LineMaterial is tested, so
                // it is attempted even without visuals. If it returns false, the full bit burst of
                // size 1 with 30 pieces plays. If it returns true, a smaller 0.8 burst with 18
                // pieces accompanies it. Both bursts need LineMaterial.
                MahitoBruteFx.Forget((uint)Mathf.RoundToInt(rotation.x));
                if (!GamePoof(position + Vector3.up, 1f) && LineMaterial != null)
                    MahitoBits.Burst(position + Vector3.up, 1f, 30);
                else if (LineMaterial != null)
                    MahitoBits.Burst(position + Vector3.up, 0.8f, 18);
                return true;
            case MahitoIsomerCode:
                if (LineMaterial == null) return true;
                new GameObject("MOD_MahitoIsomer").AddComponent<MahitoIsomerFx>()
                    .Init(position,
                        new Vector3(rotation.x, 0f, rotation.y),
                        rotation.z, rotation.w,
                        data != null ? data.impactEvent : default);
                return true;
            case MahitoDomainCode:
                if (LineMaterial == null) return true;
                // The domain key travels in w here but in x for the end code, so a sender must
                // place the same rounded number in each slot. Unlike the begin code, the end code
                // runs without LineMaterial.
                MahitoDomainFx.Begin(Mathf.RoundToInt(rotation.w), position,
                    rotation.x, rotation.y);
                return true;
            case MahitoDomainEndCode:
                MahitoDomainFx.End(Mathf.RoundToInt(rotation.x));
                return true;
            // Returning false lets the caller offer the code to other handlers.
            default:
                return false;
        }
    }

    public static Material MahitoMat(Color c, float glow)
    {
        // Delegates to DagonPalette.Get with the same color and glow.
        return DagonPalette.Get(c, glow);
    }


    // ---- Malfoy ----------------------------------------------------------
    // Everte: a gust from the wand to the target + a spin effect on them.
    public static void MalfoyEverte(Vector3 from, Vector3 at, uint targetId,
        EventReference impact)
    {
        PlaySound(impact, at);
        if (LineMaterial == null) return;
        // The gust beam is drawn before the spin component is attached; the sound has already
        // played.
        Beam(from, at, MalfoyGust, 0.07f, 0.25f);
        GameObject go = new GameObject("MOD_MalfoyEverte");
        go.AddComponent<MalfoySpinFx>().Init(at, targetId);
    }

    // Serpent: spawn, move, bite and vanish events.
    public static void MalfoySerpent(int id, Vector3 at, float seconds, float yaw)
    {
        if (LineMaterial == null) return;
        // The lifetime is clamped to 0.5–60 s, so 0.1 becomes 0.5 and 120 becomes 60. The move,
        // bite and gone calls below have no LineMaterial check and act only on the id.
        MalfoySerpentFx.Begin(id, at, Mathf.Clamp(seconds, 0.5f, 60f), yaw);
    }

    public static void MalfoySerpentMove(int id, Vector3 at)
    {
        MalfoySerpentFx.MoveTo(id, at);
    }

    public static void MalfoySerpentBite(int id, Vector3 at, EventReference impact)
    {
        PlaySound(impact, at);
        MalfoySerpentFx.Bite(id, at);
    }

    public static void MalfoySerpentGone(int id, Vector3 at)
    {
        // The serpent is ended before the poof, which sits 0.3 units above the spot and needs
        // LineMaterial.
        MalfoySerpentFx.End(id);
        if (LineMaterial != null) Poof(at + Vector3.up * 0.3f);
    }

    // Cabinet: one cabinet per slot; using it rattles both ends.
    public static void MalfoyCabinet(uint owner, int slot, Vector3 at, float yaw)
    {
        if (LineMaterial == null) return;
        MalfoyCabinetFx.Place(owner, slot, at, yaw);
    }

    public static void MalfoyCabinetUse(Vector3 from, Vector3 to, EventReference sound)
    {
        // Both ends get the sound and a rattle whether or not visuals are on; only the poofs, one
        // unit up, depend on LineMaterial.
        PlaySound(sound, from);
        PlaySound(sound, to);
        MalfoyCabinetFx.Rattle(from);
        MalfoyCabinetFx.Rattle(to);
        if (LineMaterial != null)
        {
            Poof(from + Vector3.up);
            Poof(to + Vector3.up);
        }
    }

    public static void MalfoyCabinetClear(uint owner)
    {
        MalfoyCabinetFx.Clear(owner);
    }

    // Powder cloud until it runs out.
    public static void MalfoyPowder(Pawn caster, Vector3 at, float radius,
        float seconds, int id)
    {
        // The powder is created without a LineMaterial check. Radius is clamped to 1–30 and
        // seconds to 0.5–60; for example, radius 50 becomes 30.
        GameObject go = new GameObject("MOD_MalfoyPowder");
        go.AddComponent<MalfoyPowderFx>().Init(caster, at, Mathf.Clamp(radius, 1f, 30f),
            Mathf.Clamp(seconds, 0.5f, 60f), id);
    }

    // Fiend: spawn, head movement and end events.
    public static void MalfoyFiend(int id, Vector3 at, float seconds,
        EventReference roar)
    {
        PlaySound(roar, at);
        if (LineMaterial == null) return;
        // The fiend's lifetime is clamped more widely than the other Malfoy effects, to 1–90 s.
        MalfoyFiendFx.Begin(id, at, Mathf.Clamp(seconds, 1f, 90f));
    }

    public static void MalfoyFiendMove(int id, Vector3 head)
    {
        MalfoyFiendFx.MoveTo(id, head);
    }

    public static void MalfoyFiendEnd(int id, Vector3 at)
    {
        MalfoyFiendFx.End(id);
        // The fiend is ended first; the closing burst of size 1.6 appears only with LineMaterial.
        if (LineMaterial != null) JogoBurstFx.Spawn(at, 1.6f);
    }

    // ===================================================================
    // Mayuri: slash, paralysis, doll, puddle, drug cloud, beast
    // ===================================================================

    // Jizo: slash cone at the spot.
    public static void MayuriJizoSlash(Vector3 at, Vector3 dir, float range,
        float angle, EventReference impact)
    {
        PlaySound(impact, at);
        if (LineMaterial == null) return;
        new GameObject("MOD_MayuriJizo").AddComponent<MayuriSlashFx>()
            .Init(at, dir, range, angle);
    }

    // Paralysis marker on the held body.
    public static void MayuriParalyzed(uint npcId, float seconds)
    {
        if (LineMaterial == null) return;
        new GameObject("MOD_MayuriParalyzed").AddComponent<MayuriParalyzedFx>()
            .Init(npcId, seconds);
    }

    // Doll: spawn, move and explode events.
    public static void MayuriDoll(int id, Vector3 at, float life, float yaw)
    {
        if (LineMaterial == null) return;
        new GameObject("MOD_MayuriDoll").AddComponent<MayuriDollFx>()
            .Init(id, at, life, yaw);
    }

    public static void MayuriDollMove(int id, Vector3 at)
    {
        MayuriDollFx.MoveTo(id, at);
    }

    public static void MayuriDollBoom(int id, Vector3 at, float radius,
        EventReference impact)
    {
        // The doll is removed before the sound and the visual check, so it is cleared even when
        // the explosion isn't drawn.
        MayuriDollFx.Remove(id);
        PlaySound(impact, at);
        if (LineMaterial == null) return;
        new GameObject("MOD_MayuriBoom").AddComponent<MayuriBoomFx>()
            .Init(at, radius);
    }

    // Puddle form on the player.
    public static void MayuriPuddle(Pawn pawn, float seconds)
    {
        if (LineMaterial == null || pawn == null) return;
        // MayuriPuddleEnd must be called with the same pawn, and it runs without a LineMaterial
        // check.
        MayuriPuddleFx.Begin(pawn, seconds);
    }

    public static void MayuriPuddleEnd(Pawn pawn)
    {
        MayuriPuddleFx.End(pawn);
    }

    // Drug cloud on the floor.
    public static void MayuriDrugCloud(Vector3 floor, float radius, float seconds)
    {
        if (LineMaterial == null) return;
        new GameObject("MOD_MayuriDrug").AddComponent<MayuriDrugFx>()
            .Init(floor, radius, seconds);
    }

    // Beast: sweeps the aimed cone.
    public static void MayuriBeast(Vector3 at, float yaw, float seconds,
        float range, float angle, EventReference sound)
    {
        PlaySound(sound, at);
        if (LineMaterial == null) return;
        new GameObject("MOD_MayuriBeast").AddComponent<MayuriBeastFx>()
            .Init(at, yaw, seconds, range, angle);
    }

    // ---- Megumi ----------------------------------------------------------
    // Hand sign on the caster.
    public static void MegumiHandSign(Pawn caster)
    {
        if (LineMaterial == null || caster == null) return;
        new GameObject("MOD_MegumiHandSign").AddComponent<MegumiHandSignFx>().Init(caster);
    }

    // Shadow pool on the floor.
    public static void MegumiPool(Vector3 at, float life, float size)
    {
        if (LineMaterial == null) return;
        new GameObject("MOD_MegumiPool").AddComponent<MegumiPoolFx>().Init(at, life, size);
    }

    // Wolf: spawn, bite and vanish events.
    public static void MegumiWolf(uint decoyId, float duration, float rise, bool white)
    {
        if (LineMaterial == null) return;
        MegumiWolfFx.Begin(decoyId, duration, rise, white);
    }

    public static void MegumiWolfBite(Vector3 at, Vector3 dir, EventReference sound)
    {
        // The bite sound runs before the visual check; the wolf bite and a splash of 10 at size
        // 0.5 need LineMaterial.
        Smack(at, sound);
        if (LineMaterial == null) return;
        MegumiWolfFx.Bite(at, dir);
        MegumiSplash(at, 0.5f, 10);
    }

    // Without a wolf to sink away, a short pool marks the spot instead.
    public static void MegumiWolfGone(uint decoyId, Vector3 at)
    {
        if (LineMaterial == null) return;
        // When Gone returns false, a 1.4 s pool of size 0.8 is placed on the ground found below a
        // point half a unit above the spot, with 3 as the third argument to GroundBelow.
        if (!MegumiWolfFx.Gone(decoyId))
            MegumiPool(Combat.GroundBelow(at + Vector3.up * 0.5f, null, 3f), 1.4f, 0.8f);
    }

    // Bird: follows the spell, then dives at the target.
    public static void MegumiBird(Spell spell, Pawn caster, Vector3 from, float duration)
    {
        if (LineMaterial == null || spell == null) return;
        MegumiBirdFx.Begin(spell, caster, from, duration);
    }

    // Without a bird to dive, a zap from above hits the target instead.
    public static void MegumiBirdDive(Spell spell, Vector3 target, uint targetId, float dive,
        EventReference impact)
    {
        if (LineMaterial == null) return;
        // Dive receives the impact sound itself. Only when it returns false does this method draw
        // a zap from 4 units above the target and play the sound.
        if (!MegumiBirdFx.Dive(spell, target, targetId, dive, impact))
        {
            Zap(target + Vector3.up * 4f, target);
            PlaySound(impact, target);
        }
    }

    // Elephant falling onto the floor.
    public static void MegumiElephant(Spell spell, Vector3 floor, float yaw, float size,
        float fall, EventReference impact)
    {
        if (LineMaterial == null || spell == null) return;
        new GameObject("MOD_MegumiElephant").AddComponent<MegumiElephantFx>()
            .Init(spell, floor, yaw, size, fall, impact);
    }

    // ---- Madara ----------------------------------------------------------
    public static void MadaraSusanoo(Pawn pawn, float duration, float speed, float climb,
        EventReference sound)
    {
        if (pawn == null) return;
        // The config value is read once and used both for the local third-person hold and for the
        // mount component.
        bool tp = Cfg.MadaraSusanooThirdPerson.Value;
        // Only the local player's view is held, and for 1 s longer than the mount lasts; for
        // example, duration 8 holds for 9 s.
        if (pawn.isLocalPlayer && tp)
            ThirdPersonHold.Hold(pawn, "mount", 1f + duration);
        PlaySound(sound, pawn.transform.position);
        // The mount starts even without LineMaterial, so its behaviour does not depend on visuals
        // being available.
        MountFx.Begin<MadaraSusanooFx>(pawn, duration, speed, climb, tp);
    }

    public static void MadaraSusanooEnd(Pawn pawn)
    {
        // End is called only when the pawn's current mount is a Susanoo, so other mounts are left
        // alone.
        if (pawn != null && MountFx.For(pawn) is MadaraSusanooFx fx) fx.End();
    }

    // Susanoo blocked an attack: flash over the caster + a beam toward the
    // attacker.
    public static void MadaraSusanooBlock(Pawn pawn, uint attackerId, EventReference sound)
    {
        // Without an active Susanoo on the pawn, nothing happens: no flash, beam or sound.
        if (pawn == null || MountFx.For(pawn) is not MadaraSusanooFx fx) return;
        fx.Flash();
        // An attacker id of 0, or one not in the client's spawned table, gives only the flash.
        // Otherwise a beam runs from 2 units above the caster to the center of the attacker's
        // bounds.
        if (attackerId != 0
            && NetworkClient.spawned.TryGetValue(attackerId, out NetworkIdentity ai)
            && ai != null)
        {
            Vector3 a = pawn.transform.position + Vector3.up * 2f;
            Vector3 t = Transmute.BoundsOf(ai.gameObject).center;
            Beam(a, t, MadaraBlue, 0.25f, 0.35f);
            PlaySound(sound, t);
        }
    }

    public static void MadaraMeteor(Vector3 at, float fall, float delay, float yaw,
        float r1, float r2, EventReference impact)
    {
        if (LineMaterial == null) return;
        GameObject go = new GameObject("MOD_MadaraMeteor");
        go.AddComponent<MadaraMeteorFx>().Init(at, fall, delay, yaw, r1, r2, impact);
    }

    // Limbo: swirl at the spell spot.
    public static void MadaraLimboSwirl(Vector3 at, float riseAt)
    {
        if (LineMaterial == null) return;
        GameObject go = new GameObject("MOD_MadaraLimboSwirl");
        // The component receives the rise time shifted by 1.2 s.
        go.AddComponent<MadaraSwirlFx>().Init(at, riseAt + 1.2f);
    }

    // Limbo clone on the decoy: an aura for the owner, hidden for others.
    public static void MadaraLimboClone(uint decoyId, float duration, bool mine)
    {
        // No LineMaterial check here; the decoy must already be spawned on this client, and the
        // effect lasts 5 s longer than the given duration.
        if (!NetworkClient.spawned.TryGetValue(decoyId, out NetworkIdentity iden) || iden == null)
            return;
        // The object name differs by owner only; the mine flag passed to Init selects the aura or
        // the hidden version.
        GameObject go = new GameObject(mine ? "MOD_MadaraLimboAura" : "MOD_MadaraLimboHide");
        go.AddComponent<MadaraLimboCloneFx>().Init(iden.gameObject, duration + 5f, mine);
    }

    public static void MadaraShadowBurst(Vector3 at, float size)
    {
        if (LineMaterial == null) return;
        GameObject go = new GameObject("MOD_MadaraShadowBurst");
        go.transform.position = at;
        ParticleSystem ps = NewParticles(go.transform, "shadow", 120, -0.05f);
        // The particle count scales with a clamped size while the spread, speed and particle size
        // use the raw size. Size 1 gives 24 particles, 0.1 clamps to 0.3 and gives 7, and 5 clamps
        // to 3 and gives 72.
        int n = Mathf.RoundToInt(24f * Mathf.Clamp(size, 0.3f, 3f));
        for (int i = 0; i < n; i++)
            Emit(ps, at + Random.insideUnitSphere * 0.3f * size,
                Random.onUnitSphere * Random.Range(0.6f, 2.4f) * size,
                Random.Range(0.15f, 0.4f) * size, Random.Range(0.4f, 0.9f),
                new Color(MadaraShadow.r, MadaraShadow.g, MadaraShadow.b, 0.75f));
        // The object is destroyed after 1.5 s, which outlasts the longest emitted lifetime of 0.9
        // s.
        UnityEngine.Object.Destroy(go, 1.5f);
    }

    // Trap on the held body (NPC id).
    public static void MadaraTrap(uint npcId, Vector3 at, float duration, float firstStab,
        float interval, EventReference stab)
    {
        if (LineMaterial == null) return;
        // Trap start and end are keyed by the NPC id; MadaraTrapEnd runs without a LineMaterial
        // check.
        MadaraTrapFx.Begin(npcId, at, duration, firstStab, interval, stab);
    }
    public static void MadaraTrapEnd(uint npcId)
    {
        MadaraTrapFx.End(npcId);
    }

    // Moon sky, only for a local player within twice the radius.
    public static void MadaraMoon(Vector3 center, float duration, float radius, float yaw)
    {
        if (LineMaterial == null) return;
        // With no local pawn the distance test is skipped and the moon is shown anyway.
        Pawn local = Pawn.LocalInstance;
        if (local != null)
        {
            float d2 = (local.transform.position - center).sqrMagnitude;
            // The squared distance is compared with (2r)²: for radius 10 the limit is 400, so
            // players within 20 units see the moon.
            if (d2 > radius * radius * 4f) return;
        }
        GameObject go = new GameObject("MOD_MadaraMoon");
        go.AddComponent<MadaraMoonFx>().Init(duration, yaw);
    }
}
