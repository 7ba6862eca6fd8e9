/*
 * Saves an Excel workbook. A workbook with no file yet is written to the temp folder under its
 * current name, any other workbook is saved in place, and the COM reference is released
 * afterwards.
 */
using Serilog;
using System;
using System.IO;
using System.Runtime.InteropServices;
using Excel = Microsoft.Office.Interop.Excel;

namespace OfficeAddin.Helpers
{
    public static class WorkbookHelper
    {
        public static void Save(Excel.Workbook workbook)
        {
            string path = workbook.Path;

            var isTempSave = false;

            // An empty Path marks a workbook with no file; only that case goes through SaveAs.
            if (path == string.Empty)
            {
                path = System.IO.Path.GetTempPath();
                isTempSave = true;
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
                if (isTempSave)
                {
                    // Any temp file with the same name and an .xlsx extension is deleted first.
                    // For example, Book1 gives Book1.xlsx in the temp folder. SaveAs then uses the
                    // bare name with exclusive access.
                    var newFileName = System.IO.Path.ChangeExtension(path + workbook.Name, ".xlsx");
                    if (File.Exists(newFileName))
                    {
                        File.Delete(newFileName);
                    }

                    workbook.SaveAs(path + workbook.Name, AccessMode: Excel.XlSaveAsAccessMode.xlExclusive);
                }
                else
                {
                    workbook.Save();
                }
            }
            catch (Exception e)
            {
                // Failures, such as a cancelled dialog, are logged at Verbose and not rethrown.
                Log.Verbose(e, "Error thrown when saving Excel Workbook. Probably just the user cancelling the save as dialog.");
            }
            finally
            {
                // The workbook is released whether or not the save succeeded, so callers must not
                // use it afterwards.
                Marshal.ReleaseComObject(workbook);
            }
        }
    }
}
