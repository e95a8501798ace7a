using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AutoChess.Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The game keeps static state (events, GameUI.instance, time scale): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutoChess.Tests
{
    /// <summary>
    /// Plays the scene that example/ builds, with clicks and frames as a player gives them.
    /// </summary>
    internal static class Play
    {
        /// <summary>
        /// Loads the scene, then gives the player the gold so that a test can roll and buy freely;
        /// null keeps the game's own start amount.
        /// </summary>
        public static void Start(int seed = 1, bool tutorShown = true, int? gold = 10000)
        {
            PlayerPrefs.path = Path.Combine(Path.GetTempPath(), "AutoChessTests", Guid.NewGuid() + ".txt");
            if (tutorShown)
            {
                PlayerPrefs.SetInt("isTutorShown", 1);
            }
            UnityEngine.Random.InitState(seed);
            SceneManager.AddScene(GameScene.Name, GameScene.Build);
            SceneManager.LoadScene(GameScene.Name);
            EngineLoop.Frame();
            if (gold != null)
            {
                typeof(Game).GetField("gold", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Find("Game").GetComponent<Game>(), gold.Value);
                UI.GameUI.instance.UpdateGold(gold.Value);
            }
        }

        public static GameObject Find(string name)
        {
            return EngineLoop.SceneObjects().FirstOrDefault(x => x.name == name && x.activeInHierarchy);
        }

        /// <summary>
        /// The text shown under that name, or null when it is hidden.
        /// </summary>
        public static string Text(string name)
        {
            return Find(name)?.GetComponent<Text>().text;
        }

        public static void Click(string name)
        {
            Assert.True(EngineLoop.Click(name), "nothing active is named " + name);
        }

        public static List<UnitBase> Units()
        {
            return EngineLoop.SceneObjects().Select(x => x.GetComponent<UnitBase>()).Where(x => x != null && x.GetDef() != null).ToList();
        }

        /// <summary>
        /// Rolls until the shop offers the unit, buys it and returns it.
        /// </summary>
        public static UnitBase Buy(string unitId)
        {
            for (int roll = 0; roll < 100; roll++)
            {
                for (int item = 1; item <= 3; item++)
                {
                    if (Text("Item " + item + " Caption") == unitId)
                    {
                        Click("Item " + item);
                        return Units().Last();
                    }
                }
                Click("Roll");
            }
            throw new InvalidOperationException("the shop never offered " + unitId);
        }

        /// <summary>
        /// Buys the unit, places it on the cell and waits for its jump to land.
        /// </summary>
        public static UnitBase Place(string unitId, string cell)
        {
            UnitBase unit = Buy(unitId);
            Click(cell);
            EngineLoop.Run(1);
            return unit;
        }
    }
}
