using System;
using System.Diagnostics;
using System.Xml;
using System.Web;
using System.Configuration;

namespace BradaTro.Web
{
	/// <summary>
	/// Navigation tree for the console, held as one XmlDocument. Resolves request path parts to a
	/// page user control and its tree node, and edits user nodes in place. Every edit is written
	/// back to the profile property "xmlString".
	/// </summary>
	public class FEConfiguration
	{
        private const string _cat="FE Configuration";

        private HttpApplication app;

        /// <summary>
        /// Create config object and load xml file from config manager
        /// </summary>
        public FEConfiguration(string xmlString, HttpApplication app)
		{
			this.app = app;
			
			// A non-empty profile string wins over the file named by the XMLPath app setting. The
			// file is only the fallback for a profile with no saved tree. A null string throws
			// here instead of falling back.
			if(xmlString.Length>0)
			{
				Trace.WriteLine("Loading XML doc from string in profile.",_cat);
				xdConfig = new XmlDocument();
				xdConfig.LoadXml(xmlString);
				Trace.WriteLine("Loaded ok",_cat);
				return;
			}

			//Obtain the XML file
			string XMLPath = ConfigurationSettings.AppSettings["XMLPath"];
			// Only paths containing '~' or '/' are mapped through the current request. A plain
			// physical path, or a call with no HTTP context, is loaded as given.
			if(XMLPath.IndexOfAny(new char[]{'~', '/'})!=-1 && System.Web.HttpContext.Current != null)
				XMLPath=System.Web.HttpContext.Current.Request.MapPath(XMLPath);

			Trace.WriteLine("Loading XML doc: " + XMLPath,_cat);
			xdConfig = new XmlDocument();
			xdConfig.Load(XMLPath);
			Trace.WriteLine("Loaded ok",_cat);
		}
        /// <summary>
        /// Parse the config object path information
        /// containing the path resolution algorithm
        /// </summary>
        internal bool ParseTree(string[] parts, string AppPath, string PagesPath)
        {
            Trace.WriteLine("Parsing started",_cat);
            XmlAttribute xaResult=null;
            XmlNode xNode=null;
			string xPath;

            //Try to find root page
            xPath=xslGlobal;

            // First pass: the last path part is looked up among global pages. A hit only fixes the
            // path to load. The node still comes from walking the tree below.
            xPath+="/Node/@Page[.=" + XPathLiteral(parts[parts.Length-1]) + "]";
            xaResult=(XmlAttribute)xdConfig.SelectSingleNode(xPath);
            if(xaResult!=null)
            {
                Trace.WriteLine("Global page located",_cat);
                //in this case copy the parent+page so that proper user control can be loaded
                XmlAttribute xaSubfolder=xaResult.OwnerElement.Attributes["Subfolder"];
				// Unlike the local branch below, an empty Subfolder attribute is not skipped. It
				// yields a double slash, e.g. "/app/Pages//x.ascx".
				if(xaSubfolder!=null)
					_parsedpath = AppPath + "/" + PagesPath + "/" + xaSubfolder.Value + "/" + xaResult.Value;
				else
					_parsedpath = AppPath + "/" + PagesPath + "/" + xaResult.Value;
            }

            //normal tree navigation, search for page in the global tree
            //remember the part of the path already resolved so that it 
            //can be added back, this allows to resolve nodes in which
            //actual parent and source parent associated to tree folder are different
            xPath = xslNodes;
			string xPathLocalRoot="";
			string xPathLocalChild="";
			string xPathAnywhere="";

			int idx=0;
            for(idx=0; idx<parts.Length; idx++)
			{
				// Any path part equal to the pages folder name (case-insensitive) rejects the
				// request. Controls are reached only through the tree, never by their folder path.
				if(parts[idx].Equals(PagesPath, StringComparison.CurrentCultureIgnoreCase))
				{//requests for pages access are not allowed for security reasons
					Trace.WriteLine("Error: direct page access requested. Drop this request",_cat);
					return false;
				}
				//resolve node attribute components (folders)
				//"" case is empty path meaning root
				if(idx!=parts.Length-1)
				{
					// Each folder part must match a Node whose Path attribute is the part plus
					// "/". An empty part, as from a leading slash, matches the root Node with
					// Path=''.
					if(parts[idx].Equals(""))
						xPath+="/Node[@Path='']";
					else
						xPath+="/Node[@Path=" + XPathLiteral(parts[idx] + "/") + "]";
				}
				//do not resolve target node if it resolved in the previous step (global nodes)
				else if(xaResult==null)
				{
					// For local pages four queries are built, tried in order. First the exact
					// child of the walked folder, then a Page attribute on the folder node itself,
					// then a grandchild, then a Page anywhere in the tree.
					xPathLocalRoot=xPathLocalChild=xPath;
					xPathLocalRoot+="/Node/Node/@Page[.=" + XPathLiteral(parts[idx]) + "]";
					xPathAnywhere = "//Node/@Page[.=" + XPathLiteral(parts[idx]) + "]";

					xPath+="/Node/@Page[.=" + XPathLiteral(parts[idx]) + "]";
					//resolve target node
					xPathLocalChild+="/@Page[.=" + XPathLiteral(parts[idx]) + "]";					
				}
			}

			//if it was a global node, do not try to parse the nodes resolution path
			//since it is already resolved above
			if(xaResult!=null)
			{
				// For a global page, xPath here selects only the folder node chain, since no @Page
				// step was added. That folder becomes ParsedNode.
				xNode=xdConfig.SelectSingleNode(xPath);
				//Opps, path not found
				if(xNode!=null)
					_parsednode=(XmlNode)xNode;
				else
				{
					Trace.WriteLine("Error: Tree not found for global page",_cat);
					return false;
				}
			}
			else
			{//try to resolve local node
				xaResult=(XmlAttribute)xdConfig.SelectSingleNode(xPath);
				if(xaResult==null)
				{
					Trace.WriteLine("Try local root page",_cat);
					// The trace text is the same for both fallbacks, so the logs cannot tell which
					// one ran.
					xaResult=(XmlAttribute)xdConfig.SelectSingleNode(xPathLocalChild);
					if(xaResult==null)
					{
						Trace.WriteLine("Try local root page",_cat);
						xaResult=(XmlAttribute)xdConfig.SelectSingleNode(xPathLocalRoot);
						if(xaResult==null)
						{
							// Last resort: the first matching Page anywhere in the document,
							// including under Global. With duplicate page names, the first in
							// document order is used, whatever its folder.
							xaResult=(XmlAttribute)xdConfig.SelectSingleNode(xPathAnywhere);
							if(xaResult==null)
							{
								Trace.WriteLine("Error: Requested page was not found in the tree",_cat);
								return false;
							}	
						}	
					}		
				}

				// Pages live at AppPath/PagesPath[/Subfolder]/Page. For example "/admin", "Pages",
				// "Jobs", "List.ascx" gives "/admin/Pages/Jobs/List.ascx".
				XmlAttribute xaSubfolder = xaResult.OwnerElement.Attributes["Subfolder"];
				if(xaSubfolder!=null && xaSubfolder.Value.Length>0)
					_parsedpath = AppPath + "/" + PagesPath + "/" + xaSubfolder.Value + "/" + xaResult.Value;
				else
					_parsedpath = AppPath + "/" + PagesPath + "/" + xaResult.Value;
				
				//return parent node always, which is what contains the pages in the child nodes
				_parsednode =(XmlNode)xaResult.OwnerElement;
			}

            Trace.WriteLine("Parsing completed. Parsed path: " + _parsedpath,_cat);
			return true;
		}
        /// <summary>
        /// Get the parsed path page userControl to load
        /// </summary>
		public string ParsedPath
		{
			get
			{
				// Only valid after a ParseTree that returned true. Before that, _parsedpath is
				// still empty and this throws.
				if(_parsedpath!="")
					return _parsedpath;
				else
					throw new ApplicationException("Path not parsed");
			}
		}
        /// <summary>
        /// Get the parsed config object xml node
        /// </summary>
		public XmlNode ParsedNode
		{
			get
			{
				if(_parsednode!=null)
					return _parsednode;
				else
					throw new ApplicationException("Tree not parsed");
			}
		}

