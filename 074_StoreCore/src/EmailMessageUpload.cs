using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

using BradaTro.CS;
using BradaTro.Enveloping;

using Store.Dal;
using Store.Dal.Elements.Email;
using Store.Exceptions;

namespace Store.Core
{
    /// <summary>
    /// The store's uploader: DataStorageResolver (SPSettings.xml) hands it the envelopes of one
    /// DLE upload transaction, keyed by the sender's name for each (the queue file of the
    /// envelope). Each envelope is saved with its body and source files through the DAL into the
    /// destination store (the transaction's store Guid, or else the store the retention rules pick,
    /// or else the active store). Attachments are kept as the message's attachment list; their
    /// content stays in the source, from which retrieval extracts it.
    ///
    /// Upload returns the keys it has dealt with (each with its message id, or 0 when a retention
    /// rule deletes the message at once), so the sender removes those from its queue; any failure
    /// rolls the whole transaction back and throws.
    /// </summary>
    public class EmailMessageUpload : IStoreUpload
    {
        private const string CATEGORY = "EmailMessageUpload";

        /// <summary>
        /// The target of a retention Delete action with no retention period: the message is not
        /// kept (Store.Retention.Retention).
        /// </summary>
        private const string DELETE_DATABASE = "65046387-ED06-429b-B4D1-65A9D1A4FB05";

        /// <summary>
        /// The item type of the WELBETRA uploader's .bix uploads, the bulk imports; the log submitter
        /// sends "EML" (SPSettings.xml).
        /// </summary>
        private const string IMPORT_TYPE = "welbetra.eml";

        private string destStoreGuid = string.Empty;
        private string itemType = string.Empty;

        #region IStoreUpload Members

        public string DestStoreGuid
        {
            get { return destStoreGuid; }
            set { destStoreGuid = value; }
        }

        public string ItemType
        {
            get { return itemType; }
            set { itemType = value; }
        }

        /// <summary>
        /// Binds the types of the upload stream. The sender may run other builds of the shared
        /// assemblies (BradaTro.Enveloping, mscorlib), so a type not found under its full assembly
        /// name is looked up in the loaded assembly of the same simple name.
        /// </summary>
        public Type ResolveType(string AssemblyName, string TypeName)
        {
            Type type = Type.GetType(string.Format("{0}, {1}", TypeName, AssemblyName), false);
            if (type != null)
                return type;

            string simpleName = new AssemblyName(AssemblyName).Name;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (string.Compare(assembly.GetName().Name, simpleName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    type = assembly.GetType(TypeName, false);
                    if (type != null)
                        return type;
                }
            }

            Trace.WriteLine(string.Format("warning: cannot resolve type [{0}] of [{1}]", TypeName, AssemblyName), CATEGORY);
            return null;
        }

