/*
 * Runs delete, rule-cleanup, retention-tag and policy writes against an archive email store for
 * remote callers holding the System role. Init must run first: it creates the DAL factory and VSS
 * writer listener that every operation reads, so an earlier call dereferences null fields. Each
 * operation takes a VSS participation object, refuses with ShutdownInProgress while shutdown is
 * under way, then opens an Archive connection for the database id and forwards the call. The
 * delete and rule methods wrap unexpected errors in DataStoreCoreException and pass existing ones
 * through, while the tag and policy setters let errors propagate as thrown. UnInit stops the
 * listener.
 */
using System;
using System.Security.Permissions;
using System.Diagnostics;
using System.Transactions;
using LANDETRO.VSS;

namespace Store.Core
{
	/// <summary>
	/// Deriving from MarshalByRefObject makes remote callers work on this server-side instance
	/// through a proxy rather than on a copy.
	/// </summary>
	public class EmailMessageManipulation : System.MarshalByRefObject, ML.Remoting.IRemotingComponent
	{
		#region Constructor

        private const string CATEGORY = "EmailMessageManipulation";

        /// <summary>
        /// Every constructor call overwrites this, so it refers to the most recently constructed
        /// object, which need not be the one CreateInstance returned earlier.
        /// </summary>
        private static EmailMessageManipulation INSTANCE = null;

        private Dal.DalEmailFactory emailDalFactory;
        private VssWriterListener vssWriterListener;

		public EmailMessageManipulation()
		{

			// creates singleton instance
            INSTANCE = this;
		}


        /// <summary>
        /// Create core instance
        /// </summary>
        /// <returns></returns>
        public static EmailMessageManipulation CreateInstance()
        {
            // check if object already exists or not
            if (INSTANCE == null)
            {
                // The constructor also assigns INSTANCE itself, so this assignment stores the same
                // reference again.
                INSTANCE = new EmailMessageManipulation();
            }
            
            return INSTANCE;
        }


        /// <summary>
        /// The demand runs before the body, so a caller whose current principal is not in the
        /// System role gets a SecurityException and nothing is traced or deleted.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = @"System")]
		public void DeleteMessage(Guid databaseId, int messageId)
		{
            Trace.WriteLine("DeleteMessage db[" + databaseId.ToString() + "] message[" + messageId + "]", CATEGORY);

			try
			{
                // The using block holds the participation object across the shutdown check and the
                // DAL call, and disposes it afterwards even when either throws.
                using (VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation())
                {
                    if (vssParticipation.Equals(VssWriterListener.VssParticipation.ShutdownInProgress))
                    {
                        Trace.WriteLine("DeleteMessage aborted as shutdown is in progress.", CATEGORY);
                        // Raised inside the try, so it reaches the DataStoreCoreException catch
                        // below and leaves unwrapped with its CoreError intact.
                        throw new DataStoreCoreException(CoreError.ShutdownInProgress);
                    }

                    // access DAL to delete message
                    Dal.IDalEmailProvider dalRS = emailDalFactory.CreateConnection(databaseId.ToString(), Dal.DataStoreOperation.Archive);
                    // The transaction type is Distibuted when CSHelper reports distributed
                    // transactions enabled and Local otherwise; the same choice is made in each
                    // write below except SetEmailPolicy.
                    dalRS.DeleteMessage(messageId, CSHelper.AreDistributedXACTEnabled() ? Dal.TransactionType.Distibuted : Dal.TransactionType.Local);
                }
			}
            catch (DataStoreCoreException)
            {
                // Without this rethrow, the general catch below would wrap core exceptions,
                // including ShutdownInProgress, and hide their CoreError behind a generic message.
                throw;
            }
			catch (Exception ex)
			{
                Trace.WriteLine("error: DeleteMessage() - " + ex.Message, CATEGORY);
				// Any other failure becomes a core exception whose text names the message and
				// database, with the original kept as the inner exception.
				throw new DataStoreCoreException("Delete message " + messageId + " from db " + databaseId.ToString() + " failed.", ex);
			}
		}
		

		 
        [PrincipalPermission(SecurityAction.Demand, Role=@"System")]
		public int DeleteMessages(Guid databaseId, DateTime archivedDate, string retentionRuleGuid)
		{
			int iRes=0;

            Trace.WriteLine("DeleteMessages db[" + databaseId.ToString() + "] date[" + archivedDate.ToString("yyyy-MM-dd HH:mm:ss") + "] retentionRuleGuid[" + retentionRuleGuid + "]", CATEGORY);

			try
			{
                using (VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation())
                {
                    if (vssParticipation.Equals(VssWriterListener.VssParticipation.ShutdownInProgress))
                    {
                        Trace.WriteLine("DeleteMessages is aborted as shutdown is in progress.", CATEGORY);
                        throw new DataStoreCoreException(CoreError.ShutdownInProgress);
                    }

                    // access DAL to delete messages
                    Dal.IDalEmailProvider dalRS = emailDalFactory.CreateConnection(databaseId.ToString(), Dal.DataStoreOperation.Archive);
                    // Whatever the provider's DeleteMessages returns is handed back unchanged;
                    // iRes keeps its initial 0 only if this line is never reached, and then an
                    // exception leaves the method instead.
                    iRes = dalRS.DeleteMessages(archivedDate, retentionRuleGuid, CSHelper.AreDistributedXACTEnabled() ? Dal.TransactionType.Distibuted : Dal.TransactionType.Local);
                }
			}
            catch (DataStoreCoreException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("error: DeleteMessages() - " + ex.Message, CATEGORY);
                throw new DataStoreCoreException("Delete messages from db " + databaseId.ToString() + " failed.", ex);
            }
			
			return iRes;
        }
        
