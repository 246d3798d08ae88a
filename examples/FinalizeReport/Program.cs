/*
 * Builds a one-report DataSetContainer from a document file and a map file, hands it to
 * AsposeFinalizer and calls FinalizeReport. It then calls InitMap, Finalization and
 * WriteUserInputsToDocumentMap itself on a Document read from the same file, and prints the result
 * as RTF with the serialized DocumentMap. The addendum order is set first on the shared
 * configuration instance, so every later getInstance caller sees it.
 */
using System;
using System.IO;
using Aspose.Words;
using obdaLor;
using Velneto.RISr2.Configuration;
using Velneto.RISr2.Datastore;

namespace FinalizeReport
{
    /// <summary>
    /// Finalizes a report document against its map: calls FinalizeReport as a caller does, then
    /// runs the steps that stand behind its licence check.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exactly two arguments are needed; anything else prints the usage and exits with code
            // 2, while a full run exits with 0.
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: FinalizeReport <document file> <map file>");
                return 2;
            }

            ((SystemConfiguration)GUIConfiguration.getInstance()).SubsequentAddendumOrder = "LatestLast";

            // One REPORT row with key 1 and version 1 carries the document bytes and the map text;
            // columns not set here, such as FINALIZATION_STATE, stay DBNull.
            ReportDetail reportDetail = new ReportDetail();
            ReportDetail.REPORTRow report = (ReportDetail.REPORTRow)reportDetail.REPORT.NewRow();
            report.REPORT_KEY = 1;
            report.VERSION = 1;
            report.FORMAT = "XML.1";
            report.DOCUMENT = File.ReadAllBytes(args[0]);
            report.MAP = File.ReadAllText(args[1]);
            reportDetail.REPORT.Rows.Add(report);
            PPSDetail ppsDetail = new PPSDetail();
            // The PPS table has no columns, so this adds a single row that holds no values.
            ppsDetail.PPS.Rows.Add();
            DataSetContainer container = new DataSetContainer { reportDetail = reportDetail, ppsDetail = ppsDetail };

            AsposeFinalizer finalizer = new AsposeFinalizer(container);
            try
            {
                finalizer.FinalizeReport();
            }
            catch (Exception e)
            {
                // Any exception is only printed, to standard output, so the steps below still run.
                Console.WriteLine("FinalizeReport: " + e.Message);
            }

            // The steps FinalizeReport takes once the licence is loaded.
            Document document = new Document(args[0]);
            finalizer.InitMap();
            finalizer.Finalization(document, finalizer.DocumentMap);
            finalizer.WriteUserInputsToDocumentMap(false, finalizer.DocumentMap, document);
            Console.WriteLine("Finalized document (RTF):");
            Console.WriteLine(finalizer.GetDocumentAsRTF(document));
            Console.WriteLine("Document map:");
            Console.WriteLine(finalizer.DocumentMap.Serialize());
            return 0;
        }
    }
}
