/*
 * Plays the game through its scene as a player would. Each test starts a game with the Play
 * helpers, clicks objects by name, advances game time with EngineLoop.Frame or Run, and reads the
 * outcome from Text labels, units and scene objects. Run splits its seconds into frames of 0.02 s,
 * and each frame's time is multiplied by Time.timeScale, so timers stand still while the scale is
 * 0. A number passed to Start is a seed, used where a krip's cell or a drop must repeat.
 */
using System.Linq;
using AutoChess.Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static AutoChess.Tests.Play;

namespace AutoChess.Tests
{
    /// <summary>
    /// One test a job of the game, played through the scene as the player sees it.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void StartShowsANewGameWithAFreeRoll()
        {
            // With gold: null the game keeps its own starting gold, which reads 1. The shop's
            // three items are already filled without a roll being bought.
            Start(gold: null);

            Assert.Equal("Prepare", Text("Status"));
            Assert.Equal("Round 1", Text("Round"));
            Assert.Equal("1", Text("Gold"));
            Assert.Equal("0/1", Text("Chess"));
            Assert.All(new[] { 1, 2, 3 }, i => Assert.NotNull(Text("Item " + i + " Caption")));
            Assert.Equal("Player", Text("Name"));
            Assert.Equal("Level: 1", Text("Level"));
            Assert.Equal("Health: 100", Text("Health"));
            Assert.NotNull(Find("ExpBar"));
            Assert.NotNull(Find("Start"));
            // The Pause button exists only once a round has started; the pause test finds it after
            // Start.
            Assert.Null(Find("Pause"));
        }

        [Fact]
        public void TutorialShowsOnlyOnTheFirstStartEver()
        {
            Start(tutorShown: false);
            // The tutorial holds timeScale at 0, so Frame adds no game time while it is open, and
            // the top panel is not yet built.
            Assert.Equal(0, Time.timeScale);
            Assert.NotNull(Text("Page 1"));
            Assert.Null(Find("TopPanel"));

            Click("Next");
            Assert.Null(Text("Page 1"));
            Assert.NotNull(Text("Page 2"));
            Click("Next");
            Assert.Null(Find("TutorPanel"));
            Assert.Equal(1, Time.timeScale);
            Assert.NotNull(Find("TopPanel"));
            Assert.NotNull(Find("ShopPanel"));

            // The next start reads the same file.
            SceneManager.LoadScene(GameScene.Name);
            // Outside a frame the scene load happens at once, but Start messages are sent only by
            // Frame, so one frame runs before the checks.
            EngineLoop.Frame();
            Assert.Null(Find("TutorPanel"));
            Assert.Equal(1, Time.timeScale);
        }

        [Fact]
        public void RollCostsTwoGoldOnlyInPrepareAndColoursByRarity()
        {
            Start();
            for (int i = 0; i < 3; i++)
            {
                // Three Exp clicks raise the level far enough for rare units to appear, as the
                // comment below the roll says.
                Click("Exp");
            }
            int gold = int.Parse(Text("Gold"));
            Click("Roll");
            Assert.Equal((gold - 2).ToString(), Text("Gold"));

            // From level 3 the shop offers rare units.
            Text rare = null;
            // The loop rolls until a Cannon caption shows and has no other bound; the very large
            // starting gold pays for the rolls.
            while (rare == null)
            {
                Click("Roll");
                rare = new[] { 1, 2, 3 }.Select(i => Find("Item " + i + " Caption").GetComponent<Text>()).FirstOrDefault(x => x.text == "Cannon");
            }
            Assert.Equal(new Color(0, 0.5f, 1), rare.color);

            Click("Start");
            gold = int.Parse(Text("Gold"));
            Click("Roll");
            // Once the round has started, a roll is refused and the gold stays the same.
            Assert.Equal(gold.ToString(), Text("Gold"));
        }

        [Fact]
        public void BuyingPaysAndPutsTheSelectedUnitOnTheFirstFreeSlot()
        {
            Start();
            UnitBase unit = Buy("Knight");

            Assert.Equal("Slot 0", unit.GetCell().name);
            Assert.Equal("Knight", Text("Name"));
            // The bought item leaves the shop, so two of the three items remain.
            Assert.Equal(2, new[] { 1, 2, 3 }.Count(i => Find("Item " + i) != null));
            Assert.Equal("Slot 1", Buy("Archer").GetCell().name);
        }

