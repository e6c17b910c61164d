// Stand-in for Redemption's RDOFolder2 (see MailStore.cs): the folder with Redemption's second
// folder interface, kind and ICS synchronization. Every folder the stand-in hands out is one.
namespace Redemption
{
	public class RDOFolder2 : RDOFolder
	{
		internal RDOFolder2(RDOStore store, string relative)
			: base(store, relative)
		{
		}

		/// <summary>The stand-in has no search folders.</summary>
		public rdoFolderKind FolderKind
		{
			get { return rdoFolderKind.olFolderGeneric; }
		}

		public IRDOFolderSynchronizer ExchangeSynchonizer
		{
			get { return new FolderSynchronizer(this); }
		}
	}
}
