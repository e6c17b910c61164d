/*
 * Runs daily retention for one message type in one database. It loads the retention settings from
 * the local cache, then takes the first enabled policy whose message type matches. It removes
 * invalid rules, then runs the delete actions of each enabled rule against a cutoff date.
 * Deletions that remove messages are written to the audit trail. csRetention is shared state that
 * LoadCSSettings must fill before PerformDailyMaintenance or GetRuleIDs read it. Every failure is
 * traced under CATEGORY and never rethrown to the caller.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using Store.Maintenance.Base;
using BradaTro.Ada.Elements;
using BradaTro.Ada.Security;
using BradaTro.CS;
using Store.Core;

namespace Store.Retention
{
    /// <summary>
    /// This is the delete messages implementation of the maintenance base interface
    /// </summary>
    public class Maintenance : IMaintenance
    { 
        /// <summary>
        /// Trace category used for every message this class writes.
        /// </summary>
        private const string CATEGORY = "RetentionMaintenance";  
        private const int PAGESIZE = 1;
        /// <summary>
        /// Replaced with a new cache object on every LoadCSSettings call.
        /// </summary>
        private BradaTro.CS.CSLocalCache csCoordinator;
        /// <summary>
        /// Set only by LoadCSSettings and read by PerformDailyMaintenance and GetRuleIDs, so it
        /// stays null until settings have been loaded once.
        /// </summary>
        private BradaTro.CS.CSRetention csRetention;

        /// <summary>
        /// Initializes the retention maintenance task
        /// </summary>
        /// <param name="configString"></param>
        public Maintenance(string configString)
        {
            System.Diagnostics.Trace.WriteLine("Initializing", CATEGORY);
        }

        /// <summary>
        /// Provides access to the maintenance task description
        /// </summary>
        public string Description
        {
            get { return "Retention Maintenace"; }
        }

        /// <summary>
        /// Retention performs no regular maintenance
        /// </summary>
        public void PerformMaintenance(MessageType msgType, string dbGuid)
        {

        }

        /// <summary>
        /// Performs Retention tasks
        /// </summary>
        public void PerformDailyMaintenance(MessageType msgType, string dbGuid)
        {
            DateTime dtArchiveDate;
            int deletedItemsCount = 0;

            // The outer handler catches failures that escape LoadCSSettings, such as
            // non-configuration exceptions, so the caller never sees an exception.
            try
            {
                this.LoadCSSettings();
                if (csRetention.Enabled == true)
                {                              
                    // A null OnHold counts as not on hold; a held retention is traced with the
                    // same not-enabled message as a disabled one.
                    if (csRetention.OnHold.HasValue == false || csRetention.OnHold.Value == false)
                    {
                        EmailMessageManipulation mm = EmailMessageManipulation.CreateInstance();
                        // A malformed dbGuid makes new Guid throw FormatException here, which
                        // skips all remaining policies for this run.
                        try
                        {
                            
                            // Message types are matched through CompareTo, so equality means a
                            // result of zero.
                            for (int i = 0; i < csRetention.Policies.Length; i++)
                            {
                                if (csRetention.Policies[i].MessageType.CompareTo(msgType) == 0)
                                {
                                    if (csRetention.Policies[i].Enabled == true)
                                    {
                                        System.Diagnostics.Trace.WriteLine(string.Format("Removing invalid rules from database [{0}] >>", dbGuid), CATEGORY);
                                        // Passes the comma-joined GUIDs of every rule, enabled or
                                        // not, from all enabled policies of this type; the
                                        // returned count is only traced.
                                        deletedItemsCount = mm.RemoveInvalidRules(new Guid(dbGuid), GetRuleIDs(msgType));
                                        if (deletedItemsCount == 0)
                                            System.Diagnostics.Trace.WriteLine("No invalid rules", CATEGORY);
                                        else
                                            System.Diagnostics.Trace.WriteLine(string.Format("[{0}] rows removed", deletedItemsCount), CATEGORY);

                                        // Rules are processed in configuration order, and disabled
                                        // rules are skipped.
                                        for (int r = 0; r < csRetention.Policies[i].Rules.Length; r++)
                                        {
                                            if (csRetention.Policies[i].Rules[r].Enabled == true)
                                            {
                                                for (int j = 0; j < csRetention.Policies[i].Rules[r].Actions.Length; j++)
                                                {
                                                    // Each action has its own handler, so one failing
                                                    // action is traced and the following actions and
                                                    // rules still run.
                                                    try
                                                    {
                                                        // The cutoff is RetentionPeriod days before now,
                                                        // pushed to the last millisecond of that day. For
                                                        // example, a 30-day period run on day D gives
                                                        // 23:59:59.999 of day D-30, so the whole of that day
                                                        // falls inside the cutoff.
                                                        dtArchiveDate = DateTime.Now.AddDays(-csRetention.Policies[i].Rules[r].Actions[j].RetentionPeriod);
                                                        dtArchiveDate = new DateTime(dtArchiveDate.Year, dtArchiveDate.Month, dtArchiveDate.Day, 23, 59, 59, 999);
                                                        System.Diagnostics.Trace.WriteLine(string.Format("[{0}] messages with ruleID [{1}], archive date [{2}], database [{3}]", csRetention.Policies[i].Rules[r].Actions[j].Type, csRetention.Policies[i].Rules[r].Guid, dtArchiveDate.ToShortDateString(), dbGuid), CATEGORY);
                                                        // Only ActionType.Delete performs work; other action
                                                        // types fall through to the completion trace.
                                                        switch (csRetention.Policies[i].Rules[r].Actions[j].Type)
                                                        {
                                                            case ActionType.Delete: deletedItemsCount = mm.DeleteMessages(new Guid(dbGuid), dtArchiveDate, csRetention.Policies[i].Rules[r].Guid); 
                                                                // An audit entry is written only when rows were
                                                                // deleted, and it records the serialized rule and
                                                                // the deleted count.
                                                                if (deletedItemsCount != 0)
                                                                {
                                                                    BradaTro.Store.AuditDataUpload.AddAuditTrail("LANDETRO.MailArchiver.Store",
                                                                        new Guid(dbGuid), new Guid(csRetention.Policies[i].Rules[r].Guid),
                                                                        csRetention.Policies[i].Rules[r].Description,
                                                                        SaveXml(csRetention.Policies[i].Rules[r]),
                                                                        deletedItemsCount);
                                                                }
                                                                break;
                                                        }
                                                        System.Diagnostics.Trace.WriteLine(string.Format("[{0}] successfully completed on [{1}] messages", csRetention.Policies[i].Rules[r].Actions[j].Type, deletedItemsCount), CATEGORY);
                                                    }
                                                    catch (Exception exc)
                                                    {
                                                        System.Diagnostics.Trace.WriteLine(string.Format("Error : [{0}] failed. [{1}]", csRetention.Policies[i].Rules[r].Actions[j].Type, exc.Message), CATEGORY);
                                                        continue;
                                                    }
                                                }
                                            }
                                        }
                                        // Stops after the first enabled matching policy, so later
                                        // policies for the same message type are never run.
                                        break;
                                    }
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            // Catches errors from the message manipulation calls outside the
                            // per-action handlers, such as rule removal, and ends processing for
                            // this database.
                            System.Diagnostics.Trace.WriteLine(string.Format("Error : Performing daily maintenance on database [{0}]. {1}", dbGuid, exc.Message), CATEGORY);
                        }
                    }
                    else
                        System.Diagnostics.Trace.WriteLine("Retention is not enabled", CATEGORY);
                }
                else
                    System.Diagnostics.Trace.WriteLine("Retention is not enabled", CATEGORY);
            }            

            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Error performing daily maintenance: {0}", ex.Message), CATEGORY);                
            }
        }

        /// <summary>
        /// Reads the Retention settings inside an AdaCallContext scope that the using block
        /// disposes. A ConfigurationException falls back to GetSafeRetention, while other
        /// exceptions reach the caller's handler.
        /// </summary>
        private void LoadCSSettings()
        {
            System.Diagnostics.Trace.WriteLine("Loading CS Retention Settings from local cache >> ", CATEGORY);
            csCoordinator = new CSLocalCache();
            using (BradaTro.Ada.Security.AdaCallContext.Enter(true))
            {
                try
                {
                    csRetention = csCoordinator.Retention;
                    System.Diagnostics.Trace.WriteLine("CS Retention Settings loaded successfully ", CATEGORY);
                }
                catch (BradaTro.Exceptions.ConfigurationException cfgE)
                {
                    csRetention = csCoordinator.GetSafeRetention();
                    System.Diagnostics.Trace.WriteLine("Warning: CS Retention Settings loaded in safe mode: " + cfgE.Message, CATEGORY);
                }
            }
        }

        /// <summary>
        /// Builds a comma-separated list of rule GUIDs from every enabled policy matching msgType,
        /// with disabled rules included. The first rule formats a null prefix as empty, so rules a
        /// and b give "a" and then "a,b". The result is null when no rule matches.
        /// </summary>
        private string GetRuleIDs(MessageType msgType)
        {
            string ruleIDs = null;
            for (int i = 0; i < csRetention.Policies.Length; i++)
            {
                if (csRetention.Policies[i].MessageType.CompareTo(msgType) == 0)
                {
                    if (csRetention.Policies[i].Enabled == true)
                    {
                        for (int r = 0; r < csRetention.Policies[i].Rules.Length; r++) 
                        {
                            ruleIDs = string.Format("{0}{1}", ruleIDs != null ? ruleIDs + "," : ruleIDs, csRetention.Policies[i].Rules[r].Guid); 
                        }
                    }
                }
            }
            return ruleIDs;
        }

        /// <summary>
        /// Serializes a rule to an XML string under the given default namespace for the audit
        /// trail.
        /// </summary>
        private string SaveXml(BradaTro.CS.Rule rule)
        {
            XmlSerializer mySerializer =
                      new XmlSerializer(typeof(BradaTro.CS.Rule), "http://www.landetro.com/bradatro");
            StringWriter stringWriter = null;

            try
            {
                stringWriter = new StringWriter();
                mySerializer.Serialize(stringWriter, rule);

                // The text is read before the finally block closes the writer.
                return stringWriter.ToString();

            }
            finally
            {
                // Closing in finally releases the writer even when Serialize throws.
                if (stringWriter != null)
                    stringWriter.Close();
            }
        }
    }
}
