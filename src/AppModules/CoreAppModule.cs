/*
 * Holds the behaviour shared by the add-in's subclasses: a startup step that runs the auto-updater
 * unless the environment is Local, and the click handler for the add button. The handler first
 * asks the subclass, through IsDocumentSavedToHowNow, whether the active file is already held by
 * the target system. If it is, the handler shows the subclass's warning text and stops. Otherwise
 * it saves the active workbook or document through the helper classes and passes it to AddWorkbook
 * or AddDocument, which each subclass implements. Subclasses supply their display texts through
 * the abstract properties, and GetDisabledAddToHowNowButtonMessage picks among them by app type.
 */
using System;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using BusinessFitness.AutoUpdate;
using ConfigInjector;
using OfficeAddin.Configuration;
using OfficeAddin.HowNow;
using OfficeAddin.Models;
using Serilog;
using Excel = Microsoft.Office.Interop.Excel;
using Word = Microsoft.Office.Interop.Word;

namespace OfficeAddin.AppModules
{
    public abstract class CoreAppModule : IAppModule
    {
        /// <summary>
        /// Read only at startup, where the value "Local" in any letter case turns auto-update off.
        /// </summary>
        private readonly EnvironmentType _environmentType;
        /// <summary>
        /// Both auto-update settings are handed straight to UpdaterClient at startup; nothing else
        /// in this class reads them.
        /// </summary>
        private readonly AutoUpdateVersionPath _autoUpdateVersionPath;
        private readonly AutoUpdateTrack _autoUpdateTrack;
        private readonly ILogger _logger;

        /// <summary>
        /// Lowercase suffix of Azure file-share host names. A subclass compares it against a
        /// lowercased path, so it has to stay lowercase to match.
        /// </summary>
        protected const string AzureFileStorageDomain = ".file.core.windows.net";

        /// <summary>
        /// Warning texts shown when the active file already belongs to the system.
        /// GetDisabledAddToHowNowButtonMessage returns one of these by app type, and AppName fills
        /// the text for AppType.None.
        /// </summary>
        protected abstract string AddToHowNowDisabledMessageForWord { get; }
        protected abstract string AddToHowNowDisabledMessageForExcel { get; }
        protected abstract string AppName { get; }

        /// <summary>
        /// The open-file state classes call these when a tracked file closes and the registry
        /// should be updated; a subclass may do nothing here.
        /// </summary>
        public abstract void DocumentAfterClose(string documentPath);
        public abstract void WorkbookAfterClose(string workbookPath);
        /// <summary>
        /// Item1 tells whether the active file already belongs to the system; Item2 is the warning
        /// text shown to the user when Item1 is true.
        /// </summary>
        protected abstract Tuple<bool, string> IsDocumentSavedToHowNow(Word._Application wordApp, Excel._Application excelApp);
        /// <summary>
        /// Called only after the base handler has saved the file. Exceptions thrown here are caught
        /// and logged by AddToHowNowButtonClicked, not shown to the user.
        /// </summary>
        protected abstract void AddDocument(Word.Document doc);
        protected abstract void AddWorkbook(Excel.Workbook book);

        protected CoreAppModule(
            EnvironmentType environmentType,
            AutoUpdateVersionPath autoUpdateVersionPath,
            AutoUpdateTrack autoUpdateTrack,
            ILogger logger
        )
        {
            _environmentType = environmentType;
            _autoUpdateVersionPath = autoUpdateVersionPath;
            _autoUpdateTrack = autoUpdateTrack;
            _logger = logger;
        }

