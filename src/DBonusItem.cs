/*
 * Plain data for one level's bonus: a DBonusType of none, diamond, magic or refresh, a quantity
 * and a percent. DPopManager.GetBonusItem fills one in for each level.
 */
using System;

namespace Love.Pop
{
    public enum DBonusType
    {
        None = 0,
        Diamond = 1,
        Magic = 2,
        Refresh = 3
    }

    public class DBonusItem
    {
        private DBonusType _Type;
        public DBonusType Type
        {
            get { return _Type; }
            set { _Type = value; }
        }

        private int _Qty;
        public int Qty
        {
            get { return _Qty; }
            set { _Qty = value; }
        }

        private int _Percent;
        public int Percent
        {
            get { return _Percent; }
            set { _Percent = value; }
        }


    }
}
