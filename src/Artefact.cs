using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace AutoChess
{
    /// <summary>
    /// A dropped artefact; a click picks it up.
    /// </summary>
    public class Artefact : MonoBehaviour, IPointerClickHandler
    {
        public static event Action OnClick = delegate { };

        public void OnPointerClick(PointerEventData eventData)
        {
            OnClick();
            Destroy(gameObject);
        }
    }
}
