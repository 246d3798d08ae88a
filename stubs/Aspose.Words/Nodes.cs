// Stand-in for the document library (Aspose.Words), a paid package that is not used here.
// Written from how src/ calls it: the kinds of node a report document holds.
using System;
using System.Xml.Linq;

namespace Aspose.Words
{
    /// <summary>
    /// A section of the document; it holds the body.
    /// </summary>
    public class Section : CompositeNode
    {
        internal Section(Document doc) : base(doc)
        {
        }

        public override NodeType NodeType { get { return NodeType.Section; } }

        public Body Body { get { return (Body)GetChildNodes(NodeType.Body, false)[0]; } }
    }

    /// <summary>
    /// The main text of a section: paragraphs and tables.
    /// </summary>
    public class Body : CompositeNode
    {
        internal Body(Document doc) : base(doc)
        {
        }

        public override NodeType NodeType { get { return NodeType.Body; } }

        public Paragraph LastParagraph
        {
            get
            {
                NodeCollection paragraphs = GetChildNodes(NodeType.Paragraph, false);
                return paragraphs.Count == 0 ? null : (Paragraph)paragraphs[paragraphs.Count - 1];
            }
        }
    }

    /// <summary>
    /// A paragraph: runs, images and markers.
    /// </summary>
    public class Paragraph : CompositeNode
    {
        internal Paragraph(Document doc) : base(doc)
        {
        }

        public override NodeType NodeType { get { return NodeType.Paragraph; } }

        public bool IsListItem { get; internal set; }

        /// <summary>
        /// True for the last paragraph of its section.
        /// </summary>
        public bool IsEndOfSection
        {
            get { return ParentNode != null && ParentNode.NodeType == NodeType.Body && ParentNode.LastChild == this; }
        }

        internal override XElement ToXml()
        {
            XElement element = base.ToXml();
            if (IsListItem)
            {
                element.SetAttributeValue("list", true);
            }
            return element;
        }

        internal override void ReadXml(XElement element)
        {
            IsListItem = (bool?)element.Attribute("list") ?? false;
            base.ReadXml(element);
        }
    }

    /// <summary>
    /// A piece of text in one format.
    /// </summary>
    public class Run : Node
    {
        internal Run(Document doc, string text) : base(doc)
        {
            Text = text;
        }

        public override NodeType NodeType { get { return NodeType.Run; } }

        public string Text { get; internal set; }

        public bool Bold { get; internal set; }

        internal override XElement ToXml()
        {
            XElement element = base.ToXml();
            if (Bold)
            {
                element.SetAttributeValue("bold", true);
            }
            element.Value = Text;
            return element;
        }

        internal override void ReadXml(XElement element)
        {
            Text = element.Value;
            Bold = (bool?)element.Attribute("bold") ?? false;
        }
    }

    /// <summary>
    /// An inline image.
    /// </summary>
    public class Shape : Node
    {
        internal Shape(Document doc) : base(doc)
        {
        }

        public override NodeType NodeType { get { return NodeType.Shape; } }

        public byte[] ImageBytes { get; internal set; }

        internal override XElement ToXml()
        {
            XElement element = base.ToXml();
            element.SetAttributeValue("image", Convert.ToBase64String(ImageBytes));
            return element;
        }

        internal override void ReadXml(XElement element)
        {
            ImageBytes = Convert.FromBase64String((string)element.Attribute("image"));
        }
    }

    /// <summary>
    /// Base of the markers that carry a name (bookmarks) or an id (editable ranges).
    /// </summary>
    public abstract class MarkerNode : Node
    {
        private readonly string attribute;

        internal MarkerNode(Document doc, string attribute) : base(doc)
        {
            this.attribute = attribute;
        }

        internal string Key { get; set; }

        internal override XElement ToXml()
        {
            XElement element = base.ToXml();
            element.SetAttributeValue(attribute, Key);
            return element;
        }

        internal override void ReadXml(XElement element)
        {
            Key = (string)element.Attribute(attribute);
        }

        /// <summary>
        /// The marker of the given type and key in the same tree, or null.
        /// </summary>
        internal MarkerNode FindPartner(NodeType partnerType)
        {
            foreach (Node node in ((CompositeNode)Root).GetChildNodes(partnerType, true))
            {
                if (((MarkerNode)node).Key == Key)
                {
                    return (MarkerNode)node;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Where a bookmark starts.
    /// </summary>
    public class BookmarkStart : MarkerNode
    {
        internal BookmarkStart(Document doc, string name) : base(doc, "name")
        {
            Key = name;
        }

        public override NodeType NodeType { get { return NodeType.BookmarkStart; } }

        public string Name { get { return Key; } }
    }

    /// <summary>
    /// Where a bookmark ends.
    /// </summary>
    public class BookmarkEnd : MarkerNode
    {
        internal BookmarkEnd(Document doc, string name) : base(doc, "name")
        {
            Key = name;
        }

        public override NodeType NodeType { get { return NodeType.BookmarkEnd; } }

        public string Name { get { return Key; } }
    }

    /// <summary>
    /// Where a range that a reader may edit in a protected document starts.
    /// </summary>
    public class EditableRangeStart : MarkerNode
    {
        internal EditableRangeStart(Document doc) : base(doc, "id")
        {
        }

        public override NodeType NodeType { get { return NodeType.EditableRangeStart; } }

        public EditableRange EditableRange { get { return new EditableRange(this); } }
    }

    /// <summary>
    /// Where an editable range ends; it shares the id of its start.
    /// </summary>
    public class EditableRangeEnd : MarkerNode
    {
        internal EditableRangeEnd(Document doc) : base(doc, "id")
        {
        }

        public override NodeType NodeType { get { return NodeType.EditableRangeEnd; } }
    }

    /// <summary>
    /// An editable range, given by its two markers.
    /// </summary>
    public class EditableRange
    {
        private readonly EditableRangeStart start;

        internal EditableRange(EditableRangeStart start)
        {
            this.start = start;
        }

        /// <summary>
        /// Drops both markers and keeps what lies between them.
        /// </summary>
        public void Remove()
        {
            Node end = start.FindPartner(NodeType.EditableRangeEnd);
            if (end != null)
            {
                end.Remove();
            }
            start.Remove();
        }
    }
}

namespace Aspose.Words.Tables
{
    /// <summary>
    /// A table: rows of cells.
    /// </summary>
    public class Table : CompositeNode
    {
        internal Table(Document doc) : base(doc)
        {
        }

        public override NodeType NodeType { get { return NodeType.Table; } }
    }

    /// <summary>
    /// A row of a table.
    /// </summary>
    public class Row : CompositeNode
    {
        internal Row(Document doc) : base(doc)
        {
        }

        public override NodeType NodeType { get { return NodeType.Row; } }
    }

    /// <summary>
    /// A cell of a table row: paragraphs.
    /// </summary>
    public class Cell : CompositeNode
    {
        internal Cell(Document doc) : base(doc)
        {
        }

        public override NodeType NodeType { get { return NodeType.Cell; } }
    }
}
