using System.Globalization;
using System.Threading;
using System.Xml;
using Xunit;

namespace WebLibraries.Tests
{
	public class TreeStringsTests
	{
		[Fact]
		public void ProcessTreeStrings_TranslatesKnownNamesAndLeavesOthers()
		{
			Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<FEConfiguration><Nodes><Node Name='ArchiveStoresManagement' PageDescription='Last7days'>" +
				"<Node Name='MailbooxesSentItems'/><Node Name='MyOwnFolder' PageDescription='kept as written'/></Node></Nodes></FEConfiguration>");

			MarResources.ResourceHelper.processTreeStrings(ref doc);

			XmlElement top = (XmlElement)doc.SelectSingleNode("//Nodes/Node");
			Assert.Equal("Archive Stores Management", top.GetAttribute("Name"));
			Assert.Equal("Last 7 days", top.GetAttribute("PageDescription"));
			Assert.Equal("Mailboxes Sent Items", ((XmlElement)top.ChildNodes[0]).GetAttribute("Name"));
			Assert.Equal("MyOwnFolder", ((XmlElement)top.ChildNodes[1]).GetAttribute("Name"));
			Assert.Equal("kept as written", ((XmlElement)top.ChildNodes[1]).GetAttribute("PageDescription"));
		}
	}
}
