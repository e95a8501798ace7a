// Stand-in for the Unity engine (UnityEngine), which can't be had here: the components and assets
// the game's scripts use, attributes and PlayerPrefs. No renderer, animation or sound runs here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenu : Attribute
    {
        public string fileName;
        public string menuName;
        public int order;
    }

    public class AudioClip : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class Renderer : Component
    {
    }

    public class Animator : Behaviour
    {
        public void SetTrigger(string name)
        {
        }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// The first active camera of the scene.
        /// </summary>
        public static Camera main
        {
            get { return EngineLoop.SceneObjects().Where(x => x.activeInHierarchy).Select(x => x.GetComponent<Camera>()).FirstOrDefault(x => x != null); }
        }

        /// <summary>
        /// Nothing is drawn here, so the screen point is the world point.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return position;
        }
    }

    /// <summary>
    /// Kept in a file, one key=value a line, so the values outlast the program.
    /// </summary>
    public static class PlayerPrefs
    {
        public static string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AutoChess", "PlayerPrefs.txt");

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Read().TryGetValue(key, out string value) ? int.Parse(value) : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Dictionary<string, string> values = Read();
            values[key] = value.ToString();
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllLines(path, values.Select(x => x.Key + "=" + x.Value));
        }

        private static Dictionary<string, string> Read()
        {
            if (!File.Exists(path))
            {
                return new Dictionary<string, string>();
            }
            return File.ReadAllLines(path).Select(x => x.Split('=', 2)).Where(x => x.Length == 2).ToDictionary(x => x[0], x => x[1]);
        }
    }
}
