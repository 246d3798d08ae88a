/*
 * Exercises AsposeFinalizer with xUnit facts. Each fact builds a report container or a small
 * document tree with a field map, runs one finalizer method, and checks the bookmarks, map fields,
 * returned text or exception message. Field, Map and Container assemble the inputs.
 * RISDataStore.getInstance returns one static instance, so lookups and auto texts added in one
 * fact stay in the store for facts that run after it in the same process.
 */
using System;
using System.IO;
using Aspose.Words;
using r2Common.Fields;
using Velneto.RISr2.Configuration;
using Velneto.RISr2.Datastore;
using Velneto.RISr2.Datastore.WebReference;
using Velneto.RISr2.r2Common.Reporting;
using Xunit;

namespace obdaLor.Tests
{
    public class AsposeFinalizerTests
    {
        private static SystemConfiguration Config
        {
            get { return (SystemConfiguration)GUIConfiguration.getInstance(); }
        }

        /// <summary>
        /// Every field starts editable, so the finalization fact can see approved fields switch to
        /// not editable.
        /// </summary>
        private static T Field<T>(int id, string name, bool approved = false) where T : Field, new()
        {
            return new T { Id = id, Name = name, Approved = approved, Editable = true };
        }

        private static DocumentMap Map(params Field[] fields)
        {
            DocumentMap map = new DocumentMap();
            map.Fields.AddRange(fields);
            return map;
        }

        /// <summary>
        /// By default this gives report key 7, version 1, format XML.1, one PPS row, and a stored
        /// map holding only user input field 2, "Findings". No approver or finalization state is
        /// set.
        /// </summary>
        private static DataSetContainer Container(string format = "XML.1", int ppsRows = 1, decimal? approvedBy = null, decimal? state = null)
        {
            ReportDetail reportDetail = new ReportDetail();
            ReportDetail.REPORTRow report = (ReportDetail.REPORTRow)reportDetail.REPORT.NewRow();
            report.REPORT_KEY = 7;
            report.VERSION = 1;
            report.FORMAT = format;
            report.DOCUMENT = Docs.Bytes(Docs.Area(2, "[Findings]"));
            report.MAP = Map(Field<UserInputField>(2, "Findings")).Serialize();
            // An absent approver or state becomes DBNull. The "already finalized" cases and the
            // IsFINALIZATION_STATENull check rely on this.
            report["APPROVED_BY_RESOURCE_ID_KEY"] = (object)approvedBy ?? DBNull.Value;
            report["FINALIZATION_STATE"] = (object)state ?? DBNull.Value;
            reportDetail.REPORT.Rows.Add(report);
            PPSDetail ppsDetail = new PPSDetail();
            for (int i = 0; i < ppsRows; i++)
            {
                ppsDetail.PPS.Rows.Add();
            }
            return new DataSetContainer { reportDetail = reportDetail, ppsDetail = ppsDetail };
        }

        private static string FinalizeError(AsposeFinalizer finalizer)
        {
            // Assert.Throws matches only the exact Exception type, so each failure checked here
            // has to be thrown as a plain Exception.
            return Assert.Throws<Exception>(() => finalizer.FinalizeReport()).Message;
        }

        [Fact]
        public void FinalizeReportStopsAtTheLicenceCheck()
        {
            // The default container passes every report check, so the run stops at the licence
            // load.
            DataSetContainer container = Container();

            Assert.Equal("Failed to load aspose license", FinalizeError(new AsposeFinalizer(container)));
            // The finalization state is still null after the failure, so nothing was written to
            // the report row before it.
            Assert.True(container.reportDetail.REPORT[0].IsFINALIZATION_STATENull());
        }

        [Fact]
        public void FinalizeReportChecksTheReportFirst()
        {
            DataSetContainer empty = new DataSetContainer { reportDetail = new ReportDetail(), ppsDetail = new PPSDetail() };
            // Each container breaks one rule: no report row, RTF.1 format, no PPS rows, or an
            // approver set. An approver triggers the same message whether or not the
            // FINALIZED_REPORT state is also set.
            Assert.Equal("No report data exists", FinalizeError(new AsposeFinalizer(empty)));
            Assert.Equal("Report format is not finalizable (RTF.1)", FinalizeError(new AsposeFinalizer(Container(format: "RTF.1"))));
            Assert.Equal("No PPS data exists", FinalizeError(new AsposeFinalizer(Container(ppsRows: 0))));
            Assert.Equal("Report is already finalized", FinalizeError(new AsposeFinalizer(Container(approvedBy: 3))));
            Assert.Equal("Report is already finalized", FinalizeError(new AsposeFinalizer(Container(approvedBy: 3, state: (decimal)ReportFinalizationState.FINALIZED_REPORT))));

            // This report has no PPS rows and an approver, yet the run reaches the licence load.
            // So with the arguments true and false, neither the PPS check nor the approval check
            // raises.
            AsposeFinalizer unverified = new AsposeFinalizer(Container(ppsRows: 0, approvedBy: 3), true, false);
            Assert.Equal("Failed to load aspose license", FinalizeError(unverified));
        }

