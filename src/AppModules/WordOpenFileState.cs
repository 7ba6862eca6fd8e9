/*
 * Tracks the Word documents the add-in treats as open, as a list of lowercased, unique paths held
 * in memory. Adding a path that is already tracked, or removing one that is not, only logs.
 * RemoveOpenFileAndUpdateRegistry also passes a removed path to the app module's
 * DocumentAfterClose, while RemoveOpenFile skips that step. GetAllNotInList returns the tracked
 * paths that are absent from a caller's list.
 */
using System.Collections.Generic;
using System.Linq;
using Serilog;

namespace OfficeAddin.AppModules
{
    internal class WordOpenFileState : IWordOpenFileState
    {
        private readonly ILogger _logger;
        private readonly IAppModule _appModule;
        /// <summary>
        /// Lowercase, duplicate-free paths, kept that way by the ToLower call at the start of each
        /// add and remove.
        /// </summary>
        private readonly List<string> _openWordDocuments;

        public WordOpenFileState(ILogger logger, IAppModule appModule)
        {
            _logger = logger;
            _appModule = appModule;
            _openWordDocuments = new List<string>();

            _logger.Verbose("Word OpenFileState is running.");
        }

        public void AddOpenFile(string filename)
        {
            // Lowercasing follows the current culture, and a null argument throws at this point.
            filename = filename.ToLower();
            if (_openWordDocuments.Contains(filename))
            {
                _logger.Verbose("Document already in documents list {FileName}", filename);
                return;
            }

            _logger.Debug("Document added to opened documents list {FileName}", filename);
            _openWordDocuments.Add(filename);
        }

        public void RemoveOpenFileAndUpdateRegistry(string filename, bool updateRegistry = true)
        {
            filename = filename.ToLower();
            if (!_openWordDocuments.Contains(filename))
            {
                _logger.Verbose("Document not found in documents list to remove {FileName}", filename);
                return;
            }

            _logger.Verbose("Document removed from documents list {FileName}", filename);
            _openWordDocuments.Remove(filename);

            // Only an entry that was actually removed leads to DocumentAfterClose, and only when
            // updateRegistry is true.
            if (!updateRegistry) return;
            _logger.Debug("Document closed and removed from registry {FileName}", filename);
            _appModule.DocumentAfterClose(filename);
        }

        public void RemoveOpenFile(string filename)
        {
            _logger.Verbose("Remove open document {FileName}", filename);
            RemoveOpenFileAndUpdateRegistry(filename, false);
        }

        public List<string> GetAllNotInList(List<string> excludeList)
        {
            // The exclude list must already be lowercased to match, because List.Contains uses
            // case-sensitive string equality; for example, "C:\Doc.docx" does not exclude the
            // tracked "c:\doc.docx".
            return _openWordDocuments.Where(f => excludeList.Contains(f) is false).ToList();
        }
    }
}
