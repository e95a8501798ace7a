/*
 * Raises the static OnClick event on pointer clicks; the empty default handler allows invoking it
 * without subscribers.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace AutoChess
{
    public class Hero : MonoBehaviour, IPointerClickHandler
    {
        public static event Action OnClick = delegate { };

        public void OnPointerClick(PointerEventData eventData)
        {
            OnClick();
        }
    }
}
