using System.Collections.Generic;
using UnityEngine;

namespace AutoChess
{
    /// <summary>
    /// The board of width x height cells, the player's half below height / 2, and one bench row of
    /// width slots. Occupancy follows the units' cell events.
    /// </summary>
    public class Field : MonoBehaviour
    {
        [SerializeField]
        private Cell cellPrefab;
        [SerializeField]
        private int width = 8;
        [SerializeField]
        private int height = 8;

        private const int slotsRow = -1;
        private const float slotsOffset = 2f;

        private List<Cell> cells = new List<Cell>();
        private List<Cell> slots = new List<Cell>();
        private Dictionary<Cell, UnitBase> units = new Dictionary<Cell, UnitBase>();

        public void Init()
        {
            cells.Clear();
            slots.Clear();
            units.Clear();
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    cells.Add(CreateCell(x, y, false));
                }
            }
            for (int x = 0; x < width; x++)
            {
                slots.Add(CreateCell(x, slotsRow, true));
            }
        }

        public int GetWight()
        {
            return width;
        }

        public List<Cell> GetEmptySlots()
        {
            return slots.FindAll(x => !IsCellOccuped(x));
        }

        /// <summary>
        /// A random free cell on the enemy half (rows from height / 2 up), or on the player's half;
        /// null when that half is full.
        /// </summary>
        public Cell GetRandomEmptySlot(bool enemy)
        {
            List<Cell> empty = cells.FindAll(x => !IsCellOccuped(x) && (x.GetY() >= height / 2) == enemy);
            if (empty.Count == 0)
            {
                return null;
            }
            return empty[Random.Range(0, empty.Count)];
        }

        public bool IsCellOccuped(Cell cell)
        {
            return units.ContainsKey(cell);
        }

        public UnitBase GetUnitByCell(Cell cell)
        {
            units.TryGetValue(cell, out UnitBase unit);
            return unit;
        }

        public bool IsSlot(Cell cell)
        {
            return cell.IsSlot();
        }

        public void ReleaseCell(Cell cell)
        {
            units.Remove(cell);
        }

        /// <summary>
        /// The board cells around the cell, up to 8; bench slots are not neighbours.
        /// </summary>
        public List<Cell> GetNeightbors(Cell cell)
        {
            return cells.FindAll(x => x != cell
                && Mathf.Abs(x.GetX() - cell.GetX()) <= 1
                && Mathf.Abs(x.GetY() - cell.GetY()) <= 1);
        }

        public List<Cell> GetEmptyNeightbors(Cell cell)
        {
            return GetNeightbors(cell).FindAll(x => !IsCellOccuped(x));
        }

        private Cell CreateCell(int x, int y, bool isSlot)
        {
            Cell cell = Instantiate(cellPrefab);
            cell.Init(x, y, isSlot);
            cell.name = isSlot ? "Slot " + x : "Cell " + x + " " + y;
            cell.transform.position = transform.position + new Vector3(x, 0, isSlot ? -slotsOffset : y);
            cell.transform.SetParent(transform);
            return cell;
        }

        private void OnGoToCell(Cell cell, UnitBase unit)
        {
            units[cell] = unit;
        }

        /// <summary>
        /// Frees the cell only when the leaving unit stands there: a revived unit leaves the cell
        /// where it died, which another unit may hold by now.
        /// </summary>
        private void OnGoOutFromCell(Cell cell, UnitBase unit)
        {
            if (GetUnitByCell(cell) == unit)
            {
                units.Remove(cell);
            }
        }

        private void Awake()
        {
            UnitBase.OnGoToCell += OnGoToCell;
            UnitBase.OnGoOutFromCell += OnGoOutFromCell;
        }

        private void OnDestroy()
        {
            UnitBase.OnGoToCell -= OnGoToCell;
            UnitBase.OnGoOutFromCell -= OnGoOutFromCell;
        }
    }
}
