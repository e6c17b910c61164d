/*
 * Collects each match passed to algorithm_WordFound into a dictionary from word to its positions,
 * in the order reported; TextFind.FindAll creates one per search and returns the dictionary it
 * filled.
 */
using System.Collections.Generic;

namespace BradaTro.Utilities
{
    class MatchAndRememberHandler
    {
        private Dictionary<string, List<int>> positionsFound = new Dictionary<string, List<int>>();
        public Dictionary<string, List<int>> PositionsFound
        {
            get { return positionsFound; }            
        }

        internal bool algorithm_WordFound(string word, int position)
        {
            List<int> items;
            // TryGetValue leaves items null for a word not yet seen, so its first position starts
            // a new list.
            positionsFound.TryGetValue(word, out items);
            if (items == null) {
                items = new List<int>();                
            }
            items.Add(position);
            positionsFound[word] = items;
            return true; // continue finding
        }        
    }
}
