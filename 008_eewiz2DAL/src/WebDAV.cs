/*
 * Wraps WebDAV access to an Exchange-style server: each public method builds one HttpWebRequest
 * against the root URI or a given item URL, and most of them send an XML body and parse the XML
 * reply into an XmlDocument. The constructor fixes the root URI (always ending in "/"), the Basic
 * or default credentials and the proxy choice. Callers are expected to run
 * checkFormsAuthentication once before the other calls: if the server answers with status 440, it
 * logs in through the OWA form and keeps the returned cookies. Every later request reads the
 * shared formsAuth flag and attaches those cookies. Init installs a process-wide TLS certificate
 * check and is independent of any instance.
 */
using System;
using System.Text;
using System.Net;
using System.Xml;
using System.IO;
using System.Configuration;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using System.Net.Security;

namespace eewiz2.DAL
{
    class WebDAV
    {
        /// <summary>
        /// Set only by the constructor and always ends with "/", which CreateFolder and the OWA
        /// login URL in doFormBasedAuthentication both rely on.
        /// </summary>
        private readonly string strRootURI = "";
        private readonly string strUserName = "";
        private readonly string strPassword = "";
        private readonly string strDomain = "";
        /// <summary>
        /// When true, every request's Proxy is set to myproxy, which is null unless the Proxy
        /// property was assigned; a null Proxy on HttpWebRequest sends the request directly. When
        /// false, requests keep the default system proxy.
        /// </summary>
        private bool useproxy = true;

        /// <summary>
        /// Either the process default credentials or a cache holding one Basic credential keyed on
        /// the root URI, so it only answers challenges for URIs under the root.
        /// </summary>
        private ICredentials credentials;
        private WebProxy myproxy;
        /// <summary>
        /// Set to true only by checkFormsAuthentication and back to false when the form login
        /// fails. While it is true, every request copies cookies into a fresh CookieContainer.
        /// </summary>
        private bool formsAuth;
        private CookieCollection cookies;

        /// <summary>
        /// Registers CheckCert on ServicePointManager, so it applies to every HTTPS connection in
        /// the process, not just this class. Calling Init again adds the same handler a second
        /// time, which has no further effect because it returns the same result.
        /// </summary>
        public static void Init()
        {
            ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(CheckCert);
        }

        /// <summary>
        /// The trailing "/" added here guarantees that the root URI has a slash after the host.
        /// Without it, the IndexOf in doFormBasedAuthentication could return -1 and make Substring
        /// throw.
        /// </summary>
        public WebDAV(string exchurl, string username, string password, string domain)
        {
            if (!exchurl.EndsWith("/"))
            {
                exchurl += "/";
            }

            Utilities.debug(String.Format("Host: {0}, User: {1}, Domain: {2}", exchurl, username, domain));

            this.strRootURI = exchurl;
            this.strUserName = username;
            this.strPassword = password;
            this.strDomain = domain;

            // A blank or whitespace-only username means the process identity's default credentials
            // are used, and the password and domain stored below are ignored for normal requests.
            if (username.Trim() == "")
            {
                credentials = CredentialCache.DefaultCredentials;
                Utilities.debug("Using Default Credentials");
            }
            else
            {
                CredentialCache credCache = new CredentialCache();
                // Some servers expect the credentials without a domain name.
                if (strDomain == "")
                {
                    credCache.Add(new Uri(strRootURI), "Basic", new NetworkCredential(strUserName, strPassword));
                }
                else
                {
                    credCache.Add(new Uri(strRootURI), "Basic", new NetworkCredential(strUserName, strPassword, strDomain));
                }
                credentials = credCache;
            }

            // Do a quick check to see if the config wants us to use the windows proxy settings
            // We only use this by default when not doing Form-Based-AUthentication since
            // that always needs to be direct to get the cookies.
            // Self-signed certificates are also an issue with doing this by default.
            String USEIEPROXY = ConfigurationSettings.AppSettings.Get("WebDAV_IEProxy");
            // The setting is compared without regard to case, so "True" and "TRUE" also count. Any
            // other value, or no value, leaves useproxy true.
            if (USEIEPROXY != null)
            {
                USEIEPROXY = USEIEPROXY.ToLower();
                if (USEIEPROXY == "true")
                {
                    Utilities.debug("Using IE Proxy for Requests");
                    this.useproxy = false;
                }

            }
        }

