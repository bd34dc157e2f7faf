using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Shared helpers for the spells' visuals and sounds, and the entry points that start each spell's effects.
    /// </summary>
    internal static partial class Fx
    {
        /// <summary>A shared unlit, transparent material the moves stamp their colours onto.</summary>
        public static Material LineMaterial
        {
            get
            {
                if (lineMaterial != null)
                    return lineMaterial;
                if (shaderChecked)
                    return null;
                // Set before the shader search, so the search and its warning happen only once;
                // after a failure every later read returns null straight away.
                shaderChecked = true;

                // The first shader found wins. Only the first two in this order count as
                // transparent for SupportsTransparency.
                Shader shader = Shader.Find("Sprites/Default");
                if (shader == null)
                    shader = Shader.Find("UI/Default");
                if (shader == null)
                    shader = Shader.Find("Universal Render Pipeline/Unlit");
                if (shader == null)
                    shader = Shader.Find("Unlit/Color");
                if (shader == null)
                {
                    Plugin.Log.LogWarning("No unlit shader found; spell visuals will be skipped.");
                    return null;
                }
                // HideAndDontSave keeps the material out of the hierarchy and out of scene saving
                // and unloading, so one instance lasts for the whole session.
                lineMaterial = new Material(shader)
                {
                    name = "JJK_Line",
                    hideFlags = HideFlags.HideAndDontSave,
                };
                Plugin.Log.LogInfo("Spell visuals use shader: " + shader.name);
                return lineMaterial;
            }
        }

        /// <summary>
        /// True only for Sprites/Default or UI/Default. The URP Unlit and Unlit/Color fallbacks are
        /// treated as not supporting transparency, and so is having no material at all.
        /// </summary>
        public static bool SupportsTransparency
        {
            get
            {
                // Reading LineMaterial here may run the one-time shader search.
                Material m = LineMaterial;
                return m != null
                    && (m.shader.name == "Sprites/Default" || m.shader.name == "UI/Default");
            }
        }

        /// <summary>
        /// Sets both _BaseColor (URP Unlit) and _Color (the built-in fallbacks), so the colour
        /// takes whichever shader LineMaterial picked. A null material is ignored.
        /// </summary>
        public static void SetColor(Material m, Color c)
        {
            if (m == null)
                return;
            if (m.HasProperty("_BaseColor"))
                m.SetColor("_BaseColor", c);
            if (m.HasProperty("_Color"))
                m.SetColor("_Color", c);
            GameLook.SetColor(m, c);
        }

        /// <summary>Plays one of the game's own audio events at a position.</summary>
        public static void PlaySound(FMODUnity.EventReference ev, Vector3 position)
        {
            // Audio errors are caught and logged, so a bad sound never stops the visuals that
            // follow the call.
            try
            {
                // A null event or a missing AudioManager service plays nothing and logs nothing.
                if (!ev.IsNull && Service.Get(out AudioManager audio))
                    audio.PlayEvent(ev, position, 1f, true, null, true);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("Sound failed: " + ex.Message);
            }
        }

        /// <summary>
        /// The game's own spawn puff. Returns false if it is turned off, missing or the game refuses it;
        /// a failure is only warned about once.
        /// </summary>
        public static bool GamePoof(Vector3 center, float radius = 0.5f)
        {
            // These cases return false quietly, with no warning, and callers fall back to their
            // own effect.
            if (!Cfg.GameEffects.Value || GameParts.PoofVfx == null || VfxManager.Instance == null)
                return false;
            try
            {
                VfxManager.Instance.SpawnVfx(GameParts.PoofVfx, center, Quaternion.identity, null, 2f);
                // A radius of 0.9 or less gets one puff. Above that, extra puffs number
                // round(radius × 2) clamped to 2–4: 0.95 gives 2 extra, 1.5 gives 3, and 3 gives
                // 6, which clamps to 4.
                if (radius > 0.9f)
                {
                    // A larger puff is a few more of the same one around it, not a different prefab.
                    int puffs = Mathf.Clamp(Mathf.RoundToInt(radius * 2f), 2, 4);
                    for (int i = 0; i < puffs; i++)
                    {
                        Vector3 d = UnityEngine.Random.onUnitSphere;
                        // Flattens the vertical spread to 60%, so the extra puffs sit more around
                        // the centre than above or below it.
                        d.y *= 0.6f;
                        VfxManager.Instance.SpawnVfx(GameParts.PoofVfx,
                            center + d * radius * UnityEngine.Random.Range(0.45f, 0.8f),
                            Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f), null, 2f);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Only the first failure is logged, but the game's puff is still tried on every
                // later call, and each failure returns false so the caller can draw its own smoke.
                if (!poofFailed)
                    Plugin.Log.LogWarning("The game's magic poof failed (" + ex.Message
                        + "); using the mod's own smoke.");
                poofFailed = true;
                return false;
            }
        }

        /// <summary>A two-point world-space line on the shared line material.</summary>
        public static LineRenderer NewLine(Transform parent, string name)
        {
            GameObject go = new GameObject(name);
            // The local position is not kept, but since the line uses world space, its points are
            // world positions whatever the parent.
            go.transform.SetParent(parent, false);
            LineRenderer lr = go.AddComponent<LineRenderer>();
            lr.useWorldSpace = true;
            lr.positionCount = 2;
            lr.numCapVertices = 2;
            lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            lr.receiveShadows = false;
            // View alignment turns the line's width toward the camera, so a two-point line reads
            // as a flat streak from any angle.
            lr.alignment = LineAlignment.View;
            lr.sharedMaterial = LineMaterial;
            return lr;
        }

        // ---------------------------------------------------------------- effect spawners

        public static void Slash(Vector3 center, Vector3 viewDir, Color core, Color edge,
            float scale, int minCuts = 1, int maxCuts = 2)
        {
            // Every spawner returns early when no shader was found, so nothing is created that
            // would render without a material.
            if (LineMaterial == null)
                return;
            GameObject go = new GameObject("JJK_Slash");
            go.transform.position = center;
            // Random.Range with ints excludes its upper bound, so the +1 lets maxCuts itself be
            // chosen: minCuts 2 and maxCuts 4 give 2, 3 or 4 cuts.
            go.AddComponent<SlashFx>().Init(viewDir, core, edge, scale,
                UnityEngine.Random.Range(minCuts, maxCuts + 1));
        }

        /// <summary>A straight line-renderer beam from one point to another, fading out.</summary>
        public static void Beam(Vector3 from, Vector3 to, Color color, float width, float life)
        {
            if (LineMaterial == null)
                return;
            GameObject go = new GameObject("JJK_Beam");
            go.AddComponent<BeamFx>().Init(from, to, color, width, life);
        }

        // ---------------------------------------------------------------- Absol

        /// <summary>The crescent cut in front of the caster.</summary>
        public static void AbsolSlash(Vector3 center, Vector3 fwd, float reach, float width, bool crit)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_AbsolSlash").AddComponent<AbsolCrescentFx>()
                .Init(center, fwd, reach, width, crit);
        }

        /// <summary>The claw streak from one point to another.</summary>
        public static void AbsolSucker(Vector3 from, Vector3 to, bool boosted)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_AbsolSucker").AddComponent<AbsolClawFx>().Init(from, to, boosted);
        }

        /// <summary>The mark on a held body, for the length of the hold.</summary>
        public static void AbsolMeanLook(uint npcId, Vector3 center, float radius, float seconds)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_AbsolMeanLook").AddComponent<AbsolMeanLookFx>()
                .Init(ToshiroKit.Npc(npcId), center, radius, seconds);
        }

        /// <summary>
        /// The casting pulse, and for the caster's own machine the sense itself, for the span of the buff.
        /// </summary>
        public static void AbsolSense(Pawn pawn, float seconds, float radius)
        {
            if (LineMaterial == null || pawn == null)
                return;
            // The pulse shows wherever this runs; the sense only for the local player.
            ToshiroKit.Ring(pawn.transform.position + Vector3.up * 0.1f, 0.3f, 4f, AbsolDark, 0.25f, 0.8f);
            // isLocalPlayer is Mirror's flag for the player this machine controls, so every
            // machine sees the pulse but only the caster's machine gets the sense.
            if (pawn.isLocalPlayer)
                new GameObject("MOD_AbsolSense").AddComponent<AbsolSenseFx>().Init(pawn, seconds, radius);
        }

        /// <summary>The song's zone, for its length.</summary>
        public static void AbsolPerish(Vector3 center, float radius, float seconds)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_AbsolSong").AddComponent<AbsolSongFx>().Init(center, radius, seconds);
        }

        /// <summary>The countdown mark over one body, riding it.</summary>
        public static void AbsolPerishMark(uint npcId, float seconds)
        {
            // No mark is made when the id gives no body on this machine.
            NpcBehaviour npc = ToshiroKit.Npc(npcId);
            if (LineMaterial == null || npc == null)
                return;
            new GameObject("MOD_AbsolDoom").AddComponent<AbsolDoomFx>().Init(npc, seconds);
        }

        // ---------------------------------------------------------------- Ace

        public static void AceFlames(NpcBehaviour npc, float seconds)
        {
            // The Ace effects are gated on OnePieceFx.On rather than on LineMaterial.
            if (!OnePieceFx.On || npc == null)
                return;
            OnePieceClingFx.On(npc.transform, seconds, AceFlame, AceDeep, 40f, 1.5f, 0.22f);
        }

        /// <summary>The fireball flying from one point to another and blowing up there.</summary>
        public static void AceFireball(OnePieceSpell spell, Vector3 from, Vector3 to, float travel,
            float radius, float size, bool fist)
        {
            if (!OnePieceFx.On)
                return;
            new GameObject("MOD_AceFireball").AddComponent<AceFireballFx>()
                .Init(spell, from, to, travel, radius, size, fist);
        }

        /// <summary>One firefly, sent from a point to a body after a delay.</summary>
        public static void AceFirefly(NpcBehaviour npc, Vector3 from, float delay, int index)
        {
            if (!OnePieceFx.On)
                return;
            new GameObject("MOD_AceFirefly").AddComponent<AceFireflyFx>()
                .Init(npc, from, delay, index);
        }

        /// <summary>The flame wall, for its length.</summary>
        public static void AceWall(Vector3 center, Vector3 flat, float width, float seconds)
        {
            if (!OnePieceFx.On)
                return;
            new GameObject("MOD_AceWall").AddComponent<AceWallFx>().Init(center, flat, width, seconds);
        }

        /// <summary>
        /// The burst on the caster and two flame layers riding the body for the given seconds.
        /// </summary>
        public static void AceBody(Pawn pawn, float seconds)
        {
            if (!OnePieceFx.On || pawn == null)
                return;
            // The burst sits a metre up, at the body's middle rather than its feet.
            OnePieceFx.Burst(pawn.transform.position + Vector3.up, 1.2f, AceCore, AceFlame, 30);
            // Two layers of flame clinging to the body.
            OnePieceClingFx.On(pawn.transform, seconds, AceFlame, AceCore, 60f, 1.6f, 0.26f);
            OnePieceClingFx.On(pawn.transform, seconds, AceDeep, AceFlame, 25f, 2.2f, 0.4f);
        }

        /// <summary>The sun growing over the caster as it charges.</summary>
        public static void AceSunGrow(Pawn pawn, float charge)
        {
            if (!OnePieceFx.On || pawn == null)
                return;
            new GameObject("MOD_AceSun").AddComponent<AceSun>().Init(pawn, charge);
        }

        // ---------------------------------------------------------------- Aizen

        public static void AizenKurohitsugi(uint npcId, Vector3 feet, float close, FMODUnity.EventReference impact)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_AizenCoffin").AddComponent<AizenCoffinFx>()
                .Init(npcId, feet, Mathf.Clamp(close, 0.2f, 4f), impact);
        }

        /// <summary>
        /// The lightning cannon: three jittered forks and a beam from one point to another, the
        /// strike with an optional blast, and sparks strung along the bolt.
        /// </summary>
        public static void AizenRaikoho(Vector3 from, Vector3 to, float width, float blast)
        {
            if (LineMaterial == null)
                return;
            // Width is clamped to 0.3–6, so the fork jitter, the beam and the bolt's spread stay
            // bounded. For example, width 10 becomes 6 and the beam is 2.7 wide.
            float w = Mathf.Clamp(width, 0.3f, 6f);

            // Three jittered forks of the bolt.
            for (int i = 0; i < 3; i++)
                SoulReaperDraw.Bolt(from + UnityEngine.Random.insideUnitSphere * w * 0.15f,
                    to + UnityEngine.Random.insideUnitSphere * w * 0.2f,
                    AizenBolt, 0.05f + i * 0.02f, 0.35f + i * 0.08f, 0.25f * w);
            // The beam's width follows the clamped width: 0.45 × w.
            Beam(from, to, new Color(1f, 0.95f, 0.7f, 0.8f), w * 0.45f, 0.3f);

            // The strike.
            SoulReaperDraw.Burst(to, AizenBolt, 50, 7f, 0.14f, 0.5f, 0f, Color.white);
            // A blast of 0.1 or less gets only the strike burst and shake, with no ring or sphere.
            if (blast > 0.1f)
            {
                // The ring reaches 1.3 × blast. A Unity sphere primitive is 1 unit across, so
                // scaling it to 2 × blast gives a sphere of radius blast.
                SoulReaperDraw.Ring(to, Vector3.up, 0.3f, blast * 1.3f, AizenBolt, 0.18f, 0.5f);
                SoulReaperDraw.Shape(PrimitiveType.Sphere, to, Quaternion.identity,
                    Vector3.one * 0.3f, Vector3.one * blast * 2f, new Color(1f, 0.92f, 0.6f, 0.6f), 0.35f, 0.1f);
            }
            SoulReaperDraw.Shake(to, 15f, 0.35f);

            // Sparks strung along the bolt.
            Vector3 v = to - from;
            // One spark per metre of bolt, clamped to 2–40, with three particles each: a 12.4 m
            // bolt gives 12 × 3 = 36 particles, and a 100 m bolt is capped at 40 × 3 = 120.
            int sparks = Mathf.Clamp(Mathf.RoundToInt(v.magnitude), 2, 40);
            ParticleSystem ps = NewParticles(
                SoulReaperDraw.Holder("AizenSparks", from, 0.8f).transform, "sparks", 200, 0.6f);
            // Each spark lands at a random point between the two ends and flies out at 2.5 in a
            // random direction. About 60% are the bolt colour and the rest are white.
            for (int i = 0; i < sparks * 3; i++)
                Emit(ps, from + v * UnityEngine.Random.value,
                    UnityEngine.Random.onUnitSphere * 2.5f, UnityEngine.Random.Range(0.04f, 0.1f),
                    UnityEngine.Random.Range(0.2f, 0.5f),
                    UnityEngine.Random.value < 0.6f ? AizenBolt : Color.white);
        }

        /// <summary>
        /// The mirror effect at the feet; begin picks which end of it is shown.
        /// </summary>
        public static void AizenMirror(Vector3 feet, bool begin)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_AizenMirror").AddComponent<AizenMirrorFx>().Init(feet, begin);
        }

        /// <summary>
        /// No material check here. The inputs are clamped: seconds to 0.5–60, width to 1–12, height
        /// to 1–8.
        /// </summary>
        public static void AizenDanku(Vector3 floor, float yaw, float seconds, float width, float height)
        {
            new GameObject("MOD_AizenDanku").AddComponent<AizenDankuFx>()
                .Init(floor, yaw, Mathf.Clamp(seconds, 0.5f, 60f),
                    Mathf.Clamp(width, 1f, 12f), Mathf.Clamp(height, 1f, 8f));
        }

        /// <summary>
        /// The wings on the caster, lasting 0.5–120 seconds after clamping.
        /// </summary>
        public static void AizenWings(Pawn pawn, float seconds)
        {
            if (LineMaterial == null || pawn == null)
                return;
            new GameObject("MOD_AizenWings").AddComponent<AizenWingsFx>()
                .Init(pawn, Mathf.Clamp(seconds, 0.5f, 120f));
        }

        // ---------------------------------------------------------------- Alakazam

        /// <summary>The psychic grip between the caster and the held body (or point), for its length.</summary>
        public static void AlakazamPsychic(Pawn caster, uint targetId, Vector3 point, float seconds)
        {
            if (LineMaterial == null)
                return;
            // When the id resolves to no identity here, body stays null and only the point is left
            // to aim at.
            var idn = CharizardKit.Identity(targetId);
            Transform body = idn != null ? idn.transform : null;
            new GameObject("MOD_AlakazamPsychic").AddComponent<AlakazamGripFx>()
                .Init(caster, body, point, seconds);
        }

        /// <summary>Future Sight's mark on the spot, until it goes off.</summary>
        public static void AlakazamFutureSight(Vector3 spot, float delay, float radius, FMODUnity.EventReference sound)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_AlakazamFuture").AddComponent<AlakazamSigilFx>()
                .Init(spot, delay, radius, sound);
        }

        /// <summary>The blink's vanish and return — puffs and rings at both ends.</summary>
        public static void AlakazamBlink(Vector3 from, Vector3 to, FMODUnity.EventReference sound)
        {
            PlaySound(sound, from);
            // The game's own puff is preferred. The mod's burst is drawn only when the puff was
            // not spawned and a material exists, and the sound plays either way.
            if (!GamePoof(from + Vector3.up, 0.8f) && LineMaterial != null)
                CharizardKitFx.Burst(from + Vector3.up, 1f, AlakazamPink, AlakazamPurple, 30);
            if (!GamePoof(to + Vector3.up, 0.8f) && LineMaterial != null)
                CharizardKitFx.Burst(to + Vector3.up, 1f, AlakazamPink, AlakazamPurple, 30);
            // The rings need the line material even when both puffs came from the game.
            if (LineMaterial == null)
                return;
            CharizardKitFx.Ring(from, 1.2f, 0.5f, AlakazamPurple, 0.08f);
            CharizardKitFx.Ring(to, 1.2f, 0.5f, AlakazamPurple, 0.08f);
        }

        // ---------------------------------------------------------------- All Might

        /// <summary>The wind punch from the caster out to its end point.</summary>
        public static void AllMightWindPunch(Pawn p, Vector3 end, float width, FMODUnity.EventReference impact)
        {
            // The sound plays before the material check, so audio plays even when visuals are
            // skipped.
            PlaySound(impact, p.transform.position);
            if (LineMaterial == null)
                return;
            new GameObject("MOD_AllMightWind").AddComponent<AllMightWindFx>().Init(p, end, width);
        }

        /// <summary>One punch's cross at the impact point.</summary>
        public static void AllMightCross(Vector3 at, Vector3 forward, float reach, FMODUnity.EventReference impact)
        {
            PlaySound(impact, at);
            if (LineMaterial == null)
                return;
            new GameObject("MOD_AllMightCross").AddComponent<AllMightCrossFx>().Init(at, forward, reach);
        }

        /// <summary>Arriving: a burst and a gold ring where they land, a shake, and a shield on caster and mate when there is one.</summary>
        public static void AllMightArrive(Pawn caster, Pawn mate, Vector3 at, float shield, FMODUnity.EventReference sound)
        {
            PlaySound(sound, at);
            if (LineMaterial == null)
                return;
            HeroDraw.Burst(at + Vector3.up, MightGold, 30, 5f, 0.12f, 0.6f, 0f, MightWhite);
            HeroDraw.Ring(at + Vector3.up * 0.05f, Vector3.up, 0.3f, 3f, MightGold, 0.12f, 0.5f);
            Shake(at, 8f, 0.2f);
            // Each shielded pawn gets its own shield object, and only when shield is above zero.
            if (mate != null && shield > 0f)
                new GameObject("MOD_AllMightShield").AddComponent<AllMightShieldFx>().Init(mate, shield);
            if (caster != null && shield > 0f)
                new GameObject("MOD_AllMightShield").AddComponent<AllMightShieldFx>().Init(caster, shield);
        }

        /// <summary>The streak's body line: a gold bolt between two positions and a burst at the start.</summary>
        public static void AllMightStreak(Vector3 from, Vector3 to)
        {
            if (LineMaterial == null)
                return;
            HeroDraw.Bolt(from + Vector3.up, to + Vector3.up, MightGold, 0.12f, 0.35f, 0.05f);
            HeroDraw.Burst(from + Vector3.up, MightWhite, 14, 3f, 0.1f, 0.4f, 0f, MightGold);
        }

        /// <summary>The smile: rings of gold light out to the radius and a burst over every living player inside it.</summary>
        public static void AllMightSmile(Vector3 at, float radius, FMODUnity.EventReference sound)
        {
            PlaySound(sound, at);
            if (LineMaterial == null)
                return;
            HeroDraw.Ring(at + Vector3.up * 0.1f, Vector3.up, 0.4f, radius, MightGold, 0.15f, 0.8f);
            HeroDraw.Ring(at + Vector3.up * 0.6f, Vector3.up, 0.2f, radius * 0.7f, MightWhite, 0.08f, 0.6f);
            HeroDraw.Burst(at + Vector3.up * 1.6f, MightGold, 40, 3f, 0.1f, 1f, -0.6f, MightWhite);
            foreach (Pawn q in ShadowHelpers.Players())
            {
                if (q == null || q.IsDead)
                    continue;
                // The squared distance is compared with radius squared, avoiding a square root. A
                // player exactly on the edge still gets a burst.
                if ((q.transform.position - at).sqrMagnitude > radius * radius)
                    continue;
                HeroDraw.Burst(q.transform.position + Vector3.up * 1.3f, MightGold, 12, 1.5f, 0.08f, 0.7f, -0.8f,
                    MightWhite);
            }
        }

        /// <summary>The leap's launch: a ring and dust at the feet, and the trail riding the body while airborne.</summary>
        public static void AllMightLeapTrail(Pawn p, float air, FMODUnity.EventReference sound)
        {
            PlaySound(sound, p.transform.position);
            if (LineMaterial == null)
                return;
            HeroDraw.Ring(p.transform.position + Vector3.up * 0.05f, Vector3.up, 0.2f, 2f, MightWind, 0.1f, 0.4f);
            HeroDraw.Burst(p.transform.position, new Color(0.65f, 0.6f, 0.55f, 0.8f), 18, 3f, 0.12f, 0.5f, 2f);
            new GameObject("MOD_AllMightLeap").AddComponent<AllMightLeapFx>().Init(p, air);
        }

        /// <summary>The landing's crater at the impact point, with a shake.</summary>
        public static void AllMightCrater(Vector3 at, float radius, FMODUnity.EventReference impact)
        {
            PlaySound(impact, at);
            if (LineMaterial == null)
                return;
            new GameObject("MOD_AllMightCrater").AddComponent<AllMightCraterFx>().Init(at, radius);
            // The shake reaches three times the crater radius, so radius 2 shakes out to 6. Here
            // it only happens when visuals exist.
            Shake(at, radius * 3f, 0.6f);
        }

        // ---------------------------------------------------------------- Asta

        /// <summary>The trail on the caster while the meteor boost runs.</summary>
        public static void AstaMeteorTrail(Pawn pawn)
        {
            if (LineMaterial == null || pawn == null)
                return;
            new GameObject("MOD_AstaTrail").AddComponent<AstaTrailFx>().Init(pawn, 1.6f, false);
        }

        /// <summary>The strike itself at the point it fell on, with a shake.</summary>
        public static void AstaMeteorImpact(Vector3 floor, float radius, FMODUnity.EventReference impact)
        {
            PlaySound(impact, floor);
            // The shake comes before the material check, so the impact shakes even when visuals
            // are skipped.
            Shake(floor, radius * 3f, 0.7f);
            if (LineMaterial == null)
                return;
            new GameObject("MOD_AstaImpact").AddComponent<AstaImpactFx>().Init(floor, radius);
        }

        /// <summary>Thrust: the trail on the caster over the time the dash takes.</summary>
        public static void AstaThrust(Pawn pawn, float time, FMODUnity.EventReference impact)
        {
            // The sound needs the pawn's position, so a null pawn gets no sound.
            if (pawn != null)
                PlaySound(impact, pawn.transform.position);
            if (LineMaterial == null || pawn == null)
                return;
            // The trail outlives the dash by 0.2 seconds.
            new GameObject("MOD_AstaThrust").AddComponent<AstaTrailFx>().Init(pawn, time + 0.2f, true);
        }

        /// <summary>The guard's hold, on the caster.</summary>
        public static void AstaGuard(Pawn pawn, float seconds)
        {
            if (LineMaterial == null || pawn == null)
                return;
            new GameObject("MOD_AstaGuard").AddComponent<AstaGuardFx>().Init(pawn, seconds);
        }

        /// <summary>One blocked hit, at the point it was blocked.</summary>
        public static void AstaGuardBlock(Pawn pawn, Vector3 at, FMODUnity.EventReference impact)
        {
            PlaySound(impact, at);
            if (LineMaterial == null)
                return;
            new GameObject("MOD_AstaBlock").AddComponent<AstaBlockFx>().Init(at);
        }

        /// <summary>The sense: the pulse outward, and for the local caster the sense itself.</summary>
        public static void AstaSense(Pawn pawn, Vector3 at, float seconds, float range)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_AstaSensePulse").AddComponent<AstaPulseFx>().Init(at);
            // The pulse spawns on every machine; the sense spawns only for the local caster.
            if (pawn != null && pawn.isLocalPlayer)
                new GameObject("MOD_AstaSense").AddComponent<AstaSenseFx>().Init(pawn, seconds, range);
        }

        /// <summary>The dark around the caster, for its length.</summary>
        public static void AstaBlack(Pawn pawn, float seconds, FMODUnity.EventReference sound)
        {
            // A null pawn skips the sound as well as the visuals.
            if (pawn == null)
                return;
            PlaySound(sound, pawn.transform.position);
            if (LineMaterial == null)
                return;
            new GameObject("MOD_AstaBlack").AddComponent<AstaBlackFx>().Init(pawn, seconds);
        }

        // ---------------------------------------------------------------- Bakugo

        /// <summary>The beam: an orange beam with a yellow core, and a flash where it starts.</summary>
        public static void BakugoBeam(Vector3 from, Vector3 to)
        {
            if (LineMaterial == null)
                return;
            Beam(from, to, BakugoOrange, 0.22f, 0.3f);
            // A thin yellow core drawn over the wide orange beam. The core fades first, at 0.22 s
            // against 0.3 s.
            Beam(from, to, BakugoYellow, 0.07f, 0.22f);
            LawKitFx.Flash(from, BakugoYellow, 0.5f, 0.15f);
        }

        /// <summary>One blast — small, or a full one with the boom.</summary>
        public static void BakugoBlast(Vector3 at, float radius, bool small)
        {
            // The full blast's boom runs before the material check, so it happens even without
            // visuals.
            if (!small)
                LawKit.Boom(at, 4f);
            if (LineMaterial == null)
                return;
            LawKitFx.Flash(at, new Color(1f, 0.7f, 0.3f, 0.85f), radius * 1.4f, small ? 0.25f : 0.35f);
            LawKitFx.Sparks(at, BakugoOrange, small ? 14 : 30, small ? 5f : 8f, 0.12f, 0.6f, 0.5f);
            LawKitFx.Ring(at, Vector3.up, BakugoYellow, radius * 1.5f, 0.35f, 0.15f);
        }

        /// <summary>One small bomb flying from the cast to its mark.</summary>
        public static void BakugoBomblet(Vector3 from, Vector3 at, float delay, float radius, FMODUnity.EventReference impact)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_BakugoBomblet").AddComponent<BakugoBombletFx>().Init(from, at, delay, radius, impact);
        }

        /// <summary>The flash: white light, a white ring out to the radius and sparks.</summary>
        public static void BakugoFlash(Vector3 at, float radius)
        {
            if (LineMaterial == null)
                return;
            // The flash is capped at 6 while the ring still spreads to the full radius.
            LawKitFx.Flash(at, new Color(1f, 1f, 1f, 0.95f), Mathf.Min(radius, 6f), 0.35f);
            LawKitFx.Ring(at, Vector3.up, Color.white, radius, 0.4f, 0.25f);
            LawKitFx.Sparks(at, Color.white, 30, 9f, 0.1f, 0.5f, 0.5f);
        }

        /// <summary>The daze on the body it fell on, for its length.</summary>
        public static void BakugoDaze(uint npcId, Vector3 at, float seconds)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_BakugoDaze").AddComponent<BakugoDazeFx>().Init(npcId, at, seconds);
        }

        /// <summary>The trail following a body, for its length.</summary>
        public static void BakugoTrail(Transform follow, float seconds)
        {
            if (LineMaterial == null || follow == null)
                return;
            new GameObject("MOD_BakugoTrail").AddComponent<BakugoTrailFx>().Init(follow, seconds);
        }

        /// <summary>Howitzer Impact: the spin following the body, then the blast where it comes down.</summary>
        public static void BakugoHowitzer(Transform follow, Vector3 land, float travel, float radius, FMODUnity.EventReference impact)
        {
            if (LineMaterial == null && follow == null)
                return;
            new GameObject("MOD_BakugoHowitzer").AddComponent<BakugoHowitzerFx>().Init(follow, land, travel, radius, impact);
        }

        // ---------------------------------------------------------------- Bellatrix

        public static void BellatrixStream(Vector3 from, Vector3 to, float seconds)
        {
            if (LineMaterial == null)
                return;
            // The stream lasts 0.2–5 seconds after clamping.
            new GameObject("MOD_BellatrixStream").AddComponent<BellatrixStreamFx>()
                .Init(from, to, Mathf.Clamp(seconds, 0.2f, 5f));
        }

        /// <summary>
        /// Flames on the body with this net id, for 0.3–60 seconds after clamping.
        /// </summary>
        public static void BellatrixBurn(uint netId, float seconds)
        {
            if (LineMaterial == null)
                return;
            BellatrixFlameFx.Attach(netId, Mathf.Clamp(seconds, 0.3f, 60f));
        }

        /// <summary>A dagger flying from one point to another; without visuals only its impact sound plays.</summary>
        public static void BellatrixDaggerHop(Vector3 from, Vector3 to, float travel, FMODUnity.EventReference impact)
        {
            // Without visuals there is no dagger object to carry the impact, so the sound plays at
            // once at the target.
            if (LineMaterial == null)
            {
                PlaySound(impact, to);
                return;
            }
            new GameObject("MOD_BellatrixDagger").AddComponent<BellatrixDaggerFx>()
                .Init(from, to, Mathf.Clamp(travel, 0.05f, 3f), impact);
        }

        /// <summary>
        /// A dagger left lying where it landed, for 0.1–120 seconds after clamping.
        /// </summary>
        public static void BellatrixDaggerLand(Vector3 at, float yaw, float linger, int id)
        {
            if (LineMaterial == null)
                return;
            // The id is the key End uses to find this dagger again, so it must match the one
            // passed to BellatrixDaggerPicked.
            BellatrixLyingDaggerFx.Begin(at, yaw, Mathf.Clamp(linger, 0.1f, 120f), id);
        }

        /// <summary>A dagger that is no longer lying there — it vanishes, with its sparkle.</summary>
        public static void BellatrixDaggerPicked(int id, Vector3 at)
        {
            // Removal comes before the material check, so a lying dagger registered under this id
            // is ended even when no sparkle can be drawn.
            BellatrixLyingDaggerFx.End(id);
            if (LineMaterial == null)
                return;
            Sparkle(at + Vector3.up * 0.1f, BellaSilver, 0.6f);
        }

        /// <summary>
        /// The cackle effect from the caster at a point, for 0.3–30 seconds after clamping.
        /// </summary>
        public static void BellatrixCackle(Pawn caster, Vector3 at, float seconds)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_BellatrixCackle").AddComponent<BellatrixCackleFx>()
                .Init(caster, at, Mathf.Clamp(seconds, 0.3f, 30f));
        }

        /// <summary>
        /// The mark with its monster and gold counts, for 1–120 seconds after clamping.
        /// </summary>
        public static void BellatrixMark(Vector3 at, int monsters, int gold, float seconds)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_BellatrixMark").AddComponent<BellatrixMarkFx>()
                .Init(at, monsters, gold, Mathf.Clamp(seconds, 1f, 120f));
        }

        /// <summary>The Geminio copy: a sparkle where the original and the copy are, with a beam between them.</summary>
        public static void BellatrixGeminio(Vector3 original, Vector3 copy)
        {
            if (LineMaterial == null)
                return;
            Sparkle(original, BellaSigilGlow, 0.7f);
            Sparkle(copy, BellaSigilGlow, 1f);
            Beam(original, copy, BellaSigilGlow, 0.05f, 0.4f);
        }
    }
}
