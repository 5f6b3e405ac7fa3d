/*
 * Checks the pop manager through its public members: each test builds a board from digit strings,
 * drives Init, Action, Special or the refresh calls, and reads the result back as strings. Board
 * and Render are inverses, so an expected board is written in the same form as the input, top row
 * first. Start always uses three colours and level 1, so only the score, charge and tiles vary
 * between tests. The level tables are checked through the static lookups alone.
 */
using System.Collections.Generic;
using System.Linq;

using Xunit;

namespace Love.Pop.Tests
{
    public class DPopManagerTests
    {
        /// <summary>
        /// Builds a board from rows written top row first; each digit is a tile's colour and '.'
        /// an empty cell.
        /// </summary>
        private static List<DPopItem> Board(params string[] rows)
        {
            var itemList = new List<DPopItem>();
            for (int i = 0; i < rows.Length; i++)
            {
                for (int x = 0; x < rows[i].Length; x++)
                {
                    if (rows[i][x] != '.')
                        itemList.Add(new DPopItem() { X = x, Y = rows.Length - 1 - i, Color = rows[i][x] - '0' });
                }
            }
            return itemList;
        }

        /// <summary>
        /// The manager's board as rows in the same form as Board takes them.
        /// </summary>
        private static string[] Render(DPopManager manager)
        {
            var rows = new string[manager.Row];
            for (int y = 0; y < manager.Row; y++)
            {
                var row = "";
                for (int x = 0; x < manager.Column; x++)
                {
                    var item = manager.ItemList.Find(s => s.X == x && s.Y == y);
                    row += (item == null ? "." : item.Color.ToString());
                }
                // Row y goes to index Row - 1 - y, undoing Board's flip: with two rows, Y = 0 ends
                // up last.
                rows[manager.Row - 1 - y] = row;
            }
            return rows;
        }

        private static DPopManager Start(int score, float specialProgress, params string[] rows)
        {
            var manager = new DPopManager();
            // Row and column counts come from the strings, so every string must have the same
            // length and at least one must be given.
            manager.Init(rows.Length, rows[0].Length, 3, 1, score, specialProgress, Board(rows));
            return manager;
        }

        private static DPopItem At(DPopManager manager, int x, int y)
        {
            // Single fails when the cell is empty or holds two tiles, so a lookup also checks that
            // cells are unique.
            return manager.ItemList.Single(s => s.X == x && s.Y == y);
        }

        [Fact]
        public void InitRandomFillsEveryCellAndKeepsOrSetsScoreAndCharge()
        {
            var manager = new DPopManager();
            manager.Init(4, 5, 3, 1, 700, 0.5f);
            Assert.Equal(700, manager.Score);

            // Init is called a second time without a score or charge, to show both survive from
            // the first call.
            manager.Init(4, 5, 3, 2);

            Assert.Equal(20, manager.ItemList.Count);
            // Twenty distinct coordinates on a 4 by 5 board means every cell is filled exactly
            // once.
            Assert.Equal(20, manager.ItemList.Select(s => (s.X, s.Y)).Distinct().Count());
            Assert.All(manager.ItemList, s =>
            {
                Assert.InRange(s.X, 0, 4);
                Assert.InRange(s.Y, 0, 3);
                Assert.InRange(s.Color, 0, 2);
            });
            Assert.Equal(2500, manager.TargetScore);
            Assert.Equal(700, manager.Score);
            Assert.Equal(0.5f, manager.SpecialProgress);
        }

        [Fact]
        public void InitWithListUsesThatListAsTheBoard()
        {
            var manager = Start(300, 0.25f, "01");
            var itemList = Board("12", "10");

            manager.Init(2, 2, 3, 1, itemList);

            // Same, not Equal: the manager keeps the given list itself, not a copy.
            Assert.Same(itemList, manager.ItemList);
            Assert.Equal(300, manager.Score);
            Assert.Equal(0.25f, manager.SpecialProgress);
            Assert.Equal(new[] { "12", "10" }, Render(manager));
        }

