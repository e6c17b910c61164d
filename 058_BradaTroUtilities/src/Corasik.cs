using System;
using System.Collections.Generic;
using System.IO;

namespace BradaTro.Utilities
{
    /// <summary>
    /// Multi-word matcher over a trie of the listed words (Aho-Corasick style: every open match
    /// is advanced with each character, so the text is read once). Matching ignores case. With
    /// substringSearch false a word only matches when it is not preceded or followed by a letter
    /// or digit. WordFound is raised with the word as listed and the position of its first
    /// character; the handler returns false to stop the search.
    /// </summary>
    public class Corasik
    {
        private const string _cat = "Corasik";
        private readonly Node root = new Node();
        private readonly bool substringSearch;

        public event WordFoundDelegate WordFound;

        public Corasik(string[] words, bool substringSearch)
        {
            this.substringSearch = substringSearch;
            if (words == null)
                return;
            foreach (string word in words)
            {
                if (String.IsNullOrEmpty(word))
                    continue;
                Node node = root;
                foreach (char c in word)
                {
                    char key = Char.ToLowerInvariant(c);
                    Node next;
                    if (!node.children.TryGetValue(key, out next))
                    {
                        next = new Node();
                        node.children[key] = next;
                    }
                    node = next;
                }
                // The first spelling listed is the one reported.
                if (node.word == null)
                    node.word = word;
            }
        }

        /// <summary>
        /// Searches a whole string.
        /// </summary>
        public void Search(string text)
        {
            if (text == null)
                return;
            Search(new StringReader(text));
        }

        /// <summary>
        /// Searches the reader to its end (or until a handler stops the search).
        /// </summary>
        public void Search(StreamReader reader)
        {
            if (reader == null)
                return;
            Search((TextReader)reader);
        }

        private struct Open
        {
            public Node node;
            public int start;
        }

        private void Search(TextReader reader)
        {
            List<Open> open = new List<Open>();
            List<Open> next = new List<Open>();
            // Matches are held until the character after them is known (whole-word check).
            List<Open> ended = new List<Open>();
            List<Open> endedNext = new List<Open>();
            char prev = ' ';
            int position = 0;
            int ch;
            while ((ch = reader.Read()) != -1)
            {
                char c = (char)ch;
                bool isWordChar = Char.IsLetterOrDigit(c);

                // Matches that ended on the previous character are complete now.
                foreach (Open e in ended)
                {
                    if (substringSearch || !isWordChar)
                    {
                        if (!Report(e.node.word, e.start))
                            return;
                    }
                }
                ended.Clear();

                if (substringSearch || !Char.IsLetterOrDigit(prev))
                {
                    open.Add(new Open { node = root, start = position });
                }

                char key = Char.ToLowerInvariant(c);
                next.Clear();
                foreach (Open o in open)
                {
                    Node child;
                    if (o.node.children.TryGetValue(key, out child))
                    {
                        Open n = new Open { node = child, start = o.start };
                        next.Add(n);
                        if (child.word != null)
                            endedNext.Add(n);
                    }
                }
                List<Open> t = open; open = next; next = t;
                t = ended; ended = endedNext; endedNext = t;
                endedNext.Clear();

                prev = c;
                position++;
            }
            // End of text counts as a word boundary.
            foreach (Open e in ended)
            {
                if (!Report(e.node.word, e.start))
                    return;
            }
        }

        private bool Report(string word, int position)
        {
            WordFoundDelegate handler = WordFound;
            if (handler == null)
                return true;
            return handler(word, position);
        }
    }
}
