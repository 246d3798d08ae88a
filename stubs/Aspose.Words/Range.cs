// Stand-in for the document library (Aspose.Words), a paid package that is not used here.
// Written from how src/ calls it: ranges, their bookmarks and text replacement.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Aspose.Words
{
    /// <summary>
    /// The part of the document that a node and its subtree cover.
    /// </summary>
    public class Range
    {
        private readonly Node node;

        internal Range(Node node)
        {
            this.node = node;
        }

        public BookmarkCollection Bookmarks { get { return new BookmarkCollection(node); } }

        /// <summary>
        /// Replaces each match inside the text of each run of the range with the replacement, as it stands.
        /// </summary>
        /// <returns>How many matches were replaced.</returns>
        public int Replace(Regex pattern, string replacement)
        {
            int count = 0;
            List<Node> runs = node.IsComposite ? new List<Node>(((CompositeNode)node).GetChildNodes(NodeType.Run, true)) : new List<Node> { node };
            foreach (Node runNode in runs)
            {
                Run run = runNode as Run;
                if (run != null)
                {
                    count += pattern.Matches(run.Text).Count;
                    run.Text = pattern.Replace(run.Text, match => replacement);
                }
            }
            return count;
        }

        public int Replace(string oldValue, string newValue, bool isMatchCase, bool isMatchWholeWord)
        {
            string pattern = Regex.Escape(oldValue);
            if (isMatchWholeWord)
            {
                pattern = @"(?<!\w)" + pattern + @"(?!\w)";
            }
            return Replace(new Regex(pattern, isMatchCase ? RegexOptions.None : RegexOptions.IgnoreCase), newValue);
        }
    }

    /// <summary>
    /// The bookmarks of a range, by name.
    /// </summary>
    public class BookmarkCollection
    {
        private readonly Node node;

        internal BookmarkCollection(Node node)
        {
            this.node = node;
        }

        /// <summary>
        /// The bookmark whose start marker lies in the range, or null.
        /// </summary>
        public Bookmark this[string name]
        {
            get
            {
                List<Node> nodes = node.IsComposite ? new List<Node>(((CompositeNode)node).GetChildNodes(NodeType.BookmarkStart, true)) : new List<Node> { node };
                foreach (Node start in nodes)
                {
                    if (start is BookmarkStart && ((BookmarkStart)start).Name == name)
                    {
                        return new Bookmark((BookmarkStart)start);
                    }
                }
                return null;
            }
        }
    }

    /// <summary>
    /// A bookmark: what lies between its start and end markers.
    /// </summary>
    public class Bookmark
    {
        internal Bookmark(BookmarkStart start)
        {
            BookmarkStart = start;
        }

        public string Name { get { return BookmarkStart.Name; } }

        public BookmarkStart BookmarkStart { get; private set; }

        public BookmarkEnd BookmarkEnd { get { return (BookmarkEnd)BookmarkStart.FindPartner(NodeType.BookmarkEnd); } }

        /// <summary>
        /// The run text between the markers, with "\r" where a paragraph ends between them.
        /// Setting it replaces all that lies between them with one run of the new text.
        /// </summary>
        public string Text
        {
            get
            {
                StringBuilder text = new StringBuilder();
                foreach (Node node in Between())
                {
                    if (node.NodeType == NodeType.Paragraph)
                    {
                        text.Append('\r');
                    }
                    else if (node.NodeType == NodeType.Run)
                    {
                        text.Append(((Run)node).Text);
                    }
                }
                return text.ToString();
            }
            set
            {
                BookmarkEnd end = BookmarkEnd;
                HashSet<Node> endAncestors = new HashSet<Node>();
                for (Node ancestor = end.ParentNode; ancestor != null; ancestor = ancestor.ParentNode)
                {
                    endAncestors.Add(ancestor);
                }
                foreach (Node node in Between())
                {
                    if (!endAncestors.Contains(node))
                    {
                        node.Remove();
                    }
                }
                CompositeNode startParagraph = BookmarkStart.ParentNode;
                CompositeNode endParagraph = end.ParentNode;
                if (endParagraph != startParagraph)
                {
                    foreach (Node node in endParagraph)
                    {
                        startParagraph.AppendChild(node);
                    }
                    endParagraph.Remove();
                }
                startParagraph.InsertAfter(new Run(BookmarkStart.Document, value), BookmarkStart);
            }
        }

        /// <summary>
        /// Drops both markers and keeps the content.
        /// </summary>
        public void Remove()
        {
            BookmarkEnd end = BookmarkEnd;
            if (end != null)
            {
                end.Remove();
            }
            BookmarkStart.Remove();
        }

        /// <summary>
        /// The nodes after the start marker and before the end marker, in document order.
        /// </summary>
        private List<Node> Between()
        {
            List<Node> nodes = new List<Node>();
            Node end = BookmarkEnd;
            Node root = BookmarkStart.Root;
            for (Node node = BookmarkStart.NextPreOrder(root); node != null && node != end; node = node.NextPreOrder(root))
            {
                nodes.Add(node);
            }
            return nodes;
        }
    }
}
