/*
 * Searches text for a list of words by building a Corasik instance over the list and attaching a
 * handler to its WordFound event. The FindAny methods use MatchAnyHandler and return one position
 * or -1, while the FindAll methods use MatchAndRememberHandler and return every reported position
 * per word. Each call builds a fresh Corasik instance and handler, so no state carries over
 * between calls. The file overloads open a StreamReader and close it when the search returns.
 */
using System.Collections.Generic;
using System.IO;

namespace BradaTro.Utilities
{
    public class TextFind
    {
        private const string _cat = "TextFind";

        /// <summary>
        /// Returns first posisition of founded word from list register. If not found, returns -1 
        /// </summary>
        public static int FindAny(string sourceString, string[] wordsList, bool substringSearch) {
            System.Diagnostics.Trace.WriteLine("FindAnyInString: , words: " + wordsList.Length, _cat);
            // The substringSearch flag is passed to Corasik unchanged; this class does not
            // interpret it.
            Corasik algorithm = new Corasik(wordsList, substringSearch);
            MatchAnyHandler handler = new MatchAnyHandler();
            // The handler must be attached before Search, because its result is set only by
            // WordFound calls raised during the search.
            algorithm.WordFound += handler.algorithm_WordFound;
            algorithm.Search(sourceString);
            return handler.PositionFound;
        }


        public static int FindAny(StreamReader source, string[] wordsList, bool substringSearch) {
            System.Diagnostics.Trace.WriteLine("FindAnyInStream: , words: " + wordsList.Length, _cat);
            Corasik algorithm = new Corasik(wordsList, substringSearch);
            MatchAnyHandler handler = new MatchAnyHandler();
            algorithm.WordFound += handler.algorithm_WordFound;
            algorithm.Search(source);
            return handler.PositionFound;
        }


        public static int FindAnyInFile(string inFile, string[] wordsList, bool substringSearch) {
            System.Diagnostics.Trace.WriteLine("FindAnyInFile: " + inFile + ", words: " + wordsList.Length, _cat);
            // StreamReader(string) decodes as UTF-8 and honours a byte-order mark; unlike
            // HtmlFind, no format conversion is done, so markup in the file is searched as plain
            // text.
            using (StreamReader src = new StreamReader(inFile))
            {
                return FindAny(src, wordsList, substringSearch);
            }
        }

        /// <summary>
        /// Returns all found words and positions in source text. If nothing found, return empty dictionary.
        /// </summary>
        public static Dictionary<string, List<int>> FindAll(string sourceString, string[] wordsList, bool substringSearch)
        {
            System.Diagnostics.Trace.WriteLine("FindAllInString: , words: " + wordsList.Length, _cat);
            Corasik algorithm = new Corasik(wordsList, substringSearch);
            MatchAndRememberHandler handler = new MatchAndRememberHandler();
            algorithm.WordFound += handler.algorithm_WordFound;
            algorithm.Search(sourceString);
            // The handler's dictionary is returned as is; it stays empty when WordFound never
            // fires.
            return handler.PositionsFound;
        }


        public static Dictionary<string, List<int>> FindAll(StreamReader source, string[] wordsList, bool substringSearch)
        {
            System.Diagnostics.Trace.WriteLine("FindAllInStream: , words: " + wordsList.Length, _cat);
            Corasik algorithm = new Corasik(wordsList, substringSearch);
            MatchAndRememberHandler handler = new MatchAndRememberHandler();
            algorithm.WordFound += handler.algorithm_WordFound;
            algorithm.Search(source);
            return handler.PositionsFound;
        }

        
        public static Dictionary<string, List<int>> FindAllInFile(string inFile, string[] wordsList, bool substringSearch) {
            System.Diagnostics.Trace.WriteLine("FindAllInFile: " + inFile + ", words: " + wordsList.Length, _cat);
            using (StreamReader src = new StreamReader(inFile))
            {
                return FindAll(src, wordsList, substringSearch);
            }
        }
    }
}
