/*
 * Checks Field's answers against a live scene. Each test starts a game with the Play helpers and
 * changes the board by buying, placing and clicking cells by name. Where a move must finish,
 * frames run first. Then the test asks Field about the cells it names.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static AutoChess.Tests.Play;

namespace AutoChess.Tests
{
    /// <summary>
    /// The board's rules: occupancy, neighbours, the bench and the enemy half.
    /// </summary>
    public class FieldTests
    {
        /// <summary>
        /// Looked up on every call rather than kept, so after a Start that rebuilds the scene it
        /// reaches the new Field.
        /// </summary>
        private static Field Field()
        {
            return Find("Field").GetComponent<Field>();
        }

        private static Cell Cell(string name)
        {
            return Find(name).GetComponent<Cell>();
        }

        [Fact]
        public void OccupancyFollowsMovesAndARevivedUnitLeavesItsDeathCellToItsNewHolder()
        {
            Start();
            UnitBase knight = Buy("Knight");
            Assert.True(Field().IsCellOccuped(Cell("Slot 0")));
            Click("Cell 0 0");
            // The checks come after one second of frames, so the move has had time to finish.
            EngineLoop.Run(1);
            Assert.False(Field().IsCellOccuped(Cell("Slot 0")));
            Assert.Same(knight, Field().GetUnitByCell(Cell("Cell 0 0")));

            // Records Cell 0 0 before the knight moves away. The revive at the end sends the
            // knight back there, and the golem, which took Cell 0 1 after the death, keeps that
            // cell.
            knight.SaveInitialCell();
            Click("Cell 0 1");
            EngineLoop.Run(1);
            // The killed knight stops counting as the holder of Cell 0 1, so the golem can be
            // placed there.
            knight.TakeDamage(1000);
            Assert.False(Field().IsCellOccuped(Cell("Cell 0 1")));
            UnitBase golem = Place("Golem", "Cell 0 1");
            EngineLoop.Run(1);
            Assert.Same(golem, Field().GetUnitByCell(Cell("Cell 0 1")));

            knight.Ressurect();
            Assert.Same(golem, Field().GetUnitByCell(Cell("Cell 0 1")));
            Assert.Same(knight, Field().GetUnitByCell(Cell("Cell 0 0")));
        }

        [Fact]
        public void NeighboursAreTheBoardCellsAroundWithoutTheBench()
        {
            Start();
            // The expected order runs row by row with the lower x first. The corner Cell 0 0 has
            // three neighbours and the edge Cell 3 0 has five.
            Assert.Equal(new[] { "Cell 1 0", "Cell 0 1", "Cell 1 1" }, Field().GetNeightbors(Cell("Cell 0 0")).Select(x => x.name));
            Assert.Equal(new[] { "Cell 2 0", "Cell 4 0", "Cell 2 1", "Cell 3 1", "Cell 4 1" }, Field().GetNeightbors(Cell("Cell 3 0")).Select(x => x.name));

            Place("Knight", "Cell 1 1");
            // The knight on Cell 1 1 removes that cell from the empty neighbours, leaving two of
            // the three.
            Assert.Equal(new[] { "Cell 1 0", "Cell 0 1" }, Field().GetEmptyNeightbors(Cell("Cell 0 0")).Select(x => x.name));
        }

        [Fact]
        public void FreeBenchSlotsComeInOrder()
        {
            Start();
            Buy("Knight");
            Buy("Archer");
            Buy("Golem");
            // The three buys filled Slots 0, 1 and 2. Moving the archer from Slot 1 onto the board
            // frees that slot, so the free slots read 1, 3, 4, and the next buy takes Slot 1, the
            // lowest one.
            Click("Slot 1");
            Click("Cell 0 0");

            Assert.Equal(new[] { "Slot 1", "Slot 3", "Slot 4" }, Field().GetEmptySlots().Take(3).Select(x => x.name));
            Assert.Equal("Slot 1", Buy("Ghoul").GetCell().name);
        }

        [Fact]
        public void RandomEnemyCellIsOnTheEnemyHalfAndNullWhenItIsFull()
        {
            Start();
            UnitBase unit = Buy("Knight");
            // Each copy of the knight is made an enemy and put on a cell drawn from the enemy
            // half. Thirty-two of them leave no empty cell there, so the last call gives null.
            for (int i = 0; i < 32; i++)
            {
                Cell cell = Field().GetRandomEmptySlot(true);
                Assert.True(cell.GetY() >= 4);
                UnitBase enemy = Object.Instantiate(unit);
                enemy.Init(unit.GetDef(), 0, Field(), true);
                enemy.PutToCell(cell);
            }
            Assert.Null(Field().GetRandomEmptySlot(true));
        }
    }
}
