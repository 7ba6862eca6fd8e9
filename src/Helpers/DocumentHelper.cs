/*
 * Saves a Word document into its own folder, or into the temp folder when it has never been saved,
 * then releases the COM reference.
 */
using System.Runtime.InteropServices;
using System;
using Serilog;
using Word = Microsoft.Office.Interop.Word;

namespace OfficeAddin.Helpers
{
    public static class DocumentHelper
    {
        public static void Save(Word.Document document)
        {
            string path = document.Path;

            // An unsaved document has an empty Path. Otherwise a trailing backslash is added, so
            // C:\Docs plus Report.docx gives C:\Docs\Report.docx.
            if (path == string.Empty)
            {
                path = System.IO.Path.GetTempPath();
            }
            else
            {
                if (path.Substring(path.Length - 1, 1) != @"\")
                {
                    path += @"\";
                }
            }

            try
            {
                document.SaveAs(path + document.Name);
            }
            catch (Exception e)
            {
                // Any save error, such as a cancelled dialog, is logged at Verbose and not
                // rethrown.
                Log.Verbose(e, "Error thrown when saving Word Document. Probably just the user cancelling the save as dialog.");
            }
            finally
            {
                // The COM reference is released even when the save fails, so callers must not use
                // the document afterwards.
                Marshal.ReleaseComObject(document);
            }
        }
    }
}