        [Fact]
        public void BuyingIsRefusedOutsidePrepareAndAtTheOwnedUnitCap()
        {
            Start();
            // Level 0 fields one unit; two fielded and seven benched make the cap of 1 + 8 with a
            // slot still free.
            Place("Knight", "Cell 0 0");
            Place("Archer", "Cell 1 0");
            for (int i = 0; i < 7; i++)
            {
                Buy("Golem");
            }
            Assert.Equal(9, Units().Count);
            string gold = Text("Gold");
            // The click goes to the first item still shown; the cap refuses it, so neither the
            // unit count nor the gold changes.
            Click("Item " + new[] { 1, 2, 3 }.First(i => Find("Item " + i) != null));
            Assert.Equal(9, Units().Count);
            Assert.Equal(gold, Text("Gold"));

            Start();
            Click("Start");
            Click("Shop");
            Click("Item 1");
            // During a round even a shown shop sells nothing, so no player unit exists.
            Assert.DoesNotContain(Units(), x => !x.IsEnemy());

            // The start's one gold buys one normal unit.
            Start(gold: null);
            Click("Item 1");
            // The second buy is refused because the single gold is spent.
            Click("Item 2");
            Assert.Single(Units());
            Assert.Equal("0", Text("Gold"));
        }

        [Fact]
        public void UnitsMoveOnlyOnThePlayersRowsAndBench()
        {
            Start();
            UnitBase unit = Buy("Knight");
            // Row 2 is one of the player's rows, and the fielded count becomes 1/1.
            Click("Cell 3 2");
            Assert.Equal("1/1", Text("Chess"));
            EngineLoop.Run(1);
            // The cell changes on the click, but the unit's position reaches the cell only over
            // the next frames, which is why one second runs first.
            Assert.True(Vector3.Distance(Find("Cell 3 2").transform.position, unit.transform.position) < 0.01f);

            // Row 5 is on the enemy half, so the click leaves the unit on Cell 3 2. Moving it to
            // the bench brings the count back to 0/1.
            Click("Cell 3 5");
            Assert.Equal("Cell 3 2", unit.GetCell().name);
            Click("Slot 4");
            Assert.Equal("Slot 4", unit.GetCell().name);
            Assert.Equal("0/1", Text("Chess"));
        }

        [Fact]
        public void ThreeCopiesOnTheBoardMergeOneLevelUp()
        {
            Start();
            string[] cells = { "Cell 0 0", "Cell 1 0", "Cell 2 0", "Cell 0 1", "Cell 1 1", "Cell 2 1", "Cell 0 2", "Cell 1 2", "Cell 2 2" };
            for (int i = 0; i < 3; i++)
            {
                Place("Knight", cells[i]);
            }
            // Three level-0 knights become one level-1 knight on the first cell, Cell 0 0. The
            // panel shows GetLevel plus one, so it reads "Level: 2".
            UnitBase merged = Assert.Single(Units());
            Assert.Equal(1, merged.GetLevel());
            Assert.Equal("Cell 0 0", merged.GetCell().name);
            Assert.Equal("Level: 2", Text("Level"));

            // Knights 4 to 6 and 7 to 9 make two more level-1 knights. Those two join the first
            // one, giving a single level-2 knight, again on Cell 0 0.
            for (int i = 3; i < 9; i++)
            {
                Place("Knight", cells[i]);
            }
            merged = Assert.Single(Units());
            Assert.Equal(2, merged.GetLevel());
            Assert.Equal("Cell 0 0", merged.GetCell().name);
        }

