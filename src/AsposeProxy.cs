using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;

namespace obdaLor
{
    /// <summary>
    /// Class contains methods for working with documents by object Aspose.Words.Document.  
    /// </summary>
    public class AsposeProxy
    {
        /// <summary>
        /// Document. 
        /// </summary>
        private Aspose.Words.Document doc;
        /// <summary>
        /// Password of document. 
        /// </summary>
        private string pass = "PLACEHOLDER_PASSWORD";
        /// <summary>
        /// Flag of loaded license.
        /// </summary>
        private static bool licenseLoaded = false;
        /// <summary>
        /// Lock object for license loading.
        /// </summary>
        private static object LockLicense = new object();
        /// <summary>
        /// Default constructor. 
        /// </summary>
        public AsposeProxy()
        { 
        }
        /// <summary>
        /// Metod for loading Aspose License (only one time). If not license mode will be evaluation.   
        /// </summary>
        /// <returns></returns>
        public static bool LoadLicense()
        {
            // Any exception from license loading is swallowed, so callers get the current flag
            // value instead of an error.
            try
            {
                // Double-checked locking: the outer check avoids taking the lock once the license
                // is set, and the inner check stops two threads that both passed the outer check
                // from loading it twice.
                if (!licenseLoaded)
                {
                    lock (LockLicense)
                    {
                        if (!licenseLoaded)
                        {
                            Aspose.Words.License licenseWords = new Aspose.Words.License();
                            licenseWords.SetLicense("Aspose.Words.lic");

                            // Set only after SetLicense returns without throwing, so a failed load
                            // is retried on the next call.
                            licenseLoaded = true;
                        }
                    }
                }
                return licenseLoaded;
            }
            catch
            {
                return licenseLoaded;
            }

        }
        /// <summary>
        /// Create new document.
        /// </summary>
        public void OpenNew()
        {
            doc = new Aspose.Words.Document();
        }
        /// <summary>
        /// Open document.
        /// </summary>
        /// <param name="pathDoc">Path to file.</param>
        public void Open(string pathDoc)
        {
            doc = new Aspose.Words.Document(pathDoc);
        }
        /// <summary>
        /// Open document.
        /// </summary>
        /// <param name="btDoc">Binary data.</param>
        public void Open(byte[] btDoc)
        {
            // The document is read from a stream over the given bytes.
            Open(new MemoryStream(btDoc));
        }
        /// <summary>
        /// Open document. 
        /// </summary>
        /// <param name="strmDoc">File stream.</param>
        public void Open(Stream strmDoc)
        {
            doc = new Aspose.Words.Document(strmDoc);
        }
        /// <summary>
        /// Save document as MS Word (.doc). 
        /// </summary>
        /// <param name="strm">File stream.</param>
        public void SaveAsDoc(Stream strm)
        {
            doc.Save(strm, Aspose.Words.SaveFormat.Doc);
        }
        /// <summary>
        /// Save document as MS Word (.doc). 
        /// </summary>
        /// <param name="path">Path to file.</param>
        public void SaveAsDoc(string path)
        {
            doc.Save(path, Aspose.Words.SaveFormat.Doc);
        }
        /// <summary>
        /// Save document as Adobe pdf (.pdf).
        /// </summary>
        /// <param name="strm">File stream.</param>
        public void SaveAsPDF(Stream strm)
        {
            // Page colour is forced to white before PDF output, and the change stays on the
            // document for later saves.
            doc.PageColor = Color.White;
            doc.Save(strm, Aspose.Words.SaveFormat.Pdf);
        }
        /// <summary>
        /// Save document as Adobe pdf (.pdf). 
        /// </summary>
        /// <param name="path">Path to file.</param>
        public void SaveAsPDF(string path)
        {
            doc.PageColor = Color.White;
            doc.Save(path, Aspose.Words.SaveFormat.Pdf);
        }
        /// <summary>
        /// Set read only mode for document.  
        /// </summary>
        public void Protect()
        {
            doc.Protect(Aspose.Words.ProtectionType.ReadOnly, pass);

        }
        /// <summary>
        /// Turn off read only mode for document.
        /// </summary>
        public void Unprotect()
        {
            doc.Unprotect(pass);
        }
        /// <summary>
        /// Set text by bookmark.
        /// </summary>
        /// <param name="value">Text.</param>
        /// <param name="bookmark">Bookmark.</param>
        public void SetBookmarkText(string value, string bookmark)
        {
            // The bookmark's existing content is replaced by the text.
            doc.Range.Bookmarks[bookmark].Text = value;
        }
        /// <summary>
        /// Set image by bookmark.
        /// </summary>
        /// <param name="image">Bite array.</param>
        /// <param name="bookmark">Bookmark.</param>
        /// <param name="document">Aspose words document.</param>
        public void SetBookmarkImage(byte[] image, string bookmark, Aspose.Words.Document document)
        {
            // Clearing the bookmark text first makes the image replace the old content rather than
            // sit beside it.
            document.Range.Bookmarks[bookmark].Text = string.Empty;

            var builder = new Aspose.Words.DocumentBuilder(document);
            builder.MoveToBookmark(bookmark);
            builder.InsertImage(image);
        }
        /// <summary>
        /// Replace text.
        /// </summary>
        /// <param name="oldValue">Old text.</param>
        /// <param name="newValue">New text.</param>
        /// <param name="isMatchCase">Search case sensete.</param>
        /// <param name="isMatchWholeWord">Search only full words.</param>
        /// <returns>Count of replaced items.</returns>
        public int Replace(string oldValue, string newValue, bool isMatchCase, bool isMatchWholeWord)
        {
            return doc.Range.Replace(oldValue, newValue, isMatchCase, isMatchWholeWord);

        }
        /// <summary>
        /// Fill table by values from data table.
        /// </summary>
        /// <param name="dataTable">Data table.</param>
        /// <param name="columns">Array of columns for add. The key - data tabls column name, the value - column name of word table.</param>
        public void AppendTable(DataTable dataTable, KeyValuePair<string, string>[] columns)
        {
            var builder = new Aspose.Words.DocumentBuilder(doc);

            builder.MoveToDocumentEnd();

            Aspose.Words.Tables.Table table = builder.StartTable();

            // The current bold setting is kept so that only the header row is bold and the data
            // rows use the original font weight.
            bool bold = builder.Font.Bold;
            builder.Font.Bold = true;

            // One header cell per mapping entry, in array order; the data cells below follow the
            // same order, so the columns line up.
            foreach (KeyValuePair<string, string> column in columns)
            {
                builder.InsertCell();
                builder.Write(column.Value);
            }
            builder.EndRow();

            builder.Font.Bold = bold;

            foreach (DataRow row in dataTable.Rows)
            {
                foreach (KeyValuePair<string, string> column in columns)
                {
                    var value = row[column.Key];

                    builder.InsertCell();
                    // Binary columns are shown as the literal text "Byte[]" rather than their
                    // contents.
                    switch (value.GetType().Name)
                    {
                        case "Byte[]":
                            builder.Write("Byte[]");
                            break;
                        case "DateTime":
                            // DateTime uses the current culture's default format.
                            DateTime dt = (DateTime)value;
                            builder.Write(dt.ToString());
                            break;
                        default:
                            builder.Write(value.ToString());
                            break;
                    }
                }
                builder.EndRow();
            }

            builder.EndTable();

        }
        /// <summary>
        /// Insert document instead bookmark.
        /// </summary>
        /// <param name="bookmarkName">Name of Bookmark.</param>
        /// <param name="srcDoc">Source document.</param>
        /// <param name="dstDoc">Distonation document.</param>
        public void InsertDocumentAtBookmark(string bookmarkName,
                                   Aspose.Words.Document srcDoc,
                                   Aspose.Words.Document dstDoc)
        {
            var importer = new Aspose.Words.NodeImporter(
                sourceDocument: srcDoc,
                destinationDocument: dstDoc,
                importFormatMode: Aspose.Words.ImportFormatMode.KeepSourceFormatting);

            var builder = new Aspose.Words.DocumentBuilder(dstDoc);

            builder.MoveToBookmark(bookmarkName);

            // Splitting the paragraph at the bookmark leaves the text before it in the previous
            // paragraph and the text after it in the current one. Source content goes between the
            // two.
            builder.Writeln();

            // The new paragraph would inherit list numbering from the split; removing it stops an
            // extra list item appearing.
            if (builder.CurrentParagraph.IsListItem)
                builder.ListFormat.RemoveNumbers();

            // startNode is the node after which whole source blocks are inserted; it moves forward
            // after each insert.
            Aspose.Words.Node startNode = builder.CurrentParagraph.PreviousSibling;

            Aspose.Words.Paragraph startPara = null;

            if (startNode.NodeType == Aspose.Words.NodeType.Paragraph)
                startPara = (Aspose.Words.Paragraph)startNode;

            Aspose.Words.Paragraph endPara = builder.CurrentParagraph;
            Aspose.Words.CompositeNode parent = startNode.ParentNode;

            // Trailing empty nodes at the end of the source are removed so that no blank
            // paragraphs are added at the insertion point. The loop stops when the body runs
            // empty.
            if (srcDoc.LastSection.Body.LastChild != null)
            {
                while (!srcDoc.LastSection.Body.LastChild.HasChildNodes)
                {
                    srcDoc.LastSection.Body.LastParagraph.Remove();
                    if (srcDoc.LastSection.Body.LastChild == null) {
                        break;
                    }
                }
            }

            bool isMergeNeeded = true;

            foreach (Aspose.Words.Section srcSection in srcDoc.Sections)
            {
                foreach (Aspose.Words.CompositeNode srcNode in srcSection.Body)
                {
                    bool isHandled = false;

                    if (srcNode.NodeType.Equals(Aspose.Words.NodeType.Paragraph))
                    {
                        var tempNode = (Aspose.Words.Paragraph)srcNode;
                        // Empty end-of-section paragraphs are skipped so that section breaks in
                        // the source add no blank lines.
                        if (tempNode.IsEndOfSection && tempNode.HasChildNodes == false)
                            continue;
                    }

                    // Only the first source block is considered for merging. If it is a paragraph,
                    // its runs are added to the end of the paragraph before the bookmark instead
                    // of starting a new paragraph.
                    if (isMergeNeeded)
                    {
                        if (srcNode.NodeType == Aspose.Words.NodeType.Paragraph && startNode.NodeType != Aspose.Words.NodeType.Table)
                        {
                            Aspose.Words.Node insertAfterNode = null;
                            Aspose.Words.Paragraph insertAfterParagraph = null;

                            if (startNode.NodeType == Aspose.Words.NodeType.Paragraph)
                            {
                                insertAfterNode = ((Aspose.Words.Paragraph)startNode).LastChild;
                                insertAfterParagraph = (Aspose.Words.Paragraph)startNode;
                            }
                            else if (startNode.ParentNode.NodeType == Aspose.Words.NodeType.Paragraph)
                            {
                                insertAfterNode = startNode;
                                insertAfterParagraph = (Aspose.Words.Paragraph)startNode.ParentNode;
                            }

                            foreach (Aspose.Words.Node childNode in srcNode)
                            {
                                Aspose.Words.Node newNode = importer.ImportNode(childNode, true);

                                // Each imported child goes after the last one inserted, which
                                // keeps the source order.
                                insertAfterParagraph.InsertAfter(newNode, insertAfterNode);
                                insertAfterNode = newNode;
                            }

                            isHandled = true;
                        }

                        isMergeNeeded = false;
                    }

                    // The last source paragraph, unless it was the first one and already merged
                    // above, is merged into the start of the paragraph after the bookmark, so the
                    // text after the bookmark continues on the same line.
                    if (!isHandled && srcNode.NodeType == Aspose.Words.NodeType.Paragraph && srcNode == srcDoc.LastSection.Body.LastChild)
                    {
                        Aspose.Words.Node insertAfterNode = null;

                        foreach (Aspose.Words.Node childNode in srcNode)
                        {
                            Aspose.Words.Node newNode = importer.ImportNode(childNode, true);
                            // The first child goes before the existing content of endPara, and
                            // each later child goes after the previous one.
                            if (insertAfterNode == null)
                                endPara.InsertBefore(newNode, endPara.FirstChild);
                            else
                                endPara.InsertAfter(newNode, insertAfterNode);

                            insertAfterNode = newNode;
                        }

                        isHandled = true;
                    }

                    if (!isHandled)
                    {
                        // Every other block, such as a table or a middle paragraph, is imported
                        // whole and placed after the previously inserted block.
                        Aspose.Words.Node newNode = importer.ImportNode(srcNode, true);
                        parent.InsertAfter(newNode, startNode);
                        startNode = newNode;
                    }
                }
            }
        }
    }
}
