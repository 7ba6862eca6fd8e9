/*
 * Keeps an in-memory list of the workbook paths the add-in treats as open. Paths are stored
 * lowercased, so one file is recorded once regardless of letter case. AddOpenFile ignores
 * duplicates and RemoveOpenFile drops an entry quietly. RemoveOpenFileAndUpdateRegistry also
 * forwards the removed path to the app module's WorkbookAfterClose. GetAllNotInList returns the
 * tracked paths that are missing from a given list.
 */
using System.Collections.Generic;
using System.Linq;
using Serilog;

namespace OfficeAddin.AppModules
{
    internal class ExcelOpenFileState : IExcelOpenFileState
    {
        private readonly ILogger _logger;
        private readonly IAppModule _appModule;
        /// <summary>
        /// Entries are lowercase and unique, because every method lowercases its argument before it
        /// touches the list.
        /// </summary>
        private readonly List<string> _openExcelWorkbooks;

        public ExcelOpenFileState(ILogger logger, IAppModule appModule)
        {
            _logger = logger;
            _appModule = appModule;
            _openExcelWorkbooks = new List<string>();

            _logger.Verbose("Excel OpenFileState is running.");
        }

        public void AddOpenFile(string filename)
        {
            // ToLower uses the current culture, and a null filename throws here.
            filename = filename.ToLower();
            if (_openExcelWorkbooks.Contains(filename))
            {
                _logger.Verbose("Workbook already in workbooks list {FileName}", filename);
                return;
            }

            _logger.Debug("Workbook added to opened workbooks list {FileName}", filename);
            _openExcelWorkbooks.Add(filename);
        }

        public void RemoveOpenFileAndUpdateRegistry(string filename, bool updateRegistry = true)
        {
            filename = filename.ToLower();
            if (!_openExcelWorkbooks.Contains(filename))
            {
                _logger.Verbose("Workbook not found in workbooks list to remove {FileName}", filename);
                return;
            }

            _logger.Verbose("Workbook removed from workbooks list {FileName}", filename);
            _openExcelWorkbooks.Remove(filename);

            // With updateRegistry false only the in-memory entry is removed. The app module hears
            // about a close only for a path that was tracked.
            if (!updateRegistry) return;
            _logger.Debug("Workbook closed and removed from registry {FileName}", filename);
            _appModule.WorkbookAfterClose(filename);
        }

        public void RemoveOpenFile(string filename)
        {
            _logger.Verbose("Remove open workbook {FileName}", filename);
            RemoveOpenFileAndUpdateRegistry(filename, false);
        }

        public List<string> GetAllNotInList(List<string> excludeList)
        {
            // Entries are compared with ordinary case-sensitive equality, so the exclude list must
            // hold lowercased paths. For example, a tracked "c:\a.xlsx" stays in the result when
            // the list holds "C:\A.xlsx".
            return _openExcelWorkbooks.Where(f => excludeList.Contains(f) is false).ToList();
        }
    }
}
