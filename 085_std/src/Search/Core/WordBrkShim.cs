/*
 * A private constructor blocks outside instances; the class only holds a trace category string.
 */
namespace Search.Core
{
    public class WordBrkShim
    {
        private WordBrkShim()
        {
        }

        private static string _cat = "WordBrkShim";
    }
}
