using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Data;
using System.Threading;
using System.Collections;
using System.Collections.Generic;

using Aspose.Words;
using Aspose.Words.Tables;

using Velneto.RISr2.Configuration;
using Velneto.RISr2.Datastore;
using Velneto.RISr2.Datastore.WebReference;
using Velneto.RISr2.Lib.LogWriter;
using Velneto.RISr2.r2Common.Reporting;
using Velneto.RISr2.r2Common.Utils;
using Velneto.RISr2.Lib.Reporting;
using r2Common.Fields;

namespace obdaLor
{
    /// <summary>
    /// Creates a finalized document that can be stored or converted to another format
    /// </summary>
    public class AsposeFinalizer : IDocumentFinalizer, IDisposable
    {
        private DataSetContainer mDSC = null;
        private Document mDocument = null;
        private DocumentMap mDocumentMap = null;
        private bool mRemovePreliminary = true;
        private bool mRequirePreFinalizationVerification = true;
        private AsposeProxy asposeProxy = new AsposeProxy();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="aDSC"></param>
        /// <param name="removePreliminary"></param>
        /// <param name="requirePreFinalizationVerification"></param>
        public AsposeFinalizer(DataSetContainer aDSC, bool removePreliminary = true, bool requirePreFinalizationVerification = true)
        {
            mDSC = aDSC;
            mRemovePreliminary = removePreliminary;
            mRequirePreFinalizationVerification = requirePreFinalizationVerification;
        }

        public DocumentMap DocumentMap
        {
            get { return mDocumentMap; }
            set { mDocumentMap = value; }
        }

        /// <summary>
        /// Delete the temp folder and all of its content.
        /// </summary>
        public static void cleanTempFolder()
        {
            // This deletes every file in the folder, including temp files of finalizations running
            // at the same time on other threads.
            if (Directory.Exists(TempFolderPath))
                Directory.Delete(TempFolderPath, true);
        }

        /// <summary>
        /// Initialize the document map object from the map stored in the database.
        /// </summary>
        public void InitMap()
        {
            // This assumes the report row exists and holds a serialized map. FinalizeReport calls
            // it only after checking REPORT is not empty.
            mDocumentMap = DocumentMap.Deserialize(mDSC.reportDetail.REPORT[0].MAP);
        }

        public static bool useLogger = false;
        /// <summary>
        /// Writes out msg as information.
        /// </summary>
        /// <param name="msg"></param>
        private static void LogInfo(string msg)
        {
            if (useLogger)
            {
                return;
            }
            LogManager.Info(RisAppServerCategories.FinalizationManager, msg);
        }

        /// <summary>
        /// Writes out msg as debug information.
        /// </summary>
        /// <param name="msg"></param>
        private static void LogDebug(String msg)
        {
            if (useLogger)
            {
                return;
            }
            LogManager.Debug(RisAppServerCategories.FinalizationManager, msg);
        }

        /// <summary>
        /// Writes out msg as an error condition. Displayed if logging-level is at "Error" or higher.
        /// </summary>
        /// <param name="msg"></param>
        private static void LogError(string msg)
        {
            if (useLogger)
            {
                return;
            }
            LogManager.Error(RisAppServerCategories.FinalizationManager, msg);
        }


        /// <summary>
        /// Perform all steps necessary to finalize the stored .doc and its document map.
        /// 
        /// This will verify that the report has not been finalized yet before finalizing.
        /// </summary>
        public void FinalizeReport()
        {
            #region log
            LogInfo("FinalizedReport method entered. Thread ID: " + Thread.CurrentThread.ManagedThreadId.ToString());
            #endregion log

            //
            // Verify the report data was returned
            //
            if (mDSC == null ||
                mDSC.reportDetail == null ||
                mDSC.reportDetail.REPORT.Count == 0)
            {
                #region Log
                LogError(string.Format("Thread ID:{0}. No report data exists in FinalizeReport", Thread.CurrentThread.ManagedThreadId.ToString()));
                #endregion Log
                throw new Exception("No report data exists");
            }

            //
            // Verify the current report format is suitable for finalization
            //
            if (!mDSC.reportDetail.REPORT[0].FORMAT.Equals("XML.1"))
            {
                #region Log
                LogError(string.Format("Thread ID:{0}. Report format is not finalizable ({1})",Thread.CurrentThread.ManagedThreadId.ToString(),mDSC.reportDetail.REPORT[0].FORMAT));
                #endregion Log
                throw new Exception(string.Format("Report format is not finalizable ({0})", mDSC.reportDetail.REPORT[0].FORMAT));
            }

            // When verification is off, the PPS check and the already-finalized check are both
            // skipped. The report data and XML.1 format checks still always run.
            if (mRequirePreFinalizationVerification)
            {
                //
                // Verify the pps data was returned
                //
                if (mDSC.ppsDetail == null ||
                    mDSC.ppsDetail.PPS.Count == 0)
                {
                    #region Log
                    LogError(string.Format("Thread ID:{0}. No PPS data exists in FinalizeReport",Thread.CurrentThread.ManagedThreadId.ToString()));
                    #endregion Log
                    throw new Exception("No PPS data exists");
                }

                //
                // Check the approval status of the report
                // 
                if ((!mDSC.reportDetail.REPORT[0].IsAPPROVED_BY_RESOURCE_ID_KEYNull() && mDSC.reportDetail.REPORT[0].IsFINALIZATION_STATENull()) ||
                    (!mDSC.reportDetail.REPORT[0].IsFINALIZATION_STATENull() && mDSC.reportDetail.REPORT[0].FINALIZATION_STATE == (decimal)ReportFinalizationState.FINALIZED_REPORT))
                {
                    #region Log
                    LogError(string.Format("Thread ID:{0}. Report is already finalized in FinalizeReport", Thread.CurrentThread.ManagedThreadId.ToString()));
                    #endregion Log
                    throw new Exception("Report is already finalized");
                }
            }

            LogInfo(String.Format("Thread ID:{0}. Finalizing Report:{1}, {2}",Thread.CurrentThread.ManagedThreadId.ToString(), mDSC.reportDetail.REPORT[0].REPORT_KEY.ToString(), mDSC.reportDetail.REPORT[0].VERSION.ToString()));


            Exception loadLicenseException = null;
            try
            {
                // The licence exception is thrown outside the catch, so a failure to load the
                // licence is raised before any temp file is created.
                if (!AsposeProxy.LoadLicense())
                {
                    loadLicenseException = new Exception("Failed to load aspose license");
                    #region Log
                    LogError(string.Format("Thread ID:{0}. Failed to load aspose licence in FinalizeReport", Thread.CurrentThread.ManagedThreadId.ToString()));
                    #endregion Log
                }
            }
            catch (Exception e)
            {
                #region Log
                LogError(string.Format("Thread ID:{0}. Failed to load aspose licence in FinalizeReport. The following exception was thrown: {1}", Thread.CurrentThread.ManagedThreadId.ToString(), e));
                #endregion Log
                loadLicenseException = new Exception("Failed to load aspose license", e);
            }
            if (loadLicenseException != null)
            {
                throw loadLicenseException;
            }

            string fileName = string.Empty;

            try
            {
                //
                // Create document object for the unfinalized report
                // 
                string tmpPath = TempFolderPath;
                // The managed thread id plus the current UTC file time keeps concurrent
                // finalizations from sharing one temp file. Two calls on the same thread within
                // the same tick would still collide.
                string threadName = Thread.CurrentThread.ManagedThreadId.ToString() + DateTime.Now.ToFileTimeUtc().ToString();
                fileName = tmpPath + mDSC.reportDetail.REPORT[0].REPORT_KEY.ToString() + "_" + threadName + ".doc";
                File.WriteAllBytes(fileName, mDSC.reportDetail.REPORT[0].DOCUMENT);
                mDocument = new Document(fileName);

                //
                // Create the document map object for the specified report
                //
                if (mDocumentMap == null)
                {
                    InitMap();
                }

                //
                // Finalize the document with the existing map and put results back into document map
                //
                PerformFinalization();
                // The row is marked finalized in memory before the save and the map write-back. If
                // a later step throws, the DataSetContainer still carries the finalized state, so
                // the caller must not persist it on failure.
                SetReportFinalizationState(mDSC.reportDetail, ReportFinalizationState.FINALIZED_REPORT);
                mDocument.Save(fileName);

                //
                // Put the user input fields back into the document map
                //
                mDocumentMap = WriteUserInputsToDocumentMap(true, mDocumentMap, mDocument);
                //
                // Do we need the RTF version in the document map
                //
                if (((SystemConfiguration)GUIConfiguration.getInstance()).ReportingSaveRTFInDocumentMap)
                {
                    mDocumentMap.RTFComplete = GetDocumentAsRTF(mDocument);
                }

                // Save the report and the modified document map back to the datastore
                mDSC.reportDetail.REPORT[0].DOCUMENT = File.ReadAllBytes(fileName);

                mDSC.reportDetail.REPORT[0].MAP = mDocumentMap.Serialize();
            }
            catch (Exception e)
            {
                #region Log
                LogError(string.Format("Thread ID:{0}. Exception was thrown in FinalizeReport: {1}",Thread.CurrentThread.ManagedThreadId.ToString(), e));
                #endregion Log
                throw;
            }
            finally
            {
                //
                // delete doc file
                //
                try
                {
                    // Cleanup runs on success and on failure. When the failure happened before the
                    // name was set, fileName is empty and File.Exists returns false, so nothing is
                    // deleted.
                    if (File.Exists(fileName))
                    {
                        File.Delete(fileName);
                    }
                }
                catch (Exception ex)
                {
                    #region Log
                    LogError(string.Format("Thread ID:{0}. FinalizeReport failed to delete doc file. The following exception was thrown: {1}", Thread.CurrentThread.ManagedThreadId.ToString(), ex));
                    #endregion Log
                }
                #region Log
                LogInfo(string.Format("Thread ID:{0}. FinalizeReport exit",Thread.CurrentThread.ManagedThreadId.ToString()));
                #endregion Log
            }
        }