        /// <summary>
        /// Add a new user node
        /// </summary>
        /// <param name="parentNodeName">
        /// node where to append the child node
        /// </param>
        /// <param name="displayInNode">
        /// is it to be displayed in node as tile?
        /// </param>
        /// <param name="pageImage">
        /// image to use in tile
        /// </param>
        /// <param name="description">
        /// description to pass to tile
        /// </param>
        /// <param name="Image">
        /// folder tree image
        /// </param>
        /// <param name="Page">
        /// page to reference
        /// </param>
        /// <param name="Name">
        /// page common name used in the tiles
        /// </param>
        /// <param name="Subfolder">
        /// subfolder relative path
        /// </param>
        /// <param name="ParamsXml">
        /// logic control parameters to parse
        /// </param>
        /// <param name="ContextMenuName">
        /// contextual menu to use
        /// </param>
        /// <returns>
        /// node added, null if failed
        /// </returns>
        public XmlNode AddUserNode(string parentNodeName, bool displayInNode, string pageImage, string description, string Image, string Page, string Name, string Subfolder, string ParamsXml, string ContextMenuName)
        {
            Trace.WriteLine("Appending node: " + Name + ", page:" + Page, _cat);
            int id = 0;

            XmlNode xnUserRoot;
            XmlNode xnPrevious=null;
			// The leading "//" searches the whole document, not just below _parsednode. So
			// ParseTree must have succeeded first, or this throws on null. The first node with
			// that Page is the host.
			xnUserRoot=_parsednode.SelectSingleNode("//Node[@Page=" + XPathLiteral(parentNodeName) + "]");
			if(xnUserRoot==null)
			{
				Trace.WriteLine("Warning: User nodes host node was not found",_cat);
				return null;
			}

            foreach(XmlNode xn in xnUserRoot.ChildNodes)
            {
                // Only element children are looked at. Text, comments and whitespace nodes carry
                // no attributes to compare.
                if(xn.NodeType!=XmlNodeType.Element || xn==null || xn.Attributes==null)
                    continue;
                XmlAttribute xaPage=xn.Attributes["Page"];
                if(xaPage!=null)
                {
					string xNodeName="";
					XmlAttribute xaAttribName=xn.Attributes["Name"];
					if(xaAttribName!=null)
						xNodeName=xaAttribName.Value;
					//the first node to be alphabetically posterior to the current is selected
					if(String.Compare(Name, xNodeName)<0 && xnPrevious==null)
						xnPrevious=(XmlNode)xn;

                    // Siblings whose Page is this Page plus a number suffix raise id past the
                    // highest suffix. For Page "Job" and siblings "Job0" and "Job3", id becomes 4.
                    // A non-numeric suffix is skipped by the empty catch.
                    if(xaPage.Value.Length>Page.Length && xaPage.Value.Substring(0, Page.Length).ToLower()==Page.ToLower())
                    {
					
                        try
                        {
                            int idxThis = Int32.Parse(xaPage.Value.Substring(Page.Length));
                            if(idxThis>=id)
                                id=idxThis+1;
                        }
                        catch
                        {}
                    }
                    
                }
            }
            Trace.WriteLine("New ID to be appended as path info: " + id ,_cat);
            // id is only traced. The stored Page attribute is the caller's Page unchanged.
            XmlElement xe = xdConfig.CreateElement("Node");
            XmlAttribute xaImage = xdConfig.CreateAttribute("Image"); 
            XmlAttribute xaPage1 = xdConfig.CreateAttribute("Page");
            XmlAttribute xaName = xdConfig.CreateAttribute("Name");
            XmlAttribute xaSubfolder = xdConfig.CreateAttribute("Subfolder");
            XmlAttribute xaContextMenuName = xdConfig.CreateAttribute("ContextMenuName");
            XmlAttribute xaIsTile=xdConfig.CreateAttribute("displayInNodePage");
            XmlAttribute xaTileImage = xdConfig.CreateAttribute("PageImage");
            XmlAttribute xaTileDescription = xdConfig.CreateAttribute("PageDescription");
            XmlElement xeParams=xdConfig.CreateElement("Params");
            
            //assign values
            xaImage.Value = Image as string;
            xaPage1.Value = Page as string;
            xaName.Value = Name as string;
            xaSubfolder.Value = Subfolder as string;
            xaContextMenuName.Value = ContextMenuName as string;
            xaIsTile.Value=displayInNode.ToString().ToLower();
            // pageImage and description must not be null, because Trim throws. The other string
            // values are stored as given.
            xaTileImage.Value=pageImage.Trim();
            xaTileDescription.Value=description.Trim();
            // ParamsXml is parsed as a fragment. Malformed XML throws here, before the node is
            // inserted or saved.
            xeParams.InnerXml=ParamsXml;
            
            //add attributes to current user node
            xe.Attributes.Append(xaImage);
            xe.Attributes.Append(xaName);
            xe.Attributes.Append(xaSubfolder);
            xe.Attributes.Append(xaPage1);
            xe.Attributes.Append(xaContextMenuName);
            xe.Attributes.Append(xaIsTile);
            xe.Attributes.Append(xaTileImage);
            xe.Attributes.Append(xaTileDescription);
            xe.AppendChild((XmlNode) xeParams);
            
            //add node to user node
            XmlNode xnSaved=(XmlNode) xnUserRoot.InsertBefore((XmlNode) xe, xnPrevious);
            Trace.WriteLine("Node added, page: " + Page + id,_cat);
            // The return value of the save is ignored. On a profile failure the node is still
            // returned and stays only in memory.
            SaveConfigFile();
            return xnSaved;
            

        }
        /// <summary>
        /// add a user node
        /// </summary>
        /// <param name="parentNodeName">
        /// node where to append the child node
        /// </param>
        /// <param name="displayInNode">
        /// is the node to be displayed as tile in node page?
        /// </param>
        /// <param name="pageImage">
        /// image to be used in the tile
        /// </param>
        /// <param name="description">
        /// description to be passed to the tile
        /// </param>
        /// <param name="Image">
        /// tree folder image
        /// </param>
        /// <param name="Page">
        /// page to be referenced
        /// </param>
        /// <param name="Name">
        /// common name of the page to be used in the tiles
        /// </param>
        /// <param name="Subfolder">
        /// subfolder relative path
        /// </param>
        /// <param name="ParamsXml">
        /// logic control parameters
        /// </param>
        /// <param name="ContextMenuName">
        /// contextual menu to be attached
        /// </param>
        /// <param name="Visible">
        /// is it to be displayed in the tree?
        /// </param>
        /// <returns>
        /// node added, null if failed
        /// </returns>
        public XmlNode AddUserNode(string parentNodeName, bool displayInNode, string pageImage, string description, string Image, string Page, string Name, string Subfolder, string ParamsXml, string ContextMenuName, bool Visible)
        {
            Trace.WriteLine("Appending node: " + Name + ", page:" + Page, _cat);
            int id = 0;

            XmlNode xnUserRoot;
            XmlNode xnPrevious=null;
			// Same lookup and ordering rules as the overload above. This one also writes a Visible
			// attribute as "true" or "false".
			xnUserRoot=_parsednode.SelectSingleNode("//Node[@Page=" + XPathLiteral(parentNodeName) + "]");
			if(xnUserRoot==null)
			{
				Trace.WriteLine("Warning: User nodes host node was not found",_cat);
				return null;
			}

            foreach(XmlNode xn in xnUserRoot.ChildNodes)
            {
                if(xn.NodeType!=XmlNodeType.Element || xn==null || xn.Attributes==null)
                    continue;
                XmlAttribute xaPage=xn.Attributes["Page"];
                if(xaPage!=null)
                {
					string xNodeName="";
					XmlAttribute xaAttribName=xn.Attributes["Name"];
					if(xaAttribName!=null)
						xNodeName=xaAttribName.Value;
					//the first node to be alphabetically posterior to the current is selected
					if(String.Compare(Name, xNodeName)<0 && xnPrevious==null)
						xnPrevious=(XmlNode)xn;

                    if(xaPage.Value.Length>Page.Length && xaPage.Value.Substring(0, Page.Length).ToLower()==Page.ToLower())
                    {
					
                        try
                        {
                            int idxThis = Int32.Parse(xaPage.Value.Substring(Page.Length));
                            if(idxThis>=id)
                                id=idxThis+1;
                        }
                        catch
                        {}
                    }
                    
                }
            }
            Trace.WriteLine("New ID to be appended as path info: " + id ,_cat);
            XmlElement xe = xdConfig.CreateElement("Node");
            XmlAttribute xaImage = xdConfig.CreateAttribute("Image"); 
            XmlAttribute xaPage1 = xdConfig.CreateAttribute("Page");
            XmlAttribute xaName = xdConfig.CreateAttribute("Name");
            XmlAttribute xaSubfolder = xdConfig.CreateAttribute("Subfolder");
            XmlAttribute xaContextMenuName = xdConfig.CreateAttribute("ContextMenuName");
            XmlAttribute xaIsTile=xdConfig.CreateAttribute("displayInNodePage");
            XmlAttribute xaTileImage = xdConfig.CreateAttribute("PageImage");
            XmlAttribute xaTileDescription = xdConfig.CreateAttribute("PageDescription");
            XmlElement xeParams=xdConfig.CreateElement("Params");
            XmlAttribute xaIsVisible = xdConfig.CreateAttribute("Visible");
            
            //assign values
            xaImage.Value = Image as string;
            xaPage1.Value = Page as string;
            xaName.Value = Name as string;
            xaSubfolder.Value = Subfolder as string;
            xaContextMenuName.Value = ContextMenuName as string;
            xaIsTile.Value=displayInNode.ToString().ToLower();
            xaTileImage.Value=pageImage.Trim();
            xaTileDescription.Value=description.Trim();
            xeParams.InnerXml=ParamsXml;
            xaIsVisible.Value=Visible.ToString().ToLower();
            
            //add attributes to current user node
            xe.Attributes.Append(xaImage);
            xe.Attributes.Append(xaName);
            xe.Attributes.Append(xaSubfolder);
            xe.Attributes.Append(xaPage1);
            xe.Attributes.Append(xaContextMenuName);
            xe.Attributes.Append(xaIsTile);
            xe.Attributes.Append(xaTileImage);
            xe.Attributes.Append(xaTileDescription);
            xe.AppendChild((XmlNode) xeParams);
            // The Visible attribute is appended after the Params child. Attribute position in the
            // document does not depend on child order.
            xe.Attributes.Append(xaIsVisible);
            
            //add node to user node
            XmlNode xnSaved=(XmlNode) xnUserRoot.InsertBefore((XmlNode) xe, xnPrevious);
            Trace.WriteLine("Node added, page: " + Page + id,_cat);
            SaveConfigFile();
            return xnSaved;

        }
        /// <summary>
        /// Removes a node from the tree
        /// </summary>
        /// <param name="Page">
        /// the mapped page
        /// </param>
        /// <param name="Parent">
        /// the parent node
        /// </param>
        /// <returns>
        /// null if failed or not found
        /// </returns>
        public XmlNode RemoveUserNode(string Page, string Parent)
        {
			Trace.WriteLine("Deleting node:" + Page,_cat);
			// Parent is found anywhere in the document, but Page only among its direct children.
			XmlNode xnUserRoot=_parsednode.SelectSingleNode("//Node[@Page=" + XPathLiteral(Parent) + "]");
			if(xnUserRoot==null)
			{
				Trace.WriteLine("Warning: User parent nodes host node was not found",_cat);
				return null;
			}

            XmlNode xnNode=xnUserRoot.SelectSingleNode("Node[@Page=" + XPathLiteral(Page) + "]");
            if(xnNode==null)
            {
                Trace.WriteLine("Warning: Node not found",_cat);
                // A missing child still returns the parent, not null. Callers cannot tell "not
                // found" from "removed" by the return value.
                return xnUserRoot; //some error or node not deleted
            }

            xnUserRoot.RemoveChild(xnNode);

            SaveConfigFile();

            return xnUserRoot;
        }
        /// <summary>
        /// move node UP
        /// </summary>
        public XmlNode MoveNodeUp(XmlNode node, bool save)
        {
            Trace.WriteLine("Moving node up",_cat);
            // Siblings include every node type, so whitespace or comment nodes count as positions.
            // A move may swap with one of them and appear to do nothing.
            XmlNode xnPrev = node.PreviousSibling;
            if(xnPrev==null)
            {
                Trace.WriteLine("Already first node",_cat);
                return node; //already first node
            }

            // Inserting an existing child moves it: the DOM removes it from its old position
            // first.
            XmlNode xn = node.ParentNode.InsertBefore(node, xnPrev);

            Trace.WriteLine("Node moved",_cat);
            if(save)
				SaveConfigFile();
            return xn;
        }

