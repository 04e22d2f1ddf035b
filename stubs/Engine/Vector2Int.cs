// Stand-in for UnityEngine.Vector2Int.
namespace UnityEngine
{
    public struct Vector2Int
    {
        public int x;
        public int y;

        public Vector2Int(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Here any index other than 0 gives y. Unity throws for an index other than 0 or 1.
        /// </summary>
        public int this[int index] => index == 0 ? x : y;

        public override string ToString() => "(" + x + ", " + y + ")";
    }
}
