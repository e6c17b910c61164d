using System.IO;
using System.Text;
using BradaTro.Utilities;
using Xunit;

namespace Utilities.Tests
{
    public class HtmlFindTests
    {
        const string Html = "<html><body><p class=\"hidden\">Hello <b>world</b></p></body></html>";

        [Fact]
        public void SearchesTheTextNotTheMarkup()
        {
            Assert.True(HtmlFind.FindAny(Html, new[] { "world" }, false) >= 0);
            Assert.Equal(-1, HtmlFind.FindAny(Html, new[] { "hidden" }, false));
            var all = HtmlFind.FindAll(Html, new[] { "hello", "body" }, true);
            Assert.True(all.ContainsKey("hello"));
            Assert.False(all.ContainsKey("body"));
        }

        [Fact]
        public void LargeFileGoesThroughTempFile()
        {
            using (var t = new TempTree())
            {
                var sb = new StringBuilder("<html><body>");
                for (int i = 0; i < 9000; i++) sb.Append("<p>filler text</p>");
                sb.Append("<p>needle</p></body></html>");
                string f = t.File("big.htm", sb.ToString());
                Assert.True(new FileInfo(f).Length > 80 * 1024);
                Assert.True(HtmlFind.FindAnyInFile(f, new[] { "needle" }, false) > 0);
                Assert.Equal(-1, HtmlFind.FindAnyInFile(f, new[] { "body" }, false));
                var all = HtmlFind.FindAllInFile(f, new[] { "needle", "filler", "body" }, false);
                Assert.Single(all["needle"]);
                Assert.Equal(9000, all["filler"].Count);
                Assert.False(all.ContainsKey("body"));
            }
        }
    }
}