        /// <summary>
        /// Move node DOWN
        /// </summary>
        public XmlNode MoveNodeDown(XmlNode node, bool save)
        {
            Trace.WriteLine("Moving node down",_cat);
            XmlNode xnNext = node.NextSibling;
            if(xnNext==null)
            {
                Trace.WriteLine("Already last node",_cat);
                return node; //alread last node
            }

            XmlNode xn = node.ParentNode.InsertAfter(node, xnNext);

            Trace.WriteLine("Node moved",_cat);
			if(save)
				SaveConfigFile();
            return xn;
        }
        /// <summary>
        /// Move node TOP
        /// </summary>
        public XmlNode MoveNodeTop(XmlNode node, bool save)
        {
            Trace.WriteLine("Moving node top",_cat);
            if(node.PreviousSibling==null)
            {
                Trace.WriteLine("Already first node",_cat);
                return node; //already first node
            }

            // The target is the parent's first child, whatever its node type. The same goes for
            // LastChild below.
            XmlNode xn = node.ParentNode.InsertBefore(node, node.ParentNode.FirstChild);

            Trace.WriteLine("Node moved",_cat);
			if(save)
				SaveConfigFile();
            return xn;
        }
        /// <summary>
        /// Move node BOTTOM
        /// </summary>
        public XmlNode MoveNodeBottom(XmlNode node, bool save)
        {
            Trace.WriteLine("Moving node bottom",_cat);
            if(node.NextSibling==null)
            {
                Trace.WriteLine("Already last node",_cat);
                return node; //already last node
            }

            XmlNode xn = node.ParentNode.InsertAfter(node, node.ParentNode.LastChild);

            Trace.WriteLine("Node moved",_cat);
			if(save)
				SaveConfigFile();
			return xn;
        }
		
