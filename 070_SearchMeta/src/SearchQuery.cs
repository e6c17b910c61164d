/*
 * Builds SQL text that returns DOCID and SUBINDEX pairs. Each query reads the unsuffixed index
 * tables as subindex 0, then adds one UNION branch for each numbered copy from 1 to
 * EngineBase.MAX_SUBINDEX. A query holds tags, folders and an AND/OR flag, and ParseTags,
 * ParseFolders and Parse turn these into filters. Tag values stay as @TAGNAMEi, @TAGTYPEi and
 * @TAGVALUEi parameters that the caller must bind, while folder ids are written in as quoted
 * literals. Unless access is full and no users are given, every branch also joins the owner tables
 * and keeps only messages whose owner GUID is in the supplied list.
 */
namespace Search.Meta
{
    using System;
    using System.Text;
    using Store.Dal.Elements;
    using Search.Meta.Engine;

    [Serializable]
    public class SearchQuery
    {
        /// <summary>
        /// Cache for SimpleSearch; an empty value means it has not been built yet.
        /// </summary>
        private static String simpleSearch = String.Empty;

        internal static String SimpleSearch
        {
            get
            {
                // Built on the first read, then reused for every later read in the process.
                if (String.IsNullOrEmpty(simpleSearch))
                {
                    StringBuilder sb = new StringBuilder();
                    // Subindex 0 reads the unsuffixed tables, and {0} stays in the text as a
                    // placeholder for the quoted GUID list.
                    sb.Append("SELECT DOCID, 0 SUBINDEX FROM IDX INNER JOIN IDX_OWNERS ON IDX.MID = IDX_OWNERS.MID INNER JOIN IDX_USERS ON IDX_USERS.USRID = IDX_OWNERS.USRID WHERE IDX_USERS.GUID IN ({0}) ");
                    for (int i = 1; i <= EngineBase.MAX_SUBINDEX; i++)
                    {
                        // i fills {0} and the literal "{0}" fills {1}, so for i = 2 this emits
                        // IDX_2 and IDX_OWNERS_2 while the GUID placeholder survives into the
                        // cached string.
                        sb.AppendFormat(" UNION SELECT DOCID, {0} SUBINDEX FROM IDX_{0} INNER JOIN IDX_OWNERS_{0} ON IDX_{0}.MID = IDX_OWNERS_{0}.MID INNER JOIN IDX_USERS ON IDX_USERS.USRID = IDX_OWNERS_{0}.USRID WHERE IDX_USERS.GUID IN ({1}) ", i, "{0}");
                    }
                    simpleSearch = sb.ToString();
                }
                return simpleSearch;
            }
        }

        /// <summary>
        /// False means every tag must match (AND); true means any single match is enough.
        /// </summary>
        private bool orOperation = false;
        /// <summary>
        /// Null until set; ParseTags and Parse read its Length, so it must be set before either is
        /// called.
        /// </summary>
        private Tag[] tags;
        private String[] folders = null;

        public bool Or
        {
            get { return orOperation; }
            set { orOperation = value; }
        }

        public Tag[] Tags
        {
            get
            {
                return tags;
            }
            // Copies the array, so later replacing elements in the caller's array leaves the query
            // unchanged; a null value throws on Length.
            set
            {
                tags = new Tag[value.Length];
                Array.Copy(value, tags, value.Length);
            }
        }

        public String[] Folders
        {
            get
            {
                return folders;
            }
            // Same copying rule as Tags; ParseFolders and Parse both need this set first.
            set
            {
                folders = new String[value.Length];
                Array.Copy(value, folders, value.Length);
            }
        }

        public SearchQuery()
        { }

        /// <summary>
        /// tags must not be null; folders stays null, so Parse cannot run until Folders is also
        /// set.
        /// </summary>
        public SearchQuery(bool or, Tag[] tags)
        {
            this.orOperation = or;
            this.tags = new Tag[tags.Length];
            Array.Copy(tags, this.tags, tags.Length);
        }