        [Fact]
        public void ActionClearsGroupDropsSlidesAndScores()
        {
            // Y = 1 is "120" and Y = 0 is "112"; tapping (0,0) takes the three 1s, empties column
            // 0, drops the 2 in column 1 to the floor and slides columns 1 and 2 left. The moved
            // tiles are that 2 and the two tiles of column 2.
            var manager = Start(100, 0.5f, "120", "112");

            manager.Action(At(manager, 0, 0));

            Assert.Equal(new[] { ".0.", "22." }, Render(manager));
            Assert.Equal(3, manager.ClearedItemList.Count);
            Assert.Equal(3, manager.MoveItemList.Count);
            Assert.Equal(45, manager.ClearScore);
            Assert.Equal(145, manager.Score);
            Assert.Equal(0.545f, manager.SpecialProgress, 0.0001f);
            Assert.False(manager.IsSpecial);
        }

        [Fact]
        public void ActionDropsAndClosesAnEmptiedMiddleColumn()
        {
            // Tapping (1,1) clears the four 1s at (1,0), (1,1), (1,2) and (2,1); column 1 empties,
            // the 2 above (2,1) drops, then columns 2 and 3 shift left.
            var manager = Start(0, 0f, "0123", "2110", "3102");

            manager.Action(At(manager, 1, 1));

            Assert.Equal(new[] { "0.3.", "220.", "302." }, Render(manager));
            Assert.Equal(4, manager.ClearedItemList.Count);
            // The dropped tile also slides, and is listed once.
            Assert.Equal(5, manager.MoveItemList.Count);
            // The four-tile clear scores 80, against 45 for three tiles above.
            Assert.Equal(80, manager.Score);
        }

        [Fact]
        public void ActionOnALoneTileChangesNothing()
        {
            var manager = Start(100, 0.5f, "12", "21");

            // A tile with no same-coloured neighbour is no group, so nothing is cleared or scored.
            manager.Action(At(manager, 0, 0));

            Assert.Equal(new[] { "12", "21" }, Render(manager));
            Assert.Equal(100, manager.Score);
            Assert.Equal(0.5f, manager.SpecialProgress);
            Assert.Empty(manager.ClearedItemList);
        }

        [Fact]
        public void ChargeCapsAtOneAndIsSpecialNeedsTwoTilesLeft()
        {
            var manager = Start(0, 0.99f, "0012");
            // Clearing "00" leaves "12"; the charge rises from 0.99 but stops at 1.0.
            manager.Action(At(manager, 0, 0));
            Assert.Equal(1.0f, manager.SpecialProgress);
            Assert.True(manager.IsSpecial);
            manager.Special();
            Assert.False(manager.IsSpecial);

            manager = Start(0, 0.99f, "001");
            // The same full charge with only one tile left does not allow the power.
            manager.Action(At(manager, 0, 0));
            Assert.Equal(1.0f, manager.SpecialProgress);
            Assert.False(manager.IsSpecial);
        }

        [Fact]
        public void GetCanClearReturnsTheLargestGroupOrNone()
        {
            // Y = 1 is "0122" and Y = 0 is "0111"; the 1s form a group of four, larger than the
            // pair of 2s or of 0s.
            var manager = Start(0, 0f, "0122", "0111");

            var group = manager.GetCanClear();

            Assert.Equal(new[] { (1, 0), (1, 1), (2, 0), (3, 0) }, group.Select(s => (s.X, s.Y)).OrderBy(p => p));
            Assert.Empty(Start(0, 0f, "12", "21").GetCanClear());
        }

        [Fact]
        public void RefreshAllRecoloursInRangeAndMovesNothing()
        {
            var manager = Start(0, 0f, "77", "77");

            manager.RefreshAll();

            Assert.Equal(4, manager.ItemList.Count);
            Assert.All(Render(manager), row => Assert.Matches("^[0-2]{2}$", row));
        }

