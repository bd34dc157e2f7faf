/*
 * Turns spell events into visuals, sounds and camera shake through one static class. Most entry
 * points follow one pattern: ask for the shared line material, and when it exists, create a named
 * GameObject, add a per-spell effect component and pass it the event's values, often clamped
 * first. Some play their sound or shake before that check, so audio and shake survive a missing
 * unlit shader; others fall back to the sound alone. The line material, soft textures, gold and
 * gum materials and lit shader are each built or found on first use and cached in static fields,
 * and flags stop the line and lit shader lookups from running twice. The line, particle,
 * primitive, light and shake helpers are public, so effect code outside this class can call them
 * too.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;
using Debug = UnityEngine.Debug;

namespace JujutsuWand
{
    // All visuals for the spells that do something.
    internal static class Fx
    {
        /// <summary>
        /// Integer codes grouped by spell family. Nothing in this class reads them. Across every
        /// group shown, no two share a value, so each one stays distinct wherever it is compared.
        /// </summary>
        public const int SlashCode = 7101;
        public const int RikaSummonCode = 7201;
        public const int RikaStrikeCode = 7202;
        public const int RikaEndCode = 7203;

        // ----------
        // The material every effect is drawn with: an unlit shader, so it ignores lighting.
        // ----------

        private static Material lineMaterial;
        /// <summary>
        /// Set on the first LineMaterial read, so the shader search and its warning run only once.
        /// After a failed search, every later read returns null at once.
        /// </summary>
        private static bool shaderChecked;
        /// <summary>
        /// Cached soft-dot and soft-line materials. SoftDot and SoftLine build them the first time
        /// a line material exists, and reuse them after that.
        /// </summary>
        private static Material softDot;
        private static Material softLine;
        /// <summary>
        /// The URP Lit shader for Solid, looked up once. litChecked records that the lookup
        /// happened even when it found nothing, so a missing shader is not searched for again.
        /// </summary>
        private static Shader litShader;
        private static bool litChecked;
        /// <summary>
        /// Set when the game-look path in Solid throws. From then on, Solid skips that path and
        /// goes straight to the lit or tinted fallback.
        /// </summary>
        private static bool gameLookFailed;

        public static Material LineMaterial
        {
            get
            {
                // A cached material wins. Otherwise the search below runs at most once. A null
                // result from this property is the signal that nearly every entry point uses to
                // skip its visuals.
                if (lineMaterial != null)
                    return lineMaterial;
                if (shaderChecked)
                    return null;
                shaderChecked = true;

                // Candidates are tried in order and the first one found is used. Sprites/Default
                // beats UI/Default, which beats the URP unlit shader, which beats Unlit/Color.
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

                // HideAndDontSave keeps the material out of the hierarchy and out of saved scenes.
                // It also stops Unity's unused-asset cleanup from unloading it, so the cached
                // reference stays usable.
                lineMaterial = new Material(shader)
                {
                    name = "JJK_Line",
                    hideFlags = HideFlags.HideAndDontSave,
                };
                Plugin.Log.LogInfo("Spell visuals use shader: " + shader.name);
                return lineMaterial;
            }
        }

        // True when the effects' shader can fade.
        public static bool SupportsTransparency
        {
            get
            {
                // Only the two sprite-style shaders count. If the search fell through to the URP
                // unlit shader or Unlit/Color, or found nothing, this reports false.
                Material m = LineMaterial;
                return m != null && (m.shader.name == "Sprites/Default" || m.shader.name == "UI/Default");
            }
        }

        public static void SetColor(Material m, Color c)
        {
            // A null material is ignored. Every colour property the material has is written, so
            // one call covers shaders that read _BaseColor, shaders that read _Color, and whatever
            // GameLook.SetColor handles.
            if (m == null)
                return;
            if (m.HasProperty("_BaseColor"))
                m.SetColor("_BaseColor", c);
            if (m.HasProperty("_Color"))
                m.SetColor("_Color", c);
            GameLook.SetColor(m, c);
        }

        // Plays a game sound at a point. Silent when the sound or its manager is
        // missing.
        public static void PlaySound(FMODUnity.EventReference ev, Vector3 position)
        {
            // A null event reference or a missing AudioManager service skips the call quietly. Any
            // exception from the audio side is logged as a warning and swallowed, so a caller's
            // visuals still go ahead when a sound fails.
            try
            {
                AudioManager audio;
                if (!ev.IsNull && Service.Get(out audio))
                    audio.PlayEvent(ev, position, 1f, true, null, true);
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Sound failed: " + e.Message);
            }
        }

        // Plays a game sound at a point at a chosen volume.
        public static void PlayQuiet(FMODUnity.EventReference ev, Vector3 at, float volume)
        {
            try
            {
                // Same guard as PlaySound, but the volume is clamped to 0..1 first. A request of
                // 1.4 plays at full volume and -0.2 plays silently.
                AudioManager audio;
                if (!ev.IsNull && Service.Get(out audio))
                    audio.PlayEvent(ev, at, Mathf.Clamp01(volume), true, null, true);
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Sound failed: " + e.Message);
            }
        }

        // Spawns the game's own cloud of smoke. False when it can't be done, so the
        // caller can decide whether to use its own effect instead.
        public static bool GamePoof(Vector3 center, float radius)
        {
            // Fails early, without trying, in three cases: the config turns the game's effects
            // off, the poof asset wasn't found, or no VfxManager exists. Each returns false so the
            // caller can draw its own smoke.
            if (!Cfg.GameEffects.Value || GameParts.PoofVfx == null || VfxManager.Instance == null)
                return false;
            try
            {
                // One cloud at the centre always comes first, with a lifetime argument of two
                // seconds.
                VfxManager.Instance.SpawnVfx(GameParts.PoofVfx, center, Quaternion.identity, null, 2f);
                if (radius > 0.9f)
                {
                    // The game's cloud is fixed in size, so growing one of ours takes several.
                    int extra = Mathf.Clamp(Mathf.RoundToInt(radius * 2f), 2, 4);
                    for (int i = 0; i < extra; i++)
                    {
                        Vector3 d = UnityEngine.Random.onUnitSphere;
                        // Squashing the vertical part of the random direction spreads the extra
                        // clouds more sideways than up or down. Each sits 45 to 80 percent of the
                        // radius out, turned to a random yaw, so the copies don't line up.
                        d.y *= 0.6f;
                        VfxManager.Instance.SpawnVfx(GameParts.PoofVfx,
                            center + d * radius * UnityEngine.Random.Range(0.45f, 0.8f),
                            Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f),
                            null, 2f);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                // poofFailed only limits the warning to one log line. Every later call still tries
                // the game's poof again and returns false the same way if it throws.
                if (!poofFailed)
                    Plugin.Log.LogWarning("The game's magic poof failed (" + e.Message + "); using the mod's own smoke.");
                poofFailed = true;
                return false;
            }
        }

        /// <summary>
        /// Remembers that the warning about the game's poof has already been logged.
        /// </summary>
        private static bool poofFailed;

        // ----------
        // Line helpers: every effect line is one of these, at world scale.
        // ----------

        public static LineRenderer NewLine(Transform parent, string name)
        {
            // Creates a child line with two points in world space, so moving the parent doesn't
            // move the drawn points. Callers set positions and colour afterwards, for example with
            // SetLine. The line faces the view so it reads from any angle, and it casts and
            // receives no shadows.
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            var lr = go.AddComponent<LineRenderer>();
            lr.useWorldSpace = true;
            lr.positionCount = 2;
            lr.numCapVertices = 2;
            lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            lr.receiveShadows = false;
            lr.alignment = LineAlignment.View;
            // Uses sharedMaterial rather than material, so every line draws with the one cached
            // material instead of getting its own copy. This value is null when no unlit shader
            // was found.
            lr.sharedMaterial = LineMaterial;
            return lr;
        }

        // A sword-slash flash of a few cuts, a core colour over an edge colour.
        public static void Slash(Vector3 center, Vector3 viewDir,
            Color core, Color edge, float scale, int minCuts, int maxCuts)
        {
            if (LineMaterial == null)
                return;
            var go = new GameObject("JJK_Slash");
            go.transform.position = center;
            var fx = go.AddComponent<SlashFx>();
            // Random.Range on ints excludes its upper end, so maxCuts + 1 makes the count
            // inclusive. Arguments 3 and 3 always give 3 cuts; 2 and 4 give 2, 3 or 4.
            fx.Init(viewDir, core, edge, scale, UnityEngine.Random.Range(minCuts, maxCuts + 1));
        }

        // A beam between two fixed points.
        public static void Beam(Vector3 from, Vector3 to, Color color, float width, float life)
        {
            if (LineMaterial == null)
                return;
            var go = new GameObject("JJK_Beam");
            // The beam object is neither parented nor positioned. BeamFx receives both end points,
            // the colour, the width and the life through Init.
            go.AddComponent<BeamFx>().Init(from, to, color, width, life);
        }

        // ----------
        // Zabimaru, the bankai blade
        // ----------

        public const int ZabimaruCode = 7801;
        public const int ZabimaruHitCode = 7802;

        // ----------
        // Flash Step, Getsuga Tenshou and Kurohitsugi
        // ----------

        public const int FlashStepCode = 7803;
        public const int GetsugaCode = 7804;
        public const int KurohitsugiCode = 7805;

        // ----------
        // Crack
        // ----------

        public const int CrackHealCode = 7601;
        public const int CrackPipeCode = 7602;
        public const int CrackSpeedCode = 7603;
        public const int CrackFlightCode = 7604;

        // ----------
        // Dagon
        // ----------

        public const int DagonTorrentCode = 9501;
        public const int DagonSwarmCode = 9502;
        public const int DagonSharkCode = 9503;
        public const int DagonDomainCode = 9504;
        public const int DagonDomainStrikeCode = 9505;
        public const int DagonDomainEndCode = 9506;

        public static void DagonStrike(Vector3 at, uint targetId, int kind, int seed, FMODUnity.EventReference impact)
        {
            if (LineMaterial == null)
                return;
            // Passes the strike point, target id, kind, seed and impact sound unchanged to
            // DagonStrikeFx. Nothing is made without the line material.
            new GameObject("MOD_DagonStrike").AddComponent<DagonStrikeFx>().Init(at, targetId, kind, seed, impact);
        }

        // Water drops thrown up from a point, and a little mist.
        public static void DagonSplash(ParticleSystem ps, Vector3 at, float size, Vector3 bias)
        {
            // Unlike most emitters here, this method doesn't check the line material. It needs
            // only a particle system, and a null one means nothing is drawn.
            if (ps == null)
                return;
            size = Mathf.Clamp(size, 0.2f, 4f);
            // Drop count scales with size. Size 1 gives 26 drops. Size 0.2 gives round(5.2) = 5,
            // raised to the floor of 6. Size 4 gives 104, held to 90.
            int drops = Mathf.Clamp(Mathf.RoundToInt(26f * size), 6, 90);
            for (int i = 0; i < drops; i++)
            {
                Vector3 v = UnityEngine.Random.onUnitSphere;
                // The vertical part is made positive and lifted by 0.3, so before the bias is
                // added every drop heads upward. Speed grows with the square root of size, so size
                // 4 throws drops only twice as fast as size 1.
                v.y = Mathf.Abs(v.y) * 1.3f + 0.3f;
                v = v * UnityEngine.Random.Range(1.5f, 5f) * Mathf.Sqrt(size) + bias;
                // Two separate random draws pick the colour. About 55 percent of drops are
                // DagonWater. Of the rest, 60 percent (about 27 percent overall) are DagonFoam.
                // The last 18 percent or so are a darker blue.
                Color c = UnityEngine.Random.value < 0.55f ? DagonWater
                    : UnityEngine.Random.value < 0.6f ? DagonFoam
                    : new Color(0.25f, 0.55f, 0.9f, 1f);
                c.a = 0.9f;
                Emit(ps, at + UnityEngine.Random.insideUnitSphere * 0.15f * size, v,
                    UnityEngine.Random.Range(0.04f, 0.11f) * Mathf.Sqrt(size), UnityEngine.Random.Range(0.35f, 0.8f), c);
            }
            // Mist puffs number a fifth of the drops, with a floor of three: 26 drops give 5
            // puffs, 6 drops give 3. They drift slowly up, take only a fifth of the bias, and are
            // faint at alpha 0.35.
            for (int i = 0; i < Mathf.Max(3, drops / 5); i++)
            {
                Emit(ps, at + UnityEngine.Random.insideUnitSphere * 0.3f * size,
                    UnityEngine.Random.insideUnitSphere * 0.6f + Vector3.up * 0.4f + bias * 0.2f,
                    UnityEngine.Random.Range(0.3f, 0.7f) * size, UnityEngine.Random.Range(0.5f, 1f),
                    new Color(0.85f, 0.94f, 1f, 0.35f));
            }
        }

        public static ParticleSystem DagonDroplets(Transform parent, int max)
        {
            // Returns a water emitter under the given parent with gravity 1.1, so its particles
            // fall slightly faster than normal. It can be passed to DagonSplash or Emit.
            return NewParticles(parent, "water", max, 1.1f);
        }

        // ----------
        // Deidara
        // ----------

        public const int DeidaraC1LaunchCode = 9101;
        public const int DeidaraC1BoomCode = 9102;
        public const int DeidaraClayBirdCode = 9103;
        public const int DeidaraC3Code = 9104;
        public const int DeidaraC0Code = 9105;
        public const int DeidaraC0CancelCode = 9106;

        public static void DeidaraBomb(int key, Vector3 start, float target, int kind, float yaw, float speed, float fuse, Transform caster)
        {
            if (LineMaterial == null)
                return;
            // The key given here is the same value DeidaraBombBoom later passes to
            // DeidaraBombFx.Boom, so the launch and the explosion of one bomb are paired by that
            // key.
            new GameObject("MOD_ClayBomb").AddComponent<DeidaraBombFx>().Init(key, start, target, kind, yaw, speed, fuse, caster);
        }

        public static void DeidaraBombBoom(int key, Vector3 at, float radius, FMODUnity.EventReference sound)
        {
            // Ends the bomb's own effect first, then reuses DeidaraBlast at tier 0 with the
            // camera-clear flag off.
            DeidaraBombFx.Boom(key, at);
            DeidaraBlast(at, radius, 0, sound, false);
        }

        public static void DeidaraBlast(Vector3 at, float radius, int tier, FMODUnity.EventReference sound, bool keepCameraClear)
        {
            // Sound and shake come before the material check, so a blast is still heard and felt
            // when visuals are skipped.
            PlaySound(sound, at);
            // Tier 0 shakes at 0.3 and tier 1 at 0.85. Every other tier, negative ones included,
            // shakes at 1.2.
            float strength = tier == 0 ? 0.3f : tier == 1 ? 0.85f : 1.2f;
            // Shake reach is three radii but never under 8. Radius 2 gives 8; radius 5 gives 15.
            Shake(at, Mathf.Max(8f, radius * 3f), strength);
            if (LineMaterial == null)
                return;
            new GameObject("MOD_ClayBlast").AddComponent<DeidaraBlastFx>().Init(at, radius, tier, sound, keepCameraClear);
        }

        public static void DeidaraC3(Vector3 floor, float drop, float fall, float scale, float radius, FMODUnity.EventReference sound)
        {
            // Without visuals, the sound plays directly at the floor point. With visuals, the
            // sound goes to DeidaraC3Fx instead, so it isn't also played here.
            if (LineMaterial == null)
            {
                PlaySound(sound, floor);
                return;
            }
            new GameObject("MOD_C3").AddComponent<DeidaraC3Fx>().Init(floor, drop, fall, scale, radius, sound);
        }

        public static void DeidaraC0(Pawn pawn, float charge, float hidden, float radius, FMODUnity.EventReference sound)
        {
            // Only a null pawn stops this call; the line material isn't checked here.
            if (pawn == null)
                return;
            DeidaraC0Fx.Begin(pawn, charge, hidden, radius, sound);
        }

        public static void DeidaraC0Cancel(Pawn pawn)
        {
            DeidaraC0Fx.Cancel(pawn);
        }

        // ----------
        // Domains
        // ----------

        public const int VoidCode = 7301;
        public const int ShrineCode = 7311;
        public const int ShrineSlashCode = 7312;
        public const int CoffinCode = 7321;
        public const int CoffinFireballCode = 7322;

        public static void DomainDome(DomainStyle style, Vector3 center, Transform follow, float radius, float duration)
        {
            if (LineMaterial == null)
                return;
            // The object's name carries the style, so several domains can be told apart in the
            // hierarchy. The MOD_ prefix is what IsEffectOrCamera looks for.
            new GameObject("MOD_Domain_" + style.ToString()).AddComponent<DomainFx>().Init(style, center, follow, radius, duration);
        }

        // ----------
        // Gaara
        // ----------

        public const int GaaraCoffinCode = 9001;
        public const int GaaraCoffinSqueezeCode = 9002;
        public const int GaaraShieldCode = 9003;
        public const int GaaraShieldWallCode = 9004;
        public const int GaaraCloudCode = 9005;
        public const int GaaraTsunamiCode = 9006;

        public static void GaaraCoffin(int coffinId, uint targetId, Vector3 at, float seconds, int kind)
        {
            if (LineMaterial == null)
                return;
            // Duration is clamped to 0.5..120 seconds before either path, so an extension and a
            // new coffin get the same limits.
            seconds = Mathf.Clamp(seconds, 0.5f, 120f);
            // When GaaraCoffinFx.Extend reports true for this coffin id, no second coffin is made.
            // Only otherwise is a new one created under the same id.
            if (GaaraCoffinFx.Extend(coffinId, seconds))
                return;
            new GameObject("MOD_SandCoffin").AddComponent<GaaraCoffinFx>().Init(coffinId, targetId, at, seconds, kind);
        }

        public static void GaaraCoffinSqueeze(int coffinId, Vector3 at, bool final, FMODUnity.EventReference sound)
        {
            // The final squeeze plays at 0.9 volume and earlier squeezes at 0.35. The sound plays
            // even without visuals, and the squeeze is passed on by id either way.
            PlayQuiet(sound, at, final ? 0.9f : 0.35f);
            GaaraCoffinFx.Squeeze(coffinId, final);
        }

        public static void GaaraShield(Pawn pawn, float duration, float radius)
        {
            // Needs both the line material and a pawn before the shield starts.
            if (LineMaterial == null || pawn == null)
                return;
            GaaraShieldFx.Begin(pawn, duration, radius);
        }

        public static void GaaraSandWall(Vector3 at, Vector3 dir, FMODUnity.EventReference sound)
        {
            PlayQuiet(sound, at, 0.55f);
            Shake(at, 8f, 0.12f);
            if (LineMaterial == null)
                return;
            // A near-zero direction would normalise to zero, so forward is used instead; the wall
            // always receives a unit direction.
            if (dir.sqrMagnitude < 0.0001f)
                dir = Vector3.forward;
            new GameObject("MOD_SandWall").AddComponent<GaaraWallFx>().Init(at, dir.normalized);
        }

        public static void GaaraTsunami(Vector3 start, Vector3 dir, float travel, float width, float seconds,
            FMODUnity.EventReference sound, Transform caster)
        {
            PlaySound(sound, start);
            if (LineMaterial == null)
                return;
            // Flattening comes first, so a straight-up or straight-down direction becomes zero and
            // then falls back to forward. Any other direction is kept level at unit length.
            dir.y = 0f;
            if (dir.sqrMagnitude < 0.0001f)
                dir = Vector3.forward;
            new GameObject("MOD_SandTsunami").AddComponent<GaaraTsunamiFx>()
                .Init(start, dir.normalized, travel, width, seconds, sound, caster);
        }

        // ----------
        // Hashirama
        // ----------

        public const int HashiramaDragonCode = 9801;
        public const int HashiramaDragonPulseCode = 9802;
        public const int HashiramaDragonEndCode = 9803;
        public const int HashiramaTreeCode = 9804;
        public const int HashiramaTangleCode = 9805;
        public const int HashiramaGateCode = 9806;
        public const int HashiramaPinCode = 9807;
        public const int HashiramaHandsCode = 9808;
        public const int HashiramaPalmCode = 9809;

        public static void HashiramaDragon(int id, uint targetId, int kind, Vector3 burst, float hold, Transform caster,
            FMODUnity.EventReference sound)
        {
            if (LineMaterial == null)
                return;
            // The dragon starts under the id that later pulse and end calls pass, so those three
            // calls are paired by id.
            HashiramaDragonFx.Begin(id, targetId, kind, burst, hold, caster, sound);
        }

        public static void HashiramaDragonPulse(int id, Vector3 at, float healed, Transform caster)
        {
            // Pulse and End skip the line-material check and pass straight to HashiramaDragonFx
            // with the id.
            HashiramaDragonFx.Pulse(id, at, caster);
        }

        public static void HashiramaDragonEnd(int id)
        {
            HashiramaDragonFx.End(id);
        }

        public static void HashiramaTree(Vector3 feet, float radius, float height, float delay, float duration, bool solid,
            FMODUnity.EventReference sound)
        {
            new GameObject("MOD_HashiramaTree").AddComponent<HashiramaTreeFx>().Init(feet, radius, height, delay, duration, solid, sound);
        }

        public static void HashiramaTangle(uint npcId, float seconds, float delay)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_HashiramaTangle").AddComponent<HashiramaTangleFx>().Init(npcId, seconds, delay);
        }

        public static void HashiramaGate(Vector3 floor, float yaw, float scale, float sink, float delay, float stay,
            FMODUnity.EventReference sound)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_HashiramaGate").AddComponent<HashiramaGateFx>().Init(floor, yaw, scale, sink, delay, stay, sound);
        }

        public static void HashiramaPin(uint npcId, float seconds, float delay)
        {
            new GameObject("MOD_HashiramaPin").AddComponent<HashiramaPinFx>().Init(npcId, seconds, delay);
        }

        public static void HashiramaHands(Vector3 floor, float yaw, float height, float duration, FMODUnity.EventReference sound)
        {
            if (LineMaterial == null)
                return;
            // Reuses GuanyinFx with its last flag set to true, where Guanyin passes false for the
            // same parameter.
            new GameObject("MOD_HashiramaHands").AddComponent<GuanyinFx>().Init(floor, yaw, height, duration, sound, true);
        }

        public static void HashiramaPalm(Vector3 point, Vector3 from, float fall, float radius, FMODUnity.EventReference impact)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_HashiramaPalm").AddComponent<GuanyinPalmFx>().Init(point, from, fall, radius, impact, true);
            // Each palm also calls GuanyinFx.PulseAnArm: with true here, and with no argument in
            // GuanyinPalm.
            GuanyinFx.PulseAnArm(true);
        }

        // ----------
        // Hidan
        // ----------

        public const int HidanScytheCode = 10501;
        public const int HidanScytheHitCode = 10502;
        public const int HidanRitualCode = 10503;
        public const int HidanRitualEndCode = 10504;
        public const int HidanRitualShareCode = 10505;
        public const int HidanImmortalCode = 10506;
        public const int HidanImmortalEndCode = 10507;
        public const int HidanImmortalSavedCode = 10508;
        public const int HidanCutCode = 10509;
        public const int HidanBakerCode = 10510;
        public const int HidanFizzleCode = 10511;

        public static void HidanScythe(Pawn caster, Vector3 start, float yaw, float radius, float seconds, float sweep,
            FMODUnity.EventReference whoosh)
        {
            // The whoosh plays before the material check, so it is heard without visuals.
            PlaySound(whoosh, start);
            if (LineMaterial == null)
                return;
            new GameObject("MOD_HidanScythe").AddComponent<HidanScytheFx>().Init(caster, start, yaw, radius, seconds, sweep);
        }

        public static void HidanSpark(Vector3 at, float size)
        {
            if (LineMaterial == null)
                return;
            // The colour is always HidanBlood here. HidanFizzle uses HidanSparkFx directly with a
            // grey instead.
            new GameObject("MOD_HidanSpark").AddComponent<HidanSparkFx>().Init(at, size, HidanBlood);
        }

        public static void HidanRitual(Pawn caster, Vector3 center, uint targetId, float seconds, float radius)
        {
            if (LineMaterial == null || caster == null)
                return;
            HidanRitualFx.Begin(caster, center, targetId, seconds, radius);
        }

        public static void HidanRitualEnd(uint casterId)
        {
            HidanRitualFx.End(casterId);
        }

        public static void HidanRitualShare(uint casterId, uint targetId, Vector3 at, int damage)
        {
            // Flash runs on the caster's ritual by id whatever the line material; HidanSpark
            // checks the material itself. Spark size grows with damage: 25 damage gives 0.8 + 0.5
            // = 1.3, 100 gives 2.8 held to 2.5, and zero or negative damage stays at 0.8.
            HidanRitualFx.Flash(casterId);
            HidanSpark(at, Mathf.Clamp(0.8f + damage / 50f, 0.8f, 2.5f));
        }

        public static void HidanImmortal(Pawn pawn, float seconds)
        {
            if (LineMaterial == null || pawn == null)
                return;
            HidanImmortalFx.Begin(pawn, seconds);
        }

        public static void HidanImmortalEnd(uint pawnId)
        {
            HidanImmortalFx.End(pawnId);
        }

        public static void HidanImmortalSaved(uint pawnId, Vector3 at)
        {
            HidanImmortalFx.Saved(pawnId, at);
        }

        public static void HidanCut(Pawn pawn, bool landed)
        {
            if (LineMaterial == null || pawn == null)
                return;
            // Draws a single cut over 0.01 seconds with no sound, using the same stab effect as
            // HidanBaker.
            new GameObject("MOD_HidanCut").AddComponent<HidanStabFx>()
                .Init(pawn, 1, 0.01f, landed, default(FMODUnity.EventReference));
        }

        public static void HidanBaker(Pawn pawn, int cuts, float seconds, FMODUnity.EventReference sound)
        {
            if (LineMaterial == null || pawn == null)
                return;
            // Cuts are held to 1..60 and the duration to at least 0.1 seconds. For example, 80
            // cuts over 0 seconds become 60 cuts over 0.1 seconds.
            new GameObject("MOD_HidanBaker").AddComponent<HidanStabFx>()
                .Init(pawn, Mathf.Clamp(cuts, 1, 60), Mathf.Max(0.1f, seconds), true, sound);
        }

        public static void HidanFizzle(Pawn pawn)
        {
            if (LineMaterial == null || pawn == null)
                return;
            // HidanStabFx.ChestOf supplies the point. The grey tint sets this apart from the
            // blood-red HidanSpark.
            new GameObject("MOD_HidanFizzle").AddComponent<HidanSparkFx>()
                .Init(HidanStabFx.ChestOf(pawn), 0.7f, new Color(0.45f, 0.4f, 0.42f, 1f));
        }

        // ----------
        // Hiruzen
        // ----------

        public const int HiruzenShurikenThrowCode = 10001;
        public const int HiruzenShurikenChildCode = 10002;
        public const int HiruzenDragonCode = 10003;
        public const int HiruzenEnmaSummonCode = 10004;
        public const int HiruzenEnmaSwingCode = 10005;
        public const int HiruzenEnmaExtendCode = 10006;
        public const int HiruzenEnmaEndCode = 10007;

        public static void HiruzenShurikenThrow(Vector3 from, Vector3 split, float time)
        {
            if (LineMaterial == null)
                return;
            // The thrown shuriken draws at 1.35 scale, with its first flag true and its second
            // false, and no impact sound. Children from HiruzenShurikenChild use scale 1, may
            // stick, and may play an impact sound.
            HiruzenShurikenFx.Spawn(from, split, time, 1.35f, true, false, default(FMODUnity.EventReference));
        }

        public static void HiruzenShurikenChild(Vector3 from, Vector3 to, float time, bool sticks, FMODUnity.EventReference impact)
        {
            if (LineMaterial == null)
                return;
            // The child shuriken passes the sticks flag and impact sound through, with its first
            // flag false.
            HiruzenShurikenFx.Spawn(from, to, time, 1f, false, sticks, impact);
        }

        public static void HiruzenFireDragon(Pawn caster, Vector3 mouth, Vector3 end, float travel, FMODUnity.EventReference impact)
        {
            // Without visuals, only the impact is heard, placed at the end point.
            if (LineMaterial == null)
            {
                PlaySound(impact, end);
                return;
            }
            new GameObject("MOD_HiruzenFireDragon").AddComponent<HiruzenFireDragonFx>().Init(caster, mouth, end, travel, impact);
        }

        public static void HiruzenEnmaSummon(Pawn pawn, float duration, float formTime)
        {
            if (LineMaterial == null || pawn == null)
                return;
            HiruzenStaffFx.Begin(pawn, duration, formTime);
        }

        public static void HiruzenEnmaSwing(Pawn pawn, float yaw, float reach, bool hit, FMODUnity.EventReference impact)
        {
            // Swing, Extend and End skip the material check and go straight to HiruzenStaffFx.
            HiruzenStaffFx.Swing(pawn, yaw, reach, hit, impact);
        }

        public static void HiruzenEnmaExtend(Pawn pawn, Vector3 end, bool hit, FMODUnity.EventReference impact)
        {
            HiruzenStaffFx.Extend(pawn, end, hit, impact);
        }

        public static void HiruzenEnmaEnd(uint netId, Vector3 at)
        {
            HiruzenStaffFx.End(netId);
        }

        // ----------
        // Ino
        // ----------

        public const int InoMindWaveCode = 9601;
        public const int InoBlowCode = 9602;
        public const int InoTransmissionCode = 9603;
        public const int InoRevealCode = 9604;
        public const int InoMedicalStartCode = 9605;
        public const int InoMedicalStopCode = 9606;
        public const int InoMedicalFullCode = 9607;
        public const int InoSwitchStartCode = 9608;
        public const int InoSwitchEndCode = 9609;
        public const int InoDishesCode = 9610;
        public const int InoAnalyzeCode = 9611;
        public const int InoTransmissionEndCode = 9612;

        public static void InoMindWave(Spell spell, Pawn caster, uint targetId, Vector3 at, float seconds, bool isPlayer,
            FMODUnity.EventReference sound)
        {
            // The sound plays at the target point first, before any visual check.
            PlaySound(sound, at);
            Vector3 origin = at;
            Vector3 tip;
            // The wave starts at the wand tip when PokeAim finds one, otherwise at the caster's
            // hand. When there is no caster either, it starts at the target point itself.
            if (PokeAim.WandTip(spell, out tip))
                origin = tip;
            else if (caster != null)
                origin = Bones.Hand(caster, false);
            if (LineMaterial != null)
                new GameObject("MOD_InoWave").AddComponent<InoWaveFx>().Init(origin, at);
            // The daze starts for the target whether or not the wave is drawn.
            InoDazeFx.Begin(targetId, seconds);

            NetworkIdentity identity;
            // The scramble starts only on the client that owns the target pawn. The target must be
            // a player, the id must be spawned on this client and carry a Pawn, and that pawn must
            // be the local player.
            if (isPlayer && NetworkClient.spawned.TryGetValue(targetId, out identity) && identity != null)
            {
                Pawn target = identity.GetComponent<Pawn>();
                if (target != null && target.isLocalPlayer)
                    InoScrambleFx.Begin(target, seconds);
            }
        }

        public static void InoMindLink(Pawn caster, float duration, FMODUnity.EventReference sound)
        {
            // The sound needs a caster for its position; the link effect needs the line material.
            if (caster != null)
                PlaySound(sound, caster.transform.position);
            if (LineMaterial == null)
                return;
            InoLinkFx.Begin(caster, duration);
        }

        public static void InoMedical(Spell spell, Pawn caster, float duration, float radius)
        {
            if (caster == null)
                return;
            // The heal sound plays at 0.6 volume before the material check.
            PlayQuiet(GameParts.HealSfx, caster.transform.position, 0.6f);
            if (LineMaterial == null)
                return;
            InoMedicalFx.Begin(spell, caster, duration, radius);
        }

        public static void InoMedicalStop(Spell spell)
        {
            InoMedicalFx.Stop(spell);
        }

        public static void InoSwitchBegin(Spell spell, Pawn caster, uint npcId, float seconds, Vector3 at)
        {
            // Sound, the game's own mind effect and the switch state run in that order. None of
            // them depend on the line material.
            if (!InoParts.MindSfx.IsNull)
                PlaySound(InoParts.MindSfx, at);
            InoGameVfx(at);
            InoSwitchFx.Begin(spell, caster, npcId, seconds);
        }

        public static void InoSwitchEnd(Spell spell, Vector3 at)
        {
            if (!InoParts.MindReleaseSfx.IsNull)
                PlaySound(InoParts.MindReleaseSfx, at);
            InoGameVfx(at);
            InoSwitchFx.End(spell);
        }

        private static void InoGameVfx(Vector3 at)
        {
            // Gives up silently when the effect asset, the manager or the config setting is
            // missing. It also swallows any exception from spawning, so the switch state still
            // begins or ends.
            if (InoParts.MindVfx == null || VfxManager.Instance == null || !Cfg.GameEffects.Value)
                return;
            try
            {
                VfxManager.Instance.SpawnVfx(InoParts.MindVfx, at, Quaternion.identity, null, 2f);
            }
            catch (Exception)
            {
            }
        }

        public static void InoDishes(uint targetId, Vector3 at, float yaw, float seconds, bool isPlayer, FMODUnity.EventReference sound)
        {
            PlaySound(sound, at);
            if (LineMaterial == null)
                return;
            new GameObject("MOD_InoSink").AddComponent<InoSinkFx>().Init(targetId, at, yaw, seconds, isPlayer);
        }

        public static void InoAnalyze(Pawn caster, float duration, float radius, FMODUnity.EventReference sound)
        {
            if (caster == null)
                return;
            // Other clients see only a faint sparkle 1.6 units above the caster. The sound and the
            // full analyze effect run only on the caster's own client, and that path skips the
            // line-material check.
            if (!caster.isLocalPlayer)
            {
                if (LineMaterial != null)
                    Sparkle(caster.transform.position + Vector3.up * 1.6f, InoAnalyzeGlow, 0.5f);
                return;
            }
            PlaySound(sound, caster.transform.position);
            InoAnalyzeFx.Begin(caster, duration, radius);
        }

        // ----------
        // Itachi
        // ----------

        public const int ItachiDratavexCode = 10201;
        public const int ItachiDratavexEndCode = 10202;
        public const int ItachiIllusionCode = 10203;
        public const int ItachiDratavexCastCode = 10204;
        public const int ItachiCrowCode = 10210;
        public const int ItachiCrowEndCode = 10211;
        public const int ItachiSusanooCode = 10220;
        public const int ItachiSusanooEndCode = 10221;
        public const int ItachiSusanooBlockCode = 10222;
        public const int ItachiTotsukaCode = 10230;
        public const int ItachiTotsukaReturnCode = 10231;

        public static void ItachiDratavex(uint npcId, Vector3 at, float duration, float firstStab, float interval,
            FMODUnity.EventReference stab)
        {
            if (LineMaterial == null)
                return;
            ItachiDratavexFx.Begin(npcId, at, duration, firstStab, interval, stab);
        }

        public static void ItachiDratavexEnd(uint npcId)
        {
            ItachiDratavexFx.End(npcId);
        }

        public static void ItachiDratavexCast(Pawn caster, Vector3 at, float radius)
        {
            // Only the caster's own screen gets the 1.6-second tint. Everyone sees the pulse,
            // whose radius is held to 2..40.
            if (caster != null && caster.isLocalPlayer)
                ItachiTintFx.Play(1.6f);
            if (LineMaterial != null)
                new GameObject("MOD_ItachiPulse").AddComponent<ItachiPulseFx>().Init(at, Mathf.Clamp(radius, 2f, 40f));
        }

        public static void ItachiCrowBegin(Pawn pawn, float duration, float speed, float climb, float size)
        {
            ItachiCrow.Begin(pawn, duration, speed, climb, size);
        }

        public static void ItachiCrowEnd(Pawn pawn)
        {
            ItachiCrow.End(pawn);
        }

        public static void ItachiSusanoo(Pawn pawn, float duration, float size, FMODUnity.EventReference sound)
        {
            if (LineMaterial == null)
                return;
            ItachiSusanooFx.Begin(pawn, duration, size, sound);
        }

        public static void ItachiSusanooEnd(Pawn pawn)
        {
            ItachiSusanooFx.End(pawn);
        }

        public static void ItachiSusanooBlock(Pawn pawn, uint attackerId, FMODUnity.EventReference sound)
        {
            ItachiSusanooFx.Block(pawn, attackerId, sound);
        }

        public static void ItachiTotsuka(Pawn caster, uint npcId, Vector3 at, float stabAt, float sealAt, FMODUnity.EventReference impact)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_ItachiTotsuka").AddComponent<ItachiTotsukaFx>().Init(caster, npcId, at, stabAt, sealAt, impact);
        }

        public static void ItachiSealReturn(uint npcId, Vector3 at)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_ItachiSealReturn").AddComponent<ItachiSealReturnFx>().Init(npcId, at);
        }

        internal static float ItachiEase(float k)
        {
            // Smoothstep: the input is clamped to 0..1, then 3k² − 2k³ is applied, which starts
            // and ends with zero slope. k 0.25 gives 0.15625, 0.5 gives 0.5 and 0.75 gives
            // 0.84375. Any k at or above 1 gives 1.
            k = Mathf.Clamp01(k);
            return k * k * (3f - 2f * k);
        }

        // ----------
        // Jiraiya
        // ----------

        public const int JiraiyaFlameBulletCode = 8801;
        public const int JiraiyaJizoCode = 8802;
        public const int JiraiyaJizoPrickCode = 8803;
        public const int JiraiyaToadSageCode = 8804;
        public const int JiraiyaToadArriveCode = 8805;
        public const int JiraiyaToadLeapCode = 8806;
        public const int JiraiyaToadLeaveCode = 8807;
        public const int JiraiyaFirePatchCode = 8808;

        public static void JiraiyaFlameBullet(Pawn caster, Vector3 end, float travel, FMODUnity.EventReference impact)
        {
            // Without visuals, the impact still sounds at the end point.
            if (LineMaterial == null)
            {
                PlaySound(impact, end);
                return;
            }
            new GameObject("MOD_FlameStream").AddComponent<JiraiyaFlameStreamFx>().Init(caster, end, travel, impact);
        }

        public static void JiraiyaFirePatch(Vector3 center, float radius, float seconds, float delay)
        {
            // Makes no patch when the radius or duration is zero or negative, or when the material
            // is missing.
            if (LineMaterial == null || radius <= 0f || seconds <= 0f)
                return;
            new GameObject("MOD_FirePatch").AddComponent<JiraiyaFirePatchFx>().Init(center, radius, seconds, delay);
        }

        public static void JiraiyaNeedleJizo(Pawn pawn, float duration, float reach)
        {
            if (pawn == null)
                return;
            JiraiyaJizoFx.Begin(pawn, duration, reach);
        }

        public static void JiraiyaJizoPrick(Vector3 at, Vector3 dir, FMODUnity.EventReference sound)
        {
            // The sound and a small shake come before the material check.
            PlayQuiet(sound, at, 0.6f);
            Shake(at, 6f, 0.1f);
            if (LineMaterial == null)
                return;
            var go = new GameObject("MOD_JizoPrick");
            go.transform.position = at;
            // Up to 60 particles can live at once. The 22 emitted here have lifetimes under 0.4
            // seconds, so destroying the holder after one second lets them all fade first.
            ParticleSystem ps = NewParticles(go.transform, "splinters", 60, 0.8f);
            // A zero direction falls back to up, so the splinters still spray.
            if (dir.sqrMagnitude < 0.0001f)
                dir = Vector3.up;
            // About 70 percent of the splinters take JiraiyaHair; the rest take a warmer pale
            // tone.
            for (int i = 0; i < 22; i++)
            {
                Emit(ps, at, dir.normalized * UnityEngine.Random.Range(2f, 5f) + UnityEngine.Random.insideUnitSphere * 2f,
                    UnityEngine.Random.Range(0.04f, 0.09f), UnityEngine.Random.Range(0.2f, 0.4f),
                    UnityEngine.Random.value < 0.7f ? JiraiyaHair : new Color(1f, 0.85f, 0.75f, 1f));
            }
            UnityEngine.Object.Destroy(go, 1f);
        }

        public static void JiraiyaSageFace(Pawn pawn, float duration)
        {
            if (pawn == null)
                return;
            JiraiyaSageFaceFx.Begin(pawn, duration);
        }

        public static void JiraiyaToadArrive(Spell spell, Transform caster, Vector3 spot, float yaw, float drop, float duration,
            float size, FMODUnity.EventReference impact, FMODUnity.EventReference hop)
        {
            if (spell == null)
                return;
            JiraiyaToadFx.Arrive(spell, caster, spot, yaw, drop, duration, size, impact, hop);
        }

        public static void JiraiyaToadLeap(Spell spell, Vector3 from, Vector3 to, float time, bool attack)
        {
            JiraiyaToadFx.Leap(spell, from, to, time, attack);
        }

        public static void JiraiyaToadLeave(Spell spell, Vector3 at)
        {
            JiraiyaToadFx.Leave(spell, at);
        }

        // A large cloud of smoke: the game's own when it can, else the mod's.
        public static void JiraiyaBigPoof(Vector3 at, float size)
        {
            // The game's poof receives 1.8 times the clamped size, so size 1 asks for radius 1.8
            // and four extra clouds. Only when GamePoof returns false is the mod's own smoke
            // drawn.
            if (GamePoof(at, Mathf.Clamp(size, 0.3f, 4f) * 1.8f))
                return;
            if (LineMaterial == null)
                return;
            var go = new GameObject("MOD_BigPoof");
            go.transform.position = at;
            // Slight negative gravity makes the smoke drift upward.
            ParticleSystem ps = NewParticles(go.transform, "smoke", 160, -0.05f);
            var grow = ps.sizeOverLifetime;
            grow.enabled = true;
            // Each puff grows from 0.6 to 1.6 times its start size over its life.
            grow.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.6f, 1f, 1.6f));
            // Clamped again here because the clamp above only fed GamePoof. Puff size and speed
            // scale linearly with this value.
            size = Mathf.Clamp(size, 0.3f, 4f);
            for (int i = 0; i < 80; i++)
            {
                Vector3 d = UnityEngine.Random.onUnitSphere;
                // The vertical part is squashed and nudged up by 0.2, so the cloud billows mostly
                // sideways and upward.
                d.y = d.y * 0.6f + 0.2f;
                Emit(ps, at + UnityEngine.Random.insideUnitSphere * 0.8f * size,
                    d * UnityEngine.Random.Range(1.5f, 4.5f) * size,
                    UnityEngine.Random.Range(0.9f, 2f) * size, UnityEngine.Random.Range(0.7f, 1.3f),
                    Color.Lerp(JiraiyaSmoke, Color.white, UnityEngine.Random.value * 0.5f));
            }
            // Lifetimes top out at 1.3 seconds, so 2.6 seconds gives every puff time to fade
            // before the holder goes.
            UnityEngine.Object.Destroy(go, 2.6f);
        }

        // ----------
        // Jogo
        // ----------

        public const int JogoInsectLaunchCode = 9401;
        public const int JogoInsectBurstCode = 9402;
        public const int JogoVolcanoCode = 9403;
        public const int JogoTornadoFireCode = 9404;
        public const int JogoDomainCode = 9405;
        public const int JogoGeyserCode = 9406;
        public const int JogoTornadoColumnCode = 9407;
        public const int JogoDomainEndCode = 9408;

        public static void JogoInsectLaunch(int id, Vector3 start, uint targetId, float yaw, float speed)
        {
            if (LineMaterial == null)
                return;
            JogoInsectFx.Launch(id, start, targetId, yaw, speed);
        }

        public static void JogoInsectBurst(int id, Vector3 at, FMODUnity.EventReference sound)
        {
            // The insect is popped first, before the material check, so its flight ends even
            // without visuals. Sound and shake follow.
            JogoInsectFx.Pop(id);
            PlayQuiet(sound, at, 0.8f);
            Shake(at, 8f, 0.12f);
            if (LineMaterial == null)
                return;
            JogoBurstFx.Spawn(at, 1f);
        }

        public static void JogoVolcano(Vector3 spot, float radius, float lavaSeconds, float delay, FMODUnity.EventReference sound)
        {
            // Shake reach is three radii, at least 8. Without visuals only the sound follows;
            // otherwise the volcano effect receives the sound.
            Shake(spot, Mathf.Max(8f, radius * 3f), 0.25f);
            if (LineMaterial == null)
            {
                PlaySound(sound, spot);
                return;
            }
            new GameObject("MOD_JogoVolcano").AddComponent<JogoVolcanoFx>().Init(spot, radius, lavaSeconds, delay, sound);
        }

        public static void JogoTornadoFire(uint netId, Vector3 at, float seconds)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_JogoTornadoFire").AddComponent<JogoTornadoFireFx>().Init(netId, at, seconds);
        }

        public static void JogoDomain(int id, Vector3 center, float radius, float duration, FMODUnity.EventReference sound)
        {
            PlaySound(sound, center);
            if (LineMaterial == null)
                return;
            // The dome is built inside a try, so a failure there is logged and the volcano domain
            // is still made. In that case Dome is left null.
            DomainFx dome = null;
            try
            {
                dome = new GameObject("MOD_Domain_" + DomainStyle.IronMountain.ToString()).AddComponent<DomainFx>();
                dome.Init(DomainStyle.IronMountain, center, null, radius, duration);
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Jogo's domain dome failed: " + e.Message);
            }
            var volcano = new GameObject("MOD_JogoVolcanoDomain").AddComponent<JogoVolcanoDomainFx>();
            volcano.Init(center, radius, duration);
            volcano.Dome = dome;
            // Registering under the id is what lets JogoDomainEnd reach this domain through
            // EndEarly.
            JogoVolcanoDomainFx.Register(id, volcano);
        }

        public static void JogoDomainEnd(int id)
        {
            JogoVolcanoDomainFx.EndEarly(id);
        }

        public static void JogoGeyser(Vector3 at, float delay, float radius, FMODUnity.EventReference sound)
        {
            if (LineMaterial == null)
            {
                PlaySound(sound, at);
                return;
            }
            new GameObject("MOD_JogoGeyser").AddComponent<JogoGeyserFx>().Init(at, delay, radius, sound);
        }

        // ----------
        // Kakashi
        // ----------

        public const int KakashiLightningCode = 8501;
        public const int KakashiHoundsCode = 8502;
        public const int KakashiHoundsEndCode = 8503;
        public const int KakashiSharinganCode = 8504;
        public const int KakashiPhantomCode = 8505;
        public const int KakashiKamuiCode = 8506;

        public static void KakashiLightning(Vector3 from, Vector3 to, bool hit)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_KakashiLightning").AddComponent<KakashiBoltFx>().Init(from, to, hit);
        }

        public static void KakashiHounds(int castId, uint targetId, Vector3 at, float duration, bool isObject, int count,
            float interval, FMODUnity.EventReference bite)
        {
            // Passes straight to KakashiHoundsFx without a material check.
            KakashiHoundsFx.Begin(castId, targetId, at, duration, isObject, count, interval, bite);
        }

        public static void KakashiEye(Pawn pawn, Vector3 at, bool copied)
        {
            new GameObject("MOD_KakashiEye").AddComponent<KakashiEyeFx>().Init(pawn, at, copied);
        }

        public static void KakashiKamui(Transform caster, uint targetId, Vector3 at, float suck, bool isObject,
            FMODUnity.EventReference sound)
        {
            if (LineMaterial == null)
                return;
            // Pull time is held to 0.3..8 seconds.
            new GameObject("MOD_KakashiKamui").AddComponent<KakashiKamuiFx>()
                .Init(caster, targetId, at, Mathf.Clamp(suck, 0.3f, 8f), isObject, sound);
        }

        // ----------
        // Kakuzu
        // ----------

        public const int KakuzuThreadsCode = 10601;
        public const int KakuzuSpearCode = 10602;
        public const int KakuzuSpearChipCode = 10603;
        public const int KakuzuBeastsCode = 10604;
        public const int KakuzuFireCode = 10605;
        public const int KakuzuWindCode = 10606;
        public const int KakuzuBeastsEndCode = 10607;
        public const int KakuzuGreedCode = 10608;
        public const int KakuzuHeartCode = 10609;
        public const int KakuzuSpearEndCode = 10610;

        public static void KakuzuThreads(Pawn caster, uint targetId, Vector3 point, float reach, float yank, int kind,
            FMODUnity.EventReference impact)
        {
            // Without visuals, only the impact is heard. An attack uses seven threads.
            // KakuzuGreedThreads uses four, with a tiny reach and yank, no target and no sound.
            if (LineMaterial == null)
            {
                PlaySound(impact, point);
                return;
            }
            new GameObject("MOD_KakuzuThreadsFx").AddComponent<KakuzuThreadsFx>()
                .Init(caster, targetId, point, reach, yank, kind, 7, impact);
        }

        public static void KakuzuGreedThreads(Pawn caster, Vector3 point)
        {
            if (LineMaterial == null || caster == null)
                return;
            new GameObject("MOD_KakuzuGreedFx").AddComponent<KakuzuThreadsFx>()
                .Init(caster, 0u, point, 0.2f, 0.15f, 0, 4, default(FMODUnity.EventReference));
        }

        public static void KakuzuStoneSkin(Pawn pawn, float duration)
        {
            // Duration is held to 0.5..600 seconds and there is no material check here.
            KakuzuStoneSkinFx.Begin(pawn, Mathf.Clamp(duration, 0.5f, 600f));
        }

        public static void KakuzuStoneSkinEnd(Pawn pawn)
        {
            KakuzuStoneSkinFx.End(pawn);
        }

        public static void KakuzuStoneChips(Vector3 at, float size)
        {
            if (LineMaterial == null)
                return;
            var go = new GameObject("MOD_KakuzuChips");
            go.transform.position = at;
            // The emitter holds 60 particles. That matches two passes of the largest count: size 3
            // gives 30 chips plus 30 dust puffs.
            ParticleSystem ps = NewParticles(go.transform, "chips", 60, 1.2f);
            // Size 1 gives 10 chips and 10 dust puffs; size 0.2 gives 2 of each. Particle sizes
            // use the unclamped size.
            int count = Mathf.RoundToInt(10f * Mathf.Clamp(size, 0.2f, 3f));
            for (int i = 0; i < count; i++)
            {
                // Chips fly out with an upward push of 1.4 and fall back under gravity 1.2. The
                // dust in the second pass drifts slowly at its colour's own alpha.
                Vector3 v = UnityEngine.Random.insideUnitSphere * 2.2f + Vector3.up * 1.4f;
                // A lerp of at most 0.6 keeps most chips dark. Alpha is forced to 1 because
                // KakuzuStoneDust is partly see-through.
                Color c = Color.Lerp(KakuzuStoneChip, KakuzuStoneDust, UnityEngine.Random.value * 0.6f);
                c.a = 1f;
                Emit(ps, at + UnityEngine.Random.insideUnitSphere * 0.25f, v,
                    UnityEngine.Random.Range(0.05f, 0.11f) * size, UnityEngine.Random.Range(0.5f, 0.9f), c);
            }
            for (int i = 0; i < count; i++)
            {
                Emit(ps, at + UnityEngine.Random.insideUnitSphere * 0.3f, UnityEngine.Random.insideUnitSphere * 0.6f,
                    UnityEngine.Random.Range(0.18f, 0.35f) * size, UnityEngine.Random.Range(0.4f, 0.8f), KakuzuStoneDust);
            }
            UnityEngine.Object.Destroy(go, 1.6f);
        }

        public static void KakuzuBeasts(Pawn pawn, float duration, FMODUnity.EventReference sound)
        {
            KakuzuBeastsFx.Begin(pawn, Mathf.Clamp(duration, 1f, 600f), sound);
        }

        public static void KakuzuBeastsEnd(Pawn pawn)
        {
            KakuzuBeastsFx.End(pawn);
        }

        public static void KakuzuBeastFire(Pawn pawn, Vector3 target, float travel, float radius)
        {
            // Blast is asked for beast 0's mouth, aimed at the target. The fireball, sound and
            // breath all start from that point. Travel time is held to 0.05..3 seconds.
            Vector3 mouth = KakuzuBeastsFx.Blast(pawn, 0, target);
            Meteor(mouth, target, Mathf.Clamp(travel, 0.05f, 3f), radius);
            // The sound needs a pawn; the meteor and breath don't.
            if (pawn != null)
                PlayQuiet(KakuzuWandDef.FireSound, mouth, 0.6f);
            KakuzuBeastsFx.Breath(mouth, target - mouth, true);
        }

        public static void KakuzuBeastWind(Pawn pawn, Vector3 target, float travel)
        {
            // Wind uses beast 1 with the breath's last flag false, and travel is held to 0.05..2
            // seconds. The sound plays whether or not the wind is drawn.
            Vector3 mouth = KakuzuBeastsFx.Blast(pawn, 1, target);
            if (LineMaterial != null)
                new GameObject("MOD_KakuzuWind").AddComponent<KakuzuWindFx>().Init(mouth, target, Mathf.Clamp(travel, 0.05f, 2f));
            PlayQuiet(KakuzuWandDef.WindSound, mouth, 0.7f);
            KakuzuBeastsFx.Breath(mouth, target - mouth, false);
        }

        public static void KakuzuHeartSteal(Pawn caster, uint npcId, Vector3 at, float killAt, float healAt,
            FMODUnity.EventReference impact, FMODUnity.EventReference healSound)
        {
            if (LineMaterial == null)
            {
                PlaySound(impact, at);
                return;
            }
            new GameObject("MOD_KakuzuHeartFx").AddComponent<KakuzuHeartFx>()
                .Init(caster, npcId, at, killAt, healAt, impact, healSound);
        }

        // ----------
        // Kiba
        // ----------

        public const int KibaFangCode = 9701;
        public const int KibaFangHitCode = 9702;
        public const int KibaCloneSpotCode = 9711;
        public const int KibaCloneDressCode = 9712;
        public const int KibaCloneHitCode = 9713;
        public const int KibaCloneGoneCode = 9714;
        public const int KibaMarkCode = 9721;
        public const int KibaWolfCode = 9731;
        public const int KibaWolfHitCode = 9732;
        public const int KibaWolfEndCode = 9733;

        public static void KibaFang(Pawn caster, Vector3 start, Vector3 end, float travel, float grind, float side)
        {
            if (LineMaterial == null || caster == null)
                return;
            new GameObject("MOD_KibaFang").AddComponent<KibaFangFx>().Init(caster, start, end, travel, grind, side);
        }

        public static void KibaDrillHit(Vector3 at, Vector3 dir, float size)
        {
            // Loudness, shake and particle count all scale with size. Size 1 gives volume 0.65, a
            // shake of 0.08 out to 10 units, and 16 particles. Size 2 gives volume 0.95, a shake
            // of 0.16 out to 14, and 32 particles.
            PlayQuiet(KibaSounds.Hit, at, Mathf.Clamp01(0.35f + 0.3f * size));
            Shake(at, 6f + 4f * size, 0.08f * size);
            if (LineMaterial == null)
                return;
            var go = new GameObject("MOD_KibaDrillHit");
            go.transform.position = at;
            ParticleSystem ps = NewParticles(go.transform, "grit", 80, 0.9f);
            if (dir.sqrMagnitude < 0.0001f)
                dir = Vector3.up;
            dir.Normalize();
            int count = Mathf.RoundToInt(16f * size);
            for (int i = 0; i < count; i++)
            {
                // Each grain leaves along the hit direction with up to 0.9 of random spread added
                // before normalising, so the spray forms a wide cone rather than a sphere.
                Vector3 v = (dir + UnityEngine.Random.insideUnitSphere * 0.9f).normalized * UnityEngine.Random.Range(2f, 6f) * size;
                // Two draws pick the colour. About 45 percent are KibaWind, then 60 percent of the
                // rest are KibaCoat, and the remaining 22 percent are DustColor.
                Color c = UnityEngine.Random.value < 0.45f ? KibaWind : UnityEngine.Random.value < 0.6f ? KibaCoat : DustColor;
                Emit(ps, at + UnityEngine.Random.insideUnitSphere * 0.15f, v,
                    UnityEngine.Random.Range(0.04f, 0.11f) * size, UnityEngine.Random.Range(0.25f, 0.5f), c);
            }
            // Lifetimes end by half a second; the holder lasts 1.2 seconds.
            UnityEngine.Object.Destroy(go, 1.2f);
        }

        public static void KibaClaw(Vector3 at, Vector3 dir, FMODUnity.EventReference sound)
        {
            PlayQuiet(sound, at, 0.6f);
            Shake(at, 7f, 0.1f);
            // Slash takes a view direction, so the main camera's forward is used when there is a
            // camera. Without one, the hit direction stands in.
            Vector3 view = Camera.main != null ? Camera.main.transform.forward : dir;
            // Exactly three cuts at a small 0.45 scale.
            Slash(at, view, new Color(1f, 0.97f, 0.9f, 1f), new Color(0.75f, 0.5f, 0.3f, 1f), 0.45f, 3, 3);
        }

        public static void KibaCloneSpot(Transform caster, Vector3 at, float riseAt)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_KibaHoundRun").AddComponent<KibaHoundRunFx>().Init(caster, at, riseAt);
        }

        public static void KibaCloneDress(uint decoyId, float duration)
        {
            if (LineMaterial == null)
                return;
            NetworkIdentity identity;
            // The decoy must already be spawned on this client and carry a Pawn, or nothing is
            // drawn.
            if (!NetworkClient.spawned.TryGetValue(decoyId, out identity) || identity == null)
                return;
            Pawn decoy = identity.GetComponent<Pawn>();
            if (decoy == null)
                return;
            // A small silent poof at chest height marks the change before the feral look starts.
            KibaPoof(decoy.transform.position + Vector3.up * 0.8f, 0.5f, default(FMODUnity.EventReference));
            new GameObject("MOD_KibaFeral").AddComponent<KibaFeralFx>().Init(decoy, duration);
        }

        public static void KibaCloneGone(uint decoyId, Vector3 at)
        {
            // The feral look is ended by id before the material check.
            KibaFeralFx.End(decoyId);
            if (LineMaterial == null)
                return;
            KibaPoof(at + Vector3.up * 0.8f, 0.5f, default(FMODUnity.EventReference));
            new GameObject("MOD_KibaHoundShake").AddComponent<KibaHoundShakeFx>().Init(at);
        }

        public static void KibaMark(Transform caster, uint targetId, bool isPlayer, Vector3 at, float run, float seconds)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_KibaMark").AddComponent<KibaMarkFx>().Init(caster, targetId, isPlayer, at, run, seconds);
        }

        public static void KibaWolf(Pawn caster, Vector3 at, float drill)
        {
            if (LineMaterial == null || caster == null)
                return;
            KibaWolfFx.Begin(caster, at, drill);
        }

        public static void KibaWolfEnd(Pawn caster, Vector3 at)
        {
            KibaWolfFx.EndFor(caster, at);
        }

        public static void KibaPoof(Vector3 at, float radius, FMODUnity.EventReference sound)
        {
            // GamePoof plays no sound itself, so the sound is played here on that path. On the
            // fallback path, Poof plays it.
            if (GamePoof(at, radius))
            {
                PlaySound(sound, at);
                return;
            }
            Poof(at, sound);
            // Past the same 0.9 threshold GamePoof uses, two silent extra puffs are added within
            // 60 percent of the radius.
            if (radius > 0.9f)
            {
                for (int i = 0; i < 2; i++)
                    Poof(at + UnityEngine.Random.insideUnitSphere * radius * 0.6f, default(FMODUnity.EventReference));
            }
        }

        // ----------
        // Killer B
        // ----------

        public const int KillerBSwordsCode = 11001;
        public const int KillerBSwordsHitCode = 11002;
        public const int KillerBInkCode = 11003;
        public const int KillerBInkHitCode = 11004;
        public const int KillerBInkPlayerCode = 11005;
        public const int KillerBCloneAppearCode = 11006;
        public const int KillerBCloneVanishCode = 11007;
        public const int KillerBBeastCode = 11008;
        public const int KillerBBeastEndCode = 11009;
        public const int KillerBSlamCode = 11010;

        public static void KillerBSwords(Pawn pawn, float duration, float radius)
        {
            if (pawn == null)
                return;
            KillerBSwordsFx.Begin(pawn, duration, radius);
        }

        public static void KillerBSwordHit(Vector3 at, FMODUnity.EventReference sound)
        {
            Smack(at, sound);
        }

        public static void KillerBInk(Vector3 basePos, float yaw, float range, float cone, float scale, SpellData sounds)
        {
            // No material check and no clamping; the spell's sound data goes straight to the ink
            // effect.
            new GameObject("MOD_KillerBInk").AddComponent<KillerBInkFx>().Init(basePos, yaw, range, cone, scale, sounds);
        }

        public static void KillerBInkHit(uint id, float seconds, float slow, float delay, bool isPlayer)
        {
            KillerBInkSplatFx.Hit(id, seconds, slow, delay, isPlayer);
        }

        public static void KillerBTentacleBurst(Vector3 at, bool appear, FMODUnity.EventReference sound)
        {
            new GameObject("MOD_KillerBTentacle").AddComponent<KillerBTentacleBurstFx>().Init(at, appear, sound);
        }

        public static void KillerBBeast(Pawn pawn, float duration, float size, FMODUnity.EventReference sound)
        {
            if (pawn == null)
                return;
            KillerBBeastFx.Begin(pawn, duration, size, sound);
        }

        public static void KillerBBeastEnd(Pawn pawn)
        {
            KillerBBeastFx.End(pawn);
        }

        public static void KillerBSlam(Pawn pawn, Vector3 point, float delay, float radius, FMODUnity.EventReference sound)
        {
            KillerBBeastFx.Slam(pawn, point, delay, radius, sound);
        }

        // ----------
        // Kisame
        // ----------

        public const int KisameSharkBombCode = 10301;
        public const int KisameSwordSummonCode = 10302;
        public const int KisameSwordSwingCode = 10303;
        public const int KisameSwordEndCode = 10304;
        public const int KisameWaveCode = 10305;
        public const int KisamePrisonCode = 10306;
        public const int KisamePrisonEndCode = 10307;
        public const int KisameSneakCode = 10308;
        public const int KisameSneakDiveCode = 10309;

        public static void KisameSharkBomb(Vector3 from, Vector3 to, float travel, float radius, FMODUnity.EventReference impact)
        {
            if (LineMaterial == null)
                return;
            // Travel is held to 0.1..6 seconds and radius to 0.5..12.
            new GameObject("MOD_KisameSharkBomb").AddComponent<KisameSharkBombFx>()
                .Init(from, to, Mathf.Clamp(travel, 0.1f, 6f), Mathf.Clamp(radius, 0.5f, 12f), impact);
        }

        public static void KisameSwordSummon(Pawn pawn, float duration, float formTime, FMODUnity.EventReference sound)
        {
            if (LineMaterial == null || pawn == null)
                return;
            KisameSwordFx.Begin(pawn, duration, formTime, sound);
        }

        public static void KisameSwordSwing(Pawn pawn, Vector3 drainFrom, float yaw, float reach, bool hit, int healed,
            FMODUnity.EventReference impact)
        {
            KisameSwordFx.Swing(pawn, drainFrom, yaw, reach, hit, healed, impact);
        }

        public static void KisameSwordEnd(uint netId, Vector3 at)
        {
            KisameSwordFx.End(netId, at);
        }

        public static void KisameWave(Pawn caster, Vector3 center, float range, float seconds, float yaw, float angle,
            FMODUnity.EventReference impact)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_KisameWave").AddComponent<KisameWaveFx>()
                .Init(caster, center, Mathf.Clamp(range, 2f, 40f), Mathf.Clamp(seconds, 0.2f, 6f), yaw,
                    Mathf.Clamp(angle, 10f, 180f), impact);
        }

        public static void KisamePrison(int id, uint targetId, Vector3 at, float seconds, int kind, FMODUnity.EventReference sound)
        {
            if (LineMaterial == null)
                return;
            // Duration is held to 0.5..60 seconds before KisamePrisonFx starts the prison under
            // the id that KisamePrisonEnd later passes.
            KisamePrisonFx.Begin(id, targetId, at, Mathf.Clamp(seconds, 0.5f, 60f), sound);
        }

        public static void KisamePrisonEnd(int id, Vector3 at, FMODUnity.EventReference sound)
        {
            KisamePrisonFx.End(id, at, sound);
        }

        public static void KisameSneakMode(Pawn pawn, Vector3 at, bool on, float speed, float remaining)
        {
            if (pawn == null)
                return;
            // Turning on starts the local sneak state only on the owner's client and shows
            // everyone a blue sparkle near the feet. Turning off ends both the local state and the
            // fin, with the fin's flag false.
            if (on)
            {
                if (pawn.isLocalPlayer)
                    KisameSneakLocal.Begin(pawn, speed, remaining);
                Sparkle(pawn.transform.position + Vector3.up * 0.3f, new Color(0.45f, 0.75f, 1f, 1f), 0.8f);
                return;
            }
            KisameSneakLocal.End(pawn);
            KisameFinFx.End(pawn, false);
        }

        public static void KisameSneakDive(Pawn pawn, Vector3 at, bool sunk, float remaining, FMODUnity.EventReference sound)
        {
            // Without a pawn, only a splash is drawn at the point. A sunk pawn gets its fin when
            // visuals exist. Surfacing ends the fin with the flag true, with no material check.
            if (pawn == null)
            {
                if (LineMaterial != null)
                    KisameLook.SplashAt(at, 0.9f);
                return;
            }
            if (sunk)
            {
                if (LineMaterial != null)
                    KisameFinFx.Begin(pawn, remaining, sound);
            }
            else
            {
                KisameFinFx.End(pawn, true);
            }
        }

        // ----------
        // Konan
        // ----------

        public const int KonanShurikenCode = 10801;
        public const int KonanWingsCode = 10802;
        public const int KonanWingsFoldCode = 10803;
        public const int KonanDispersalCode = 10804;
        public const int KonanReformCode = 10805;
        public const int KonanOceanCode = 10806;
        public const int KonanOceanTagCode = 10807;

        public static void KonanShuriken(Vector3 from, Vector3 to, float travel, int cuts, float cutGap, FMODUnity.EventReference impact)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_KonanShuriken").AddComponent<KonanShurikenFx>().Init(from, to, travel, cuts, cutGap, impact);
        }

        public static void KonanOceanSea(Vector3 center, float radius, float duration)
        {
            if (LineMaterial == null)
                return;
            // Radius is held to 2..40 and duration to 1..61 seconds.
            new GameObject("MOD_KonanSea").AddComponent<KonanSeaFx>()
                .Init(center, Mathf.Clamp(radius, 2f, 40f), Mathf.Clamp(duration, 1f, 61f));
        }

        public static void KonanOceanTag(Vector3 at, float fuse, float radius, FMODUnity.EventReference sound)
        {
            if (LineMaterial == null)
                return;
            // Fuse is held to 0.05..2 seconds and radius to 0.5..8.
            new GameObject("MOD_KonanTag").AddComponent<KonanTagFx>()
                .Init(at, Mathf.Clamp(fuse, 0.05f, 2f), Mathf.Clamp(radius, 0.5f, 8f), sound);
        }

        // ----------
        // Megumi
        // ----------

        public const int MegumiHandSignCode = 9201;
        public const int MegumiPoolCode = 9202;
        public const int MegumiWolfCode = 9203;
        public const int MegumiWolfBiteCode = 9204;
        public const int MegumiWolfGoneCode = 9205;
        public const int MegumiBirdCode = 9206;
        public const int MegumiBirdDiveCode = 9207;
        public const int MegumiElephantCode = 9208;
        public const int MegumiElephantSprayCode = 9209;
        public const int MegumiGardenCode = 9210;
        public const int MegumiSinkCode = 9211;
        public const int MegumiGardenStrikeCode = 9212;
        public const int MegumiRitualCode = 9213;
        public const int MegumiGeneralCode = 9214;
        public const int MegumiGeneralStrikeCode = 9215;
        public const int MegumiGeneralStateCode = 9216;
        public const int MegumiGeneralGoneCode = 9217;

        public static void MegumiHandSign(Pawn caster)
        {
            if (LineMaterial == null || caster == null)
                return;
            new GameObject("MOD_MegumiHandSign").AddComponent<MegumiHandSignFx>().Init(caster);
        }

        public static void MegumiPool(Vector3 at, float life, float size)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_MegumiPool").AddComponent<MegumiPoolFx>().Init(at, life, size);
        }

        public static void MegumiWolf(uint decoyId, float duration, float rise, bool white)
        {
            if (LineMaterial == null)
                return;
            MegumiWolfFx.Begin(decoyId, duration, rise, white);
        }

        public static void MegumiWolfBite(Vector3 at, Vector3 dir, FMODUnity.EventReference sound)
        {
            // Smack plays the sound and shake even without visuals; the bite and the shadow splash
            // need the material.
            Smack(at, sound);
            if (LineMaterial == null)
                return;
            MegumiWolfFx.Bite(at, dir);
            MegumiSplash(at, 0.5f, 10);
        }

        public static void MegumiWolfGone(uint decoyId, Vector3 at)
        {
            if (LineMaterial == null)
                return;
            // When MegumiWolfFx.Gone returns false, a small pool is drawn instead. It is placed
            // where Combat.GroundBelow finds ground, starting half a unit above the point.
            if (!MegumiWolfFx.Gone(decoyId))
                MegumiPool(Combat.GroundBelow(at + Vector3.up * 0.5f, null, 3f), 1.4f, 0.8f);
        }

        public static void MegumiBird(Spell spell, Pawn caster, Vector3 from, float duration)
        {
            if (LineMaterial == null || spell == null)
                return;
            MegumiBirdFx.Begin(spell, caster, from, duration);
        }

        public static void MegumiBirdDive(Spell spell, Vector3 target, uint targetId, float dive, FMODUnity.EventReference impact)
        {
            if (LineMaterial == null)
                return;
            // When the bird can't dive, a zap from four units above the target and the impact
            // sound stand in.
            if (!MegumiBirdFx.Dive(spell, target, targetId, dive, impact))
            {
                Zap(target + Vector3.up * 4f, target);
                PlaySound(impact, target);
            }
        }

        public static void MegumiElephant(Spell spell, Vector3 floor, float yaw, float size, float fall, FMODUnity.EventReference impact)
        {
            if (LineMaterial == null || spell == null)
                return;
            new GameObject("MOD_MegumiElephant").AddComponent<MegumiElephantFx>().Init(spell, floor, yaw, size, fall, impact);
        }

        public static void MegumiElephantSpray(Spell spell, Vector3 floor, Vector3 dir)
        {
            if (LineMaterial == null)
                return;
            MegumiElephantFx.Spray(spell, floor, dir);
        }

        // Drops of dark shadow thrown up from a point.
        public static void MegumiSplash(Vector3 at, float size, int drops)
        {
            if (LineMaterial == null)
                return;
            var go = new GameObject("MOD_MegumiSplash");
            go.transform.position = at;
            ParticleSystem ps = NewParticles(go.transform, "drops", 80, 1.1f);
            for (int i = 0; i < drops; i++)
            {
                Vector3 d = UnityEngine.Random.onUnitSphere;
                // Every drop is thrown upward: the vertical part becomes its absolute value plus
                // 0.4.
                d.y = Mathf.Abs(d.y) + 0.4f;
                // Speed and size use floors of 0.4 and 0.5, so a tiny splash still throws visible
                // drops. About 70 percent are near-black and the rest violet.
                Emit(ps, at + UnityEngine.Random.insideUnitSphere * 0.15f * size,
                    d * UnityEngine.Random.Range(1.5f, 4f) * Mathf.Max(0.4f, size),
                    UnityEngine.Random.Range(0.06f, 0.16f) * Mathf.Max(0.5f, size), UnityEngine.Random.Range(0.4f, 0.8f),
                    UnityEngine.Random.value < 0.7f ? new Color(0.03f, 0.02f, 0.06f, 0.95f) : new Color(0.5f, 0.3f, 0.95f, 0.9f));
            }
            // Lifetimes top out at 0.8 seconds, well before the holder is destroyed.
            UnityEngine.Object.Destroy(go, 1.6f);
        }

        public static void MegumiGarden(Vector3 center, float radius, float duration)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_MegumiGarden").AddComponent<MegumiGardenFx>().Init(center, radius, duration);
        }

        public static void MegumiSink(Pawn pawn, Vector3 at, bool sunk, float speed, float remaining)
        {
            // The splash is drawn on every call, pawn or not. Sinking and surfacing then start or
            // end the sink state, neither needing the material here.
            MegumiSplash(at + Vector3.up * 0.1f, 1f, 22);
            if (pawn == null)
                return;
            if (sunk)
            {
                MegumiSinkFx.Begin(pawn, speed, remaining);
                return;
            }
            MegumiSinkFx.End(pawn);
        }

        public static void MegumiGardenStrike(Vector3 at, uint npcId, int kind, float side, FMODUnity.EventReference sound)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_MegumiShadowBeast").AddComponent<MegumiGardenStrikeFx>().Init(at, npcId, kind, side, sound);
        }

        public static void MegumiRitual(Pawn caster, Vector3 at, float ritual, Vector3 spot)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_MegumiRitual").AddComponent<MegumiRitualFx>().Init(caster, at, ritual, spot);
        }

        public static void MegumiGeneral(uint decoyId, float duration, float rise)
        {
            if (LineMaterial == null)
                return;
            MegumiGeneralFx.Begin(decoyId, duration, rise);
        }

        public static void MegumiGeneralStrike(uint decoyId, Vector3 at, Vector3 dir, FMODUnity.EventReference sound)
        {
            // Heavier than a wolf bite: a 0.35 shake out to 14 units, then a splash at size 1.2.
            Smack(at, sound);
            Shake(at, 14f, 0.35f);
            if (LineMaterial == null)
                return;
            MegumiGeneralFx.Strike(decoyId, at, dir);
            MegumiSplash(at, 1.2f, 20);
        }

        public static void MegumiGeneralState(uint decoyId, Vector3 at, int state, float amount, FMODUnity.EventReference blockSound)
        {
            // State 1 plays the revive sound, or the heal sound when the revive one is missing.
            // State 2 plays the block sound. Other states are silent. The state reaches
            // MegumiGeneralFx only when visuals exist.
            if (state == 1)
                PlayQuiet(GameParts.ReviveSfx.IsNull ? GameParts.HealSfx : GameParts.ReviveSfx, at, 1f);
            else if (state == 2)
                PlayQuiet(blockSound, at, 0.7f);
            if (LineMaterial == null)
                return;
            MegumiGeneralFx.State(decoyId, state, amount);
        }

        public static void MegumiGeneralGone(uint decoyId, Vector3 at)
        {
            if (LineMaterial == null)
                return;
            // Same fallback as MegumiWolfGone, with a longer-lived and larger pool.
            if (!MegumiGeneralFx.Gone(decoyId))
                MegumiPool(Combat.GroundBelow(at + Vector3.up * 0.5f, null, 3f), 1.6f, 2.2f);
        }

        // ----------
        // Minato
        // ----------

        public const int MinatoMarkCode = 10101;
        public const int MinatoMarkJumpCode = 10102;
        public const int MinatoMarkClearCode = 10103;
        public const int MinatoFlashCode = 10104;
        public const int MinatoFlashImpactCode = 10105;

        public static float MinatoLightness
        {
            get
            {
                // A missing config entry gives 0.4; otherwise the setting is held to 0..1.
                if (Cfg.MinatoRasenganLightness == null)
                    return 0.4f;
                return Mathf.Clamp01(Cfg.MinatoRasenganLightness.Value);
            }
        }

        public static void MinatoMarked(Vector3 at)
        {
            Sparkle(at + Vector3.up * 0.2f, MinatoGold, 0.7f);
        }

        public static void MinatoFlashImpact(Vector3 floor, float radius, FMODUnity.EventReference impact)
        {
            // The impact radius is held to 1..30. The ball's radius is 40 percent of that, held
            // within 1.2..4: radius 5 gives 2, radius 2 gives 0.8 raised to 1.2, and radius 20
            // gives 8 held to 4. The ball drops from 0.9 to 0.3 above the floor in 0.06 seconds.
            float r = Mathf.Clamp(radius, 1f, 30f);
            Rasengan(floor + Vector3.up * 0.9f, floor + Vector3.up * 0.3f, 0.06f, Mathf.Clamp(r * 0.4f, 1.2f, 4f), impact, MinatoLightness);
            // The earthquake and explosion sound use the clamped radius and run alongside the
            // Rasengan, each with its own material handling.
            Earthquake(floor, r);
            PlaySound(GameParts.ExplosionSfx, floor);
        }

        // ----------
        // Naruto
        // ----------

        public const int RasenganCode = 7701;
        public const int ShadowClonePoofCode = 7707;
        public const int SageCode = 7708;
        public const int RaijinCode = 7705;
        public const int ReaperCode = 7706;

        public static void Rasengan(Vector3 from, Vector3 to, float travel, float radius, FMODUnity.EventReference impact)
        {
            // The short overload draws with no lightening.
            Rasengan(from, to, travel, radius, impact, 0f);
        }

        public static void Rasengan(Vector3 from, Vector3 to, float travel, float radius, FMODUnity.EventReference impact, float lighten)
        {
            if (LineMaterial == null)
                return;
            // Travel is held to 0.05..10 seconds.
            new GameObject("MOD_Rasengan").AddComponent<RasenganFx>()
                .Init(from, to, Mathf.Clamp(travel, 0.05f, 10f), radius, impact, lighten);
        }

        // A puff of smoke: the game's own when it can, else the mod's.
        public static void Poof(Vector3 at, FMODUnity.EventReference sound)
        {
            // Radius 0.5 is under GamePoof's 0.9 threshold, so the game's path spawns a single
            // cloud.
            if (GamePoof(at, 0.5f))
            {
                PlaySound(sound, at);
                return;
            }
            if (LineMaterial == null)
                return;
            var go = new GameObject("MOD_Poof");
            go.transform.position = at;
            // An 80-particle emitter with slight negative gravity, so the smoke rises. Each puff
            // grows to 1.5 times its start size over its life.
            ParticleSystem ps = NewParticles(go.transform, "smoke", 80, -0.08f);
            var grow = ps.sizeOverLifetime;
            grow.enabled = true;
            grow.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.6f, 1f, 1.5f));
            for (int i = 0; i < 34; i++)
            {
                Vector3 d = UnityEngine.Random.onUnitSphere;
                // Directions are turned upward and flattened by 0.8. Puffs start 0.2 to 1.6 units
                // above the point, spreading the cloud up a column rather than at one spot.
                d.y = Mathf.Abs(d.y) * 0.8f;
                Emit(ps, at + Vector3.up * UnityEngine.Random.Range(0.2f, 1.6f), d * UnityEngine.Random.Range(1f, 2.8f),
                    UnityEngine.Random.Range(0.35f, 0.8f), UnityEngine.Random.Range(0.5f, 0.9f),
                    Color.Lerp(SmokeColor, Color.white, UnityEngine.Random.value * 0.6f));
            }
            // The sound is played here only on the mod's own smoke path. When neither the game
            // poof nor the line material is available, the method returns earlier, so even the
            // sound is skipped.
            PlaySound(sound, at);
            UnityEngine.Object.Destroy(go, 2f);
        }

        public static void YellowFlash(Vector3 from, Vector3 to)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_YellowFlash").AddComponent<YellowFlashFx>().Init(from, to);
        }

        public static void Reaper(Transform caster, uint npcNetId, Vector3 targetPos, float killAt, FMODUnity.EventReference impact)
        {
            // Needs a caster as well as the material.
            if (LineMaterial == null || caster == null)
                return;
            new GameObject("MOD_Reaper").AddComponent<ReaperFx>().Init(caster, npcNetId, targetPos, killAt, impact);
        }

        // A copy of the line material in one colour.
        public static Material Tinted(Color c)
        {
            // Each call copies the cached line material into a new material with its own colour.
            // The result isn't cached here, so every call returns a fresh material.
            var m = new Material(LineMaterial) { hideFlags = HideFlags.HideAndDontSave };
            SetColor(m, c);
            return m;
        }

        // ----------
        // Hunter: Bungee Gum, Godspeed and Guanyin
        // ----------

        public const int BungeeCode = 7901;
        public const int BungeeHitCode = 7902;
        public const int GodspeedCode = 7903;
        public const int GuanyinCode = 7904;
        public const int GuanyinPalmCode = 7905;

        // The gold materials, made once.
        private static Material goldMaterial;
        private static Material goldDarkMaterial;
        private static Material goldBrightMaterial;

        /// <summary>
        /// Each gold material is built by Solid on first read and reused afterwards. Glow 0.3
        /// always qualifies for the game-look path while it is active; 0.55 and 1.1 also need
        /// GameLook.CanGlow.
        /// </summary>
        public static Material GoldSolid { get { return goldMaterial != null ? goldMaterial : goldMaterial = Solid(Fx.Gold, 0.55f); } }
        public static Material GoldDarkSolid { get { return goldDarkMaterial != null ? goldDarkMaterial : goldDarkMaterial = Solid(new Color(0.78f, 0.5f, 0.12f, 1f), 0.3f); } }
        public static Material GoldBrightSolid { get { return goldBrightMaterial != null ? goldBrightMaterial : goldBrightMaterial = Solid(new Color(1f, 0.92f, 0.6f, 1f), 1.1f); } }

        private static Material gumMaterial;
        /// <summary>
        /// Gum pink at glow 0.45, which is under 0.5, so it needs no GameLook.CanGlow.
        /// </summary>
        public static Material GumSolid { get { return gumMaterial != null ? gumMaterial : gumMaterial = Solid(GumPink, 0.45f); } }

        public static void BungeeGum(Spell spell, Transform caster, Vector3 point, Transform target, float maxTime)
        {
            if (LineMaterial == null || caster == null)
                return;
            new GameObject("MOD_BungeeGum").AddComponent<BungeeGumFx>().Init(spell, caster, point, target, maxTime);
        }

        public static void BungeeSplat(Vector3 at, FMODUnity.EventReference impact)
        {
            if (LineMaterial == null)
                return;
            var go = new GameObject("MOD_BungeeSplat");
            go.transform.position = at;
            // 26 particles, three quarters GumPink and the rest white, under gravity 0.8.
            ParticleSystem ps = NewParticles(go.transform, "splat", 60, 0.8f);
            for (int i = 0; i < 26; i++)
            {
                Emit(ps, at, UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(2f, 5f),
                    UnityEngine.Random.Range(0.08f, 0.2f), UnityEngine.Random.Range(0.3f, 0.6f),
                    UnityEngine.Random.value < 0.75f ? GumPink : Color.white);
            }
            PlaySound(impact, at);
            // The sound and shake come after the material check, so without visuals this splat is
            // silent.
            Shake(at, 8f, 0.2f);
            UnityEngine.Object.Destroy(go, 1.5f);
        }

        public static void Godspeed(Spell spell, Transform caster, float duration, FMODUnity.EventReference zap)
        {
            if (LineMaterial == null || caster == null)
                return;
            GodspeedFx.Begin(spell, caster, duration, zap);
        }

        public static void SpiritualMessage(Pawn caster, Vector3[] route, float duration)
        {
            // A route needs at least two points to draw.
            if (LineMaterial == null || route == null || route.Length < 2)
                return;
            new GameObject("MOD_SpiritualMessage").AddComponent<MessengersFx>().Init(caster, route, duration);
        }

        public static void Guanyin(Vector3 floor, float yaw, float height, float duration, FMODUnity.EventReference sound)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_Guanyin").AddComponent<GuanyinFx>().Init(floor, yaw, height, duration, sound, false);
        }

        public static void GuanyinPalm(Vector3 point, Vector3 from, float fall, float radius, FMODUnity.EventReference impact)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_GuanyinPalm").AddComponent<GuanyinPalmFx>().Init(point, from, fall, radius, impact, false);
            GuanyinFx.PulseAnArm();
        }

        // True when a transform belongs to one of the mod's effects or to a camera,
        // looking up the hierarchy as far as the given root.
        public static bool IsEffectOrCamera(Transform t, Transform root)
        {
            // Walks from t up through its parents and stops before root, so root itself is never
            // tested; a null root walks to the top. The MOD_ and JJK_ prefixes match the names
            // this class gives its effect objects. Children such as particle holders are caught
            // through their prefixed parent.
            for (Transform cur = t; cur != null && cur != root; cur = cur.parent)
            {
                if (cur.name.StartsWith("MOD_", StringComparison.Ordinal) || cur.name.StartsWith("JJK_", StringComparison.Ordinal))
                    return true;
                if (cur.GetComponent<Camera>() != null)
                    return true;
            }
            return false;
        }

        // Lays a line's points out on a circle.
        public static void Circle(LineRenderer lr, Vector3 center, Vector3 axisA, Vector3 axisB, float radius)
        {
            // Points spread evenly over a full turn without repeating the start: 4 points land at
            // 0, 90, 180 and 270 degrees. The two axes set the plane, and only perpendicular unit
            // axes give a true circle of the given radius.
            int count = lr.positionCount;
            for (int i = 0; i < count; i++)
            {
                float angle = (float)i / count * Mathf.PI * 2f;
                lr.SetPosition(i, center + (axisA * Mathf.Cos(angle) + axisB * Mathf.Sin(angle)) * radius);
            }
        }

        // ----------
        // Obito
        // ----------

        public const int ObitoKamuiCode = 10901;
        public const int ObitoKamuiEndCode = 10902;
        public const int ObitoIzanagiCode = 10903;
        public const int ObitoIzanagiSavedCode = 10904;
        public const int ObitoIzanagiEndCode = 10905;
        public const int ObitoTenTailsCode = 10906;
        public const int ObitoTenTailsFireCode = 10907;
        public const int ObitoTenTailsBlockCode = 10908;
        public const int ObitoTenTailsEndCode = 10909;

        public static void ObitoKamui(Pawn pawn, float seconds, bool walkThrough, FMODUnity.EventReference sound)
        {
            ObitoKamuiFx.Begin(pawn, seconds, walkThrough, sound);
        }

        public static void ObitoKamuiEnd(uint pawnId, FMODUnity.EventReference sound)
        {
            ObitoKamuiFx.End(pawnId, sound);
        }

        public static void ObitoWarp(Vector3 from, Vector3 to, FMODUnity.EventReference sound)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_ObitoWarp").AddComponent<ObitoWarpFx>().Init(from, to, sound);
        }

        public static void ObitoIzanagi(Pawn pawn, float seconds, FMODUnity.EventReference sound)
        {
            ObitoIzanagiFx.Begin(pawn, seconds, sound);
        }

        public static void ObitoIzanagiSaved(uint pawnId, Vector3 deathAt, Vector3 backTo, FMODUnity.EventReference sound)
        {
            ObitoIzanagiFx.Saved(pawnId, deathAt, backTo, sound);
        }

        public static void ObitoIzanagiEnd(uint pawnId)
        {
            ObitoIzanagiFx.End(pawnId);
        }

        public static void ObitoTenTails(Pawn pawn, float seconds, int orbs, bool whiteHair, FMODUnity.EventReference sound)
        {
            ObitoTenTailsFx.Begin(pawn, seconds, orbs, whiteHair, sound);
        }

        public static void ObitoTenTailsFire(uint pawnId, Vector3 target, float travel, int left, FMODUnity.EventReference sound)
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

        internal static float ObitoScale(Pawn pawn)
        {
            // Uses the pawn's world scale on y, held to 0.2..3, or 1 when there is no pawn.
            if (pawn == null)
                return 1f;
            return Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f);
        }

        internal static Vector3 ObitoCenter(Pawn pawn)
        {
            if (pawn == null)
                return Vector3.zero;
            // One scale unit above the feet, so a pawn at scale 2 is centred two units up.
            return pawn.transform.position + Vector3.up * ObitoScale(pawn);
        }

        internal static Vector3 ObitoFlatFacing(Pawn pawn)
        {
            if (pawn == null)
                return Vector3.forward;
            // Bones.Facing is tried first, then the transform's forward, each flattened. Forward
            // is the last resort when both are vertical or zero.
            Vector3 flat = DomainHelpers.Flat(Bones.Facing(pawn));
            if (flat.sqrMagnitude < 0.0001f)
                flat = DomainHelpers.Flat(pawn.transform.forward);
            return flat.sqrMagnitude < 0.0001f ? Vector3.forward : flat.normalized;
        }

        // ----------
        // Orochimaru
        // ----------

        public const int OrochimaruSnakesCode = 8901;
        public const int OrochimaruKusanagiCode = 8902;
        public const int OrochimaruHeavenCurseCode = 8903;
        public const int OrochimaruSnakeEruptCode = 8904;
        public const int OrochimaruSnakeMoveCode = 8905;
        public const int OrochimaruSnakeSqueezeCode = 8906;
        public const int OrochimaruSnakeSinkCode = 8907;
        public const int OrochimaruSnakeReleaseCode = 8908;

        public static void OrochimaruShadowSnakes(Pawn caster, uint targetId, Vector3 point, float bite, float yank, int kind,
            int poisonSeconds, FMODUnity.EventReference impact)
        {
            if (LineMaterial == null)
            {
                PlaySound(impact, point);
                return;
            }
            new GameObject("MOD_ShadowSnakesFx").AddComponent<OrochimaruShadowSnakesFx>()
                .Init(caster, targetId, point, bite, yank, kind, poisonSeconds, impact);
        }

        public static void OrochimaruKusanagi(Pawn caster, uint targetId, Vector3 end, float extend, int kind,
            FMODUnity.EventReference impact)
        {
            // This one checks the caster rather than the line material; with no caster, only the
            // sound plays.
            if (caster == null)
            {
                PlaySound(impact, end);
                return;
            }
            new GameObject("MOD_KusanagiFx").AddComponent<OrochimaruKusanagiFx>().Init(caster, targetId, end, extend, kind, impact);
        }

        public static void OrochimaruHeavenCurse(Pawn caster, uint targetId, Vector3 at, float seconds, float value, int kind,
            FMODUnity.EventReference impact, FMODUnity.EventReference boost)
        {
            // The bite is drawn for every kind whenever visuals and a caster exist.
            if (LineMaterial != null && caster != null)
                new GameObject("MOD_CurseBite").AddComponent<OrochimaruBiteFx>().Init(caster, targetId, at, 0.28f, impact);

            Transform target = OrochimaruTarget.Find(targetId);
            // Kind 1 targets a pawn. The speed boost applies only on that pawn's own client, the
            // marks need visuals, and the boost sound plays for everyone. A target that isn't a
            // pawn ends here with no sound.
            if (kind == 1)
            {
                Pawn pawn = target != null ? target.GetComponent<Pawn>() : null;
                if (pawn == null)
                    return;
                if (pawn.isLocalPlayer)
                    SpeedBoost.Apply(pawn, "OrochimaruHeavenCurse", value, seconds);
                if (LineMaterial != null)
                    OrochimaruMarksPawnFx.Begin(pawn, seconds, 0.28f);
                PlaySound(boost, at);
                return;
            }
            // Any other kind marks the target by id. Without visuals, only the impact sound plays.
            if (LineMaterial != null)
            {
                OrochimaruMarksTargetFx.Begin(targetId, at, seconds, value, 0.28f, impact);
                return;
            }
            PlaySound(impact, at);
        }

        public static void OrochimaruSnakeErupt(Spell spell, Transform caster, Vector3 spot, float delay, float duration, float size,
            FMODUnity.EventReference impact, FMODUnity.EventReference rumble)
        {
            if (spell == null)
                return;
            OrochimaruGiantSnakeFx.Erupt(spell, caster, spot, delay, duration, size, impact, rumble);
        }

        public static void OrochimaruSnakeMove(Spell spell, Vector3 from, Vector3 to, float time)
        {
            // For returns null when no snake exists for the spell, and the null-conditional call
            // then does nothing; the three calls below work the same way.
            OrochimaruGiantSnakeFx.For(spell)?.Move(from, to, time);
        }

        public static void OrochimaruSnakeSqueeze(Spell spell, uint targetId, Vector3 at, int pulse)
        {
            OrochimaruGiantSnakeFx.For(spell)?.Squeeze(targetId, at, pulse);
        }

        public static void OrochimaruSnakeSink(Spell spell, Vector3 at)
        {
            OrochimaruGiantSnakeFx.For(spell)?.Sink(at);
        }

        public static void OrochimaruSnakeRelease(Spell spell, Vector3 at)
        {
            OrochimaruGiantSnakeFx.For(spell)?.Release(at);
        }

        // ----------
        // Pain
        // ----------

        public const int PainPushCode = 10701;
        public const int PainPullCode = 10702;
        public const int PainPlanetaryCode = 10703;
        public const int PainPlanetaryAnchorCode = 10704;
        public const int PainPlanetaryCrumbleCode = 10705;
        public const int PainSamsaraHeadCode = 10706;
        public const int PainSamsaraSoulCode = 10707;
        public const int PainSamsaraRevivedCode = 10708;

        public static void PainPush(Vector3 feet, float radius, float shatter, float scale, Transform caster, FMODUnity.EventReference sound)
        {
            PlaySound(sound, feet);
            // Shake reach is the radius plus 8, at a strong 0.7. Sound and shake don't wait for
            // visuals.
            Shake(feet, radius + 8f, 0.7f);
            if (LineMaterial == null)
                return;
            new GameObject("MOD_PainPush").AddComponent<PainPushFx>().Init(feet, radius, shatter, scale, caster);
        }

        public static void PainPull(Vector3 feet, float radius, float scale, Transform caster, FMODUnity.EventReference sound)
        {
            PlaySound(sound, feet);
            // A weaker pull: reach is the radius plus 4, at 0.35.
            Shake(feet, radius + 4f, 0.35f);
            if (LineMaterial == null)
                return;
            new GameObject("MOD_PainPull").AddComponent<PainPullFx>().Init(feet, radius, scale, caster);
        }

        public static void PainSamsaraHead(Vector3 spot, float yaw, float size, float rise, float life, FMODUnity.EventReference sound)
        {
            PlaySound(sound, spot);
            Shake(spot, 18f, 0.45f);
            if (LineMaterial == null)
                return;
            new GameObject("MOD_PainSamsaraHead").AddComponent<PainSamsaraHeadFx>().Init(spot, yaw, size, rise, life);
        }

        public static void PainSamsaraSoul(Vector3 mouth, uint targetId, float delay, float travel)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_PainSoul").AddComponent<PainSoulFx>().Init(mouth, targetId, delay, travel);
        }

        // Holds the camera shake at a level that falls off with distance.
        internal static void PainRumble(Vector3 at, float reach, float level)
        {
            try
            {
                Pawn local = Pawn.LocalInstance;
                if (local == null)
                    return;
                // Falls off linearly to nothing at reach. With reach 20 and level 1, the level is
                // 0.75 at 5 units and 0 at 20 or more. A missing local player or any exception
                // skips it quietly.
                float dist = Vector3.Distance(local.transform.position, at);
                if (dist >= reach)
                    return;
                // HoldShake only raises the current trauma, so this sets a floor rather than
                // adding to it.
                HoldShake(level * (1f - dist / reach));
            }
            catch (Exception)
            {
            }
        }

        internal static GameObject PainRockPiece(Transform parent, Vector3 pos, float size, Material mat)
        {
            // About 55 percent are cubes and the rest spheres. Each is stretched unevenly and
            // turned at random, so no two rocks match.
            PrimitiveType shape = UnityEngine.Random.value < 0.55f ? PrimitiveType.Cube : PrimitiveType.Sphere;
            Vector3 scale = new Vector3(UnityEngine.Random.Range(0.7f, 1.3f), UnityEngine.Random.Range(0.55f, 1.1f),
                UnityEngine.Random.Range(0.7f, 1.3f)) * size;
            return Part(parent, shape, pos, scale, UnityEngine.Random.rotation.eulerAngles, mat);
        }

        // ----------
        // Soft textures: a round dot and a line that fades at its edges.
        // ----------

        public static Material SoftDot
        {
            get
            {
                // Built only once a line material exists, since Textured copies it. Until then, or
                // if building fails, the plain line material is returned.
                if (softDot == null && LineMaterial != null)
                {
                    softDot = Textured("MOD_SoftDot", MakeTexture(64, 64, (u, v) =>
                    {
                        // d is the distance from the centre, scaled so the edge of the inscribed
                        // circle is 1. Alpha is a smoothstep of 1 − d, so the centre is solid, the
                        // rim fades to 0 and the corners stay clear. A pixel a quarter of the
                        // width from the centre gets d 0.5 and alpha 0.5.
                        float d = Mathf.Sqrt((u - 0.5f) * (u - 0.5f) + (v - 0.5f) * (v - 0.5f)) * 2f;
                        float t = Mathf.Clamp01(1f - d);
                        return t * t * (3f - 2f * t);
                    }));
                }
                return softDot != null ? softDot : LineMaterial;
            }
        }

        public static Material SoftLine
        {
            get
            {
                if (softLine == null && LineMaterial != null)
                {
                    // Only v matters: alpha is 1 along the middle and falls to 0 at both edges.
                    // Four columns are enough because u is ignored.
                    softLine = Textured("MOD_SoftLine", MakeTexture(4, 64, (u, v) =>
                    {
                        float t = Mathf.Clamp01(1f - Mathf.Abs(v - 0.5f) * 2f);
                        return t * t * (3f - 2f * t);
                    }));
                }
                return softLine != null ? softLine : LineMaterial;
            }
        }

        private static Material Textured(string name, Texture2D tex)
        {
            // A textured copy of the line material, hidden and kept the same way as the line
            // material itself.
            return new Material(LineMaterial)
            {
                name = name,
                hideFlags = HideFlags.HideAndDontSave,
                mainTexture = tex,
            };
        }

        // A white texture whose alpha comes from a function of (u, v).
        private static Texture2D MakeTexture(int w, int h, Func<float, float, float> alpha)
        {
            // Clamp wrapping stops opposite edges bleeding into each other under bilinear
            // filtering. No mipmaps are made.
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                hideFlags = HideFlags.HideAndDontSave,
            };
            var pixels = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    // Sampling at pixel centres keeps the pattern symmetric: in a 64-wide texture
                    // the first column reads u = 0.5/64 and the last reads 63.5/64.
                    float a = Mathf.Clamp01(alpha((x + 0.5f) / w, (y + 0.5f) / h));
                    // Colour stays white so the material's own colour shows through and only alpha
                    // carries the shape. Alpha 0.5 becomes byte 128.
                    pixels[y * w + x] = new Color32(255, 255, 255, (byte)Mathf.RoundToInt(a * 255f));
                }
            }
            tex.SetPixels32(pixels);
            // Uploads the pixels without mipmaps and marks the texture no longer readable, which
            // frees its CPU copy; the pixels can't be read back afterwards.
            tex.Apply(false, true);
            return tex;
        }

        // ----------
        // Pokemon
        // ----------

        public const int ThunderCode = 7501;
        public const int FireBlastCode = 7502;
        public const int HyperBeamCode = 7503;
        public const int QuakeCode = 7504;

        public static void Thunderbolt(Vector3 from, Vector3 to)
        {
            if (LineMaterial == null)
                return;
            // Thunderbolt and Zap share LightningFx and differ only by the flag, which is true
            // here.
            new GameObject("MOD_Thunderbolt").AddComponent<LightningFx>().Init(from, to, true);
        }

        public static void Zap(Vector3 from, Vector3 to)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_Zap").AddComponent<LightningFx>().Init(from, to, false);
        }

        public static void FireBlast(Vector3 from, Vector3 to, float travel, float radius)
        {
            if (LineMaterial == null)
                return;
            // FireBlast and Meteor share FireballFx with travel held to 0.05..10 seconds, and
            // differ only by the last flag.
            new GameObject("MOD_Fireball").AddComponent<FireballFx>().Init(from, to, Mathf.Clamp(travel, 0.05f, 10f), radius, true);
        }

        public static void Meteor(Vector3 from, Vector3 to, float travel, float radius)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_Meteor").AddComponent<FireballFx>().Init(from, to, Mathf.Clamp(travel, 0.05f, 10f), radius, false);
        }

        public static void HyperBeam(Spell spell, Pawn caster, float duration, float range)
        {
            if (LineMaterial == null || spell == null || caster == null)
                return;
            // Duration is held to 0.2..12 seconds and range to at least 1.
            HyperBeamFx.Begin(spell, caster, Mathf.Clamp(duration, 0.2f, 12f), Mathf.Max(1f, range));
        }

        public static void Earthquake(Vector3 center, float radius)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_Earthquake").AddComponent<QuakeFx>().Init(center, radius);
        }

        // Shakes the local player's camera, less the farther they are from the point.
        public static void Shake(Vector3 at, float reach, float strength)
        {
            // Strength falls off linearly with the local player's distance. Reach 8, strength 0.2
            // and a distance of 2 units add 0.15 trauma; at or past the reach, nothing is added. A
            // missing player, camera manager or shake component, or any exception, skips it
            // quietly.
            try
            {
                Pawn local = Pawn.LocalInstance;
                CameraManager cameras = CameraManager.Instance;
                if (local == null || cameras == null || cameras.screenShake == null)
                    return;
                float dist = Vector3.Distance(local.transform.position, at);
                if (dist >= reach)
                    return;
                cameras.screenShake.AddShakeTrauma(strength * (1f - dist / reach));
            }
            catch (Exception)
            {
            }
        }

        // Keeps the camera shake at least at the given level.
        public static void HoldShake(float level)
        {
            // Only raises trauma up to the level and never lowers it. Repeated calls hold the
            // shake steady rather than stacking it.
            CameraManager cameras = CameraManager.Instance;
            if (cameras == null || cameras.screenShake == null)
                return;
            if (cameras.screenShake.trauma < level)
                cameras.screenShake.trauma = level;
        }

        // Fills the points with a jagged path from a to b, widest in the middle.
        public static void Jagged(Vector3[] pts, Vector3 a, Vector3 b, float amplitude)
        {
            // Points run evenly from a to b. Because the sine bulge is zero at both ends, the
            // first point is exactly a and the last exactly b. In between, each point is pushed up
            // to the amplitude along two axes at right angles to the path.
            int count = pts.Length;
            Vector3 span = b - a;
            float length = span.magnitude;
            Vector3 dir = length > 0.0001f ? span / length : Vector3.forward;
            // Crossing with up fails for a vertical path, so right is used then. Side and up end
            // up perpendicular to the path and to each other.
            Vector3 side = Vector3.Cross(dir, Vector3.up);
            if (side.sqrMagnitude < 0.001f)
                side = Vector3.Cross(dir, Vector3.right);
            side.Normalize();
            Vector3 up = Vector3.Cross(side, dir);
            for (int i = 0; i < count; i++)
            {
                // A single point can't be spread, so it takes t 0 and sits at a. With 5 points and
                // amplitude 1, the middle point may move up to 1 on each axis, and the second and
                // fourth up to about 0.71.
                float t = count == 1 ? 0f : (float)i / (count - 1);
                float bulge = Mathf.Sin(t * Mathf.PI);
                pts[i] = a + span * t
                    + (side * UnityEngine.Random.Range(-1f, 1f) + up * UnityEngine.Random.Range(-1f, 1f)) * (amplitude * bulge);
            }
        }

        // A particle system that only emits when told to, in world space, fading out.
        public static ParticleSystem NewParticles(Transform parent, string name, int max, float gravity)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            var ps = go.AddComponent<ParticleSystem>();
            // Stopped and cleared before the main settings change, since Unity doesn't allow
            // changing the duration while a system is playing.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            var main = ps.main;
            main.duration = 1f;
            main.loop = true;
            main.playOnAwake = false;
            main.startLifetime = 1f;
            // Start speed, emission rate and shape are zeroed or off. Particles appear only
            // through Emit, with the position, velocity, size, life and colour it supplies.
            main.startSpeed = 0f;
            main.startSize = 0.2f;
            // World simulation leaves emitted particles where they were thrown, even if the holder
            // moves.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = max;
            // Gravity is a multiplier: callers here use about 1 for falling drops and small
            // negatives for rising smoke.
            main.gravityModifier = gravity;

            var emission = ps.emission;
            emission.rateOverTime = 0f;
            var shape = ps.shape;
            shape.enabled = false;

            var fade = ps.colorOverLifetime;
            fade.enabled = true;
            var gradient = new Gradient();
            // Colour keys stay white so each particle keeps its emitted colour. Alpha runs 1, then
            // 0.8 at half life, then 0 at the end, multiplied into the start colour.
            gradient.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0.8f, 0.5f), new GradientAlphaKey(0f, 1f) });
            fade.color = gradient;

            var renderer = go.GetComponent<ParticleSystemRenderer>();
            // When SoftDot couldn't be built, this is the plain line material, so particles still
            // draw, just without the round fade.
            renderer.sharedMaterial = SoftDot;
            renderer.renderMode = ParticleSystemRenderMode.Billboard;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            // Playing with a zero rate keeps the system updating the particles that Emit adds,
            // without spawning any of its own.
            ps.Play();
            return ps;
        }

        public static void Emit(ParticleSystem ps, Vector3 pos, Vector3 vel, float size, float life, Color color)
        {
            if (ps == null)
                return;
            // With applyShapeToPosition off, the given position is used exactly. One particle is
            // emitted per call.
            var p = new ParticleSystem.EmitParams
            {
                position = pos,
                velocity = vel,
                startSize = size,
                startLifetime = life,
                startColor = color,
                applyShapeToPosition = false,
            };
            ps.Emit(p, 1);
        }

        public static void SetLine(LineRenderer lr, Color color, float alpha, float width)
        {
            if (lr == null)
                return;
            // The alpha argument is clamped to 0..1 and multiplies the colour's own alpha: colour
            // alpha 0.5 with alpha 0.6 gives 0.3. A width below 0 is drawn at 0.
            color.a *= Mathf.Clamp01(alpha);
            lr.startColor = color;
            lr.endColor = color;
            lr.widthMultiplier = Mathf.Max(0f, width);
        }

        /// <summary>
        /// These codes sit outside any section heading; like the rest, they are only declared here.
        /// </summary>
        public const int BodySlamCode = 8101;
        public const int BodySlamImpactCode = 8102;
        public const int GunkShotCode = 8103;
        public const int TrickRoomCode = 8104;
        public const int TrickRoomSpeedCode = 8105;
        public const int FlyCode = 8106;

        public static void BodySlamLeap(Transform caster)
        {
            if (LineMaterial == null || caster == null)
                return;
            new GameObject("MOD_BodySlamLeap").AddComponent<LeapTrailFx>().Init(caster);
        }

        public static void BodySlamImpact(Vector3 floor, float radius)
        {
            // The quake visuals need the material; the explosion sound plays regardless.
            Earthquake(floor, radius);
            PlaySound(GameParts.ExplosionSfx, floor);
        }

        public static void GunkShot(Spell spell, Vector3 from, Vector3 to, float travel, float radius, SpellData sounds)
        {
            if (LineMaterial == null)
                return;
            // Travel is held to 0.1..6 seconds and radius to 0.5..10.
            new GameObject("MOD_GunkShot").AddComponent<GunkFx>()
                .Init(spell, from, to, Mathf.Clamp(travel, 0.1f, 6f), Mathf.Clamp(radius, 0.5f, 10f), sounds);
        }

        public static void TrickRoomOpen(TrickRoom.Zone zone, FMODUnity.EventReference sound)
        {
            if (zone == null)
                return;
            // TrickRoomClient is ensured before anything else, so that step runs even when visuals
            // are skipped.
            TrickRoomClient.Ensure();
            PlaySound(sound, zone.Center);
            if (LineMaterial == null)
                return;
            new GameObject("MOD_TrickRoom").AddComponent<TrickRoomFx>().Init(zone);
        }

        public static void Bird(Pawn pawn, float duration, float speed, float climb, bool thirdPerson, FMODUnity.EventReference sound)
        {
            if (pawn == null)
                return;
            // A pawn that already has a bird gets its time extended instead of a second bird.
            // Otherwise a new bird is created, with no line-material check.
            BirdFx existing = BirdFx.For(pawn);
            if (existing != null)
            {
                existing.Extend(duration);
                return;
            }
            new GameObject("MOD_Bird").AddComponent<BirdFx>().Init(pawn, duration, speed, climb, thirdPerson, sound);
        }

        // ----------
        // Rika
        // ----------

        public static void RikaSummon(Spell spell, Transform caster, float duration, float size)
        {
            if (LineMaterial == null || spell == null || caster == null)
                return;
            RikaFx.Summon(spell, caster, duration, size);
        }

        public static void RikaStrike(Spell spell, Vector3 target, FMODUnity.EventReference impact)
        {
            RikaFx.Strike(spell, target, impact);
        }

        public static void RikaDismiss(Spell spell)
        {
            RikaFx.Dismiss(spell);
        }

        // ----------
        // Solid models
        // ----------

        // A material for solid parts: the game's own look when it is available, else
        // URP Lit, else a flat tinted line material.
        public static Material Solid(Color c, float glow, bool plain = false)
        {
            // The game's look is used unless plain is requested, it failed before, or it is
            // inactive. Glow of 0.5 or more also needs GameLook.CanGlow: glow 0.3 qualifies
            // whenever the game look is active, while glow 1.1 qualifies only when it can glow.
            if (!plain && (glow < 0.5f || GameLook.CanGlow) && !gameLookFailed && GameLook.Active)
            {
                try
                {
                    return GameLook.Solid(c, glow);
                }
                catch (Exception e)
                {
                    // One failure turns this path off for every later call, and the warning is
                    // logged only that once.
                    gameLookFailed = true;
                    Plugin.Log.LogWarning("Game look: a material couldn't be made with the game's shader (" + e.Message + "); using the plain look.");
                }
            }

            // The lit shader is searched for once and the result logged. A null result sends every
            // later call straight to Tinted.
            if (!litChecked)
            {
                litChecked = true;
                litShader = Shader.Find("Universal Render Pipeline/Lit");
                Plugin.Log.LogInfo(litShader != null
                    ? "Solid models use the game's URP Lit shader."
                    : "URP Lit shader not found; solid models use flat colours.");
            }
            // Tinted copies the line material, so this flat fallback depends on an unlit shader
            // having been found.
            if (litShader == null)
                return Tinted(c);

            var m = new Material(litShader) { hideFlags = HideFlags.HideAndDontSave };
            if (m.HasProperty("_BaseColor"))
                m.SetColor("_BaseColor", c);
            if (m.HasProperty("_Smoothness"))
                m.SetFloat("_Smoothness", 0.15f);
            // Emission is the colour at full alpha scaled by glow: Gold at glow 0.55 emits about
            // (0.55, 0.42, 0.15). Zero glow leaves emission off.
            if (glow > 0f && m.HasProperty("_EmissionColor"))
            {
                m.EnableKeyword("_EMISSION");
                m.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
                m.SetColor("_EmissionColor", new Color(c.r, c.g, c.b, 1f) * glow);
            }
            return m;
        }

        public static void SetSmoothness(Material m, float smoothness, float metallic = -1f)
        {
            if (m == null)
                return;
            // Materials made by GameLook are handed back to it. Others get _Smoothness, and
            // _Metallic only when metallic is zero or more, so the default of -1 leaves metallic
            // as it is.
            if (GameLook.Owns(m))
            {
                GameLook.SetSmoothness(m, smoothness);
                return;
            }
            if (m.HasProperty("_Smoothness"))
                m.SetFloat("_Smoothness", smoothness);
            if (metallic >= 0f && m.HasProperty("_Metallic"))
                m.SetFloat("_Metallic", metallic);
        }

        public static void SetEmission(Material m, Color c)
        {
            if (m == null)
                return;
            if (GameLook.Owns(m))
            {
                GameLook.SetEmission(m, c);
                return;
            }
            // A material without _EmissionColor is left unchanged. Otherwise the keyword and the
            // realtime GI flag are set as in Solid before the colour.
            if (!m.HasProperty("_EmissionColor"))
                return;
            m.EnableKeyword("_EMISSION");
            m.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
            m.SetColor("_EmissionColor", c);
        }

        public static void SetMainTexture(Material m, Texture tex, Vector2 tiling)
        {
            if (m == null)
                return;
            if (GameLook.Owns(m))
            {
                GameLook.SetTexture(m, tex, tiling);
                return;
            }
            // URP's _BaseMap and the older _MainTex are both set when present, so the texture and
            // its tiling apply whichever one the shader reads.
            foreach (string prop in new[] { "_BaseMap", "_MainTex" })
            {
                if (m.HasProperty(prop))
                {
                    m.SetTexture(prop, tex);
                    m.SetTextureScale(prop, tiling);
                }
            }
        }

        // Stretches a unit capsule-like bone between two points.
        public static void PlaceBone(Transform bone, Vector3 a, Vector3 b, float thickness)
        {
            // Unity's capsule is two units tall, so the y scale is half the length: points 3 apart
            // give y 1.5. The bone sits at the midpoint with its up axis turned along the span,
            // and coincident points keep an identity rotation. This works in world space, unlike
            // Bone.
            Vector3 span = b - a;
            float length = span.magnitude;
            bone.position = (a + b) * 0.5f;
            bone.rotation = length > 0.0001f ? Quaternion.FromToRotation(Vector3.up, span / length) : Quaternion.identity;
            bone.localScale = new Vector3(thickness, length * 0.5f, thickness);
        }

        // ----------
        // Harry Potter
        // ----------

        public const int PatronusCode = 7401;
        public const int LumosCode = 7402;
        public const int AvadaCode = 7403;

        public static void Patronus(Vector3 start, Vector3 dir, float duration, Transform caster)
        {
            if (LineMaterial == null)
                return;
            // A near-zero direction falls back to forward, so the effect always receives a unit
            // direction.
            if (dir.sqrMagnitude < 0.0001f)
                dir = Vector3.forward;
            new GameObject("MOD_Patronus").AddComponent<PatronusFx>().Init(start, dir.normalized, duration, caster);
        }

        public static void LumosLight(Transform tip, float duration)
        {
            if (tip == null)
                return;
            // An existing light anywhere under the tip, inactive ones included, is extended rather
            // than doubled. Otherwise a new one is parented to the tip so it follows it. No line
            // material is needed.
            LumosLightFx existing = tip.GetComponentInChildren<LumosLightFx>(true);
            if (existing != null)
            {
                existing.Extend(duration);
                return;
            }
            var go = new GameObject("MOD_Lumos");
            go.transform.SetParent(tip, false);
            go.AddComponent<LumosLightFx>().Init(duration);
        }

        public static void LumosHighlights(Vector3 center, float radius, float duration)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_LumosHighlights").AddComponent<LumosHighlightFx>().Init(center, radius, duration);
        }

        public static void AvadaBeam(Vector3 from, Vector3 to, bool killed)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_Avada").AddComponent<AvadaFx>().Init(from, to, killed);
        }

        // A primitive without a collider, placed under a parent in local space.
        public static GameObject Part(Transform parent, PrimitiveType type, Vector3 pos, Vector3 scale, Vector3 euler, Material mat)
        {
            // DestroyImmediate removes the collider at once, so the piece can't block or be hit
            // even in the frame it was made.
            GameObject go = GameObject.CreatePrimitive(type);
            Collider col = go.GetComponent<Collider>();
            if (col != null)
                UnityEngine.Object.DestroyImmediate(col);
            // With the game look active, the primitive's mesh is swapped for whatever
            // GameLook.Primitive returns for that shape.
            if (GameLook.Active)
            {
                MeshFilter filter = go.GetComponent<MeshFilter>();
                if (filter != null)
                    filter.sharedMesh = GameLook.Primitive(type, filter.sharedMesh);
            }
            // Parented first with worldPositionStays false, so the position, rotation and scale
            // below are local to the parent.
            go.transform.SetParent(parent, false);
            go.transform.localPosition = pos;
            go.transform.localRotation = Quaternion.Euler(euler);
            go.transform.localScale = scale;
            MeshRenderer renderer = go.GetComponent<MeshRenderer>();
            renderer.sharedMaterial = mat;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            return go;
        }

        // A capsule from a to b, in the parent's space.
        public static GameObject Bone(Transform parent, Vector3 a, Vector3 b, float thickness, Material mat)
        {
            // Same capsule maths as PlaceBone, but local to the parent. Part places it at the
            // midpoint with zero rotation and a half-length y scale, and then it is rotated along
            // the span.
            Vector3 span = b - a;
            GameObject go = Part(parent, PrimitiveType.Capsule, (a + b) * 0.5f,
                new Vector3(thickness, span.magnitude * 0.5f, thickness), Vector3.zero, mat);
            go.transform.localRotation = Quaternion.FromToRotation(Vector3.up, span.normalized);
            return go;
        }

        // A point light, switched off until its intensity is set.
        public static Light AddLight(GameObject go, Color color, float range)
        {
            // Zero intensity keeps the light dark until the caller sets it, as Smack does before
            // fading it. It casts no shadows.
            var light = go.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = color;
            light.range = range;
            light.intensity = 0f;
            light.shadows = LightShadows.None;
            return light;
        }

        // ----------
        // Sai
        // ----------

        public const int SaiScrollCode = 8601;
        public const int SaiLionCode = 8602;
        public const int SaiLionSplashCode = 8603;
        public const int SaiSnakesCode = 8604;
        public const int SaiMiceScatterCode = 8605;
        public const int SaiMiceMarkCode = 8606;
        public const int SaiBirdCode = 8607;
        public const int SaiSnakesEndCode = 8608;

        public static void SaiScroll(Vector3 center, float yaw, int style, float duration, int count)
        {
            if (LineMaterial == null)
                return;
            // Duration is held to 0.3..4 seconds and count to 1..6.
            new GameObject("MOD_SaiScroll").AddComponent<SaiScrollFx>()
                .Init(center, yaw, style, Mathf.Clamp(duration, 0.3f, 4f), Mathf.Clamp(count, 1, 6));
        }

        public static void SaiLion(int id, uint targetId, Vector3 start, Vector3 land, float speed)
        {
            SaiLionFx.Launch(id, targetId, start, land, speed);
        }

        public static void SaiLionSplash(int id, Vector3 at, FMODUnity.EventReference sound)
        {
            // The lion's own splash is handled by id, then a full-size ink splash with sound and
            // shake is drawn at the point.
            SaiLionFx.SplashFor(id, at);
            SaiInkSplash(at, 1f, sound);
        }

        public static void SaiInkSplash(Vector3 at, float size, FMODUnity.EventReference sound)
        {
            PlaySound(sound, at);
            // Shake strength scales with size, 0.12 at size 1, out to 8 units, before the material
            // check.
            Shake(at, 8f, 0.12f * size);
            if (LineMaterial == null)
                return;
            new GameObject("MOD_SaiInkSplash").AddComponent<SaiInkSplashFx>().Init(at, size);
        }

        public static void SaiSnakes(int castId, uint targetId, Vector3 casterPos, Vector3 targetPos, float arrive, float hold,
            FMODUnity.EventReference sound)
        {
            if (LineMaterial == null)
                return;
            // Arrival time is held to 0.2..6 seconds and hold time to 0.3..60.
            new GameObject("MOD_SaiSnakes").AddComponent<SaiSnakesFx>()
                .Init(castId, targetId, casterPos, targetPos, Mathf.Clamp(arrive, 0.2f, 6f), Mathf.Clamp(hold, 0.3f, 60f), sound);
        }

        public static void SaiMiceScatter(Vector3 center, int count, int seed, float yaw)
        {
            // Zero or negative counts do nothing; larger ones are held to 60.
            if (LineMaterial == null || count <= 0)
                return;
            SaiMiceFx.Scatter(center, Mathf.Clamp(count, 0, 60), seed, yaw);
        }

        public static void SaiMouseToMonster(uint npcId, Vector3 from, Vector3 to, float delay, float reveal)
        {
            if (LineMaterial == null)
                return;
            // Delay is held to 0.2..12 seconds and reveal to 1..600.
            SaiMiceFx.Seek(npcId, from, to, Mathf.Clamp(delay, 0.2f, 12f), Mathf.Clamp(reveal, 1f, 600f));
        }

        public static void SaiInkTrail(Pawn caster, Vector3[] route, float duration)
        {
            if (LineMaterial == null || route == null || route.Length < 2)
                return;
            // Duration is held to 3..600 seconds, and the route needs at least two points.
            new GameObject("MOD_SaiInkTrail").AddComponent<SaiTrailFx>().Init(route, Mathf.Clamp(duration, 3f, 600f));
        }

        // ----------
        // Sakura
        // ----------

        public const int SakuraGroundPoundCode = 8401;
        public const int SakuraPalmStartCode = 8402;
        public const int SakuraPalmStopCode = 8403;
        public const int SakuraPalmFullCode = 8404;
        public const int SakuraSlugOnCode = 8405;
        public const int SakuraSlugOffCode = 8406;
        public const int SakuraSealCode = 8407;

        public static void SakuraGroundPound(Vector3 floor, float radius, float yaw, float size, FMODUnity.EventReference impact,
            Transform caster)
        {
            // Without visuals, the impact is still heard and felt, with a reach of three radii but
            // at least 10, at 0.7.
            if (LineMaterial == null)
            {
                PlaySound(impact, floor);
                Shake(floor, Mathf.Max(10f, radius * 3f), 0.7f);
                return;
            }
            new GameObject("MOD_SakuraGroundPound").AddComponent<SakuraGroundPoundFx>().Init(floor, radius, yaw, size, impact, caster);
        }

        public static void SakuraPalm(Spell spell, Pawn caster, Pawn target, float duration)
        {
            if (LineMaterial == null || spell == null || caster == null)
                return;
            SakuraPalmFx.Begin(spell, caster, target, duration);
        }

        public static void SakuraPalmStop(Spell spell)
        {
            SakuraPalmFx.Stop(spell);
        }

        public static void SakuraSlugCover(Pawn pawn, float maxSeconds, FMODUnity.EventReference sound)
        {
            if (pawn == null)
                return;
            // The heal sound plays at 0.6 volume before the material check.
            PlayQuiet(GameParts.HealSfx, pawn.transform.position, 0.6f);
            if (LineMaterial == null)
                return;
            SakuraSlugFx.Cover(pawn, maxSeconds);
        }

        public static void SakuraSlugUncover(uint netId)
        {
            SakuraSlugFx.Uncover(netId);
        }

        public static void SakuraSeal(Pawn pawn, float duration)
        {
            if (pawn == null || LineMaterial == null)
                return;
            SakuraSealFx.Begin(pawn, duration);
        }

        // ----------
        // Sasori
        // ----------

        public const int SasoriNeedleCode = 10401;
        public const int SasoriPoisonCode = 10402;
        public const int SasoriHirukoCode = 10403;
        public const int SasoriHirukoEndCode = 10404;
        public const int SasoriHirukoStabCode = 10405;
        public const int SasoriDrizzleCode = 10406;
        public const int SasoriPuppetsCode = 10407;

        public static void SasoriNeedles(Pawn caster, Vector3 origin, Vector3 dir, float range, float angle, FMODUnity.EventReference impact)
        {
            if (LineMaterial == null)
                return;
            // A near-zero direction falls back to forward, and the needles always receive a unit
            // direction.
            if (dir.sqrMagnitude < 0.0001f)
                dir = Vector3.forward;
            new GameObject("MOD_SasoriNeedles").AddComponent<SasoriNeedleFx>().Init(caster, origin, dir.normalized, range, angle, impact);
        }

        public static void SasoriPoisoned(uint targetId, Vector3 at, float seconds)
        {
            if (LineMaterial == null)
                return;
            SasoriPoisonFx.Show(targetId, seconds);
        }

        public static void SasoriHiruko(Pawn pawn, float duration)
        {
            if (LineMaterial == null || pawn == null)
                return;
            SasoriHirukoFx.Begin(pawn, duration);
        }

        public static void SasoriHirukoEnd(uint pawnId, Vector3 at)
        {
            SasoriHirukoFx.End(pawnId);
        }

        public static void SasoriHirukoStab(uint pawnId, Vector3 target, FMODUnity.EventReference sound)
        {
            // The stab sound plays at 0.4 volume, then the stab is passed on; neither step checks
            // the material.
            PlayQuiet(sound, target, 0.4f);
            SasoriHirukoFx.Stab(pawnId, target);
        }

        public static void SasoriDrizzle(Pawn caster, Vector3 center, float seconds, float radius, float cloudHeight,
            FMODUnity.EventReference rise, FMODUnity.EventReference impact)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_SasoriDrizzle").AddComponent<SasoriDrizzleFx>()
                .Init(caster, center, seconds, radius, cloudHeight, rise, impact);
        }

        public static void SasoriPuppets(Pawn caster, Vector3 center, float seconds, float radius, int count, FMODUnity.EventReference impact)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_SasoriPuppets").AddComponent<SasoriPuppetsFx>().Init(caster, center, seconds, radius, count, impact);
        }

        // ----------
        // Sasuke
        // ----------

        public const int SasukeChidoriCode = 8001;
        public const int GenjutsuCode = 8002;
        public const int AmaterasuCode = 8003;
        public const int AmaterasuEndCode = 8004;
        public const int CurseCode = 8005;

        public static void ChidoriBeam(Vector3 from, Vector3 to, float travel, float radius, FMODUnity.EventReference impact)
        {
            if (LineMaterial == null)
                return;
            // Travel is held to 0.03..5 seconds.
            new GameObject("MOD_ChidoriBeam").AddComponent<ChidoriBeamFx>().Init(from, to, Mathf.Clamp(travel, 0.03f, 5f), radius, impact);
        }

        public static void Greyout(float seconds)
        {
            GreyoutFx.Play(seconds);
        }

        public static void Illusion(uint decoyId, uint npcId, float duration, Vector3 at)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_Illusion").AddComponent<IllusionFx>().Init(decoyId, npcId, duration, at);
        }

        public static void Amaterasu(uint targetId, float maxSeconds, Vector3 at, FMODUnity.EventReference ignite)
        {
            if (LineMaterial == null)
                return;
            AmaterasuFx.Begin(targetId, maxSeconds, at, ignite);
        }

        public static void AmaterasuEnd(uint targetId)
        {
            AmaterasuFx.End(targetId);
        }

        // ----------
        // Shadow healing and raising
        // ----------

        public const int HealBatCode = 8301;
        public const int HealPulseCode = 8302;
        public const int ReviveRitualCode = 8303;
        public const int RevivedCode = 8304;
        public const int RaisePortalCode = 8305;
        public const int SkeletonCode = 8306;
        public const int SkeletonHitCode = 8307;
        public const int SkeletonCrumbleCode = 8308;

        public static void HealBat(Pawn pawn, float duration, float interval)
        {
            if (pawn == null || LineMaterial == null)
                return;
            HealBatFx.Begin(pawn, duration, interval);
        }

        public static void HealPulse(Vector3 center, float radius)
        {
            // The heal sound plays at full volume before the material check.
            PlayQuiet(GameParts.HealSfx, center, 1f);
            if (LineMaterial == null)
                return;
            new GameObject("MOD_HealPulse").AddComponent<HealPulseFx>().Init(center, radius);
        }

        public static void ReviveRitual(uint targetId, Vector3 at, float ritual)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_ReviveRitual").AddComponent<ReviveRitualFx>().Init(targetId, at, ritual);
        }

        public static void Revived(uint targetId, Vector3 at)
        {
            // The spawned pawn's position is preferred over the given point. The game's revive
            // effect is parented to the pawn so it follows it for its 3 seconds.
            Pawn pawn = null;
            NetworkIdentity identity;
            if (NetworkClient.spawned.TryGetValue(targetId, out identity) && identity != null)
                pawn = identity.GetComponent<Pawn>();
            Vector3 spot = pawn != null ? pawn.transform.position : at;
            try
            {
                if (GameParts.ReviveVfx != null && VfxManager.Instance != null)
                    VfxManager.Instance.SpawnVfx(GameParts.ReviveVfx, spot, Quaternion.identity, pawn != null ? pawn.transform : null, 3f);
            }
            catch (Exception e)
            {
                // A failing game effect is logged, and the sound and sparkles still play.
                Plugin.Log.LogWarning("Revive: the game's revive effect failed: " + e.Message);
            }
            PlaySound(GameParts.ReviveSfx, spot);
            // Two sparkles, a larger purple one and a smaller green one; Sparkle checks the
            // material itself.
            Sparkle(spot, ShadowPurple, 1.3f);
            Sparkle(spot, ShadowGreen, 0.8f);
        }

        public static void RaisePortal(Vector3 at, float riseAt)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_RaisePortal").AddComponent<RaisePortalFx>().Init(at, riseAt);
        }

        public static void Skeleton(uint decoyId, float duration, float rise)
        {
            new GameObject("MOD_Skeleton").AddComponent<SkeletonFx>().Init(decoyId, duration, rise);
        }

        public static void Crumble(uint decoyId, Vector3 at)
        {
            // SkeletonFx.Forget runs before the material check, so it happens even without
            // visuals.
            SkeletonFx.Forget(decoyId);
            if (LineMaterial == null)
                return;
            new GameObject("MOD_Crumble").AddComponent<CrumbleFx>().Init(at);
        }

        // ----------
        // Tobirama
        // ----------

        public const int TobiramaDragonCode = 9901;
        public const int TobiramaWallCode = 9902;
        public const int TobiramaSlashCode = 9903;
        public const int TobiramaShockwaveCode = 9904;

        public static void TobiramaDragon(Transform caster, Vector3 mouth, Vector3 end, float rise, float jet, float width,
            FMODUnity.EventReference impact)
        {
            if (LineMaterial == null)
                return;
            // Rise is held to 0.2..3 seconds, jet to 0.2..5 and width to 0.4..6.
            new GameObject("MOD_TobiramaDragon").AddComponent<TobiramaDragonFx>()
                .Init(caster, mouth, end, Mathf.Clamp(rise, 0.2f, 3f), Mathf.Clamp(jet, 0.2f, 5f), Mathf.Clamp(width, 0.4f, 6f), impact);
        }

        public static void TobiramaSlash(Pawn caster, Vector3 from, Vector3 to, uint npcId, float delay, FMODUnity.EventReference impact)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_TobiramaSlash").AddComponent<TobiramaSlashFx>().Init(caster, from, to, npcId, delay, impact);
        }

        public static void TobiramaShockwave(Vector3 center, float radius, float seconds, Transform caster, FMODUnity.EventReference impact)
        {
            if (LineMaterial == null)
                return;
            // Radius is held to 2..40 and duration to 0.2..6 seconds.
            new GameObject("MOD_TobiramaShockwave").AddComponent<TobiramaShockwaveFx>()
                .Init(center, Mathf.Clamp(radius, 2f, 40f), Mathf.Clamp(seconds, 0.2f, 6f), caster, impact);
        }

        // Distance down to the nearest solid floor, or -1 when none is within reach.
        public static float TobiramaFloorDistance(Vector3 from, float reach)
        {
            // The ray starts 0.05 above the point and reaches 0.05 further, so a floor exactly at
            // the point is still hit; that offset is taken off each hit. All layers are tested and
            // triggers are ignored.
            RaycastHit[] hits = Physics.RaycastAll(from + Vector3.up * 0.05f, Vector3.down, reach + 0.05f, -1,
                QueryTriggerInteraction.Ignore);
            float best = -1f;
            // RaycastAll returns hits in no set order, so the nearest is kept by hand. Colliders
            // Combat treats as passable, and player ragdolls, are skipped. A floor hit at 1.25
            // along the ray reports 1.2.
            foreach (RaycastHit hit in hits)
            {
                if (Combat.IsPassable(hit.collider, null) || Combat.IsPlayerRagdoll(hit.collider))
                    continue;
                float dist = hit.distance - 0.05f;
                if (best < 0f || dist < best)
                    best = dist;
            }
            return best;
        }

        public static void Sparkle(Vector3 at, Color color, float size)
        {
            if (LineMaterial == null)
                return;
            // Size is held to 0.2..5.
            new GameObject("MOD_Sparkle").AddComponent<SparkleFx>().Init(at, color, Mathf.Clamp(size, 0.2f, 5f));
        }

        // A hit: sparks, a little dust, a brief flash of light, a sound and a shake.
        public static void Smack(Vector3 at, FMODUnity.EventReference sound)
        {
            PlaySound(sound, at);
            Shake(at, 8f, 0.15f);
            if (LineMaterial == null)
                return;
            var go = new GameObject("MOD_Smack");
            go.transform.position = at;
            // 26 sparks, half white and half pale yellow, then 10 dust puffs at half alpha.
            ParticleSystem ps = NewParticles(go.transform, "smack", 80, 0.6f);
            for (int i = 0; i < 26; i++)
            {
                Emit(ps, at, UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(2f, 6.5f),
                    UnityEngine.Random.Range(0.05f, 0.14f), UnityEngine.Random.Range(0.15f, 0.35f),
                    UnityEngine.Random.value < 0.5f ? Color.white : new Color(1f, 0.9f, 0.4f, 1f));
            }
            for (int i = 0; i < 10; i++)
            {
                Emit(ps, at + UnityEngine.Random.insideUnitSphere * 0.2f, UnityEngine.Random.insideUnitSphere * 0.8f,
                    UnityEngine.Random.Range(0.3f, 0.6f), UnityEngine.Random.Range(0.25f, 0.4f),
                    new Color(DustColor.r, DustColor.g, DustColor.b, 0.5f));
            }
            // A flash of intensity 4 and range 4 that FadeLight brings down over 0.18 seconds. The
            // holder is removed after 1.2 seconds, past the longest particle life of 0.4.
            Light light = AddLight(go, new Color(1f, 0.9f, 0.6f), 4f);
            light.intensity = 4f;
            go.AddComponent<FadeLight>().Init(light, 0.18f);
            UnityEngine.Object.Destroy(go, 1.2f);
        }

        // ----------
        // Transmute
        // ----------

        public const int MiniMeCode = 8201;
        public const int SuperSizeCode = 8202;
        public const int SuperSizeHitCode = 8203;
        public const int CopyCode = 8204;
        public const int DuplicateCode = 8205;
        public const int BrawlHitCode = 8206;
        public const int DuplicateVanishCode = 8207;

        public static void Disguise(Pawn pawn, uint targetId, float duration, bool thirdPerson, FMODUnity.EventReference sound)
        {
            if (pawn == null)
                return;
            DisguiseFx.Begin(pawn, targetId, duration, thirdPerson, sound);
        }

        public static void Duplicated(uint sourceId, uint copyId, Vector3 at, FMODUnity.EventReference sound)
        {
            Vector3 source = at;
            NetworkIdentity sourceIdentity;
            // An id of 0, or one not spawned on this client, falls back to the given point.
            // Otherwise the centre of Transmute.BoundsOf for that object is used.
            if (sourceId != 0u && NetworkClient.spawned.TryGetValue(sourceId, out sourceIdentity) && sourceIdentity != null)
                source = Transmute.BoundsOf(sourceIdentity.gameObject).center;
            Vector3 copy = at;
            NetworkIdentity copyIdentity;
            if (copyId != 0u && NetworkClient.spawned.TryGetValue(copyId, out copyIdentity) && copyIdentity != null)
                copy = Transmute.BoundsOf(copyIdentity.gameObject).center;
            // A 0.3-wide green beam lasting 0.7 seconds joins source to copy, with the larger
            // sparkle on the copy. Each helper checks the material itself.
            Beam(source, copy, TransmuteGreen, 0.3f, 0.7f);
            Sparkle(copy, TransmuteGreen, 1f);
            Sparkle(source, TransmuteGreen, 0.5f);
            PlaySound(sound, copy);
        }

        // ----------
        // Yamato
        // ----------

        public const int YamatoPrisonCode = 8701;
        public const int YamatoPrisonEndCode = 8702;
        public const int YamatoTreeCode = 8703;
        public const int YamatoSproutCode = 8704;
        public const int YamatoCloneDressCode = 8705;
        public const int YamatoCloneHitCode = 8706;
        public const int YamatoCloneGoneCode = 8707;
        public const int YamatoSuppressCode = 8708;

        public static void YamatoPrison(Vector3 center, uint npcId, float hold, float radius, float height, FMODUnity.EventReference sound)
        {
            // When Extend reports true for this npc, the new hold goes to the existing prison and
            // nothing else happens, not even the shake.
            if (YamatoPrisonFx.Extend(npcId, hold))
                return;
            Shake(center, 12f, 0.25f);
            if (LineMaterial == null)
                return;
            new GameObject("MOD_YamatoPrison").AddComponent<YamatoPrisonFx>().Init(center, npcId, hold, radius, height, sound);
        }

        public static void YamatoPrisonEnd(uint npcId)
        {
            YamatoPrisonFx.End(npcId);
        }

        public static void YamatoTree(Vector3 feet, float size, float delay, FMODUnity.EventReference sound)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_YamatoTree").AddComponent<YamatoTreeFx>().Init(feet, size, delay, sound);
        }

        public static void YamatoSprout(Vector3 at, float riseAt)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_YamatoSprout").AddComponent<YamatoSproutFx>().Init(at, riseAt);
        }

        public static void YamatoWoodClone(uint decoyId, float duration, float rise)
        {
            new GameObject("MOD_YamatoWoodClone").AddComponent<YamatoWoodCloneFx>().Init(decoyId, duration, rise);
        }

        public static void YamatoCloneGone(uint decoyId, Vector3 at)
        {
            YamatoWoodCloneFx.Forget(decoyId);
            // Splinters burst 0.9 above the point, then a silent poof follows.
            YamatoSplinters(at + Vector3.up * 0.9f, Vector3.up, 22, 1.2f);
            Poof(at, default(FMODUnity.EventReference));
        }

        public static void YamatoSplinters(Vector3 at, Vector3 dir, int count, float size)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_YamatoSplinters").AddComponent<YamatoSplinterFx>().Init(at, dir, count, size);
        }

        public static void YamatoSuppress(uint npcId, FMODUnity.EventReference sound)
        {
            if (LineMaterial == null)
                return;
            YamatoSuppressFx.Begin(npcId, sound);
        }

        // ----------
        // Yuta
        // ----------

        public const int YutaKatanaCode = 9301;
        public const int YutaDashCode = 9302;
        public const int YutaReverseCode = 9303;
        public const int YutaRikaSummonCode = 9304;
        public const int YutaRikaStrikeCode = 9305;
        public const int YutaRikaVisitCode = 9306;
        public const int YutaRikaEndCode = 9307;

        public static void YutaKatana(Pawn pawn, Vector3 from, Vector3 to, bool hit, FMODUnity.EventReference impact)
        {
            // The sound plays at the midpoint of the cut, one unit up, before the material check.
            PlaySound(impact, Vector3.Lerp(from, to, 0.5f) + Vector3.up);
            if (LineMaterial == null)
                return;
            new GameObject("MOD_YutaKatana").AddComponent<YutaKatanaFx>().Init(pawn, from, to, hit);
        }

        public static void YutaDash(Pawn pawn, float duration)
        {
            if (pawn == null || LineMaterial == null)
                return;
            YutaDashFx.Begin(pawn, duration);
        }

        public static void YutaReverse(Vector3 center, float radius)
        {
            // The heal sound plays at full volume before the material check.
            PlayQuiet(GameParts.HealSfx, center, 1f);
            if (LineMaterial == null)
                return;
            new GameObject("MOD_YutaReverse").AddComponent<YutaReverseFx>().Init(center, radius);
        }

        public static readonly Color YutaPositive = new Color(0.88f, 0.96f, 1f, 1f);

        public static void YutaRikaVisit(Spell spell, Vector3 at, float seconds)
        {
            // Errors from RikaFx.Visit are logged and swallowed, so the caller carries on.
            try { RikaFx.Visit(spell, at, seconds); }
            catch (Exception e) { Plugin.Log.LogWarning("Rika couldn't move: " + e.Message); }
        }

        public static readonly Color YutaDashTrail = new Color(0.85f, 0.82f, 1f, 1f);

        // ----------
        // Colours
        // ----------

        public static readonly Color SliceCore = new Color(1f, 1f, 1f, 1f);
        /// <summary>
        /// A shared palette, readonly so every effect reads the same values. Alpha below 1, as in
        /// SmokeColor or PatronusColor, carries into particles and lines through their colour.
        /// </summary>
        public static readonly Color SliceEdge = new Color(1f, 0.12f, 0.18f, 1f);
        public static readonly Color CursedCore = new Color(0.9f, 0.7f, 1f, 1f);
        public static readonly Color CursedEdge = new Color(0.5f, 0.05f, 0.85f, 1f);
        public static readonly Color ReiatsuRed = new Color(1f, 0.2f, 0.16f, 1f);
        public static readonly Color GetsugaBlue = new Color(0.4f, 0.78f, 1f, 1f);
        public static readonly Color GetsugaCore = new Color(0.93f, 0.98f, 1f, 1f);
        public static readonly Color CoffinViolet = new Color(0.62f, 0.28f, 1f, 1f);
        public static readonly Color ShunpoWhite = new Color(0.8f, 0.88f, 1f, 1f);
        public static readonly Color SmokeColor = new Color(0.92f, 0.92f, 0.9f, 0.55f);
        public static readonly Color HealColor = new Color(0.55f, 1f, 0.6f, 1f);
        public static readonly Color SageOrange = new Color(1f, 0.6f, 0.15f, 1f);
        public static readonly Color CursePurple = new Color(0.45f, 0.12f, 0.6f, 1f);
        public static readonly Color DagonWater = new Color(0.45f, 0.78f, 1f, 1f);
        public static readonly Color DagonDeep = new Color(0.05f, 0.27f, 0.55f, 1f);
        public static readonly Color DagonFoam = new Color(0.93f, 0.98f, 1f, 1f);
        public static readonly Color DeidaraClay = new Color(0.95f, 0.93f, 0.88f, 1f);
        public static readonly Color DeidaraClayShade = new Color(0.83f, 0.8f, 0.74f, 1f);
        public static readonly Color DeidaraClayDark = new Color(0.28f, 0.26f, 0.25f, 1f);
        public static readonly Color DeidaraFire = new Color(1f, 0.6f, 0.18f, 1f);
        public static readonly Color DeidaraFireCore = new Color(1f, 0.94f, 0.72f, 1f);
        public static readonly Color DeidaraSmoke = new Color(0.55f, 0.52f, 0.5f, 0.6f);
        public static readonly Color GaaraSandLight = new Color(0.93f, 0.81f, 0.57f, 1f);
        public static readonly Color GaaraSandMid = new Color(0.83f, 0.67f, 0.42f, 1f);
        public static readonly Color GaaraSandDark = new Color(0.62f, 0.48f, 0.29f, 1f);
        public static readonly Color GaaraDust = new Color(0.86f, 0.75f, 0.54f, 0.55f);
        public static readonly Color HidanBlood = new Color(0.78f, 0.04f, 0.06f, 1f);
        public static readonly Color HidanDarkRed = new Color(0.32f, 0.02f, 0.03f, 1f);
        public static readonly Color InoMind = new Color(0.78f, 0.55f, 1f, 1f);
        public static readonly Color InoMindCore = new Color(0.97f, 0.92f, 1f, 1f);
        public static readonly Color InoRevealGlow = new Color(0.86f, 0.62f, 1f, 0.42f);
        public static readonly Color InoAnalyzeGlow = new Color(0.45f, 1f, 0.86f, 0.45f);
        public static readonly Color InoHeal = new Color(0.45f, 1f, 0.72f, 1f);
        public static readonly Color ItachiRed = new Color(1f, 0.16f, 0.1f, 1f);
        public static readonly Color JiraiyaOil = new Color(0.55f, 0.27f, 0.05f, 0.9f);
        public static readonly Color JiraiyaHair = new Color(0.93f, 0.93f, 0.89f, 1f);
        public static readonly Color JiraiyaSmoke = new Color(0.93f, 0.92f, 0.9f, 0.6f);
        public static readonly Color JogoLava = new Color(1f, 0.42f, 0.06f, 1f);
        public static readonly Color JogoLavaCore = new Color(1f, 0.86f, 0.38f, 1f);
        public static readonly Color JogoEmber = new Color(1f, 0.62f, 0.16f, 1f);
        public static readonly Color JogoFlameRed = new Color(0.95f, 0.18f, 0.03f, 1f);
        public static readonly Color JogoRock = new Color(0.13f, 0.1f, 0.09f, 1f);
        public static readonly Color JogoTornadoHot = new Color(1f, 0.4f, 0.28f, 1f);
        public static readonly Color JogoTornadoRed = new Color(0.95f, 0.08f, 0.04f, 1f);
        public static readonly Color JogoTornadoDeep = new Color(0.45f, 0.01f, 0.02f, 1f);
        public static readonly Color JogoSmoke = new Color(0.16f, 0.13f, 0.12f, 0.6f);
        public static readonly Color KakashiBoltCore = new Color(0.93f, 0.97f, 1f, 1f);
        public static readonly Color KakashiBoltGlow = new Color(0.42f, 0.66f, 1f, 1f);
        public static readonly Color KakashiEyeRed = new Color(1f, 0.1f, 0.06f, 1f);
        public static readonly Color KakuzuThread = new Color(0.04f, 0.035f, 0.032f, 1f);
        public static readonly Color KakuzuStoneDust = new Color(0.42f, 0.4f, 0.38f, 0.8f);
        public static readonly Color KakuzuStoneChip = new Color(0.2f, 0.19f, 0.18f, 1f);
        public static readonly Color KakuzuMask = new Color(0.86f, 0.83f, 0.74f, 1f);
        public static readonly Color KakuzuFireBand = new Color(0.92f, 0.34f, 0.08f, 1f);
        public static readonly Color KakuzuWindBand = new Color(0.35f, 0.8f, 0.72f, 1f);
        public static readonly Color KakuzuWind = new Color(0.86f, 0.95f, 1f, 0.55f);
        public static readonly Color KakuzuHeartRed = new Color(0.78f, 0.06f, 0.1f, 1f);
        public static readonly Color KibaCoat = new Color(0.7f, 0.53f, 0.33f, 1f);
        public static readonly Color KibaSaddle = new Color(0.42f, 0.3f, 0.19f, 1f);
        public static readonly Color KibaEar = new Color(0.26f, 0.17f, 0.11f, 1f);
        public static readonly Color KibaPale = new Color(0.86f, 0.76f, 0.6f, 1f);
        public static readonly Color KibaWind = new Color(0.96f, 0.92f, 0.84f, 1f);
        public static readonly Color KibaScentGlow = new Color(1f, 0.85f, 0.18f, 0.45f);
        public static readonly Color KibaScentLine = new Color(0.86f, 0.9f, 0.25f, 1f);
        public static readonly Color KillerBSkinColor = new Color(0.56f, 0.17f, 0.36f, 1f);
        public static readonly Color KillerBDarkSkinColor = new Color(0.36f, 0.09f, 0.24f, 1f);
        public static readonly Color KillerBBellyColor = new Color(0.86f, 0.6f, 0.7f, 1f);
        public static readonly Color KillerBSuckerColor = new Color(0.97f, 0.78f, 0.8f, 1f);
        public static readonly Color KillerBInkColor = new Color(0.035f, 0.03f, 0.05f, 1f);
        public static readonly Color MinatoGold = new Color(1f, 0.86f, 0.3f, 1f);
        public static readonly Color ChakraBlue = new Color(0.35f, 0.7f, 1f, 1f);
        public static readonly Color ChakraCore = new Color(0.9f, 0.97f, 1f, 1f);
        public static readonly Color ChidoriBlue = new Color(0.6f, 0.82f, 1f, 1f);
        public static readonly Color RaijinYellow = new Color(1f, 0.85f, 0.25f, 1f);
        public static readonly Color GumPink = new Color(1f, 0.45f, 0.75f, 1f);
        public static readonly Color GodspeedBlue = new Color(0.62f, 0.86f, 1f, 1f);
        public static readonly Color Gold = new Color(1f, 0.76f, 0.28f, 1f);
        public static readonly Color NenWhite = new Color(1f, 0.92f, 0.97f, 1f);
        public static readonly Color ObitoSwirlCore = new Color(0.03f, 0.01f, 0.05f, 1f);
        public static readonly Color ObitoSwirlEdge = new Color(0.46f, 0.28f, 0.66f, 1f);
        public static readonly Color ObitoGhostColor = new Color(0.78f, 0.84f, 0.98f, 0.3f);
        public static readonly Color ObitoCrimson = new Color(0.85f, 0.1f, 0.16f, 1f);
        public static readonly Color OrochimaruScale = new Color(0.14f, 0.13f, 0.18f, 1f);
        public static readonly Color OrochimaruEye = new Color(1f, 0.85f, 0.2f, 1f);
        public static readonly Color OrochimaruPoison = new Color(0.55f, 0.95f, 0.25f, 0.85f);
        public static readonly Color OrochimaruCurse = new Color(0.03f, 0.02f, 0.04f, 1f);
        public static readonly Color OrochimaruCurseGlow = new Color(0.45f, 0.1f, 0.6f, 1f);
        public static readonly Color PainForce = new Color(0.86f, 0.82f, 1f, 1f);
        public static readonly Color PainViolet = new Color(0.55f, 0.38f, 0.95f, 1f);
        public static readonly Color PainDark = new Color(0.035f, 0.025f, 0.05f, 1f);
        public static readonly Color PainRock = new Color(0.44f, 0.4f, 0.36f, 1f);
        public static readonly Color PainSoul = new Color(1f, 0.92f, 0.62f, 1f);
        public static readonly Color BoltCore = new Color(1f, 1f, 0.88f, 1f);
        public static readonly Color BoltGlow = new Color(1f, 0.86f, 0.12f, 1f);
        public static readonly Color FireCore = new Color(1f, 0.92f, 0.5f, 1f);
        public static readonly Color FireGlow = new Color(1f, 0.42f, 0.06f, 1f);
        public static readonly Color FireDeep = new Color(0.85f, 0.12f, 0.02f, 1f);
        public static readonly Color BeamGlow = new Color(1f, 0.5f, 0.08f, 1f);
        public static readonly Color BeamMid = new Color(1f, 0.82f, 0.3f, 1f);
        public static readonly Color DirtColor = new Color(0.36f, 0.25f, 0.15f, 1f);
        public static readonly Color DustColor = new Color(0.6f, 0.5f, 0.38f, 1f);
        public static readonly Color CrackColor = new Color(0.1f, 0.07f, 0.04f, 1f);
        public static readonly Color GunkPurple = new Color(0.55f, 0.14f, 0.78f, 1f);
        public static readonly Color GunkDark = new Color(0.26f, 0.04f, 0.38f, 1f);
        public static readonly Color GunkLight = new Color(0.82f, 0.5f, 1f, 1f);
        public static readonly Color PissYellow = new Color(1f, 0.88f, 0.22f, 0.85f);
        public static readonly Color TrickPink = new Color(1f, 0.42f, 0.78f, 1f);
        public static readonly Color TrickViolet = new Color(0.62f, 0.38f, 1f, 1f);
        public static readonly Color RikaSkin = new Color(0.93f, 0.93f, 0.96f, 0.97f);
        public static readonly Color PatronusColor = new Color(0.78f, 0.9f, 1f, 0.55f);
        public static readonly Color LumosColor = new Color(1f, 0.95f, 0.82f, 1f);
        public static readonly Color HighlightColor = new Color(1f, 0.82f, 0.3f, 1f);
        public static readonly Color CurseColor = new Color(0.15f, 1f, 0.3f, 1f);
        public static readonly Color CurseCore = new Color(0.85f, 1f, 0.85f, 1f);
        public static readonly Color SaiInkColor = new Color(0.02f, 0.02f, 0.03f, 1f);
        public static readonly Color SaiPaper = new Color(0.93f, 0.9f, 0.82f, 1f);
        public static readonly Color SakuraPink = new Color(1f, 0.42f, 0.68f, 1f);
        public static readonly Color SakuraPinkCore = new Color(1f, 0.84f, 0.92f, 1f);
        public static readonly Color SakuraHealGreen = new Color(0.45f, 1f, 0.55f, 1f);
        public static readonly Color SakuraSlugBlue = new Color(0.74f, 0.88f, 1f, 1f);
        public static readonly Color SakuraSealPurple = new Color(0.66f, 0.2f, 0.9f, 1f);
        public static readonly Color SakuraMarkDark = new Color(0.11f, 0.02f, 0.14f, 1f);
        public static readonly Color SakuraRock = new Color(0.4f, 0.35f, 0.3f, 1f);
        public static readonly Color AmaterasuRed = new Color(0.45f, 0.03f, 0.06f, 0.85f);
        public static readonly Color AmaterasuBlack = new Color(0.02f, 0f, 0.03f, 0.95f);
        public static readonly Color ShadowPurple = new Color(0.5f, 0.18f, 0.85f, 1f);
        public static readonly Color ShadowGreen = new Color(0.45f, 1f, 0.6f, 1f);
        public static readonly Color ShadowDark = new Color(0.06f, 0.02f, 0.1f, 1f);
        public static readonly Color BoneWhite = new Color(0.92f, 0.9f, 0.82f, 1f);
        public static readonly Color TobiramaBolt = new Color(0.72f, 0.9f, 1f, 1f);
        public static readonly Color TransmuteGreen = new Color(0.35f, 1f, 0.55f, 1f);
        public static readonly Color YamatoLeafGreen = new Color(0.27f, 0.55f, 0.2f, 1f);
        public static readonly Color YamatoDirt = new Color(0.36f, 0.27f, 0.18f, 1f);
        public static readonly Color YamatoChip = new Color(0.62f, 0.45f, 0.27f, 1f);
        public static readonly Color YutaCursed = new Color(0.62f, 0.22f, 0.95f, 1f);
        public static readonly Color YutaCursedDark = new Color(0.08f, 0.02f, 0.12f, 1f);
        public static readonly Color YutaCursedCore = new Color(0.93f, 0.85f, 1f, 1f);
    }
}
