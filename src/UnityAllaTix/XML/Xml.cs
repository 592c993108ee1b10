/*
 * Parses an XML string into a tree of XmlNode objects and answers name-path queries on it. The
 * constructor loads the text into an XPathDocument, and Init walks it from the document root,
 * copying each element's name and text value into a child node.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UnityAllaTix.XML
{	
	public class Xml 
	{
		private XPathDocument xPath;
		private XPathNavigator xPathNavitagor;
		private XmlNode root;
		
		public Xml (string xmlFile) 
		{
            xPath = new XPathDocument(new StringReader(xmlFile));
			Init ();
		}
		
		public XmlNode Root 
		{
			get { return root; }
		}
		
		public void Init()
		{
			xPathNavitagor = xPath.CreateNavigator ();
			XPathNodeIterator xPathIterator = 	xPathNavitagor.Select ("/");
			xPathIterator.MoveNext ();
			// The document root has an empty name, and its value is all text in the document.
			root = new XmlNode(this, xPathIterator.Current.Name, xPathIterator.Current.Value, null);
			Iterate(xPathIterator, root);
		}

		private void Iterate(XPathNodeIterator xPathIterator, XmlNode node)
		{
			// "*" selects element children only, so text and attributes do not become nodes; a
			// failure on one child is logged and its siblings still load.
			XPathNodeIterator xPathChildrenIterator = xPathIterator.Current.Select("*");
			while (xPathChildrenIterator.MoveNext()) 
			{
				try
				{
					XmlNode childNode = node.AddChild(xPathChildrenIterator.Current.Name, xPathChildrenIterator.Current.Value);
					
					if( xPathChildrenIterator.Current.HasChildren )
					{
						Iterate( xPathChildrenIterator, childNode );
					}
				}
				catch( Exception ex )
				{
					Debug.Log("Excepcion al iterar XPathNodeIterator. Error : " + ex.Message );
				}
			}
		}
		
		public IEnumerable<XmlNode> GetNodes(string predicate)
		{
			return root.GetNodes( predicate );
		}
		
	}

}
