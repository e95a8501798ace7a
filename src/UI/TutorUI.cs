/*
 * Runs a paged tutorial on the first launch and then restores the normal game UI. Start reads a
 * saved flag and either shows the tutorial or goes straight to Deactivate. OnStart freezes time,
 * hides the HUD panels and shows page 0; OnNext moves forward one page. Reaching the last page
 * calls Deactivate, which saves the flag, restores time and panels, and marks the tutorial
 * finished.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AutoChess.UI
{
    public class TutorUI : MonoBehaviour
    {
        [SerializeField]
        private List<GameObject> pages = new List<GameObject>();
        [SerializeField]
        private GameObject manniquinsTutor;
        [SerializeField]
        private GameObject manniquins;
        [SerializeField]
        private GameObject commonPanel;
        [SerializeField]
        private GameObject shopPanel;
        [SerializeField]
        private GameObject topPanel;
        [SerializeField]
        private GameObject bottomPanel;
        [SerializeField]
        private GameObject shopTutorPanel;
        
        private int currentPage;
        private bool isFinished;

        public void OnNext()
        {
            shopPanel.SetActive(false);

            // The current page is hidden before the index moves, so only one page is visible at a
            // time.
            pages[currentPage].SetActive(false);
            ++currentPage;
            pages[currentPage].SetActive(true);
            // The index has just been incremented, so this always holds and the tutorial shop and
            // mannequins are hidden from the second page onward.
            if(currentPage > 0)
            {
                shopTutorPanel.SetActive(false);
                manniquinsTutor.SetActive(false);
            }
            // Deactivate runs as soon as the last page is shown. With 4 pages, moving from page 2
            // to page 3 meets 3 ≥ 3, which restores the game UI while page 3 stays visible.
            if(currentPage >= pages.Count - 1)
            {
                Deactivate();
            }
        }
        public void OnStart()
        {
            currentPage = 0;
            // Time is frozen for the whole tutorial; Deactivate sets it back to 1.
            Time.timeScale = 0;
            pages[0].SetActive(false);
            for(int i=1;i<pages.Count;i+=1)
            {
                pages[i].SetActive(false);
            }
            manniquinsTutor.SetActive(true);
            commonPanel.SetActive(true);
            pages[currentPage].SetActive(true);
            shopPanel.SetActive(false);
            topPanel.SetActive(false);
            bottomPanel.SetActive(false);
            manniquins.SetActive(false);
        }

        private void Start()
        {
            // The flag defaults to 0, so the tutorial runs until Deactivate has stored 1.
            var isTutorShown = PlayerPrefs.GetInt("isTutorShown",0) == 1;
            if(isTutorShown)
            {
                Deactivate();
            }
            else
            {
                OnStart();
            }
        }

        private void Deactivate()
        {
            PlayerPrefs.SetInt("isTutorShown",1);
            Time.timeScale = 1;
            commonPanel.SetActive(false);
            isFinished = true;
            manniquinsTutor.SetActive(false);
            manniquins.SetActive(true);
            shopPanel.SetActive(true);
            topPanel.SetActive(true);
            bottomPanel.SetActive(true);
        }
    }
}
