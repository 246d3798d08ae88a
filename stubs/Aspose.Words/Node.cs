// Stand-in for the document library (Aspose.Words), a paid package that is not used here.
// Written from how src/ calls it: the document tree, with the members src/ uses.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Aspose.Words
{
    /// <summary>
    /// The kinds of node in the document tree.
    /// </summary>
    public enum NodeType
    {
        Any,
        Document,
        Section,
        Body,
        Paragraph,
        Run,
        Table,
        Row,
        Cell,
        BookmarkStart,
        BookmarkEnd,
        EditableRangeStart,
        EditableRangeEnd,
        Shape,
        FieldStart,
        FieldEnd,
        Comment,
        CommentRangeEnd
    }

    /// <summary>
    /// A node of the document tree.
    /// </summary>
    public abstract class Node
    {
        /// <summary>
        /// The document the node belongs to, also while it is detached.
        /// </summary>
        internal Document document;

        internal Node(Document doc)
        {
            document = doc;
        }

        public abstract NodeType NodeType { get; }

        public CompositeNode ParentNode { get; internal set; }

        public Document Document { get { return document ?? this as Document; } }

        public virtual bool IsComposite { get { return false; } }

        public virtual bool HasChildNodes { get { return false; } }

        public Node NextSibling { get { return Sibling(1); } }

        public Node PreviousSibling { get { return Sibling(-1); } }

        /// <summary>
        /// The range covering this node and its subtree.
        /// </summary>
        public Range Range { get { return new Range(this); } }

        /// <summary>
        /// Copy of the node, detached, belonging to the same document.
        /// </summary>
        public virtual Node Clone(bool isCloneChildren)
        {
            Node clone = (Node)MemberwiseClone();
            clone.ParentNode = null;
            return clone;
        }

        public CompositeNode GetAncestor(NodeType ancestorType)
        {
            CompositeNode node = ParentNode;
            while (node != null && node.NodeType != ancestorType)
            {
                node = node.ParentNode;
            }
            return node;
        }

        /// <summary>
        /// The next node in document order within rootNode, or null.
        /// </summary>
        public Node NextPreOrder(Node rootNode)
        {
            if (HasChildNodes)
            {
                return ((CompositeNode)this).FirstChild;
            }
            for (Node node = this; node != null && node != rootNode; node = node.ParentNode)
            {
                if (node.NextSibling != null)
                {
                    return node.NextSibling;
                }
            }
            return null;
        }

        public void Remove()
        {
            if (ParentNode != null)
            {
                ParentNode.children.Remove(this);
                ParentNode = null;
            }
        }

        /// <summary>
        /// The topmost ancestor of the node, or the node itself.
        /// </summary>
        internal Node Root
        {
            get
            {
                Node node = this;
                while (node.ParentNode != null)
                {
                    node = node.ParentNode;
                }
                return node;
            }
        }

        /// <summary>
        /// The node as an element of the stand-in's own file format.
        /// </summary>
        internal virtual XElement ToXml()
        {
            return new XElement(NodeType.ToString());
        }

        /// <summary>
        /// Reads the node's own values from an element of the stand-in's file format.
        /// </summary>
        internal virtual void ReadXml(XElement element)
        {
        }

        private Node Sibling(int offset)
        {
            if (ParentNode == null)
            {
                return null;
            }
            int index = ParentNode.IndexOf(this) + offset;
            return index >= 0 && index < ParentNode.children.Count ? ParentNode.children[index] : null;
        }
    }

    /// <summary>
    /// A node that holds other nodes.
    /// </summary>
    public abstract class CompositeNode : Node, IEnumerable<Node>
    {
        internal List<Node> children = new List<Node>();

        internal CompositeNode(Document doc) : base(doc)
        {
        }

        public override bool IsComposite { get { return true; } }

        public override bool HasChildNodes { get { return children.Count > 0; } }

        public NodeCollection ChildNodes { get { return new NodeCollection(children); } }

        public Node FirstChild { get { return children.FirstOrDefault(); } }

        public Node LastChild { get { return children.LastOrDefault(); } }

        /// <summary>
        /// The children (or, when deep, all descendants) of the given type; NodeType.Any matches every node.
        /// </summary>
        public NodeCollection GetChildNodes(NodeType nodeType, bool isDeep)
        {
            List<Node> found = new List<Node>();
            foreach (Node child in children)
            {
                if (nodeType == NodeType.Any || child.NodeType == nodeType)
                {
                    found.Add(child);
                }
                if (isDeep && child.IsComposite)
                {
                    found.AddRange(((CompositeNode)child).GetChildNodes(nodeType, true));
                }
            }
            return new NodeCollection(found);
        }

        public int IndexOf(Node child)
        {
            return children.IndexOf(child);
        }

        public Node AppendChild(Node newChild)
        {
            return InsertBefore(newChild, null);
        }

        /// <summary>
        /// Inserts newChild after refChild, or first when refChild is null.
        /// </summary>
        public Node InsertAfter(Node newChild, Node refChild)
        {
            newChild.Remove();
            return Insert(refChild == null ? 0 : IndexOf(refChild) + 1, newChild);
        }

        /// <summary>
        /// Inserts newChild before refChild, or last when refChild is null.
        /// </summary>
        public Node InsertBefore(Node newChild, Node refChild)
        {
            newChild.Remove();
            return Insert(refChild == null ? children.Count : IndexOf(refChild), newChild);
        }

        public void RemoveAllChildren()
        {
            foreach (Node child in children.ToArray())
            {
                child.Remove();
            }
        }

        public override Node Clone(bool isCloneChildren)
        {
            CompositeNode clone = (CompositeNode)base.Clone(isCloneChildren);
            clone.children = new List<Node>();
            if (isCloneChildren)
            {
                foreach (Node child in children)
                {
                    clone.AppendChild(child.Clone(true));
                }
            }
            return clone;
        }

        public IEnumerator<Node> GetEnumerator()
        {
            return ((IEnumerable<Node>)children.ToArray()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal override XElement ToXml()
        {
            XElement element = base.ToXml();
            foreach (Node child in children)
            {
                element.Add(child.ToXml());
            }
            return element;
        }

        internal override void ReadXml(XElement element)
        {
            foreach (XElement childElement in element.Elements())
            {
                Node child = Document.CreateNode(childElement.Name.LocalName, Document);
                AppendChild(child);
                child.ReadXml(childElement);
            }
        }

        private Node Insert(int index, Node newChild)
        {
            children.Insert(index, newChild);
            newChild.ParentNode = this;
            return newChild;
        }
    }

    /// <summary>
    /// A snapshot of nodes: later changes to the tree do not alter it.
    /// </summary>
    public class NodeCollection : IEnumerable<Node>
    {
        private readonly List<Node> nodes;

        internal NodeCollection(IEnumerable<Node> nodes)
        {
            this.nodes = new List<Node>(nodes);
        }

        public int Count { get { return nodes.Count; } }

        public Node this[int index] { get { return nodes[index]; } }

        public bool Contains(Node node)
        {
            return nodes.Contains(node);
        }

        public IEnumerator<Node> GetEnumerator()
        {
            return nodes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