        [Fact]
        public void LevelsPastTheParameterTableUseItsLastEntry()
        {
            Start();
            // Removing entries 1 and 2 leaves only entry 0. The merged level-1 knight therefore
            // shows the same 40 health as a new knight.
            Place("Knight", "Cell 0 0").GetDef().paramsPerLevel.RemoveRange(1, 2);
            foreach (string cell in new[] { "Cell 1 0", "Cell 2 0" })
            {
                Place("Knight", cell);
            }
            Assert.Equal(1, Assert.Single(Units()).GetLevel());
            Assert.Equal("Health: 40", Text("Health"));

            Click("Start");
            // A whole round is then played with that knight, and the player ends it with full
            // health.
            EngineLoop.Run(15);
            Assert.Equal("EndRound", Text("Status"));
            Assert.Equal("Health: 100", Text("Health"));
        }

        [Fact]
        public void SellingRefundsTheCopiesMergedIntoTheUnit()
        {
            Start();
            foreach (string cell in new[] { "Cell 0 0", "Cell 1 0", "Cell 2 0" })
            {
                Place("Knight", cell);
            }
            int gold = int.Parse(Text("Gold"));
            // Sell acts on the merged knight, which is still selected after the merge. It refunds
            // 3 gold, one for each copy merged into it.
            Click("Sell");

            Assert.Equal((gold + 3).ToString(), Text("Gold"));
            Assert.Empty(Units());
            Assert.Equal("Player", Text("Name"));
        }

        [Fact]
        public void ExperienceRaisesTheLevelUntilTheLastOne()
        {
            Start();
            Click("Exp");
            Assert.Equal("9995", Text("Gold"));
            Assert.Equal("Level: 2", Text("Level"));
            // The count's limit follows the level: level 2 allows two fielded units.
            Assert.Equal("0/2", Text("Chess"));

            for (int i = 0; i < 60; i++)
            {
                Click("Exp");
            }
            Assert.Equal("Level: 10", Text("Level"));
            string gold = Text("Gold");
            // Level 10 is the last level, so a further Exp click costs no gold.
            Click("Exp");
            Assert.Equal(gold, Text("Gold"));
        }

        [Fact]
        public void RoundWonPaysAndPrepareReturnsWithTheUnitRevived()
        {
            Start();
            UnitBase knight = Place("Knight", "Cell 3 1");
            UnitBase golem = Place("Golem", "Cell 4 1");
            // Winning the round pays 1 gold, and the test expects that total at both checks.
            string paid = (int.Parse(Text("Gold")) + 1).ToString();
            Click("Start");
            UnitBase krip = Units().Single(x => x.IsEnemy());
            Assert.True(krip.transform.position.z >= 4);
            // One health display is shown for each unit in the fight: the knight and the krip. The
            // golem is benched, so it gets none.
            Assert.Equal(2, EngineLoop.SceneObjects().Count(x => x.name == "HealthDisplay(Clone)"));
            // Above the field limit the last unit sits the round out on the bench.
            Assert.True(golem.GetCell().IsSlot());
            Assert.Equal("1/1", Text("Chess"));

            EngineLoop.Run(15);
            Assert.Equal("EndRound", Text("Status"));
            Assert.Equal("Round 2", Text("Round"));
            Assert.Equal(paid, Text("Gold"));
            Assert.Equal("Health: 100", Text("Health"));
            // The krip has been destroyed. Object's == treats a destroyed object as null, which
            // Assert.Null, checking the bare reference, would not.
            Assert.True(krip == null);

            EngineLoop.Run(5);
            Assert.Equal("Prepare", Text("Status"));
            // In the next Prepare both units are back on the cells they held before the round,
            // including the benched golem.
            Assert.Equal("Cell 3 1", knight.GetCell().name);
            Assert.Equal("Cell 4 1", golem.GetCell().name);
            Assert.False(knight.IsDead());
            Assert.Null(Find("HealthDisplay(Clone)"));
            Assert.Equal(paid, Text("Gold"));
        }

