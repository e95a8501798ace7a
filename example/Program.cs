using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace AutoChess.Example
{
    /// <summary>
    /// The start: loads the AutoChessGame scene and does the engine's part. Typed commands stand in
    /// for the mouse: "click NAME", "wait SECONDS", "quit". The screen is printed after each.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            SceneManager.AddScene(GameScene.Name, GameScene.Build);
            SceneManager.LoadScene(GameScene.Name);
            EngineLoop.Frame();
            Console.Write(Screen());

            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                string[] command = line.Trim().Split(' ', 2);
                if (command[0] == "click" && command.Length == 2)
                {
                    if (!EngineLoop.Click(command[1].Trim()))
                    {
                        Console.WriteLine("Nothing active is named " + command[1].Trim());
                    }
                }
                else if (command[0] == "wait" && command.Length == 2 && float.TryParse(command[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
                {
                    EngineLoop.Run(seconds);
                }
                else
                {
                    Console.WriteLine("Commands: click NAME, wait SECONDS, quit");
                    continue;
                }
                Console.Write(Screen());
            }
        }

        /// <summary>
        /// What the player sees: each active Text by its object's name, the sliders, the icons, the
        /// buttons shown, the artefacts and the board.
        /// </summary>
        public static string Screen()
        {
            List<GameObject> shown = EngineLoop.SceneObjects().Where(x => x.activeInHierarchy).ToList();
            StringBuilder screen = new StringBuilder("----------\n");
            foreach (Text text in Shown<Text>(shown))
            {
                screen.AppendLine(text.name + ": " + text.text);
            }
            screen.AppendLine("Sliders: " + string.Join(", ", Shown<Slider>(shown).Select(x => x.name + " " + x.value.ToString("0.00", CultureInfo.InvariantCulture))));
            screen.AppendLine("Icons: " + string.Join(", ", Shown<Image>(shown).Where(x => x.sprite != null).Select(x => x.name + " " + x.sprite.name)));
            screen.AppendLine("Buttons: " + string.Join(", ", Shown<Button>(shown).Select(x => x.name)));
            screen.AppendLine("Artefacts: " + string.Join(", ", Shown<Artefact>(shown).Select(x => x.name + " " + x.transform.position)));
            screen.AppendLine("Board:");
            foreach (UnitBase unit in EngineLoop.SceneObjects().Select(x => x.GetComponent<UnitBase>()).Where(x => x != null && x.GetDef() != null))
            {
                screen.AppendLine(string.Format("  {0} level {1} {2} on {3} {4}", unit.GetDef().unitId, unit.GetLevel(),
                    unit.IsEnemy() ? "enemy" : "player", unit.GetCell().name, unit.IsDead() ? "dead" : "alive"));
            }
            return screen.ToString();
        }

        private static IEnumerable<T> Shown<T>(List<GameObject> shown) where T : Component
        {
            return shown.Select(x => x.GetComponent<T>()).Where(x => x != null);
        }
    }
}
