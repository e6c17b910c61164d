/*
 * Copies mail from an Exchange mailbox over WebDAV into files. SetOption supplies the url, the
 * credentials and some flags, and Init builds the WebDAV client. GetFolders walks the folders
 * recursively into a Tree whose node tags are folder URLs. SaveEmails takes such a tag, lists and
 * filters the folder's items, writes each one to a new file with headers placed in front, and can
 * mark it on the server. MarkItem writes the same marker string that the listing looks for in
 * extension attributes, so marked items are skipped on later runs unless processmarkitems is set.
 * SetOption calls must come before Init, and Init before SetXOwner, because each reads fields that
 * the earlier step sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using System.IO;

namespace eewiz2.DAL
{
    public class WebDAVDAL : EEWizDAL
    {

        /// <summary>
        /// Marker value that the listing compares against extension attributes 1 to 10 and that
        /// MarkItem writes into extensionattribute8; both uses must stay identical for marked items
        /// to be skipped.
        /// </summary>
        const string MSEXC_ITEM_PROCESSED_FLAG = "255DAA0D-B0AF-4640-AEBB-4039B07E5F3B";
        
        private string email;
        private WebDAV wdav = null;
        /// <summary>
        /// True by default; the "markitems" option turns it off, and SaveEmails then leaves saved
        /// items unmarked on the server.
        /// </summary>
        private bool markItems = true;
        /// <summary>
        /// While false (the default), getFolderContentsFromWebDAV runs a second request to drop
        /// already-marked items; the "processmarkitems" option sets it true, and marked items are
        /// then saved again.
        /// </summary>
        private bool processMarkItems = false;
        /// <summary>
        /// Decides whether SetXOwner keeps the caller's header or builds one from the mailbox
        /// address.
        /// </summary>
        private bool publicFolderMode = false;

        /// <summary>
        /// Set by the "userguid" option and used for the inbox and sent-items IDs "I_" + userguid
        /// and "S_" + userguid; while it is null those IDs are just "I_" or "S_".
        /// </summary>
        private string userguid = null;
        /// <summary>
        /// Whole header line written first into every saved file when it is not empty; it stays
        /// null until SetXOwner runs.
        /// </summary>
        private string xheader_owner;

        /// <summary>
        /// Filled by SetOption before Init, which passes them to the WebDAV constructor.
        /// </summary>
        private string user, domain, pass, url;

        /// <summary>
        /// 
        /// Constructor Should only Set Default Vars.  
        /// The Settings Should Be set after the DAL is needed.
        /// 
        /// </summary>
        public WebDAVDAL()
        {

        }

        /// <summary>
        /// The path argument is the mailbox address; it becomes the owner in the X-Owner header and
        /// the provider of every Tree node. The client is built here from url, user, pass and
        /// domain, so SetOption must already have set them. The result of the forms-authentication
        /// check is only logged.
        /// </summary>
        public override void Init(string path)
        {
            
            Utilities.debug("WebDAV DAL Init");

            this.email = path;
            wdav = new WebDAV(url, user, pass, domain);

            bool usingForms = wdav.checkFormsAuthentication();
            Utilities.debug("Using Forms Authentication: " + usingForms.ToString());
        }

        public override void UnInit()
        {
            Utilities.debug("WebDAV DAL uninit");
        }

        /// <summary>
        /// Builds a root node labelled "url [email]" with count 0 and an empty tag, then fills its
        /// children by searching from wdav.RootURI. The empty treepath and idPath give top-level
        /// folders paths with no leading separator.
        /// </summary>
        public override Tree GetFolders()
        {
            Utilities.debug("GetFolders WebDAV");
            
            Tree retTree = new Tree(url + " [" + email  + "]", 0, "", this.email, this);

            //This Funtion Makes the Tree
            GetFoldersInternal(ref retTree, "", wdav.RootURI, "");
            
            Utilities.debug("GetFolders WebDAV...OK");
            return retTree;
        }

        /// <summary>
        /// This Function traverses the mailboxtree recursivly and returns the folders crawled in a n-tree
        /// </summary>
        /// <param name="parentTree">n-Tree that represents the folders in the users mailbox</param>
        /// <param name="href">url of the folder that we want to search</param>
        private void GetFoldersInternal(ref Tree parentTree, string treepath, string href, string idPath)
        {

            Utilities.debug(href);
            // href is XML-escaped because it is placed inside the request's XML; the WHERE clause
            // keeps only folders that are not hidden.
            string webDAVBody = @"<?xml version=""1.0""?>
                                    <D:searchrequest xmlns:D=""DAV:"" 
                                                     xmlns:f=""urn:uuid:c2f41010-65b3-11d1-a29f-00aa00c14882/"">
                                    <D:sql>
                                        SELECT ""http://schemas.microsoft.com/mapi/proptag/x65E00102"",
                                               ""DAV:href"",
                                               ""DAV:displayname"",
                                               ""DAV:hassubs"",
                                               ""DAV:contentclass"",
                                               ""DAV:visiblecount"",
                                               ""urn:schemas:httpmail:sentitems"",
                                               ""urn:schemas:httpmail:inbox""
                                        FROM """ + System.Security.SecurityElement.Escape(href) + @"""
                                        WHERE (""DAV:isfolder"" = true) AND (""DAV:ishidden"" = false)
                                    </D:sql>
                                </D:searchrequest>";

            // GetElementsByTagName matches the full prefixed name, so these lookups find elements
            // only if the reply uses exactly these prefixes.
            XmlDocument xmlReply = wdav.Search(webDAVBody);
            XmlNodeList idNode       = xmlReply.GetElementsByTagName("d:x65E00102");
            XmlNodeList subnameNode  = xmlReply.GetElementsByTagName("a:displayname");
            XmlNodeList urlNode      = xmlReply.GetElementsByTagName("a:href");
            XmlNodeList countNode    = xmlReply.GetElementsByTagName("a:visiblecount");
            XmlNodeList hasSubsNode  = xmlReply.GetElementsByTagName("a:hassubs");
            XmlNodeList contentClassNode = xmlReply.GetElementsByTagName("a:contentclass");

            XmlNodeList inboxNode    = xmlReply.GetElementsByTagName("e:inbox");
            XmlNodeList sentItemsNode    = xmlReply.GetElementsByTagName("e:sentitems");


            for (int i = 0; i < subnameNode.Count; ++i)
            {
                try
                {
                    Tree a = null;
                    // Folder Name ignore if Null
                    if (String.IsNullOrEmpty(subnameNode[i].InnerText))
                    {
                        // A folder with an empty display name gets no node and is not recursed
                        // into.
                        continue;
                        
                    }
                

                    // Folder Name
                    String foldername = subnameNode[i].InnerText;

                    //Does the Folder Have Children
                    bool bHasSubs = false;
                    if (hasSubsNode[i].InnerText == "1")
                        bHasSubs = true;

                    // Get # of Items in Folder
                    int itemcount = 0;
                    // If the count does not parse, TryParse leaves itemcount at 0, so the node
                    // shows 0 items rather than failing.
                    Int32.TryParse(countNode[i].InnerText, out itemcount);

                    //Create a Node for this Tree and the url for the folder
                    string subfolder = urlNode[i * 2].InnerText;
                    // The href list is read at i * 2, which assumes two a:href elements per folder
                    // in the reply; for the fourth folder (i = 3), entry 6 is used. The folder URL
                    // becomes the node's Tag, which SaveEmails later receives as folderTag.
                    a = new Tree(foldername, itemcount, subfolder, this.email, this);

                    // Generate Out-Look Folder ID's
                    System.Text.StringBuilder strID = new System.Text.StringBuilder();

                    // The Base64 property value is decoded and each byte written as two uppercase
                    // hex digits, so bytes 0x0A, 0xFF give "0AFF". Invalid Base64 throws and drops
                    // this folder.
                    byte[] rawID = Convert.FromBase64String(idNode[i].InnerText);
                    foreach (byte b in rawID)
                    {
                        strID.Append(b.ToString("X2"));
                    }

                    a.ID = strID.ToString();

                    // Assign Out-look Inbox/Sent Items ID's
                    //   - Doesn't like working with URL's (always gets unable to find)
                    try
                    {
                        // Trimming slashes on both sides lets "/mbx/Inbox/" match "mbx/Inbox"; a
                        // match replaces the hex ID with "I_" or "S_" plus userguid. A failure
                        // here, such as a short list, is only logged and the hex ID is kept.
                        if (inboxNode[i].InnerText.Trim('/') == subfolder.Trim('/'))
                            a.ID = "I_" + userguid;
                        else if (sentItemsNode[i].InnerText.Trim('/') == subfolder.Trim('/'))    
                            a.ID = "S_" + userguid;

                    }
                    catch (Exception exp)
                    {
                        Utilities.error("Failed to get Sent/Inbox" + exp.Message);
                    }


                    // The node is attached before its name is decoded, so Name keeps the raw
                    // display name while fullPath below gets the decoded one.
                    parentTree.nodes.Add(a);


                    // Decode % characters from Request
                    if (foldername.IndexOf('%') >= 0)
                    {
                        // UrlDecode turns '+' into a space, so a literal plus is first rewritten
                        // as %2b to survive; "a%20b+c" decodes to "a b+c".
                        if (foldername.IndexOf('+') >= 0)
                            foldername = foldername.Replace("+", "%2b");

                        foldername = HttpUtility.UrlDecode(foldername);
                    }


     

                    // Top-level folders take their own name and ID; deeper ones append to the
                    // parent's values with '|', giving for example "Inbox|Projects".
                    if (String.IsNullOrEmpty(treepath))
                    {
                        a.fullPath = foldername;

                        a.ID_Path = a.ID;
                    }
                    else
                    {
                        a.fullPath = treepath + "|" + foldername;
                        a.ID_Path = idPath + '|' + a.ID;
                    }

                            if (bHasSubs)
                            {
                                // The child becomes the parent in the recursive call, so its
                                // subfolders are added to a.nodes.
                                GetFoldersInternal(ref a, a.fullPath, subfolder, a.ID_Path);
                            }
                    
                    
                    
                }
                catch (Exception exp)
                {
                    Utilities.error("Error: " + exp.Message);
                }
                
            }

        }

        //internal class to Store Email metadata (all we need for listview)
        private class WebDAVEml
        {
            /// <summary>
            /// One listed mail item. href is used later to download and mark the item, and
            /// recHeaders holds the raw received-header text that SaveEmails converts.
            /// </summary>
            public string subject;
            public string href;
            public string displayname;
            public string recHeaders;

            public WebDAVEml(string display, string href, string subject, string recHeaders)
            {
                displayname = display;
                this.href = href;
                this.subject = subject;
                this.recHeaders = recHeaders;
            }

        }

        /// <summary>
        /// This Function Crawls an MS Exchange teige folder and returns a list of the the included emails
        /// </summary>
        private List<WebDAVEml> getFolderContentsFromWebDAV(string folname, ref uint skipCount)
        {
            // Returns null when the search fails or no item passes the filters, and otherwise the
            // remaining items. Each item dropped for a bad or missing date, a date at or after
            // cutoffTime, or a processed marker adds one to skipCount; because it is passed by
            // ref, the count builds up in the caller's variable.
            Utilities.debug("GetFolderContents: " + folname);
            //Generic Type of our email Meta-data Set
            List<WebDAVEml> ret = new List<WebDAVEml>();

            //Old Body
            string webDAVBody = @"<?xml version=""1.0""?>
                                <D:searchrequest xmlns:D = ""DAV:"">
                                  <D:sql>
                                        SELECT 
                                               ""DAV:displayname"",                                               
                                               ""urn:schemas:mailheader:date"",
 	                                           ""urn:schemas:mailheader:received"",
                                               ""urn:schemas:httpmail:subject""
                                        FROM """ + System.Security.SecurityElement.Escape(folname) + @"""
                                        WHERE (""DAV:isfolder"" = false) AND (""DAV:ishidden"" = false)
                                  </D:sql>
                                </D:searchrequest>";


            
             //Ensure Error Control is Not Dominant
            XmlDocument xmlReply;
            // Declared outside the try so that the second, marker-checking request can reuse the
            // same variables.
            XmlNodeList displayNode, subjectNode, hrefNode, dateNode, recHeaders;
            
            try
            {
                
                //Call Server to Get email Meta data 
                xmlReply = wdav.Search(webDAVBody);
                displayNode = xmlReply.GetElementsByTagName("a:displayname");
                subjectNode = xmlReply.GetElementsByTagName("e:subject");
                hrefNode = xmlReply.GetElementsByTagName("a:href");
                dateNode = xmlReply.GetElementsByTagName("d:date");
                recHeaders = xmlReply.GetElementsByTagName("d:received");

                // Items are walked by href, and the other lists are read at the same index.
                for (int i = 0; i < hrefNode.Count; ++i)
                {
                    try
                    {
                        bool bDate = false;
                        DateTime dt;

                        // Only the date check sits in this inner try; a throw here, such as from a
                        // missing date element, drops the item without counting it as skipped.
                        if (!String.IsNullOrEmpty(dateNode[i].InnerText))
                        {
                            bDate = DateTime.TryParse(dateNode[i].InnerText, out dt);
                            if (!bDate)
                            {
                                Utilities.error("FailedConvert DateTime: " + dateNode[i].InnerText);
                                ++skipCount;
                                continue;
                            }
                        }
                        else
                        {
                            Utilities.debug("NULL DateTime");
                            ++skipCount;
                            continue;
                        }

                        // Items dated at or after cutoffTime are left out and counted as skipped;
                        // only items strictly older than cutoffTime pass.
                        if (cutoffTime <= dt)
                        {
                            Utilities.debug("Skipping Date out of Range");
                                
                            ++skipCount;       
                            continue;
                        }
                    }
                    catch (Exception exp)
                    {
                        Utilities.error("DateTime error " + exp.Message);
                        continue;
                    }


                    //Store Meta Data in Generic Memory to Return to View
                    ret.Add(new WebDAVEml(displayNode[i].InnerText,
                        hrefNode[i].InnerText,
                        subjectNode[i].InnerText,
                        recHeaders[i].InnerText));

                }
            }
            catch(Exception exp)
            {
                // An exception here, including one raised while reading a list at index i outside
                // the inner try, discards the whole folder's result and returns null.
                Utilities.error("getFolderContentsFromWebDAV " + exp);
                return null;
            }

            // An empty result is reported as null, so SaveEmails treats "nothing left" and
            // "request failed" the same way and returns early.
            if (ret.Count == 0)
                return null;


            /* * * * * * *  * * * * *  * * * * * *  * * * * * *  * * * * * *  * * * * *  * * * * * *  * * * * * * 
             * Check for MSEXC_PROCESSED_FLAG in the Mail Item, to skip any from being added to the return Data
             * This functinality is created for our next phase of the project
             * * * * * * *  * * * * *  * * * * * *  * * * * * *  * * * * * *  * * * * *  * * * * * *  * * * * * * 
            */
            if (!processMarkItems)
            {
                Utilities.debug("Getting ExtensionAttr " + ret.Count);

                // Builds one escaped D:href target for each item that has an href, so the marker
                // check costs one batched request instead of one per item.
                StringBuilder sbHrefs = new StringBuilder();
                foreach (WebDAVEml item in ret)
                {
                    if (String.IsNullOrEmpty(item.href))
                        continue;

                    sbHrefs.AppendFormat("<D:href>{0}</D:href>", System.Security.SecurityElement.Escape(item.href));
                }

                // Any appended target is far longer than 5 characters, so the length test below
                // returns ret unchanged only when no item had an href.
                string hrefUrls = sbHrefs.ToString();

                //no Urls to Check
                if (hrefUrls.Length <= 5)
                    return ret;

                //New Body
                string webCheckMarked = @"<?xml version=""1.0"" ?>
                                    <D:propfind xmlns:D=""DAV:""
                                                xmlns:e=""http://schemas.microsoft.com/exchange/""
                                                xmlns:d=""urn:schemas:httpmail:""
                                                xmlns:f=""urn:schemas:mailheader:"">
                                        <D:target>" + hrefUrls + @"</D:target>
                                        <D:prop>
                                            <D:displayname />
                                            <f:received />
                                            <e:extensionattribute1 />
                                            <e:extensionattribute2 />
                                            <e:extensionattribute3 />
                                            <e:extensionattribute4 />
                                            <e:extensionattribute5 />
                                            <e:extensionattribute6 />
                                            <e:extensionattribute7 />
                                            <e:extensionattribute8 />
                                            <e:extensionattribute9 />
                                            <e:extensionattribute10 />
                                            <d:subject />
                                        </D:prop>
                                    </D:propfind>";



                //List of WebDAV stored emails
                List<WebDAVEml> retNew = new List<WebDAVEml>();

                // The reply is walked by its own href list, so the returned items come from this
                // second reply, not from ret. The subject and received text come from its
                // f:subject and d:received elements.
                try
                {

                    //Call Server to Get email Meta data 
                    XmlDocument xmldoc2 = wdav.BPropFind(webCheckMarked);
                    displayNode = xmldoc2.GetElementsByTagName("a:displayname");
                    subjectNode = xmldoc2.GetElementsByTagName("f:subject");
                    hrefNode = xmldoc2.GetElementsByTagName("a:href");
                    dateNode = xmldoc2.GetElementsByTagName("d:received");
                    XmlNodeList ext1 = xmldoc2.GetElementsByTagName("e:extensionattribute1");
                    XmlNodeList ext2 = xmldoc2.GetElementsByTagName("e:extensionattribute2");
                    XmlNodeList ext3 = xmldoc2.GetElementsByTagName("e:extensionattribute3");
                    XmlNodeList ext4 = xmldoc2.GetElementsByTagName("e:extensionattribute4");
                    XmlNodeList ext5 = xmldoc2.GetElementsByTagName("e:extensionattribute5");
                    XmlNodeList ext6 = xmldoc2.GetElementsByTagName("e:extensionattribute6");
                    XmlNodeList ext7 = xmldoc2.GetElementsByTagName("e:extensionattribute7");
                    XmlNodeList ext8 = xmldoc2.GetElementsByTagName("e:extensionattribute8");
                    XmlNodeList ext9 = xmldoc2.GetElementsByTagName("e:extensionattribute9");
                    XmlNodeList ext10 = xmldoc2.GetElementsByTagName("e:extensionattribute10");

                    for (int i = 0; i < hrefNode.Count; ++i)
                    {
                        try
                        {
                            // A marker in any of the ten extension attributes means the item was
                            // already processed; it is counted as skipped and left out.
                            if (ext1[i].InnerText == MSEXC_ITEM_PROCESSED_FLAG)
                            {
                                ++skipCount;
                                continue;
                            }
                            else if (ext2[i].InnerText == MSEXC_ITEM_PROCESSED_FLAG)
                            {
                                ++skipCount;
                                continue;
                            }
                            else if (ext3[i].InnerText == MSEXC_ITEM_PROCESSED_FLAG)
                            {
                                ++skipCount;
                                continue;
                            }
                            else if (ext4[i].InnerText == MSEXC_ITEM_PROCESSED_FLAG)
                            {
                                ++skipCount;
                                continue;
                            }
                            else if (ext5[i].InnerText == MSEXC_ITEM_PROCESSED_FLAG)
                            {
                                ++skipCount;
                                continue;
                            }
                            else if (ext6[i].InnerText == MSEXC_ITEM_PROCESSED_FLAG)
                            {
                                ++skipCount;
                                continue;
                            }
                            else if (ext7[i].InnerText == MSEXC_ITEM_PROCESSED_FLAG)
                            {
                                ++skipCount;
                                continue;
                            }
                            else if (ext8[i].InnerText == MSEXC_ITEM_PROCESSED_FLAG)
                            {
                                ++skipCount;
                                continue;
                            }
                            else if (ext9[i].InnerText == MSEXC_ITEM_PROCESSED_FLAG)
                            {
                                ++skipCount;
                                continue;
                            }
                            else if (ext10[i].InnerText == MSEXC_ITEM_PROCESSED_FLAG)
                            {
                                ++skipCount;
                                continue;
                            }
                        }
                        catch
                        {
                            // If an attribute list is too short, the check gives up for that item
                            // and the item is still kept.
                            Utilities.debug("Failed to Check MSEXC_ITEM_PROCESSED_FLAG");
                        }



                        // An exception while building an item here reaches the outer catch, which
                        // returns the first-pass list with no marker filtering.
                        retNew.Add(new WebDAVEml(displayNode[i].InnerText,
                            hrefNode[i].InnerText,
                            subjectNode[i].InnerText,
                            dateNode[i].InnerText));
                    }


                    return retNew;

                }
                catch (Exception exp)
                {

                    Utilities.error("getFolderContentsFromWebDAV2 " + exp.Message);
                    // Falling back to ret means that when the marker check fails, items are saved
                    // even if they were already marked.
                    return ret;
                }
            }

            return ret;

        }

        /// <summary>
        /// folderTag is read as a folder URL string, the Tag set by GetFoldersInternal; "as string"
        /// gives null for any other type. Skipped and Total start from the items dropped while
        /// listing, and Total then grows by one for each attempted item. With 3 dropped, 5 listed
        /// and 1 failing, the result is Skipped 3, Processed 4, Failed 1, Total 8.
        /// </summary>
        public override void SaveEmails(object folderTag, EmailUpdateDelegate upemailD, string folderHeader, out Status stat)
        {

            stat = new Status();
            uint skippedItems = 0;

            /*******************  Load the Emails  ********************************/

            
                List<WebDAVEml> uids = getFolderContentsFromWebDAV(folderTag as string, ref skippedItems);
                stat.Skipped = skippedItems; // already buffered count
                stat.Total =  skippedItems;
                // Each call gets a fresh GUID prefix, and the sequence number starts at 1 for each
                // file name. CreateNew throws if a file of that name already exists, which counts
                // the item as failed.
                string pref = Guid.NewGuid().ToString();
                int seqno = 0;

                // On a null listing the method returns with only the skipped counts set.
                if (uids == null)
                    return;

                /*******************  For Each Mail Item  ********************************/

                foreach (WebDAVEml item in uids)
                {
                    try
                    {

                        // stop is checked before each item; items after a stop are neither saved
                        // nor counted.
                        if (stop)
                            break;



                        Utilities.debug("Processing: " + item.displayname);


                        // The callback gets the subject before the file is written, so it runs
                        // even for items that then fail.
                        upemailD(item.subject);

                        seqno++;
                        string fnam = System.IO.Path.Combine(destination, Utilities.GetFileName(pref, seqno));

                        
                        string receivedHeaders = Utilities.ConvertExchangeReceivedHeaders(item.recHeaders);


                        /*******************  Reference the Stream to create a file.  Then Get the Email by that Message ID  ********************************/

                        Stream s = new FileStream(fnam, FileMode.CreateNew, FileAccess.Write, FileShare.None);
                        try
                        {
                            StreamWriter w = new StreamWriter(s);



                            // The file starts with header lines in this order: owner, folder
                            // header, then converted received headers, each on its own line. The
                            // downloaded message follows them.
                            if (!String.IsNullOrEmpty(xheader_owner))
                                w.WriteLine(xheader_owner);

                            if (!String.IsNullOrEmpty(folderHeader))
                                w.WriteLine(folderHeader); // e.g. folder paths - requires x-owner - ignored by eewiz server if no owner


                            if (!String.IsNullOrEmpty(receivedHeaders))
                                w.WriteLine(receivedHeaders);

                            // The writer buffers its text, so it must be flushed before
                            // getEmailFrom writes into the same stream; otherwise the header text
                            // would not come first in the file.
                            w.Flush();

                            wdav.getEmailFrom(item.href, ref s);

                            s.Close();
                            s.Dispose();
                        }
                        catch
                        {
                            // On any failure the partial file is closed and deleted before
                            // rethrowing, so the outer catch counts the item as failed.
                            s.Close();
                            s.Dispose();

                            System.IO.File.Delete(fnam);
                            throw;
                        }


                        //If Option case is set
                        if (markItems)
                            MarkItem(item.href);


                        // Marking happens only after the file is complete; a failed mark is logged
                        // inside MarkItem, and the item still counts as processed.
                        Utilities.debug("Done");
                        stat.Processed += 1;

                    }
                    catch (Exception ex)
                    {

                        stat.Failed += 1;

                        Utilities.error("Proccesing Exception: " + ex.Message);
                    }

                    // Total counts every item reached in the loop, whether it was processed or
                    // failed.
                    stat.Total += 1;
                }
                
        }

        //Utilize the WebDav I/F to Mark an item in an Exchange folder, by setting an Extension Attribute
        private void MarkItem(string patchurl)
        {

            // Sends a PROPPATCH to the item URL that sets extensionattribute8 to the marker.
            // Errors are only logged, so an item whose mark failed still looks unmarked at the
            // next listing.
            try
            {
                //This String Marks an Exchange Item  with our magic flag by 
                //marking an Exchange extendable field.  The field is user-defind (field name = extensionAttribute8) 
                //however this is only 1 of 10 of these Exchange Email fields.  We mark this field (below).                 
                string patchMessage = @"<?xml version=""1.0""?>
                                        <d:propertyupdate xmlns:d=""DAV:"" 
                                                 xmlns:e=""http://schemas.microsoft.com/exchange/"">
                                            <d:set>
                                                <d:prop>
                                                    <e:extensionattribute8>" + MSEXC_ITEM_PROCESSED_FLAG + @"</e:extensionattribute8>
                                                </d:prop>
                                            </d:set>
                                        </d:propertyupdate>";


                wdav.PropPatch(patchurl, patchMessage);
            }
            catch (Exception exp)
            {
                Utilities.error("Failed to Patch : " + exp.Message);
            }

        }

        /// <summary>
        /// In public-folder mode the caller's header is stored as given. Otherwise the argument is
        /// ignored and the header is built from the mailbox address set by Init, so calling this
        /// before Init yields just "X-Owner: ".
        /// </summary>
        public override void SetXOwner(string header)
        {
            // header will be "x-path: x-multipath = user/path/folder"
            // or x-owner: user

            if (publicFolderMode)
            {
                xheader_owner = header;
                return;
            }
            
            xheader_owner = "X-Owner: " + this.email;
        }

        /// <summary>
        /// Option names match without regard to case, and unknown names are ignored; the value is
        /// read as a string. url, user and pass must be set here before Init.
        /// </summary>
        public override void SetOption(string option, object value)
        {
            Utilities.debug("SetOption: " + option);
            // test for options valid on WebDAV
            string o = value as string;

            if (string.Equals("user", option, StringComparison.InvariantCultureIgnoreCase))
            {
                // "DOM\name" is split at the first backslash into domain "DOM" and user "name";
                // without a backslash, the domain of the current process user is used.
                if (o.Contains("\\"))
                {
                    int femZero = o.IndexOf('\\');
                    this.domain = o.Substring(0, femZero);
                    this.user = o.Substring(femZero + 1);
                }
                else
                {
                    this.domain = System.Environment.UserDomainName;
                    this.user = o;
                }
                return;
            }
            if (string.Equals("pass", option, StringComparison.InvariantCultureIgnoreCase))
            {
                this.pass = o;
                return;
            }
            if (string.Equals("url", option, StringComparison.InvariantCultureIgnoreCase))
            {
                this.url = o;
                return;
            }

            // The option's presence alone turns marking off; its value is not read.
            if (string.Equals(option, "markitems", StringComparison.InvariantCultureIgnoreCase))
            {
                this.markItems = false;
                return;
            }

            if (string.Equals(option, "processmarkitems", StringComparison.InvariantCultureIgnoreCase))
            {
                // Makes the listing keep items that already carry the marker.
                this.processMarkItems = true;
                return;
            }
            if (string.Equals(option, "publicfolders", StringComparison.InvariantCultureIgnoreCase))
            {
                publicFolderMode = true;
                return;
            }
            if (string.Equals(option, "userguid", StringComparison.InvariantCultureIgnoreCase))
            {
                // This cast throws for a non-string value, unlike the "as string" read used for
                // the other options.
                userguid = (string)value;
                return;
            }
            return;
        }


        // Dal Generator
        public static EEWizDAL GetDal()
        {
            // Returns a new instance with no settings; the caller must apply options and then call
            // Init.
            return new WebDAVDAL();
        }

        // WebDAV Interface is Static because we have never had any persistant state needed
        // to Initialze the communication
        public static bool Initialise()
        {
            // Calls the static WebDAV.Init shared by all instances and returns true whenever that
            // call returns.
            WebDAV.Init();
            return true;
        }
    }
}
