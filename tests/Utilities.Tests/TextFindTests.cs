using System.IO;
using BradaTro.Utilities;
using Xunit;

namespace Utilities.Tests
{
    public class TextFindTests
    {
        const string Text = "Our Contract for the contractor; see CONTRACT.";

        [Fact]
        public void FindAnyWholeWordsOrSubstrings()
        {
            // Whole words only: "contractor" does not count for "contract", case is ignored.
            Assert.Equal(4, TextFind.FindAny(Text, new[] { "contract" }, false));
            Assert.Equal(-1, TextFind.FindAny(Text, new[] { "tract" }, false));
            Assert.Equal(7, TextFind.FindAny(Text, new[] { "tract" }, true));
            Assert.Equal(0, TextFind.FindAny(Text, new[] { "zzz", "our" }, false));
        }

        [Fact]
        public void FindAllCollectsEveryPosition()
        {
            var all = TextFind.FindAll(Text, new[] { "contract", "see", "the contractor" }, false);
            Assert.Equal(new[] { 4, 37 }, all["contract"]);
            Assert.Equal(new[] { 17 }, all["the contractor"]);
            Assert.Equal(new[] { 33 }, all["see"]);

            var sub = TextFind.FindAll(Text, new[] { "contract" }, true);
            Assert.Equal(new[] { 4, 21, 37 }, sub["contract"]);
        }

        [Fact]
        public void FindAnyInFileReadsTheFile()
        {
            using (var t = new TempTree())
            {
                string f = t.File("body.txt", "line one\nsecret word here");
                Assert.Equal(9, TextFind.FindAnyInFile(f, new[] { "secret" }, false));
                Assert.Equal(-1, TextFind.FindAnyInFile(f, new[] { "missing" }, false));
            }
        }
    }
}
