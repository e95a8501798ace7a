// Stand-in for the Unity engine's UI, event system and scene manager (UnityEngine.UI,
// UnityEngine.EventSystems, UnityEngine.SceneManagement), which can't be had here.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Slider : Behaviour
    {
        public float value;
        public float maxValue = 1f;
    }

    /// <summary>
    /// A click target: a click calls what the scene wires to onClick.
    /// </summary>
    public class Button : Behaviour, EventSystems.IPointerClickHandler
    {
        public event Action onClick = delegate { };

        public void OnPointerClick(EventSystems.PointerEventData eventData)
        {
            onClick();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();

        /// <summary>
        /// Registers the code that builds a scene in place of the engine's scene file.
        /// </summary>
        public static void AddScene(string sceneName, Action build)
        {
            builders[sceneName] = build;
        }

        /// <summary>
        /// At the end of the frame every object of the current scene is destroyed and the scene's
        /// builder builds the next one; a name with no builder leaves an empty scene.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            EngineLoop.LoadScene(builders.TryGetValue(sceneName, out Action build) ? build : delegate { });
        }
    }
}
