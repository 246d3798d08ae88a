// Stand-in for the document library (Aspose.Words), a paid package that is not used here.
// Written from how src/ calls it: the document, its file formats, importing and the licence.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml.Linq;
using Aspose.Words.Tables;

namespace Aspose.Words
{
    /// <summary>
    /// The formats a document can be saved in. Doc is the stand-in's own plain XML of the tree.
    /// </summary>
    public enum SaveFormat
    {
        /// <summary>
        /// Here Doc writes and reads this stub's own XML of the node tree, unlike Aspose.Words,
        /// where Doc is the binary Word 97-2003 format.
        /// </summary>
        Doc,
        Rtf,
        Pdf
    }

    /// <summary>
    /// How imported nodes take their formatting.
    /// </summary>
    public enum ImportFormatMode
    {
        /// <summary>
        /// This stub has only this mode, unlike Aspose.Words, which also offers
        /// UseDestinationStyles and KeepDifferentStyles.
        /// </summary>
        KeepSourceFormatting
    }

    /// <summary>
    /// The protection of a document.
    /// </summary>
    public enum ProtectionType
    {
        NoProtection,
        ReadOnly
    }

    /// <summary>
    /// The licence. This stand-in has none to give: every attempt to set one is refused.
    /// </summary>
    public class License
    {
        public void SetLicense(string licenseName)
        {
            // This stub refuses every name, unlike Aspose.Words, which loads the named licence
            // file or resource and throws only when it can't be found or isn't valid.
            throw new InvalidOperationException("The licence '" + licenseName + "' can't be set: the stand-in for the document library has no licence.");
        }
    }

    /// <summary>
    /// Copies nodes of one document so that they belong to another.
    /// </summary>
    public class NodeImporter
    {
        private readonly Document destination;

        /// <summary>
        /// The source document and the format mode are ignored here, so no styles or formatting are
        /// carried over, unlike Aspose.Words, which uses both when importing.
        /// </summary>
        public NodeImporter(Document sourceDocument, Document destinationDocument, ImportFormatMode importFormatMode)
        {
            destination = destinationDocument;
        }

        public Node ImportNode(Node srcNode, bool isImportChildren)
        {
            Node copy = srcNode.Clone(isImportChildren);
            copy.document = destination;
            if (copy.IsComposite)
            {
                foreach (Node node in ((CompositeNode)copy).GetChildNodes(NodeType.Any, true))
                {
                    node.document = destination;
                }
            }
            return copy;
        }
    }

    /// <summary>
    /// A document: sections, each with a body of paragraphs and tables.
    /// </summary>
    public class Document : CompositeNode
    {
        private string password;

        /// <summary>
        /// A new document: one section whose body holds one empty paragraph.
        /// </summary>
        public Document() : base(null)
        {
            Section section = (Section)AppendChild(new Section(this));
            section.AppendChild(new Body(this));
            section.Body.AppendChild(new Paragraph(this));
        }

        /// <summary>
        /// Reads a document saved in the Doc format from a file.
        /// </summary>
        public Document(string fileName) : base(null)
        {
            using (FileStream stream = File.OpenRead(fileName))
            {
                Load(stream);
            }
        }

        /// <summary>
        /// Reads a document saved in the Doc format from a stream.
        /// </summary>
        public Document(Stream stream) : base(null)
        {
            Load(stream);
        }

        public override NodeType NodeType { get { return NodeType.Document; } }

        public Color PageColor { get; set; }

        public ProtectionType ProtectionType { get; private set; }

        public NodeCollection Sections { get { return GetChildNodes(NodeType.Section, false); } }

        public Section FirstSection { get { return (Section)FirstChild; } }

        public Section LastSection { get { return (Section)LastChild; } }

        /// <summary>
        /// Imports the sections of srcDoc after the sections of this document.
        /// </summary>
        public void AppendDocument(Document srcDoc, ImportFormatMode importFormatMode)
        {
            NodeImporter importer = new NodeImporter(srcDoc, this, importFormatMode);
            foreach (Node section in srcDoc.Sections)
            {
                AppendChild(importer.ImportNode(section, true));
            }
        }

        public void Protect(ProtectionType type, string password)
        {
            ProtectionType = type;
            this.password = password;
        }

        /// <summary>
        /// Lifts the protection, only when the password is the one it was set with.
        /// </summary>
        public void Unprotect(string password)
        {
            if (password == this.password)
            {
                ProtectionType = ProtectionType.NoProtection;
                this.password = null;
            }
        }

        public void Save(string fileName)
        {
            // This stub always saves its own XML format, unlike Aspose.Words, which picks the
            // format from the file name's extension.
            Save(fileName, SaveFormat.Doc);
        }

        public void Save(string fileName, SaveFormat saveFormat)
        {
            using (FileStream stream = File.Create(fileName))
            {
                Save(stream, saveFormat);
            }
        }

        public void Save(Stream stream, SaveFormat saveFormat)
        {
            Save(stream, Saving.SaveOptions.CreateSaveOptions(saveFormat));
        }

        public void Save(Stream stream, Saving.SaveOptions saveOptions)
        {
            switch (saveOptions.SaveFormat)
            {
                case SaveFormat.Rtf:
                    WriteAscii(stream, ToRtf(saveOptions.PrettyFormat));
                    break;
                case SaveFormat.Pdf:
                    WriteAscii(stream, ToPdf());
                    break;
                default:
                    XElement root = ToXml();
                    if (ProtectionType != ProtectionType.NoProtection)
                    {
                        root.SetAttributeValue("protection", ProtectionType);
                        root.SetAttributeValue("password", password);
                    }
                    if (!PageColor.IsEmpty)
                    {
                        root.SetAttributeValue("pageColor", PageColor.ToArgb());
                    }
                    new XDocument(root).Save(stream);
                    break;
            }
        }

