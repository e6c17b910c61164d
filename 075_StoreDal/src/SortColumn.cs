/*
 * Folder message orderings, each column ascending then descending, numbered from zero.
 */
namespace Store.Dal
{
	public enum SortColumn
	{
		ReceivedDateAsc = 0,
		ReceivedDateDesc,
		SentDateAsc,
		SentDateDesc,
		SubjectAsc,
		SubjectDesc,
		RecipientAsc,
		RecipientDesc,
		SenderAsc,
		SenderDesc,
		SizeAsc,
		SizeDesc
	}
}
