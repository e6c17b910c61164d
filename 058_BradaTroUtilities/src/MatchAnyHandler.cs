/*
 * Records the position passed to algorithm_WordFound and returns false; PositionFound stays -1
 * when nothing is reported.
 */
namespace BradaTro.Utilities
{
    class MatchAnyHandler
    {
        private int positionFound = -1;
        public int PositionFound
        {
            get { return positionFound; }
        }

        internal bool algorithm_WordFound(string word, int position)
        {
            positionFound = position;
            return false; // stop finding
        }                
    }
}
