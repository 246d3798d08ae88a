using System.IO;
using System.Linq;
using System.Text;
using Aspose.Words;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace obdaLor.Tests
{
    /// <summary>
    /// Documents written in the document stand-in's own format, and their text.
    /// </summary>
    internal static class Docs
    {
        public static byte[] Bytes(string body)
        {
            return Encoding.UTF8.GetBytes("<Document><Section><Body>" + body + "</Body></Section></Document>");
        }

        public static Document Load(string body)
        {
            return new Document(new MemoryStream(Bytes(body)));
        }

        /// <summary>
        /// A paragraph holding the area of field id: its bookmark around one run of text.
        /// </summary>
        public static string Area(int id, string text)
        {
            return "<Paragraph><BookmarkStart name=\"START" + id + "\"/><Run>" + text + "</Run><BookmarkEnd name=\"START" + id + "\"/></Paragraph>";
        }

        public static string Text(CompositeNode node)
        {
            return string.Concat(node.GetChildNodes(NodeType.Run, true).Select(run => ((Run)run).Text));
        }
    }
}
