/*
 * Builds grimoire pages for custom wands by cloning an existing game page whose associated wand
 * matches the custom wand's base prefab, then rewriting its title and spell texts. The Harmony
 * prefix on BookController.Initialize calls AddTo, so the pages join _pageData before the grimoire
 * is set up. AddLate covers a grimoire that already exists by adding both the page data and a
 * BookPageRuntime entry. PageFor caches each successfully built page per wand in Pages, so
 * repeated calls hand back the same object and the Contains checks stop duplicates. When no text
 * on a cloned page can be matched to a spell, Fallback writes a plain spell list instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HarmonyLib;
using TMPro;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ========================================================================
    // Grimoire pages. A custom wand's pages are cloned from the page that
    // opens to the wand it is based on. Its title and spell lists are then
    // swapped for the custom wand's own before the page is added.
    // ========================================================================
    static class Grimoire
    {
        /// <summary>
        /// One spell row gathered by SpellsOf. Say falls back to Name when no phrase is known,
        /// About is an empty string when no description exists, and Secret decides which group of
        /// page slots the spell fills in Rewrite.
        /// </summary>
        sealed class SpellInfo
        {
            public string Key, Name, Say, About;
            public bool Secret;
        }

        /// <summary>
        /// What each spell does, shown on its grimoire page.
        /// (Keyed by the spell's voice command key.)
        /// </summary>
        static readonly Dictionary<string, string> About =
            new Dictionary<string, string>
            {
                ["JJK_BOOGIE_WOOGIE"] = "Clap to swap places with what you're aiming at.",
                ["JJK_SLICE"] = "An invisible slash cuts whatever is under your crosshair.",
                ["JJK_COME_RIKA"] = "Rika rises behind you and claws monsters that come near.",
                ["JJK_INFINITE_VOID"] = "Domain Expansion: every monster around you freezes.",
                ["JJK_MALEVOLENT_SHRINE"] = "Domain Expansion: a storm of slashes shreds everything around you.",
                ["JJK_COFFIN_IRON_MOUNTAIN"] = "Domain Expansion: fireballs rain down all around you.",
                ["RON_EXPECTO_PATRONUM"] = "A silver stag charges out and drives monsters back.",
                ["RON_STUPEFY"] = "A stunning jinx.",
                ["RON_LUMOS"] = "Your wand lights up and nearby loot glows.",
                ["RON_AVADA_KEDAVRA"] = "The killing curse.",
                ["POKE_THUNDERBOLT"] = "Lightning strikes what you aim at.",
                ["POKE_FIRE_BLAST"] = "A fireball that explodes on impact.",
                ["POKE_HYPER_BEAM"] = "A huge beam that burns through monsters.",
                ["POKE_EARTHQUAKE"] = "The ground heaves and everything around you is thrown.",
                ["CRACK_HEALING"] = "Heal a little every second for a few seconds.",
                ["CRACK_PIPE"] = "An explosion where you aim.",
                ["CRACK_SPEED"] = "Run twice as fast for a while.",
                ["CRACK_FLIGHT"] = "Fly for twice as long as Up Dog lasts.",
                ["NARUTO_RASENGAN"] = "A spinning orb of chakra that bursts on impact.",
                ["NARUTO_SHADOW_CLONE"] = "Clones of you run off in every direction and monsters chase them instead of you.",
                ["NARUTO_SAGE_MODE"] = "Sage Mode: 200 health and endless stamina for a while.",
                ["NARUTO_FLYING_RAIJIN"] = "Teleport to where you aim.",
                ["NARUTO_REAPER_DEATH_SEAL"] = "A death god drags the monster you aim at underground.",
                ["BLEACH_ROAR_ZABIMARU"] = "A giant segmented blade lashes across everything in front of you.",
                ["BLEACH_FLASH_STEP"] = "An instant dash forward.",
                ["BLEACH_GETSUGA_TENSHO"] = "A crescent of spiritual energy cuts through everything in its path.",
                ["BLEACH_KUROHITSUGI"] = "Hado #90. A black coffin crushes whatever is inside it.",
                ["NEN_BUNGEE_GUM"] = "Gum sticks to what you aim at and slingshots you over to it.",
                ["NEN_GODSPEED"] = "Lightning-fast: double speed for a minute.",
                ["NEN_SPIRITUAL_MESSAGE"] = "Little copies of you lead the way to the exit.",
                ["NEN_GUANYIN_BODHISATTVA"] = "A golden many-armed statue rains giant palm strikes.",
                ["SASUKE_CHIDORI"] = "A beam of lightning reaches out and bursts on what it hits.",
                ["SASUKE_RINNEGAN"] = "Swap places with what you're aiming at, and the world loses its colour.",
                ["SASUKE_GENJUTSU"] = "Each monster nearby sees an illusion of itself and attacks that instead.",
                ["SASUKE_AMATERASU"] = "Black flames burn what you aim at until it's destroyed.",
                ["SASUKE_CURSE_MARK"] = "Curse Mark: 200 health, endless stamina and double speed for a while.",
                ["POKE2_BODY_SLAM"] = "Leap forward and crash down on everything around you. Nothing can hurt you mid-air.",
                ["POKE2_GUNK_SHOT"] = "A huge glob of gunk, pushed along by a stream of piss, splatters what you aim at.",
                ["POKE2_TRICK_ROOM"] = "Monsters move in slow motion and players are fast for a while.",
                ["POKE2_FLY"] = "A giant bird scoops you up and you fly where you steer it.",
                ["TRANS_MINI_ME"] = "Shrink to a tiny size, squeak, and run three times as fast.",
                ["TRANS_SUPER_SIZE"] = "Grow to double size with a booming voice and smash whatever you touch.",
                ["TRANS_COPY"] = "Turn into the monster or object you aim at. Monsters leave you alone.",
                ["TRANS_DUPLICATE"] = "Copies of what you aim at appear. Monster copies fight each other.",
                ["SHADOW_HEAL_ME_PLEASE"] = "A little bat follows you around and heals you every few seconds.",
                ["SHADOW_HEAL_PULSE"] = "A wave of shadow light heals every player near you.",
                ["SHADOW_REVIVE"] = "Bring a fallen player back to their feet.",
                ["SHADOW_RAISE_DEAD"] = "Portals open and skeletons climb out to fight every monster nearby.",
            };

        // One page per custom wand, built once and reused
        static readonly Dictionary<CustomWand, BookPageData> Pages =
            new Dictionary<CustomWand, BookPageData>();

        /// <summary>Called before a controller's pages are listed (or re-listed).</summary>
        public static void AddTo(List<BookPageData> pageData)
        {
            // Does nothing when the config option is off or there is no list. Because PageFor
            // returns the cached object for a wand, the Contains check stops a re-listing from
            // adding the same page twice.
            if (!Cfg.GrimoirePages.Value || pageData == null) return;
            int added = 0;
            foreach (var wand in Registry.Wands)
            {
                // Wands with no usable template or source page give null and are skipped.
                var page = PageFor(wand, pageData);
                if (page == null || pageData.Contains(page)) continue;
                pageData.Add(page);
                added++;
            }
            if (added > 0) Plugin.Log.LogInfo(string.Format("Added {0} custom wand page(s) to the grimoire.", added));
        }

        /// <summary>Adds the pages to a grimoire whose page list has already been built.</summary>
        public static void AddLate()
        {
            try
            {
                // The grimoire must already hold both its page data and its runtime page list.
                // Otherwise there is nothing to extend, and the Initialize prefix path covers the
                // case instead.
                var gc = GrimoireController.Instance;
                if (!Cfg.GrimoirePages.Value || gc == null || gc._allPages == null || gc._pageData == null) return;
                int added = 0;
                foreach (var wand in Registry.Wands)
                {
                    var page = PageFor(wand, gc._pageData);
                    if (page == null) continue;
                    // A page that already has a runtime entry, for example from an earlier AddLate
                    // call, is left alone.
                    if (gc._allPages.Any(p => p.PageData == page)) continue;
                    // A page that AddTo already put into _pageData but that has no runtime entry
                    // yet still gets one here. The data list is only appended to when the page is
                    // missing from it.
                    if (!gc._pageData.Contains(page)) gc._pageData.Add(page);
                    var runtime = new BookPageRuntime(page);
                    gc._allPages.Add(runtime);
                    // The Id is the index of the new entry in _allPages. With 12 runtime pages
                    // before the Add, the new page gets Id 12.
                    runtime.Id = gc._allPages.Count - 1;
                    added++;
                }
                if (added > 0) Plugin.Log.LogInfo(string.Format("Added {0} custom wand page(s) to the grimoire (late).", added));
            }
            catch (Exception ex) { Plugin.Log.LogError("Couldn't add the grimoire pages: " + ex); }
        }

        /// <summary>One page per wand, cloned from whichever existing page opens to that wand's own wand.</summary>
        static BookPageData PageFor(CustomWand wand, List<BookPageData> pageData)
        {
            // Wands without a Template get no page.
            if (wand.Template == null) return null;
            BookPageData cached;
            // Only successful builds are stored, at the end of the try block. A wand whose page
            // failed or found no source is therefore tried again on every call.
            if (Pages.TryGetValue(wand, out cached) && cached != null) return cached;

            var prop = wand.Template.GetComponent<NetworkPuppetWandProp>();
            var source = PickTemplate(wand, pageData);
            if (prop == null || source == null)
            {
                Plugin.Log.LogWarning("Grimoire: no wand page to copy for the " + wand.DisplayName + ".");
                return null;
            }
            try
            {
                // The page name's "MOD_" prefix is what PickTemplate checks to avoid using these
                // generated pages as sources. HideAndDontSave keeps the runtime asset out of the
                // hierarchy, out of saving and out of unused-asset unloading.
                var page = ScriptableObject.CreateInstance<BookPageData>();
                page.name = "MOD_Page_" + wand.Id;
                page.hideFlags = HideFlags.HideAndDontSave;
                page.Title = wand.DisplayName;
                page.LeftPageImage = source.LeftPageImage;
                page.RightPageImage = source.RightPageImage;
                page.AssociatedWand = prop;
                page.StartLocked = true;

                // The base spells are read without a wand, so they carry spell names rather than
                // phrases. They are used only to match row keys and to count slots by secrecy.
                var baseSpells = SpellsOf(source.AssociatedWand, null);
                var ours = SpellsOf(prop, wand);
                // The source wand's item localisation key, which Rewrite uses to find the title
                // text. It is null when the source page has no wand or item data.
                var baseName = source.AssociatedWand != null && source.AssociatedWand.itemData != null
                    ? source.AssociatedWand.itemData.localisationKey : null;

                var left = Copy(source.LeftPagePrefab, wand, "Left");
                var right = Copy(source.RightPagePrefab, wand, "Right");
                // Both sides are counted together, and only a total of zero switches to Fallback.
                int swapped = Rewrite(left, baseSpells, ours, baseName, wand)
                            + Rewrite(right, baseSpells, ours, baseName, wand);
                if (swapped == 0)
                {
                    // The pages couldn't be matched: write the spells as a
                    // plain list onto one page and the title onto the other.
                    Fallback(right != null ? right : left, left != null ? left : right, wand, ours);
                }
                page.LeftPagePrefab = left;
                page.RightPagePrefab = right;
                // The page is cached here, after both prefabs are assigned, so later calls reuse
                // the finished page.
                Pages[wand] = page;
                Plugin.Log.LogInfo(string.Format("Grimoire page for the {0}: copied from the {1} page, {2} text(s) swapped{3}.",
                                                 wand.DisplayName, source.AssociatedWand != null ? source.AssociatedWand.name : source.name, swapped,
                                                 swapped == 0 ? " (used a plain spell list)" : ""));
                return page;
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError(string.Format("Grimoire page for the {0} failed: {1}", wand.DisplayName, ex));
                return null;
            }
        }

        /// <summary>The page to copy from: the one opening to the same wand as the custom wand, otherwise any real page.</summary>
        static BookPageData PickTemplate(CustomWand wand, List<BookPageData> pageData)
        {
            // A page qualifies only if it is not generated by this code and has an associated wand
            // and both prefabs. An exact match on the custom wand's BasePrefab wins at once.
            // Otherwise the first qualifying page is used, and null is returned when none qualify,
            // which PageFor logs as a warning.
            BookPageData fallback = null;
            foreach (var data in pageData)
            {
                if (data == null || data.name.StartsWith("MOD_", StringComparison.Ordinal)) continue;
                if (data.AssociatedWand == null || data.LeftPagePrefab == null || data.RightPagePrefab == null) continue;
                // wand.BasePrefab is tested with Unity's object truth check first, so a missing or
                // destroyed base prefab never matches and the fallback is used.
                if (wand.BasePrefab && data.AssociatedWand.gameObject == wand.BasePrefab) return data;
                if (fallback == null) fallback = data;
            }
            return fallback;
        }

        /// <summary>
        /// The wand's spells, read from its lexicon, in order. Where a spell's
        /// words are known -- the wand's own definition -- the page shows its
        /// phrases; otherwise the spell's name.
        /// </summary>
        static List<SpellInfo> SpellsOf(NetworkPuppetWandProp prop, CustomWand wand)
        {
            // Returns an empty list when the prop is missing or its Spell is not a VoiceSpell.
            var list = new List<SpellInfo>();
            var lexicon = prop && prop.Spell != null ? prop.Spell as VoiceSpell : null;
            if (lexicon == null || lexicon.spells == null) return list;
            // Phrases and descriptions come only from a custom wand. A null wand, as for the base
            // spells, yields plain names and built-in descriptions.
            var phrases = wand != null ? wand.Phrases() : null;
            var about = wand != null ? wand.SpellAbout() : null;
            foreach (var spell in lexicon.spells)
            {
                if (spell == null) continue;
                var data = spell.spellData;
                var key = data != null ? data.voiceCommandKey : null;
                // Spells without a voice command key can't be matched to page rows, so they are
                // dropped. A non-empty key also means data is non-null for the line below.
                if (string.IsNullOrEmpty(key)) continue;
                string say = null;
                // The described phrase has its " | " separators shown as " / ", which LastWord
                // also splits on.
                if (phrases != null && phrases.TryGetValue(key, out var phrase)) say = Registry.Describe(phrase).Replace(" | ", " / ");
                // what the spell does: the built-in line first, then the wand's own
                string info;
                // The built-in About table takes priority over the wand's own SpellAbout. A key
                // found in neither gets an empty string, which Fallback then skips.
                string line = About.TryGetValue(key, out info) ? info :
                              about != null && about.TryGetValue(key, out info) ? info : "";
                list.Add(new SpellInfo { Key = key, Secret = spell.isSecret, Name = data.spellName, Say = say ?? data.spellName, About = line });
            }
            return list;
        }

        /// <summary>Instantiate a page prefab, named so that its own text can be swapped afterwards.</summary>
        static GameObject Copy(GameObject prefab, CustomWand wand, string side)
        {
            // The layout is logged before cloning, once per prefab. The clone is parented under
            // Registry.Holder and named by wand id and side, so each wand gets its own copy whose
            // texts can be changed without touching the prefab.
            if (prefab == null) return null;
            Dump(prefab, side);
            var copy = UnityEngine.Object.Instantiate(prefab, Registry.Holder);
            copy.name = "MOD_" + wand.Id + "_" + side + "Page";
            return copy;
        }

        /// <summary>Swap the visible parts of a copied page for this wand. Returns how many texts were changed.</summary>
        static int Rewrite(GameObject page, List<SpellInfo> baseSpells, List<SpellInfo> ours,
                           string baseNameKey, CustomWand wand)
        {
            if (page == null) return 0;
            int swapped = 0;
            // These track the last secret, voice-checked full-phrase text and how many secret
            // slots the page showed, for the overflow append after the loop.
            TMP_Text buttonText = null;
            int buttons = 0;
            foreach (var text in page.GetComponentsInChildren<TMP_Text>(true))
            {
                var loc = text.GetComponent<LocalisedTMP>();
                var last = text.GetComponent<LocalisedTMP_LastCommand>();
                // The key comes from the plain localisation component when present, otherwise from
                // the last-command one. viaVoice follows the same component.
                var key = loc != null ? loc._key : last != null ? last._key : null;
                bool viaVoice = loc != null ? loc._checkVoiceManager : last != null && last._checkVoiceManager;
                if (string.IsNullOrEmpty(key)) continue;

                // The text bound to the source wand's item name is the page title, and it becomes
                // the custom wand's display name.
                if (!string.IsNullOrEmpty(baseNameKey) && key == baseNameKey)
                {
                    Set(text, loc, last, wand.DisplayName);
                    swapped++;
                    continue;
                }
                // which spell is this list row? -- by its key, or by the key
                // name hiding inside the text
                int slot = baseSpells.FindIndex(s => s.Key == key);
                // This is a substring match, and the longest base spell key that appears inside the
                // row's key wins. A key like "X_DESC" therefore maps to spell "X", and "X_2_DESC"
                // to "X_2" rather than "X".
                if (slot < 0)
                    for (int k = 0; k < baseSpells.Count; k++)
                        if (key.IndexOf(baseSpells[k].Key, StringComparison.Ordinal) >= 0
                            && (slot < 0 || baseSpells[k].Key.Length > baseSpells[slot].Key.Length)) slot = k;
                if (slot < 0) continue; // rows that name no spell stay as they are

                // the row's place counts among the page's spells of the same
                // kind: its own if there are enough of ours, otherwise blank
                var baseSlot = baseSpells[slot];
                // pos is the row's index among base spells of the same secrecy. With base spells
                // [A, B(secret), C], a row for C has slot 2 and pos 1, since A counts and B does
                // not. It is then filled from the custom wand's second non-secret spell, or
                // blanked if there is none.
                int pos = 0;
                for (int k = 0; k < slot; k++) if (baseSpells[k].Secret == baseSlot.Secret) pos++;
                var mine = ours.Where(s => s.Secret == baseSlot.Secret).ToList();
                // Rows that are blanked for lack of a matching spell still count as swapped, so a
                // page with only blanked rows does not trigger Fallback.
                swapped++;
                if (pos >= mine.Count) { Set(text, loc, last, ""); continue; }

                var spell = mine[pos];
                string fill;
                // A voice-checked row shows the spoken words: only the last word for a
                // last-command text, otherwise the whole phrase upper-cased. A key containing DESC
                // or INFO, in any case, gets the description, and any other row gets the spell
                // name.
                if (viaVoice)
                    fill = last != null ? LastWord(spell.Say) : spell.Say.ToUpperInvariant();
                else if (key.IndexOf("DESC", StringComparison.OrdinalIgnoreCase) >= 0
                      || key.IndexOf("INFO", StringComparison.OrdinalIgnoreCase) >= 0)
                    fill = spell.About;
                else
                    fill = spell.Name;
                Set(text, loc, last, fill);

                // buttons ends up as the highest secret position filled plus one, and buttonText
                // is the last qualifying text visited.
                if (baseSlot.Secret && viaVoice && last == null) { buttonText = text; buttons = Mathf.Max(buttons, pos + 1); }
            }
            // Secret spells beyond the page's own slots are appended to the
            // last secret phrase text.
            var extra = ours.Where(s => s.Secret).ToList();
            // Example: the page filled one secret slot (buttons 1) and the wand has three secret
            // spells. Then the second and third phrases are appended on new lines, and the text is
            // set to auto-size so it still fits.
            if (buttonText != null && extra.Count > buttons)
            {
                var b = new StringBuilder(buttonText.text);
                for (int k = buttons; k < extra.Count; k++) b.Append('\n').Append(extra[k].Say.ToUpperInvariant());
                buttonText.text = b.ToString();
                FitText(buttonText);
            }
            return swapped;
        }

        /// <summary>The last word of a phrase, upper-cased.</summary>
        static string LastWord(string say)
        {
            // Splits on spaces and slashes, so "open sesame / abra" gives "ABRA". A null or blank
            // phrase gives an empty string.
            var words = (say ?? "").Split(new[] { ' ', '/' }, StringSplitOptions.RemoveEmptyEntries);
            return words.Length > 0 ? words[words.Length - 1].ToUpperInvariant() : "";
        }

        /// <summary>The biggest visible text is the body.</summary>
        static float Area(TMP_Text t)
        {
            var rt = t.rectTransform;
            // Uses the absolute width times height of the rect. A text without a rect transform
            // scores 0, so it is picked only if no other text has area.
            return rt != null ? Mathf.Abs(rt.rect.width * rt.rect.height) : 0;
        }

        /// <summary>
        /// Fallback: when the layout's texts can't be told apart, write the
        /// spells (with their spoken phrases and descriptions) into the list
        /// page's biggest text, and the wand's name into the title page's
        /// largest font.
        /// </summary>
        static void Fallback(GameObject listPage, GameObject titlePage, CustomWand wand, List<SpellInfo> ours)
        {
            // Writes nothing when there is no page or the page has no text components.
            if (listPage == null) return;
            var texts = listPage.GetComponentsInChildren<TMP_Text>(true);
            if (texts.Length == 0) return;

            var body = texts.OrderByDescending(t => Area(t)).First();
            var sb = new StringBuilder();
            // OrderBy on Secret puts non-secret spells first and keeps the lexicon order within
            // each group. Each entry is a bold name, the quoted phrase, the description in smaller
            // type if there is one, and a blank line. TrimEnd then drops the final blank lines.
            foreach (var spell in ours.OrderBy(s => s.Secret))
            {
                sb.Append(spell.Secret ? "<b>Secret:</b> " : "").Append("<b>").Append(spell.Name).Append("</b>\n")
                  .Append('"').Append(spell.Say).Append("\"\n");
                if (!string.IsNullOrEmpty(spell.About)) sb.Append("<size=80%>").Append(spell.About).Append("</size>\n");
                sb.Append('\n');
            }
            Set(body, body.GetComponent<LocalisedTMP>(), body.GetComponent<LocalisedTMP_LastCommand>(), sb.ToString().TrimEnd());

            // The title is written into the largest font on the title page, leaving out the body
            // text. This is what keeps the two apart when both pages are the same object.
            var others = (titlePage != null ? titlePage : listPage).GetComponentsInChildren<TMP_Text>(true)
                         .Where(t => t != body).ToArray();
            if (others.Length > 0)
            {
                var title = others.OrderByDescending(t => t.fontSize).First();
                Set(title, title.GetComponent<LocalisedTMP>(), title.GetComponent<LocalisedTMP_LastCommand>(), wand.DisplayName);
            }
        }

        /// <summary>
        /// Both localisation components are destroyed before the text is written, so the new value
        /// is no longer tied to a localisation key. A null value is written as an empty string.
        /// </summary>
        static void Set(TMP_Text text, LocalisedTMP loc, LocalisedTMP_LastCommand last, string value)
        {
            if (loc != null) UnityEngine.Object.DestroyImmediate(loc);
            if (last != null) UnityEngine.Object.DestroyImmediate(last);
            text.text = value ?? "";
            FitText(text);
        }

        /// <summary>Auto-size, because the spell names are often longer than the original wand's.</summary>
        static void FitText(TMP_Text text)
        {
            // A text that already auto-sizes keeps its settings. Otherwise the current size
            // becomes the maximum and the minimum is 40% of it with a floor of 4. A size of 36
            // gives a range of 14.4 to 36, and a size of 8 gives 4 to 8.
            if (text.enableAutoSizing) return;
            float size = text.fontSize;
            text.enableAutoSizing = true;
            text.fontSizeMax = size;
            text.fontSizeMin = Mathf.Max(4f, size * 0.4f);
        }

        /// <summary>Logs every text and image of a page layout, once per layout.</summary>
        static readonly HashSet<int> Dumped = new HashSet<int>();
        static void Dump(GameObject prefab, string side)
        {
            // Each layout is logged once per session, however many wands are cloned from it.
            if (!Dumped.Add(prefab.GetInstanceID())) return;
            var sb = new StringBuilder();
            sb.Append("Grimoire page layout '").Append(prefab.name).Append("' (").Append(side).Append("):");
            foreach (var rt in prefab.GetComponentsInChildren<Transform>(true))
            {
                var text = rt.GetComponent<TMP_Text>();
                var image = rt.GetComponent<UnityEngine.UI.Image>();
                if (text == null && image == null) continue;
                sb.Append("\n  ").Append(PathOf(rt, prefab.transform));
                if (text != null)
                {
                    var loc = rt.GetComponent<LocalisedTMP>();
                    var last = rt.GetComponent<LocalisedTMP_LastCommand>();
                    var key = loc != null ? loc._key : last != null ? last._key : null;
                    bool viaVoice = loc != null ? loc._checkVoiceManager : last != null && last._checkVoiceManager;
                    // Newlines are shown as " / " and the text is cut to 50 characters plus "..."
                    // to keep each log line short.
                    var t = (text.text ?? "").Replace("\n", " / ");
                    if (t.Length > 50) t = t.Substring(0, 50) + "...";
                    sb.Append(" text='").Append(t).Append("' size=").Append(text.fontSize.ToString("0"));
                    if (key != null) sb.Append(" key=").Append(key).Append(viaVoice ? " (voice)" : "").Append(last != null ? " (last word)" : "");
                }
                if (image != null) sb.Append(" image=").Append(image.sprite ? image.sprite.name : "none");
            }
            Plugin.Log.LogInfo(sb.ToString());
        }

        static string PathOf(Transform t, Transform root)
        {
            var parts = new List<string>();
            // Walks up from the child to just below the root, so the root's own name is not part
            // of the path. The root itself gives its own name, because its path would be empty.
            for (var p = t; p != null && p != root; p = p.parent) parts.Add(p.name);
            parts.Reverse();
            return parts.Count > 0 ? string.Join("/", parts) : root.name;
        }
    }

    // When the grimoire builds its pages, add the custom wands' pages to the same collection
    [HarmonyPatch(typeof(BookController), "Initialize")]
    static class GrimoirePagesPatch
    {
        static void Prefix(BookController __instance)
        {
            // BookController.Initialize also runs for other books, so only GrimoireController
            // instances get the pages. As a prefix it fills _pageData before Initialize reads it,
            // and any error is logged without stopping Initialize.
            if (!(__instance is GrimoireController)) return;
            try { Grimoire.AddTo(__instance._pageData); }
            catch (Exception ex) { Plugin.Log.LogError("Couldn't add the grimoire pages: " + ex); }
        }
    }

    /// <summary>
    /// A plain holder of default values: Count 4, Duration 30, Damage 25, PropDamage 60 and three
    /// Distances falling from 3.2 to 1.6. Scale has no initializer, so it starts at 0.
    /// </summary>
    class HelperArmySettings
    {
        public float Scale;
        public string Label = "Helpers";
        public int Count = 4;
        public float Duration = 30f;
        public int Damage = 25;
        public int PropDamage = 60;
        public int HitsToBreak = 3;
        public float OpenTime = 0.7f;
        public float RiseTime = 1.2f;
        public float FanDegrees = 70f;
        public float[] Distances = { 3.2f, 2.4f, 1.6f };
    }
}