        /// <summary>
        /// Probes the root with a shallow folder SEARCH. A successful reply returns false without
        /// touching formsAuth. A WebException with HTTP status 440, or whose message mentions 440
        /// when there is no HTTP response, switches to forms login. Any other WebException is
        /// swallowed and the method returns the current formsAuth value. Any other exception is
        /// logged and rethrown.
        /// </summary>
        public bool checkFormsAuthentication()
        {
            try
            {
                String qry =
                            "<?xml version=\"1.0\"?>\r\n" +
                            "                            <D:searchrequest xmlns:D = \"DAV:\">\r\n" +
                            "                              <D:sql>\r\n" +
                            "                                    SELECT \"DAV:displayname\"\r\n" +
                            "                                    FROM SCOPE ('SHALLOW TRAVERSAL OF \"" + this.RootURI + "\"')\r\n" +
                            "                                    WHERE \"DAV:ishidden\" = false AND \"DAV:isfolder\" = true\r\n" +
                            "                              </D:sql>\r\n" +
                            "                            </D:searchrequest>";
                // The result is not used; the call only tests whether the server accepts the
                // request, because a non-success status surfaces here as a WebException from
                // GetResponse.
                XmlDocument xmlFolders = Search(qry);
                return false;

            }
            catch (System.Net.WebException we)
            {
                if (we.Response is System.Net.HttpWebResponse)
                {
                    System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)we.Response;
                    if (response.StatusCode == (System.Net.HttpStatusCode)440)
                    {
                        formsAuth = true;
                    }
                }
                else if (we.Message.Contains("440"))
                {
                    formsAuth = true;
                }
            }
            catch (System.Exception e)
            {
                Utilities.error("checkFormsAuthentication EXCEPTION: " + e.Message);
                throw;
            }

            if (formsAuth)
            {
                // This call sits outside the try block, so a failed login propagates to the caller
                // as the wrapped exception thrown by doFormBasedAuthentication.
                cookies = doFormBasedAuthentication();
            }
            return formsAuth;
        }

