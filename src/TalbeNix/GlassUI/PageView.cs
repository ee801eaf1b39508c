/*
 * Switches between a list of Page objects, sliding each in from one direction and out toward
 * another, and shows the back button only for pages that ask for it. One frame after Start all
 * pages vanish. ShowNextPage then cycles through them in list order, wrapping from the last page
 * to the first.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TalbeNix.GlassUI
{
    public class PageView : MonoBehaviour
    {
        public Direction from;
        public Direction to;
        public List<Page> pages;
        public GameObject backButton;
        private int currentPageIndex = 0;

        void Start()
        {
            StartCoroutine(OnLoad());
        }
        IEnumerator OnLoad()
        {
            yield return new WaitForEndOfFrame();
            VanishAllPages();
        }
        public void ShowNextPage()
        {
            currentPageIndex++;
            // Moving past the end wraps around: with three pages at index 2, the index becomes 0,
            // page 0 slides in and page 2 slides out.
            if (currentPageIndex >= pages.Count)
            {
                currentPageIndex = 0;
                ShowPage(pages[currentPageIndex]);
                HidePage(pages[pages.Count - 1]);
            }
            else
            {
                ShowPage(pages[currentPageIndex]);
                HidePage(pages[currentPageIndex - 1]);
            }
        }
        void ShowPage(Page page)
        {
            page.SlideIn(from);
            if (backButton != null)
            {
                backButton.SetActive(page.showBackButton);
            }
        }
        public void ShowPage(string id)
        {
            // The id must match a page. This shows it and moves the index there, but does not hide
            // whichever page was showing.
            var page = pages.Where(p => p.id == id).FirstOrDefault();
            page.SlideIn(from);
            currentPageIndex = pages.IndexOf(page);
            if (backButton != null)
            {
                backButton.SetActive(page.showBackButton);
            }
        }

        void HidePage(Page page)
        {
            page.SlideOut(to);
        }
        public void HidePage(string id)
        {
            var page = pages.Where(p => p.id == id).FirstOrDefault();
            page.SlideOut(to);
        }
        public void VanishAllPages()
        {
            pages.ForEach(p => p.Vanish(to));

        }
        public void HideAllPages()
        {
            pages.ForEach(p => p.SlideOut(to));
        }
    }
}