        /// <summary>
        /// Remove all editors, delimiters and jump points from the document, approve the fields and
        /// move the addendum (and its signature) into the approved addendum area.
        /// </summary>
        /// <param name="wDocument"></param>
        /// <param name="wDocumentMap"></param>
        public void Finalization(Document wDocument, DocumentMap wDocumentMap)
        {
            #region log
            LogInfo(string.Format("Thread ID:{0}. FinalizeReport start",Thread.CurrentThread.ManagedThreadId.ToString()));
            #endregion log

            //
            // Perform finalization tasks (Remove editor blocks, etc...)
            // 
            InternalField currFieldAddendumApproved = null;
            InternalField currFieldAddendum = null;
            InternalField currFieldAddendumSignature = null;

            // locate important fields within the document
            List<Field> retList = wDocumentMap.GetFieldsByName("Addendum-Approved", typeof(InternalField));
            if (retList.Count > 0)
            {
                currFieldAddendumApproved = (InternalField)retList[0];
            }

            retList = wDocumentMap.GetFieldsByName("Addendum", typeof(InternalField));
            if (retList.Count > 0)
            {
                currFieldAddendum = (InternalField)retList[0];
            }

            retList = wDocumentMap.GetFieldsByName("Addendum-Signature", typeof(InternalField));
            if (retList.Count > 0)
            {
                currFieldAddendumSignature = (InternalField)retList[0];
            }

            retList = wDocumentMap.GetFieldsByName("Body", typeof(InternalField));
            if (retList.Count > 0)
            {
                ((InternalField)retList[0]).Approved = true;
            }

            retList = wDocumentMap.GetFieldsByName("Images", typeof(InternalField));
            if (retList.Count > 0)
            {
                ((InternalField)retList[0]).Approved = true;
            }

            // remove all editors first
            RemoveAllEditors(wDocument);

            // now remove the initial and end tags ([, ]) from all approved areas, e.g. include the data, dump the delimiters
            foreach (Field field in wDocumentMap.Fields)
            {
                // Every field's area in the document is the bookmark named "START" followed by the
                // field Id. Fields whose bookmark is missing are skipped for delimiter removal but
                // are still approved.
                Bookmark bmStart = wDocument.Range.Bookmarks["START" + field.Id.ToString()];
                if (bmStart != null)
                {
                    // Delimiters are stripped from every non-internal field, except a
                    // UserInputField that is already approved.
                    if (!(field is InternalField) && 
                        (field.GetType() != typeof(UserInputField) || ((UserInputField)field).Approved == false))
                    {
                        RemoveDelimiters(bmStart, wDocument);
                    }
                }
                // Approval is set after the delimiter check above. Swapping the two steps would
                // make every user input look approved and keep its delimiters.
                if (field.GetType() == typeof(UserInputField))
                {
                    ((UserInputField)field).Approved = true;
                }
                if (field.GetType() == typeof(DataField))
                {
                    ((DataField)field).Approved = true;
                }
            }

            // remove all jumppoints
            foreach (Field field in wDocumentMap.Fields)
            {
                if (field.GetType() == typeof(JumpPointField))
                {
                    Bookmark bmStart = wDocument.Range.Bookmarks["START" + field.Id.ToString()];
                    if (bmStart != null)
                    {
                        // Only the bookmark itself is removed; the text inside the jump point area
                        // stays in the document.
                        bmStart.Remove();
                    }
                }
            }

            //
            // set the flag so it doesn't get processed in the drawSigs() method.
            // 
            if (currFieldAddendum != null)
            {
                currFieldAddendum.Approved = true;
                currFieldAddendum.Editable = false;
            }

            // FinalizeMap runs after every approval flag in this method has been set. The
            // addendum-approved area is handled afterwards, so its Approved flag is set after the
            // map is finalized.
            wDocumentMap.FinalizeMap();

            //
            // Handle the Addendums add-on (only if an addendum was specified)
            //
            if (currFieldAddendum != null && currFieldAddendumApproved != null)
            {
                currFieldAddendumApproved.Approved = true;
                Bookmark bmAddendumApproved = wDocument.Range.Bookmarks["START" + currFieldAddendumApproved.Id.ToString()];
                Bookmark bmAddendum = wDocument.Range.Bookmarks["START" + currFieldAddendum.Id.ToString()];
                Bookmark bmSignature = currFieldAddendumSignature == null ? null : wDocument.Range.Bookmarks["START" + currFieldAddendumSignature.Id.ToString()];

                if (bmAddendum != null && bmAddendumApproved != null && (bmSignature != null || currFieldAddendumSignature == null))
                {
                    // The inline path runs only while no "AddendumApprovedContentBookmark" exists,
                    // and only when the order is "LatestLast" or the approved area already has
                    // text. Each new addendum is then appended after the old ones. Every other
                    // case uses the title/content bookmark path, where the new addendum goes
                    // before the existing approved content.
                    if ((((SystemConfiguration)GUIConfiguration.getInstance()).SubsequentAddendumOrder.ToUpper() == "LatestLast".ToUpper() &&
                        wDocument.Range.Bookmarks["AddendumApprovedContentBookmark"] == null) ||
                        (!IsAddendumFirst(bmAddendumApproved) && wDocument.Range.Bookmarks["AddendumApprovedContentBookmark"] == null))
                    {
                        if (!IsAddendumFirst(bmAddendumApproved) && !string.IsNullOrWhiteSpace(bmAddendum.Text))
                        {
                            // A carriage return separates the new addendum from earlier approved
                            // text, but only when the area already has content and there is an
                            // addendum to move. The first addendum therefore starts without a
                            // blank line.
                            AppendTextToBookmark("\r", bmAddendumApproved, wDocument);
                        }

                        // A whitespace-only addendum counts as empty and is not moved, so the
                        // approved area is left unchanged.
                        if (!string.IsNullOrEmpty(bmAddendum.Text) && !string.IsNullOrEmpty(bmAddendum.Text.Trim()))
                        {
                            AppendBookmarkContentToBookmark(bmAddendum, bmAddendumApproved, wDocument);

                            if (currFieldAddendumSignature != null)
                            {
                                if (!string.IsNullOrEmpty(bmSignature.Text) && !string.IsNullOrEmpty(bmSignature.Text.Trim()))
                                {
                                    // The signature goes on its own paragraph, after the addendum
                                    // text, inside the same approved area.
                                    AppendTextToBookmark("\r", bmAddendumApproved, wDocument);
                                    AppendBookmarkContentToBookmark(bmSignature, bmAddendumApproved, wDocument);
                                    // The cleared source areas get a single space rather than
                                    // empty text. Every region this class clears is written the
                                    // same way.
                                    bmSignature.Text = " ";
                                }
                            }

                            // The addendum text is cleared only after it has been copied. Together
                            // with the Approved and Editable flags set earlier, this leaves the
                            // field empty for the next edit.
                            bmAddendum.Text = " ";
                        }
                    }
                    else
                    {
                        Document approvedAddendumDoc = null;

                        Bookmark bmAddendumApprovedTitle = null;
                        Bookmark bmAddendumApprovedContent = null;
                        bool fromScratch = wDocument.Range.Bookmarks["AddendumApprovedContentBookmark"] == null;
                        bool addendumMoved = false;

                        if (!fromScratch)
                        {
                            bmAddendumApprovedTitle = wDocument.Range.Bookmarks["AddendumApprovedTitleBookmark"];
                            bmAddendumApprovedContent = wDocument.Range.Bookmarks["AddendumApprovedContentBookmark"];

                            // The existing approved content is copied out before the title and
                            // content bookmarks are cleared below. It is re-appended after the new
                            // addendum at the end of this branch, which puts the latest addendum
                            // first.
                            ArrayList approvedOriginalContent = ExtractContent(bmAddendumApprovedContent.BookmarkStart, bmAddendumApprovedContent.BookmarkEnd, false);
                            approvedAddendumDoc = GenerateDocument(wDocument, approvedOriginalContent);
                        }                        

                        if (!string.IsNullOrEmpty(bmAddendum.Text) && !string.IsNullOrEmpty(bmAddendum.Text.Trim()))
                        {

                            if (fromScratch)
                            {
                                // Fresh bookmarks are created at the start of the approved
                                // addendum area: first a title bookmark, then a content bookmark.
                                // Each holds a single space so that it spans a non-empty range
                                // that later inserts can replace.
                                DocumentBuilder builder = new DocumentBuilder(wDocument);
                                
                                builder.MoveToBookmark("START" + currFieldAddendumApproved.Id);

                                builder.StartBookmark("AddendumApprovedTitleBookmark");
                                builder.Write(" ");
                                builder.EndBookmark("AddendumApprovedTitleBookmark");

                                builder.StartBookmark("AddendumApprovedContentBookmark");
                                builder.Write(" ");
                                builder.EndBookmark("AddendumApprovedContentBookmark");

                            }
                            else
                            {
                                bmAddendumApprovedTitle.Text = " ";
                                bmAddendumApprovedContent.Text = " ";
                            }

                            AutoText at = new AutoText();
                            RISDataStore.getInstance().getLookupTable(at, at.AUTO_TEXT_TYPE, at.AUTO_TEXT_TYPE.AUTO_TEXT_TYPE_KEYColumn,
                                ((SystemConfiguration)GUIConfiguration.getInstance()).DocumentContentSystemValue);

                            AutoText.AUTO_TEXTRow[] rows =
                                at.AUTO_TEXT.Select(at.AUTO_TEXT.NAMEColumn + " = '" + (((SystemConfiguration)GUIConfiguration.getInstance()).AddendumApprovedTitle ?? string.Empty).Replace("'", "''") + "'") as
                                AutoText.AUTO_TEXTRow[];
                            if (rows.Length > 0)
                            {
                                AutoTextDetails detailApprovedTitle = RISDataStore.getInstance().getAutoTextByAutoTextKeys(new decimal[] { rows[0].AUTO_TEXT_KEY })[0];


                                Document approvedTitle = new Document(new MemoryStream(detailApprovedTitle.Doc));
                                // The bookmark is looked up again because the builder calls or the
                                // clearing above may have replaced its nodes. The reference taken
                                // earlier would then point at a stale range.
                                bmAddendumApprovedTitle = wDocument.Range.Bookmarks["AddendumApprovedTitleBookmark"];
                                AppendDocumentToBookmark(approvedTitle, bmAddendumApprovedTitle, wDocument);
                            }
                            


                            // The bookmark is fetched again after the title insertion, which
                            // rebuilt part of the document.
                            bmAddendumApprovedContent = wDocument.Range.Bookmarks["AddendumApprovedContentBookmark"];
                            AppendBookmarkContentToBookmark(bmAddendum, bmAddendumApprovedContent, wDocument);

                            if (currFieldAddendumSignature != null)
                            {
                                if (!string.IsNullOrEmpty(bmSignature.Text) && !string.IsNullOrEmpty(bmSignature.Text.Trim()))
                                {
                                    AppendBookmarkContentToBookmark(bmSignature, bmAddendumApprovedContent, wDocument);
                                    bmSignature.Text = " ";
                                }
                            }

                            bmAddendum.Text = " ";
                            addendumMoved = true;
                        }

                        // This runs only when approved content existed before and was cleared for a
                        // new addendum, and only after the new addendum and signature were
                        // appended. Moving it earlier would reverse the order.
                        if (!fromScratch && addendumMoved)
                        {
                            AppendDocumentToBookmark(approvedAddendumDoc, bmAddendumApprovedContent, wDocument);
                        }
                    }
                }
            }
            #region log
            LogInfo(string.Format("Thread ID:{0}. FinalizeReport end", Thread.CurrentThread.ManagedThreadId.ToString()));
            #endregion log
        }


