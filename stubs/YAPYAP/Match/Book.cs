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

        public void Unlock(NetworkPuppetWandProp wand)
        {
            foreach (BookPageRuntime page in _allPages)
                if (page.PageData != null && page.PageData.AssociatedWand != null && wand != null
                    && page.PageData.AssociatedWand.name == wand.name && !page.Unlocked)
                {
                    page.Unlocked = true;
                    Report.Say("book", "grimoire page unlocked: " + page.PageData.Title);
                }
        }
    }
}