        /// <summary>
        /// Makes the node that an element of the Doc format names.
        /// </summary>
        internal static Node CreateNode(string elementName, Document doc)
        {
            switch (elementName)
            {
                case "Section": return new Section(doc);
                case "Body": return new Body(doc);
                case "Paragraph": return new Paragraph(doc);
                case "Run": return new Run(doc, string.Empty);
                case "Shape": return new Shape(doc);
                case "BookmarkStart": return new BookmarkStart(doc, null);
                case "BookmarkEnd": return new BookmarkEnd(doc, null);
                case "EditableRangeStart": return new EditableRangeStart(doc);
                case "EditableRangeEnd": return new EditableRangeEnd(doc);
                case "Table": return new Table(doc);
                case "Row": return new Row(doc);
                case "Cell": return new Cell(doc);
            }
            throw new InvalidDataException("Not a node of the document format: " + elementName);
        }

        private void Load(Stream stream)
        {
            XElement root = XElement.Load(stream, LoadOptions.PreserveWhitespace);
            // Any other content throws here, unlike Aspose.Words, which detects DOC, DOCX, RTF and
            // other formats when it loads.
            if (root.Name.LocalName != "Document")
            {
                throw new InvalidDataException("Not a document of the stand-in's format.");
            }
            ProtectionType = root.Attribute("protection") == null ? ProtectionType.NoProtection : Enum.Parse<ProtectionType>((string)root.Attribute("protection"));
            password = (string)root.Attribute("password");
            PageColor = root.Attribute("pageColor") == null ? Color.Empty : Color.FromArgb((int)root.Attribute("pageColor"));
            ReadXml(root);
        }

        /// <summary>
        /// RTF of the paragraphs' text, bold runs bold.
        /// </summary>
        private string ToRtf(bool prettyFormat)
        {
            // In this stub only paragraph text and bold reach the RTF, and images, bookmarks,
            // table structure and other formatting are dropped, unlike Aspose.Words, which writes
            // the whole document.
            StringBuilder rtf = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Times New Roman;}}");
            foreach (Node paragraph in GetChildNodes(NodeType.Paragraph, true))
            {
                if (prettyFormat)
                {
                    rtf.Append("\r\n");
                }
                foreach (Node node in ((Paragraph)paragraph).GetChildNodes(NodeType.Run, false))
                {
                    Run run = (Run)node;
                    rtf.Append(run.Bold ? @"{\b " : "{");
                    foreach (char c in run.Text)
                    {
                        if (c == '\\' || c == '{' || c == '}')
                        {
                            rtf.Append('\\').Append(c);
                        }
                        else if (c > 127)
                        {
                            rtf.Append(@"\u").Append((short)c).Append('?');
                        }
                        else
                        {
                            rtf.Append(c);
                        }
                    }
                    rtf.Append('}');
                }
                rtf.Append(@"\par");
            }
            return rtf.Append('}').ToString();
        }

        /// <summary>
        /// PDF whose pages show the paragraphs' text, in a standard font that needs no font file.
        /// </summary>
        private string ToPdf()
        {
            // This stub's PDF is plain Helvetica text, 50 lines of at most 90 characters to a
            // page, with characters outside printable ASCII shown as '?', unlike Aspose.Words,
            // which renders the laid-out document.
            const int linesPerPage = 50;
            const int lineLength = 90;
            List<string> lines = new List<string>();
            foreach (Node paragraph in GetChildNodes(NodeType.Paragraph, true))
            {
                StringBuilder text = new StringBuilder();
                foreach (Node run in ((Paragraph)paragraph).GetChildNodes(NodeType.Run, false))
                {
                    text.Append(((Run)run).Text);
                }
                string line = text.ToString();
                do
                {
                    lines.Add(line.Substring(0, Math.Min(lineLength, line.Length)));
                    line = line.Substring(Math.Min(lineLength, line.Length));
                }
                while (line.Length > 0);
            }

            int pageCount = Math.Max(1, (lines.Count + linesPerPage - 1) / linesPerPage);
            List<string> objects = new List<string>();
            StringBuilder kids = new StringBuilder();
            for (int page = 0; page < pageCount; page++)
            {
                kids.Append(4 + 2 * page).Append(" 0 R ");
            }
            objects.Add("<< /Type /Catalog /Pages 2 0 R >>");
            objects.Add("<< /Type /Pages /Kids [" + kids + "] /Count " + pageCount + " >>");
            objects.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>");
            for (int page = 0; page < pageCount; page++)
            {
                StringBuilder content = new StringBuilder("BT /F1 11 Tf 14 TL 50 792 Td\n");
                for (int i = page * linesPerPage; i < Math.Min(lines.Count, (page + 1) * linesPerPage); i++)
                {
                    content.Append('(');
                    foreach (char c in lines[i])
                    {
                        if (c == '\\' || c == '(' || c == ')')
                        {
                            content.Append('\\');
                        }
                        content.Append(c < 32 || c > 126 ? '?' : c);
                    }
                    content.Append(") Tj T*\n");
                }
                content.Append("ET");
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * page) + " 0 R >>");
                objects.Add("<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream");
            }

            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
            {
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            }
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return pdf.ToString();
        }

        private static void WriteAscii(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