        /// <summary>
        /// Setup the finalized document for insertion back into the Risweb database
        /// </summary>
        private void PerformFinalization()
        {
            #region log
            LogInfo(string.Format("Thread ID:{0}. PerformFinalization entered",Thread.CurrentThread.ManagedThreadId.ToString()));
            #endregion log

            // If required, remove Preliminary-Only field that is always present
            if (mRemovePreliminary)
            {
                List<Field> retList = mDocumentMap.GetFieldByName("Preliminary-Report-Warning");
                if (retList.Count > 0)
                {
                    // All Preliminary-Report-Warning fields are blanked, not only the first one.
                    foreach (InternalField field in retList)
                    {
                        // The bookmark indexer is used with no null check, so a field in the map
                        // without a matching bookmark throws and aborts the whole finalization.
                        mDocument.Range.Bookmarks["START" + field.Id.ToString()].Text = " ";
                        field.Approved = true;
                    }
                }

                // The Report-Status field, if present, will always be cleared.
                // If the system config key has been set, display the actual name
                // of the approved status instead
                retList = mDocumentMap.GetFieldByName("Report-Status");
                // Report-Status fields are handled only when preliminary removal is on. Otherwise
                // they are left as they are.
                if (retList.Count > 0)
                {
                    if (((SystemConfiguration)GUIConfiguration.getInstance()).DisplayApprovedStatusForReportStatusInternalField)
                    {
                        // Get the current lookup for the Status 
                        Status statusLookup = new Status();
                        statusLookup = RISDataStore.getInstance().getLookupTable(statusLookup.DataSetName) as Status;
                        // Get the details of the Approved status 
                        Status.STATUSRow statusRow =
                            statusLookup.STATUS.FindBySTATUS_KEY((decimal)((SystemConfiguration)GUIConfiguration.getInstance()).ApprovedStatusKey);

                        // When the configured approved status key is not in the lookup, the
                        // Report-Status fields are left unchanged and stay unapproved.
                        if (statusRow != null)
                        {
                            foreach (InternalField field in retList)
                            {
                                mDocument.Range.Bookmarks["START" + field.Id.ToString()].Text = statusRow.NAME;
                                field.Approved = true;
                            }
                        }
                    }
                    else
                    {
                        foreach (InternalField field in retList)
                        {
                            mDocument.Range.Bookmarks["START" + field.Id.ToString()].Text = " ";
                            field.Approved = true;
                        }
                    }
                } // end if there is a Report-Status field in the document
            }
            // Finalization runs after the preliminary and status fields are set. Those fields then
            // reach FinalizeMap already approved.
            Finalization(mDocument, mDocumentMap);
            #region log
            LogInfo(string.Format("Thread ID:{0}. PerformFinalization exit",Thread.CurrentThread.ManagedThreadId.ToString()));
            #endregion log
        }

