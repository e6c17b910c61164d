using System;
using System.Web;
using System.Xml;
using System.Diagnostics;
using System.Web.Configuration;
using LANDETRO.Common.Web.Localization;
using System.Security.Principal;

namespace BradaTro.Web
{
    /// <summary>
    /// Holds the requested path of the current request and gives access to the node that the FEConfiguration
    /// parsed for it, its parameters and the user node operations of the configuration.
    /// </summary>
    public class FEHost
    {        
        #region Fields
        private const string _cat = "FE Host";
        private System.Web.HttpApplication app;
        protected HttpRequest _apprequest;
        protected string _origPath;
        protected string _pathInfo;
        protected string _appPath;
        protected FEConfiguration _config;
        
        #endregion

        #region Constructor(s)
        ///<overload>
        /// FEHost constructor
        /// </overload>
        /// <Param name="app">httpApplication to be hosted</Param>
        public FEHost(HttpApplication app)
        {
            this.app = app;
            // FilePath excludes the query string and PathInfo, which are added below or kept
            // apart.
            this._origPath = app.Request.FilePath;
            if (!string.IsNullOrEmpty(app.Request.QueryString["folderId"]))
            {
                // When folderId is present, the whole encoded query string is kept in the original
                // path so that each folder resolves as a distinct request path.
                this._origPath = string.Concat(this._origPath, '?', app.Request.QueryString.ToString());
            }

            if (!string.IsNullOrEmpty(app.Request.QueryString["path"]))
            {
                string contextPath = app.Request.QueryString["path"];
                // Only the part of the path value before the first '|' is kept, so "a/b|x" gives
                // "?path=a/b", and a value without '|' is kept whole.
                int pipePos = contextPath.IndexOf('|');
                this._origPath = this._origPath + '?' + "path=" + contextPath.Substring(0, pipePos >= 0 ? pipePos : contextPath.Length);
            }
            
            _pathInfo = app.Request.PathInfo;
            _appPath = app.Request.ApplicationPath;
        }

        /// <Param name="AppPath">Application Path</Param>
        /// <Param name="FilePath">File Path</Param>
        /// <Param name="PathInfo">Path info</Param>
        public FEHost(string AppPath, string FilePath, string PathInfo)
        {
            // This overload works without a request, so app stays null here and only the three
            // given paths are set.
            this._origPath = FilePath;
            this._pathInfo = PathInfo;
            this._appPath = AppPath;
        }

        /// <summary>
        /// Loads the navigation tree (the profile's xmlString, or else the file named by XMLPath) and
        /// resolves the requested path against it. The path below the application is split at '/',
        /// keeping the leading empty part that stands for the tree's root node; a query kept in the
        /// original path (folderId, path) stays on the last part, the page. Pages live in the
        /// "Pages" folder of the application. False when the tree has no node for the path.
        /// </summary>
        /// <param name="xmlString">the navigation tree saved in the user's profile, or ""</param>
        public bool ParseRequest(string xmlString)
        {
            _config = new FEConfiguration(xmlString ?? "", app);

            string appPath = (_appPath ?? "").TrimEnd('/');
            string path = _origPath ?? "";
            string query = "";
            int queryPos = path.IndexOf('?');
            if (queryPos >= 0)
            {
                query = path.Substring(queryPos);
                path = path.Substring(0, queryPos);
            }
            if (appPath.Length > 0 && path.StartsWith(appPath, StringComparison.OrdinalIgnoreCase))
                path = path.Substring(appPath.Length);

            string[] parts = path.Split('/');
            parts[parts.Length - 1] += query;
            Trace.WriteLine("Parsing request: " + path + query, _cat);
            return _config.ParseTree(parts, appPath, PagesPath);
        }

        /// <summary>Folder of the application holding the page user controls.</summary>
        private const string PagesPath = "Pages";

        /// <returns>requested file in FE</returns>
        public string GetOriginalPath()
        {
            return _origPath;
        }
        /// <returns>real location of the permited file</returns>
        public string GetNewPath()
        {
            return _config.ParsedPath;
        }
        /// <returns>parsed xml</returns>
        public XmlDocument GetTree()
        {
            XmlDocument doc = new XmlDocument();
            // ImportNode with deep set to true copies the parsed node into a new document, so
            // changes to the returned tree do not reach the configuration.
            doc.AppendChild(doc.ImportNode(_config.ParsedNode, true));
            return doc;
        }
        /// <returns>params node for the parsed xml</returns>
        public XmlNode GetParams()
        {
            // Returns null when the parsed node has no Params child.
            return _config.ParsedNode.SelectSingleNode("Params");
        }
        /// <returns>image anotated in the xmn parsed node</returns>
        public string GetImage()
        {
            XmlNode node = _config.ParsedNode.SelectSingleNode("Params/@Image");
            if (node != null)
            {
                return ((XmlAttribute)node).Value;
            }
            return "";
        }
        /// <returns>paramater in the xml node tag Params</returns>
        public string GetParameter(string Name)
        {
            // A child element of Params takes precedence over an attribute of the same name; Name
            // is used as an XPath step, so it must be a valid XML name.
            XmlNode node = _config.ParsedNode.SelectSingleNode("Params/" + Name);
            if (node != null)
            {
                return node.InnerText;
            }
            node = _config.ParsedNode.SelectSingleNode("Params/@" + Name);
            if (node != null)
            {
                return ((XmlAttribute)node).Value;
            }
            // An empty string is returned both when the parameter is missing and when it is
            // present but empty.
            return "";
        }
        