        // Do forms based authentication login to OWA
        private CookieCollection doFormBasedAuthentication()
        {
            try
            {
                String path = this.strRootURI;

                // Create the OWA auth username and password. Domain is only used if strDomain is not empty
                NetworkCredential loginCredentials = null;

                if (this.strDomain == "")
                {
                    // just user and pass
                    loginCredentials = new NetworkCredential(
                                                    strUserName,     // From Property...
                                                    strPassword);	// From Property...
                }
                else
                {
                    // include the domain
                    loginCredentials = new NetworkCredential(
                                                    strUserName,     // From Property...
                                                    strPassword,	// From Property...
                                                    strDomain       // From Property...
                    );
                }
                // Login to owa with form
                String owaUrl = path.Substring(0, path.IndexOf("/", 8)) + "/exchweb/bin/auth/owaauth.dll";

                HttpWebRequest webrequest =
                    (HttpWebRequest)WebRequest.Create(new Uri(owaUrl));
                // HttpWebResponse only fills its Cookies collection when the request has a
                // CookieContainer. Turning off AllowAutoRedirect keeps the cookies from this first
                // reply instead of following the redirect.
                webrequest.CookieContainer = new CookieContainer();
                webrequest.Credentials = loginCredentials;
                webrequest.Method = "POST";
                webrequest.ContentType = "application/x-www-form-urlencoded";
                webrequest.KeepAlive = true;
                webrequest.AllowAutoRedirect = false;

                // Optionally use a proxy
                if (this.useproxy)
                {
                    webrequest.Proxy = this.myproxy;

                }
                // Setup the form fields
                String formFields = "";
                if (strDomain != "")
                {
                   formFields =
                        String.Format("destination={0}&flags=0&forcedownlevel=0&trusted=0&username={1}\\{2}&password={3}&isUtf8=1",
                        path,
                        Uri.EscapeDataString(loginCredentials.Domain),
                        Uri.EscapeDataString(loginCredentials.UserName),
                        Uri.EscapeDataString(loginCredentials.Password));
                    formFields = encodeString(formFields);
                }
                else
                {
                    // Only placeholders 0, 2 and 3 appear in this format string, so the username
                    // field holds the escaped user name with no domain prefix.
                    formFields =
                        String.Format("destination={0}&flags=0&forcedownlevel=0&trusted=0&username={2}&password={3}&isUtf8=1",
                        path,
                        loginCredentials.Domain,
                        Uri.EscapeDataString(loginCredentials.UserName),
                        Uri.EscapeDataString(loginCredentials.Password));
                    formFields = encodeString(formFields);

                }
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(formFields);
                // HttpWebRequest needs ContentLength before GetRequestStream, and the length must
                // be the UTF-8 byte count, not the character count.
                webrequest.ContentLength = bytes.Length;

                // Write the form values into the request message
                Stream stream = webrequest.GetRequestStream();
                stream.Write(bytes, 0, bytes.Length);
                stream.Close();

                // Get the response
                HttpWebResponse webresponse = (HttpWebResponse)webrequest.GetResponse();

                // Owaauth.dll should return two cookies: sessionid and cadata
                if (webresponse.Cookies.Count < 2)
                {
                    // This is thrown inside the try block, so the catch below rewraps it, and
                    // callers see a plain Exception with this text after "Failed to login to OWA:
                    // ".
                    throw new AuthenticationException("Failed to login to OWA. Check username, password and domain.");
                }
                return webresponse.Cookies;
            }

            catch (System.Exception e)
            {
                formsAuth = false;
                throw new Exception("Failed to login to OWA: " + e.Message);
            }
        }



        /// <summary>
        /// Sends strQuery as a SEARCH body to the root URI and parses the reply as XML. Any
        /// non-success status throws a WebException from GetResponse, which
        /// checkFormsAuthentication depends on. A reply that is not well-formed XML throws from
        /// Load.
        /// </summary>
        public XmlDocument Search(String strQuery)
        {
            XmlDocument xmlResp = null;
            HttpWebRequest myHttpWebRequest = (HttpWebRequest)WebRequest.Create(strRootURI);
            myHttpWebRequest.Credentials = this.credentials;

            //For Forms Based authentication
            if (formsAuth)
            {
                // A new container is built for every request from the shared cookie collection, so
                // cookies the server sets on one reply are not carried into the next request.
                myHttpWebRequest.CookieContainer = new CookieContainer();
                myHttpWebRequest.CookieContainer.Add(cookies);
                myHttpWebRequest.KeepAlive = true;
                myHttpWebRequest.AllowAutoRedirect = false;
            }

            //Set the method
            myHttpWebRequest.Method = "SEARCH";
            //Set the content type
            myHttpWebRequest.ContentType = "text/xml";

            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(strQuery);
            // The length is set before the request stream is opened, as HttpWebRequest requires,
            // and counts UTF-8 bytes.
            myHttpWebRequest.ContentLength = bytes.Length;
            if (this.useproxy)
            {
                myHttpWebRequest.Proxy = this.myproxy;

            }
            Stream stream = myHttpWebRequest.GetRequestStream();
            stream.Write(bytes, 0, bytes.Length);
            stream.Close();

            WebResponse webresponse = myHttpWebRequest.GetResponse();

            Stream respStream = webresponse.GetResponseStream();
            xmlResp = new XmlDocument();
            xmlResp.Load(respStream);
            //Close the response and response stream
            respStream.Close();
            webresponse.Close();

            return xmlResp;
        }

