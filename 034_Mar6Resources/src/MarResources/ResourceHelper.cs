/*
 * Localizes an XML tree in place by treating each node's Name and PageDescription attribute values
 * as keys into the tree resource manager and replacing them with the string found, keeping the
 * value when none exists. processTreeStrings walks the document's top-level nodes, and
 * processTreeNodes recurses depth-first, running processNode on each node after its children.
 */
using System.Text;

using System.Xml;
using Mar6Resources;

namespace MarResources
{
    public static class ResourceHelper
    {
        /// <summary>
        /// Text and other attribute-less nodes have null Attributes and pass through unchanged;
        /// each found key is looked up twice.
        /// </summary>
        private static XmlNode processNode(XmlNode nd)
        {

            if (nd.Attributes!=null && nd.Attributes["Name"] != null)
            {
                if (Mar6Resources.tree.ResourceManager.GetString(nd.Attributes["Name"].Value) != null)
                {
                    nd.Attributes["Name"].Value = Mar6Resources.tree.ResourceManager.GetString(nd.Attributes["Name"].Value);
                }
            }
            if (nd.Attributes != null && nd.Attributes["PageDescription"] != null)
            {
                if (Mar6Resources.tree.ResourceManager.GetString(nd.Attributes["PageDescription"].Value) != null)
                {
                    nd.Attributes["PageDescription"].Value = Mar6Resources.tree.ResourceManager.GetString(nd.Attributes["PageDescription"].Value);
                }
            }
            return nd;
        }

        public static XmlNode processTreeNodes(XmlNode node)
        {
            XmlNode tempNode;
                

            foreach (XmlNode nd in node)
            {
                
                if (nd.HasChildNodes)
                {
                    tempNode = processTreeNodes(nd);
                    tempNode = processNode(tempNode);
                }
                else
                {
                    tempNode = processNode(nd);
                }
                // processNode returns the instance it was given, so tempNode here is nd itself.
                node.ReplaceChild(tempNode, nd);    
            }



            return node;
        }


        public static void processTreeStrings(ref XmlDocument xdTree)
        {
            XmlNode tempNode;

            
            foreach (XmlNode nd in xdTree)
            {
                // A top-level node with children has only its descendants translated, not its own
                // attributes.
                if (nd.HasChildNodes)
                {
                    tempNode = processTreeNodes(nd);
                }
                else
                {
                    tempNode = processNode(nd);
                }
                xdTree.ReplaceChild(tempNode, nd);
            }
        }

    }
}
