namespace Love.Base
{
    /// <summary>
    /// Shared base of a board tile: its column X, its row Y and its colour index.
    /// </summary>
    public class DItemBase
    {
        private int _X;
        public int X
        {
            get { return _X; }
            set { _X = value; }
        }

        private int _Y;
        public int Y
        {
            get { return _Y; }
            set { _Y = value; }
        }

        private int _Color;
        public int Color
        {
            get { return _Color; }
            set { _Color = value; }
        }
    }
}
