using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace AutoChess
{
    /// <summary>
    /// A board cell at (x, y), or a bench slot.
    /// </summary>
    public class Cell : MonoBehaviour, IPointerClickHandler
    {
        public static event Action<Cell> OnClick = delegate { };

        private int x;
        private int y;
        private bool isSlot;

        public void Init(int x, int y, bool isSlot)
        {
            this.x = x;
            this.y = y;
            this.isSlot = isSlot;
        }

        public int GetX()
        {
            return x;
        }

        public int GetY()
        {
            return y;
        }

        public bool IsSlot()
        {
            return isSlot;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            OnClick(this);
        }
    }
}
