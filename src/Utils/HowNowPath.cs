/*
 * Finds the HowNow executable from the default value of HowNow\DefaultIcon in HKEY_CLASSES_ROOT
 * and derives the path of the INI file beside it.
 */
using Microsoft.Win32;

namespace OfficeAddin.Utils
{
    public static class HowNowPath
    {
        /// <summary>
        /// Cached INI path; an empty result is not cached, so the registry is read again on the
        /// next call.
        /// </summary>
        private static string _path;

        public static string Get()
        {
            using (var key = Registry.ClassesRoot.OpenSubKey(@"HowNow\DefaultIcon"))
            {
                return key?.GetValue(string.Empty)?.ToString();
            }
        }

        public static string GetIniPath()
        {
            if (!string.IsNullOrEmpty(_path))
            {
                return _path;
            }

            _path = HowNowPath.Get();
            // Quotes are stripped and .exe becomes .ini, so "C:\HowNow\HowNow.exe" gives
            // C:\HowNow\HowNow.ini.
            _path = string.IsNullOrWhiteSpace(_path) ? string.Empty : _path.Replace(".exe", ".ini").Replace("\"", string.Empty);
            return _path;
        }
    }
}
