/*
 * Operation kinds passed to IDalFactory.CreateConnection; Browse is zero.
 */
namespace Store.Dal
{
	public enum DataStoreOperation
	{
		Browse = 0,
		Archive,
		WELBETRAArchive
	}
}