        [Fact]
        public void FinalizationRemovesEditorsAndMovesTheAddendumAfterTheApprovedText()
        {
            // With LatestLast, the new addendum is expected to land after the text already
            // approved.
            Config.SubsequentAddendumOrder = "LatestLast";
            Document document = Docs.Load(
                Docs.Area(1, "[Doe]") +
                "<Paragraph><EditableRangeStart id=\"1\"/><BookmarkStart name=\"START2\"/><Run>[Findings]</Run><BookmarkEnd name=\"START2\"/><EditableRangeEnd id=\"1\"/></Paragraph>" +
                Docs.Area(3, "[Kept]") + Docs.Area(4, "Next") + Docs.Area(5, "Earlier") + Docs.Area(6, "Late note") + Docs.Area(7, "Dr. Who"));
            DocumentMap map = Map(Field<DataField>(1, "Name"), Field<UserInputField>(2, "Findings"), Field<UserInputField>(3, "History", true),
                Field<JumpPointField>(4, "Jump"), Field<InternalField>(5, "Addendum-Approved"), Field<InternalField>(6, "Addendum"),
                Field<InternalField>(7, "Addendum-Signature"), Field<InternalField>(8, "Body"), Field<InternalField>(9, "Images"));

            new AsposeFinalizer(Container()).Finalization(document, map);

            // Both markers of the editable range around field 2 are gone after finalization.
            Assert.Equal(0, document.GetChildNodes(NodeType.EditableRangeStart, true).Count + document.GetChildNodes(NodeType.EditableRangeEnd, true).Count);
            // Square brackets are dropped from the texts of fields 1 and 2 but stay on "[Kept]",
            // which belongs to History, a field already approved before the run.
            Assert.Equal("Doe", document.Range.Bookmarks["START1"].Text);
            Assert.Equal("Findings", document.Range.Bookmarks["START2"].Text);
            Assert.Equal("[Kept]", document.Range.Bookmarks["START3"].Text);
            // The jump point's bookmark is removed, but its text "Next" remains in the document.
            Assert.Null(document.Range.Bookmarks["START4"]);
            Assert.Contains("Next", Docs.Text(document));
            // Indices 0, 1, 2, 5, 7 and 8 are Name, Findings, History, Addendum-Approved, Body and
            // Images. Jump, Addendum and Addendum-Signature are not part of this check.
            foreach (int index in new[] { 0, 1, 2, 5, 7, 8 })
            {
                Assert.True(map.Fields[index].Approved && !map.Fields[index].Editable, map.Fields[index].Name);
            }
            string approved = document.Range.Bookmarks["START5"].Text;
            Assert.True(approved.IndexOf("Earlier") >= 0 && approved.IndexOf("Earlier") < approved.IndexOf("Late note") && approved.IndexOf("Late note") < approved.IndexOf("Dr. Who"), approved);
            // The addendum and signature areas are each left holding a single space.
            Assert.Equal(" ", document.Range.Bookmarks["START6"].Text);
            Assert.Equal(" ", document.Range.Bookmarks["START7"].Text);

            // This document has no signature field, and the unsigned note is still expected to
            // move into the approved area.
            Document unsigned = Docs.Load(Docs.Area(5, "Earlier") + Docs.Area(6, "Unsigned note"));
            DocumentMap unsignedMap = Map(Field<InternalField>(5, "Addendum-Approved"), Field<InternalField>(6, "Addendum"));
            AsposeFinalizer finalizer = new AsposeFinalizer(Container());
            finalizer.Finalization(unsigned, unsignedMap);
            string unsignedApproved = unsigned.Range.Bookmarks["START5"].Text;
            Assert.Contains("Unsigned note", unsignedApproved);
            // A second run leaves the approved text exactly as it was, so finalizing again does
            // not append anything.
            finalizer.Finalization(unsigned, unsignedMap);
            Assert.Equal(unsignedApproved, unsigned.Range.Bookmarks["START5"].Text);
        }

