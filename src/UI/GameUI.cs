/*
 * Drives the in-game HUD and exposes a static instance that other UI scripts use. Button handlers
 * either change time scale or scene, or raise static events (roll, buy, start, add experience,
 * sell) for game logic to handle. Game logic calls back with the Update* and Show* methods to
 * refresh gold, round, timer, status, the selected-unit panel and the shop. Health bars are
 * created per unit and are tracked in a list so they can be removed together. A purchase is two
 * steps: BuyUnit records the shop slot and raises OnBuyUnit, and HideLastUnit later hides that
 * slot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using AutoChess.Model;
using UnityEngine.SceneManagement;

namespace AutoChess.UI
{
    /// <summary>
    /// Data for the bottom panel; a null def switches the panel to the experience view instead of
    /// the unit view.
    /// </summary>
    public class BottomPanelInfo
    {
        public UnitDef def;
        public string name;
        public string descr;
        public int level;
        public int health;
        public int maxHealth;
        public int damage;
        public float currExp;
        public float maxExp;
        public List<ArtefactType> artefacts = new List<ArtefactType>();
    }

    public class GameUI : MonoBehaviour
    {
        [System.Serializable]
        public class RoundUIInfo
        {
            public GameState state;
            public string comment;
            public Color color;
        }

        [System.Serializable]
        public class UnitsUIInfo
        {
            public UnitRarity rarity;
            public Color color;
        }

        [System.Serializable]
        public class UnitsSpecUIInfo
        {
            public UnitDef.UnitType unitType;
            public Sprite icon;
        }

        [System.Serializable]
        public class UnitsRaceUIInfo
        {
            public UnitRace unitRace;
            public Sprite icon;
        }

        [System.Serializable]
        public class ArtefactInfo
        {
            public ArtefactType artefactType;
            public Sprite icon;
        }

        /// <summary>
        /// Set in Awake; ShopUI reaches GameUI through this, so only one GameUI should be active.
        /// </summary>
        public static GameUI instance;
        [SerializeField]
        private Transform displaysParent;
        [SerializeField]
        private UnitHealthDisplay healthDisplayPrefab;
        [SerializeField]
        private Text timeCurrentText;
        [SerializeField]
        private Text timeTotalText;
        [SerializeField]
        private List<RoundUIInfo> roundInfos = new List<RoundUIInfo>();
        [SerializeField]
        private List<UnitsUIInfo> unitInfos = new List<UnitsUIInfo>();
        [SerializeField]
        private List<UnitsSpecUIInfo> unitSpecInfos = new List<UnitsSpecUIInfo>();
        [SerializeField]
        private List<UnitsRaceUIInfo> unitRaceInfos = new List<UnitsRaceUIInfo>();
        [SerializeField]
        private Text gameStatusText;
        [SerializeField]
        private Text roundStatusText;
        [SerializeField]
        private Text roundNumText;
        [SerializeField]
        private Text goldText;
        [SerializeField]
        private Text chessCountgoldText;
        [SerializeField]
        private Text levelText;
        [SerializeField]
        private Text nameText;
        [SerializeField]
        private Text descrText;
        [SerializeField]
        private Text damageText;
        [SerializeField]
        private Image iconRace;
        [SerializeField]
        private Image iconSpec;
        [SerializeField]
        private Text healthText;
        [SerializeField]
        private Slider healthProgress;
        [SerializeField]
        private Slider expProgress;
        [SerializeField]
        private ShopUI shop;
        [SerializeField]
        private List<Image> artefactIcons = new List<Image>();
        [SerializeField]
        private List<ArtefactInfo> artefactsInfo = new List<ArtefactInfo>();
        [SerializeField]
        private Text hint;
        [SerializeField]
        private GameObject startButton;
        [SerializeField]
        private GameObject gameOverPanel;
        [SerializeField]
        private GameObject pauseButton;
        [SerializeField]
        private Text pauseText;

        /// <summary>
        /// Shop slot of the most recent purchase request; -1 means none yet, so HideLastUnit does
        /// nothing until a purchase has been requested.
        /// </summary>
        private int lastUnitIntex = -1;
        private bool isPause;

        /// <summary>
        /// Every event starts with an empty delegate, so raising it with no subscribers does not
        /// throw.
        /// </summary>
        public static event Action OnTryRoll = delegate { };
        public static event Action<UnitDef> OnBuyUnit = delegate { };
        public static event Action OnStartImmidiatly = delegate { };
        public static event Action OnAddExperience = delegate { };
        public static event Action OnSell = delegate { };

        private List<UnitHealthDisplay> healthDisplays = new List<UnitHealthDisplay>();

        /// <summary>
        /// Toggles pause: from running, time scale goes to 0, the button reads "RESUME" and isPause
        /// becomes true; a second call restores scale 1 and "PAUSE".
        /// </summary>
        public void OnPause()
        {
            Time.timeScale = isPause ? 1 : 0;
            pauseText.text = !isPause ? "RESUME" : "PAUSE";
            isPause = !isPause;
        }
       

        public void OnExit()
        {
            SceneManager.LoadScene("Menu");
        }

        public void ShowGameOver()
        {
            gameOverPanel.SetActive(true);
        }

        public void OnRestart()
        {
            SceneManager.LoadScene("AutoChessGame");
        }

        /// <summary>
        /// Freezes time while an exit prompt is open and restores it when the prompt closes.
        /// </summary>
        public void OnTryExit(bool pause)
        {
            Time.timeScale = pause ? 0 : 1;
        }

        public void UpdateBottomPanel(BottomPanelInfo info)
        {
            // A missing def shows the experience bar and hides the race, type and damage fields; a
            // present def does the reverse.
            bool noDef = info.def == null;

            
            if (noDef)
            {
                iconRace.gameObject.SetActive(false);
                iconSpec.gameObject.SetActive(false);
                damageText.text = string.Empty;
                expProgress.gameObject.SetActive(true);
                UpdateExp(info.currExp, info.maxExp);
            }
            else
            {
                expProgress.gameObject.SetActive(false);
                damageText.text = "DMG:" + info.damage.ToString();
                iconRace.gameObject.SetActive(true);
                iconSpec.gameObject.SetActive(true);
                // Find returns null when nothing matches, so every race and unit type used by a
                // def needs an entry in these lists.
                iconRace.sprite = unitRaceInfos.Find(x => x.unitRace == info.def.unitRace).icon;
                iconSpec.sprite = unitSpecInfos.Find(x => x.unitType == info.def.unitType).icon;
            }
            
            descrText.text = info.descr;
            nameText.text = info.name;
            UpdateLevel(info.level);
            UpdateHealth(info.health, info.maxHealth);

            // Icon slots past the artefact count are hidden. With 3 icons and 1 artefact, icon 0
            // shows the artefact and icons 1 and 2 are hidden; artefacts beyond the icon count are
            // not shown.
            for(int i=0;i<artefactIcons.Count;i+=1)
            {
                if(i < info.artefacts.Count)
                {
                    artefactIcons[i].gameObject.SetActive(true);
                    artefactIcons[i].sprite = artefactsInfo.Find(x => x.artefactType == info.artefacts[i]).icon;
                }
                else
                {
                    artefactIcons[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// The start and pause buttons are never visible together.
        /// </summary>
        public void ShowStartButton(bool show)
        {
            startButton.SetActive(show);
            pauseButton.SetActive(!show);
        }

        public void OnSellUnit()
        {
            OnSell();
        }

        public void OnAddExp()
        {
            OnAddExperience();
        }

        public void OnStart()
        {
            OnStartImmidiatly();
        }

        public void ShowShop(bool visible)
        {
            shop.gameObject.SetActive(visible);
        }

        public void SwitchShopState()
        {
            shop.gameObject.SetActive(!shop.gameObject.activeSelf);
        }

        public void ShowHint(string text)
        {
            hint.gameObject.SetActive(true);
            // A null or empty text shows the hint with its previous message.
            if(!string.IsNullOrEmpty(text))
            {
                hint.text = text;
            }
        }

        public void HideHint()
        {
            hint.gameObject.SetActive(false);
        }


        public void CreateHealthDisplays(List<UnitBase> units)
        {
            foreach(var unit in units)
            {
                var obj = Instantiate(healthDisplayPrefab);
                obj.transform.SetParent(displaysParent);
                // SetParent keeps world scale by default, so the local scale is reset after
                // reparenting.
                obj.transform.localScale = Vector3.one;
                obj.Init(unit);
                healthDisplays.Add(obj);
            }
        }
        public void RemoveHealthDisplays()
        {
            foreach(var display in healthDisplays)
            {
                // Displays destroy themselves when their unit dies, and Unity's null check reports
                // destroyed objects as null, so those entries are skipped.
                if(display != null)
                {
                    Destroy(display.gameObject);
                }
            }
            healthDisplays.Clear();
        }

        private void UpdateHealth(int currHealth, int maxHealth)
        {
            healthText.text = "Health: " + currHealth;
            // The float cast matters: 7 of 10 gives 0.7, where integer division would give 0.
            healthProgress.value = (float)currHealth/maxHealth;
        }
        private void UpdateExp(float currExp, float maxExp)
        {
            expProgress.value = currExp/maxExp;
        }

        private void UpdateLevel(int level)
        {
            // Levels are zero-based internally, so level 0 is shown as "Level: 1".
            levelText.text = "Level: " + (level+1);
        }

        public void UpdateTime(float secsCurrent, float timer)
        {
            // Up to 60 seconds shows two digits and above that three; formatting rounds, so 59.6
            // shows "60".
            if(secsCurrent <= 60.0f)
                timeCurrentText.text = secsCurrent.ToString("00");
            else
                timeCurrentText.text = secsCurrent.ToString("000");

            // The total time is split into minutes and seconds: 125 seconds shows "02:05".
            string minutesStat = Mathf.Floor(timer / 60).ToString("00");
            string secondsStat = Mathf.Floor(timer % 60).ToString("00");
            timeTotalText.text = string.Format("{0}:{1}", minutesStat, secondsStat);
        }
        public void UpdateStatus(GameState status)
        {
            var info = roundInfos.Find(x => x.state == status);
            // The status text is set before the lookup, so it updates even when no colour entry
            // exists; in that case the previous colour remains.
            gameStatusText.text = status.ToString();
            if(info == null)
            {
                Debug.LogError("Can not find round info: " + status.ToString());
                return;
            }
            gameStatusText.color = info.color;
        }
        public void UpdateRoundNum(int value)
        {
            roundNumText.text = "Round " + value;
        }
        public void UpdateGold(int value)
        {
            goldText.text = value.ToString();
        }
        public void  UpdateChess(int value, int maxValue)
        {
            chessCountgoldText.text = string.Format("{0}/{1}", value, maxValue);
            // The count turns red when it exceeds the limit, for example 6/5.
            chessCountgoldText.color = value <= maxValue ? Color.white : Color.red;
        }

        public void OnRoll()
        {
            OnTryRoll();
        }
       


        public void ShowRoll(List<ShopItemInfo> rollResult)
        {
            for(int i=0;i<rollResult.Count;i++)
            {
                // Rolled items whose rarity has no colour entry keep whatever colour they already
                // had.
                var info = unitInfos.Find(x => x.rarity == rollResult[i].def.unitRarity);
                if(info == null)
                    continue;
                rollResult[i].color = info.color;
            }
            shop.gameObject.SetActive(true);
            shop.ShowUnits(rollResult);
           
        }

        /// <summary>
        /// The slot index is stored before the event is raised, so a handler that confirms the
        /// purchase can call HideLastUnit to hide the matching slot.
        /// </summary>
        public void BuyUnit(UnitDef def, int index)
        {
            lastUnitIntex = index;
            OnBuyUnit(def);
        }
        public void HideLastUnit()
        {
            if(lastUnitIntex >= 0)
                shop.HideUnit(lastUnitIntex);
        }

        private void Awake()
        {
            instance = this;
        }

        private void Start()
        {
            // The pause button starts hidden; ShowStartButton(false) makes it visible when the
            // start button goes away.
            pauseButton.SetActive(false);
        }
    }


}
