/*
 * Tests BookMarksMap.GetBookMarks, which reads serialized DocumentMap XML and returns "START" plus
 * the Id for each field whose name matches, in document order.
 */
using r2Common.Fields;
using Velneto.RISr2.r2Common.Reporting;
using Xunit;

namespace obdaLor.Tests
{
    public class BookMarksMapTests
    {
        [Fact]
        public void GetBookMarksNamesTheFieldsStartBookmarksInOrder()
        {
            DocumentMap map = new DocumentMap();
            map.Fields.Add(new UserInputField { Id = 2, Name = "Findings" });
            map.Fields.Add(new DataField { Id = 3, Name = "Other" });
            map.Fields.Add(new UserInputField { Id = 5, Name = "Findings" });

            // "Other" has a different name, so only Ids 2 and 5 give bookmarks.
            Assert.Equal(new[] { "START2", "START5" }, BookMarksMap.GetBookMarks(map.Serialize(), "Findings"));
        }

        [Fact]
        public void GetBookMarksMatchesNamesInAnyCaseAndSkipsFieldsWithoutId()
        {
            // The first field has no Id and is skipped though its name matches, and the third has
            // no Name.
            string map = "<DocumentMap><Fields><Field><Name>findings</Name></Field><Field><Id>4</Id><Name>FINDINGS</Name></Field><Field><Id>6</Id></Field></Fields></DocumentMap>";

            // "FINDINGS" matches "Findings", so the name match ignores case.
            Assert.Equal(new[] { "START4" }, BookMarksMap.GetBookMarks(map, "Findings"));
            Assert.Empty(BookMarksMap.GetBookMarks(map, "Impression"));
        }
    }
}