        [PrincipalPermission(SecurityAction.Demand, Role = @"System")]
		public int RemoveInvalidRules(Guid databaseId, string ruleList)
		{
            int iRes = 0;

            Trace.WriteLine("RemoveInvalidRules db[" + databaseId.ToString() + "] ruleList[" + ruleList + "]", CATEGORY);

            try
            {
                using (VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation())
                {
                    if (vssParticipation.Equals(VssWriterListener.VssParticipation.ShutdownInProgress))
                    {
                        Trace.WriteLine("RemoveInvalidRules is aborted as shutdown is in progress.", CATEGORY);
                        throw new DataStoreCoreException(CoreError.ShutdownInProgress);
                    }

                    // access DAL to remove invalid rules
                    Dal.IDalEmailProvider dalRS = emailDalFactory.CreateConnection(databaseId.ToString(), Dal.DataStoreOperation.Archive);
                    // The rule list string goes to the provider as given, with no parsing or
                    // validation here.
                    iRes = dalRS.RemoveInvalidRules(ruleList, CSHelper.AreDistributedXACTEnabled() ? Dal.TransactionType.Distibuted : Dal.TransactionType.Local);
                }
            }
            catch (DataStoreCoreException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("error: RemoveInvalidRules() - " + ex.Message, CATEGORY);
                throw new DataStoreCoreException("Removal of invalid rules from db " + databaseId.ToString() + " failed.", ex);
            }
            
            return iRes;
        }
        
        [PrincipalPermission(SecurityAction.Demand, Role = @"System")]
		public void SetEmailRetentionTags(Guid databaseId, string retentionRuleGuid, DateTime archiveDate, string tags)
		{
            Trace.WriteLine("SetEmailRetentionTags db[" + databaseId.ToString() + "] retentionRule[" + retentionRuleGuid + "] archiveDate[" + archiveDate.ToString("yyyy-MM-dd HH:mm:ss") + "] tag[" + tags + "]", CATEGORY);

            // Unlike the delete methods there is no try/catch here, so DAL errors reach the caller
            // unwrapped.
            using (VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation())
            {
                if (vssParticipation.Equals(VssWriterListener.VssParticipation.ShutdownInProgress))
                {
                    Trace.WriteLine("SetEmailRetentionTags is aborted as shutdown is in progress.", CATEGORY);
                    throw new DataStoreCoreException(CoreError.ShutdownInProgress);
                }

                // access DAL to set retention tags
                Dal.IDalEmailProvider dalRS = emailDalFactory.CreateConnection(databaseId.ToString(), Dal.DataStoreOperation.Archive);
                // The tags string becomes the value of a System-type tag named RETENTION.
                dalRS.SetEmailRetentionTags(retentionRuleGuid, archiveDate, new Dal.Elements.Tag(Dal.Elements.TagType.System, "RETENTION", tags), CSHelper.AreDistributedXACTEnabled() ? Dal.TransactionType.Distibuted : Dal.TransactionType.Local);
            }
		}

        [PrincipalPermission(SecurityAction.Demand, Role = @"System")]
        public void SetEmailPolicy(Guid databaseId, int messageId, string retentionRuleId)
        {
            Trace.WriteLine("SetEmailPolicy db[" + databaseId.ToString() + "] msgId [" + messageId + "] retentionRule[" + retentionRuleId + "]", CATEGORY);

            using (VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation())
            {
                if (vssParticipation.Equals(VssWriterListener.VssParticipation.ShutdownInProgress))
                {
                    Trace.WriteLine("SetEmailPolicy is aborted as shutdown is in progress.", CATEGORY);
                    throw new DataStoreCoreException(CoreError.ShutdownInProgress);
                }

                // access DAL to save policy
                Dal.IDalEmailProvider dalRS = emailDalFactory.CreateConnection(databaseId.ToString(), Dal.DataStoreOperation.Archive);
                // No transaction type is passed here, unlike the other write operations: the
                // provider saves the policy in an upload transaction of its own.
                dalRS.BeginTransaction(Dal.TransactionOperation.StartUpload);
                // Any exception from saving or committing triggers a rollback, and the bare throw
                // rethrows the original exception with its stack trace.
                try
                {
                    dalRS.SavePolicy(messageId, retentionRuleId);
                    dalRS.EndTransaction(Dal.TransactionOperation.Commit);
                }
                catch
                {
                    dalRS.EndTransaction(Dal.TransactionOperation.Rollback);
                    throw;
                }
            }
        }

		#endregion



        #region IRemotingComponent Members

        /// <summary>
        /// ConfigDir is only traced; the method returns true whenever it finishes, and a failure
        /// creating the factory or listener throws instead of returning false.
        /// </summary>
        public bool Init(string ConfigDir)
        {
            Trace.WriteLine("Initialise [" + ConfigDir + "]", CATEGORY);

            this.emailDalFactory = Dal.DalEmailFactory.CreateInstance();

            // initialise VSS
            this.vssWriterListener = new VssWriterListener(CATEGORY, "LANDETRO.MailArchiver.Store");

            return true;
        }

        public void UnInit()
        {
            Trace.WriteLine("UnInit", CATEGORY);

            // Errors from stopping the listener are traced as warnings and swallowed, so a failing
            // Stop does not propagate out of UnInit.
            try
            {
                // shutdown VSS writer
                if (this.vssWriterListener != null)
                {
                    this.vssWriterListener.Stop();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("warning: UnInit ended with a warning - " + ex.Message, CATEGORY);
            }
        }

        #endregion
        #region IRemotingComponent Members


        /// <summary>
        /// Returning null gives this remoted object an infinite lease, so remoting never
        /// disconnects it after idle time.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        #endregion
    }
}