        /// <summary>
        /// Sets TLS 1.2 for the whole process before any update traffic, then runs one update
        /// attempt unless the environment is Local.
        /// </summary>
        public async Task AddinStartupComplete()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            if (!_environmentType.Value.Equals("Local", StringComparison.InvariantCultureIgnoreCase))
            {
                // The temp install location comes from the HOWNOW section of the ini file. A
                // missing key yields an empty string, which is passed on unchanged.
                var tempInstallPath = IniFile.Read(Utils.HowNowPath.GetIniPath(), "HOWNOW", "TempInstallPath", string.Empty);
                // The client is disposed as soon as the update attempt ends. An exception from
                // PerformUpdateAsync still disposes it and then surfaces through the returned
                // task.
                using (var updaterClient = new UpdaterClient(Assembly.GetExecutingAssembly(), _autoUpdateVersionPath.ToString(),
                    _autoUpdateTrack,
                    string.Empty,
                    tempInstallPath,
                    string.Empty, 1))
                {
                    await updaterClient.PerformUpdateAsync();
                }
            }
            else
            {
                _logger.Information("Local environment, auto-update skipped");
            }
        }

        /// <summary>
        /// The already-in-system check runs before any save, so a file that is already held is
        /// never re-saved or passed on to the subclass.
        /// </summary>
        public void AddToHowNowButtonClicked(Word._Application wordApplication, Excel._Application excelApplication)
        {
            var appType = Helpers.OfficeAppHelper.GetApplication(wordApplication, excelApplication);
            var isDocumentSavedToHowNow = IsDocumentSavedToHowNow(wordApplication, excelApplication);
            if (isDocumentSavedToHowNow.Item1)
            {
                MessageBox.Show(
                    isDocumentSavedToHowNow.Item2,
                    "Cannot Add to HowNow",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            // AppType.None is logged as fatal and reported to the user, and no file is touched.
            switch (appType)
            {
                case AppType.None:
                    _logger.Fatal("Unknown app type");
                    MessageBox.Show("I don't know how you activated this");
                    break;
                case AppType.Excel:
                    // A null active workbook means nothing is open, so the user is told and
                    // nothing is saved.
                    if (excelApplication.ActiveWorkbook == null)
                    {
                        MessageBox.Show(
                            $"It appears you have no file open inside {AppType.Excel}. Please open a file before attempting to add to HowNow");
                        break;
                    }

                    var book = excelApplication.ActiveWorkbook;
                    try
                    {
                        // If Save throws, AddWorkbook is skipped and the error is only logged, so
                        // the user sees no message for it.
                        Helpers.WorkbookHelper.Save(book);
                        AddWorkbook(book);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "Error whilst saving Excel workbook");
                    }
                    finally
                    {
                        // Releases the workbook's COM wrapper even when saving or adding failed;
                        // by this point AddWorkbook may already have closed the workbook.
                        if (book != null)
                            Marshal.ReleaseComObject(book);
                    }

                    break;
                case AppType.Word:
                    // Documents.Count is tested first, so ActiveDocument is not read when Word has
                    // no documents open.
                    if (wordApplication.Documents.Count == 0 || wordApplication.ActiveDocument == null)
                    {
                        MessageBox.Show(
                            $"It appears you have no file open inside {AppType.Word}. Please open a file before attempting to add to HowNow");
                        break;
                    }

                    var doc = wordApplication.ActiveDocument;
                    try
                    {
                        // As for Excel, a failed save skips AddDocument, and the exception is only
                        // logged.
                        Helpers.DocumentHelper.Save(doc);
                        AddDocument(doc);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "Error whilst saving Word document");
                    }
                    finally
                    {
                        // The wrapper is released whether the add succeeded, failed or closed the
                        // document.
                        if (doc != null)
                            Marshal.ReleaseComObject(doc);
                    }
                    
                    break;
            }
        }

        /// <summary>
        /// Maps an app type to the text for the disabled state. For example, AppType.Word returns
        /// AddToHowNowDisabledMessageForWord, and AppType.None gives "The file is already open via
        /// " followed by AppName. Any value outside None, Word and Excel throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        internal string GetDisabledAddToHowNowButtonMessage(AppType appType)
        {
            string result;
            switch (appType)
            {
                case AppType.None:
                    result = "The file is already open via " + AppName;
                    break;
                case AppType.Word:
                    result = AddToHowNowDisabledMessageForWord;
                    break;
                case AppType.Excel:
                    result = AddToHowNowDisabledMessageForExcel;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(appType), appType, null);
            }

            return result;
        }
    }
}
