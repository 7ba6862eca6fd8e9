/*
 * Implements the base class for a locally installed system that is configured through an ini file.
 * A file counts as already held when its path lies under one of the ini's content or record
 * locations, or, in HNX mode, on an Azure file share; the base handler then refuses to add it.
 * Adding a file closes it and launches the executable from HowNowPath.Get() through ShellExecute,
 * with the file path as an argument. Close notifications remove the path from the registry's
 * open-files entries through RegistryHelper.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ConfigInjector;
using OfficeAddin.Configuration;
using OfficeAddin.Helpers;
using OfficeAddin.HowNow;
using OfficeAddin.Models;
using OfficeAddin.Utils;
using Serilog;
using Excel = Microsoft.Office.Interop.Excel;
using Word = Microsoft.Office.Interop.Word;

namespace OfficeAddin.AppModules
{
    public class OnPremiseAppModule : CoreAppModule
    {
        /// <summary>
        /// Kept here as well because the base class's logger field is private.
        /// </summary>
        private readonly ILogger _logger;

        #region Imports

        /// <summary>
        /// Win32 ShellExecute from Shell32. It starts the external executable with a parameter
        /// string and a show-window command.
        /// </summary>
        [DllImport("Shell32.dll", EntryPoint = "ShellExecute")]
        private static extern IntPtr ShellExecute(
            IntPtr hwnd,
            string lpOperation,
            string lpFile,
            string lpParameters,
            string lpDirectory,
            ShowCommands nShowCmd);

        #endregion

        public OnPremiseAppModule(
            EnvironmentType environmentType,
            AutoUpdateVersionPath autoUpdateVersionPath,
            AutoUpdateTrack autoUpdateTrack,
            ILogger logger) :
            base(
                environmentType,
                autoUpdateVersionPath,
                autoUpdateTrack,
                logger
            )
        {
            _logger = logger;
        }

        /// <summary>
        /// Warning texts shown when the active file already belongs to the system. AppName also
        /// fills the message for AppType.None.
        /// </summary>
        protected override string AddToHowNowDisabledMessageForWord => "Document is opened via HowNow already";
        protected override string AddToHowNowDisabledMessageForExcel => "Workbook is opened via HowNow already";
        protected override string AppName => "HowNow";

        /// <summary>
        /// Reached through the open-file state classes when a file closes. It receives the path
        /// they pass, which is already lowercased.
        /// </summary>
        public override void DocumentAfterClose(string documentPath)
        {
            RegistryHelper.RemoveFromOpenFiles(documentPath);
        }

        public override void WorkbookAfterClose(string workbookPath)
        {
            RegistryHelper.RemoveFromOpenFiles(workbookPath);
        }
        protected override Tuple<bool, string> IsDocumentSavedToHowNow(Word._Application wordApp, Excel._Application excelApp)
        {
            return CheckIfDocIsOpenFromHowNow(wordApp, excelApp);
        }

        /// <summary>
        /// Asks first. On Cancel the document stays open and nothing else happens.
        /// </summary>
        protected override void AddDocument(Word.Document doc)
        {
            if (MessageBox.Show(
                        "Your document will now close while it is being profiled in HowNow. Your document will re-open automatically once the document profiling has been completed.",
                        "Confirm Import", MessageBoxButtons.OKCancel) == DialogResult.OK)
            {
                var hownowPath = HowNowPath.Get();
                // The path is captured before Close because it is still needed after the document
                // is gone, for the launch and for the error message.
                var docFilePath = doc.FullName;
                // The path is wrapped in quotes so a path with spaces reaches the executable as
                // one argument; for example, C:\My Docs\a.docx becomes  /AR "C:\My Docs\a.docx".
                var commandLine = " /AR \"" + doc.FullName + "\"";
                // Type.Missing leaves each of Close's optional arguments at Word's default. The
                // base handler saved the document just before this runs.
                object saveChanges = Type.Missing;
                object originalFormat = Type.Missing;
                object routeDocument = Type.Missing;
                // The document is closed before the launch, as the prompt the user just accepted
                // announces. If the launch throws, the document stays closed and only the saved
                // file remains.
                doc.Close(ref saveChanges, ref originalFormat, ref routeDocument);
                try
                {
                    ShellExecute(
                        IntPtr.Zero,
                        "open",
                        hownowPath,
                        commandLine,
                        null,
                        ShowCommands.SW_SHOWNORMAL);
                }
                catch (Exception ex)
                {
                    _logger.ForContext("DocumentName", docFilePath)
                        .Error(ex, "Error adding Word Document to HowNow Server");

                    MessageBox.Show(
                        "Sorry, Something went wrong on the HowNow Server, Don't worry your document was saved to your local machine: " +
                        docFilePath);
                }
            }
        }



        protected override void AddWorkbook(Excel.Workbook book)
        {
            if (MessageBox.Show(
                        "Your document will now be saved and closed while it is being profiled in HowNow. Your document will re-open automatically once the document profiling has been completed.",
                        "Confirm Import", MessageBoxButtons.OKCancel) == DialogResult.OK)
            {
                var hownowPath = HowNowPath.Get();
                var docFilePath = book.FullName;
                var commandLine = " /AR \"" + book.FullName + "\"";
                // Close(true) saves any pending changes as it closes the workbook, as the prompt
                // says.
                book.Close(true);
                try
                {
                    ShellExecute(
                        IntPtr.Zero,
                        "open",
                        hownowPath,
                        commandLine,
                        null,
                        ShowCommands.SW_SHOWNORMAL);
                }
                catch (Exception ex)
                {
                    Log.ForContext("WorkbookName", docFilePath)
                        .Error(ex, "Error adding Excel Workbook to HowNow Server");
                    MessageBox.Show(
                        "Sorry, Something went wrong on the HowNow Server, Don't worry your document was saved to your local machine: " +
                        docFilePath);
                }
            }
        }

        /// <summary>
        /// Decides from the path alone whether a file is held by the system. An empty path, as for
        /// an unsaved file or no active file, is never treated as held.
        /// </summary>
        private static bool IsDocSavedInHowNow(string docFilePath)
        {
            if (string.IsNullOrEmpty(docFilePath))
                return false;
            
            // The three locations are read from the HOWNOW section of the ini on every call. A
            // missing key gives an empty string, which is passed to MatchSubDirectoryPath
            // unchanged.
            var contentLocation = IniFile.Read(HowNowPath.GetIniPath(), "HOWNOW", "ContentPath", string.Empty);
            var recordLocation = IniFile.Read(HowNowPath.GetIniPath(), "HOWNOW", "RecordPath", string.Empty);
            var uncRecordLocation = IniFile.Read(HowNowPath.GetIniPath(), "HOWNOW", "UNCRecordPath", string.Empty);

            var matchContentLocation = FileName.MatchSubDirectoryPath(docFilePath, contentLocation);
            var matchRecordLocation = FileName.MatchSubDirectoryPath(docFilePath, recordLocation);
            var matchUncRecordLocation = FileName.MatchSubDirectoryPath(docFilePath, uncRecordLocation);

            var isHnxModeActive = RegistryHelper.IsHNXModeActive();
            // The Azure test applies only in HNX mode. It looks for the file-share domain anywhere
            // in the lowercased path, so \\acct.file.core.windows.net\share\a.docx matches.
            var documentOpenFromAzure = isHnxModeActive && docFilePath.ToLower().Contains(AzureFileStorageDomain);

            /*
             * 1. HNX mode is active and path provided is in Azure format
             * OR
             * 2. Path provided matches content or record location
             */
            return matchContentLocation || matchRecordLocation || matchUncRecordLocation || documentOpenFromAzure;
        }

        /// <summary>
        /// Builds the tuple the base handler expects. The path and message are filled only when
        /// Word or Excel has an active file. Otherwise the path stays empty, so the result is
        /// (false, "").
        /// </summary>
        private Tuple<bool, string> CheckIfDocIsOpenFromHowNow(Word._Application wordApp, Excel._Application excelApp)
        {
            var appType = OfficeAppHelper.GetApplication(wordApp, excelApp);

            var docFilePath = string.Empty;
            var disabledMessage = string.Empty;

            if (appType == AppType.Word && wordApp.Documents.Count > 0 && wordApp.ActiveDocument != null)
            {
                var doc = wordApp.ActiveDocument;
                docFilePath = DocumentDetails.GetDocumentFilePath(doc);
                // The COM wrapper is released as soon as the path is read, since only the string
                // is needed afterwards.
                Marshal.ReleaseComObject(doc);
                disabledMessage = GetDisabledAddToHowNowButtonMessage(appType);
            }

            if (appType == AppType.Excel && excelApp.ActiveWorkbook != null)
            {
                var workbook = excelApp.ActiveWorkbook;
                docFilePath = DocumentDetails.GetDocumentFilePath(workbook);
                Marshal.ReleaseComObject(workbook);
                disabledMessage = GetDisabledAddToHowNowButtonMessage(appType);
            }

            return new Tuple<bool, string>(IsDocSavedInHowNow(docFilePath), disabledMessage);
        }
    }
}
