/*
 * Checks AsposeProxy by opening small documents built from XML bodies with Docs, changing them
 * through the proxy, saving with SaveAsDoc and reading the result back as an Aspose Document to
 * inspect text, protection, bookmarks, shapes and tables. Opened and Saved wrap the open and save
 * round trip. The bookmark-image and insert tests instead hand a Document straight to the proxy
 * method and inspect it in place. Each test builds its own proxy, so no state carries between
 * tests.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Aspose.Words;
using Xunit;

namespace obdaLor.Tests
{
    public class AsposeProxyTests
    {
        /// <summary>
        /// One paragraph with one run, so Docs.Text of the opened document is exactly "Hello".
        /// </summary>
        private const string Hello = "<Paragraph><Run>Hello</Run></Paragraph>";

        /// <summary>
        /// The proxy's document, saved with SaveAsDoc and read back.
        /// </summary>
        private static Document Saved(AsposeProxy proxy)
        {
            MemoryStream stream = new MemoryStream();
            proxy.SaveAsDoc(stream);
            // Writing advanced the position to the end, so the stream is rewound before Document
            // reads it.
            stream.Position = 0;
            return new Document(stream);
        }

        /// <summary>
        /// Docs.Bytes wraps the body in Document, Section and Body elements before the proxy loads
        /// the bytes.
        /// </summary>
        private static AsposeProxy Opened(string body)
        {
            AsposeProxy proxy = new AsposeProxy();
            proxy.Open(Docs.Bytes(body));
            return proxy;
        }

        [Fact]
        public void LoadLicenseIsRefused()
        {
            Assert.False(AsposeProxy.LoadLicense());
        }

        [Fact]
        public void OpenAndSaveKeepTheText()
        {
            AsposeProxy proxy = Opened(Hello);
            Assert.Equal("Hello", Docs.Text(Saved(proxy)));

            // Saves to a temporary file, clears the document with OpenNew (expected text ""), then
            // reopens the file to show the path-based save and open keep the text.
            string path = Path.GetTempFileName();
            proxy.SaveAsDoc(path);
            proxy.OpenNew();
            Assert.Equal("", Docs.Text(Saved(proxy)));
            proxy.Open(path);
            Assert.Equal("Hello", Docs.Text(Saved(proxy)));
        }

        [Fact]
        public void SaveAsPDFShowsTheText()
        {
            AsposeProxy proxy = Opened(Hello);
            MemoryStream stream = new MemoryStream();
            string path = Path.GetTempFileName();

            proxy.SaveAsPDF(stream);
            proxy.SaveAsPDF(path);

            // Both the stream and the file are read as text, and each must start with the PDF
            // header and hold the "(Hello) Tj" text-show operator.
            foreach (string pdf in new[] { Encoding.ASCII.GetString(stream.ToArray()), File.ReadAllText(path) })
            {
                Assert.StartsWith("%PDF", pdf);
                Assert.Contains("(Hello) Tj", pdf);
            }
        }

        [Fact]
        public void ProtectMakesTheDocumentReadOnlyUntilUnprotect()
        {
            AsposeProxy proxy = Opened(Hello);

            // Each check reads a fresh saved copy, so it sees the protection state at that moment.
            proxy.Protect();
            Assert.Equal(ProtectionType.ReadOnly, Saved(proxy).ProtectionType);
            proxy.Unprotect();
            Assert.Equal(ProtectionType.NoProtection, Saved(proxy).ProtectionType);
        }

        [Fact]
        public void SetBookmarkTextReplacesAllOfTheOldText()
        {
            // Bookmark B starts partway through the first paragraph and ends partway through the
            // second, so replacing its text must remove "old one" and "old two" and join "head "
            // with " tail".
            AsposeProxy proxy = Opened("<Paragraph><Run>head </Run><BookmarkStart name=\"B\"/><Run>old one</Run></Paragraph>" +
                "<Paragraph><Run>old two</Run><BookmarkEnd name=\"B\"/><Run> tail</Run></Paragraph>");

            proxy.SetBookmarkText("new", "B");

            Document saved = Saved(proxy);
            Assert.Equal("new", saved.Range.Bookmarks["B"].Text);
            Assert.Equal("head new tail", Docs.Text(saved));
        }

        [Fact]
        public void SetBookmarkImagePutsTheImageInPlaceOfTheText()
        {
            Document document = Docs.Load("<Paragraph><BookmarkStart name=\"B\"/><Run>[image]</Run><BookmarkEnd name=\"B\"/></Paragraph>");
            byte[] image = { 1, 2, 3 };

            // The document is passed in directly, so the new proxy's own document plays no part.
            new AsposeProxy().SetBookmarkImage(image, "B", document);

            Shape shape = (Shape)Assert.Single(document.GetChildNodes(NodeType.Shape, true));
            Assert.Equal(image, shape.ImageBytes);
            // The shape must sit right after the bookmark start, and the bookmark text is empty,
            // so the "[image]" run is gone.
            Assert.Same(document.Range.Bookmarks["B"].BookmarkStart, shape.PreviousSibling);
            Assert.Equal("", document.Range.Bookmarks["B"].Text);
        }

        [Fact]
        public void ReplaceHonoursMatchCaseAndWholeWord()
        {
            AsposeProxy proxy = Opened("<Paragraph><Run>Cat cat category</Run></Paragraph>");

            // Case-sensitive whole-word: only the lone "cat" matches, giving "Cat dog category"
            // and a count of 1.
            Assert.Equal(1, proxy.Replace("cat", "dog", true, true));
            // Ignoring case and word bounds, "Cat" and the "cat" inside "category" match, giving 2
            // and "bird dog birdegory".
            Assert.Equal(2, proxy.Replace("CAT", "bird", false, false));
            Assert.Equal("bird dog birdegory", Docs.Text(Saved(proxy)));
        }

        [Fact]
        public void AppendTableWritesABoldHeaderAndOneRowADataRow()
        {
            DataTable data = new DataTable();
            data.Columns.Add("NAME", typeof(string));
            data.Columns.Add("DATA", typeof(byte[]));
            data.Rows.Add("x", new byte[] { 1 });
            AsposeProxy proxy = Opened(Hello);

            // The pairs map column names to header text, and their order sets column order, so
            // DATA comes first though it was added second.
            proxy.AppendTable(data, new[] { new KeyValuePair<string, string>("DATA", "Data"), new KeyValuePair<string, string>("NAME", "Name") });

            Document saved = Saved(proxy);
            // The first body node is still the Hello paragraph, so the table comes after the
            // existing content.
            Assert.Equal("Hello", Docs.Text(saved.FirstSection.Body.FirstChild as CompositeNode));
            NodeCollection rows = ((CompositeNode)Assert.Single(saved.GetChildNodes(NodeType.Table, true))).ChildNodes;
            Assert.Equal(2, rows.Count);
            List<Run> header = ((CompositeNode)rows[0]).GetChildNodes(NodeType.Run, true).Cast<Run>().ToList();
            List<Run> values = ((CompositeNode)rows[1]).GetChildNodes(NodeType.Run, true).Cast<Run>().ToList();
            Assert.Equal(new[] { "Data", "Name" }, header.Select(run => run.Text));
            // The test expects the byte array cell to be written as the text "Byte[]".
            Assert.Equal(new[] { "Byte[]", "x" }, values.Select(run => run.Text));
            Assert.True(header.All(run => run.Bold) && values.All(run => !run.Bold));
        }

        [Fact]
        public void InsertDocumentAtBookmarkJoinsTheFirstAndLastParagraphs()
        {
            Document destination = Docs.Load("<Paragraph><Run>Before </Run><BookmarkStart name=\"B\"/><BookmarkEnd name=\"B\"/><Run>after</Run></Paragraph>");
            Document source = Docs.Load("<Paragraph><Run>one</Run></Paragraph><Paragraph><Run>two </Run></Paragraph>");

            new AsposeProxy().InsertDocumentAtBookmark("B", source, destination);

            // With a two-paragraph source, its first paragraph merges with the text before the
            // bookmark and its last with the text after.
            Assert.Equal(new[] { "Before one", "two after" }, destination.GetChildNodes(NodeType.Paragraph, true).Select(paragraph => Docs.Text((CompositeNode)paragraph)));

            Document single = Docs.Load("<Paragraph><Run>Before </Run><BookmarkStart name=\"B\"/><BookmarkEnd name=\"B\"/><Run>after</Run></Paragraph>");
            // A one-paragraph source merges with both sides at once, giving one paragraph "Before
            // oneafter" with no space, since "one" has none.
            new AsposeProxy().InsertDocumentAtBookmark("B", Docs.Load("<Paragraph><Run>one</Run></Paragraph>"), single);
            Assert.Equal("Before oneafter", Docs.Text(single));
        }
    }
}
