/*
 * Holds child Nodes keyed by character plus a word string.
 */
using System.Collections.Generic;

namespace BradaTro.Utilities
{
    class Node
    {
        public Dictionary<char, Node> children = new Dictionary<char, Node>();
        public string word;
    }
}
