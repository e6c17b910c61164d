/*
 * Holds Exchange polling settings, edits the list of excluded folder rules inside them, and turns
 * the whole object into XML text and back. Every edit follows the same path: GetFolderRules copies
 * the current list, FindByGuid locates a rule by its Guid in a fresh copy with the same order, the
 * copy is changed, and the private FolderRules setter writes it back into the polling object.
 * DisplayName and AllUsers are helpers for showing mailbox entries.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;

    [Serializable]
    [XmlRoot("UMPollingSettings", Namespace = "http://archiver.example/bradatro", IsNullable = false)]
    public class ExchangeHelper
    {
        //==============================================================================
        private BradaTro.CS.CSUMPolling csUMPolling;
        /// <summary>
        /// UMPolling is the only public read/write member, so it is the only member XmlSerializer
        /// writes in SaveXml and fills in LoadXml.
        /// </summary>
        public BradaTro.CS.CSUMPolling UMPolling
        {
            get { return this.csUMPolling; }
            set { this.csUMPolling = value; }
        }

        //==============================================================================
        private List<BradaTro.CS.FolderRule> FolderRules
        {
            // An absent polling object, a null list and an empty list all read as null, which
            // GetFolderRules turns into a new empty list.
            get { return ((csUMPolling == null) || (csUMPolling.ExcludeFolderRules == null) || (csUMPolling.ExcludeFolderRules.Count == 0)) ? null : csUMPolling.ExcludeFolderRules; }
            // The setter writes only when both the polling object and its existing list are
            // non-null; otherwise the assigned list is not stored and the edit has no effect.
            set { if ((csUMPolling != null) && (csUMPolling.ExcludeFolderRules != null)) csUMPolling.ExcludeFolderRules = value; }
        }

        //======================================================================
        public ExchangeHelper() : base() { }

        //======================================================================
        public ExchangeHelper(BradaTro.CS.CSUMPolling umPolling) : base()
        {
            csUMPolling = umPolling;
        }

        //====================================================================================================
        public List<BradaTro.CS.FolderRule> GetFolderRules()
        {
            // Both paths return a new list, so callers can change it without touching the stored
            // one until it is written back through FolderRules.
            List<BradaTro.CS.FolderRule> rules = new List<BradaTro.CS.FolderRule>();

            //==============================================================================
            if (FolderRules != null)
                rules = new List<BradaTro.CS.FolderRule>(this.csUMPolling.ExcludeFolderRules);

            //==============================================================================
            return rules;
        }//GetFolderRules

        //====================================================================================================
        public void UpdateFolderRule(BradaTro.CS.FolderRule newRule, string oldRuleGuid)
        {
            List<BradaTro.CS.FolderRule> rules = GetFolderRules();

            //==============================================================================
            int pos = FindByGuid(oldRuleGuid);
            // The index from FindByGuid fits this copy because both copies come from the same
            // stored list in the same order; an unknown oldRuleGuid appends newRule at the end.
            if (pos != -1)
                rules[pos] = newRule;
            else
                rules.Add(newRule);

            //==============================================================================
            FolderRules = rules;
        }//UpdateFolderRule

        //====================================================================================================
        public void DeleteFolderRule(string guid)
        {
            List<BradaTro.CS.FolderRule> rules = GetFolderRules();

            //==============================================================================
            int pos = FindByGuid(guid);
            // Deleting an unknown guid leaves the stored list untouched, since the write-back
            // happens only inside this branch.
            if (pos != -1)
            {
                rules.RemoveAt(pos);
                FolderRules = rules;
            }
        }//DeleteFolderRule

        //====================================================================================================
        public int FindByGuid(string guid)
        {
            // Matching ignores case using invariant culture, so "ABC-1" and "abc-1" find the same
            // rule; a null guid matches nothing and yields -1.
            List<BradaTro.CS.FolderRule> rules = GetFolderRules();

            //==============================================================================
            for (int pos = 0; pos < rules.Count; ++pos)
                if (rules[pos].Guid.Equals(guid, StringComparison.InvariantCultureIgnoreCase))
                    return pos;

            //==============================================================================
            return -1;
        }//FindByGuid

        //====================================================================================================
        public static bool AllUsers(BradaTro.CS.Mailbox user)
        {
            // True only when Data is exactly the single character "*"; any longer string, even one
            // starting with "*", is false.
            return ((user.Data.Length == 1) && user.Data.Equals("*"));
        }//AllUsers

        //====================================================================================================
        public string DisplayName(string value, bool user)
        {
            string res = string.Empty;

            //======================================================================
            BradaTro.Ada.Services.AdaInformation ai = new BradaTro.Ada.Services.AdaInformation();
            // The call context is entered for both branches and disposed when the if/else
            // finishes, because the using statement's body is the whole if/else; when user is
            // false the value is returned unchanged.
            using (BradaTro.Ada.Security.AdaCallContext.Enter(false))
                if (user)
                {
                    try
                    {
                        BradaTro.Ada.Security.AdaIdentity usr = ai.GetUserByID(value);
                        // For example an entry with display name "Sales Desk" and name "sales"
                        // gives "Sales Desk (sales)"; carriage returns and line feeds become
                        // spaces so the result stays on one line, and any lookup failure leaves
                        // the empty string.
                        res = string.Format("{0} ({1})", usr.DisplayName, usr.Name).Replace('\r', ' ').Replace('\n', ' ');
                    }
                    catch (Exception)
                    { }
                }
                else
                    res = value;

            //======================================================================
            return res;
        }//DisplayName

        //====================================================================================================
        public static string SaveXml(ExchangeHelper source)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ExchangeHelper));
            StringWriter StrWriter = null;

            //==============================================================================
            try
            {
                StrWriter = new StringWriter();
                serializer.Serialize(StrWriter, source);

                //==============================================================================
                return StrWriter.ToString();
            }
            finally
            {
                if (StrWriter != null)
                    StrWriter.Close();
            }
        }//SaveXml

        //====================================================================================================
        public static ExchangeHelper LoadXml(string source)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ExchangeHelper));
            StringReader reader = null;

            //==============================================================================
            try
            {
                reader = new StringReader(source);
                // The serializer builds the object through the parameterless constructor and then
                // sets UMPolling; malformed XML raises an exception, and the reader is still
                // closed by the finally block.
                return ((ExchangeHelper)serializer.Deserialize(reader));
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }//LoadXml
    }//class ExchangeHelper
