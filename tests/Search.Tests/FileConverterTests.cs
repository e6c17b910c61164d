using System.IO;
using System.Text;
using dtSearch.Engine;
using Xunit;

namespace Search.Tests
{
	public class FileConverterTests
	{
		[Fact]
		public void HtmlBytesBecomeText()
		{
			// As HtmlFind calls it.
			FileConverter converter = new FileConverter();
			converter.InputBytes = Encoding.UTF8.GetBytes("<html><head><style>p{}</style></head><body><p>Caf&eacute; &amp; bar</p><script>var x;</script><div>next</div></body></html>");
			converter.OutputToString = true;
			converter.OutputFormat = OutputFormats.itUTF8;
			converter.Flags = ConvertFlags.dtsConvertInputIsHtml | ConvertFlags.dtsConvertInputIsNotHtml;
			Assert.True(converter.Execute());
			Assert.Equal("Café & bar\n\nnext", converter.OutputString);
			Assert.Equal(TypeId.it_HTML, converter.DetectedTypeId);
		}

		[Fact]
		public void FileToFileAndUnsupportedType()
		{
			string input = Path.GetTempFileName();
			string output = Path.GetTempFileName();
			try
			{
				File.WriteAllText(input, "<p>large &lt;body&gt;</p>", Encoding.GetEncoding(1252));
				FileConverter converter = new FileConverter();
				converter.InputFile = input;
				converter.OutputFile = output;
				converter.OutputFormat = OutputFormats.itUTF8;
				converter.Flags = ConvertFlags.dtsConvertInputIsHtml | ConvertFlags.dtsConvertInputIsNotHtml;
				Assert.True(converter.Execute());
				Assert.Equal("large <body>", File.ReadAllText(output, Encoding.UTF8));

				// As TextConverter converts an attachment: a PDF fails quietly.
				converter.InputTypeId = 0;
				converter.InputBytes = Encoding.ASCII.GetBytes("%PDF-1.4 \0\0 binary");
				converter.Flags = (ConvertFlags)4;
				converter.OutputToString = true;
				Assert.False(converter.Execute());
				Assert.True(converter.Errors.Count > 0);
			}
			finally
			{
				File.Delete(input);
				File.Delete(output);
			}
		}
	}
}
