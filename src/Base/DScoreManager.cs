using System.Collections.Generic;

namespace Love.Base
{
    /// <summary>
    /// Shared base of a level's manager: the board's items, the score so far and the score the
    /// level asks for. The derived manager sets all three.
    /// </summary>
    public class DScoreManager<T> where T : DItemBase
    {
        private List<T> _ItemList;
        public List<T> ItemList
        {
            get { return _ItemList; }
            protected set { _ItemList = value; }
        }

        private int _Score;
        public int Score
        {
            get { return _Score; }
            protected set { _Score = value; }
        }

        private int _TargetScore;
        public int TargetScore
        {
            get { return _TargetScore; }
            protected set { _TargetScore = value; }
        }
    }
}
