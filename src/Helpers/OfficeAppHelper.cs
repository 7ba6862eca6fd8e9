using OfficeAddin.Models;
using System;
using Excel = Microsoft.Office.Interop.Excel;
using Word = Microsoft.Office.Interop.Word;

namespace OfficeAddin.Helpers
{
    public static class OfficeAppHelper
    {
        /// <summary>
        /// Word is checked first, so Word wins if both are non-null.
        /// </summary>
        public static AppType GetApplication(Word._Application word, Excel._Application excel)
        {
            if (word != null)
            {
                return AppType.Word;
            }

            if (excel != null)
            {
                return AppType.Excel;
            }

            return AppType.None; // This should never be returned as the addin is not loaded unless it's Word or Excel
        }

        public static string GetApplicationVersion(Word._Application word, Excel._Application excel, out AppType appType)
        {
            appType = GetApplication(word, excel);

            if (appType == AppType.None) // This should never be returned as the addin is not loaded unless it's Word or Excel
            {
                return string.Empty;
            }

            // Version is the host's version string, which is logged as ApplicationVersion.
            return appType == AppType.Word ? word.Version : excel.Version;
        }
    }
}