        /// <summary>
        /// Same request flow as Search, but aimed at the given item URL with PROPFIND. No Depth
        /// header is sent, so the server's default depth applies.
        /// </summary>
        public XmlDocument PropFind(String DavURL, String strQuery)
        {
            XmlDocument xmlResp = null;
            HttpWebRequest myHttpWebRequest = (HttpWebRequest)WebRequest.Create(DavURL);
            myHttpWebRequest.Credentials = this.credentials;

            //For Forms Based authentication
            if (formsAuth)
            {
                myHttpWebRequest.CookieContainer = new CookieContainer();
                myHttpWebRequest.CookieContainer.Add(cookies);
                myHttpWebRequest.KeepAlive = true;
                myHttpWebRequest.AllowAutoRedirect = false;
            }

            myHttpWebRequest.Method = "PROPFIND";

            myHttpWebRequest.ContentType = "text/xml";

            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(strQuery);
            myHttpWebRequest.ContentLength = bytes.Length;
            if (this.useproxy)
            {
                myHttpWebRequest.Proxy = this.myproxy;

            }
            Stream stream = myHttpWebRequest.GetRequestStream();
            stream.Write(bytes, 0, bytes.Length);
            stream.Close();

            WebResponse webresponse = myHttpWebRequest.GetResponse();

            Stream respStream = webresponse.GetResponseStream();
            xmlResp = new XmlDocument();
            xmlResp.Load(respStream);
            //Close the response and response stream
            respStream.Close();
            webresponse.Close();

            return xmlResp;
        }

        /// <summary>
        /// Always targets the root URI with Depth 0. The item URLs it acts on must therefore be
        /// named inside strQuery itself.
        /// </summary>
        public XmlDocument BPropFind(String strQuery)
        {
            XmlDocument xmlResp = null;
            HttpWebRequest myHttpWebRequest = (HttpWebRequest)WebRequest.Create(strRootURI);
            myHttpWebRequest.Credentials = this.credentials;

            //For Forms Based authentication
            if (formsAuth)
            {
                myHttpWebRequest.CookieContainer = new CookieContainer();
                myHttpWebRequest.CookieContainer.Add(cookies);
                myHttpWebRequest.KeepAlive = true;
                myHttpWebRequest.AllowAutoRedirect = false;
            }


            //Set the method
            myHttpWebRequest.Method = "BPROPFIND";

            //Set the content type
            myHttpWebRequest.ContentType = "text/xml";

            myHttpWebRequest.Headers.Add("Depth", "0");

            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(strQuery);
            myHttpWebRequest.ContentLength = bytes.Length;

            if (this.useproxy)
            {
                myHttpWebRequest.Proxy = this.myproxy;

            }
            Stream stream = myHttpWebRequest.GetRequestStream();
            stream.Write(bytes, 0, bytes.Length);
            stream.Close();

            WebResponse webresponse = myHttpWebRequest.GetResponse();

            Stream respStream = webresponse.GetResponseStream();
            xmlResp = new XmlDocument();
            xmlResp.Load(respStream);
            //Close the response and response stream
            respStream.Close();
            webresponse.Close();

            return xmlResp;
        }


