using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.VFX;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// The fire tornado in red: its materials are hue-shifted, the colour properties of its effect
    /// graphs are recoloured (a graph with none is switched off), and the strongly coloured textures
    /// of the recoloured materials are made grey so the tint shows.
    /// </summary>
    internal static class JogoRed
    {
        private const float Hue = 0f;
        private const float MinSaturation = 0.85f;

        public static int Recolor(GameObject root, Dictionary<Material, Material> cache, out int hiddenGraphs)
        {
            hiddenGraphs = 0;
            if (root == null)
                return 0;
            // Hue 0 is red. GreyTextures reads cache afterwards, so it only sees the materials in
            // it by then.
            int changed = JujutsuWand.Recolor.HueShiftHierarchy(root, Hue, MinSaturation, cache);
            foreach (VisualEffect vfx in root.GetComponentsInChildren<VisualEffect>(true))
            {
                int graphs = RecolorGraph(vfx);
                // A graph with no recolourable properties, or one that couldn't be read, is
                // switched off instead of left in its own colours, and is counted in hiddenGraphs.
                if (graphs > 0)
                    changed += graphs;
                else
                {
                    vfx.enabled = false;
                    hiddenGraphs++;
                }
            }
            // the recoloured materials' coloured textures
            changed += GreyTextures(cache);
            return changed;
        }

        /// <summary>
        /// Recolours an effect graph's exposed gradients and colour properties (colours, and vectors
        /// whose name says they are one). Returns how many were changed; 0 when there were none or
        /// the graph couldn't be read
        /// </summary>
        private static int RecolorGraph(VisualEffect vfx)
        {
            int changed = 0;
            try
            {
                VisualEffectAsset asset = vfx.visualEffectAsset;
                if (asset == null)
                    return 0;
                List<VFXExposedProperty> exposed = new List<VFXExposedProperty>();
                asset.GetExposedProperties(exposed);
                foreach (VFXExposedProperty prop in exposed)
                {
                    string name = (prop.name ?? string.Empty).ToLowerInvariant();
                    int id = Shader.PropertyToID(prop.name);
                    if (prop.type == typeof(Gradient))
                    {
                        if (!vfx.HasGradient(id))
                            continue;
                        vfx.SetGradient(id, JujutsuWand.Recolor.Hue(vfx.GetGradient(id), Hue, MinSaturation));
                        changed++;
                    }
                    else if (prop.type == typeof(Color) || (prop.type == typeof(Vector4) && (name.Contains("color") || name.Contains("colour") || name.Contains("tint"))))
                    {
                        if (!vfx.HasVector4(id))
                            continue;
                        Vector4 v = vfx.GetVector4(id);
                        Color c = JujutsuWand.Recolor.ToHue(new Color(v.x, v.y, v.z, v.w), Hue, MinSaturation);
                        vfx.SetVector4(id, new Vector4(c.r, c.g, c.b, v.w));
                        changed++;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogWarning("Fire Tornado: an effect graph couldn't be recoloured: " + ex.Message);
                return 0;
            }
            return changed;
        }

        private static int GreyTextures(Dictionary<Material, Material> cache)
        {
            int n = 0;
            Dictionary<Texture, Texture2D> done = new Dictionary<Texture, Texture2D>();
            foreach (Material m in cache.Values)
            {
                if (m == null)
                    continue;
                foreach (string prop in TextureNames)
                {
                    if (!m.HasProperty(prop))
                        continue;
                    Texture2D tex = m.GetTexture(prop) as Texture2D;
                    if (tex == null)
                        continue;
                    Texture2D g;
                    // The grey copy is made once per source texture and shared by every material
                    // that uses it. A null result is remembered too, so a texture that is nearly
                    // grey or failed isn't tried again.
                    if (!done.TryGetValue(tex, out g))
                    {
                        g = Grey(tex);
                        done[tex] = g;
                    }
                    if (g == null)
                        continue;
                    m.SetTexture(prop, g);
                    n++;
                }
            }
            return n;
        }

        // a strongly coloured texture would fight the tint; a greyscale of the max channel plus a
        // little of the lightness keeps what the texture draws and leaves the tint room to show
        // (textures that are nearly grey already are kept as they are)

        private static readonly string[] TextureNames = { "_BaseMap", "_MainTex", "_EmissionMap", "_BaseColorMap" };

        private static Texture2D Grey(Texture2D tex)
        {
            RenderTexture rt = null;
            RenderTexture prev = RenderTexture.active;
            try
            {
                // The copy is 4 to 512 pixels on a side: a 1024 × 64 texture becomes 512 × 64, and
                // the blit rescales into it.
                int width = Mathf.Clamp(tex.width, 4, 512);
                int height = Mathf.Clamp(tex.height, 4, 512);
                rt = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
                Graphics.Blit(tex, rt);
                // ReadPixels reads from the active render texture, so it has to be set before the
                // read; the finally puts the previous one back and frees the temporary even when
                // an exception is thrown.
                RenderTexture.active = rt;
                Texture2D copy = new Texture2D(width, height, TextureFormat.RGBA32, true, false);
                copy.name = tex.name + " (grey)";
                // HideAndDontSave keeps the copy out of the hierarchy and from being unloaded as
                // an unused asset, so it lives until something destroys it.
                copy.hideFlags = HideFlags.HideAndDontSave;
                copy.ReadPixels(new Rect(0, 0, width, height), 0, 0, false);
                Color32[] px = copy.GetPixels32();
                double sat = 0;
                int visible = 0;
                // Every seventh pixel is sampled, which is enough to judge the colour. A pixel
                // under alpha 16 is skipped, and one whose brightest channel is 8 or less counts
                // as visible with no saturation, so near-black areas pull the average down instead
                // of being divided by almost zero.
                for (int i = 0; i < px.Length; i += 7)
                {
                    Color32 c = px[i];
                    if (c.a < 16)
                        continue;
                    int mx = Mathf.Max(c.r, Mathf.Max(c.g, c.b));
                    int mn = Mathf.Min(c.r, Mathf.Min(c.g, c.b));
                    if (mx > 8)
                        sat += (double)(mx - mn) / mx;
                    visible++;
                }
                // a nearly grey texture gains nothing from a grey copy
                if (visible == 0 || sat / visible < 0.20)
                {
                    Object.Destroy(copy);
                    return null;
                }
                for (int i = 0; i < px.Length; i++)
                {
                    Color32 c = px[i];
                    // The grey is 70% of the brightest channel plus 30% of the luma. For (200,
                    // 100, 50) that is 140 + 0.3 × 124.5 ≈ 177, so a bright orange stays about as
                    // bright as it was instead of dropping to the luma's 124.5.
                    int v = Mathf.RoundToInt(Mathf.Max(c.r, Mathf.Max(c.g, c.b)) * 0.7f + (0.3f * c.r + 0.59f * c.g + 0.11f * c.b) * 0.3f);
                    byte b = (byte)Mathf.Clamp(v, 0, 255);
                    px[i] = new Color32(b, b, b, c.a);
                }
                copy.SetPixels32(px);
                copy.wrapMode = tex.wrapMode;
                copy.filterMode = tex.filterMode;
                // Mipmaps are rebuilt from the grey pixels and the CPU copy is dropped, so the
                // texture can't be read back afterwards.
                copy.Apply(updateMipmaps: true, makeNoLongerReadable: true);
                return copy;
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogInfo("Fire Tornado: kept a texture as it is (" + ex.Message + ").");
                return null;
            }
            finally
            {
                RenderTexture.active = prev;
                if (rt != null)
                    RenderTexture.ReleaseTemporary(rt);
            }
        }

        /// <summary>
        /// A recoloured visual copy of a prefab; what was recoloured and what was hidden are added
        /// to the caller's counts
        /// </summary>
        public static GameObject RedCopy(GameObject source, string name, Dictionary<Material, Material> cache, ref int count, ref int hidden)
        {
            if (source == null)
                return null;
            GameObject copy = Registry.CloneVisualPrefab(source, name);
            int hiddenGraphs;
            // count and hidden are added to, never reset, so one pair of counters can total
            // several copies.
            count += Recolor(copy, cache, out hiddenGraphs);
            hidden += hiddenGraphs;
            return copy;
        }
    }

    /// <summary>
    /// Holds a player pulled into kakashi's kamui dimension: shielded for the whole stay, hidden once
    /// swallowed, held in place, and brought back beside the caster (or where they left) when the
    /// time is up
    /// </summary>
    internal class KakashiDimensionRunner : MonoBehaviour
    {
        private const string Key = "KamuiDimension";

        private KakashiKamuiSpell spell;
        private Pawn caster;
        private Pawn target;
        private Vector3 leftFrom;
        private float until;
        private float nextHold;
        private bool hidden;
        private float hideAt;
        private bool returned;

        private static readonly Dictionary<Pawn, KakashiDimensionRunner> ByCaster = new Dictionary<Pawn, KakashiDimensionRunner>();
        private static readonly HashSet<Pawn> Held = new HashSet<Pawn>();

        public static KakashiDimensionRunner For(Pawn caster)
        {
            KakashiDimensionRunner r;
            return caster != null && ByCaster.TryGetValue(caster, out r) && r != null ? r : null;
        }

        public static bool IsHeld(Pawn p)
        {
            // A destroyed pawn compares equal to null, so it is dropped here and doesn't keep a
            // slot.
            Held.RemoveWhere(delegate (Pawn x) { return x == null; });
            return p != null && Held.Contains(p);
        }

        /// <summary>True when the pull started</summary>
        public static bool Begin(KakashiKamuiSpell spell, Pawn caster, Pawn target, float swallow)
        {
            // One pull per caster and one per target, so the shield, hide and hold are never
            // stacked.
            if (caster == null || target == null || target.IsDead || IsHeld(target) || For(caster) != null)
                return false;
            KakashiDimensionRunner r = new GameObject("MOD_KamuiDimension").AddComponent<KakashiDimensionRunner>();
            r.spell = spell;
            r.caster = caster;
            r.target = target;
            r.leftFrom = target.transform.position;
            // With a swallow of 0.5 and a setting of 10, the player is hidden at 0.5 s and brought
            // back at 10.5 s. The setting is clamped to 3–600 s.
            r.until = Time.time + swallow + Mathf.Clamp(Cfg.KakashiKamuiDimensionSeconds.Value, 3f, 600f);
            r.hideAt = Time.time + swallow;
            ByCaster[caster] = r;
            Held.Add(target);
            // the ward is up for the whole stay, so a beam or a blast landing meanwhile does nothing
            PlayerShield.Add(target, Key, 0f);
            RoundEvents.Started += r.Release;
            RoundEvents.Ended += r.Release;
            r.Send(0);
            return true;
        }

        /// <summary>The input's way back; also run when the caster is gone or the time is up</summary>
        public void BringBack() { Return(true); }

        private void Release() { Return(false); }

        private void Send(int kind)
        {
            try
            {
                // The four values ride in a Quaternion: target id, caster id (0 when the caster is
                // gone), kind (0 pulled in, 1 brought back) and the clamped stay time.
                if (spell != null && target != null)
                    spell.RpcPlayEffect(KakashiEffects.KakashiKamui, target.transform.position,
                        new Quaternion(target.netId, caster != null ? caster.netId : 0u, kind,
                            Mathf.Clamp(Cfg.KakashiKamuiDimensionSeconds.Value, 3f, 600f)));
            }
            catch (System.Exception ex) { Plugin.Log.LogWarning("Kamui dimension: a message couldn't be sent (" + ex.Message + ")."); }
        }

        private void Update()
        {
            // The runner only works on the server. Anywhere else, or once the target is destroyed,
            // it removes itself, and OnDestroy lifts the shield and the hide.
            if (!NetworkServer.active || target == null)
            {
                Destroy(gameObject);
                return;
            }
            if (target.IsDead)
            {
                // A dead target isn't teleported; the runner just ends.
                Return(false);
                return;
            }
            // the caster gone or the time up: back out, beside the caster where there is one
            if (caster == null || caster.IsDead || Time.time >= until)
            {
                Return(true);
                return;
            }
            if (!hidden && Time.time >= hideAt)
            {
                hidden = true;
                PlayerHide.Hide(target, Key);
            }
            // A 0.6 s hold renewed every 0.4 s overlaps the last one by 0.2 s, so the player is
            // never free between holds.
            if (Time.time >= nextHold)
            {
                nextHold = Time.time + 0.4f;
                GameParts.HoldInPlace(target, 0.6f);
            }
        }

        private void Return(bool toCaster)
        {
            // returned makes the way back run once, whether the input, Update or a round event
            // calls it.
            if (returned || this == null)
                return;
            returned = true;
            try
            {
                if (target != null && !target.IsDead && NetworkServer.active)
                {
                    // by the caster when they are about, otherwise where the pull began
                    Vector3 back = leftFrom;
                    if (toCaster && caster != null && !caster.IsDead)
                    {
                        Vector3 f = DomainHelpers.Flat(caster.transform.forward);
                        // A straight-up or straight-down look flattens to near zero, so world
                        // forward is used.
                        if (f.sqrMagnitude < 0.0001f)
                            f = Vector3.forward;
                        // The candidate spots are 1.6 m in front of the caster, then to either
                        // side, then behind. The first one not walled off at chest height that has
                        // a floor within 1.5 wins; otherwise the player goes back where they left.
                        foreach (Vector3 dir in new Vector3[] { f, Vector3.Cross(Vector3.up, f), -Vector3.Cross(Vector3.up, f), -f })
                        {
                            Vector3 at = caster.transform.position + dir.normalized * 1.6f;
                            Vector3 floor;
                            if (!Combat.BlockedByWall(caster.transform.position + Vector3.up, at + Vector3.up, caster.transform, target.transform) && Decoys.OnFloor(at, 1.5f, out floor))
                            {
                                back = floor;
                                break;
                            }
                        }
                    }
                    target.SvTeleport(back, false, false);
                    Send(1);
                }
            }
            catch (System.Exception ex) { Plugin.Log.LogWarning("Kamui dimension: couldn't bring the player back out (" + ex.Message + ")."); }
            // The runner is destroyed whatever happened above, so OnDestroy always clears the held
            // state.
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Release;
            RoundEvents.Ended -= Release;
            KakashiDimensionRunner cur;
            // The entry is removed only while it still points to this runner.
            if (caster != null && ByCaster.TryGetValue(caster, out cur) && cur == this)
                ByCaster.Remove(caster);
            if (target != null)
            {
                Held.Remove(target);
                // The hide and the shield are lifted under this runner's key only, leaving any
                // others on the player.
                PlayerHide.Show(target, Key);
                PlayerShield.Remove(target, Key);
            }
        }
    }

    /// <summary>kakashi's kamui around a player it has swallowed: purple and dark rings spiral in (and
    /// out again when they come back), and the one carried sees a veil while their own figure is
    /// hidden from them</summary>
    internal static class KakashiDimensionFx
    {
        private const string Key = "KamuiDimension";
        private static readonly Color Swirl = new Color(0.45f, 0.2f, 0.75f, 1f);
        private static readonly Color Dark = new Color(0.05f, 0.02f, 0.1f, 1f);

        public static void Play(uint targetId, int kind, Vector3 at, float seconds)
        {
            Pawn target = SakuraHeal.PawnById(targetId);
            if (Fx.LineMaterial != null)
                new GameObject("MOD_KamuiVortex").AddComponent<KakashiVortexFx>().Init(at, kind == 0);
            // Everyone sees the vortex, but only the carried player's own client gets the veil and
            // the hidden figure.
            if (target == null || !target.isLocalPlayer)
                return;
            if (kind == 0)
            {
                // The veil and the self-hide last 2 s past the stay time. The return message lifts
                // them, and they end by themselves if it never arrives.
                LocalHide.Add(target, Key, seconds + 2f);
                KakashiDimensionOverlay.Show(seconds + 2f);
            }
            else
            {
                LocalHide.Remove(target, Key);
                KakashiDimensionOverlay.Hide();
            }
        }

        internal class KakashiVortexFx : MonoBehaviour
        {
            private const float Life = 1.2f;
            private LineRenderer ring;
            private LineRenderer inner;
            private ParticleSystem bits;
            private bool closing;
            private float t;

            public void Init(Vector3 at, bool closing)
            {
                this.closing = closing;
                transform.position = at + Vector3.up * 1.0f;
                ring = Line("ring", 40);
                inner = Line("inner", 32);
                bits = Fx.NewParticles(transform, "bits", 120, 0f);
                RoundEvents.Started += Kill;
                RoundEvents.Ended += Kill;
            }

            private LineRenderer Line(string name, int n)
            {
                LineRenderer lr = Fx.NewLine(transform, name);
                lr.sharedMaterial = Fx.SoftLine;
                lr.loop = true;
                lr.positionCount = n;
                return lr;
            }

            private void Kill() { if (this != null) Destroy(gameObject); }

            private void Update()
            {
                t += Time.deltaTime;
                float k = Mathf.Clamp01(t / Life);
                if (k >= 1f)
                {
                    Destroy(gameObject);
                    return;
                }
                // life runs 0 to 1 opening and 1 to 0 closing. The sine moves the radius fastest
                // at the 0.15 end and settles it at 1.3.
                float life = closing ? 1f - k : k;
                float radius = Mathf.Lerp(0.15f, 1.3f, Mathf.Sin(life * Mathf.PI * 0.5f));
                // the rings face the camera, the pull reads straight on
                Camera cam = Camera.main;
                Vector3 toward = cam != null ? (transform.position - cam.transform.position).normalized : Vector3.forward;
                // right falls back when the view runs along up, where the cross product vanishes.
                Vector3 right = Vector3.Cross(toward, Vector3.up).normalized;
                if (right.sqrMagnitude < 0.0001f)
                    right = Vector3.right;
                Vector3 up = Vector3.Cross(toward, right).normalized;
                Spiral(ring, radius, t * 9f, right, up, 0.25f);
                // The inner ring is smaller and turns the other way, faster: 9 against −13 radians
                // a second.
                Spiral(inner, radius * 0.55f, -t * 13f, right, up, 0.4f);
                // fade is 0 at both ends and full at 0.6 s, halfway through the 1.2 s life.
                float fade = Mathf.Sin(k * Mathf.PI);
                Fx.SetLine(ring, Swirl, fade, 0.12f);
                Fx.SetLine(inner, Dark, fade, 0.09f);
                if (bits != null && Random.value < 0.6f)
                {
                    float a = t * 20f;
                    Vector3 spot = (right * Mathf.Cos(a) + up * Mathf.Sin(a)) * radius;
                    // Bits fly inward on the pull and outward on the return, at twice their
                    // offset.
                    Vector3 vel = closing ? -spot * 2.0f : spot * 2.0f;
                    Fx.Emit(bits, transform.position + spot, vel, Random.Range(0.04f, 0.09f), 0.4f,
                        Random.value < 0.5f ? Swirl : Dark);
                }
            }

            private void Spiral(LineRenderer lr, float r, float turn, Vector3 a, Vector3 b, float twist)
            {
                int n = lr.positionCount;
                for (int i = 0; i < n; i++)
                {
                    // i / n stops short of a full turn so the last point doesn't repeat the first;
                    // loop closes the line.
                    float f = (float)i / n * Mathf.PI * 2f + turn;
                    // twist bends the circle into three lobes: with 0.25 the radius swings between
                    // 0.75 r and 1.25 r.
                    float rr = r * (1f + twist * Mathf.Sin(f * 3f));
                    lr.SetPosition(i, transform.position + (a * Mathf.Cos(f) + b * Mathf.Sin(f)) * rr);
                }
            }

            private void OnDestroy()
            {
                RoundEvents.Started -= Kill;
                RoundEvents.Ended -= Kill;
            }
        }
    }

    /// <summary>the carried player's view while in kamui: a dim purple veil over the whole screen that
    /// fades in and breathes until the time is up</summary>
    internal class KakashiDimensionOverlay : MonoBehaviour
    {
        private static KakashiDimensionOverlay current;
        private Image veil;
        private float until;
        private float t;

        public static void Show(float seconds)
        {
            // Only one veil exists at a time; a second Show just moves its end time.
            if (current != null)
            {
                current.until = Time.time + seconds;
                return;
            }
            GameObject g = new GameObject("MOD_KamuiDimensionVeil");
            // The veil is kept across scene loads, so it stays up until its time ends, the return
            // message arrives or a round event fires.
            DontDestroyOnLoad(g);
            Canvas canvas = g.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Order 30000 draws over overlay canvases with a lower order, and with raycastTarget
            // off the veil doesn't catch clicks.
            canvas.sortingOrder = 30000;
            Image img = new GameObject("veil").AddComponent<Image>();
            img.transform.SetParent(g.transform, false);
            img.raycastTarget = false;
            RectTransform rt = img.rectTransform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            current = g.AddComponent<KakashiDimensionOverlay>();
            current.veil = img;
            current.until = Time.time + seconds;
            RoundEvents.Started += HideNow;
            RoundEvents.Ended += HideNow;
        }

        public static void Hide()
        {
            if (current != null)
                Destroy(current.gameObject);
        }

        private static void HideNow() { Hide(); }

        private void Update()
        {
            t += Time.deltaTime;
            if (Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            // The alpha breathes between 0.39 and 0.51 about every 4.8 s, and ramps in over the
            // first 0.5 s.
            float fade = 0.45f + Mathf.Sin(t * 1.3f) * 0.06f;
            if (veil != null)
                veil.color = new Color(0.12f, 0.04f, 0.2f, Mathf.Min(fade, Mathf.Clamp01(t * 2f) * fade));
        }

        private void OnDestroy()
        {
            if (current == this)
                current = null;
            RoundEvents.Started -= HideNow;
            RoundEvents.Ended -= HideNow;
        }
    }

    internal static class ToshiroKit
    {
        /// <summary>
        /// A charge never used isn't spent: the charge comes back, with the note why the cast
        /// was refused
        /// </summary>
        public static void Refund(Spell s, string what, string why)
        {
            if (s == null)
                return;
            try
            {
                int cost = s.spellData != null ? Mathf.Max(1, s.spellData.chargePerCast) : 1;
                // The cost is at least one charge, and the total never passes MaxCharges. A
                // failure here is swallowed, and the note is logged either way.
                s.SetCurrentCharges(Mathf.Min(s.MaxCharges, s.currentCharges + cost));
            }
            catch (System.Exception) { }
            Plugin.Log.LogInfo(what + ": " + why + ", charge returned.");
        }

        /// <summary>
        /// Lands a hit: the shove first, then the hit with the caster as its source, the
        /// collision flag cleared for both and set again afterwards
        /// </summary>
        public static void Hit(NpcBehaviour npc, int damage, Vector3 dir, float force, NetworkIdentity caster, bool stun = true)
        {
            if (npc == null || npc.IsKilled || damage <= 0)
                return;
            // A zero direction becomes straight up. The flag is false while the shove and the hit
            // land and true again afterwards.
            if (dir.sqrMagnitude < 0.0001f)
                dir = Vector3.up;
            dir.Normalize();
            npc.CollisionHitThisFrame = false;
            npc.AddForce(dir * force);
            npc.OnHit(damage, dir, stun, caster);
            npc.CollisionHitThisFrame = true;
        }

        /// <summary>
        /// A player that counts: the caster and AI followers don't
        /// </summary>
        public static bool IsMate(Pawn p, Pawn caster)
        {
            return p != null && p != caster && !p.IsDead && p.GetComponent<PawnAIFollower>() == null;
        }

        /// <summary>
        /// The floor beneath a point, only when the floor really is there and close to it
        /// </summary>
        public static bool Floor(Vector3 p, out Vector3 floor)
        {
            // The floor has to be found within 2 and lie no more than 3 m above or below p.
            return Decoys.OnFloor(p, 2f, out floor) && Mathf.Abs(floor.y - p.y) < 3f;
        }

        /// <summary>
        /// Where a minion gets shoved to: along dir until a wall, on to the floor underneath,
        /// never through a locked door. False when there's nowhere to put it (a pit below, an
        /// open sky)
        /// </summary>
        public static bool PushDestination(NpcBehaviour npc, Vector3 dir, float distance, Transform casterRoot, out Vector3 dest)
        {
            // dest stays at the minion's own position when false is returned.
            dest = npc.transform.position;
            dir.y = 0f;
            if (dir.sqrMagnitude < 0.0001f)
                return false;
            dir.Normalize();
            Vector3 from = npc.CenterPosition;
            // the farthest spot along the row that is still reached short of a wall
            float reach = Combat.FreeDistance(from, dir, distance, 0.45f, casterRoot) - 0.6f;
            for (float d = reach; d > 0.8f; d -= 1f)
            {
                Vector3 floor;
                if (!Decoys.OnFloor(npc.transform.position + dir * d, 1.5f, out floor))
                    continue;
                // The door check runs from the minion's centre to a metre above the floor found.
                if (Combat.LockedDoorBetween(from, floor + Vector3.up))
                    continue;
                dest = floor;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs an action after the given seconds, on an object of its own
        /// </summary>
        public static void After(float seconds, System.Action action)
        {
            new GameObject("MOD_K04After").AddComponent<ToshiroKitAfter>().Init(seconds, action);
        }

        /// <summary>
        /// The players in the round
        /// </summary>
        public static List<Pawn> Players()
        {
            return ShadowHelpers.Players();
        }

        /// <summary>
        /// Adds a kit spell to the template: its data is cloned from the first base spell the
        /// catalog has (or the fallback), stripped of visuals and registered for the type
        /// </summary>
        public static T AddSpell<T>(GameObject tpl, Catalog c, SpellData fallback, string title, string key, int charges, float recharge, params string[] bases) where T : Spell
        {
            T spell = tpl.AddComponent<T>();
            SpellData data = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data(bases) ?? fallback, title, key, charges, recharge, 1f));
            spell.spellData = data;
            SpellDataStore.Set(typeof(T), data);
            return spell;
        }

        /// <summary>
        /// The first of the named wands that casts a voice spell, falling back to the push
        /// wand when none is there
        /// </summary>
        public static GameObject WandBase(Catalog catalog, params string[] names)
        {
            foreach (string n in names)
            {
                GameObject prefab = catalog.PrefabNamed(n);
                if (prefab == null)
                    continue;
                NetworkPuppetWandProp pw = prefab.GetComponent<NetworkPuppetWandProp>();
                if (pw != null && pw.Spell is VoiceSpell)
                    return prefab;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        /// <summary>
        /// The minion behind a replicated id (the client spawn map first, then the local
        /// server's map)
        /// </summary>
        public static NpcBehaviour Npc(uint id)
        {
            if (id == 0u)
                return null;
            NetworkIdentity ni;
            // The client's spawn map is checked first, then the server's when this process is a
            // server.
            if (NetworkClient.spawned.TryGetValue(id, out ni) && ni != null)
                return ni.GetComponent<NpcBehaviour>();
            if (NetworkServer.active && NetworkServer.spawned.TryGetValue(id, out ni) && ni != null)
                return ni.GetComponent<NpcBehaviour>();
            return null;
        }

        /// <summary>
        /// The caster's pawn from a spell's caster identity
        /// </summary>
        public static Pawn Caster(Spell s)
        {
            return s != null && s.NetworkcasterIdentity != null ? s.NetworkcasterIdentity.GetComponent<Pawn>() : null;
        }

        /// <summary>
        /// A one-off particle burst, for impacts and casts: short-lived particles in an object
        /// of their own that expires after them
        /// </summary>
        public static void Burst(Vector3 at, int count, float speed, float size, float life, Color a, Color b, float gravity = 0f, float upward = 0f)
        {
            if (Fx.LineMaterial == null || count <= 0)
                return;
            GameObject hold = new GameObject("MOD_K04Burst");
            hold.transform.position = at;
            // Capacity is capped at 600, while all count particles are still emitted.
            ParticleSystem ps = Fx.NewParticles(hold.transform, "p", Mathf.Clamp(count, 1, 600), gravity);
            for (int i = 0; i < count; i++)
            {
                Vector3 vel = Random.onUnitSphere * speed * Random.Range(0.35f, 1f) + Vector3.up * upward;
                Fx.Emit(ps, at + Random.insideUnitSphere * size, vel, size * Random.Range(0.6f, 1.4f), life * Random.Range(0.6f, 1.2f), Color.Lerp(a, b, Random.value));
            }
            // Particles live up to 1.2 × life, so the holder outlasts them; with a life of 1 it
            // expires at 1.6 s.
            hold.AddComponent<ToshiroKitExpire>().Init(life * 1.4f + 0.2f);
        }

        /// <summary>
        /// A ring that draws itself out and fades, used for an impact front and a wave
        /// </summary>
        public static void Ring(Vector3 center, float from, float to, Color color, float width, float life, Vector3 normal = default(Vector3))
        {
            if (Fx.LineMaterial == null)
                return;
            GameObject g = new GameObject("MOD_K04Ring");
            // A zero normal means the default, so the ring lies flat.
            g.AddComponent<ToshiroKitRingFx>().Init(center, from, to, color, width, life, normal == default(Vector3) ? Vector3.up : normal);
        }

        /// <summary>
        /// A soft sphere that swells and fades where a thing landed
        /// </summary>
        public static void Flash(Vector3 at, float radius, Color color, float life)
        {
            if (Fx.LineMaterial == null)
                return;
            new GameObject("MOD_K04Flash").AddComponent<ToshiroKitFlashFx>().Init(at, radius, color, life);
        }

        /// <summary>
        /// A coloured glow part with a material of its own, handed back in mats so the caller
        /// frees it
        /// </summary>
        public static GameObject Glow(Transform parent, PrimitiveType type, Vector3 pos, Vector3 scale, Vector3 euler, Color color, List<Material> mats)
        {
            Material m = Fx.Tinted(color);
            if (mats != null)
                mats.Add(m);
            return Fx.Part(parent, type, pos, scale, euler, m);
        }

        /// <summary>
        /// Destroys an effect's own materials and empties the list
        /// </summary>
        public static void FreeMats(List<Material> mats)
        {
            if (mats == null)
                return;
            foreach (Material m in mats)
            {
                if (m != null)
                    Object.Destroy(m);
            }
            mats.Clear();
        }

        /// <summary>
        /// An orthonormal pair to their forward (a throw, a shove direction)
        /// </summary>
        public static void Axes(Vector3 forward, out Vector3 right, out Vector3 up)
        {
            if (forward.sqrMagnitude < 0.0001f)
                forward = Vector3.forward;
            forward.Normalize();
            // up × forward vanishes when forward is straight up or down, so world right is used
            // then.
            right = Vector3.Cross(Vector3.up, forward);
            if (right.sqrMagnitude < 0.0001f)
                right = Vector3.right;
            right.Normalize();
            up = Vector3.Cross(forward, right).normalized;
        }

        /// <summary>
        /// Where a casting should stand: the floor beneath a raised point
        /// </summary>
        public static Vector3 FloorAt(Vector3 p)
        {
            // The search starts half a metre above p so a point at floor level still finds the
            // floor under it, with a reach of 4.
            return Combat.GroundBelow(p + Vector3.up * 0.5f, null, 4f);
        }
    }
}
