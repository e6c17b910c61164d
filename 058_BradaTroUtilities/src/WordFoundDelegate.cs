/*
 * Callback shape for a found word and position, returning bool.
 */
namespace BradaTro.Utilities
{
    public delegate bool WordFoundDelegate(string word, int position);    
}
