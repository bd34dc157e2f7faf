// Stand-in for the game (see README.md): books in the world, and the grimoire with a page per
// wand (the wand's spells and their words).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using StandIn;
using UnityEngine;

namespace YAPYAP
{
    /// <summary>One page of a book: a title, pictures, and the page objects shown left and right.</summary>
    public class BookPageData : ScriptableObject
    {
        public string Title = "";
        public Sprite LeftPageImage;
        public Sprite RightPageImage;
        public NetworkPuppetWandProp AssociatedWand;
        public bool StartLocked;
        public GameObject LeftPagePrefab;
        public GameObject RightPagePrefab;
    }

    /// <summary>A page as the open book holds it: its data, its place and whether it is unlocked.</summary>
    public class BookPageRuntime
    {
        public BookPageData PageData;
        public int Id;
        public bool Unlocked;

        public BookPageRuntime(BookPageData data)
        {
            PageData = data;
            Unlocked = data != null && !data.StartLocked;
        }
    }

    /// <summary>A book: its pages, built once when it is initialised.</summary>
    public class BookController : MonoBehaviour
    {
        public List<BookPageData> _pageData = new List<BookPageData>();
        public List<BookPageRuntime> _allPages = new List<BookPageRuntime>();
        public bool initialized;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Initialize()
        {
            _allPages.Clear();
            foreach (BookPageData data in _pageData)
            {
                if (data == null) continue;
                var page = new BookPageRuntime(data) { Id = _allPages.Count };
                _allPages.Add(page);
            }
            initialized = true;
            Report.Say("book", name + " has " + _allPages.Count + " pages");
        }
    }

    /// <summary>The grimoire: a page per wand; a page unlocks when its wand is first held.</summary>
    public class GrimoireController : BookController
    {
        public static GrimoireController Instance;

        private void Awake() => Instance = this;

        private void OnDestroy() { if (Instance == this) Instance = null; }

        /// <summary>A player opens the grimoire: at the page of the wand in their hand (else the first page),
        /// its two sides laid out on the book.</summary>
        public void Open(Pawn reader)
        {
            if (!initialized) Initialize();
            NetworkPuppetProp held = reader != null && reader.Inventory != null ? reader.Inventory.HeldProp : null;
            BookPageRuntime page = _allPages.Find(p => held != null && p.PageData != null && p.PageData.AssociatedWand != null
                && p.PageData.AssociatedWand.name == held.name);
            if (page == null && _allPages.Count > 0) page = _allPages[0];
            if (page == null) { Report.Say("book", name + " has no pages"); return; }
            for (int i = transform.childCount - 1; i >= 0; i--) Destroy(transform.GetChild(i).gameObject);
            var shown = new List<string>();
            foreach (GameObject side in new[] { page.PageData.LeftPagePrefab, page.PageData.RightPagePrefab })
            {
                if (side == null) continue;
                GameObject copy = Instantiate(side, transform);
                copy.SetActive(true);
                foreach (TMPro.TMP_Text t in copy.GetComponentsInChildren<TMPro.TMP_Text>(true))
                {
                    LocalisedTMP l = t.GetComponent<LocalisedTMP>();
                    if (l != null) l.Refresh();
                    if (!string.IsNullOrEmpty(t.text)) shown.Add(t.text.Replace("\n", " / "));
                }
            }
            Report.Say("book", (reader != null ? reader.PlayerName : "someone") + " opens " + name + " at page " + (page.Id + 1)
                + " of " + _allPages.Count + (page.Unlocked ? "" : " (locked)") + ": " + string.Join(" | ", shown));
        }

        public void Unlock(NetworkPuppetWandProp wand)
        {
            foreach (BookPageRuntime page in _allPages)
                if (page.PageData != null && page.PageData.AssociatedWand != null && wand != null
                    && page.PageData.AssociatedWand.name == wand.name && !page.Unlocked)
                {
                    page.Unlocked = true;
                    Report.Say("book", "grimoire page unlocked: " + Translator.Translate(page.PageData.Title));
                }
        }
    }
}
