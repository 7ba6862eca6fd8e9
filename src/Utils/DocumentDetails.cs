/*
 * Full path of a Word document or Excel workbook, with an empty string in place of null.
 */
using Excel = Microsoft.Office.Interop.Excel;
using Word = Microsoft.Office.Interop.Word;

namespace OfficeAddin.Utils
{
    public class DocumentDetails
    {
        public static string GetDocumentFilePath(Word.Document doc) => doc.FullName ?? string.Empty;

        public static string GetDocumentFilePath(Excel.Workbook book) => book.FullName ?? string.Empty;
    }
}