        /// <summary>
        /// Loop through the document map's user input fields, extract the text in the document using the document's
        /// bookmarks, and set document map field's ReportText equal to the extracted value.
        /// </summary>
        public DocumentMap WriteUserInputsToDocumentMap(bool aRTFFormat, DocumentMap wDocumentMap, Document wDocument)
        {
            #region log
            LogInfo(string.Format("Thread ID:{0}. WriteUserInputsToDocumentMap entered",Thread.CurrentThread.ManagedThreadId.ToString()));
            #endregion log

            foreach (UserInputField field in wDocumentMap.UserInputs)
            {
                WriteFieldTextToReportText(aRTFFormat, field, wDocument);
            }

            //
            // Addendum field saved in the map at finalization time, but needs to be reset for subsequent edits.
            //
            List<Field> retList = wDocumentMap.GetFieldsByName("Addendum", typeof(InternalField));
            // Only the first Addendum field is written back, so its text is available for the next
            // edit.
            if (retList.Count > 0)
            {
                WriteFieldTextToReportText(aRTFFormat, retList[0], wDocument);
            }

            //
            // Approved addendum field saved in the map at finalization time, but needs to be reset for subsequent edits.
            //
            retList = wDocumentMap.GetFieldsByName("Addendum-Approved", typeof(InternalField));
            if (retList.Count > 0)
            {
                WriteFieldTextToReportText(aRTFFormat, retList[0], wDocument);
            }

            #region log
            LogInfo(string.Format("Thread ID:{0}. WriteUserInputsToDocumentMap exit",Thread.CurrentThread.ManagedThreadId.ToString()));
            #endregion log
            // always returns the wDocumentMap
            return wDocumentMap;
        }
        public void Dispose()
        {
            // Dispose only drops the references; temp files are removed by the methods that create
            // them.
            mDocumentMap = null;
            mDocument = null;
        }

        /// <summary>
        /// Set the text of the specified field in the document.
        /// </summary>
        public void SetFieldValue(Field aField, string aValue)
        {
            mDocument.Range.Bookmarks["START" + aField.Id].Text = aValue;
        }

        public string GetDocumentAsRTF(Document aDocument)
        {
            #region log
            LogInfo(string.Format("Thread ID:{0}. GetDocumentAsRTF entered",Thread.CurrentThread.ManagedThreadId.ToString()));
            #endregion log
            //
            // Create RTF version of document
            // 
            string saveReportForEditAsRTFFormat = string.Empty;

            saveReportForEditAsRTFFormat = getString(aDocument, SaveFormat.Rtf);

            #region Log
            LogDebug(string.Format("Thread ID:{0}. GetDocumentAsRTF exit",Thread.CurrentThread.ManagedThreadId.ToString()));
            #endregion Log
            return saveReportForEditAsRTFFormat;
        }
        /// <summary>
        /// Remove all editors from the document.
        /// </summary>
        private void RemoveAllEditors(Document wDocument)
        {
            NodeCollection editableRangeStarts = wDocument.GetChildNodes(NodeType.EditableRangeStart, true);
            foreach (EditableRangeStart editableRangeStart in editableRangeStarts)
                editableRangeStart.EditableRange.Remove();
        }
            

        /// <summary>
        /// Set the finalization state of the loaded report.
        /// </summary>
        private void SetReportFinalizationState(ReportDetail ReportDS, ReportFinalizationState state)
        {
            //
            // Verify there is a report already loaded
            //
            if (ReportDS != null && ReportDS.REPORT.Count > 0)
            {
                ReportDS.REPORT[0].FINALIZATION_STATE = (decimal)state;
            }
        }