		/// <summary>
		/// Save xml of the FE config to file
		/// </summary>
		public bool SaveConfigFile()
		{
			try
			{
				// The whole tree is stored as one string in the profile. Any exception is traced
				// and reported as false, never thrown.
				app.Context.Profile.SetPropertyValue("xmlString", xdConfig.InnerXml);
				return true;
			}
			catch(Exception ex)
			{
                Trace.WriteLine("Error: Cannot save config file: " + ex.Message,_cat);
				return false;
			}
		}

        /// <summary>
        /// Quote a value as an XPath string literal
        /// </summary>
        private static string XPathLiteral(string value)
        {
            if(value==null)
                value="";
            // XPath 1.0 has no escape inside literals. Single quotes are used if possible, else
            // double quotes. If both appear, concat splits at each apostrophe. For example a'b"c
            // becomes concat('a',"'",'b"c'). A null value becomes ''.
            if(value.IndexOf('\'')==-1)
                return "'" + value + "'";
            if(value.IndexOf('"')==-1)
                return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        XmlNode _parsednode=null;
        string _parsedpath="";

        XmlDocument xdConfig=null;

        /// <summary>
        /// Both paths are relative, so selecting from the document means the root element must be
        /// FEConfiguration.
        /// </summary>
        string xslGlobal="FEConfiguration/Global";
        string xslNodes="FEConfiguration/Nodes";
    }
}