        /// <summary>
        /// Saves every Envelope of the table; other entries are left out of the result.
        /// </summary>
        /// <param name="objects">sender's key to Envelope</param>
        /// <returns>sender's key to message id (0: not kept by a retention rule)</returns>
        public Hashtable Upload(Hashtable objects)
        {
            Trace.WriteLine(">>Upload |" + objects.Count + "| item(s) to [" + destStoreGuid + "]", CATEGORY);

            Hashtable envelopes = new Hashtable();
            foreach (DictionaryEntry entry in objects)
            {
                if (entry.Value is Envelope)
                    envelopes.Add(entry.Key, entry.Value);
                else
                    Trace.WriteLine("warning: item [" + entry.Key + "] is not an envelope and is skipped.", CATEGORY);
            }

            Hashtable rules = ResolveRules(envelopes);
            bool distributed = CSHelper.AreDistributedXACTEnabled();
            DalEmailFactory factory = DalEmailFactory.CreateInstance();
            Store.Dal.Mapper.EmailMessage mapper = new Store.Dal.Mapper.EmailMessage();
            Dictionary<string, IDalEmailProvider> providers = new Dictionary<string, IDalEmailProvider>(StringComparer.OrdinalIgnoreCase);
            Hashtable refs = new Hashtable();
            // E-mails archived per store, for the store audit (archived e-mails report).
            Dictionary<string, int> archived = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            try
            {
                foreach (DictionaryEntry entry in envelopes)
                {
                    Envelope envelope = (Envelope)entry.Value;
                    int messageId = 0;

                    foreach (KeyValuePair<string, string> target in GetTargets(rules[entry.Key] as Store.Retention.RetentionWrapper))
                    {
                        if (string.Compare(target.Key, DELETE_DATABASE, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            Trace.WriteLine("Item [" + entry.Key + "] is deleted by retention rule [" + target.Value + "] and not archived.", CATEGORY);
                            continue;
                        }

                        IDalEmailProvider provider;
                        if (!providers.TryGetValue(target.Key, out provider))
                        {
                            provider = OpenProvider(factory, target.Key, distributed);
                            providers.Add(target.Key, provider);
                        }

                        messageId = Save(mapper, provider, envelope, target.Value);
                        int count;
                        archived.TryGetValue(target.Key, out count);
                        archived[target.Key] = count + 1;
                        Trace.WriteLine("Item [" + entry.Key + "] archived as message [" + messageId + "] in store [" + target.Key + "]", CATEGORY);
                    }

                    refs.Add(entry.Key, messageId);
                }

                foreach (IDalEmailProvider provider in providers.Values)
                {
                    provider.EndTransaction(distributed ? TransactionOperation.Distributed : TransactionOperation.Commit);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("error: Upload failed, rolling back - " + e.Message, CATEGORY);
                foreach (IDalEmailProvider provider in providers.Values)
                {
                    try
                    {
                        provider.EndTransaction(distributed ? TransactionOperation.Distributed : TransactionOperation.Rollback);
                    }
                    catch (Exception re)
                    {
                        Trace.WriteLine("warning: rollback failed - " + re.Message, CATEGORY);
                    }
                }
                throw Wrap(e);
            }

#if STORE_AUDIT
            foreach (KeyValuePair<string, int> store in archived)
            {
                AuditHelper.AddAuditEntry(new Guid(store.Key), store.Value, string.Compare(itemType, IMPORT_TYPE, StringComparison.OrdinalIgnoreCase) == 0 ?
                    Store.Audit.AuditSource.Import : Store.Audit.AuditSource.Archive);
            }
#endif
            Trace.WriteLine("<<Upload: |" + refs.Count + "| item(s) done", CATEGORY);
            return refs;
        }

        #endregion

        /// <summary>
        /// Runs the envelopes through the retention and category rules. Without rules (or when the
        /// configuration cannot be read) every envelope gets no rule.
        /// </summary>
        private Hashtable ResolveRules(Hashtable envelopes)
        {
            try
            {
                CSDatabases csDatabases;
                CSRetention csRetention;
                CSCategory csCategory;
                CSHelper.GetCSDatabases(out csDatabases);
                CSHelper.GetCSRetention(out csRetention);
                CSHelper.GetCSCategory(out csCategory);
                if (csDatabases == null || csRetention == null || csRetention.Policies == null || csRetention.Policies.Length == 0)
                {
                    Trace.WriteLine("No retention rules configured.", CATEGORY);
                    return new Hashtable();
                }
                Store.Retention.Retention retention = new Store.Retention.Retention(csDatabases, csRetention, csCategory);
                return retention.ResolveMessageRule(BradaTro.CS.MessageType.Eml, envelopes);
            }
            catch (Exception e)
            {
                Trace.WriteLine("warning: retention rules not applied - " + e.Message, CATEGORY);
                return new Hashtable();
            }
        }

        /// <summary>
        /// The stores (with the retention rule Guid, or null) a message goes to. The transaction's
        /// store wins over the rules' choice; without either the active store takes it.
        /// </summary>
        private List<KeyValuePair<string, string>> GetTargets(Store.Retention.RetentionWrapper wrapper)
        {
            List<KeyValuePair<string, string>> targets = new List<KeyValuePair<string, string>>();
            if (wrapper != null)
            {
                foreach (Store.Retention.RuleDetails rule in wrapper.Rules)
                {
                    string db = string.IsNullOrEmpty(destStoreGuid) ? rule.DBGuid : destStoreGuid;
                    string ruleId = string.IsNullOrEmpty(rule.RuleGuid) ? null : rule.RuleGuid;
                    if (string.IsNullOrEmpty(db) || targets.Exists(t => string.Compare(t.Key, db, StringComparison.OrdinalIgnoreCase) == 0))
                        continue;
                    targets.Add(new KeyValuePair<string, string>(db, ruleId));
                }
            }

            if (targets.Count == 0)
            {
                string db = string.IsNullOrEmpty(destStoreGuid) ? CSHelper.GetActiveDatabase(BradaTro.CS.MessageType.Eml) : destStoreGuid;
                if (string.IsNullOrEmpty(db))
                {
                    Trace.WriteLine("error: no destination store and no active store.", CATEGORY);
                    throw new DataStoreCoreException(CoreError.UnkownDestination);
                }
                targets.Add(new KeyValuePair<string, string>(db, null));
            }
            return targets;
        }

        /// <summary>
        /// A writable store's provider with its upload transaction begun.
        /// </summary>
        private IDalEmailProvider OpenProvider(DalEmailFactory factory, string dbGuid, bool distributed)
        {
            if (CSHelper.IsReadOnly(dbGuid))
            {
                Trace.WriteLine("error: store [" + dbGuid + "] is read only.", CATEGORY);
                throw new DataStoreCoreException(CoreError.StoreIsReadOnly);
            }

            IDalEmailProvider provider = factory.CreateConnection(dbGuid, DataStoreOperation.Archive);
            if (provider == null)
            {
                throw new DataStoreCoreException(CoreError.UnkownDestination);
            }
            provider.BeginTransaction(distributed ? TransactionOperation.Distributed : TransactionOperation.StartUpload);
            return provider;
        }

        /// <summary>
        /// Saves one envelope; the body and source files are read where the envelope names them.
        /// </summary>
        private int Save(Store.Dal.Mapper.EmailMessage mapper, IDalEmailProvider provider, Envelope envelope, string ruleId)
        {
            DetailedMessage message = EnvelopeConverter.ToMessage(envelope);

            Body body;
            Stream bodyStream = null;
            Stream sourceStream = null;
            try
            {
                if (envelope.Body == null || envelope.Body.Type == BradaTro.Enveloping.BodyType.Empty || string.IsNullOrEmpty(envelope.Body.File))
                {
                    body = new Body(Store.Dal.Elements.Email.BodyType.Empty, envelope.Body == null ? null : envelope.Body.Charset);
                    bodyStream = new MemoryStream(new byte[0]);
                }
                else
                {
                    body = new Body(EnvelopeConverter.ToDal(envelope.Body.Type), envelope.Body.Charset);
                    bodyStream = new FileStream(envelope.Body.File, FileMode.Open, FileAccess.Read, FileShare.Read);
                }

                if (envelope.Source == null || string.IsNullOrEmpty(envelope.Source.File) || !File.Exists(envelope.Source.File))
                {
                    Trace.WriteLine("error: source file of [" + message.InetMessageId + "] not found.", CATEGORY);
                    throw new DalException(DalError.SourceFileNotFound);
                }
                string signature = (envelope.SourceSignature == null || envelope.SourceSignature.Signature == null) ?
                    string.Empty : Convert.ToBase64String(envelope.SourceSignature.Signature);
                Source source = new Source(envelope.Source.Compressed, signature);
                sourceStream = new FileStream(envelope.Source.File, FileMode.Open, FileAccess.Read, FileShare.Read);

                return mapper.Save(provider, message, body, source, bodyStream, sourceStream, ruleId);
            }
            finally
            {
                if (bodyStream != null)
                    bodyStream.Close();
                if (sourceStream != null)
                    sourceStream.Close();
            }
        }

        /// <summary>
        /// A lock or deadlock becomes UploadDeadLockError, which senders retry; other DAL failures
        /// become UploadError; the store's own errors pass unchanged.
        /// </summary>
        private static Exception Wrap(Exception e)
        {
            if (e is DataStoreCoreException)
                return e;

            DalException dal = e as DalException;
            if (dal != null)
            {
                int id = dal.GetMessageEventLogID();
                if (id == (int)DalError.UploadFailedLocked || id == (int)DalError.DatabaseDeadlock)
                    return new DataStoreCoreException(CoreError.UploadDeadLockError, e);
            }
            return new DataStoreCoreException(CoreError.UploadError, e);
        }
    }
}
