/*
 * Wraps a single folder rule in a FolderRuleHolder root element so one rule can be stored as an
 * XML string and read back. Both constructors are private, so outside code never creates a holder;
 * SaveXml builds one around the given rule and LoadXml unwraps the rule again.
 */
using System;
using System.IO;
using System.Xml.Serialization;

    //====================================================================================================
    [Serializable]
    [XmlRoot("FolderRuleHolder", Namespace = "http://archiver.example/bradatro")]
    public class FolderRuleHolder
    {
        //==============================================================================
        private BradaTro.CS.FolderRule rule;
        /// <summary>
        /// Rule is public read/write, so it is the element the serializer writes and fills in; the
        /// holder has no other serialized member.
        /// </summary>
        public BradaTro.CS.FolderRule Rule
        {
            get { return this.rule; }
            set { this.rule = value; }
        }

        //======================================================================
        private FolderRuleHolder() : base() { }

        //======================================================================
        private FolderRuleHolder(BradaTro.CS.FolderRule source) : base()
        {
            rule = source;
        }

        //====================================================================================================
        public static string SaveXml(BradaTro.CS.FolderRule rule)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(FolderRuleHolder));
            StringWriter StrWriter = null;

            //==============================================================================
            try
            {
                StrWriter = new StringWriter();
                // The rule is wrapped on the fly; the holder exists only for this call.
                serializer.Serialize(StrWriter, new FolderRuleHolder(rule));

                //==============================================================================
                return StrWriter.ToString();
            }
            finally
            {
                if (StrWriter != null)
                    StrWriter.Close();
            }
        }//SaveXml

        //==============================================================================
        public static BradaTro.CS.FolderRule LoadXml(string source)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(FolderRuleHolder));
            StringReader reader = null;

            //==============================================================================
            try
            {
                reader = new StringReader(source);
                // Only the inner rule is returned and the holder is discarded; text whose root is
                // not FolderRuleHolder in this namespace fails to deserialize and throws.
                return ((FolderRuleHolder)serializer.Deserialize(reader)).Rule;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }//LoadXml
    }//class FolderRuleHolder
