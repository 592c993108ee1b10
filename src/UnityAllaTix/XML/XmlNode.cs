/*
 * Stores one element of the tree built by Xml, with its name, text, parent and ordered children,
 * and resolves simple path queries against it. GetNodes splits a path on '/' and, segment by
 * segment, replaces the current set of nodes with every node of that name found in their subtrees.
 * GetNodeByName performs that depth-first search.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityAllaTix.XML
{
    public class XmlNode
    {
        private Xml xml;
        private string nodeName;
        private string content;

        private XmlNode parent;
        private List<XmlNode> children;

        public XmlNode(Xml xml, string name, string content, XmlNode parent)
        {
            this.xml = xml;
            nodeName = name;
            this.content = content;
            this.parent = parent;
            children = new List<XmlNode>();
        }

        public string NodeName
        {
            get { return nodeName; }
        }

        public List<XmlNode> Children 
        {
            get { return children; }
        }
			
		public XmlNode Parent
		{
			get { return parent; }
			set { parent = value; }
		}
		
		public string Content
		{
			get { return content; }
		}
		
		public bool IsFinal
		{
			get { return (children.Count == 0); }
		}
			
		/// <summary>
		/// Children share the owning Xml so that "/" and ".." can reach the root.
		/// </summary>
		public XmlNode AddChild( string name, string content )
		{
			XmlNode child = new XmlNode( xml, name, content, this );
			children.Add( child );
			return child;
		}

        public IEnumerable<XmlNode> GetNodes(string predicate = "")
        { 
            if( string.IsNullOrEmpty( predicate ) )
			{
				return children;
            }
		    else
            {
                switch( predicate )
				{
                    case "/":
			            return xml.Root.Children;
		        
					// At the root, ".." returns the root's children, because the root has no
					// parent.
					case "..":
						if( ReferenceEquals(this, xml.Root) )
						{
							return children; 
						}
			            return new List<XmlNode> { parent };
					
					default:
					
						// Each segment searches the whole subtree, the starting node included, not
						// only direct children: "a/b" from the root yields every b at any depth
						// below any a. A node lying under two matched nodes, as with an a nested
						// in another a, is added once per match.
						string[] parsedPredicate = predicate.Split(new char[]{'/'});
						List<XmlNode> tempNodes = new List<XmlNode>();
						tempNodes.Add( this );
						
						for( int i = 0; i < parsedPredicate.Length; i ++ )
						{
							List<XmlNode> childrenNodes = new List<XmlNode>();
							
							foreach(XmlNode childNode in tempNodes)
							{
								childrenNodes.AddRange( GetNodeByName(childNode, parsedPredicate[i]) );
							}
							
							tempNodes = new List<XmlNode>(childrenNodes);
						}
						
						return tempNodes;
				}
            }
        }	

        public List<XmlNode> GetNodeByName(XmlNode node, string name)
        {
		    List<XmlNode> nodeNameList = new List<XmlNode>();

            // Pre-order: a node comes before its descendants, and children keep document order.
            if (node.nodeName.Equals(name))
            {
                nodeNameList.Add(node);
            }
    
		    if (!node.IsFinal)
		    {
                foreach (XmlNode childNode in node.Children)
                {
				    nodeNameList.AddRange( GetNodeByName( childNode, name ) );
                }
		    }
		
		    return nodeNameList;
	    }
    }
}