        /// <summary>
        /// Given the approved Addendum bookmark, return whether the start of the area is equal to the end, that is, no content.
        /// </summary>
        private bool IsAddendumFirst(Bookmark aAddendumApproved)
        {
            if (aAddendumApproved != null)
            {
                // Null, empty and whitespace-only text all count as an empty approved area. A null
                // bookmark throws instead of returning false.
                if (string.IsNullOrEmpty(aAddendumApproved.Text) ||string.IsNullOrEmpty(aAddendumApproved.Text.Trim()))
                    return true;
                else
                    return false;
            }
            else
                throw new Exception("AddendumApprovedRange argument is null");
        }

        /// <summary>
        /// Create a temp folder to store temp doc files
        /// </summary>
        /// <returns>Local path of temp file folder (path ends with a directory separator)</returns>
        private static string TempFolderPath
        {
            get
            {
                // Create a safe local folder and return it path.
                string path = Path.Combine(Path.GetTempPath(),
                    "Carestream", "RIS", "Reporting", "FinalizeReport");
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                // Callers append file names straight after the returned path, so it must end with
                // a directory separator.
                return path + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// Remove the delimiter characters from the text of the passed in bookmark and its child nodes
        /// </summary>
        /// <param name="bookmark"></param>
        /// <param name="document"></param>
        private void RemoveDelimiters(Bookmark bookmark, Document document)
        {
            LogInfo(string.Format("Thread ID:{0}. RemoveDelimiters entered", Thread.CurrentThread.ManagedThreadId.ToString()));
            Node followingNode;
            for (Node currentNode = bookmark.BookmarkStart;
                  currentNode != null && !currentNode.Equals(bookmark.BookmarkEnd);
                  currentNode = followingNode)
                {
                    // Save the following node now, while we know it's still in the document.  
                    // After we call Replace in the code below, the nodes may be removed and this will no longer be possible.
                    // So simply store the following node at the start of the loop.
                    // This will also ensure the "currentNode" variable doesn't go null, which will cause an exception within Aspose.
                    followingNode = currentNode.NextPreOrder(document);

                    if (currentNode.IsComposite)
                    {
                        // A composite that contains one of the bookmark markers is not replaced as
                        // a whole, since that would reach text outside the bookmark. It is
                        // descended into node by node instead.
                        if (!((CompositeNode)currentNode).GetChildNodes(NodeType.Any, true).Contains(bookmark.BookmarkEnd) &&
                            !((CompositeNode)currentNode).GetChildNodes(NodeType.Any, true).Contains(bookmark.BookmarkStart))
                        {
                            // A composite node that holds neither marker is replaced in one call
                            // over its whole range. Its children are then skipped by moving
                            // straight to its next sibling, so no text is processed twice.
                            followingNode = currentNode.NextSibling;
                            // Every "[" and "]" inside the node's range is removed, including
                            // brackets that are part of the user's text.
                            currentNode.Range.Replace(new Regex(@"[\[\]]"), "");
                        }
                    }
                    else
                    {
                        currentNode.Range.Replace(new Regex(@"[\[\]]"), "");
                    }
                }
            LogInfo(string.Format("Thread ID:{0}. RemoveDelimiters exit", Thread.CurrentThread.ManagedThreadId.ToString()));
        }

        /// <summary>
        /// Appends the passed in text to the passed in bookmark range.
        /// </summary>
        /// <param name="text">Text to append to the end of this range.</param>
        /// <param name="bookmark"></param>
        /// <param name="wDocument"></param>
        private void AppendTextToBookmark(String text, Bookmark bookmark, Document wDocument)
        {
            LogInfo(string.Format("Thread ID:{0}. AppendTextToBookmark entered", Thread.CurrentThread.ManagedThreadId.ToString()));
            string docFileName = string.Empty;

            try
            {
                //
                // Create a document and move the text to the destination bookmark
                //
                Document appendTextDoc = new Document();
                DocumentBuilder appendTextBuilder = new DocumentBuilder(appendTextDoc);
                appendTextBuilder.MoveToDocumentStart();
                appendTextBuilder.Write(text);

                //
                // Get the contents of the document from within the range and create a document 
                // containing all of the cloned tables, images, formatted text
                // 
                BookmarkStart startNode = bookmark.BookmarkStart;
                BookmarkEnd endNode = bookmark.BookmarkEnd;
                // The bookmark's current content is copied and the text is appended to the copy.
                // The bookmark is then cleared and refilled from the copy, so the text ends up
                // after the existing content.
                ArrayList bookmarkContent = ExtractContent(startNode, endNode, false);
                Document bookmarkDoc = GenerateDocument(wDocument, bookmarkContent);

                if (bookmark != null)
                {
                    //
                    // Insert the text document into the end of the bookmark document
                    //
                    bookmarkDoc.AppendDocument(appendTextDoc, ImportFormatMode.KeepSourceFormatting);

                    //
                    // Save the modified bookmark doc as the temp doc
                    //
                    string tmpPath = TempFolderPath;
                    string threadName = Thread.CurrentThread.ManagedThreadId.ToString() + DateTime.Now.ToFileTimeUtc().ToString();
                    docFileName = tmpPath + "temp_" + threadName + ".doc";
                    bookmarkDoc.Save(docFileName);

                    // clear the destination region by removing all of its children for our insert
                    bookmark.Text = " ";

                    //
                    // Insert final temp document at the insertion bookmark
                    //
                    InsertDocumentAtBookmark(bookmark.Name, wDocument, bookmarkDoc);
                }
            }
            catch (Exception e)
            {
                #region Log
                LogError(string.Format("Thread ID:{0}. AppendTextToBookmark exception was thrown: {1}", Thread.CurrentThread.ManagedThreadId.ToString(), e));
                #endregion Log
                throw;
            }
            finally
            {
                //
                // delete doc file
                //
                try
                {
                    if (File.Exists(docFileName))
                    {
                        File.Delete(docFileName);
                    }
                }
                catch (Exception ex)
                {
                    #region Log
                    LogError(string.Format("Thread ID:{0}. AppendTextToBookmark failed to delete doc temp file. The following exception was thrown: {1}", Thread.CurrentThread.ManagedThreadId.ToString(), ex));
                    #endregion Log
                }
                #region Log
                LogInfo(string.Format("Thread ID:{0}. AppendTextToBookmark exit", Thread.CurrentThread.ManagedThreadId.ToString()));
                #endregion Log
            }
        }

        /// <summary>
        /// Appends the content of the source bookmark to the destination bookmark.
        /// </summary>
        private void AppendBookmarkContentToBookmark(Bookmark srcBookmark, Bookmark dstBookmark, Document wDocument)
        {
            LogInfo(string.Format("Thread ID:{0}. AppendBookmarkContentToBookmark entered", Thread.CurrentThread.ManagedThreadId.ToString()));
            string docFileName = string.Empty;

            try
            {
                //
                // Get the contents of the source bookmark and create a single document of all
                // the contents
                // 
                BookmarkStart startNode = srcBookmark.BookmarkStart;
                BookmarkEnd endNode = srcBookmark.BookmarkEnd;
                ArrayList srcBookmarkContent = ExtractContent(startNode, endNode, false);
                Document srcBookmarkDoc = GenerateDocument(wDocument, srcBookmarkContent);

                //
                // Get the contents of the destination bookmark and create a single document of all
                // the contents
                // 
                startNode = dstBookmark.BookmarkStart;
                endNode = dstBookmark.BookmarkEnd;
                ArrayList dstBookmarkContent = ExtractContent(startNode, endNode, false);
                Document dstBookmarkDoc = GenerateDocument(wDocument, dstBookmarkContent);

                if (srcBookmarkDoc != null && dstBookmarkDoc != null)
                {
                    //
                    // Insert the two document together
                    //
                    dstBookmarkDoc.AppendDocument(srcBookmarkDoc, ImportFormatMode.KeepSourceFormatting);
                    
                    //
                    // Save the modified bookmark doc as the temp doc
                    //
                    string tmpPath = TempFolderPath;
                    string threadName = Thread.CurrentThread.ManagedThreadId.ToString() + DateTime.Now.ToFileTimeUtc().ToString();
                    docFileName = tmpPath + "temp_" + threadName + ".doc";
                    dstBookmarkDoc.Save(docFileName);

                    // clear the destination region by removing all of its children for our insert
                    dstBookmark.Text = " ";

                    //
                    // Insert final temp document at the insertion bookmark
                    //
                    InsertDocumentAtBookmark(dstBookmark.Name, wDocument, dstBookmarkDoc);
                }
            }
            catch (Exception e)
            {
                #region Log
                LogError(string.Format("Thread ID:{0}. AppendBookmarkContentToBookmark exception was thrown: {1}", Thread.CurrentThread.ManagedThreadId.ToString(), e));
                #endregion Log
                throw;
            }
            finally
            {
                //
                // delete doc file
                //
                try
                {
                    if (File.Exists(docFileName))
                    {
                        File.Delete(docFileName);
                    }
                }
                catch (Exception ex)
                {
                    #region Log
                    LogError(string.Format("Thread ID:{0}. AppendBookmarkContentToBookmark failed to delete doc temp file. The following exception was thrown: {1}", Thread.CurrentThread.ManagedThreadId.ToString(), ex));
                    #endregion Log
                }
                #region Log
                LogInfo(string.Format("Thread ID:{0}. AppendBookmarkContentToBookmark exit", Thread.CurrentThread.ManagedThreadId.ToString()));
                #endregion Log
            }
        }

        /// <summary>
        /// Appends the passed in document to the destination bookmark.
        /// </summary>
        private void AppendDocumentToBookmark(Document srcDocument, Bookmark dstBookmark, Document wDocument)
        {
            LogInfo(string.Format("Thread ID:{0}. AppendBookmarkContentToBookmark entered", Thread.CurrentThread.ManagedThreadId.ToString()));
            string docFileName = string.Empty;

            try
            {
                //
                // Get the contents of the destination bookmark and create a single document of all
                // the contents
                // 
                BookmarkStart startNode = dstBookmark.BookmarkStart;
                BookmarkEnd endNode = dstBookmark.BookmarkEnd;
                ArrayList dstBookmarkContent = ExtractContent(startNode, endNode, false);
                Document dstBookmarkDoc = GenerateDocument(wDocument, dstBookmarkContent);

                if (srcDocument != null && dstBookmarkDoc != null)
                {
                    //
                    // Insert the two document together
                    //
                    dstBookmarkDoc.AppendDocument(srcDocument, ImportFormatMode.KeepSourceFormatting);

                    //
                    // Save the modified bookmark doc as the temp doc
                    //
                    string tmpPath = TempFolderPath;
                    string threadName = Thread.CurrentThread.ManagedThreadId.ToString() + DateTime.Now.ToFileTimeUtc().ToString();
                    docFileName = tmpPath + "temp_" + threadName + ".doc";
                    dstBookmarkDoc.Save(docFileName);

                    // clear the destination region by removing all of its children for our insert
                    dstBookmark.Text = " ";

                    //
                    // Insert final temp document at the insertion bookmark
                    //
                    InsertDocumentAtBookmark(dstBookmark.Name, wDocument, dstBookmarkDoc);
                }
            }
            catch (Exception e)
            {
                #region Log
                LogError(string.Format("Thread ID:{0}. AppendBookmarkContentToBookmark exception was thrown: {1}", Thread.CurrentThread.ManagedThreadId.ToString(), e));
                #endregion Log
                throw;
            }
            finally
            {
                //
                // delete doc file
                //
                try
                {
                    if (File.Exists(docFileName))
                    {
                        File.Delete(docFileName);
                    }
                }
                catch (Exception ex)
                {
                    #region Log
                    LogError(string.Format("Thread ID:{0}. AppendBookmarkContentToBookmark failed to delete doc temp file. The following exception was thrown: {1}", Thread.CurrentThread.ManagedThreadId.ToString(), ex));
                    #endregion Log
                }
                #region Log
                LogInfo(string.Format("Thread ID:{0}. AppendBookmarkContentToBookmark exit", Thread.CurrentThread.ManagedThreadId.ToString()));
                #endregion Log
            }
        }

        
        /// <summary>
        /// Place the field text from the document into the document map for the specified field, including
        /// all whitespace characters (crlf).  This way if a subsequent edit event occurs, we will have text 
        /// to present to the user.
        /// </summary>
        private void WriteFieldTextToReportText(bool aRTFFormat, Field wField, Document wDocument)
        {
            #region log
            LogInfo(string.Format("Thread ID:{0}. WriteFieldTextToReportText entered", Thread.CurrentThread.ManagedThreadId.ToString()));
            #endregion log
            Bookmark bookmark = wDocument.Range.Bookmarks["START" + wField.Id.ToString()];
            Document bookmarkDoc = null;
            if (bookmark != null)
            {
                BookmarkStart startNode = bookmark.BookmarkStart;
                BookmarkEnd endNode = bookmark.BookmarkEnd;
                ArrayList bookmarkContent = ExtractContent(startNode, endNode, false);
                bookmarkDoc = GenerateDocument(wDocument, bookmarkContent);
            }

            if (bookmark != null && bookmark.Text != null)
            {
                // Document paragraph marks ("\r") and line breaks ("\v") are normalized to "\r\n"
                // before comparing with DisplayText. ReportText changes only when the text
                // differs. For example, "a\rb" compares as "a\r\nb".
                if (bookmark.Text.Replace("\r", "\r\n").Replace("\v", "\r\n") != wField.DisplayText)
                {
                    if (aRTFFormat)
                    {
                        // In RTF mode the stored value is the whole extracted area as RTF, not the
                        // plain text that was compared above.
                        wField.ReportText = getString(bookmarkDoc, SaveFormat.Rtf);
                    }
                    else
                    {
                        wField.ReportText = bookmark.Text.Replace("\r", "\r\n").Replace("\v", "\r\n");
                    }
                }
            }
            else
            {
                // A field whose bookmark is missing gets an empty ReportText, so an earlier value
                // is not kept.
                wField.ReportText = "";
            }

            #region log
            LogInfo(string.Format("Thread ID:{0}. WriteFieldTextToReportText exit", Thread.CurrentThread.ManagedThreadId.ToString()));
            #endregion log
        }

        private string getString(Document doc, SaveFormat format)
        {
            #region log
            LogInfo(string.Format("Thread ID:{0}. getString entered", Thread.CurrentThread.ManagedThreadId.ToString()));
            #endregion log

            string text = string.Empty;

            using (MemoryStream dstStream = new MemoryStream())
            {
                Aspose.Words.Saving.SaveOptions options = Aspose.Words.Saving.SaveOptions.CreateSaveOptions(format);
                // PrettyFormat changes only whitespace in the saved text, not the content.
                options.PrettyFormat = true;
                doc.Save(dstStream, options );
              // The stream is rewound after saving; otherwise the reader would start at the end
              // and return an empty string.
              dstStream.Position = 0;

                using (StreamReader sr = new StreamReader(dstStream))
                {
                    text = sr.ReadToEnd();
                    sr.Close();
                }
            }

            #region log
            LogInfo(string.Format("Thread ID:{0}. getString exit", Thread.CurrentThread.ManagedThreadId.ToString()));
            #endregion log

            return text;
        }
        /// <summary>
        /// Extracts content starting from specified StartNode to an end node.
        /// </summary>
        /// <param name="startNode">StartNode can be any node in the document body.</param>
        /// <param name="endNode">EndNode can be any node in the document body.</param>
        /// <param name="isInclusive">If true then endNode is included in extracted range.</param>
        /// <returns>All content from the range between start and end nodes.</returns>
        private ArrayList ExtractContent(Node startNode, Node endNode, bool isInclusive)
        {
            LogInfo(string.Format("Thread ID:{0}. ExtractContent entered", Thread.CurrentThread.ManagedThreadId.ToString()));
            VerifyParameterNodes(startNode, endNode);

            ArrayList nodes = new ArrayList();

            // First extract the content as a whole node.
            Node startMoved = startNode;
            Node endMoved = endNode;
            // The markers are usually inline nodes, such as a BookmarkStart, so extraction starts
            // and ends at the enclosing paragraph or table. ProcessMarker later trims the parts
            // outside the markers.
            while (startNode.NodeType != NodeType.Paragraph &&
                    startNode.NodeType != NodeType.Table)
            {
                startNode = startNode.ParentNode;
            }
            while (endNode.NodeType != NodeType.Paragraph &&
                    endNode.NodeType != NodeType.Table)
            {
                endNode = endNode.ParentNode;
            }

            bool isExtracting = true;
            bool isStartingNode = true;
            bool isEndingNode = false;
            // The current node child of StartNode, that we are going to copy if it is a paragraph,
            // otherwise we will clone the whole table.
            Node currNode = startNode;

            while (isExtracting)
            {
                // Clone the current node and its children to obtain a copy.
                CompositeNode cloneNode = (CompositeNode)currNode.Clone(true);
                // Start and end can be the same paragraph. Both branches below then run on the
                // same clone, and only the end branch's result is kept in the list.
                isEndingNode = currNode.Equals(endNode);

                if (isStartingNode || isEndingNode)
                {
                    if (isStartingNode)
                    {
                        // We have found the Start node. If this is both the Start and the End node then
                        // process and finish the method now.
                        ProcessMarker(cloneNode, nodes, startMoved, isInclusive, isStartingNode, isEndingNode);
                        isStartingNode = false;
                    }

                    if (isEndingNode)
                    {
                        // We have found the End node, finishing.		
                        ProcessMarker(cloneNode, nodes, endMoved, isInclusive, isStartingNode, isEndingNode);
                        isExtracting = false;
                    }
                }
                else
                {
                    // This is an intermediate node and we would like to copy it completely.
                    // This node can be a Paragraph or Table.
                    nodes.Add(cloneNode);
                }

                // When a node has no next sibling, the walk continues in pre-order until it
                // reaches the next paragraph or table. This lets extraction cross out of a cell or
                // section body.
                if ((currNode.NextSibling == null) && isExtracting)
                {
                    // Move to the next ancestor node in the document tree.
                    currNode = currNode.NextPreOrder(currNode.Document);
                    while (currNode.NodeType != NodeType.Paragraph &&
                            currNode.NodeType != NodeType.Table)
                    {
                        currNode = currNode.NextPreOrder(currNode.Document);
                    }
                }
                else
                {
                    // Move to the next node.
                    currNode = currNode.NextSibling;
                }
            }
            #region log
            LogInfo(string.Format("Thread ID:{0}. ExtractContent exit", Thread.CurrentThread.ManagedThreadId.ToString()));
            #endregion log
            return nodes;
        }

        /// <summary>
        /// Inserts a second document into the first one at the text of specified bookmark.
        /// </summary>
        /// <param name="bookmarkName">Name of the bookmark where we will insert the doc.</param>
        /// <param name="dstDoc">The document where we will insert the specified document at the bookmark.</param>
        /// <param name="srcDoc">The document we will insert into another one.</param>
        private void InsertDocumentAtBookmark(string bookmarkName, Document dstDoc, Document srcDoc)
        {
            LogInfo(string.Format("Thread ID:{0}. InsertDocumentAtBookmark entered", Thread.CurrentThread.ManagedThreadId.ToString()));
            // The proxy takes the source document before the destination. This wrapper takes them
            // in the opposite order.
            asposeProxy.InsertDocumentAtBookmark(bookmarkName, srcDoc, dstDoc);
            LogInfo(string.Format("Thread ID:{0}. InsertDocumentAtBookmark exit", Thread.CurrentThread.ManagedThreadId.ToString()));
        }

        /// <summary>
        /// Verifies that nodes that are passed as start and end marker of the document part are correct.
        /// They should belong to the same document and be descendants of a body.
        /// Start node should be located before the end node in the document body.
        /// </summary>
        private void VerifyParameterNodes(Node startNode, Node endNode)
        {
            #region log
            LogInfo(string.Format("Thread ID:{0}. VerifyParameterNodes entered", Thread.CurrentThread.ManagedThreadId.ToString()));
            #endregion log
            if (startNode == null)
                throw new ArgumentException("Start node cannot be null");
            if (endNode == null)
                throw new ArgumentException("End node cannot be null");

            if (!startNode.Document.Equals(endNode.Document))
                throw new ArgumentException("Start node and end node must belong to the same document");

            if (startNode.GetAncestor(NodeType.Body) == null || endNode.GetAncestor(NodeType.Body) == null)
                throw new ArgumentException("Start node and end node must be a child or descendant of a body");

            Section startSection = (Section)startNode.GetAncestor(NodeType.Section);
            Section endSection = (Section)endNode.GetAncestor(NodeType.Section);

            int startIndex = startSection.ParentNode.IndexOf(startSection);
            int endIndex = endSection.ParentNode.IndexOf(endSection);

            // Within one section the order is checked by index in the body. Across sections the
            // section index decides. Nodes nested deeper than the body give -1 from IndexOf, so
            // this check only fully applies to direct body children.
            if (startIndex == endIndex)
            {
                if (startSection.Body.IndexOf(startNode) > endSection.Body.IndexOf(endNode))
                    throw new ArgumentException("The end node must be after the start node in the body");
            }
            else if (startIndex > endIndex)
                throw new ArgumentException("The section of end node must be after the section start node");
            #region log
            LogInfo(string.Format("Thread ID:{0}. VerifyParameterNodes exit", Thread.CurrentThread.ManagedThreadId.ToString()));
            #endregion log
        }

        /// <summary>
        /// Returns true if a node is inline.
        /// </summary>
        private bool IsInline(Node node)
        {
            LogInfo(string.Format("Thread ID:{0}. IsInline entered", Thread.CurrentThread.ManagedThreadId.ToString()));
            // A node is inline when it sits under a paragraph or table and is not itself one.
            // Bookmark, field and comment markers qualify.
            bool isInline = (node.GetAncestor(NodeType.Paragraph) != null || node.GetAncestor(NodeType.Table) != null) &&
                node.NodeType != NodeType.Paragraph &&
                node.NodeType != NodeType.Table;
            LogInfo(string.Format("Thread ID:{0}. IsInline exit", Thread.CurrentThread.ManagedThreadId.ToString()));
            return isInline;
        }

        /// <summary>
        /// Checks if the node is a start or end marker node and adds it to a list.
        /// </summary>
        private void ProcessMarker(CompositeNode cloneNode, ArrayList nodes, Node node, bool isInclusive,
            bool isStartMarker, bool isEndMarker)
        {
            LogInfo(string.Format("Thread ID:{0}. ProcessMarker entered", Thread.CurrentThread.ManagedThreadId.ToString()));
            if (IsInline(node))
            {
                // If the marker is a field start, move to the field end when the start marker is excluded
                // or the end marker is included, so the field is not cut.
                if (node.NodeType == NodeType.FieldStart)
                {
                    // A field is kept whole. When the start is exclusive or the end is inclusive,
                    // the marker moves forward to the field end.
                    if ((isStartMarker && !isInclusive) || (!isStartMarker && isInclusive))
                    {
                        // Move to the field end.
                        while (node.NextSibling != null && node.NodeType != NodeType.FieldEnd)
                            node = node.NextSibling;
                    }
                }

                // If the marker ends a comment range, move to the comment itself.
                if (node.NodeType == NodeType.CommentRangeEnd)
                {
                    while (node.NextSibling != null && node.NodeType != NodeType.Comment)
                        node = node.NextSibling;
                }
                // Look at the corresponding node in our cloned node to see if we want to remove it.
                int paraOffset = node.ParentNode.ChildNodes.Count - cloneNode.ChildNodes.Count;

                if (paraOffset == 0)
                    node = cloneNode.ChildNodes[node.ParentNode.IndexOf(node)];
                else
                    node = cloneNode.ChildNodes[node.ParentNode.IndexOf(node) - paraOffset];

                bool keepNode = false;
                // Before the start marker, nodes are removed until the marker is reached. The
                // marker itself is kept only when inclusive. After the end marker, removal
                // switches on, and the end marker is kept only when inclusive.
                bool shouldRemove = isStartMarker;
                bool isSkip = true;

                Node currNode = cloneNode.FirstChild;
                while (isSkip && currNode != null)
                {
                    // Remove the nodes before a start marker and after an end marker
                    Node tmpNode = currNode;
                    keepNode = false;

                    // Compare to our corresponding node that we found above.
                    if (currNode.Equals(node))
                    {
                        if (isStartMarker)
                        {
                            isSkip = false;
                            if (isInclusive)
                                shouldRemove = false;
                        }
                        else
                        {
                            shouldRemove = true;
                            if (isInclusive)
                                keepNode = true;
                        }
                    }
                    currNode = currNode.NextSibling;

                    if (shouldRemove && !keepNode)
                        tmpNode.Remove();
                }

                // The logic below is not used when start node is the same as end node to avoid
                // inserting it twice. This case is handled before exiting the loop (in ExtractContent) 
                // If the paragraph is not empty then add it.
                if (!(isStartMarker && isEndMarker))
                {
                    if (cloneNode.HasChildNodes)
                        nodes.Add(cloneNode);
                }
                #region log
                LogInfo(string.Format("Thread ID:{0}. ProcessMarker exit", Thread.CurrentThread.ManagedThreadId.ToString()));
                #endregion log
            }
            else
            {
                // The whole node is added only in inclusive mode, and not twice when
                // the start and end markers are the same node.
                if (!(isStartMarker && isEndMarker))
                {
                    // A non-inline marker such as a whole paragraph or table is added only in
                    // inclusive mode. Every caller in this class passes false, so such markers are
                    // never added.
                    if (isInclusive)
                        nodes.Add(cloneNode);
                }
                #region log
                LogInfo(string.Format("Thread ID:{0}. ProcessMarker exit: Don't add the node twice if the markers are the same node", Thread.CurrentThread.ManagedThreadId.ToString()));
                #endregion log
            }
        }

        /// <summary>
        /// Creates a new document and imports all the specified nodes into it.
        /// Imported nodes keep their source formatting.
        /// </summary>
        private Document GenerateDocument(Document srcDoc, ArrayList nodes)
        {
            LogInfo(string.Format("Thread ID:{0}. GenerateDocument entered", Thread.CurrentThread.ManagedThreadId.ToString()));
            // Remove any empty paragraph at the end of documents section's body
            // to prevent importing an empty paragraph at the end
            if (srcDoc.LastSection.Body.LastChild != null)
            {
                // This loop changes srcDoc, not just the copy. Trailing nodes without children are
                // removed until a non-empty last node is found or the body becomes empty.
                while (!((CompositeNode)srcDoc.LastSection.Body.LastChild).HasChildNodes)
                {
                    srcDoc.LastSection.Body.LastParagraph.Remove();
                    if (srcDoc.LastSection.Body.LastChild == null)
                    {
                        // Empty section everything has been removed
                        break;
                    }
                }
            }

            Document dstDoc = new Document();

            // Remove the auto genarated paragraph in the first section
            dstDoc.FirstSection.Body.RemoveAllChildren();

            // Import nodes from source document
            NodeImporter importer = new NodeImporter(srcDoc, dstDoc, ImportFormatMode.KeepSourceFormatting);
            foreach (Node node in nodes)
            {
                Node exportNode = importer.ImportNode(node, true);
                dstDoc.FirstSection.Body.AppendChild(exportNode);
            }
            LogInfo(string.Format("Thread ID:{0}. GenerateDocument exit", Thread.CurrentThread.ManagedThreadId.ToString()));
            return dstDoc;
        }

    }
}
