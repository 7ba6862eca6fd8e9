using System.Threading.Tasks;
using Excel = Microsoft.Office.Interop.Excel;
using Word = Microsoft.Office.Interop.Word;

namespace OfficeAddin.AppModules
{
    /// <summary>
    /// What the add-in does for its host: the start-up update, the add button, and the close of a
    /// tracked file.
    /// </summary>
    public interface IAppModule
    {
        Task AddinStartupComplete();

        void AddToHowNowButtonClicked(Word._Application wordApplication, Excel._Application excelApplication);

        void DocumentAfterClose(string documentPath);

        void WorkbookAfterClose(string workbookPath);
    }
}
