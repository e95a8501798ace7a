/*
 * Runs one auto-chess session as a timed state machine. Update advances currentTime, and when the
 * current state's duration elapses UpdateState moves Prepare to Ready to Round to EndRound and
 * back to Prepare, while Lose freezes the loop. In the setup states, handlers subscribed in Awake
 * let the player buy, sell, reroll the shop, buy experience and move units between bench slots and
 * the field, and moving a unit onto the field can merge identical units. GenerateEnemies fills the
 * enemy side before combat, StartRound benches surplus units and assigns targets, and OnUnitDie
 * ends the round when either side is wiped out. EndRound pays gold and experience, recomputes
 * level and, on a loss, subtracts health.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AutoChess
{
    public class Game : MonoBehaviour
    {
        #region Game static properties

        /// <summary>
        /// Seconds each timed state lasts before UpdateState fires. Lose has no entry, so Update
        /// must return before looking it up in that state. The first Prepare (round 0) is
        /// overridden to 240 seconds in Update.
        /// </summary>
        private static Dictionary<GameState, float> stateTimes = new Dictionary<GameState, float>()
        {
            { GameState.Prepare, 20 },
            { GameState.Ready, 3 },
            { GameState.Round, 60 },
            { GameState.EndRound, 5 }
        };

        /// <summary>
        /// Gold paid by EndRound, indexed by the round number before it is incremented. Rounds past
        /// the end of the list reuse the last entry, so every round from the fourth on pays 2,
        /// except each tenth round, which EndRound overrides to 5.
        /// </summary>
        private static List<int> goldForRound = new List<int>()
    {
        1, 2, 2, 2,
    };

        /// <summary>
        /// Cumulative experience thresholds indexed by level: the level is the highest index whose
        /// threshold exp has reached, so 100 exp gives level 2 (80 &lt;= 100 &lt; 150). The last
        /// index is the highest level, and GetMaxChessCount allows level + 1 units on the field.
        /// </summary>
        private static List<float> levelByExp = new List<float>()
    {
        // level 1
        0, // level 2
        30,

        // level 3
        80,

        // level 4
        150,

        // level 5
        400,

        // level 6
        600,

        // level 7
        800,

        // level 8
        1000,

        // level 9
        2000,

        // level 10
        3000
    };

        #endregion Game static properties

        #region Game global variables

        /// <summary>
        /// Granted by every EndRound, whatever the result, so each round passed moves the player 50
        /// exp up the levelByExp thresholds.
        /// </summary>
        private const float expForRound = 50;
        private const int maxHealth = 100;
        /// <summary>
        /// OnClickCell ignores cells whose Y is at or above this, so the player can only place
        /// units in rows below it.
        /// </summary>
        private const int fieldMaxY = 4;
        /// <summary>
        /// Shop economy: a reroll costs 2 gold and fills 3 offer slots, and buying experience costs
        /// 5 gold for 50 exp.
        /// </summary>
        private const int rollPrice = 2;
        private const int rollSlotsCount = 3;
        private const int buyExpCost = 5;
        private const float expForBuy = 50;
        /// <summary>
        /// Chance per enemy death of spawning an artefact pickup where the enemy died; 0.02 is
        /// about one drop in fifty deaths.
        /// </summary>
        private const float dropProbability = 0.02f;

        #endregion Game global variables

        #region Game editor settings

        /// <summary>
        /// Unit definitions and per-rarity prices. Prices are looked up with Find by rarity, so
        /// every rarity a unit uses needs a price entry for reading .price to succeed.
        /// </summary>
        [SerializeField]
        private Model.UnitsInfo unitsInfo;

        /// <summary>
        /// Definition given to every enemy that GenerateEnemies creates while the player level is 1
        /// or below, unless a rare or legendary pick is made first.
        /// </summary>
        [SerializeField]
        private Model.UnitDef kripInfo;

        [SerializeField]
        private Field field;

        [SerializeField]
        private GameObject selectionPrefab;

        [SerializeField]
        private GameObject artefactPrefab;

        #endregion Game editor settings

        #region Game data properties

        /// <summary>
        /// Every unit the player owns, on bench slots and on the field alike; IsOnField tells them
        /// apart.
        /// </summary>
        private List<UnitBase> playerUnits = new List<UnitBase>();

        /// <summary>
        /// Living enemies of the current round. OnUnitDie removes each one as it dies, so an empty
        /// list means the player has won.
        /// </summary>
        private List<UnitBase> enemyUnits = new List<UnitBase>();

        private int gold = 1; // start amount of gold
        private int health = maxHealth;

        /// <summary>
        /// A null selectedUnit means the player hero is shown in the bottom panel. selection is the
        /// marker object that follows the selected unit.
        /// </summary>
        private UnitBase selectedUnit;
        private GameObject selection;
        private const float selectionOffset = 0.1f;

        #endregion Game data properties

        #region Round data

        /// <summary>
        /// currentTime is reset on each state change and measures time spent in the current state.
        /// timer is reset only by Restart and accumulates the session's total time.
        /// </summary>
        private GameState currentState;
        private float currentTime;
        private float timer;
        private int round;
        private int level;
        private float exp;

        #endregion Round data

        /// <summary>
        /// Taken from the same GameObject in Awake. It supplies the hero's artefacts for the bottom
        /// panel and adds new ones when a pickup is clicked.
        /// </summary>
        private ArtefactManager artefactManager;

        /// <summary>
        /// Resets the economy and round counters, creates a fresh selection marker, initialises the
        /// field and pushes every value to the UI. It then rolls a free first shop.
        /// </summary>
        public void Restart()
        {
            selection = Instantiate(selectionPrefab);
            field.Init();
            currentState = GameState.Prepare;
            currentTime = 0;
            health = maxHealth;
            timer = 0;
            gold = 1;
            round = 0;
            level = 0;

            UI.GameUI.instance.UpdateChess(GetActiveChessCount(), GetMaxChessCount());
            UI.GameUI.instance.UpdateBottomPanel(GetUnitInfo());
            UI.GameUI.instance.UpdateGold(gold);
            UI.GameUI.instance.UpdateRoundNum(round + 1);

            UI.GameUI.instance.ShowStartButton(true);
            Roll();
        }

        #region Game routine

        /// <summary>
        /// Accepts a purchase only in Prepare. Every check runs before any gold is spent, so a
        /// rejected purchase costs nothing. The new unit starts at level 0 on the first empty bench
        /// slot and becomes selected so its stats appear.
        /// </summary>
        private void OnBuyUnit(Model.UnitDef unitDef)
        {
            if (currentState != GameState.Prepare)
            {
                return;
            }

            // The ownership cap is the field capacity (level + 1) plus the value returned by
            // field.GetWight(). For example, at level 1 with GetWight() returning 5, the player
            // can own at most 7 units.
            if (playerUnits.Count >= GetMaxChessCount() + field.GetWight())
            {
                return;
            }

            int price = unitsInfo.prices.Find(x => x.unitRarity == unitDef.unitRarity).price;

            if (price > gold)
            {
                return;
            }

            List<Cell> emptySlots = field.GetEmptySlots();
            if (emptySlots.Count == 0)
            {
                return;
            }

            gold -= price;
            UI.GameUI.instance.UpdateGold(gold);
            UI.GameUI.instance.UpdateChess(GetActiveChessCount(), GetMaxChessCount());
            UI.GameUI.instance.HideLastUnit();

            UnitBase unit = CreateUnit(unitDef, 0);
            unit.PutToCell(emptySlots[0]);
            playerUnits.Add(unit);

            // The hint is cleared only when the first unit is bought.
            if (playerUnits.Count == 1)
            {
                UI.GameUI.instance.ShowHint(string.Empty);
            }

            SelectUnit(unit);
        }

        /// <summary>
        /// With a unit selected, reports that unit's definition stats at its level, clamping the
        /// level to the last row of paramsPerLevel; its health is always shown as full. Without a
        /// selection, reports the player's health, level, artefacts and progress within the current
        /// level.
        /// </summary>
        private UI.BottomPanelInfo GetUnitInfo()
        {
            UI.BottomPanelInfo info = new UI.BottomPanelInfo();

            if (selectedUnit != null)
            {
                info.name = selectedUnit.GetDef().unitId;
                info.def = selectedUnit.GetDef();
                info.level = selectedUnit.GetLevel();
                int pLevel = Mathf.Min(info.level, info.def.paramsPerLevel.Count - 1);
                info.maxHealth = selectedUnit.GetDef().paramsPerLevel[pLevel].health;
                info.health = info.maxHealth;
                info.damage = selectedUnit.GetDef().paramsPerLevel[pLevel].damage;
                info.descr = Model.UnitDef.GetUnitDescr(info.def);
            }
            else
            {
                info.name = "Player";
                info.level = level;
                info.health = health;
                info.maxHealth = maxHealth;
                info.artefacts = artefactManager.GetHeroArtifacts();

                // At the last level there is no next threshold to read, so progress is shown as
                // full (1 of 1). Otherwise, for example, level 2 with 100 exp shows 20 of 70 (100
                // - 80 and 150 - 80).
                if (level >= levelByExp.Count - 1)
                {
                    info.currExp = 1;
                    info.maxExp = 1;
                }
                else
                {
                    info.currExp = exp - levelByExp[level];
                    info.maxExp = levelByExp[level + 1] - levelByExp[level];
                }
            }

            return info;
        }

        /// <summary>
        /// The prefab index is clamped, so a level past the last prefab reuses the last one, but
        /// Init still receives the unclamped level.
        /// </summary>
        private UnitBase CreateUnit(Model.UnitDef def, int level, bool isEnemy = false)
        {
            int index = Mathf.Min(level, def.prefabsPerLevel.Count - 1);
            GameObject unitGO = Instantiate(def.prefabsPerLevel[index]);
            UnitBase unit = unitGO.GetComponent<UnitBase>();
            unit.Init(def, level, field, isEnemy);
            return unit;
        }

        /// <summary>
        /// Paid reroll, allowed only in Prepare. Restart and the EndRound-to-Prepare transition
        /// call Roll directly, without charging.
        /// </summary>
        private void OnTryRoll()
        {
            if (currentState != GameState.Prepare)
            {
                return;
            }
            if (rollPrice > gold)
            {
                return;
            }

            gold -= rollPrice;
            UI.GameUI.instance.UpdateGold(gold);

            Roll();
        }

        /// <summary>
        /// Each of the three slots is drawn independently. It is rare with a 30% chance once level
        /// exceeds 2. Failing that, it is legendary once level exceeds 5, with a chance rising
        /// linearly from 1% at round 0 to 33% from round 50 on (round 25 gives 17%). Otherwise it
        /// is normal. The fallback indexes the normal list, so that list must not be empty.
        /// </summary>
        public void Roll()
        {
            // determine new units
            List<UI.ShopItemInfo> shopItems = new List<UI.ShopItemInfo>();
            List<Model.UnitDef> normalUnits = unitsInfo.units.FindAll(x => x.unitRarity == Model.UnitRarity.Normal);
            List<Model.UnitDef> rareUnits = unitsInfo.units.FindAll(x => x.unitRarity == Model.UnitRarity.Rare);
            List<Model.UnitDef> legendaryUnits = unitsInfo.units.FindAll(x => x.unitRarity == Model.UnitRarity.Legendary);
            for (int i = 0; i < rollSlotsCount; i++)
            {
                Model.UnitDef newDef;

                if (level > 2 && Random.value < 0.3f && rareUnits.Count > 0)
                {
                    newDef = rareUnits[Random.Range(0, rareUnits.Count)];
                }
                else if (level > 5 && Random.value < Mathf.Lerp(0.01f, 0.33f, Mathf.Clamp01(round / 50f)) && legendaryUnits.Count > 0)
                {
                    newDef = legendaryUnits[Random.Range(0, legendaryUnits.Count)];
                }
                else
                {
                    newDef = normalUnits[Random.Range(0, normalUnits.Count)];
                }

                shopItems.Add(new UI.ShopItemInfo
                {
                    def = newDef,
                    price = unitsInfo.prices.Find(x => x.unitRarity == newDef.unitRarity).price
                });
            }

            UI.GameUI.instance.ShowRoll(shopItems);
        }

        /// <summary>
        /// Starting early skips the Ready countdown: enemies are generated and combat begins in the
        /// same call. It is allowed only in Prepare.
        /// </summary>
        public void OnStart()
        {
            if (currentState != GameState.Prepare)
            {
                return;
            }

            currentState = GameState.Round;
            currentTime = 0;

            UI.GameUI.instance.ShowStartButton(false);
            UI.GameUI.instance.UpdateStatus(currentState);

            GenerateEnemies();
            StartRound();
        }

        /// <summary>
        /// Field capacity grows with level: level 0 allows one unit on the field and level 9 allows
        /// ten.
        /// </summary>
        private int GetMaxChessCount()
        {
            return level + 1;
        }

        private int GetActiveChessCount()
        {
            return playerUnits.FindAll(x => x.IsOnField()).Count;
        }

        /// <summary>
        /// The refund is numberToLevelUp raised to the unit's level, times the rarity price, which
        /// matches the number of base units merged into it. For example, numberToLevelUp 3 at level
        /// 2 with price 1 returns 9 gold. Unselect runs before Destroy so the marker, parented to
        /// the unit, is moved back to Game instead of being destroyed with it.
        /// </summary>
        private void OnSellUnit()
        {
            if (selectedUnit == null)
            {
                return;
            }
            Model.UnitDef def = selectedUnit.GetDef();
            int price = (int)Mathf.Pow(def.numberToLevelUp, selectedUnit.GetLevel());
            gold += price * unitsInfo.prices.Find(x => x.unitRarity == def.unitRarity).price;
            UnitBase unit = selectedUnit;
            Unselect();
            field.ReleaseCell(unit.GetCell());
            playerUnits.Remove(unit);
            Destroy(unit.gameObject);

            UI.GameUI.instance.UpdateChess(GetActiveChessCount(), GetMaxChessCount());
            UI.GameUI.instance.UpdateGold(gold);
            UI.GameUI.instance.UpdateBottomPanel(GetUnitInfo());
        }

        #region Unity events

        /// <summary>
        /// Subscribes to static events of other types. OnDestroy removes each subscription, since
        /// static events would otherwise keep calling into a destroyed Game. timeScale is set back
        /// to 1 when the scene loads.
        /// </summary>
        private void Awake()
        {
            artefactManager = GetComponent<ArtefactManager>();
            Time.timeScale = 1;
            Cell.OnClick += OnClickCell;
            UnitBase.OnDie += OnUnitDie;

            Hero.OnClick += OnHeroClick;
            Artefact.OnClick += OnArtefactClick;

            UI.GameUI.OnBuyUnit += OnBuyUnit;
            UI.GameUI.OnTryRoll += OnTryRoll;
            UI.GameUI.OnStartImmidiatly += OnStart;
            UI.GameUI.OnAddExperience += OnAddExp;
            UI.GameUI.OnSell += OnSellUnit;
        }

        private void Start()
        {
            Restart();
        }

        /// <summary>
        /// Lose halts all timing and transitions. The UI receives the time left in the current
        /// state and the total session time.
        /// </summary>
        private void Update()
        {
            if (currentState == GameState.Lose)
            {
                return;
            }
            currentTime += Time.deltaTime;
            timer += Time.deltaTime;
            float stateTime = stateTimes[currentState];
            if (round == 0 && currentState == GameState.Prepare)
            {
                stateTime = 240;
            }
            if (currentTime >= stateTime)
            {
                UpdateState();
            }
            UI.GameUI.instance.UpdateTime(stateTime - currentTime, timer);
        }

        private void OnDestroy()
        {
            Cell.OnClick -= OnClickCell;
            UnitBase.OnDie -= OnUnitDie;

            UI.GameUI.OnBuyUnit -= OnBuyUnit;
            UI.GameUI.OnTryRoll -= OnTryRoll;
            UI.GameUI.OnStartImmidiatly -= OnStart;
            UI.GameUI.OnAddExperience -= OnAddExp;
            UI.GameUI.OnSell -= OnSellUnit;

            Hero.OnClick -= OnHeroClick;
            Artefact.OnClick -= OnArtefactClick;
        }

        private void OnHeroClick()
        {
            Unselect();
        }

        private void OnArtefactClick()
        {
            artefactManager.AddRandomArtifactToHero();
            UI.GameUI.instance.UpdateBottomPanel(GetUnitInfo());
        }

        /// <summary>
        /// Refused when gold is short or the level is already the last index. It is not restricted
        /// to any game state. Example: 70 exp plus 50 gives 120, which scans to level 2.
        /// </summary>
        private void OnAddExp()
        {
            if (gold < buyExpCost)
            {
                return;
            }

            if (level + 1 >= levelByExp.Count)
            {
                return;
            }

            gold -= buyExpCost;
            exp += expForBuy;

            // The thresholds rise with index, so the last one reached is the highest level; the
            // same scan appears in EndRound.
            for (int i = 0; i < levelByExp.Count; i++)
            {
                if (exp >= levelByExp[i])
                {
                    level = i;
                }
            }

            UI.GameUI.instance.UpdateChess(GetActiveChessCount(), GetMaxChessCount());
            UI.GameUI.instance.UpdateGold(gold);
            UI.GameUI.instance.UpdateBottomPanel(GetUnitInfo());
        }

        #endregion Unity events

        /// <summary>
        /// Runs when the current state's time is up. Leaving Prepare spawns enemies so they stand
        /// during the Ready countdown. Leaving EndRound removes the enemies, resurrects player
        /// units and rerolls the shop for free. currentTime is reset after every transition.
        /// </summary>
        private void UpdateState()
        {
            if (currentState == GameState.Prepare)
            {
                UI.GameUI.instance.ShowStartButton(false);
                currentState = GameState.Ready;
                GenerateEnemies();
            }
            else if (currentState == GameState.Ready)
            {
                currentState = GameState.Round;
                StartRound();
            }
            else if (currentState == GameState.Round)
            {
                // Timing out counts as a draw: gold and experience are still paid, no health is
                // lost and no side gets SetVictory. EndRound sets the EndRound state itself.
                EndRound(EndRoundResult.Draw);
            }
            else if (currentState == GameState.EndRound)
            {
                UI.GameUI.instance.ShowStartButton(true);
                currentState = GameState.Prepare;
                UI.GameUI.instance.RemoveHealthDisplays();
                DeleteEnimies();
                foreach (UnitBase unit in playerUnits)
                {
                    unit.Ressurect();
                }
                Roll();
            }
            currentTime = 0;

            UI.GameUI.instance.UpdateStatus(currentState);
            UI.GameUI.instance.UpdateChess(GetActiveChessCount(), GetMaxChessCount());
        }

        /// <summary>
        /// The selection is cleared, and every unit records its starting cell before any unit is
        /// benched. Surplus units beyond level + 1 return to bench slots, combat targets are
        /// assigned and the shop is hidden.
        /// </summary>
        private void StartRound()
        {
            Unselect();

            foreach (UnitBase unit in playerUnits)
            {
                unit.SaveInitialCell();
            }

            // Example: at level 1 the cap is 2, so three units on the field means one moves back
            // to the bench.
            int moveToBenchCount = GetActiveChessCount() - GetMaxChessCount();
            if (moveToBenchCount > 0)
            {
                for (int i = 0; i < moveToBenchCount; i++)
                {
                    // The most recently added on-field unit is benched first. The search is
                    // repeated on each pass so a unit already benched is not picked again. If no
                    // slot is free, that unit stays on the field.
                    UnitBase unit = playerUnits.FindLast(x => x.IsOnField());
                    List<Cell> emptySlots = field.GetEmptySlots();
                    if (unit != null && emptySlots.Count > 0)
                    {
                        unit.MoveTo(emptySlots[0]);
                    }
                }

                UI.GameUI.instance.UpdateChess(GetActiveChessCount(), GetMaxChessCount());
            }

            List<UnitBase> units = playerUnits.FindAll(x => x.IsOnField());
            units.AddRange(enemyUnits);
            UI.GameUI.instance.CreateHealthDisplays(units);

            UpdateUnitTargets();

            UI.GameUI.instance.ShowShop(false);

            // With nothing on the field the round is lost at once, and health drops by the full
            // enemy count.
            if (!playerUnits.Exists(x => x.IsOnField()))
            {
                EndRound(EndRoundResult.Lose);
            }
        }

        /// <summary>
        /// Pays experience and gold, increments round, recomputes level from the new exp, and only
        /// then applies the result. Level can therefore rise even on a loss.
        /// </summary>
        private void EndRound(EndRoundResult result)
        {
            currentState = GameState.EndRound;
            currentTime = 0;
            exp += expForRound;

            // Uses the round index before the increment: round 0 pays 1, rounds 1 to 3 pay 2,
            // later rounds pay the last entry, and round 9 (the tenth) is overridden to 5.
            int goldForCurrentRound = round >= goldForRound.Count ? goldForRound[goldForRound.Count - 1] : goldForRound[round];

            if ((round + 1) % 10 == 0)
            {
                goldForCurrentRound = 5;
            }

            gold += goldForCurrentRound;

            round++;

            for (int i = 0; i < levelByExp.Count; i++)
            {
                if (exp >= levelByExp[i])
                {
                    level = i;
                }
            }

            if (result == EndRoundResult.Lose)
            {
                // Damage equals the number of enemies still alive, so 4 survivors cost 4 health.
                // Reaching zero clamps health and sets Lose, which stops Update.
                health -= enemyUnits.Count;
                if (health <= 0)
                {
                    health = 0;
                    currentState = GameState.Lose;
                    UI.GameUI.instance.ShowGameOver();
                }
                foreach (UnitBase unit in enemyUnits)
                {
                    unit.SetVictory();
                }
            }
            else if (result == EndRoundResult.Win)
            {
                foreach (UnitBase unit in playerUnits)
                {
                    unit.SetVictory();
                }
            }

            UI.GameUI.instance.UpdateChess(GetActiveChessCount(), GetMaxChessCount());
            UI.GameUI.instance.UpdateGold(gold);
            UI.GameUI.instance.UpdateRoundNum(round + 1);
            UI.GameUI.instance.UpdateBottomPanel(GetUnitInfo());
            UI.GameUI.instance.UpdateStatus(currentState);
        }

        /// <summary>
        /// Frees each enemy's cell before destroying it, then empties the list. Enemies that
        /// already died were removed by OnUnitDie and are not touched here.
        /// </summary>
        private void DeleteEnimies()
        {
            for (int i = 0; i < enemyUnits.Count; i++)
            {
                field.ReleaseCell(enemyUnits[i].GetCell());
                Destroy(enemyUnits[i].gameObject);
            }
            enemyUnits.Clear();
        }

        /// <summary>
        /// Clears any previous enemies, then spawns level + 1 enemies, the same count the player
        /// may field, on random cells from GetRandomEmptySlot(true). Enemy levels mirror the
        /// player's merged units: one enemy per player level-2 unit takes the higher-level path,
        /// then one per level-1 unit, and the rest stay level 0. Definitions grow rarer with player
        /// level and, from round 80, with higher chances.
        /// </summary>
        private void GenerateEnemies()
        {
            DeleteEnimies();

            List<Model.UnitDef> normalUnits = unitsInfo.units.FindAll(x => x.unitRarity == Model.UnitRarity.Normal);
            List<Model.UnitDef> rareUnits = unitsInfo.units.FindAll(x => x.unitRarity == Model.UnitRarity.Rare);
            List<Model.UnitDef> legendaryUnits = unitsInfo.units.FindAll(x => x.unitRarity == Model.UnitRarity.Legendary);
            // These counts include bench units as well as units on the field. From round 60, one
            // extra enemy takes the level-2 path.
            int minLevel1Count = playerUnits.Count(x => x.GetLevel() == 1);
            int minLevel2Count = playerUnits.Count(x => x.GetLevel() == 2);

            if (round >= 60)
            {
                minLevel2Count++;
            }

            for (int i = 0; i < GetMaxChessCount(); i++)
            {
                Cell cell = field.GetRandomEmptySlot(true);

                // If the cells run out, the error is logged and generation stops, leaving the
                // enemies already placed.
                if (cell == null)
                {
                    Debug.LogError("Can not find empty cell!");
                    return;
                }

                Model.UnitDef info;

                int unitLvl = 0;
                if (minLevel2Count > 0)
                {
                    if (round < 30)
                    {
                        unitLvl = Random.value > 0.5f ? 1 : 2;
                    }
                    else if (round < 70)
                    {
                        unitLvl = Random.value > 0.2f ? 1 : 2;
                    }
                    else
                    {
                        unitLvl = 2;
                    }

                    // From round 80 this counter stops decreasing, so once it is positive every
                    // enemy takes this path and is level 2.
                    if (round < 80)
                    {
                        minLevel2Count--;
                    }
                }
                else if (minLevel1Count > 0)
                {
                    if (round >= 70)
                    {
                        unitLvl = Random.value > 0.5f ? 1 : 2;
                    }
                    else if (round > 20)
                    {
                        unitLvl = 1;
                    }
                    else
                    {
                        unitLvl = Random.value > 0.5f ? 0 : 1;
                    }

                    // From round 25 this counter is no longer consumed, so every enemy not already
                    // taking the level-2 path gets at least level 1 while the player owns a
                    // level-1 unit.
                    if (round < 25)
                    {
                        minLevel1Count--;
                    }
                }

                float rareChance = 0.3f;
                float legendaryChance = 0.1f;

                if (round >= 80)
                {
                    rareChance = 0.6f;
                    legendaryChance = 0.5f;
                }

                // The rare pick is tried first once level exceeds 2, and the legendary pick only
                // above level 7. Enemies at player level 0 or 1 that skip those picks are always
                // kripInfo.
                if (level > 2 && Random.value < rareChance && rareUnits.Count > 0)
                {
                    info = rareUnits[Random.Range(0, rareUnits.Count)];
                }
                else if (level > 7 && Random.value < legendaryChance && legendaryUnits.Count > 0)
                {
                    info = legendaryUnits[Random.Range(0, legendaryUnits.Count)];
                }
                else if (level <= 1)
                {
                    info = kripInfo;
                }
                else
                {
                    info = normalUnits[Random.Range(0, normalUnits.Count)];
                }

                UnitBase unit = CreateUnit(info, unitLvl, true);
                enemyUnits.Add(unit);
                unit.PutToCell(cell);
            }
        }

        /// <summary>
        /// Each living enemy targets only living on-field player units, and vice versa, so bench
        /// units neither attack nor are attacked. This runs at round start and after each death, so
        /// targets are chosen again from the living units.
        /// </summary>
        private void UpdateUnitTargets()
        {
            List<UnitBase> player = playerUnits.FindAll(x => x.IsDead() == false && x.IsOnField());
            foreach (UnitBase unit in enemyUnits)
            {
                if (unit.IsDead() == false)
                {
                    unit.SelectTarget(player);
                }
            }

            List<UnitBase> enemy = enemyUnits.FindAll(x => x.IsDead() == false);
            foreach (UnitBase unit in playerUnits)
            {
                if (unit.IsDead() == false && unit.IsOnField())
                {
                    unit.SelectTarget(enemy);
                }
            }
        }

        /// <summary>
        /// An enemy death may drop an artefact, and the last enemy to fall ends the round as a win.
        /// Any remaining death outside Round is only logged. Once no living on-field player unit
        /// remains, the round is lost; otherwise everyone retargets.
        /// </summary>
        private void OnUnitDie(UnitBase unit)
        {
            if (unit.IsEnemy())
            {
                if (Random.value < dropProbability)
                {
                    GameObject artefactGO = Instantiate(artefactPrefab);
                    artefactGO.transform.position = unit.transform.position;
                }

                enemyUnits.Remove(unit);

                if (enemyUnits.Count == 0)
                {
                    EndRound(EndRoundResult.Win);
                    return;
                }
            }

            if (currentState != GameState.Round)
            {
                Debug.LogWarning("Unit can not die in not round state!");
                return;
            }

            if (playerUnits.Count(x => x.IsDead() == false && x.IsOnField()) == 0)
            {
                EndRound(EndRoundResult.Lose);
                return;
            }

            UpdateUnitTargets();
        }

        /// <summary>
        /// Input is accepted only in Prepare and Ready. Clicking an occupied cell selects its unit.
        /// Clicking an empty cell moves the selected unit there, and only a move onto a non-slot
        /// field cell hides the hint and tries a merge.
        /// </summary>
        private void OnClickCell(Cell cell)
        {
            if (currentState == GameState.Round || currentState == GameState.EndRound)
            {
                return;
            }

            if (cell.GetY() >= fieldMaxY)
            {
                return;
            }

            if (field.IsCellOccuped(cell))
            {
                UnitBase unit = field.GetUnitByCell(cell);
                SelectUnit(unit);
                return;
            }
            if (selectedUnit != null && selectedUnit.GetCell() != cell)
            {
                selectedUnit.MoveTo(cell);

                if (!field.IsSlot(cell))
                {
                    UI.GameUI.instance.HideHint();
                    CheckLevelUp(selectedUnit);
                }
                UI.GameUI.instance.UpdateChess(GetActiveChessCount(), GetMaxChessCount());
            }
        }

        /// <summary>
        /// The marker is reparented to Game and hidden so it survives the unit being destroyed. It
        /// is recreated if it was lost anyway.
        /// </summary>
        private void Unselect()
        {
            selectedUnit = null;

            if (selection == null)
            {
                Debug.LogWarning("Can not find selected unit!");
                selection = Instantiate(selectionPrefab);
            }
            selection.transform.SetParent(transform);
            selection.SetActive(false);
            UI.GameUI.instance.UpdateBottomPanel(GetUnitInfo());
        }

        /// <summary>
        /// The marker sits slightly above the unit and is parented to it so it follows the unit's
        /// movement.
        /// </summary>
        private void SelectUnit(UnitBase unit)
        {
            selectedUnit = unit;

            if (selection == null)
            {
                Debug.LogWarning("Can not find selected unit!");
                selection = Instantiate(selectionPrefab);
            }
            selection.SetActive(true);
            selection.transform.position = unit.transform.position + Vector3.up * selectionOffset;
            selection.transform.SetParent(unit.transform);
            UI.GameUI.instance.UpdateBottomPanel(GetUnitInfo());
        }

        /// <summary>
        /// Units at level 2 never merge, so 2 is the highest level. The count covers only same-id,
        /// same-level player units on the field. When it reaches numberToLevelUp, every matching
        /// unit is consumed into one unit a level higher. The recursive call lets a new level-1
        /// unit merge straight into level 2 when enough level-1 units are on the field.
        /// </summary>
        private void CheckLevelUp(UnitBase unit)
        {
            if (unit.GetLevel() >= 2)
            {
                return;
            }

            List<UnitBase> unitSameLevel = playerUnits.FindAll(x => x.GetDef().unitId == unit.GetDef().unitId && x.IsOnField() && x.GetLevel() == unit.GetLevel());

            if (unitSameLevel.Count >= unit.GetDef().numberToLevelUp)
            {
                Unselect();
                UnitBase newUnit = CreateUnit(unit.GetDef(), unit.GetLevel() + 1);
                // The first match's cell is read before the cells are released, and the merged
                // unit is placed on it.
                Cell cell = unitSameLevel[0].GetCell();
                for (int i = 0; i < unitSameLevel.Count; i++)
                {
                    field.ReleaseCell(unitSameLevel[i].GetCell());
                    playerUnits.Remove(unitSameLevel[i]);
                    Destroy(unitSameLevel[i].gameObject);
                }
                playerUnits.Add(newUnit);
                newUnit.PutToCell(cell);
                SelectUnit(newUnit);
                CheckLevelUp(newUnit);
            }

            UI.GameUI.instance.UpdateChess(GetActiveChessCount(), GetMaxChessCount());
        }

        #endregion Game routine
    }
}
