using System;

using Love.Pop;

namespace Play
{
    /// <summary>
    /// Plays one level the way a game would: always taps the hint group and uses the special
    /// power as soon as it is offered.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var manager = new DPopManager();
            manager.Init(10, 10, 5, 1);
            Print(manager);

            while (!manager.IsEnd)
            {
                if (manager.IsSpecial)
                {
                    manager.Special();
                    Console.WriteLine("special power used");
                }

                manager.Action(manager.GetCanClear()[0]);
                Console.WriteLine("cleared " + manager.ClearedItemList.Count + ", score " + manager.Score);
            }

            manager.End();
            var prize = DPopManager.GetBonusItem(manager.Level);
            Console.WriteLine("bonus " + manager.Bonus + ", " + manager.ItemList.Count + " tiles left");
            Console.WriteLine("score " + manager.Score + " against target " + manager.TargetScore + ", level up: " + manager.IsLevelUp);
            Console.WriteLine("prize " + prize.Type + " x" + prize.Qty + " at " + prize.Percent + "%");
        }

        /// <summary>
        /// Prints the board with row Row - 1 at the top; '.' is an empty cell.
        /// </summary>
        private static void Print(DPopManager manager)
        {
            for (int y = manager.Row - 1; y >= 0; y--)
            {
                var line = "";
                for (int x = 0; x < manager.Column; x++)
                {
                    var item = manager.ItemList.Find(s => s.X == x && s.Y == y);
                    line += (item == null ? "." : item.Color.ToString());
                }
                Console.WriteLine(line);
            }
        }
    }
}
