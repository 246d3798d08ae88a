// Stand-in for the document library (Aspose.Words), a paid package that is not used here.
// Written from how src/ calls it: a cursor inside a paragraph that writes into the document.
using System.Linq;
using Aspose.Words.Tables;

namespace Aspose.Words
{
    /// <summary>
    /// The font the builder writes runs in.
    /// </summary>
    public class Font
    {
        public bool Bold { get; set; }
    }

    /// <summary>
    /// The list formatting of the builder's paragraph.
    /// </summary>
    public class ListFormat
    {
        private readonly DocumentBuilder builder;

        internal ListFormat(DocumentBuilder builder)
        {
            this.builder = builder;
        }

        /// <summary>
        /// Takes the current paragraph out of its list.
        /// </summary>
        public void RemoveNumbers()
        {
            builder.CurrentParagraph.IsListItem = false;
        }
    }

    /// <summary>
    /// Writes into a document at a cursor: a paragraph and the node the cursor stands before
    /// (none at the end of the paragraph).
    /// </summary>
    public class DocumentBuilder
    {
        private readonly Document document;
        private Node cursorNode;
        private Table table;
        private Row row;

        public DocumentBuilder(Document doc)
        {
            document = doc;
            Font = new Font();
            ListFormat = new ListFormat(this);
            MoveToDocumentStart();
        }

        public Font Font { get; private set; }

        public ListFormat ListFormat { get; private set; }

        public Paragraph CurrentParagraph { get; private set; }

        public void MoveToDocumentStart()
        {
            CurrentParagraph = (Paragraph)document.GetChildNodes(NodeType.Paragraph, true).FirstOrDefault();
            cursorNode = CurrentParagraph == null ? null : CurrentParagraph.FirstChild;
        }

        public void MoveToDocumentEnd()
        {
            CurrentParagraph = document.LastSection.Body.LastParagraph;
            cursorNode = null;
        }

        /// <summary>
        /// Moves the cursor just after the bookmark's start marker.
        /// </summary>
        /// <returns>False when there is no such bookmark.</returns>
        public bool MoveToBookmark(string bookmarkName)
        {
            Bookmark bookmark = document.Range.Bookmarks[bookmarkName];
            if (bookmark == null)
            {
                return false;
            }
            CurrentParagraph = (Paragraph)bookmark.BookmarkStart.ParentNode;
            cursorNode = bookmark.BookmarkStart.NextSibling;
            return true;
        }

        /// <summary>
        /// Writes a run in the builder's font; a "\r" ends the paragraph there.
        /// </summary>
        public void Write(string text)
        {
            string[] parts = text.Split('\r');
            for (int i = 0; i < parts.Length; i++)
            {
                if (i > 0)
                {
                    Writeln();
                }
                if (parts[i].Length > 0)
                {
                    Insert(new Run(document, parts[i]) { Bold = Font.Bold });
                }
            }
        }

        /// <summary>
        /// Ends the paragraph at the cursor: what follows the cursor moves into a new paragraph
        /// after it, with the same list formatting, and the cursor goes to its start.
        /// </summary>
        public void Writeln()
        {
            Paragraph next = new Paragraph(document) { IsListItem = CurrentParagraph.IsListItem };
            CurrentParagraph.ParentNode.InsertAfter(next, CurrentParagraph);
            int from = cursorNode == null ? CurrentParagraph.children.Count : CurrentParagraph.IndexOf(cursorNode);
            foreach (Node node in CurrentParagraph.children.Skip(from).ToArray())
            {
                next.AppendChild(node);
            }
            CurrentParagraph = next;
            cursorNode = next.FirstChild;
        }

        public void StartBookmark(string bookmarkName)
        {
            Insert(new BookmarkStart(document, bookmarkName));
        }

        public void EndBookmark(string bookmarkName)
        {
            Insert(new BookmarkEnd(document, bookmarkName));
        }

        public void InsertImage(byte[] imageBytes)
        {
            Insert(new Shape(document) { ImageBytes = imageBytes });
        }

        /// <summary>
        /// Starts a table after the cursor's paragraph.
        /// </summary>
        public Table StartTable()
        {
            table = new Table(document);
            CurrentParagraph.ParentNode.InsertAfter(table, CurrentParagraph);
            return table;
        }

        /// <summary>
        /// Adds a cell to the current row (a new row where none is open) and moves the cursor into it.
        /// </summary>
        public void InsertCell()
        {
            if (row == null)
            {
                row = (Row)table.AppendChild(new Row(document));
            }
            Cell cell = (Cell)row.AppendChild(new Cell(document));
            CurrentParagraph = (Paragraph)cell.AppendChild(new Paragraph(document));
            cursorNode = null;
        }

        public void EndRow()
        {
            row = null;
        }

        /// <summary>
        /// Ends the table; the cursor goes to a new paragraph after it.
        /// </summary>
        public void EndTable()
        {
            CurrentParagraph = (Paragraph)table.ParentNode.InsertAfter(new Paragraph(document), table);
            cursorNode = null;
            table = null;
        }

        private void Insert(Node node)
        {
            CurrentParagraph.InsertBefore(node, cursorNode);
        }
    }
}

namespace Aspose.Words.Saving
{
    /// <summary>
    /// How a document is saved.
    /// </summary>
    public class SaveOptions
    {
        private SaveOptions(SaveFormat saveFormat)
        {
            SaveFormat = saveFormat;
        }

        public SaveFormat SaveFormat { get; private set; }

        /// <summary>
        /// In RTF, puts each paragraph on its own line.
        /// </summary>
        public bool PrettyFormat { get; set; }

        public static SaveOptions CreateSaveOptions(SaveFormat saveFormat)
        {
            return new SaveOptions(saveFormat);
        }
    }
}
