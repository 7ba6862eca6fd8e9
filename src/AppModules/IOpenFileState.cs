using System.Collections.Generic;

namespace OfficeAddin.AppModules
{
    /// <summary>
    /// The list of files open in the host, kept so that a file that closes can be marked Closed.
    /// </summary>
    public interface IOpenFileState
    {
        void AddOpenFile(string filename);

        void RemoveOpenFileAndUpdateRegistry(string filename, bool updateRegistry = true);

        void RemoveOpenFile(string filename);

        List<string> GetAllNotInList(List<string> excludeList);
    }
}