        /// <summary>
        /// Doubles single quotes, so a folder id a'b becomes a''b inside the quoted SQL literal;
        /// null is returned unchanged.
        /// </summary>
        private static String EscapeLiteral(String value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns one SELECT per subindex, joined by UNION, listing the documents whose messages
        /// carry the requested tags.
        /// </summary>
        internal String ParseTags(bool fullAccess, String users)
        {
            StringBuilder sb = new StringBuilder();
            StringBuilder temp = new StringBuilder();
            StringBuilder which = new StringBuilder();
            for (int i = 0; i < tags.Length; i++)
            {
                // Each tag adds one OR branch to the WHERE filter and one CASE arm that returns
                // the tag's index, which lets AND mode count how many different tags a document
                // matched.
                temp.AppendFormat("((TAGNAME = @TAGNAME{0}) AND (TAGTYPE = @TAGTYPE{0}) AND (TAGVALUE = @TAGVALUE{0})) OR ", i);
                which.AppendFormat(" WHEN ((TAGNAME = @TAGNAME{0}) AND (TAGTYPE = @TAGTYPE{0}) AND (TAGVALUE = @TAGVALUE{0})) THEN {0}", i);
            }
            // This always-false term closes the trailing OR; with no tags the filter is just (1 =
            // 2), so no rows match.
            temp.Append("(1 = 2)");
            // Owner joins are added unless the caller has full access and passes an empty user
            // list; with full access, CompareTo is called on users, so it must not be null.
            if ((!fullAccess) || (users.CompareTo(String.Empty) != 0))
            {
                // Rows whose tag USRID is -1 or -2 match for any owner, and messages owned by
                // RETENTION or EVERYONE are included. For AND, a document must match at least
                // tags.Length of the requested tags, e.g. 3 tags need COUNT >= 3; extra owners per
                // message, or their own copies of a tag, do not raise the count.
                sb.AppendFormat("SELECT IDX.DOCID, 0 SUBINDEX FROM (IDX_TAGS_MSG INNER JOIN IDX_TAGS ON IDX_TAGS.TAGID = IDX_TAGS_MSG.TAGID) INNER JOIN IDX ON IDX_TAGS_MSG.MID = IDX.MID INNER JOIN IDX_OWNERS ON IDX.MID = IDX_OWNERS.MID INNER JOIN IDX_USERS ON IDX_USERS.USRID = IDX_OWNERS.USRID WHERE ((IDX_TAGS.USRID = IDX_OWNERS.USRID)OR(IDX_TAGS.USRID = -2)OR(IDX_TAGS.USRID = -1)) AND ({0}) AND IDX_USERS.GUID IN ({1},'RETENTION','EVERYONE'){2} ", temp.ToString(), users, orOperation ? String.Empty : String.Format("GROUP BY IDX.DOCID HAVING COUNT(DISTINCT CASE{1} END) >= {0}", tags.Length, which));
                // The numbered copies repeat the same query against suffixed message tables, while
                // IDX_TAGS and IDX_USERS are shared and have no suffix.
                for (int i = 1; i <= EngineBase.MAX_SUBINDEX; i++)
                {
                    sb.AppendLine();
                    // Arguments: {0} is the subindex, {1} the OR filter, {2} the user list and {3}
                    // the grouping; inside the grouping {0} is the subindex, {1} the tag count and
                    // {2} the CASE arms.
                    sb.AppendFormat(" UNION SELECT IDX_{0}.DOCID, {0} SUBINDEX FROM (IDX_TAGS_MSG_{0} INNER JOIN IDX_TAGS ON IDX_TAGS.TAGID = IDX_TAGS_MSG_{0}.TAGID) INNER JOIN IDX_{0} ON IDX_TAGS_MSG_{0}.MID = IDX_{0}.MID INNER JOIN IDX_OWNERS_{0} ON IDX_{0}.MID = IDX_OWNERS_{0}.MID INNER JOIN IDX_USERS ON IDX_USERS.USRID = IDX_OWNERS_{0}.USRID WHERE ((IDX_TAGS.USRID = IDX_OWNERS_{0}.USRID)OR(IDX_TAGS.USRID = -2)OR(IDX_TAGS.USRID = -1)) AND ({1}) AND IDX_USERS.GUID IN ({2},'RETENTION','EVERYONE'){3} ", i, temp.ToString(), users, orOperation ? String.Empty : String.Format("GROUP BY IDX_{0}.DOCID HAVING COUNT(DISTINCT CASE{2} END) >= {1}", i, tags.Length, which));
                }
            }
            else
            {
                // Full-access form with no owner join and no tag-owner check; in AND mode with
                // tags A, B and C, a document matching only A and C counts 2, which is below 3, so
                // it is dropped.
                sb.AppendFormat("SELECT IDX.DOCID, 0 SUBINDEX FROM (IDX_TAGS_MSG INNER JOIN IDX_TAGS ON IDX_TAGS.TAGID = IDX_TAGS_MSG.TAGID) INNER JOIN IDX ON IDX_TAGS_MSG.MID = IDX.MID WHERE ({0}) {1} ", temp.ToString(), orOperation ? String.Empty : String.Format("GROUP BY IDX.DOCID HAVING COUNT(DISTINCT CASE{1} END) >= {0}", tags.Length, which));
                for (int i = 1; i <= EngineBase.MAX_SUBINDEX; i++)
                {
                    sb.AppendLine();
                    sb.AppendFormat(" UNION SELECT IDX_{0}.DOCID, {0} SUBINDEX FROM (IDX_TAGS_MSG_{0} INNER JOIN IDX_TAGS ON IDX_TAGS.TAGID = IDX_TAGS_MSG_{0}.TAGID) INNER JOIN IDX_{0} ON IDX_TAGS_MSG_{0}.MID = IDX_{0}.MID WHERE ({1}) {2} ", i, temp.ToString(), orOperation ? String.Empty : String.Format("GROUP BY IDX_{0}.DOCID HAVING COUNT(DISTINCT CASE{2} END) >= {1}", i, tags.Length, which));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns documents filed in any listed folder; there is no AND grouping, so Or has no
        /// effect here.
        /// </summary>
        internal String ParseFolders(bool fullAccess, String users)
        {
            StringBuilder sb = new StringBuilder();
            StringBuilder temp = new StringBuilder();
            // Folder ids go into the text as escaped literals rather than as parameters.
            for (int i = 0; i < folders.Length; i++)
            {
                temp.AppendFormat("(FOLDERID = '{0}') OR ", EscapeLiteral(folders[i]));
            }
            temp.Append("(1 = 2)");
            if ((!fullAccess) || (users.CompareTo(String.Empty) != 0))
            {
                // Unlike ParseTags, the owner list here admits RETENTION but not EVERYONE, and
                // there is no condition on the tag's owner.
                sb.AppendFormat("SELECT IDX.DOCID, 0 SUBINDEX FROM (IDX_TAGS_MSG INNER JOIN IDX_FOLDER ON IDX_FOLDER.TAGID = IDX_TAGS_MSG.TAGID) INNER JOIN IDX ON IDX_TAGS_MSG.MID = IDX.MID INNER JOIN IDX_OWNERS ON IDX.MID = IDX_OWNERS.MID INNER JOIN IDX_USERS ON IDX_USERS.USRID = IDX_OWNERS.USRID WHERE ({0}) AND IDX_USERS.GUID IN ({1},'RETENTION') ", temp.ToString(), users);
                for (int i = 1; i <= EngineBase.MAX_SUBINDEX; i++)
                {
                    sb.AppendLine();
                    sb.AppendFormat(" UNION SELECT IDX_{0}.DOCID, {0} SUBINDEX FROM (IDX_TAGS_MSG_{0} INNER JOIN IDX_FOLDER ON IDX_FOLDER.TAGID = IDX_TAGS_MSG_{0}.TAGID) INNER JOIN IDX_{0} ON IDX_TAGS_MSG_{0}.MID = IDX_{0}.MID INNER JOIN IDX_OWNERS_{0} ON IDX_{0}.MID = IDX_OWNERS_{0}.MID INNER JOIN IDX_USERS ON IDX_USERS.USRID = IDX_OWNERS_{0}.USRID WHERE ({1}) AND IDX_USERS.GUID IN ({2},'RETENTION') ", i, temp.ToString(), users);
                }
            }
            else
            {
                // Full-access form: any message in a matching folder qualifies, whoever owns it.
                sb.AppendFormat("SELECT IDX.DOCID, 0 SUBINDEX FROM (IDX_TAGS_MSG INNER JOIN IDX_FOLDER ON IDX_FOLDER.TAGID = IDX_TAGS_MSG.TAGID) INNER JOIN IDX ON IDX_TAGS_MSG.MID = IDX.MID WHERE ({0}) ", temp.ToString());
                for (int i = 1; i <= EngineBase.MAX_SUBINDEX; i++)
                {
                    sb.AppendLine();
                    sb.AppendFormat(" UNION SELECT IDX_{0}.DOCID, {0} SUBINDEX FROM (IDX_TAGS_MSG_{0} INNER JOIN IDX_FOLDER ON IDX_FOLDER.TAGID = IDX_TAGS_MSG_{0}.TAGID) INNER JOIN IDX_{0} ON IDX_TAGS_MSG_{0}.MID = IDX_{0}.MID WHERE ({1}) ", i, temp.ToString());
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Puts folder and tag terms in one WHERE clause over IDX_TAGS left-joined to IDX_FOLDER,
        /// so tag rows with no folder still appear and a row passes if it matches any folder or any
        /// tag.
        /// </summary>
        internal String Parse(bool fullAccess, String users)
        {
            StringBuilder outerQuery = new StringBuilder();
            StringBuilder innerQuery = new StringBuilder();
            // Both folders and tags must be set, or reading Length throws.
            for (int i = 0; i < folders.Length; i++)
            {
                innerQuery.AppendFormat("(FOLDERID = '{0}') OR ", EscapeLiteral(folders[i]));
            }
            for (int i = 0; i < tags.Length; i++)
            {
                innerQuery.AppendFormat("((TAGNAME = @TAGNAME{0}) AND (TAGTYPE = @TAGTYPE{0}) AND (TAGVALUE = @TAGVALUE{0})) OR ", i);
            }
            innerQuery.Append("(1 = 2)");
            if ((!fullAccess) || (users.CompareTo(String.Empty) != 0))
            {
                // In AND mode, HAVING counts joined rows rather than distinct terms and needs
                // tags.Length + 1 of them, so 2 tags need at least 3 rows per document; several
                // matching owners of one message each add rows to that count.
                outerQuery.AppendFormat("SELECT IDX.DOCID, 0 SUBINDEX FROM (IDX_TAGS LEFT OUTER JOIN IDX_FOLDER ON IDX_TAGS.TAGID = IDX_FOLDER.TAGID) INNER JOIN IDX_TAGS_MSG ON IDX_TAGS.TAGID = IDX_TAGS_MSG.TAGID INNER JOIN IDX ON IDX_TAGS_MSG.MID = IDX.MID INNER JOIN IDX_OWNERS ON IDX.MID = IDX_OWNERS.MID INNER JOIN IDX_USERS ON IDX_USERS.USRID = IDX_OWNERS.USRID WHERE ({0}) AND IDX_USERS.GUID IN ({1},'RETENTION') {2}", innerQuery.ToString(), users, orOperation ? String.Empty : String.Format("GROUP BY IDX.DOCID HAVING COUNT(IDX.DOCID) >= {0}", (tags.Length + 1)));
                for (int i = 1; i <= EngineBase.MAX_SUBINDEX; i++)
                {
                    outerQuery.AppendLine();
                    // Arguments: {0} is the subindex, {1} the combined filter, {2} the user list
                    // and {3} the grouping built with the subindex and tags.Length + 1.
                    outerQuery.AppendFormat(" UNION SELECT IDX_{0}.DOCID, {0} SUBINDEX FROM (IDX_TAGS LEFT OUTER JOIN IDX_FOLDER ON IDX_TAGS.TAGID = IDX_FOLDER.TAGID) INNER JOIN IDX_TAGS_MSG_{0} ON IDX_TAGS.TAGID = IDX_TAGS_MSG_{0}.TAGID INNER JOIN IDX_{0} ON IDX_TAGS_MSG_{0}.MID = IDX_{0}.MID INNER JOIN IDX_OWNERS_{0} ON IDX_{0}.MID = IDX_OWNERS_{0}.MID INNER JOIN IDX_USERS ON IDX_USERS.USRID = IDX_OWNERS_{0}.USRID WHERE ({1}) AND IDX_USERS.GUID IN ({2},'RETENTION') {3}", i, innerQuery.ToString(), users, orOperation ? String.Empty : String.Format("GROUP BY IDX_{0}.DOCID HAVING COUNT(IDX_{0}.DOCID) >= {1}", i, (tags.Length + 1)));
                }
            }
            else
            {
                // Full-access form: the same combined filter and grouping, with no owner joins.
                outerQuery.AppendFormat("SELECT IDX.DOCID, 0 SUBINDEX FROM (IDX_TAGS LEFT OUTER JOIN IDX_FOLDER ON IDX_TAGS.TAGID = IDX_FOLDER.TAGID) INNER JOIN IDX_TAGS_MSG ON IDX_TAGS.TAGID = IDX_TAGS_MSG.TAGID INNER JOIN IDX ON IDX_TAGS_MSG.MID = IDX.MID WHERE ({0}) {1}", innerQuery.ToString(), orOperation ? String.Empty : String.Format("GROUP BY IDX.DOCID HAVING COUNT(IDX.DOCID) >= {0}", (tags.Length + 1)));
                for (int i = 1; i <= EngineBase.MAX_SUBINDEX; i++)
                {
                    outerQuery.AppendLine();
                    outerQuery.AppendFormat(" UNION SELECT IDX_{0}.DOCID, {0} SUBINDEX FROM (IDX_TAGS LEFT OUTER JOIN IDX_FOLDER ON IDX_TAGS.TAGID = IDX_FOLDER.TAGID) INNER JOIN IDX_TAGS_MSG_{0} ON IDX_TAGS.TAGID = IDX_TAGS_MSG_{0}.TAGID INNER JOIN IDX_{0} ON IDX_TAGS_MSG_{0}.MID = IDX_{0}.MID WHERE ({1}) {2}", i, innerQuery.ToString(), orOperation ? String.Empty : String.Format("GROUP BY IDX_{0}.DOCID HAVING COUNT(IDX_{0}.DOCID) >= {1}", i, (tags.Length + 1)));
                }
            }
            return outerQuery.ToString();          
        }
    }
}
