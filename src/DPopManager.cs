/*
 * Runs the rules of a tile-clearing board game on a grid of DPopItem cells kept in the inherited
 * ItemList, with X as the column and Y as the row, and row 0 at the bottom. An Init overload must
 * run first, since it creates the result lists and sets TargetScore from Level. Each Action clears
 * the tapped cell's connected same-colored group, drops the cells above into the gaps, slides
 * emptied columns left, and then adds to Score and SpecialProgress. ClearedItemList, MoveItemList
 * and SpecialItemList keep what the last Action, refresh or Special changed, and IsEnd, IsLevelUp
 * and End then close the level with a bonus for few cells left.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Love.Base;

namespace Love.Pop
{
    public class DPopManager : DScoreManager<DPopItem>
    {
        /// <summary>
        /// Single random source for the first colors, RefreshAll's recoloring and the picks made in
        /// Special.
        /// </summary>
        private Random _Random = new Random();

        private int _Row;
        public int Row
        {
            get { return _Row; }
            private set { _Row = value; }
        }

        private int _Column;
        public int Column
        {
            get { return _Column; }
            private set { _Column = value; }
        }

        /// <summary>
        /// Number of colors; new and refreshed cells get a value from 0 to Color - 1.
        /// </summary>
        private int _Color;
        public int Color
        {
            get { return _Color; }
            private set { _Color = value; }
        }

        private int _Level;
        public int Level
        {
            get { return _Level; }
            private set { _Level = value; }
        }

        /// <summary>
        /// Recomputed on every read by scanning the whole board.
        /// </summary>
        public bool IsEnd
        {
            get { return this.GetIsEnd(); }
        }

        public bool IsLevelUp
        {
            get { return this.GetIsLevelUp(); }
        }

        /// <summary>
        /// Depends only on how many cells remain; see GetBonus.
        /// </summary>
        public int Bonus
        {
            get { return this.GetBonus(); }
        }

        /// <summary>
        /// Points for the last clear alone. It reads 0 after a refresh, or after a tap that matched
        /// nothing, because both leave ClearedItemList empty.
        /// </summary>
        public int ClearScore
        {
            get { return this.GetScore(); }
        }

        /// <summary>
        /// Grows in Action by the clear's points divided by 1000 and is capped at 1 there; Special
        /// takes 1 away.
        /// </summary>
        private float _SpecialProgress;		// 0 ~ 1
        public float SpecialProgress
        {
            get { return _SpecialProgress; }
            private set { _SpecialProgress = value; }
        }

        private bool _IsSpecial;
        public bool IsSpecial
        {
            get { return _IsSpecial; }
            private set { _IsSpecial = value; }
        }

        /// <summary>
        /// Cells removed by the last Action. It is empty when the tapped cell had no same-colored
        /// neighbor, and both refresh methods empty it.
        /// </summary>
        private List<DPopItem> _ClearedItemList;
        public List<DPopItem> ClearedItemList
        {
            get { return _ClearedItemList; }
            private set { _ClearedItemList = value; }
        }

        /// <summary>
        /// Cells whose X or Y changed in the last Action's fall and slide, each listed once.
        /// </summary>
        private List<DPopItem> _MoveItemList;
        public List<DPopItem> MoveItemList
        {
            get { return _MoveItemList; }
            private set { _MoveItemList = value; }
        }

        /// <summary>
        /// Cells whose color Special changed; it holds at most one.
        /// </summary>
        private List<DPopItem> _SpecialItemList;
        public List<DPopItem> SpecialItemList
        {
            get { return _SpecialItemList; }
            private set { _SpecialItemList = value; }
        }

        /// <summary>
        /// Starts a new board but keeps the current Score and SpecialProgress, so running totals
        /// carry across levels. The cells are added row by row after the full Init has put the
        /// empty list in ItemList, and each gets a random color from 0 to color - 1.
        /// </summary>
        public void Init(int row, int column, int color, int level)
        {
            this.Init(row, column, color, level, this.Score, this.SpecialProgress, new List<DPopItem>());

            for (int y = 0; y < Row; y++)
            {
                for (int x = 0; x < Column; x++)
                {
                    this.ItemList.Add(new DPopItem()
                    {
                        X = x,
                        Y = y,
                        Color = _Random.Next(0, color)
                    });
                }
            }
        }

        /// <summary>
        /// Keeps Score and SpecialProgress and takes the given cells as the board as they are.
        /// </summary>
        public void Init(int row, int column, int color, int level, List<DPopItem> itemList)
        {
            this.Init(row, column, color, level, this.Score, this.SpecialProgress, itemList);
        }

        /// <summary>
        /// Fills a fresh random board like the first overload, but takes Score and SpecialProgress
        /// from the arguments instead of keeping the current values.
        /// </summary>
        public void Init(int row, int column, int color, int level, int score, float specialProgress)
        {
            this.Init(row, column, color, level, score, specialProgress, new List<DPopItem>());

            for (int y = 0; y < Row; y++)
            {
                for (int x = 0; x < Column; x++)
                {
                    this.ItemList.Add(new DPopItem()
                    {
                        X = x,
                        Y = y,
                        Color = _Random.Next(0, color)
                    });
                }
            }
        }

        /// <summary>
        /// Every other overload goes through this one. It sets the state, derives TargetScore from
        /// the new Level and replaces the three result lists with empty ones.
        /// </summary>
        public void Init(int row, int column, int color, int level, int score, float specialProgress, List<DPopItem> itemList)
        {
            Row = row;
            Column = column;
            Color = color;
            Level = level;
            this.Score = score;
            this.SpecialProgress = specialProgress;

            // Must follow the Level assignment, since GetTargetScore reads the Level property.
            TargetScore = this.GetTargetScore();
            ClearedItemList = new List<DPopItem>();
            MoveItemList = new List<DPopItem>();
            SpecialItemList = new List<DPopItem>();

            this.ItemList = itemList;
        }

        /// <summary>
        /// Handles a tap on item. Order matters here: Clear must remove the group before MoveDown
        /// can find empty cells. GetScore and GetSpecialProgress both read ClearedItemList, which
        /// Move leaves unchanged. Example: clearing 4 cells adds 5 * 4 * 4 = 80 points and 80 /
        /// 1000 = 0.08 progress.
        /// </summary>
        public void Action(DPopItem item)
        {
            Clear(item);

            // A cell with no same-colored neighbor clears nothing, so the board, Score and
            // SpecialProgress stay as they were. MoveDown and MoveLeft also read
            // ClearedItemList[0].
            if (ClearedItemList.Count == 0)
                return;

            Move();

            this.Score = this.Score + this.GetScore();
            this.SpecialProgress = this.GetSpecialProgress();
            // Special is offered only at full progress and with at least two cells left.
            this.IsSpecial = this.SpecialProgress >= 1.0f && ItemList.Count > 1;
        }

        /// <summary>
        /// Gives every remaining cell a new random color from 0 to Color - 1 without moving any. No
        /// positions change, so MoveItemList is emptied along with ClearedItemList.
        /// </summary>
        public void RefreshAll()
        {
            ClearedItemList.Clear();
            MoveItemList.Clear();

            foreach (var pi in ItemList)
                pi.Color = _Random.Next(0, Color);
        }

        /// <summary>
        /// Sets one chosen cell to the given color as it stands and empties the cleared and moved
        /// lists, as RefreshAll does.
        /// </summary>
        public void RefreshEach(DPopItem item, int color)
        {
            ClearedItemList.Clear();
            MoveItemList.Clear();

            item.Color = color;
        }

        /// <summary>
        /// Each call adds the current Bonus to Score again; with 3 cells left that is 1500.
        /// </summary>
        public void End()
        {
            this.Score = this.Score + this.Bonus;
        }

        /// <summary>
        /// Returns the largest group a tap could clear. canClearCheckedList marks every cell
        /// already reached, so each group is walked once rather than once per member. On a tie the
        /// group found first in ItemList order is kept, and an empty list means no move is left.
        /// </summary>
        public List<DPopItem> GetCanClear()
        {
            canClearCheckedList.Clear();

            var maxList = new List<DPopItem>();

            foreach (var pi in ItemList)
            {
                var aroundSameList = _GetAroundSame(pi);

                // Lone cells are skipped, so every group found has at least two cells.
                if (aroundSameList.Count == 0)
                    continue;

                if (canClearCheckedList.Contains(pi))
                    continue;

                var canClearList = new List<DPopItem>();

                GetCanClear(pi, canClearList);

                if (canClearList.Count > maxList.Count)
                    maxList = canClearList;
            }

            return maxList;
        }

        /// <summary>
        /// Depth-first walk that adds dPopItem and then every same-colored cell reachable from it
        /// to dPopItemList. The Contains check stops the walk on cells already in the group, which
        /// also ends the back-and-forth between two neighbors.
        /// </summary>
        private void GetCanClear(DPopItem dPopItem, List<DPopItem> dPopItemList)
        {
            canClearCheckedList.Add(dPopItem);

            if (dPopItemList.Contains(dPopItem))
                return;

            dPopItemList.Add(dPopItem);

            var aroundSameList = _GetAroundSame(dPopItem);
            foreach (var pi in aroundSameList)
            {
                GetCanClear(pi, dPopItemList);
            }
        }

        /// <summary>
        /// Replaces ClearedItemList with the tapped cell's whole group, which is empty if the cell
        /// has no same-colored neighbor, and removes those cells from the board.
        /// </summary>
        private void Clear(DPopItem item)
        {
            ClearedItemList = _GetItemSame(item);

            foreach (var pi in ClearedItemList)
                ItemList.Remove(pi);
        }

        /// <summary>
        /// Gravity runs before the column slide because MoveLeft treats a column as empty when its
        /// row 0 is empty, which only holds once the cells have fallen. A cell that both falls and
        /// slides appears once in MoveItemList.
        /// </summary>
        private void Move()
        {
            MoveItemList.Clear();

            List<DPopItem> downList = MoveDown();
            List<DPopItem> leftList = MoveLeft();

            foreach (var pi in downList)
                MoveItemList.Add(pi);

            foreach (var pi in leftList)
                if (!MoveItemList.Contains(pi))
                    MoveItemList.Add(pi);
        }

        /// <summary>
        /// Spends 1 of SpecialProgress and recolors at most one lone cell. That cell takes the
        /// color of a random orthogonal neighbor, so it now pairs with that neighbor.
        /// GetSpecialProgress caps progress at 1, so a value reached through Action drops to 0
        /// here.
        /// </summary>
        public void Special()
        {
            this.SpecialProgress = this.SpecialProgress - 1.0f;
            this.IsSpecial = false;
            SpecialItemList.Clear();

            var singleItemList = new List<DPopItem>();
            foreach (var pi in ItemList)
            {
                var aroundSameList = _GetAroundSame(pi);
                if (aroundSameList.Count == 0)
                    singleItemList.Add(pi);
            }

            // Math.Min(1, ...) makes the loop run once when any lone cell exists and not at all
            // otherwise. With a larger limit, RemoveAt keeps the same cell from being picked
            // twice.
            for (int i = 0; i < Math.Min(1, singleItemList.Count); i++)
            {
                int index = _Random.Next(0, singleItemList.Count);
                var singleItem = singleItemList[index];

                var aroundList = _GetAround(singleItem);
                var changeColorItem = aroundList[_Random.Next(0, aroundList.Count)];

                singleItem.Color = changeColorItem.Color;

                SpecialItemList.Add(singleItem);
                singleItemList.RemoveAt(index);
            }
        }

        /// <summary>
        /// Fixed table of the bonus for each level. Levels 1 and 2 give none. From level 3 on, each
        /// level gives one Diamond, Magic or Refresh, and within each type the Percent rises by 5
        /// each time that type appears. Any level outside 1 to 41, including 0 or a negative value,
        /// falls to the default of Diamond at 100.
        /// </summary>
        public static DBonusItem GetBonusItem(int level)
        {
            switch (level)
            {
                case 1:
                    return new DBonusItem() { Type = DBonusType.None, Qty = 0, Percent = 0 };
                case 2:
                    return new DBonusItem() { Type = DBonusType.None, Qty = 0, Percent = 0 };
                case 3:
                    return new DBonusItem() { Type = DBonusType.Diamond, Qty = 1, Percent = 5 };
                case 4:
                    return new DBonusItem() { Type = DBonusType.Diamond, Qty = 1, Percent = 10 };
                case 5:
                    return new DBonusItem() { Type = DBonusType.Magic, Qty = 1, Percent = 5 };
                case 6:
                    return new DBonusItem() { Type = DBonusType.Refresh, Qty = 1, Percent = 5 };
                case 7:
                    return new DBonusItem() { Type = DBonusType.Diamond, Qty = 1, Percent = 15 };
                case 8:
                    return new DBonusItem() { Type = DBonusType.Diamond, Qty = 1, Percent = 20 };
                case 9:
                    return new DBonusItem() { Type = DBonusType.Magic, Qty = 1, Percent = 10 };
                case 10:
                    return new DBonusItem() { Type = DBonusType.Refresh, Qty = 1, Percent = 10 };
                case 11:
                    return new DBonusItem() { Type = DBonusType.Magic, Qty = 1, Percent = 15 };
                case 12:
                    return new DBonusItem() { Type = DBonusType.Refresh, Qty = 1, Percent = 15 };
                case 13:
                    return new DBonusItem() { Type = DBonusType.Diamond, Qty = 1, Percent = 25 };
                case 14:
                    return new DBonusItem() { Type = DBonusType.Diamond, Qty = 1, Percent = 30 };
                case 15:
                    return new DBonusItem() { Type = DBonusType.Diamond, Qty = 1, Percent = 35 };
                case 16:
                    return new DBonusItem() { Type = DBonusType.Magic, Qty = 1, Percent = 20 };
                case 17:
                    return new DBonusItem() { Type = DBonusType.Refresh, Qty = 1, Percent = 20 };
                case 18:
                    return new DBonusItem() { Type = DBonusType.Magic, Qty = 1, Percent = 25 };
                case 19:
                    return new DBonusItem() { Type = DBonusType.Refresh, Qty = 1, Percent = 25 };
                case 20:
                    return new DBonusItem() { Type = DBonusType.Diamond, Qty = 1, Percent = 40 };
                case 21:
                    return new DBonusItem() { Type = DBonusType.Diamond, Qty = 1, Percent = 45 };
                case 22:
                    return new DBonusItem() { Type = DBonusType.Diamond, Qty = 1, Percent = 50 };
                case 23:
                    return new DBonusItem() { Type = DBonusType.Magic, Qty = 1, Percent = 30 };
                case 24:
                    return new DBonusItem() { Type = DBonusType.Refresh, Qty = 1, Percent = 30 };
                case 25:
                    return new DBonusItem() { Type = DBonusType.Magic, Qty = 1, Percent = 35 };
                case 26:
                    return new DBonusItem() { Type = DBonusType.Refresh, Qty = 1, Percent = 35 };
                case 27:
                    return new DBonusItem() { Type = DBonusType.Diamond, Qty = 1, Percent = 55 };
                case 28:
                    return new DBonusItem() { Type = DBonusType.Diamond, Qty = 1, Percent = 60 };
                case 29:
                    return new DBonusItem() { Type = DBonusType.Diamond, Qty = 1, Percent = 65 };
                case 30:
                    return new DBonusItem() { Type = DBonusType.Magic, Qty = 1, Percent = 40 };
                case 31:
                    return new DBonusItem() { Type = DBonusType.Refresh, Qty = 1, Percent = 40 };
                case 32:
                    return new DBonusItem() { Type = DBonusType.Diamond, Qty = 1, Percent = 70 };
                case 33:
                    return new DBonusItem() { Type = DBonusType.Diamond, Qty = 1, Percent = 75 };
                case 34:
                    return new DBonusItem() { Type = DBonusType.Diamond, Qty = 1, Percent = 80 };
                case 35:
                    return new DBonusItem() { Type = DBonusType.Magic, Qty = 1, Percent = 45 };
                case 36:
                    return new DBonusItem() { Type = DBonusType.Refresh, Qty = 1, Percent = 45 };
                case 37:
                    return new DBonusItem() { Type = DBonusType.Diamond, Qty = 1, Percent = 85 };
                case 38:
                    return new DBonusItem() { Type = DBonusType.Diamond, Qty = 1, Percent = 90 };
                case 39:
                    return new DBonusItem() { Type = DBonusType.Diamond, Qty = 1, Percent = 95 };
                case 40:
                    return new DBonusItem() { Type = DBonusType.Magic, Qty = 1, Percent = 50 };
                case 41:
                    return new DBonusItem() { Type = DBonusType.Refresh, Qty = 1, Percent = 50 };
                default:
                    return new DBonusItem() { Type = DBonusType.Diamond, Qty = 1, Percent = 100 };
            }
        }

        /// <summary>
        /// Adds the clear's score divided by 1000: n * (n * 5) is computed in integers and then
        /// divided as float. Example: 10 cells give 500 / 1000 = 0.5. The cap at 1.0 keeps a big
        /// clear from storing more than one charge.
        /// </summary>
        private float GetSpecialProgress()
        {
            float progress = this.SpecialProgress + ClearedItemList.Count * (ClearedItemList.Count * 5) / 1000f;
            if (progress > 1.0f)
                progress = 1.0f;

            return progress;
        }

        /// <summary>
        /// Rewards a nearly empty board: 3000 with no cells left, falling to 100 with 9 left, and 0
        /// with 10 or more.
        /// </summary>
        private int GetBonus()
        {
            switch (this.ItemList.Count)
            {
                case 0:
                    return 3000;
                case 1:
                    return 2100;
                case 2:
                    return 1800;
                case 3:
                    return 1500;
                case 4:
                    return 1200;
                case 5:
                    return 900;
                case 6:
                    return 600;
                case 7:
                    return 300;
                case 8:
                    return 200;
                case 9:
                    return 100;

                default:
                    return 0;
            }
        }

        /// <summary>
        /// Piecewise linear in level: each threshold passed adds a further per-level amount. The
        /// step between levels is 1500 at first, 1800 after level 3, 2000 after 6, 2500 after 10,
        /// 3500 after 20 and 4500 after 30. Example: level 5 is 1000 + 4 * 1500 + 2 * 300 = 7600,
        /// and level 12 works out to 22400. Level 1 and below give 1000.
        /// </summary>
        public static int GetTargetScore(int level)
        {
            int targetScore = 1000;
            if (level > 1) targetScore = targetScore + (level - 1) * 1500;
            if (level > 3) targetScore = targetScore + (level - 3) * 300;
            if (level > 6) targetScore = targetScore + (level - 6) * 200;
            if (level > 10) targetScore = targetScore + (level - 10) * 500;
            if (level > 20) targetScore = targetScore + (level - 20) * 1000;
            if (level > 30) targetScore = targetScore + (level - 30) * 1000;
            return targetScore;
        }

        private int GetTargetScore()
        {
            return GetTargetScore(this.Level);
        }

        /// <summary>
        /// Squares the group size, so one big clear beats several small ones: 4 cells give 80,
        /// while two clears of 2 give 20 each.
        /// </summary>
        private int GetScore()
        {
            return 5 * ClearedItemList.Count * ClearedItemList.Count;
        }

        /// <summary>
        /// The level is over when no cell has a same-colored orthogonal neighbor, since no tap
        /// could then clear anything; an empty board also counts as over.
        /// </summary>
        private bool GetIsEnd()
        {
            foreach (var pi in this.ItemList)
                if (_GetAroundSame(pi).Count > 0)
                    return false;

            return true;
        }

        /// <summary>
        /// Compares against the TargetScore that Init fixed for the current Level. Score includes
        /// earlier levels' points whenever Init kept it.
        /// </summary>
        private bool GetIsLevelUp()
        {
            return (this.Score >= this.TargetScore);
        }

        /// <summary>
        /// Gaps can only appear in the columns that lost cells, and only from the lowest cleared
        /// row upward, so the scan is limited to that box. Rows are scanned bottom to top so each
        /// cell falls onto cells below that have already settled. Example: clearing (2,1) and (2,2)
        /// scans column 2 from row 1, and a cell at (2,3) falls to (2,1).
        /// </summary>
        private List<DPopItem> MoveDown()
        {
            List<DPopItem> dPopItemList = new List<DPopItem>();

            int minX = ClearedItemList[0].X;
            int maxX = ClearedItemList[0].X;
            int minY = ClearedItemList[0].Y;
            // The box reaches the top row because every cell above a gap can fall.
            int maxY = Row - 1;

            foreach (var pi in ClearedItemList)
            {
                minX = Math.Min(pi.X, minX);
                maxX = Math.Max(pi.X, maxX);
                minY = Math.Min(pi.Y, minY);
            }

            for (int y = minY; y <= maxY; y++)
            {
                for (int x = minX; x <= maxX; x++)
                {
                    // Find scans the whole ItemList for each cell, so this loop costs the box size
                    // times the item count.
                    DPopItem cellItem = ItemList.Find(s => s.X == x && s.Y == y);

                    if (cellItem == null)
                        continue;

                    if (MoveDown(cellItem))
                        dPopItemList.Add(cellItem);
                }
            }

            return dPopItemList;
        }

        /// <summary>
        /// Steps the cell down one row while it is above row 0 and the cell below is empty,
        /// recursing until it rests. It returns true if the cell moved at least once, which is what
        /// puts it in the moved list.
        /// </summary>
        private bool MoveDown(DPopItem item)
        {
            if (item.Y == 0)
                return false;

            var belowItem = _GetBottom(item);
            if (belowItem != null)
                return false;

            item.Y = item.Y - 1;

            while (MoveDown(item))
            { }

            return true;
        }

        /// <summary>
        /// A column counts as empty when its row 0 is empty, which holds after MoveDown because no
        /// cell is left resting on a gap in the scanned columns. Columns are scanned left to right
        /// from the leftmost cleared column, so each one slides against columns that have already
        /// settled, and the whole column follows its bottom cell.
        /// </summary>
        private List<DPopItem> MoveLeft()
        {
            List<DPopItem> dPopItemList = new List<DPopItem>();

            int minX = ClearedItemList[0].X;
            int maxX = Column - 1;
            int startY = 0;
            int maxY = Row - 1;

            foreach (var pi in ClearedItemList)
            {
                minX = Math.Min(pi.X, minX);
            }

            for (int x = minX; x <= maxX; x++)
            {
                DPopItem bottomItem = ItemList.Find(s => s.X == x && s.Y == startY);

                if (bottomItem == null)
                    continue;

                if (MoveLeft(bottomItem))
                {
                    dPopItemList.Add(bottomItem);

                    // The cells above still carry the old x, which the lambda reads, so they are
                    // found in the old column and given the bottom cell's new X; their Y does not
                    // change.
                    for (int y = startY + 1; y <= maxY; y++)
                    {
                        DPopItem upperItem = ItemList.Find(s => s.X == x && s.Y == y);

                        if (upperItem == null)
                            continue;

                        upperItem.X = bottomItem.X;

                        dPopItemList.Add(upperItem);
                    }
                }
            }

            return dPopItemList;
        }

        /// <summary>
        /// Same stepping as MoveDown(DPopItem), but toward column 0 and checking only the left
        /// neighbor in the cell's own row, which is row 0 when called from MoveLeft().
        /// </summary>
        private bool MoveLeft(DPopItem item)
        {
            if (item.X == 0)
                return false;

            var leftItem = _GetLeft(item);
            if (leftItem != null)
                return false;

            item.X = item.X - 1;

            while (MoveLeft(item))
            { }

            return true;
        }

        /// <summary>
        /// Returns the tapped cell's connected same-colored group. The cell itself is not added
        /// directly: it enters through the recursion as a same-colored neighbor of its neighbor, so
        /// a cell with no match yields an empty list rather than itself. Example: tapping A, next
        /// to a same-colored B, gives [B, A].
        /// </summary>
        private List<DPopItem> _GetItemSame(DPopItem item)
        {
            List<DPopItem> result = new List<DPopItem>();

            _GetItemSame(item, result);

            return result;
        }

        private void _GetItemSame(DPopItem item, List<DPopItem> result)
        {
            var aroundSameList = _GetAroundSame(item);

            if (aroundSameList.Count == 0)
                return;

            foreach (var p in aroundSameList)
            {
                if (!result.Contains(p))
                {
                    result.Add(p);
                    _GetItemSame(p, result);
                }
            }
        }

        /// <summary>
        /// Orthogonal neighbors with the same Color, at most four, in left, right, top, bottom
        /// order; diagonal cells never count.
        /// </summary>
        private List<DPopItem> _GetAroundSame(DPopItem item)
        {
            DPopItem leftSameItem = _GetLeftSame(item);
            DPopItem rightSameItem = _GetRightSame(item);
            DPopItem topSameItem = _GetTopSame(item);
            DPopItem bottomSameItem = _GetBottomSame(item);

            List<DPopItem> resultList = new List<DPopItem>();

            if (leftSameItem != null)
                resultList.Add(leftSameItem);

            if (rightSameItem != null)
                resultList.Add(rightSameItem);

            if (topSameItem != null)
                resultList.Add(topSameItem);

            if (bottomSameItem != null)
                resultList.Add(bottomSameItem);

            return resultList;
        }

        /// <summary>
        /// The four Same helpers differ only in direction: each returns the neighbor when its Color
        /// equals the item's, and null otherwise.
        /// </summary>
        private DPopItem _GetLeftSame(DPopItem item)
        {
            DPopItem leftItem = _GetLeft(item);

            if (leftItem == null)
                return null;

            if (leftItem.Color == item.Color)
                return leftItem;
            else
                return null;
        }

        private DPopItem _GetRightSame(DPopItem item)
        {
            DPopItem rightItem = _GetRight(item);

            if (rightItem == null)
                return null;

            if (rightItem.Color == item.Color)
                return rightItem;
            else
                return null;
        }

        private DPopItem _GetTopSame(DPopItem item)
        {
            DPopItem topItem = _GetTop(item);

            if (topItem == null)
                return null;

            if (topItem.Color == item.Color)
                return topItem;
            else
                return null;
        }

        private DPopItem _GetBottomSame(DPopItem item)
        {
            DPopItem bottomItem = _GetBottom(item);

            if (bottomItem == null)
                return null;

            if (bottomItem.Color == item.Color)
                return bottomItem;
            else
                return null;
        }

        /// <summary>
        /// Like _GetAroundSame but ignores color; Special picks the color to copy from this list.
        /// </summary>
        private List<DPopItem> _GetAround(DPopItem item)
        {
            DPopItem leftItem = _GetLeft(item);
            DPopItem rightItem = _GetRight(item);
            DPopItem topItem = _GetTop(item);
            DPopItem bottomItem = _GetBottom(item);

            List<DPopItem> resultList = new List<DPopItem>();

            if (leftItem != null)
                resultList.Add(leftItem);

            if (rightItem != null)
                resultList.Add(rightItem);

            if (topItem != null)
                resultList.Add(topItem);

            if (bottomItem != null)
                resultList.Add(bottomItem);

            return resultList;
        }

        /// <summary>
        /// Position lookups search ItemList by X and Y, so they see the board as it is after each
        /// removal or move.
        /// </summary>
        private DPopItem _GetLeft(DPopItem item)
        {
            return ItemList.Find(s => s.X == item.X - 1 && s.Y == item.Y);
        }

        private DPopItem _GetRight(DPopItem item)
        {
            return ItemList.Find(s => s.X == item.X + 1 && s.Y == item.Y);
        }

        /// <summary>
        /// Top is Y + 1 and bottom is Y - 1, matching the fall toward row 0.
        /// </summary>
        private DPopItem _GetTop(DPopItem item)
        {
            return ItemList.Find(s => s.X == item.X && s.Y == item.Y + 1);
        }

        private DPopItem _GetBottom(DPopItem item)
        {
            return ItemList.Find(s => s.X == item.X && s.Y == item.Y - 1);
        }

        /// <summary>
        /// Visited set shared by both GetCanClear methods. The public one clears it first, so marks
        /// from an earlier call never block a new search.
        /// </summary>
        private List<DPopItem> canClearCheckedList = new List<DPopItem>();
    }
}