        [Fact]
        public void UnitNextToItsTargetStrikesWithoutMoving()
        {
            // With this seed the krip comes on Cell 2 4.
            Start(6);
            UnitBase knight = Place("Knight", "Cell 0 0");
            // After 240 seconds the preparation has ended and the krip is on the board. The knight
            // is then moved next to it.
            EngineLoop.Run(240);
            UnitBase krip = Units().Single(x => x.IsEnemy());
            Assert.Equal("Cell 2 4", krip.GetCell().name);
            Click("Cell 0 0");
            Click("Cell 2 3");
            EngineLoop.Run(2.1f);

            Assert.Equal("Round", Text("Status"));
            Assert.Equal("Cell 2 3", knight.GetCell().name);
            // Two seconds into the fight neither unit has changed cell, so the adjacent knight
            // attacked in place.
            Assert.Equal("Cell 2 4", krip.GetCell().name);
        }

        [Fact]
        public void RoundLostCostsHealthPerLiveEnemyAndDrawCostsNothing()
        {
            Start();
            UnitBase archer = Place("Archer", "Cell 3 1");
            Click("Start");
            EngineLoop.Run(20);
            // One live krip costs one health when the round is lost. The archer survives, and it
            // stays active.
            Assert.Equal("Health: 99", Text("Health"));
            Assert.Equal("Round 2", Text("Round"));
            Assert.False(archer.IsDead());
            Assert.True(archer.gameObject.activeSelf);

            Click("Cell 3 1");
            Click("Sell");
            Place("Golem", "Cell 3 1");
            Click("Start");
            EngineLoop.Run(59);
            Assert.Equal("Round", Text("Status"));
            // The golem round lasts its full time: it is still Round at 59 s and EndRound by 60.1
            // s. Health stays 99, so the draw costs nothing.
            EngineLoop.Run(1.1f);
            Assert.Equal("EndRound", Text("Status"));
            Assert.Equal("Health: 99", Text("Health"));
        }

        [Fact]
        public void EachUnitKindShowsItsAttack()
        {
            Start();
            for (int i = 0; i < 3; i++)
            {
                Click("Exp");
            }
            UnitBase[] units = { Place("Knight", "Cell 2 3"), Place("Ghoul", "Cell 4 3"), Place("Archer", "Cell 2 0"), Place("Cannon", "Cell 4 0") };
            Click("Start");
            // Slots 0 to 2 stand for the particle effects of the knight, ghoul and archer; slots 3
            // and 4 stand for a projectile and an explosion. The loop stops when all five are seen
            // or after 1000 frames, which is 20 s.
            bool[] seen = new bool[5];
            for (int frame = 0; frame < 1000 && !seen.All(x => x); frame++)
            {
                EngineLoop.Frame();
                // The null check skips a unit that has been killed, since a destroyed object
                // compares equal to null.
                seen[0] |= units[0] != null && units[0].GetComponentInChildren<ParticleSystem>().isPlaying;
                seen[1] |= units[1] != null && units[1].GetComponentInChildren<ParticleSystem>().isPlaying;
                seen[2] |= units[2] != null && units[2].GetComponentInChildren<ParticleSystem>().isPlaying;
                seen[3] |= Find("Projectile(Clone)") != null;
                seen[4] |= Find("Explosion(Clone)") != null;
            }
            Assert.All(seen, Assert.True);
        }

        [Fact]
        public void StateTimersRunPrepareReadyRoundEndRound()
        {
            Start();
            EngineLoop.Run(239.3f);
            Assert.Equal("Prepare", Text("Status"));
            // At 239.3 s one second of preparation is left. One more second moves to Ready, which
            // shows 03 and brings in the krip.
            Assert.Equal("01", Text("Time"));
            Assert.Empty(Units());

            EngineLoop.Run(1);
            Assert.Equal("Ready", Text("Status"));
            Assert.Equal("03", Text("Time"));
            Assert.Single(Units());

            // With nothing fielded the round is lost as soon as it starts.
            EngineLoop.Run(3);
            Assert.Equal("EndRound", Text("Status"));
            Assert.Equal("Health: 99", Text("Health"));
            EngineLoop.Run(5);
            Assert.Equal("Prepare", Text("Status"));
            Assert.Equal("20", Text("Time"));
            // The total time matches the frames run: 239.3 + 1 + 3 + 5 = 248.3 s, shown as 04:08.
            // The second Prepare starts at 20 seconds.
            Assert.Equal("04:08", Text("TotalTime"));
            Assert.Empty(Units());
        }