        /// <returns>URL of the added node, or an empty string when it could not be added</returns>
        public string AddUserNode(string parentNodeName, bool displayInNode, string pageImage, string description, string Image, string Page, string Name, string Subfolder, string ParamsXml, string ContextMenuName)
        {
            Trace.WriteLine("Appending node: " + Name, _cat);
            // An empty string is returned both when the configuration rejects the node and when
            // the node has no Page attribute, so callers cannot tell the two cases apart.
            XmlNode node = _config.AddUserNode(parentNodeName, displayInNode, pageImage, description, Image, Page, Name, Subfolder, ParamsXml, ContextMenuName);
            if (node == null)
            {
                Trace.WriteLine("Warning: cannot add new node", _cat);
                return "";
            }
            XmlAttribute attr = node.Attributes["Page"];
            if (attr == null)
            {
                Trace.WriteLine("Warning: cannot discover page url", _cat);
                return "";
            }
            Trace.WriteLine("Node created. URL:" + attr.Value, _cat);
            return attr.Value;
        }

        /// <summary>
        /// returns the URL for the added node, or an empty string when it could not be added.
        /// </summary>
        public string AddUserNode(string parentNodeName, bool displayInNode, string pageImage, string description, string Image, string Page, string Name, string Subfolder, string ParamsXml, string ContextMenuName, bool Visible)
        {
            Trace.WriteLine("Appending node (Visible Opt): " + Name, _cat);
            // Same contract as the overload above, with the Visible flag passed on to the
            // configuration.
            XmlNode node = _config.AddUserNode(parentNodeName, displayInNode, pageImage, description, Image, Page, Name, Subfolder, ParamsXml, ContextMenuName, Visible);
            if ( node == null )
            {
                Trace.WriteLine("Warning: cannot add new node", _cat);
                return "";
            }
            XmlAttribute attr = node.Attributes["Page"];
            if ( attr == null )
            {
                Trace.WriteLine("Warning: cannot discover page url", _cat);
                return "";
            }
            Trace.WriteLine("Node created. URL:" + attr.Value, _cat);

            return attr.Value;
        }

        public void RemoveUserNode(string Page, string Parent)
        {
            Trace.WriteLine("Removing node: " + Page + " from parent " + Parent, _cat);
            _config.RemoveUserNode(Page, Parent);
        }
        /// <returns>xmlNode</returns> 
        public XmlNode GetNode()
        {
            return _config.ParsedNode;
        }
        /// <returns>node moved up</returns>
        public XmlNode MoveNodeUp(XmlNode node, bool save)
        {
            // The node must carry a Page attribute; otherwise this trace line throws before the
            // move is attempted. The same holds for the other move methods.
            Trace.WriteLine("Moving node up: " + node.Attributes["Page"].Value, _cat);
            // Null means the configuration could not move the node, for example when it is already
            // first.
            XmlNode res = _config.MoveNodeUp(node, save);
            if (res == null)
            {
                Trace.WriteLine("Warning: cannot move node", _cat);
                return null;
            }
            return res;
        }
        /// <returns>Xml Node</returns>
        public XmlNode MoveNodeDown(XmlNode node, bool save)
        {
            Trace.WriteLine("Moving node down: " + node.Attributes["Page"].Value, _cat);
            XmlNode res = _config.MoveNodeDown(node, save);
            if (res == null)
            {
                Trace.WriteLine("Warning: cannot move node", _cat);
                return null;
            }
            return res;
        }
        public XmlNode MoveNodeTop(XmlNode node, bool save)
        {
            Trace.WriteLine("Moving node top: " + node.Attributes["Page"].Value, _cat);
            XmlNode res = _config.MoveNodeTop(node, save);
            if (res == null)
            {
                Trace.WriteLine("Warning: cannot move node", _cat);
                return null;
            }
            return res;
        }
        public XmlNode MoveNodeBottom(XmlNode node, bool save)
        {
            Trace.WriteLine("Moving node bottom: " + node.Attributes["Page"].Value, _cat);
            XmlNode res = _config.MoveNodeBottom(node, save);
            if (res == null)
            {
                Trace.WriteLine("Warning: cannot move node", _cat);
                return null;
            }
            return res;
        }
        public bool SaveConfigFile()
        {
            Trace.WriteLine("Saving config file", _cat);
            bool res = _config.SaveConfigFile();
            if (!res) Trace.WriteLine("Error: Cannot save config file");
            return res;
        }
        #endregion
    }
}