        /// <summary>
        /// Sends a PROPPATCH body to a single item and returns the server's XML reply. Failures
        /// surface only as exceptions from GetResponse or Load, as in Search.
        /// </summary>
        public XmlDocument PropPatch(String DavURL, String strQuery)
        {

            XmlDocument xmlResp = null;
            HttpWebRequest myHttpWebRequest = (HttpWebRequest)WebRequest.Create(DavURL);
            myHttpWebRequest.Credentials = this.credentials;

            //For Forms Based authentication
            if (formsAuth)
            {
                myHttpWebRequest.CookieContainer = new CookieContainer();
                myHttpWebRequest.CookieContainer.Add(cookies);
                myHttpWebRequest.KeepAlive = true;
                myHttpWebRequest.AllowAutoRedirect = false;
            }

            myHttpWebRequest.Method = "PROPPATCH";

            myHttpWebRequest.ContentType = "text/xml";

            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(strQuery);
            myHttpWebRequest.ContentLength = bytes.Length;
            if (this.useproxy)
            {
                myHttpWebRequest.Proxy = this.myproxy;

            }
            Stream stream = myHttpWebRequest.GetRequestStream();
            stream.Write(bytes, 0, bytes.Length);
            stream.Close();

            WebResponse webresponse = myHttpWebRequest.GetResponse();

            Stream respStream = webresponse.GetResponseStream();
            xmlResp = new XmlDocument();
            xmlResp.Load(respStream);
            //Close the response and response stream
            respStream.Close();
            webresponse.Close();

            return xmlResp;
        }

        /// <summary>
        /// Has no request body. A non-success status throws from GetResponse, so the method returns
        /// true only after the server accepted the move. Overwrite "T" lets an existing item at
        /// strDestURI be replaced.
        /// </summary>
        public bool Move(String strSourceURI, String strDestURI)
        {
            HttpWebRequest myHttpWebRequest = (HttpWebRequest)WebRequest.Create(strSourceURI);
            myHttpWebRequest.Credentials = this.credentials;

            //For Forms Based authentication
            if (formsAuth)
            {
                myHttpWebRequest.CookieContainer = new CookieContainer();
                myHttpWebRequest.CookieContainer.Add(cookies);
                myHttpWebRequest.KeepAlive = true;
                myHttpWebRequest.AllowAutoRedirect = false;
            }


            if (this.useproxy)
            {
                myHttpWebRequest.Proxy = this.myproxy;

            }
            //Set the method
            myHttpWebRequest.Method = "MOVE";

            //Add Destination header
            myHttpWebRequest.Headers.Add("Destination", strDestURI);

            //Add Overwrite header
            myHttpWebRequest.Headers.Add("Overwrite", "T");

            //Add Depth header
            myHttpWebRequest.Headers.Add("Depth", "0");

            WebResponse webresponse = myHttpWebRequest.GetResponse();

            Utilities.debug("Item successfully moved.");

            //Close the response
            webresponse.Close();

            return true;
        }

        public bool CreateFolder(String strFolderURI)
        {
            // Only spaces are escaped here. Other special characters must already be encoded by
            // the caller, for example with formatURL.
            strFolderURI = strFolderURI.Replace(" ", "%20");
            if (strFolderURI[0] != '/' && !strRootURI.EndsWith("/"))
            {
                strFolderURI = '/' + strFolderURI;
            }
            strFolderURI = strRootURI + strFolderURI;

            HttpWebRequest myHttpWebRequest = (HttpWebRequest)WebRequest.Create(strFolderURI);
            myHttpWebRequest.Credentials = credentials;
            //For Forms Based authentication
            if (formsAuth)
            {
                myHttpWebRequest.CookieContainer = new CookieContainer();
                myHttpWebRequest.CookieContainer.Add(cookies);
                myHttpWebRequest.KeepAlive = true;
                myHttpWebRequest.AllowAutoRedirect = false;
            }

            //Set the method
            myHttpWebRequest.Method = "MKCOL";
            if (this.useproxy)
            {
                myHttpWebRequest.Proxy = this.myproxy;

            }
            //Set the request and get the response
            WebResponse webresponse = (HttpWebResponse)myHttpWebRequest.GetResponse();

            //Close the response
            webresponse.Close();

            Utilities.debug("Folder created at " + strFolderURI);

            return true;
        }