        [Fact]
        public void GameOverStopsTheTimersAndRestartBeginsANewGame()
        {
            Start();
            for (int i = 0; i < 40; i++)
            {
                Click("Exp");
            }
            // The loop keeps starting rounds, which are lost, until health reaches 0 and the
            // game-over panel appears.
            while (Find("GameOverPanel") == null)
            {
                Click("Start");
                EngineLoop.Run(5.1f);
            }
            Assert.Equal("Health: 0", Text("Health"));
            Assert.Equal("Lose", Text("Status"));
            string time = Text("TotalTime");
            EngineLoop.Run(2);
            // After the loss the total time stays the same, even though two more seconds of frames
            // run.
            Assert.Equal(time, Text("TotalTime"));

            Click("Restart");
            // The restart reloads the scene. One frame sends its Start messages before the new
            // game's labels are read.
            EngineLoop.Frame();
            Assert.Null(Find("GameOverPanel"));
            Assert.Equal("Health: 100", Text("Health"));
            Assert.Equal("Round 1", Text("Round"));
            Assert.Equal("Level: 1", Text("Level"));
        }

        [Fact]
        public void BottomPanelShowsTheSelectedUnitOrThePlayer()
        {
            Start();
            Buy("Knight");
            Assert.Equal("Knight", Text("Name"));
            Assert.Equal("Health: 40", Text("Health"));
            Assert.Equal("DMG:10", Text("Damage"));
            Assert.Equal("Human Melee", Text("Description"));
            Assert.Equal("Human", Find("RaceIcon").GetComponent<Image>().sprite.name);
            Assert.Equal("Melee", Find("SpecIcon").GetComponent<Image>().sprite.name);
            // The experience bar shows only for the player; a selected unit shows race and spec
            // icons in its place.
            Assert.Null(Find("ExpBar"));

            // Clicking the hero puts the player back on the panel. The damage text empties and the
            // unit icons go away.
            Click("Hero");
            Assert.Equal("Player", Text("Name"));
            Assert.Equal(string.Empty, Text("Damage"));
            Assert.NotNull(Find("ExpBar"));
            Assert.Null(Find("RaceIcon"));
        }

        [Fact]
        public void DroppedArtefactGoesToTheHeroWhenClicked()
        {
            // With this seed the krip drops an artefact.
            Start(61);
            Place("Knight", "Cell 3 1");
            Click("Start");
            EngineLoop.Run(20);
            Assert.Null(Find("ArtefactIcon 1"));

            // Clicking the dropped artefact takes it off the board and fills the first icon slot.
            // The second slot stays absent.
            Click("Artefact(Clone)");
            Assert.Null(Find("Artefact(Clone)"));
            Assert.NotNull(Find("ArtefactIcon 1").GetComponent<Image>().sprite);
            Assert.Null(Find("ArtefactIcon 2"));
        }

        [Fact]
        public void PauseAndTheExitDialogStopTime()
        {
            Start();
            Place("Golem", "Cell 3 1");
            Click("Start");
            Click("Pause");
            Assert.Equal("RESUME", Text("PauseLabel"));
            string time = Text("TotalTime");
            EngineLoop.Run(3);
            // While paused the total time does not move; after resuming it does.
            Assert.Equal(time, Text("TotalTime"));
            Click("Pause");
            Assert.Equal("PAUSE", Text("PauseLabel"));
            EngineLoop.Run(3);
            Assert.NotEqual(time, Text("TotalTime"));

            Click("Exit");
            // The exit dialog sets timeScale to 0, and No sets it back to 1. Yes leaves no object
            // in the scene.
            Assert.Equal(0, Time.timeScale);
            Click("No");
            Assert.Equal(1, Time.timeScale);
            Click("Exit");
            Click("Yes");
            Assert.Empty(EngineLoop.SceneObjects());
        }

        [Fact]
        public void ShopButtonShowsAndHidesTheShop()
        {
            Start();
            Click("Shop");
            // In Prepare the shop starts open, so the first click hides the items and the second
            // brings them back.
            Assert.Null(Find("Item 1"));
            Click("Shop");
            Assert.NotNull(Find("Item 1"));
        }
    }
}