        [Fact]
        public void FinalizationPutsTheTitleAndTheLatestAddendumFirst()
        {
            Config.SubsequentAddendumOrder = "LatestFirst";
            Config.AddendumApprovedTitle = "Approved title";
            Config.DocumentContentSystemValue = 7;
            AutoText autoTexts = new AutoText();
            // Two rows share the title name and differ only in their last value, 8 and 7. The fact
            // expects the text stored under key 11, the row with 7, which matches
            // DocumentContentSystemValue, and never the text stored under key 12.
            autoTexts.AUTO_TEXT.Rows.Add(12m, "Approved title", 8m);
            autoTexts.AUTO_TEXT.Rows.Add(11m, "Approved title", 7m);
            autoTexts.AUTO_TEXT_TYPE.Rows.Add(7m);
            RISDataStore.getInstance().addLookupTable(autoTexts);
            RISDataStore.getInstance().addAutoTextDetails(11, new AutoTextDetails { Doc = Docs.Bytes("<Paragraph><Run>Addendum approved:</Run></Paragraph>") });
            RISDataStore.getInstance().addAutoTextDetails(12, new AutoTextDetails { Doc = Docs.Bytes("<Paragraph><Run>Other type</Run></Paragraph>") });
            Document document = Docs.Load(Docs.Area(5, " ") + Docs.Area(6, "First addendum") + Docs.Area(7, "Sig"));
            DocumentMap map = Map(Field<InternalField>(5, "Addendum-Approved"), Field<InternalField>(6, "Addendum"), Field<InternalField>(7, "Addendum-Signature"));
            AsposeFinalizer finalizer = new AsposeFinalizer(Container());

            finalizer.Finalization(document, map);
            string approved = document.Range.Bookmarks["START5"].Text;
            Assert.True(approved.IndexOf("Addendum approved:") >= 0 && approved.IndexOf("Addendum approved:") < approved.IndexOf("First addendum") && approved.IndexOf("First addendum") < approved.IndexOf("Sig"), approved);
            Assert.DoesNotContain("Other type", approved);

            // A second addendum is typed into area 6. With LatestFirst, it must come after the
            // title and before the first addendum.
            document.Range.Bookmarks["START6"].Text = "Second addendum";
            finalizer.Finalization(document, map);
            approved = document.Range.Bookmarks["START5"].Text;
            Assert.True(approved.IndexOf("Addendum approved:") >= 0 && approved.IndexOf("Addendum approved:") < approved.IndexOf("Second addendum") && approved.IndexOf("Second addendum") < approved.IndexOf("First addendum"), approved);

            // A run with no new addendum adds neither text nor a repeated title.
            finalizer.Finalization(document, map);
            Assert.Equal(approved, document.Range.Bookmarks["START5"].Text);
        }

        [Fact]
        public void WriteUserInputsToDocumentMapWritesTheFieldTexts()
        {
            // Bookmark START1 spans two paragraphs. Its text reads "line one\rline two", because
            // the second paragraph node adds \r. The map is expected to hold \r\n there instead.
            Document document = Docs.Load(
                "<Paragraph><BookmarkStart name=\"START1\"/><Run>line one</Run></Paragraph><Paragraph><Run>line two</Run><BookmarkEnd name=\"START1\"/></Paragraph>" +
                Docs.Area(2, "Add") + Docs.Area(3, "Approved"));
            DocumentMap map = Map(Field<UserInputField>(1, "Findings"), Field<InternalField>(2, "Addendum"), Field<InternalField>(3, "Addendum-Approved"));
            AsposeFinalizer finalizer = new AsposeFinalizer(Container());

            // The method returns the same map instance it was given, filled in place.
            Assert.Same(map, finalizer.WriteUserInputsToDocumentMap(false, map, document));
            Assert.Equal(new[] { "line one\r\nline two", "Add", "Approved" }, map.Fields.ConvertAll(field => field.ReportText));

            // With the flag set to true, the field text is written as RTF instead of plain text.
            finalizer.WriteUserInputsToDocumentMap(true, map, document);
            Assert.StartsWith(@"{\rtf", map.Fields[0].ReportText);
            Assert.Contains("line two", map.Fields[0].ReportText);
        }

        [Fact]
        public void WriteUserInputsToDocumentMapKeepsUnchangedTextsAndClearsMissingFields()
        {
            Document document = Docs.Load(Docs.Area(1, "same"));
            // DisplayText already equals the document text, and the fact expects the earlier
            // ReportText to stay.
            UserInputField unchanged = new UserInputField { Id = 1, DisplayText = "same", ReportText = "kept" };
            // The document has no area for id 9, and the fact expects ReportText to be cleared to
            // an empty string.
            UserInputField missing = new UserInputField { Id = 9, ReportText = "stale" };

            new AsposeFinalizer(Container()).WriteUserInputsToDocumentMap(false, Map(unchanged, missing), document);

            Assert.Equal("kept", unchanged.ReportText);
            Assert.Equal("", missing.ReportText);
        }

        [Fact]
        public void GetDocumentAsRTFHoldsTheText()
        {
            string rtf = new AsposeFinalizer(Container()).GetDocumentAsRTF(Docs.Load(Docs.Area(1, "Hello report")));

            Assert.StartsWith(@"{\rtf", rtf);
            Assert.Contains("Hello report", rtf);
        }

        [Fact]
        public void InitMapReadsTheStoredMap()
        {
            AsposeFinalizer finalizer = new AsposeFinalizer(Container());

            finalizer.InitMap();

            // InitMap reads the MAP that Container serialized, so the single field keeps its type,
            // id and name.
            Field field = Assert.Single(finalizer.DocumentMap.Fields);
            Assert.IsType<UserInputField>(field);
            Assert.Equal(2, field.Id);
            Assert.Equal("Findings", field.Name);
        }

        [Fact]
        public void CleanTempFolderDeletesTheFolder()
        {
            // The folder and a file inside it are created first, so the fact shows the whole
            // folder is deleted even when it is not empty.
            string folder = Path.Combine(Path.GetTempPath(), "Carestream", "RIS", "Reporting", "FinalizeReport");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "left.doc"), "x");

            AsposeFinalizer.cleanTempFolder();

            Assert.False(Directory.Exists(folder));
        }
    }
}
