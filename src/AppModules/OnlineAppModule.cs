/*
 * Implements the base class for a setup where a separately running edit app picks files up from a
 * local pickup folder. A file counts as already held when its full path lies inside the edit app's
 * install folder. To add a file, the code checks that the file exists, that the edit app process
 * is running in this session and that the pickup folder exists. It then asks the user, closes the
 * file and moves it into the pickup folder under a tick-stamped name. Both folders come from
 * configuration, either as rooted paths or relative to the local application data folder, and
 * close notifications are ignored.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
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
    public class OnlineAppModule : CoreAppModule
    {
        /// <summary>
        /// Format templates whose {0} is filled with "document" or "workbook" by the add methods.
        /// </summary>
        const string CloseMessage =
            "Your {0} will now close while it is being profiled in HowNow Online. Your document will re-open automatically once the document profiling has been completed.";

        const string InvalidConfigurationMessage =
            "It would appear that the configuration for the HowNow add-in is incorrect. Please contact HowNow support quoting this message. Unable to continue adding to HowNow Online.";

        const string IssueMovingFileMessage =
            "Well this is odd, we had an issue while moving your {0} to add it to HowNow Online. Please reopen it, make a small change to it, save it again and then retry this action";
        const string FileNotFoundMessage =
            "Well this is odd, your {0} isn't where we expect it to be. Please reopen it, make a small change to it, save it again and then retry this action";

        const string EditAppNotRunningMessage =
            "The edit app is not running. Please ensure the HowNow Edit App is installed and running, then try again.";

        /// <summary>
        /// Configured pickup folder, either rooted or relative to the local application data
        /// folder. It is resolved again on each use through CombineRelativePathToAppDataPath.
        /// </summary>
        private readonly CloudPickupFolderRelativeToLocalApplicationDataFolder _cloudPickupFolderRelativeToLocalApplicationData;

        /// <summary>
        /// Resolved by the same rule. Files under this folder are treated as already held.
        /// </summary>
        private readonly EditAppInstallFolderRelativeToLocalApplicationDataFolder
            _editAppInstallFolderRelativeToLocalApplicationDataFolder;

        public OnlineAppModule(
            EnvironmentType environmentType,
            AutoUpdateVersionPath autoUpdateVersionPath,
            AutoUpdateTrack autoUpdateTrack,
            ILogger logger,
            CloudPickupFolderRelativeToLocalApplicationDataFolder cloudPickupFolderRelativeToLocalApplicationData,
            EditAppInstallFolderRelativeToLocalApplicationDataFolder
                editAppInstallFolderRelativeToLocalApplicationDataFolder) : base(environmentType, autoUpdateVersionPath,
            autoUpdateTrack, logger)
        {
            _cloudPickupFolderRelativeToLocalApplicationData = cloudPickupFolderRelativeToLocalApplicationData;
            _editAppInstallFolderRelativeToLocalApplicationDataFolder =
                editAppInstallFolderRelativeToLocalApplicationDataFolder;
        }

        protected override string AddToHowNowDisabledMessageForWord =>
            "Document is opened via HowNow Online already";

        protected override string AddToHowNowDisabledMessageForExcel =>
            "Workbook is opened via HowNow Online already";

        protected override string AppName => "HowNow Online";

        /// <summary>
        /// Does nothing, so a close notification from the open-file state classes only updates
        /// their in-memory list.
        /// </summary>
        public override void DocumentAfterClose(string documentPath)
        {
            //we don't care about this for Online
        }

        public override void WorkbookAfterClose(string workbookPath)
        {
            //we don't care about this for Online
        }
        /// <summary>
        /// True only for a non-empty path inside the install folder; the disabled message is built
        /// first but thrown away when the result is false. If the install folder does not exist,
        /// IsFileInEditAppInstallPath throws, and the exception reaches the button handler.
        /// </summary>
        protected override Tuple<bool, string> IsDocumentSavedToHowNow(Word._Application wordApp, Excel._Application excelApp)
        {
            var appType = Helpers.OfficeAppHelper.GetApplication(wordApp, excelApp);
            var disabledMessage = GetDisabledAddToHowNowButtonMessage(appType);
            var activeDocumentFullPath = GetActiveDocumentFullPath(appType, wordApp, excelApp);
            return string.IsNullOrEmpty(activeDocumentFullPath) == false &&
                   IsFileInEditAppInstallPath(activeDocumentFullPath)
                ? new Tuple<bool, string>(true, disabledMessage)
                : new Tuple<bool, string>(false, string.Empty);
        }

        protected override void AddDocument(Word.Document doc)
        {
            // Every check runs before the prompt and before Close, so a failing check leaves the
            // document open and shows a message. The FileInfo is created while the document is
            // open, which keeps its path for the move.
            var documentFileInfo = new FileInfo(doc.FullName);
            if (documentFileInfo.Exists is false)
            {
                MessageBox.Show(string.Format(FileNotFoundMessage,"document"));
                return;
            }
            if (!IsEditAppRunning())
            {
                MessageBox.Show(EditAppNotRunningMessage);
                return;
            }
            if(GetPickUpDirectoryInfo(out var directoryInfo) is false)
            {
                MessageBox.Show(InvalidConfigurationMessage);
                return;
            }

            if(MessageBox.Show(string.Format(CloseMessage, "document"),
                "Confirm Import",
                MessageBoxButtons.OKCancel) != DialogResult.OK)
                return;

            // The file is moved only after Close, because the open document holds its file. If the
            // move fails, the document stays closed in its original place and the user is asked to
            // retry.
            doc.Close();
            if (MoveFileToFolder(documentFileInfo, directoryInfo, GenerateNewFilename))
                return;
            
            MessageBox.Show(string.Format(IssueMovingFileMessage,"document"));
        }

        /// <summary>
        /// Follows the same order as AddDocument, with "workbook" in the messages.
        /// </summary>
        protected override void AddWorkbook(Excel.Workbook book)
        {
            var workbookFileInfo = new FileInfo(book.FullName);
            if (workbookFileInfo.Exists is false)
            {
                MessageBox.Show(string.Format(FileNotFoundMessage, "workbook"));
                return;
            }
            if (!IsEditAppRunning())
            {
                MessageBox.Show(EditAppNotRunningMessage);
                return;
            }
            if (GetPickUpDirectoryInfo(out var directoryInfo) is false)
            {
                MessageBox.Show(InvalidConfigurationMessage);
                return;
            }
            if (MessageBox.Show(string.Format(CloseMessage, "workbook"), 
                "Confirm Import",
                MessageBoxButtons.OKCancel) != DialogResult.OK)
                return;

            book.Close();
            if (MoveFileToFolder(workbookFileInfo, directoryInfo, GenerateNewFilename))
                return;

            MessageBox.Show(string.Format(IssueMovingFileMessage, "workbook"));
        }

        /// <summary>
        /// Reads the active file's path through DocumentDetails and releases the COM wrapper
        /// straight away. AppType.None, or no open file, yields an empty string, and enum values
        /// outside None, Word and Excel throw.
        /// </summary>
        private static string GetActiveDocumentFullPath(AppType appType, Word._Application wordApp, Excel._Application excelApp)
        {
            var docFilePath = string.Empty;
            switch (appType)
            {
                case AppType.Word:
                    if (wordApp.Documents.Count > 0 && wordApp.ActiveDocument != null)
                    {
                        var doc = wordApp.ActiveDocument;
                        docFilePath = DocumentDetails.GetDocumentFilePath(doc);
                        Marshal.ReleaseComObject(doc);
                    }

                    break;
                case AppType.Excel:
                    if (excelApp.Workbooks.Count > 0 && excelApp.ActiveWorkbook != null)
                    {
                        var workbook = excelApp.ActiveWorkbook;
                        docFilePath = DocumentDetails.GetDocumentFilePath(workbook);
                        Marshal.ReleaseComObject(workbook);
                    }

                    break;
                case AppType.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return docFilePath;
        }

        /// <summary>
        /// Inserts the current local time in ticks between two delimiters before the extension; for
        /// example, report.docx becomes report_t_&lt;ticks&gt;_t_.docx. This makes a name clash in
        /// the pickup folder unlikely, and null or empty input is returned unchanged.
        /// </summary>
        private static string GenerateNewFilename(string currentFilename)
        {
            if (string.IsNullOrEmpty(currentFilename))
                return currentFilename;

            const string ticksDelimiter = "_t_";
            var uniqueFilepart = ticksDelimiter + DateTime.Now.Ticks + ticksDelimiter;

            return Path.GetFileNameWithoutExtension(currentFilename) + uniqueFilepart + Path.GetExtension(currentFilename);
        }

        /// <summary>
        /// Looks for a process with the edit app's exact name in the same Windows session as
        /// Office, so an instance started by another logged-on user does not count.
        /// </summary>
        private static bool IsEditAppRunning()
        {
            var currentSessionId = Process.GetCurrentProcess().SessionId;
            return Process.GetProcesses().FirstOrDefault(p => p.ProcessName == "HowNowEditApp" && p.SessionId == currentSessionId) != null;
        }

        /// <summary>
        /// Copies and then deletes rather than moving. CopyTo does not overwrite, so an existing
        /// file with the new name makes the move fail. If Delete fails after a successful copy, the
        /// copy stays in the pickup folder and false is still returned. Every failure is logged and
        /// reported as false.
        /// </summary>
        private static bool MoveFileToFolder(FileInfo fileInfo, FileSystemInfo destinationFolder, Func<string, string> generateNewFilename)
        {
            try
            {
                var destinationFileName = Path.Combine(destinationFolder.FullName, generateNewFilename.Invoke(fileInfo.Name));
                fileInfo.CopyTo(destinationFileName);
                fileInfo.Delete();
                return true;
            }
            catch (Exception e)
            {
                Log.ForContext("File", fileInfo.Name)
                    .ForContext("Directory", fileInfo.DirectoryName)
                    .ForContext("DestinationFolder", destinationFolder.FullName)
                    .Error(e, "Error moving file to folder");

                return false;
            }
        }

        /// <summary>
        /// A rooted path is normalised and used as it is. Any other path is appended to the local
        /// application data folder, so Vendor\Pickup becomes &lt;LocalAppData&gt;\Vendor\Pickup.
        /// </summary>
        private static string CombineRelativePathToAppDataPath(string relativePathToAppData)
        {
            if (Path.IsPathRooted(relativePathToAppData))
                return Path.GetFullPath(relativePathToAppData);

            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                relativePathToAppData);
        }

        /// <summary>
        /// Both paths go through GetFullPath, so segments such as ".." are resolved before the
        /// prefix test.
        /// </summary>
        private bool IsFileInEditAppInstallPath(string filePath)
        {
            if (GetEditAppInstallDirectoryInfo(out var directoryInfo) is false)
                throw new Exception("Failed to get Edit App install folder");

            // The comparison is case-insensitive because Windows paths are case-insensitive. The folder
            // ends with a separator, so a sibling folder whose name starts the same is not inside it.
            return Path.GetFullPath(filePath)
                .StartsWith(Path.GetFullPath(directoryInfo.FullName).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar,
                    StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The out value is always set, even when the folder does not exist, and callers use it
        /// only when the returned flag is true.
        /// </summary>
        private bool GetPickUpDirectoryInfo(out FileSystemInfo outFileSystemInfoOrNothing)
        {
            outFileSystemInfoOrNothing = new DirectoryInfo(CombineRelativePathToAppDataPath(_cloudPickupFolderRelativeToLocalApplicationData.Value));
            return outFileSystemInfoOrNothing.Exists;
        }

        private bool GetEditAppInstallDirectoryInfo(out FileSystemInfo outFileSystemInfoOrNothing)
        {
            outFileSystemInfoOrNothing = new DirectoryInfo(CombineRelativePathToAppDataPath(
                _editAppInstallFolderRelativeToLocalApplicationDataFolder.Value));
            return outFileSystemInfoOrNothing.Exists;
        }

    }
}