        [Fact]
        public void RefreshEachRecoloursOneTile()
        {
            var manager = Start(0, 0f, "12", "21");

            manager.RefreshEach(At(manager, 1, 0), 2);

            Assert.Equal(new[] { "12", "22" }, Render(manager));
        }

        [Fact]
        public void SpecialSpendsAChargeAndPairsALoneTile()
        {
            // The lone 1 is recoloured to match its neighbours and is the only tile listed as
            // changed.
            var manager = Start(0, 1.0f, "001");
            manager.Special();
            Assert.Equal(0f, manager.SpecialProgress);
            Assert.Same(At(manager, 2, 0), Assert.Single(manager.SpecialItemList));
            Assert.Equal(new[] { "000" }, Render(manager));

            manager = Start(0, 1.0f, "00");
            // With no lone tile the power still spends the whole charge but changes nothing.
            manager.Special();
            Assert.Equal(0f, manager.SpecialProgress);
            Assert.Empty(manager.SpecialItemList);
            Assert.Equal(new[] { "00" }, Render(manager));
        }

        [Fact]
        public void EndAddsTheBonusAndLevelsUpAtTheTarget()
        {
            Assert.False(Start(0, 0f, "00").IsEnd);
            // Two empty rows give a board with no tiles, which counts as ended.
            Assert.True(Start(0, 0f, ".", ".").IsEnd);

            var manager = new DPopManager();
            // Two tiles of different colours leave no move, so the level ends with a bonus of 1800
            // for two tiles left; 700 + 1800 = 2500 meets the level 2 target.
            manager.Init(1, 2, 3, 2, 700, 0f, Board("01"));
            Assert.True(manager.IsEnd);
            Assert.Equal(1800, manager.Bonus);
            Assert.False(manager.IsLevelUp);

            manager.End();

            Assert.Equal(2500, manager.Score);
            Assert.True(manager.IsLevelUp);
        }

        [Theory]
        [InlineData(".", 3000)]
        [InlineData("010101010", 100)]
        [InlineData("0101010101", 0)]
        public void BonusTableEdges(string row, int bonus)
        {
            // An alternating row leaves every tile alone: no tiles left gives 3000, nine give 100,
            // ten give 0.
            Assert.Equal(bonus, Start(0, 0f, row).Bonus);
        }

        [Fact]
        public void LevelTables()
        {
            Assert.Equal(1000, DPopManager.GetTargetScore(1));
            Assert.Equal(2500, DPopManager.GetTargetScore(2));

            var item = DPopManager.GetBonusItem(3);
            Assert.Equal(DBonusType.Diamond, item.Type);
            Assert.Equal(1, item.Qty);
            Assert.Equal(5, item.Percent);
            Assert.Equal(DBonusType.None, DPopManager.GetBonusItem(1).Type);
        }

        /// <summary>
        /// Each level sits on the first level past a step in the target score table, checking the
        /// value just after each threshold.
        /// </summary>
        [Theory]
        [InlineData(3, 4000)]
        [InlineData(4, 5800)]
        [InlineData(7, 11400)]
        [InlineData(11, 19900)]
        [InlineData(21, 45900)]
        [InlineData(31, 81900)]
        public void TargetScoreStepsPastEachThreshold(int level, int targetScore)
        {
            Assert.Equal(targetScore, DPopManager.GetTargetScore(level));
        }

        [Fact]
        public void BonusItemAboveLevel41IsTheDefault()
        {
            var last = DPopManager.GetBonusItem(41);
            // Level 42 lies past the last table entry and falls back to a single Diamond at 100
            // percent.
            var item = DPopManager.GetBonusItem(42);

            Assert.Equal((DBonusType.Refresh, 50), (last.Type, last.Percent));
            Assert.Equal((DBonusType.Diamond, 1, 100), (item.Type, item.Qty, item.Percent));
        }
    }
}