        /// <summary>
        /// Performs a GET with "Translate: f" and copies the raw item body into the caller's
        /// stream. The stream must be writable and seekable, because the method rewinds it to
        /// position 0 for the caller to read. The ref parameter is never reassigned.
        /// </summary>
        public void getEmailFrom(String DavURL, ref Stream strm)
        {
            HttpWebRequest myHttpWebRequest = (HttpWebRequest)WebRequest.Create(DavURL);
            myHttpWebRequest.Credentials = this.credentials;
            //For Forms Based authentication
            if (formsAuth)
            {
                myHttpWebRequest.CookieContainer = new CookieContainer();
                myHttpWebRequest.CookieContainer.Add(cookies);
                myHttpWebRequest.KeepAlive = true;
                myHttpWebRequest.AllowAutoRedirect = false;
            }

            // Request the untranslated item source
            myHttpWebRequest.Headers.Add("Translate", "f");
            if (this.useproxy)
            {
                myHttpWebRequest.Proxy = this.myproxy;

            }

            HttpWebResponse myHttpWebResponse = (HttpWebResponse)myHttpWebRequest.GetResponse();

            Stream respStream = myHttpWebResponse.GetResponseStream();
            // Starts at 1 so the loop runs at least once. The final Read returns 0, writes nothing
            // and ends the loop.
            int recSize = 1;
            byte[] recBuf = new byte[1024 * 5];
            while (recSize > 0)
            {
                recSize = respStream.Read(recBuf, 0, recBuf.Length);
                strm.Write(recBuf, 0, recSize);
            }
            respStream.Close();
            myHttpWebResponse.Close();
            strm.Seek(0, SeekOrigin.Begin);
        }

        //Certificate validation callback.
        //Accepts only certificates that pass standard validation.
        private static bool CheckCert(object sender, X509Certificate certificate,
                                 X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Any chain, name or availability error makes the TLS handshake fail, so servers with
            // self-signed certificates are rejected.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        #region Properties

        /// <summary>
        /// Only used when UseNoProxy (useproxy) is true. It must be assigned before the requests
        /// that should use it, because each request copies it when it is built.
        /// </summary>
        public WebProxy Proxy
        {
            get { return myproxy; }
            set { myproxy = value; }
        }

        public String RootURI
        {
            get { return strRootURI; }
        }

        /// <summary>
        /// Writes useproxy directly, so setting it to true makes each request use the Proxy
        /// property's value, or no proxy if that is null.
        /// </summary>
        public Boolean UseNoProxy
        {
            set { useproxy = value; }
            get { return useproxy; }
        }

        #endregion

        // Formats a URL for the WEDBDAV request. Note that proper QP requires all special characters be quoted
        public static String formatURL(String messageUrl)
        {
            if (messageUrl.Contains("%"))
            {
                messageUrl = messageUrl.Replace("%", "%25");
            }
            if (messageUrl.Contains("#"))
            {
                messageUrl = messageUrl.Replace("#", "%23");
            }
            if (messageUrl.Contains(" "))
            {
                messageUrl = messageUrl.Replace(" ", "%20");
            }
            if (messageUrl.Contains("&"))
            {
                messageUrl = messageUrl.Replace("&", "%26");
            }
            if (messageUrl.Contains(":"))
            {
                messageUrl = messageUrl.Replace(":", "%3A");
            }
            if (messageUrl.Contains(","))
            {
                messageUrl = messageUrl.Replace(",", "%2C");
            }

            return messageUrl;
        }

        //Encodes a string for Search
        public static String encodeString(String s)
        {
            if (s.Contains(":"))
            {
                s = s.Replace(":", "%3A");
            }
            if (s.Contains("/"))
            {
                s = s.Replace("/", "%2F");
            }
            if (s.Contains("\\"))
            {
                s = s.Replace("\\", "%5C");
            }
            return s;
        }
    }

}
