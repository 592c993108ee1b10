using System;
using System.Collections.Generic;

namespace CyteTec.XML
{
    // /Root/Node/Node/Node contenido

    /// Clase empaquetadora para el parseo lógico del XML cargado
    /// Obtiene los metadatos del root y el grafo para poder realizar búsquedas.
    public class Xml
    {
        private System.Xml.XPath.XPathDocument xPath;
        private System.Xml.XPath.XPathNavigator xPathNavitagor;

        private XmlNode root;

        public XmlNode Root
        {
          get { return root; }
        }

        public Xml(string xmlFile)
        {
          System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
          // Null resolver stops external entities and DTDs from being fetched while parsing.
          settings.XmlResolver = null;
          xPath = new System.Xml.XPath.XPathDocument(System.Xml.XmlReader.Create(new System.IO.StringReader(xmlFile), settings));
          Init();
        }

        public void Init()
        {
            xPathNavitagor = xPath.CreateNavigator();
            System.Xml.XPath.XPathNodeIterator iterator = xPathNavitagor.Select("/");
            iterator.MoveNext();
            // The root is the document node from "/", not the top element; its Value is the
            // concatenated text of the whole document.
            root = new XmlNode(this, iterator.Current.Name, iterator.Current.Value, null);

            Iterate(iterator, root);
        }

        private void Iterate(System.Xml.XPath.XPathNodeIterator xPathIterator,XmlNode node)
        {
            // "*" selects only element children, so attributes, text and comments never become
            // nodes; Content holds the element's full descendant text.
            System.Xml.XPath.XPathNodeIterator iterator = xPathIterator.Current.Select("*");
            while (iterator.MoveNext())
            {
                // A failing element is logged and skipped while its siblings are still loaded, so
                // the tree can be incomplete without any error reaching the caller.
                try
                {
                    XmlNode newNode = node.AddChild(iterator.Current.Name, iterator.Current.Value);
                    if (iterator.Current.HasChildren)
                    {
                        Iterate(iterator, newNode);
                    }
                }
                catch (System.Exception e)
                {
                    UnityEngine.Debug.Log("Excepcion al iterar XPathNodeIterator. Error : " + e.Message);
                }
            }
        }

        public IEnumerable<XmlNode> GetNodes(string predicate)
        {
          return root.GetNodes(predicate);
        }
    }

    /// Nodo central dentro del grafo lógico obtenido tras el parseo del XML
    public class XmlNode
    {
        private string nodeName;
        private string content;
        private XmlNode parent;
        private List<XmlNode> children;
        private Xml xml;

        public XmlNode(Xml xml, string name, string content, XmlNode parent)
        {
            this.xml = xml;
            this.nodeName = name;
            this.content = content;
            this.parent = parent;
            children = new List<XmlNode>();
        }

        public string NodeName
        {
            get { return nodeName; }
        }

        // acceso a los Hijos de este nodo
        public List<XmlNode> Children
        {
            get { return children; }
        }

        // acceso al padre de este nodo
        public XmlNode Parent
        {
          get { return parent; }
          set { parent = value; }
        }

        // acceso al contenido de este nodo
        public string Content
        {
            get { return content; }
        }

        public bool IsFinal
        {
            get
            {
                return children.Count == 0;
            }
        }

        // Añadir un hijo
        public XmlNode AddChild(string name, string content)
        {
            XmlNode childNode = new XmlNode(xml, name, content, this);
            children.Add(childNode);
            return childNode;
        }

        public IEnumerable<XmlNode> GetNodes(string predicate = "")
        {
            if (string.IsNullOrEmpty(predicate))
            {
                return children;
            }
            else
            {
                /// Los predicados documentados semánticamente comportan algo distinto a
                /// lo que debieran ellos predecir (directorio actual o anterior).
                switch (predicate)
                {
                  case "/":
                    // "/" returns the children of the document root, meaning the top element,
                    // regardless of which node this is called on.
                    return xml.Root.Children;
                  case "..":
                    // At the root, ".." returns this node's own children instead of a parent.
                    if (this == xml.Root)
                    {
                      return children;
                    }
                    else
                    {
                      return new List<XmlNode> { parent };
                    }
                  default:
                    // Each segment is searched across the whole subtree, not just direct children.
                    // For "a/b" from X, every descendant-or-self named a is found, then every
                    // descendant-or-self of those named b, so duplicates are possible when a nodes
                    // nest.
                    string[] nodeNames = predicate.Split('/');
                    List<XmlNode> nodes = new List<XmlNode>();
                    // The search starts at this node itself, so a path whose first segment is this
                    // node's name matches it.
                    nodes.Add(this);

                    for (int i = 0; i < nodeNames.Length; i++)
                    {
                        // Creamos una nueva lista temporal de la que no estaremos iterando
                        List<XmlNode> addedList = new List<XmlNode>();


                        // Miramos en todos los nodos si existe alguno con el nombre siguiente en el path que buscamos
                        foreach (XmlNode xmlnode in nodes)
                        {
                            addedList.AddRange(GetNodeByName(xmlnode, nodeNames[i]));
                        }

                        // Una vez finalizada la ultima iteracion de toda la lista, sustituimos la lista buscada por la que se ha construido
                        nodes = new List<XmlNode>(addedList);
                    }

                    return nodes;   
                }
            }
        }

        public List<XmlNode> GetNodeByName(XmlNode node, string name)
        {
            List<XmlNode> list = new List<XmlNode>();

            // Checked against the node itself before its children, so results come in document
            // pre-order.
            if (node.nodeName.Equals(name))
            {
                list.Add(node);
            }

            if (!node.IsFinal)
            {
                foreach (XmlNode n in node.Children)
                {
                    list.AddRange(GetNodeByName(n, name));
                }
            }

            return list;
        }
    }
}
