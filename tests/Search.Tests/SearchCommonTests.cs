using System.IO;
using Search.Common;
using Xunit;

namespace Search.Tests
{
	public class SearchCommonTests
	{
		[Fact]
		public void FailedMessagesRoundTripWithoutDoubles()
		{
			using (TempDir dir = new TempDir())
			{
				string file = Path.Combine(dir.Path, "failedMessages.xml");
				FailedMessages messages = new FailedMessages();
				messages.AddFailedMessage(new FailedMessage(7));
				messages.AddFailedMessage(new FailedMessage(9));
				messages.AddFailedMessage(new FailedMessage(7));
				FailedMessages.Save(file, messages);

				// Management passes the index root folder, the indexer the file.
				Assert.Equal(2, FailedMessages.Load(dir.Path).Messages.Length);
				FailedMessages loaded = FailedMessages.Load(file);
				Assert.Equal(9, loaded.Messages[1].MessageId);
				loaded.RemoveFailedMessages();
				Assert.Empty(loaded.Messages);
			}
		}

		[Fact]
		public void SearchExceptionCarriesItsEventId()
		{
			SearchException e = new SearchException(SearchError.IndexingCancelled);
			Assert.Equal((int)SearchError.IndexingCancelled, e.GetMessageEventLogID());
			Assert.Equal(0, new SearchException("free text").GetMessageEventLogID());
		}
	}
}
